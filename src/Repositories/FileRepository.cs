/*
 * Moves spreadsheet rows and attachment files between the application and MySQL tables. Each
 * writing method opens the shared connection held by _dbContext and creates one command tied to a
 * transaction. It runs its statements and commits. On any exception it logs, rolls back and
 * rethrows, and it closes the connection in a finally block. The count and list queries instead
 * build a SQL string and hand it to _dbContext.Dt. Attachments live in APIRUN_ATTACHMENT as a
 * binary FILE column, keyed by TEST_ID when testType is "1" and by SCENARIO_TEST_ID when it is
 * "2".
 */
using Backend.Helpers;
using Backend.Models;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace Backend.Repositories
{
    /// <summary>
    /// Holds no state of its own beyond the injected dependencies, so every method depends on the
    /// connection that _dbContext exposes being opened and closed in pairs around its work.
    /// </summary>
    public class FileRepository : IFileRepository
    {
        private readonly ILogger<FileRepository> _logger;
        /// <summary>
        /// Used only by ImportAPIInfoDB, to look up, load and save services that already exist,
        /// instead of inserting them again.
        /// </summary>
        private readonly IServiceRepository _serviceRepository;
        /// <summary>
        /// Supplies the live Connection that commands and transactions are created on, plus the Dt
        /// query helper used by the read-only methods.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;

        public FileRepository(ILogger<FileRepository> logger
            , IServiceRepository serviceRepository
            , IMySqldbConnect dbContext)
        {
            _logger = logger;
            _serviceRepository = serviceRepository;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Upserts one performance record per DataTable row into APIRUN_PERF_DATA, using sheetName
        /// as execdate. A row is looked up by service id with sourcetype 'INIT'. Example for
        /// service X: a first import finds no INIT row and inserts one as 'INIT'. A second import
        /// finds that row and overwrites it, turning it into 'APM'. A third import of the same
        /// sheet finds no INIT row, and its insert adds nothing because svcid and execdate already
        /// match. Returns true only when every row succeeds.
        /// </summary>
        public async Task<bool> ImportApmDataDB(string sheetName, DataTable dt)
        {
            // The connection must be open before CreateCommand and BeginTransaction, because both
            // work on the live connection.
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    try
                    {
                        // Binding the command to myTrans makes every SELECT, UPDATE and INSERT in
                        // the loop part of the single Commit or Rollback below.
                        command.Connection = _dbContext.Connection;
                        command.Transaction = myTrans;

                        string statement = string.Empty;

                        foreach (DataRow row in dt.Rows)
                        {
                            // The same command is reused for every row, so the previous row's
                            // parameters are cleared before the same names are added again.
                            command.Parameters.Clear();
                            // Values are read by column header and sent as strings, so a DBNull
                            // cell becomes an empty string. A missing header throws, which lands
                            // in the catch and rolls back the whole sheet.
                            command.Parameters.AddWithValue("@SvcId", row["애플리케이션"].ToString());
                            command.Parameters.AddWithValue("@ExecDate", sheetName);
                            command.Parameters.AddWithValue("@Cnt", row["호출 건수"].ToString());
                            command.Parameters.AddWithValue("@AvgTime", row["응답시간 (ms)"].ToString());
                            command.Parameters.AddWithValue("@MaxTime", row["최대 응답시간 (ms)"].ToString());
                            command.Parameters.AddWithValue("@SqlNum", row["트랜잭션당 SQL 수"].ToString());
                            command.Parameters.AddWithValue("@SqlTime", row["트랜잭션당 SQL 시간 (ms)"].ToString());
                            command.Parameters.AddWithValue("@FetchTime", row["트랜잭션당 Fetch 시간 (ms)"].ToString());
                            command.Parameters.AddWithValue("@ExtTime", row["트랜잭션당 External Call 시간 (ms)"].ToString());
                            command.Parameters.AddWithValue("@CpuTime", row["트랜잭션당 CPU 시간 (ms)"].ToString());

                            statement = "SELECT svcid " +
                                      " FROM APIRUN_PERF_DATA " +
                                      " WHERE svcid = @SvcId AND sourcetype = 'INIT'";

                            command.CommandText = statement;
                            // The existence check reads synchronously on the same command. The
                            // reader is closed in both branches before ExecuteNonQueryAsync,
                            // because the connection cannot run another statement while a reader
                            // is open.
                            using (MySqlDataReader mdr = command.ExecuteReader())
                            {
                                // HasRows alone decides between update and insert. Only the
                                // existence of an INIT row for this service matters, not its
                                // execdate.
                                if (mdr.HasRows)
                                {
                                    mdr.Close();
                                    // The UPDATE overwrites execdate and every measurement and
                                    // stamps the current local time. Because it sets sourcetype to
                                    // 'APM', the same row is no longer found by later INIT
                                    // lookups.
                                    statement = "UPDATE APIRUN_PERF_DATA " +
                                              " SET execdate = @ExecDate, sourcetype = 'APM', cnt  = @Cnt" +
                                              ", avgtime = @AvgTime, maxtime = @MaxTime" +
                                              ", sqlnum = @SqlNum, sqltime  = @SqlTime" +
                                              ", fetchtime = @FetchTime, exttime = @ExtTime" +
                                              ", cputime = @CpuTime, UPDATED_DATE = '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +
                                              " WHERE svcid = @SvcId AND sourcetype = 'INIT'";
                                    command.CommandText = statement;

                                    await command.ExecuteNonQueryAsync();
                                }
                                else
                                {
                                    mdr.Close();
                                    // INSERT…SELECT FROM DUAL with NOT EXISTS inserts zero rows
                                    // when a row with the same svcid and execdate already exists,
                                    // so re-importing a sheet adds no duplicates there.
                                    statement = "INSERT INTO APIRUN_PERF_DATA(svcid, execdate, sourcetype, cnt, avgtime, maxtime, sqlnum, sqltime, fetchtime, exttime, cputime,CREATED_DATE) " +
                                              "SELECT @SvcId, @ExecDate, 'INIT',@Cnt,@AvgTime,@MaxTime,@SqlNum,@SqlTime,@FetchTime,@ExtTime,@CpuTime,'" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                              "FROM DUAL " +
                                              "WHERE NOT EXISTS (SELECT svcid FROM APIRUN_PERF_DATA WHERE svcid = @SvcId AND execdate = @ExecDate)";
                                    command.CommandText = statement;

                                    await command.ExecuteNonQueryAsync();
                                }
                            }
                        }

                        // Commit runs only after the loop has finished, so a failure on any row
                        // leaves none of the sheet's rows stored.
                        myTrans.Commit();
                        // The logged count is the number of input rows, not the number of rows
                        // actually inserted or updated.
                        _logger.LogInformation($"APM 성능테스트가 ({dt.Rows.Count})건이 저장되었습니다.");

                    }
                    catch (Exception ex)
                    {
                        // Logs the inner exception's message when there is one; otherwise it logs
                        // the outer message followed by the stack trace.
                        _logger.LogError("Import BtnExport_Click Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        // Rolls back before rethrowing, so the caller receives the original
                        // exception and the return true below is reached only on success.
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // Runs after Commit or Rollback, releasing the shared connection on both
                        // paths.
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Registers services from a DataTable. Rows with an empty service id are skipped. For an
        /// id the service repository already knows, the existing record is loaded and saved with
        /// the row's values. For a new id, rows are inserted into APIRUN_SERVICE, APIRUN_TUNING and
        /// APIRUN_PERF_DATA. The inserts for new services share this method's transaction.
        /// </summary>
        public async Task<bool> ImportAPIInfoDB(DataTable dt)
        {
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    try
                    {
                        command.Connection = _dbContext.Connection;
                        command.Transaction = myTrans;

                        // Captured before the loop, so skipped rows are still included in the
                        // count logged after the commit.
                        int totalRows = dt.Rows.Count;

                        foreach (DataRow row in dt.Rows)
                        {
                            // A null cell, a DBNull cell and an empty cell all produce an empty
                            // string here, so all three are skipped.
                            if (string.IsNullOrEmpty(row["서비스ID"].ToString()))
                            {
                                continue;
                            }

                            // A count above zero routes the row to the service repository instead
                            // of the insert path below.
                            if (await _serviceRepository.GetSvcIdCountAsync(row["서비스ID"].ToString()) > 0)
                            {
                                // The numeric id returned for this service id is passed as a
                                // string as the Service constructor's first argument.
                                int id = await _serviceRepository.GetBySvcIdAsync(row["서비스ID"].ToString());

                                // Argument order must match the Service constructor. Automation is
                                // always passed as "N".
                                Service service = new Service(id.ToString(), row["유형"].ToString(), row["업무구분"].ToString(), row["업무상세"].ToString(), row["화면ID"].ToString(), row["화면명"].ToString()
                                    , row["중요도"].ToString(), "N", row["팀"].ToString(), row["개발자"].ToString(), row["서비스ID"].ToString(), row["서비스명"].ToString());

                                await _serviceRepository.SaveAsync(service);
                            }
                            else
                            {
                                // Parameters are cleared because the command is reused across
                                // rows, and the same names are added again for each new service.
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@Type", row["유형"].ToString());
                                command.Parameters.AddWithValue("@BizType", row["업무구분"].ToString());
                                command.Parameters.AddWithValue("@BizDetail", row["업무상세"].ToString());
                                command.Parameters.AddWithValue("@ScnId", row["화면ID"].ToString());
                                command.Parameters.AddWithValue("@ScnName", row["화면명"].ToString());
                                command.Parameters.AddWithValue("@SvcId", row["서비스ID"].ToString());
                                command.Parameters.AddWithValue("@SvcName", row["서비스명"].ToString());
                                command.Parameters.AddWithValue("@Team", row["팀"].ToString());
                                command.Parameters.AddWithValue("@Developer", row["개발자"].ToString());
                                command.Parameters.AddWithValue("@Priority", row["중요도"].ToString());

                                // The NOT EXISTS guard keeps a second row with the same svcid out
                                // of APIRUN_SERVICE. CREATED_DATE here is date-only, unlike the
                                // timestamp format used elsewhere in this file.
                                string query = "INSERT INTO APIRUN_SERVICE(type, biztype, bizdetail, scnid, scnname, svcid, svcname, team, developer, priority, automation, CREATED_DATE) " +
                                        "SELECT @Type, @BizType, @BizDetail, @ScnId, @ScnName, " +
                                        "@SvcId, @SvcName, @Team, @Developer, @Priority, 'N', '" + String.Format("{0:yyyy-MM-dd}", DateTime.Now) + "' " +
                                        "FROM DUAL " +
                                        "WHERE NOT EXISTS ( " +
                                        "SELECT svcid FROM APIRUN_SERVICE WHERE svcid = @SvcId)";

                                command.CommandText = query;
                                await command.ExecuteNonQueryAsync();

                                // Takes the highest SERVICE_TEST_ID in APIRUN_SERVICE_TEST,
                                // falling back to 1 when that table is empty. For example, ids 3
                                // and 7 give 7, and an empty table gives 1. The tuning row starts
                                // with status 'NEW'.
                                command.CommandText = "INSERT INTO APIRUN_TUNING (SERVICE_TEST_ID, deftype, testtype, tuntype, updatetype,closetype, detailtype, status,CREATED_DATE) " +
                                    " VALUES((SELECT IFNULL(MAX(SERVICE_TEST_ID),1) FROM APIRUN_SERVICE_TEST),'NA','NA','N','N','N','NA','NEW','" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                                await command.ExecuteNonQueryAsync();

                                // Creates the sourcetype 'INIT' row that ImportApmDataDB later
                                // finds and turns into 'APM'. Its execdate is the current
                                // timestamp rather than a sheet name.
                                command.CommandText = "INSERT INTO APIRUN_PERF_DATA(execdate, svcid, sourcetype, CREATED_DATE) VALUES('" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "', @SvcId, 'INIT','" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                                // Logs the final command text; @SvcId still appears there as a
                                // placeholder, not as its value.
                                _logger.LogInformation("CreateServiceInfo  statement4 : " + command.CommandText);
                                await command.ExecuteNonQueryAsync();
                            }
                        }

                        // One commit covers every new-service insert made for the whole table.
                        myTrans.Commit();
                        _logger.LogInformation($"DB에 데이터({totalRows})건이 저장되었습니다.");

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("ImportAPIInfoDB Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes every attachment row linked to the id. testType "1" matches TEST_ID, and "2"
        /// matches SCENARIO_TEST_ID. The deletion runs in its own transaction and returns true when
        /// it commits.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string id, string testType)
        {
            _logger.LogInformation("DeleteAttachmentAsync : Started");
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection; command.Transaction = myTrans;

                    try
                    {
                        if (testType == "1")
                        {
                            command.CommandText = "DELETE FROM APIRUN_ATTACHMENT WHERE TEST_ID = @Id ";
                        }
                        else if (testType == "2")
                        {
                            command.CommandText = "DELETE FROM APIRUN_ATTACHMENT WHERE SCENARIO_TEST_ID = @Id ";
                        }
                        // The single @Id parameter serves whichever statement was chosen above.
                        command.Parameters.AddWithValue("@Id", id);

                        _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);
                        // Removes all matching rows at once; when no rows match, the commit still
                        // follows.
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation("DeleteAttachmentAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Loads an attachment's bytes by ATTACHMENT_ID and writes them to the path stored in
        /// FILE_NAME, after translating that path for the current OS. Returns the path written, or
        /// an empty string when no row matches.
        /// </summary>
        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            string fileName = string.Empty;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection; command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);

                        using (MySqlDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    // FILE_SIZE sizes the buffer, and GetBytes copies that many
                                    // bytes of the FILE column, starting at offset 0.
                                    uint fileSize = dataReader.GetUInt32(dataReader.GetOrdinal("FILE_SIZE"));

                                    //get file
                                    byte[] rawData = new byte[fileSize];
                                    dataReader.GetBytes(dataReader.GetOrdinal("FILE"), 0, rawData, 0, (int)fileSize);

                                    string dir = string.Empty;
                                    // On Windows, stored Linux-style prefixes are mapped to
                                    // Windows paths and slashes are flipped. For example,
                                    // "/testmanager/project/a/b.jmx" becomes "C:\project/a/b.jmx"
                                    // and then "C:\project\a\b.jmx".
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {
                                        fileName = dataReader["FILE_NAME"].ToString()
                                                    .Replace("/testmanager/project", "C:\\project").Replace("/testmanager/project", "C:\\testmanager\\project")
                                                    .Replace("/", "\\");

                                        // FileInfo is used only to get the parent directory of the
                                        // translated path.
                                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                                        dir = fileInfo.DirectoryName;
                                    }
                                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                    {
                                        // On Linux, Windows prefixes are mapped back and
                                        // backslashes are turned into slashes. For example,
                                        // "C:\testmanager\project\x.jmx" becomes
                                        // "/testmanager/project\x.jmx" and then
                                        // "/testmanager/project/x.jmx".
                                        fileName = dataReader["FILE_NAME"].ToString()
                                                    .Replace("C:\\project", "/testmanager/project").Replace("C:\\testmanager\\project", "/testmanager/project")
                                                    .Replace("\\", "/");

                                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                                        dir = fileInfo.DirectoryName;
                                    }

                                    // The directory tree is created first, because the FileStream
                                    // below does not create missing directories.
                                    if (!System.IO.Directory.Exists(dir))
                                    {
                                        System.IO.Directory.CreateDirectory(dir);
                                    }

                                    

                                    //write file to filestream
                                    System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                    // The stream was opened with FileMode.Create, so an existing
                                    // file at that path is overwritten with the stored bytes.
                                    fs.Write(rawData, 0, (int)fileSize);
                                    fs.Close();

                                    // On Linux, files ending in .jmx also have their text
                                    // rewritten with the same mapping. Every backslash in the
                                    // content becomes a slash, not only those inside paths.
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                    {
                                        if (fileName.EndsWith(".jmx"))
                                        {
                                            System.IO.File.WriteAllText(fileName,
                                            System.IO.File.ReadAllText(fileName)
                                                    .Replace("C:\\project", "/testmanager/project").Replace("C:\\testmanager\\project", "/testmanager/project")
                                                    .Replace("\\", "/"));
                                        }
                                    }
                                    
                                }
                            }
                            // The reader is closed explicitly before leaving the using block.
                            dataReader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        // Rolls back and rethrows, so a failed write or read surfaces to the
                        // caller after logging.
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                    // Reached after the finally block. If several rows were read, the path of the
                    // last one written is returned.
                    return fileName;
                }
            }
        }

        /// <summary>
        /// Counts attachments linked to an id, using TEST_ID for testType "1" and SCENARIO_TEST_ID
        /// for "2". Returns 0 when the query yields no rows. Errors are logged and rethrown.
        /// </summary>
        public async Task<int> GetAttachmentCountAsync(string id, string testType)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");

            int count = 0;
            string statement = string.Empty;

            try
            {
                //count 
                if (testType == "1")
                {
                    // EscapeString escapes quote and backslash characters, so the id can sit
                    // inside the single-quoted literal.
                    statement = "SELECT COUNT(ATTACHMENT_ID)  AS count "
                                       + "FROM APIRUN_ATTACHMENT "
                                      + " WHERE TEST_ID = '" + MySqlHelper.EscapeString(id) + "'";
                }
                else if (testType == "2")
                {
                    statement = "SELECT COUNT(ATTACHMENT_ID)  AS count "
                                      + "FROM APIRUN_ATTACHMENT "
                                     + " WHERE SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id) + "'";
                }

                _logger.LogInformation("GetCountAsync statement : {statement}", statement);

                // The query runs through the Dt helper, so this method neither opens a transaction
                // nor calls CloseConnection itself.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT returns a single row, and its value is parsed from its string
                        // form.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentCountAsync Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Lists attachment metadata for an id, keeping only files whose name ends with fileType.
        /// For example, ".jmx" has length 4, so the filter becomes RIGHT(FILE_NAME,4) = '.jmx'. An
        /// empty fileType compares RIGHT(FILE_NAME,0) with '' and so returns every attachment for
        /// the id.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(string id, string testType, string fileType)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();
            string statement = string.Empty;

            try
            {
                if (testType == "1")
                    statement = "SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE "
                              + "FROM APIRUN_ATTACHMENT "
                             + $" WHERE TEST_ID = '{MySqlHelper.EscapeString(id)}' AND RIGHT(FILE_NAME,{fileType.Length}) = '{MySqlHelper.EscapeString(fileType)}'";
                else if (testType == "2")
                    statement = "SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE "
                              + "FROM APIRUN_ATTACHMENT "
                             + $" WHERE SCENARIO_TEST_ID = '{MySqlHelper.EscapeString(id)}' AND RIGHT(FILE_NAME,{fileType.Length}) = '{MySqlHelper.EscapeString(fileType)}'";

                // Logs the complete SQL, with the id and suffix already embedded.
                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // The FILE column is not selected, so each entry carries only id,
                            // creator, name, size and creation date, all converted to strings.
                            Attachment model = new Attachment();
                            model.Id = row["ATTACHMENT_ID"].ToString();
                            model.CREATOR = row["CREATOR"].ToString();
                            model.FILE_NAME = row["FILE_NAME"].ToString();
                            model.FILE_SIZE = row["FILE_SIZE"].ToString();
                            model.CREATED_DATE = row["CREATED_DATE"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                // Reached only when the query and mapping succeed; an empty result still returns
                // an empty list rather than null.
                _logger.LogInformation("GetAttachmentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Stores the file found at realfilePath under the name fileName, linked to the id through
        /// TEST_ID or SCENARIO_TEST_ID. When a row with the same name and id already exists, its
        /// creator, size, bytes and UPDATED_DATE are replaced. Otherwise a new row is inserted. One
        /// transaction covers the check and the write.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName)
        {
            _logger.LogInformation("SaveAttachment : Started");

            int count = 0;
            string statement = string.Empty;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection; command.Transaction = myTrans;

                    try
                    {
                        System.IO.FileStream fs = new System.IO.FileStream(realfilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        // The file length is cast to uint and used both as the buffer size and as
                        // the FILE_SIZE value stored below.
                        uint fileSize = (uint)fs.Length;

                        byte[] rawData = new byte[fileSize];
                        // The whole file is read into memory before any SQL runs, so a missing or
                        // unreadable file throws into the catch before the table is touched.
                        fs.Read(rawData, 0, (int)fileSize);
                        fs.Close();

                        if (testType == "1")
                        {
                            statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                "WHERE FILE_NAME = @FileName " +
                                "AND TEST_ID = @Test_Id";
                        }
                        else if (testType == "2")
                        {
                            statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                "WHERE FILE_NAME = @FileName " +
                                "AND SCENARIO_TEST_ID = @Scenario_Test_Id";
                        }

                        // The existence check matches on both FILE_NAME and the id column, so the
                        // same name under a different test counts as a separate attachment.
                        command.CommandText = statement;
                        command.Parameters.AddWithValue("@FileName", fileName);
                        // Both id parameters are added, so whichever statement was chosen finds
                        // its placeholder.
                        command.Parameters.AddWithValue("@Test_Id", id);
                        command.Parameters.AddWithValue("@Scenario_Test_Id", id);

                        _logger.LogInformation("SaveAttachment statement : " + statement);

                        using (MySqlDataReader mdr = command.ExecuteReader())
                        {
                            if (mdr.HasRows)
                            {
                                while (mdr.Read())
                                {
                                    // Every row read overwrites count; COUNT yields one row, so
                                    // this holds the number of matching attachments.
                                    count = Convert.ToInt32(mdr["Cnt"].ToString());
                                }
                                mdr.Close();
                            }
                        }

                        // Clears the check's parameters before the insert or update adds the same
                        // names again.
                        command.Parameters.Clear();

                        // Zero matches means a new row is inserted; any positive count leads to
                        // the update branch.
                        if (count == 0)
                        {
                            if (testType == "1")
                            {
                                // CREATED_DATE and UPDATED_DATE are both set to the current local
                                // time, formatted into the SQL text.
                                statement = "INSERT INTO APIRUN_ATTACHMENT" +
                                                      "(CREATOR," +
                                                      "FILE_NAME," +
                                                      "FILE_SIZE," +
                                                      "FILE," +
                                                      "TEST_ID," +
                                                      "CREATED_DATE," +
                                                      "UPDATED_DATE)" +
                                                      "VALUES" +
                                                      "(@Creator," +
                                                      "@FileName," +
                                                      "@FileSize," +
                                                      "@File," +
                                                      "@Test_Id," +
                                                      "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'," +
                                                      "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                                command.CommandText = statement;
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                // FileSize is passed as the uint length, and File is passed as the
                                // raw byte array for the binary column.
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Test_Id", id);
                            }
                            else if (testType == "2")
                            {
                                statement = "INSERT INTO APIRUN_ATTACHMENT" +
                                                      "(CREATOR," +
                                                      "FILE_NAME," +
                                                      "FILE_SIZE," +
                                                      "FILE," +
                                                      "SCENARIO_TEST_ID," +
                                                      "CREATED_DATE," +
                                                      "UPDATED_DATE)" +
                                                      "VALUES" +
                                                      "(@Creator," +
                                                      "@FileName," +
                                                      "@FileSize," +
                                                      "@File," +
                                                      "@Scenario_Test_Id," +
                                                      "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'," +
                                                      "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                                command.CommandText = statement;
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                            }

                            _logger.LogInformation("SaveAttachment statement : {statement}", statement);

                            await command.ExecuteNonQueryAsync();

                            // Commit is called separately in each branch, after its single
                            // statement has run.
                            myTrans.Commit();

                            _logger.LogInformation("SaveAttachment : Ended");
                        }
                        else
                        {
                            if (testType == "1")
                            {
                                // The update locates the row by the same id and FILE_NAME pair as
                                // the check, and leaves CREATED_DATE unchanged.
                                statement = "UPDATE APIRUN_ATTACHMENT " +
                                            "SET " +
                                            "CREATOR = @Creator," +
                                            "FILE_SIZE = @FileSize," +
                                            "FILE = @File, " +
                                            "UPDATED_DATE = @Updated_Date " +
                                            "WHERE " +
                                            "TEST_ID = @Test_Id " +
                                            "AND FILE_NAME = @FileName";

                                command.CommandText = statement;
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                // Here the timestamp is passed as a parameter, formatted as a
                                // string in the same pattern used by the inserts.
                                command.Parameters.AddWithValue("@Updated_Date", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                                command.Parameters.AddWithValue("@Test_Id", id);
                            }
                            else if (testType == "2")
                            {
                                // Same update for scenario attachments, keyed by SCENARIO_TEST_ID
                                // instead of TEST_ID.
                                statement = "UPDATE APIRUN_ATTACHMENT " +
                                            "SET " +
                                            "CREATOR = @Creator," +
                                            "FILE_SIZE = @FileSize," +
                                            "FILE = @File, " +
                                            "UPDATED_DATE = @Updated_Date " +
                                            "WHERE " +
                                            "SCENARIO_TEST_ID = @Scenario_Test_Id " +
                                            "AND FILE_NAME = @FileName";

                                command.CommandText = statement;
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Updated_Date", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                                command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                            }

                            _logger.LogInformation("SaveAttachment statement : {statement}", statement);

                            await command.ExecuteNonQueryAsync();
                            myTrans.Commit();
                        }

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAttachment Error : " + (ex.InnerException ?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        // Rolls back the insert or update and rethrows after logging, so a failed
                        // save never reports true.
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // Closes the shared connection after commit or rollback, including when
                        // reading the source file fails.
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }
    }
}
