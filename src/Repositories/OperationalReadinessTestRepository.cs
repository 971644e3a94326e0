/*
 * Stores and queries operational readiness test cases in MySQL, along with their default defect
 * rows, file attachments and the run records in APIRUN_PERF_DATA. Write methods open the
 * connection held by the injected IMySqldbConnect, bind one MySqlCommand to a transaction and run
 * several statements in order. They then commit and close the connection in a finally block; on an
 * exception they log it, roll back and rethrow. Read methods either build SQL text from
 * EscapeSql-quoted values for the context's Dt or Count, or bind parameters through SelectAsync.
 * Saving a case or its status recomputes the shared ts_status of every case in its scenario, and
 * UpdateTestStatusAsync reuses the related-defect query to decide when a case may be marked 성공.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using static Backend.Helpers.Util;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.OperationalReadinessTestDTO;

using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Backend.Repositories
{
    /// <summary>
    /// Most members are explicit interface implementations, reachable only through
    /// IOperationalReadinessTestRepository; AddAsync, GetRelatedDefectListByIdAsync and
    /// SaveOperationalReadinessTestStatusAsync are public, and other members here call those three
    /// directly.
    /// </summary>
    public class OperationalReadinessTestRepository : IOperationalReadinessTestRepository
    {
        /// <summary>
        /// Receives the SQL text of most statements before they run, and on failure the inner
        /// exception's message or the message with its stack trace.
        /// </summary>
        private readonly ILogger<OperationalReadinessTestRepository> _logger;
        /// <summary>
        /// Holds the one Connection that the write methods and SelectAsync open at their start and
        /// close in a finally block; ImportDBToOperationalReadinessTestInfoAsync opens it and then
        /// calls AddAsync, which opens and closes it again for each imported row.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Read only by GetBinaryFileAsync, which takes the current request's Items["projectName"]
        /// to choose the download folder.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// No connection is opened here; each method opens the shared connection itself when it
        /// runs.
        /// </summary>
        public OperationalReadinessTestRepository(ILogger<OperationalReadinessTestRepository> logger, IMySqldbConnect dbContext, IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling backslashes and single
        /// quotes, so it's becomes it''s and a\b becomes a\\b; null gives an empty string. Callers
        /// add the surrounding quotes themselves. The LIKE wildcards % and _ are left as they are,
        /// so in the LIKE filters they still match any text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Lets an ORDER BY expression through only when it is non-empty and made solely of
        /// letters, digits, underscores, dots, commas and whitespace, such as "A.cycle, A.tester
        /// DESC". Anything else, including null or text with quotes, parentheses or semicolons,
        /// falls back to A.testcase. The result is pasted into the SQL text unquoted.
        /// </summary>
        private static string SafeOrderBy(string orderBy)
        {
            return !string.IsNullOrEmpty(orderBy) && Regex.IsMatch(orderBy, @"^[A-Za-z0-9_.,\s]+$") ? orderBy : "A.testcase";
        }

        /// <summary>
        /// Adds one test case and its default defect row in one transaction and returns the test id
        /// as text. If a row with the same scenario, case and cycle already exists, nothing is
        /// inserted and that row's id is returned instead, so two calls with the same three values
        /// leave one row.
        /// </summary>
        public async Task<string> AddAsync(OperationalReadinessTest ort)
        {
            _logger.LogInformation($"AddAsync : Started");

            // Overwritten either by the duplicate lookup or by the final MAX query before it is
            // returned.
            string id = "0";
            await _dbContext.OpenConnection();

            // Every statement below runs through this one command, so parameters added for one
            // statement stay bound for the next unless Parameters.Clear is called.
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            // The duplicate key is testscenario, testcase and cycle; null values
                            // are bound as empty strings, the same way the insert below stores
                            // them.
                            command.CommandText = "SELECT OPERATIONAL_READINESS_TEST_ID FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testscenario = @TestScenario " +
                                "AND testcase = @TestCase " +
                                "AND cycle = @Cycle";

                            command.Parameters.AddWithValue("@TestScenario", ort.TestScenario ?? string.Empty);
                            command.Parameters.AddWithValue("@TestCase", ort.TestCase ?? string.Empty);
                            command.Parameters.AddWithValue("@Cycle", ort.Cycle ?? string.Empty);

                            _logger.LogInformation("CreateOrTest statement : " + command.CommandText);

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                // When a match exists, the loop keeps the last id read and the
                                // method returns it at once. The transaction is then disposed with
                                // nothing written, and the outer finally still closes the
                                // connection.
                                if (reader.HasRows)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        id = reader["OPERATIONAL_READINESS_TEST_ID"].ToString();
                                    }

                                    await reader.CloseAsync();

                                    return id;
                                }
                            }

                            // An ExecDate is kept only when the status is something other than
                            // 미수행; a 미수행 case is stored with an empty execdate.
                            ort.ExecDate = ort.Status != TestStatus.미수행.ToString() ? ort.ExecDate : "";

                            // CREATED_DATE is spliced in as a local-time literal in yyyy-MM-dd
                            // HH:mm:ss form rather than bound; history is stored, but ts_status is
                            // not set by this insert.
                            string statement = $"INSERT INTO APIRUN_OPERATIONAL_READINESS_TEST( type, hostname, hosttype, testscenario, ts_description, testtype, testcase, description, planneddate, tester, teststep, expectedresult, cycle, status, execdate, testresult, history, CREATED_DATE) " +
                                $"VALUES(@Type, @HostName, @HostType, @TestScenario, @Ts_Description, @TestType, @TestCase, @Description, @PlannedDate, @Tester, @TestStep," +
                                $" @ExpectedResult, @Cycle, @Status, @ExecDate, @TestResult, @History, '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";

                            command.CommandText = statement;

                            // Clearing is needed because the duplicate lookup already bound
                            // @TestScenario, @TestCase and @Cycle, and adding them again would
                            // repeat names on the same command.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Type", ort.Type ?? string.Empty);
                            command.Parameters.AddWithValue("@HostName", ort.HostName ?? string.Empty);
                            command.Parameters.AddWithValue("@HostType", ort.HostType ?? string.Empty);
                            command.Parameters.AddWithValue("@TestScenario", ort.TestScenario ?? string.Empty);
                            command.Parameters.AddWithValue("@Ts_Description", ort.Ts_Description ?? string.Empty);
                            command.Parameters.AddWithValue("@TestType", ort.TestType ?? string.Empty);
                            command.Parameters.AddWithValue("@TestCase", ort.TestCase ?? string.Empty);
                            command.Parameters.AddWithValue("@Description", ort.Description ?? string.Empty);
                            command.Parameters.AddWithValue("@PlannedDate", ort.PlannedDate ?? string.Empty);
                            command.Parameters.AddWithValue("@Tester", ort.Tester ?? string.Empty);
                            command.Parameters.AddWithValue("@TestStep", ort.TestStep ?? string.Empty);
                            command.Parameters.AddWithValue("@ExpectedResult", ort.ExpectedResult ?? string.Empty);
                            command.Parameters.AddWithValue("@Cycle", ort.Cycle ?? string.Empty);
                            command.Parameters.AddWithValue("@Status", ort.Status ?? string.Empty);
                            command.Parameters.AddWithValue("@ExecDate", ort.ExecDate ?? string.Empty);
                            command.Parameters.AddWithValue("@TestResult", ort.TestResult ?? string.Empty);
                            command.Parameters.AddWithValue("@History", ort.History ?? string.Empty);

                            _logger.LogInformation($"AddAsync statement : {statement}");

                            await command.ExecuteNonQueryAsync();

                            // No Parameters.Clear comes before this statement, so the defect row
                            // takes its testtype from the @TestType still bound for the insert
                            // above. The linked test id is the table's largest
                            // OPERATIONAL_READINESS_TEST_ID, read inside this transaction right
                            // after the insert, and IFNULL gives 1 for an empty table. The
                            // remaining columns get fixed starting values and the status 등록됨.
                            command.CommandText = $"INSERT INTO APIRUN_DEFECT (OPERATIONAL_READINESS_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE )  VALUES((SELECT IFNULL(MAX(OPERATIONAL_READINESS_TEST_ID),1) FROM APIRUN_OPERATIONAL_READINESS_TEST),'NA',@TestType,'N','N','N','NA','{DefectStatus.등록됨.ToString()}', '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";

                            _logger.LogInformation($"AddAsync  defectinfo statement : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            // The id handed back is read the same way, as the table's highest id,
                            // not taken from the insert itself.
                            command.CommandText = "SELECT MAX(OPERATIONAL_READINESS_TEST_ID) As id FROM APIRUN_OPERATIONAL_READINESS_TEST";

                            _logger.LogInformation("CreateOrTest statement : " + command.CommandText);

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                while (await reader.ReadAsync())
                                {
                                    id = reader["id"].ToString();
                                }

                                await reader.CloseAsync();
                            }

                            // The commit comes only after all three statements succeed, so through
                            // this method a case is never stored without its defect row.
                            await transaction.CommitAsync();

                            _logger.LogInformation("AddAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            // When there is an inner exception only its message is logged;
                            // otherwise the outer message and stack trace. Every method here logs
                            // errors the same way.
                            _logger.LogError("AddAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            // Rolls back whichever inserts ran before the failure; throw then
                            // rethrows the original exception to the caller.
                            await transaction.RollbackAsync();

                            throw;
                        }
                    }
                    finally
                    {
                        // Runs on every path, including the early return for a duplicate and the
                        // rethrow after a rollback.
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Deletes a test case and every defect row pointing at it, in one transaction. Returns
        /// true whenever no exception occurs, even if the id matched nothing.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.DeleteAsync(string id)
        {
            _logger.LogInformation($"DeleteAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            command.CommandText = "DELETE FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE OPERATIONAL_READINESS_TEST_ID = @Id";
                            command.Parameters.AddWithValue("@Id", id);

                            _logger.LogInformation("DeleteAsync statement1 : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            // The @Id parameter is still bound from the first delete and selects
                            // the defect rows; the test row goes first, but both deletes commit or
                            // roll back together.
                            command.CommandText = "DELETE FROM APIRUN_DEFECT WHERE OPERATIONAL_READINESS_TEST_ID = @Id";

                            _logger.LogInformation("DeleteAsync statement3 : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("DeleteAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("DeleteAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Removes one attachment row by ATTACHMENT_ID and returns true unless the delete throws;
        /// an id that matches nothing is not reported.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.DeleteAttachmentAsync(string attachmentId)
        {
            _logger.LogInformation($"DeleteAttachmentAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            command.CommandText = "DELETE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId ";
                            command.Parameters.AddWithValue("@AttachmentId", attachmentId);

                            _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("DeleteAttachmentAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Returns one page of cases matching the search criteria. Each filter value is escaped
        /// with EscapeSql and spliced into the SQL text, and limit and offset come from the page
        /// filter, so PageNumber 3 with PageSize 20 gives LIMIT 20 OFFSET 40.
        /// </summary>
        async Task<List<OperationalReadinessTest>> IOperationalReadinessTestRepository.GetAllAsync(PaginationFilter filter, OperationalReadinessTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");

            List<OperationalReadinessTest> modelList = new List<OperationalReadinessTest>();

            int limit = (filter.PageSize);
            // PageNumber is 1-based: page 1 gives offset 0, page 2 skips one page of PageSize
            // rows.
            int offset = (filter.PageNumber -1) * filter.PageSize;

            try
            {
                // WHERE 1=1 lets every optional filter below be appended as " AND ..." without
                // checking whether it is the first.
                string statement = @$"SELECT R1.* FROM (SELECT A.OPERATIONAL_READINESS_TEST_ID As id,A.type,A.hostname,A.hosttype,A.testtype,A.cycle,A.testscenario,A.ts_description,A.ts_status,A.testcase,A.description,A.tester,A.status FROM APIRUN_OPERATIONAL_READINESS_TEST A  WHERE 1=1";

                // Type, TestType and Status treat "All" like an empty value, meaning no condition;
                // the other criteria have no "All" value and filter whenever they are non-empty.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += @$" AND A.type = '{EscapeSql(searchCriteria.Type)}'";

                // HostName and Tester match as substrings through LIKE '%value%', so "web" also
                // finds "web01"; the other filters need an exact match.
                if (!string.IsNullOrEmpty(searchCriteria.HostName))
                    statement += @$" AND A.hostname like '%{EscapeSql(searchCriteria.HostName)}%'";

                if (!string.IsNullOrEmpty(searchCriteria.HostType))
                    statement += @$" AND A.hosttype = '{EscapeSql(searchCriteria.HostType)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    statement += @$" AND A.testscenario = '{EscapeSql(searchCriteria.TestScenario)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    statement += @$" AND A.testtype = '{EscapeSql(searchCriteria.TestType)}'";

                if (!string.IsNullOrEmpty(searchCriteria.Cycle))
                    statement += @$" AND A.cycle = '{EscapeSql(searchCriteria.Cycle)}'";

                if (!string.IsNullOrEmpty(searchCriteria.Tester))
                    statement += @$" AND A.tester like '%{EscapeSql(searchCriteria.Tester)}%'";

                // A blank Status hides 제외 cases, "All" shows every status including 제외, and any
                // other value matches that status only.
                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement += @$" AND A.status = '{EscapeSql(searchCriteria.Status)}'";
                else if (string.IsNullOrEmpty(searchCriteria.Status))
                {
                    statement += @$" AND A.status <> '{TestStatus.제외}'";
                }

                 // The chosen ORDER BY is followed by testcase as a tie-breaker, and LIMIT and
                 // OFFSET sit outside the R1 subquery, so the page is cut from the ordered rows.
                 statement += @$" ORDER BY {SafeOrderBy(searchCriteria.OrderBy)} , testcase) R1" +
                     $" LIMIT {limit} OFFSET {offset}";

                _logger.LogInformation("GetAllAsync statement : {statement}" , statement);

                // Only the selected summary columns are mapped; test step, expected result, dates
                // and history stay unset on each model.
                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    // No matching rows give an empty list, not null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            OperationalReadinessTest model = new OperationalReadinessTest();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.HostName = row["hostname"].ToString();
                            model.HostType = row["hosttype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.TestScenario = row["testscenario"].ToString();
                            model.Ts_Description = row["ts_description"].ToString();
                            model.Ts_Status = row["ts_status"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Description = row["description"].ToString();
                            model.Tester = row["tester"].ToString();
                            model.Status = row["status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetAllAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Counts the attachments stored for a test id; the id is compared as a quoted text
        /// literal.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetAttachmentCountAsync(string id)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");

            int count = 0;

            try
            {
                string statement = $"SELECT COUNT(ATTACHMENT_ID)  AS count " +
                    "FROM APIRUN_ATTACHMENT  " +
                    "WHERE OPERATIONAL_READINESS_TEST_ID = '" + EscapeSql(id) + "'";

                _logger.LogInformation("GetAttachmentCountAsync statement : {statement}", statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT always returns one row, so a test without attachments gives 0.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// One page of a test's attachment metadata, oldest CREATED_DATE first; the FILE content
        /// column is not read.
        /// </summary>
        async Task<List<Attachment>> IOperationalReadinessTestRepository.GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            int limit = (filter.PageSize);
            // Offset follows the same 1-based rule as GetAllAsync: PageNumber 2 with PageSize 10
            // skips 10 rows.
            int offset = (filter.PageNumber - 1) * filter.PageSize;

            try
            {
                string statement = @$"SELECT R1.* FROM"
                    + $"(SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE "
                    + $"FROM APIRUN_ATTACHMENT "
                    + $"WHERE OPERATIONAL_READINESS_TEST_ID = '{EscapeSql(id)}' "
                    + $"ORDER BY CREATED_DATE ) R1 "
                    + $"LIMIT {limit}"
                    + $" OFFSET {offset}";

                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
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
                _logger.LogInformation("GetAttachmentListAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// All attachments of a test whose FILE_NAME ends with fileType, without paging. RIGHT
        /// takes as many trailing characters as fileType has, so ".xlsx" compares the last five; an
        /// empty fileType compares zero characters and matches every attachment of the test.
        /// </summary>
        async Task<List<Attachment>> IOperationalReadinessTestRepository.GetAttachmentListAsync(string id, string fileType)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            try
            {
                string statement = @$"SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE "
                    + $"FROM APIRUN_ATTACHMENT "
                    + $"WHERE OPERATIONAL_READINESS_TEST_ID = '{EscapeSql(id)}' "
                    + $"AND RIGHT(FILE_NAME,{fileType.Length}) = '{EscapeSql(fileType)}'";

                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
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
                _logger.LogInformation("GetAttachmentListAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Writes one stored attachment to disk and returns the written file's full path, or an
        /// empty string when the id matches no row. The file goes under
        /// wwwroot/download/attachment/&lt;projectName&gt;, resolved against the process's current
        /// directory, and that folder is created when missing.
        /// </summary>
        async Task<string> IOperationalReadinessTestRepository.GetBinaryFileAsync(string attachmentId)
        {
            string ret = "";

            string strFileName = String.Empty;
            string strCateName = String.Empty;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            command.CommandText =
                                "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT " +
                                "WHERE ATTACHMENT_ID = @AttachmentId";
                            command.Parameters.AddWithValue("@AttachmentId", attachmentId);

                            using (MySqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // FILE_SIZE decides how many bytes are copied out of the
                                        // FILE column into the buffer, starting at offset 0 of
                                        // both.
                                        uint fileSize = reader.GetUInt32(reader.GetOrdinal("FILE_SIZE"));
                                        byte[] blob = new byte[fileSize];

                                        reader.GetBytes(reader.GetOrdinal("FILE"), 0, blob, 0, (int)fileSize);

                                        strCateName = reader["ATTACHMENT_ID"].ToString();
                                        strFileName = reader["FILE_NAME"].ToString();

                                        // FileInfo.Name keeps only the last part of the stored
                                        // name, so a stored name that contains folders still lands
                                        // directly in the project folder.
                                        FileInfo fileInfo = new FileInfo(strFileName);
                                        // Needs a current HTTP request whose Items hold
                                        // "projectName"; outside a request the accessor's
                                        // HttpContext is null.
                                        string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                                        string newRootPath = Path.Combine("wwwroot", "download", "attachment", projectName);
                                        DirectoryInfo dir = new DirectoryInfo(newRootPath);

                                        if (!dir.Exists)
                                            dir.Create();

                                        // Prefixing the attachment id keeps same-named files of
                                        // different attachments apart; id 12 with report.pdf is
                                        // written as 12-report.pdf.
                                        strFileName = Path.GetFullPath($"{newRootPath}/{strCateName}-{fileInfo.Name}");

                                        FileStream inFile = new FileStream(strFileName, FileMode.OpenOrCreate, FileAccess.Write);

                                        inFile.Write(blob, 0, (int)fileSize);
                                        inFile.Close();
                                    }
                                }

                                reader.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            // Holds the full output path only if a row was read; otherwise it is still the initial
            // empty string.
            ret = strFileName;

            return ret;
        }

        /// <summary>
        /// Loads every editable field of one case by id. With no matching row the model is returned
        /// as freshly constructed with nothing set, so callers get an empty object rather than
        /// null.
        /// </summary>
        async Task<EditOperationalReadinessTest> IOperationalReadinessTestRepository.GetByIdAsync(string id)
        {
            _logger.LogInformation("GetByIdAsync : Started");

            EditOperationalReadinessTest model = new EditOperationalReadinessTest();

            try
            {
                string statement = @$"SELECT A.OPERATIONAL_READINESS_TEST_ID As id,A.type,A.hostname,A.hosttype,A.testscenario,A.ts_description,A.testcase,A.description,A.testtype,A.planneddate,A.tester,A.teststep,A.expectedresult,A.cycle,A.status,A.execdate,A.testresult,A.history FROM APIRUN_OPERATIONAL_READINESS_TEST A  WHERE A.OPERATIONAL_READINESS_TEST_ID = '" + EscapeSql(id) + "'";

                _logger.LogInformation("GetByIdAsync statement : {statement}", statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // If several rows came back, the last one read would be the one left in
                        // the model.
                        foreach (DataRow row in dt.Rows)
                        {

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.HostName = row["hostname"].ToString();
                            model.HostType = row["hosttype"].ToString();
                            model.TestScenario = row["testscenario"].ToString();
                            model.Ts_Description = row["ts_description"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.PlannedDate = row["planneddate"].ToString();
                            model.Tester = row["tester"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Description = row["description"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.PlannedDate = row["planneddate"].ToString();
                            model.Tester = row["tester"].ToString();
                            model.TestStep = row["teststep"].ToString();
                            model.ExpectedResult = row["expectedresult"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.Status = row["status"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.TestResult = row["testresult"].ToString();
                            model.History = row["history"].ToString();

                        }
                    }

                    _logger.LogInformation("GetByIdAsync : Ended");
                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return model;
        }

        /// <summary>
        /// Counts cases for the criteria, using the same escaped filters as GetAllAsync and passing
        /// the text to _dbContext.Count. A blank or "All" Status adds no status condition here.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetCountAsync(OperationalReadinessTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetCountAsync : Started");

            int totalCnt = 0;

            try
            {
                string statement = $"SELECT IFNULL(COUNT(*),0) As count " +
                    $" FROM APIRUN_OPERATIONAL_READINESS_TEST A WHERE 1= 1";

                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += @$" AND A.type = '{EscapeSql(searchCriteria.Type)}'";

                if (!string.IsNullOrEmpty(searchCriteria.HostName))
                    statement += @$" AND A.hostname like '%{EscapeSql(searchCriteria.HostName)}%'";

                if (!string.IsNullOrEmpty(searchCriteria.HostType))
                    statement += @$" AND A.hosttype = '{EscapeSql(searchCriteria.HostType)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    statement += @$" AND A.testscenario = '{EscapeSql(searchCriteria.TestScenario)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    statement += @$" AND A.testtype = '{EscapeSql(searchCriteria.TestType)}'";

                if (!string.IsNullOrEmpty(searchCriteria.Cycle))
                    statement += @$" AND A.cycle = '{EscapeSql(searchCriteria.Cycle)}'";

                if (!string.IsNullOrEmpty(searchCriteria.Tester))
                    statement += @$" AND A.tester like '%{EscapeSql(searchCriteria.Tester)}%'";

                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement += @$" AND A.status = '{EscapeSql(searchCriteria.Status)}'";

                _logger.LogInformation("GetCountAsync statement : {statement}" , statement);

                totalCnt = await _dbContext.Count(statement);

                _logger.LogInformation("GetCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return totalCnt;
        }

        /// <summary>
        /// The highest cycle stored for a test type, or 0 when the type has no rows, through
        /// IFNULL.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetMaxCycleAsync(string testType)
        {
            _logger.LogInformation("GetMaxCycleAsync : Started");

            int ret = 0;

            try
            {
                string statement = $"SELECT IFNULL(MAX(cycle),0) FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testtype = '{EscapeSql(testType)}'";

                _logger.LogInformation("GetMaxCycleAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetMaxCycleAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetMaxCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Counts defect rows of a test whose tuntype is 'Y'; the default row AddAsync creates has
        /// tuntype 'N' and is not counted.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetOperationalReadinessTestDefectCountAsync(string id)
        {
            _logger.LogInformation("GetOperationalReadinessTestDefectCountAsync : Started");

            int ret = 0;

            try
            {
                string statement = @$"SELECT COUNT(DEFECT_ID) FROM APIRUN_DEFECT WHERE OPERATIONAL_READINESS_TEST_ID = '{EscapeSql(id)}' AND tuntype = 'Y'";

                _logger.LogInformation("GetOperationalReadinessTestDefectCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetOperationalReadinessTestDefectCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestDefectCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// One row per scenario, optionally limited to cases whose tester contains the given text;
        /// an empty tester or "All" means every tester.
        /// </summary>
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestRepository.GetOperationalReadinessListByTesterAsync(string tester, string testTool, string automation)
        {
            _logger.LogInformation("GetOperationalReadinessListByTesterAsync : Started");

            List<OperationalReadinessTestList> modelList = new List<OperationalReadinessTestList>();

            try
            {
                string statement = @$"SELECT A.type,A.hostname,A.hosttype,A.testtype,A.cycle,A.testscenario,A.ts_description,A.ts_status FROM APIRUN_OPERATIONAL_READINESS_TEST A  WHERE 1=1";

                if (!string.IsNullOrEmpty(tester) && tester != "All")
                    statement += @$" AND A.tester like '%{EscapeSql(tester)}%'";

                // Columns outside the GROUP BY, such as hostname or ts_status, come from one row
                // of each scenario as MySQL picks it; ts_status is written for a whole scenario at
                // once by SaveAsync and SaveOperationalReadinessTestStatusAsync.
                statement += @$" GROUP BY A.testscenario  ORDER BY A.testcase";

                _logger.LogInformation("GetOperationalReadinessListByTesterAsync statement : {statement}", statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            OperationalReadinessTestList model = new OperationalReadinessTestList();

                            model.Type = row["type"].ToString();
                            model.HostName = row["hostname"].ToString();
                            model.HostType = row["hosttype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.TestScenario = row["testscenario"].ToString();
                            model.Ts_Description = row["ts_description"].ToString();
                            model.Ts_Status = row["ts_status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessListByTesterAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetOperationalReadinessListByTesterAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Every cycle of one test case, each with its own id, dates, tester, status and result,
        /// ordered by cycle.
        /// </summary>
        async Task<List<OperationalReadinessTestCycleHistory>> IOperationalReadinessTestRepository.GetOperationalReadinessTestCycleHistoryAsync(string testCase)
        {
            _logger.LogInformation("GetOperationalReadinessTestCycleHistoryAsync : Started");

            List<OperationalReadinessTestCycleHistory> modelList = new List<OperationalReadinessTestCycleHistory>();

            try
            {
                string statement = $" SELECT  OPERATIONAL_READINESS_TEST_ID AS id, cycle, planneddate, execdate, tester, status, testresult FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testcase = '{EscapeSql(testCase)}' ORDER BY testcase, cycle";

                _logger.LogInformation("GetOperationalReadinessTestCycleHistoryAsync statement : " + statement);

                DataTable dt = await this._dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OperationalReadinessTestCycleHistory model = new OperationalReadinessTestCycleHistory();

                        model.Id = row["id"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.PlannedDate = row["planneddate"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Tester = row["tester"].ToString();
                        model.Status = row["status"].ToString();
                        model.TestResult = row["testresult"].ToString();

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation("GetOperationalReadinessTestCycleHistoryAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestCycleHistoryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the run records in APIRUN_PERF_DATA for a test, leaving out rows whose status is
        /// 'INIT'; GetOperationalReadinessTestHistorySummaryAsync pages over the same rows.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetOperationalReadinessTestHistoryCountAsync(string id)
        {
            _logger.LogInformation("GetOperationalReadinessTestHistoryCountAsync : Started");

            int ret = 0;

            try
            {
                string statement = @$"SELECT COUNT(*) FROM APIRUN_PERF_DATA A INNER JOIN APIRUN_OPERATIONAL_READINESS_TEST B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID WHERE B.OPERATIONAL_READINESS_TEST_ID = '{EscapeSql(id)}' AND A.status <> 'INIT'";

                _logger.LogInformation("GetOperationalReadinessTestHistoryCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetOperationalReadinessTestHistoryCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestHistoryCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Distinct test types found among all cases, in the order the query returns them; the log
        /// lines carry the name GetScenarioTestTypeAsync.
        /// </summary>
        async Task<List<string>> IOperationalReadinessTestRepository.GetOperationalReadinessTestTypeAsync()
        {
            _logger.LogInformation("GetScenarioTestTypeAsync : Started");

            List<string> testTypeList = new List<string>();

            try
            {
                string statement = $"SELECT DISTINCT testtype As testtype  FROM APIRUN_OPERATIONAL_READINESS_TEST";

                _logger.LogInformation("GetScenarioTestTypeAsync statement : {statement}", statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            testTypeList.Add(row["testtype"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetScenarioTestTypeAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestTypeAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return testTypeList;
        }

        /// <summary>
        /// Tuning rows from APIRUN_TUNING linked to the test with tuntype 'Y', most recently
        /// updated first, each joined with the test's type, host name, case and cycle.
        /// UpdateTestStatusAsync reads the status of these rows.
        /// </summary>
        public async Task<List<RelatedDefectList>> GetRelatedDefectListByIdAsync(string id)
        {
            _logger.LogInformation("GetRelatedDefectListByIdAsync : Started");

            List<RelatedDefectList> modelList = new List<RelatedDefectList>();

            try
            {
                // hostname comes back under the alias biztype and fills BizType; id is the
                // TUNING_ID, while the test id is carried separately into TestId.
                string statement = $@"SELECT    
                                            B.TUNING_ID As id,
                                            A.type As type,
                                            A.hostname As biztype,
                                            A.testcase As testcase,
                                            B.severity As severity,
                                            B.deftype As deftype,
                                            B.testtype As testtype,
                                            A.cycle As cycle,
                                            B.status As status,
                                            B.reviewer As reviewer,
                                            B.reviewdate As reviewdate ,
                                            B.team As team,
                                            B.responsible As responsible,
                                            B.description As description,
                                            B.OPERATIONAL_READINESS_TEST_ID AS OPERATIONAL_READINESS_TEST_ID
                                    FROM APIRUN_OPERATIONAL_READINESS_TEST A 
                                    INNER JOIN APIRUN_TUNING B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID 
                                    WHERE B.tuntype = 'Y' AND B.OPERATIONAL_READINESS_TEST_ID = '{EscapeSql(id)}'
                                    ORDER BY  B.UPDATED_DATE DESC";

                _logger.LogInformation("GetRelatedDefectListByIdAsync statement : {statement}" , statement);

                using (DataTable dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            RelatedDefectList model = new RelatedDefectList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.DefectType = row["deftype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.Status = row["status"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Team = row["team"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Description = row["description"].ToString();
                            model.TestId = row["OPERATIONAL_READINESS_TEST_ID"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetRelatedDefectListByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetRelatedDefectListByIdAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// How many rows use this test case name across all cycles and scenarios; a case copied
        /// into three cycles counts 3.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetTestCaseCountAsync(string testCase)
        {
            _logger.LogInformation("GetTestCaseCountAsync : Started");

            int ret = 0;

            try
            {
                string statement = @$"SELECT COUNT(testcase) FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testcase = '{EscapeSql(testCase)}'";

                _logger.LogInformation("GetTestCaseCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetTestCaseCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestCaseCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Imports the rows of a DataTable whose columns carry the Korean headers read below,
        /// adding each through AddAsync. Rows with an empty 테스트케이스ID are skipped, and rows whose
        /// scenario, case and cycle already exist are left as they are by AddAsync. Each row
        /// commits in its own transaction, so a failure stops the import with the earlier rows
        /// kept.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.ImportDBToOperationalReadinessTestInfoAsync(DataTable dt)
        {
            _logger.LogInformation("ImportDBToOperationalReadinessTestInfoAsync : Started");

            // AddAsync opens and closes this same connection for every row; the close in finally
            // runs once more at the end.
            await _dbContext.OpenConnection();

            try
            {
                if (dt.Rows.Count > 0)
                {

                    foreach (DataRow row in dt.Rows)
                    {
                        if (!string.IsNullOrEmpty(row["테스트케이스ID"].ToString()))
                        {
                            // Both status arguments are 미수행, so AddAsync also clears the exec
                            // date; the last three arguments are empty strings.
                            OperationalReadinessTest ort = new OperationalReadinessTest(
                             string.Empty,//Id
                             row["유형"].ToString(),         //Type
                             row["호스트명"].ToString(),         //HostName
                             row["호스트유형"].ToString(),         //HostType
                             row["테스트시나리오ID"].ToString(), //TestScenario
                             row["테스트시나리오명"].ToString(), //Ts_Description
                             row["테스트유형"].ToString(),   //TestType
                             row["차수"].ToString(),
                             row["테스트케이스ID"].ToString(), //TestCase
                             row["테스트케이스명"].ToString(), //Description
                             row["테스트예정일"].ToString(),
                             row["테스터"].ToString(),
                             row["테스트스텝"].ToString(),
                             row["기대결과"].ToString(),
                             TestStatus.미수행.ToString(),                //Status
                             TestStatus.미수행.ToString(),              //Ts_Satus
                             string.Empty,
                             string.Empty,
                             string.Empty
                             );

                            // The returned id, new or existing, is not needed here.
                            await AddAsync(ort);
                        }
                    }

                    _logger.LogInformation("ImportDBToOperationalReadinessTestInfoAsync : Ended");

                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ImportDBToOperationalReadinessTestInfoAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            return true;
        }

        /// <summary>
        /// Overwrites every stored field of the case with ort.Id, then recomputes ts_status for all
        /// cases sharing the saved TestScenario, all in one transaction. Returns true on success
        /// and rethrows on failure.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.SaveAsync(OperationalReadinessTest ort)
        {
            _logger.LogInformation("SaveAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            // UPDATED_DATE is a local-time literal; CREATED_DATE, automation and
                            // ts_status are left unchanged by this statement.
                            string statement = $@"UPDATE APIRUN_OPERATIONAL_READINESS_TEST SET type = @Type 
                            ,hostname = @HostName ,hosttype = @HostType ,testscenario = @TestScenario 
                            ,ts_description = @Ts_Description ,testtype = @TestType ,planneddate = @PlannedDate 
                            ,tester = @Tester ,testcase = @TestCase ,description = @Description 
                            ,teststep = @TestStep ,expectedresult = @ExpectedResult ,cycle = @Cycle 
                            ,status = @Status ,execdate = @ExecDate ,testresult = @TestResult 
                            ,history = @History ,UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' 
                            WHERE OPERATIONAL_READINESS_TEST_ID = @Id";

                            command.CommandText = statement;

                            command.Parameters.AddWithValue("@Type", ort.Type ?? string.Empty);
                            command.Parameters.AddWithValue("@HostName", ort.HostName ?? string.Empty);
                            command.Parameters.AddWithValue("@HostType", ort.HostType ?? string.Empty);
                            command.Parameters.AddWithValue("@TestScenario", ort.TestScenario ?? string.Empty);
                            command.Parameters.AddWithValue("@Ts_Description", ort.Ts_Description ?? string.Empty);
                            command.Parameters.AddWithValue("@TestType", ort.TestType ?? string.Empty);
                            command.Parameters.AddWithValue("@PlannedDate", ort.PlannedDate ?? string.Empty);
                            command.Parameters.AddWithValue("@Tester", ort.Tester ?? string.Empty);
                            command.Parameters.AddWithValue("@TestCase", ort.TestCase ?? string.Empty);
                            command.Parameters.AddWithValue("@Description", ort.Description ?? string.Empty);
                            command.Parameters.AddWithValue("@TestStep", ort.TestStep ?? string.Empty);
                            command.Parameters.AddWithValue("@ExpectedResult", ort.ExpectedResult ?? string.Empty);
                            command.Parameters.AddWithValue("@Cycle", ort.Cycle ?? string.Empty);
                            command.Parameters.AddWithValue("@Status", ort.Status ?? string.Empty);
                            command.Parameters.AddWithValue("@ExecDate", ort.ExecDate ?? string.Empty);
                            command.Parameters.AddWithValue("@TestResult", ort.TestResult ?? string.Empty);
                            command.Parameters.AddWithValue("@History", ort.History ?? string.Empty);
                            // The id is bound as given, without the empty-string fallback the
                            // other fields get.
                            command.Parameters.AddWithValue("@Id", ort.Id);

                            _logger.LogInformation("SaveOrTest statement : {statement}" , statement);

                            await command.ExecuteNonQueryAsync();

                            // The lookup reuses @TestScenario, still bound from the update, so it
                            // reads the scenario the case belongs to now, including the row just
                            // changed.
                            statement = "SELECT status FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testscenario = @TestScenario";

                            _logger.LogInformation("CreateScenarioTest statement : " + command.CommandText);

                            command.CommandText = statement;

                            // testStatus counts finished cases and turns into -1 on a failure;
                            // exceptStatusCount counts the rows read before the loop ends.
                            int testStatus = 0;
                            int exceptStatusCount = 0;

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                if (reader.HasRows)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        // The first 실패 sets -1 and stops reading. 제외 and 성공 each
                                        // count as finished, 미수행 leaves the count unchanged, and a
                                        // status matching none of these is counted only in the
                                        // total.
                                        if (reader["status"].ToString() == TestStatus.실패.ToString())
                                        {
                                            testStatus = -1;

                                            break;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.미수행.ToString())
                                        {
                                            testStatus = testStatus;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.제외.ToString())
                                        {
                                            testStatus++;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.성공.ToString())
                                        {
                                            testStatus++;
                                        }

                                        exceptStatusCount++;
                                    }

                                    await reader.CloseAsync();
                                }
                            }

                            // Maps the two counts to a scenario status. For example 성공, 제외, 성공
                            // gives 3 of 3 and 성공; 성공, 미수행 gives 1 of 2 and 수행중; only 미수행 rows
                            // give 0 and 미수행; any 실패 gives 실패.
                            if (testStatus == 0)
                            {
                                ort.Ts_Status = TestStatus.미수행.ToString();
                            }
                            else if (testStatus == -1)
                            {
                                ort.Ts_Status = TestStatus.실패.ToString();
                            }
                            else if (testStatus > 0 && testStatus < exceptStatusCount)
                            {
                                ort.Ts_Status = "수행중";
                            }
                            else if (testStatus > 0 && testStatus == exceptStatusCount)
                            {
                                ort.Ts_Status = TestStatus.성공.ToString();
                            }

                            // Writes the same ts_status to every case of the scenario; @Ts_Status
                            // is added next to the parameters already bound, and @TestScenario is
                            // reused.
                            statement = "UPDATE APIRUN_OPERATIONAL_READINESS_TEST SET ts_status = @Ts_Status WHERE testscenario = @TestScenario";

                            command.CommandText = statement;
                            command.Parameters.AddWithValue("@Ts_Status", ort.Ts_Status ?? string.Empty);

                            _logger.LogInformation("SaveOrTest statement : {statement}", statement);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("SaveAsync : Ended");

                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("SaveAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Attaches the file at fileName to a test under its bare file name, storing its bytes and
        /// size. If the test already has an attachment of that name nothing changes. Returns true
        /// in both cases.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.SaveAttachmentAsync(string id, string creator, string fileName)
        {
            _logger.LogInformation("SaveAttachmentAsync : Started");

            int Cnt = 0;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            FileStream fs;

                            // The whole file is read into memory in one call before any SQL runs,
                            // with the size taken from the stream length.
                            fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                            uint fileSize;
                            byte[] rawData;

                            fileSize = ((UInt32)fs.Length);
                            rawData = new byte[fileSize];
                            fs.Read(rawData, 0, ((System.Int32)fileSize));
                            fs.Close();

                            // fi.Name drops the folder, so a path such as upload/report.pdf is
                            // matched and stored as report.pdf.
                            FileInfo fi = new FileInfo(fileName);

                            var statement = $"SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT  " +
                                $"WHERE FILE_NAME = @FileName " +
                                $"AND OPERATIONAL_READINESS_TEST_ID = @Operational_Readiness_Test_Id";

                            command.CommandText = statement;

                            command.Parameters.AddWithValue("@FileName", fi.Name);
                            command.Parameters.AddWithValue("@Operational_Readiness_Test_Id", id);

                            _logger.LogInformation("SaveAttachmentAsync statement : " + statement , statement);

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                if (reader.HasRows)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        Cnt = Convert.ToInt32(reader["Cnt"].ToString());
                                    }

                                    await reader.CloseAsync();
                                }
                            }


                            // Only a count of 0 inserts and commits; otherwise the transaction is
                            // disposed without a commit, and since only the SELECT ran, the
                            // database is unchanged.
                            if (Cnt == 0)
                            {
                                statement = $"INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,OPERATIONAL_READINESS_TEST_ID,CREATED_DATE)VALUES(@Creator,@FileName,@FileSize,@File,@Operational_Readiness_Test_Id,'{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";

                                command.CommandText = statement;

                                // Cleared because @FileName and @Operational_Readiness_Test_Id are
                                // already bound from the count query.
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fi.Name);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Operational_Readiness_Test_Id", id);

                                _logger.LogInformation("SaveAttachmentAsync statement : {statement}" , statement);

                                await command.ExecuteNonQueryAsync();

                                await transaction.CommitAsync();

                                _logger.LogInformation("SaveAttachmentAsync : Ended");
                            }

                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("SaveAttachmentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Stores the content of realfilePath as the test's attachment named fileName. It inserts a
        /// new row, or, when that name is already attached to the test, replaces the stored
        /// creator, size and bytes. Returns true after either branch commits.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName)
        {
            _logger.LogInformation("SaveAttachmentAsync : Started");

            int Cnt = 0;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            FileStream fs;

                            fs = new FileStream(realfilePath, FileMode.Open, FileAccess.Read);

                            uint fileSize;
                            byte[] rawData;

                            fileSize = ((UInt32)fs.Length);
                            rawData = new byte[fileSize];
                            fs.Read(rawData, 0, ((System.Int32)fileSize));
                            fs.Close();

                            var statement = $"SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT  " +
                                $"WHERE FILE_NAME = @FileName AND OPERATIONAL_READINESS_TEST_ID = @Operational_Readiness_Test_Id";

                            command.CommandText = statement;

                            // The match uses fileName as given, not the name part of realfilePath,
                            // so the stored name can differ from the file that was read.
                            command.Parameters.AddWithValue("@FileName", fileName);
                            command.Parameters.AddWithValue("@Operational_Readiness_Test_Id", id);

                            _logger.LogInformation("SaveAttachment statement : " + statement , statement);

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                if (reader.HasRows)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        Cnt = Convert.ToInt32(reader["Cnt"].ToString());
                                    }

                                    await reader.CloseAsync();
                                }
                            }

                            if (Cnt == 0)
                            {
                                // A new row gets the same local time for both CREATED_DATE and
                                // UPDATED_DATE.
                                statement = $"INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,OPERATIONAL_READINESS_TEST_ID,CREATED_DATE,UPDATED_DATE)VALUES(@Creator,@FileName,@FileSize,@File,@Operational_Readiness_Test_Id,'{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}','{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";

                                command.CommandText = statement;

                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Operational_Readiness_Test_Id", id);

                                _logger.LogInformation("SaveAttachment statement : {statement}" , statement);

                                await command.ExecuteNonQueryAsync();

                                await transaction.CommitAsync();

                                _logger.LogInformation("SaveAttachment : Ended");
                            }
                            else
                            {
                                // Matches on test id and file name together; CREATED_DATE keeps
                                // its first value, and UPDATED_DATE is bound as a formatted local
                                // time string.
                                statement = $"UPDATE APIRUN_ATTACHMENT SET CREATOR = @Creator, FILE_SIZE = @FileSize, FILE = @File, UPDATED_DATE = @Updated_Date WHERE OPERATIONAL_READINESS_TEST_ID = @Operational_Readiness_Test_Id AND FILE_NAME = @FileName";

                                command.CommandText = statement;

                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@Creator", creator);
                                command.Parameters.AddWithValue("@FileName", fileName);
                                command.Parameters.AddWithValue("@FileSize", fileSize);
                                command.Parameters.AddWithValue("@File", rawData);
                                command.Parameters.AddWithValue("@Updated_Date", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                                command.Parameters.AddWithValue("@Operational_Readiness_Test_Id", id);

                                _logger.LogInformation("SaveAttachment statement : {statement}" , statement);

                                await command.ExecuteNonQueryAsync();

                                await transaction.CommitAsync();
                            }

                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("SaveAttachmentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Records a status, result and automation flag for one case and stamps execdate and
        /// UPDATED_DATE with the current local time. It then recomputes ts_status for the case's
        /// scenario, all in one transaction. Returns true once the commit succeeds; failures are
        /// rethrown, so false is never returned.
        /// </summary>
        public async Task<bool> SaveOperationalReadinessTestStatusAsync(string id, string testStatus, string testResult, string automation)
        {
            _logger.LogInformation("SaveOperationalReadinessTestStatusAsync : Started");

            bool ret = false;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    // command connection, transx 할당
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            string statement = $@"UPDATE APIRUN_OPERATIONAL_READINESS_TEST SET status = @TestStatus 
                            ,automation = @Automation 
                            ,execdate = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' 
                            ,testresult = @TestResult 
                            ,UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' 
                            WHERE OPERATIONAL_READINESS_TEST_ID = @Id";

                            command.CommandText = statement;

                            command.Parameters.AddWithValue("@TestStatus", testStatus ?? string.Empty);
                            command.Parameters.AddWithValue("@Automation", automation ?? string.Empty);
                            command.Parameters.AddWithValue("@TestResult", testResult ?? string.Empty);
                            command.Parameters.AddWithValue("@Id", id);

                            _logger.LogInformation("SaveOperationalReadinessTestStatusAsync statement : {statement}" , statement);

                            await command.ExecuteNonQueryAsync();

                            // The scenario is found through a subquery on @Id, still bound from
                            // the update, so the caller does not pass it.
                            statement = @"SELECT status, 
                                              testscenario 
                                        FROM APIRUN_OPERATIONAL_READINESS_TEST 
                                        WHERE testscenario = (SELECT testscenario FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE OPERATIONAL_READINESS_TEST_ID = @Id)";

                            command.CommandText = statement;

                            _logger.LogInformation("SaveOperationalReadinessTestStatusAsync statement : " + command.CommandText);

                            int scenarioStatus = 0;
                            int exceptStatusCount = 0;

                            string strStatus = string.Empty;
                            string strScenario = string.Empty;

                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                if (reader.HasRows)
                                {
                                    // Here only 성공 raises the count, unlike SaveAsync where 제외
                                    // also counts as finished; 성공 and 제외 in one scenario therefore
                                    // give 1 of 2 and 수행중. The first 실패 still sets -1 and stops
                                    // reading.
                                    while (reader.Read())
                                    {
                                        // Every returned row shares the scenario, so the value
                                        // kept from the last row read is the one used in the
                                        // update below.
                                        strScenario = reader["testscenario"].ToString();

                                        if (reader["status"].ToString() == TestStatus.실패.ToString())
                                        {
                                            scenarioStatus = -1;

                                            break;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.미수행.ToString())
                                        {
                                            scenarioStatus = scenarioStatus;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.제외.ToString())
                                        {
                                            scenarioStatus = scenarioStatus;
                                        }
                                        else if (reader["status"].ToString() == TestStatus.성공.ToString())
                                        {
                                            scenarioStatus++;
                                        }

                                        exceptStatusCount++;
                                    }

                                    reader.Close();
                                }
                            }

                            // Same mapping as in SaveAsync: 0 gives 미수행, -1 gives 실패, fewer
                            // finished than read gives 수행중, and all finished gives 성공.
                            if (scenarioStatus == 0)
                            {
                                strStatus = TestStatus.미수행.ToString();
                            }
                            else if (scenarioStatus == -1)
                            {
                                strStatus = TestStatus.실패.ToString();
                            }
                            else if (scenarioStatus > 0 && scenarioStatus < exceptStatusCount)
                            {
                                strStatus = "수행중";
                            }
                            else if (scenarioStatus > 0 && scenarioStatus == exceptStatusCount)
                            {
                                strStatus = TestStatus.성공.ToString();
                            }

                            statement = "UPDATE APIRUN_OPERATIONAL_READINESS_TEST SET ts_status = @Ts_Status WHERE testscenario = @TestScenario";

                            command.CommandText = statement;
                            command.Parameters.AddWithValue("@Ts_Status", strStatus);
                            command.Parameters.AddWithValue("@TestScenario", strScenario);

                            _logger.LogInformation("SaveOperationalReadinessTestStatusAsync statement : {statement}" , statement);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("SaveOperationalReadinessTestStatusAsync : Ended");

                            ret = true;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("SaveOperationalReadinessTestStatusAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Marks a case 성공 only when every linked tuning row from GetRelatedDefectListByIdAsync has
        /// the status 확인완료; a case with no linked rows also passes. The first row with another
        /// status ends the check, and the method returns false without writing anything.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.UpdateTestStatusAsync(string id, string testType)
        {
            bool passedEnabled = true;
            bool result = false;

            try
            {
                List<RelatedDefectList> defectList = await GetRelatedDefectListByIdAsync(id.ToString());

                foreach (RelatedDefectList defect in defectList)
                {
                    if (defect.Status != DefectStatus.확인완료.ToString())
                    {
                        passedEnabled = false;

                        break;
                    }
                }

                if (passedEnabled)
                {
                    // Stores the fixed result text and automation "N" through
                    // SaveOperationalReadinessTestStatusAsync, which also refreshes the scenario's
                    // ts_status; its true becomes the return value.
                    result = await SaveOperationalReadinessTestStatusAsync(id.ToString(), TestStatus.성공.ToString(), "연계결함 확인완료후 자동 업데이트됨", "N");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateTestStatusAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return result;
        }

        /// <summary>
        /// Runs one SELECT with bound parameters on the shared connection and closes it again.
        /// </summary>
        private async Task<DataTable> SelectAsync(string statement, Dictionary<string, object> parameters)
        {
            DataTable dt = new DataTable();

            await _dbContext.OpenConnection();

            try
            {
                using (MySqlCommand command = _dbContext.Connection.CreateCommand())
                {
                    command.CommandText = statement;

                    // Keys carry the @ sign and must match the names in the statement; values are
                    // bound with their own types, such as ints for LIMIT and OFFSET.
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }

                    // The adapter fills the table from the connection opened above; the finally
                    // below closes it even when the fill throws.
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        await adapter.FillAsync(dt);
                    }
                }
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            return dt;
        }

        /// <summary>
        /// Starts a new cycle for a test type by copying the latest cycle's cases as not run and
        /// opening a default defect row for each copy, in one transaction, as AddAsync does for a
        /// single case. If the test type has no rows, nothing is copied and true is still returned.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.AddCycleAsync(string testType)
        {
            _logger.LogInformation("AddCycleAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            // Tester, exec date and result are cleared, and both statuses start as
                            // 미수행. A null cycle counts as 0, so it becomes cycle 1.
                            command.CommandText = "INSERT INTO APIRUN_OPERATIONAL_READINESS_TEST( type, hostname, hosttype, testscenario, ts_description, testtype, testcase, description, planneddate, tester, teststep, expectedresult, automation, cycle, ts_status, status, execdate, testresult, CREATED_DATE) " +
                                "SELECT type, hostname, hosttype, testscenario, ts_description, testtype, testcase, description, planneddate, NULL, teststep, expectedresult, automation, IFNULL(cycle,0)+1, @NoRun, @NoRun, NULL, NULL, @CreatedDate " +
                                "FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE cycle = (SELECT MAX(cycle) FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testtype = @TestType) AND testtype = @TestType";

                            command.Parameters.AddWithValue("@NoRun", TestStatus.미수행.ToString());
                            command.Parameters.AddWithValue("@CreatedDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                            // A null test type is bound as an empty string and so matches only
                            // cases stored with an empty testtype.
                            command.Parameters.AddWithValue("@TestType", testType ?? string.Empty);

                            _logger.LogInformation("AddCycleAsync statement : " + command.CommandText);

                            // If the type has cycles 1 and 2, the copy reads the cycle 2 rows and
                            // writes them as cycle 3, leaving the older cycles untouched; history
                            // is not in the column list and is not copied.
                            await command.ExecuteNonQueryAsync();

                            // Runs after the copy, so MAX(cycle) now finds the new cycle.
                            command.CommandText = "INSERT INTO APIRUN_DEFECT (OPERATIONAL_READINESS_TEST_ID, deftype, testtype, tuntype, updatetype, closetype, detailtype, status, CREATED_DATE ) " +
                                "SELECT OPERATIONAL_READINESS_TEST_ID, 'NA', @TestType, 'N', 'N', 'N', 'NA', @Registered, @CreatedDate " +
                                "FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE cycle = (SELECT MAX(cycle) FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE testtype = @TestType) AND testtype = @TestType";

                            // @TestType and @CreatedDate stay bound from the copy, so the defect
                            // rows share its test type and timestamp; only @Registered is new.
                            command.Parameters.AddWithValue("@Registered", DefectStatus.등록됨.ToString());

                            _logger.LogInformation("AddCycleAsync defectinfo statement : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("AddCycleAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("AddCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// Deletes every case of one cycle of one test type in a single transaction.
        /// </summary>
        async Task<bool> IOperationalReadinessTestRepository.DeleteCycleAsync(string testType, string cycle)
        {
            _logger.LogInformation("DeleteCycleAsync : Started");

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = transaction;

                    try
                    {
                        try
                        {
                            // Only case rows of the given cycle and test type are deleted;
                            // APIRUN_DEFECT and APIRUN_ATTACHMENT rows are not touched by this
                            // statement. True is returned even when nothing matched.
                            command.CommandText = "DELETE FROM APIRUN_OPERATIONAL_READINESS_TEST WHERE cycle = @Cycle AND testtype = @TestType";
                            command.Parameters.AddWithValue("@Cycle", cycle);
                            command.Parameters.AddWithValue("@TestType", testType);

                            _logger.LogInformation("DeleteCycleAsync statement : " + command.CommandText);

                            await command.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("DeleteCycleAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("DeleteCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                            await transaction.RollbackAsync();

                            throw;
                        }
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
        /// WHERE conditions shared by the all-test list and its count. "All" and empty values mean
        /// no filter; the comma-separated test cases become one bound parameter each.
        /// </summary>
        private static string ListForAllTestFilter(Dictionary<string, object> parameters, string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation)
        {
            // The automation condition is always added, so a null automation binds an empty string
            // and lists only cases stored with an empty automation value.
            string statement = " AND A.automation = @Automation";
            parameters.Add("@Automation", automation ?? string.Empty);

            if (!string.IsNullOrEmpty(type) && type != "All")
            {
                statement += " AND A.type = @Type";
                parameters.Add("@Type", type);
            }
            // Host name and tester need an exact match here, where GetAllAsync uses LIKE
            // substrings.
            if (!string.IsNullOrEmpty(hostName) && hostName != "All")
            {
                statement += " AND A.hostname = @HostName";
                parameters.Add("@HostName", hostName);
            }
            if (!string.IsNullOrEmpty(tester) && tester != "All")
            {
                statement += " AND A.tester = @Tester";
                parameters.Add("@Tester", tester);
            }
            if (!string.IsNullOrEmpty(testScenario) && testScenario != "All")
            {
                statement += " AND A.testscenario = @TestScenario";
                parameters.Add("@TestScenario", testScenario);
            }
            // Each comma-separated value becomes its own parameter, so "TC1,TC2" adds @TestCase0
            // and @TestCase1 and the condition A.testcase IN (@TestCase0,@TestCase1). Values are
            // not trimmed, so "TC1, TC2" looks for " TC2" with its space.
            if (!string.IsNullOrEmpty(testCase))
            {
                string[] testCases = testCase.Split(',');
                List<string> names = new List<string>();
                for (int i = 0; i < testCases.Length; i++)
                {
                    names.Add("@TestCase" + i);
                    // Dictionary.Add throws on a repeated key, so the dictionary passed in must
                    // not already hold these names; GetListForAllTestAsync adds only @NoRun
                    // beforehand.
                    parameters.Add("@TestCase" + i, testCases[i]);
                }
                statement += " AND A.testcase IN (" + string.Join(",", names) + ")";
            }

            return statement;
        }

        /// <summary>
        /// Tests with their run aggregates from APIRUN_PERF_DATA (joined on the test id, as the
        /// history count is). For automated tests the status comes from the runs and is 미수행 when
        /// there is none; otherwise the stored status is used.
        /// </summary>
        private async Task<List<OperationalReadinessTestList>> GetListForAllTestAsync(PaginationFilter? filter, string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation)
        {
            _logger.LogInformation("GetListForAllTestAsync : Started");

            List<OperationalReadinessTestList> modelList = new List<OperationalReadinessTestList>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            try
            {
                // B.status is not aggregated, so with several runs the value comes from one row of
                // the group as MySQL picks it.
                string status = automation == "Y" ? "IFNULL(B.status,@NoRun)" : "A.status";
                parameters.Add("@NoRun", TestStatus.미수행.ToString());

                // The LEFT JOIN keeps cases without runs: their cnt is 0 through IFNULL, while
                // execdate and avgtime are NULL and become empty strings in the model. Grouping by
                // the test id yields one row per case, so the row count equals what
                // GetListForAllTestCountAsync returns. AVG is rounded to a whole number.
                string statement = "SELECT R1.* FROM ( SELECT A.OPERATIONAL_READINESS_TEST_ID As id,A.type As type,A.hostname As hostname,A.hosttype As hosttype,A.testscenario As testscenario,A.testtype As testtype,A.cycle As cycle,A.testcase As testcase,A.description As description," +
                                   $"MAX(B.execdate) As execdate,{status} As status,IFNULL(SUM(B.cnt),0) cnt,ROUND(AVG(B.avgtime),0) As avgtime " +
                                   "FROM APIRUN_OPERATIONAL_READINESS_TEST A LEFT JOIN APIRUN_PERF_DATA B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID WHERE 1=1" +
                                   ListForAllTestFilter(parameters, type, hostName, tester, testScenario, testCase, automation) +
                                   " GROUP BY A.type,A.hostname,A.hosttype,A.testscenario,A.testtype,A.cycle,A.testcase,A.description,A.OPERATIONAL_READINESS_TEST_ID" +
                                   " ORDER BY A.type) R1";

                // A null filter, passed by the unpaged overload, returns every row; otherwise
                // limit and offset are bound, e.g. PageNumber 2 with PageSize 50 gives LIMIT 50
                // OFFSET 50.
                if (filter != null)
                {
                    statement += " LIMIT @Limit OFFSET @Offset";
                    parameters.Add("@Limit", filter.PageSize);
                    parameters.Add("@Offset", (filter.PageNumber - 1) * filter.PageSize);
                }

                _logger.LogInformation("GetListForAllTestAsync statement : {statement}", statement);

                // SelectAsync opens and closes the shared connection just for this query.
                using (DataTable dt = await SelectAsync(statement, parameters))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OperationalReadinessTestList model = new OperationalReadinessTestList();

                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.HostName = row["hostname"].ToString();
                        model.HostType = row["hosttype"].ToString();
                        model.TestScenario = row["testscenario"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Description = row["description"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Status = row["status"].ToString();
                        model.Cnt = row["cnt"].ToString();
                        model.AvgTime = row["avgtime"].ToString();

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation("GetListForAllTestAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// One page of the all-test list; PageNumber is 1-based.
        /// </summary>
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestRepository.GetListForAllTestAsync(PaginationFilter filter, string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation)
        {
            return await GetListForAllTestAsync(filter, type, hostName, tester, testScenario, testCase, automation);
        }

        /// <summary>
        /// The whole all-test list in one call.
        /// </summary>
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestRepository.GetListForAllTestAsync(string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation)
        {
            return await GetListForAllTestAsync(null, type, hostName, tester, testScenario, testCase, automation);
        }

        /// <summary>
        /// Number of tests the all-test list returns for the same filters.
        /// </summary>
        async Task<int> IOperationalReadinessTestRepository.GetListForAllTestCountAsync(string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation)
        {
            _logger.LogInformation("GetListForAllTestCountAsync : Started");

            int count = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            try
            {
                // Built with the same filter method, so conditions and bound values match the
                // list; no join is needed because the list yields one row per case.
                string statement = "SELECT COUNT(*) AS cnt FROM APIRUN_OPERATIONAL_READINESS_TEST A WHERE 1=1" +
                                   ListForAllTestFilter(parameters, type, hostName, tester, testScenario, testCase, automation);

                _logger.LogInformation("GetListForAllTestCountAsync statement : {statement}", statement);

                using (DataTable dt = await SelectAsync(statement, parameters))
                {
                    // COUNT(*) always returns exactly one row, so Rows[0] exists even when nothing
                    // matches.
                    count = Convert.ToInt32(dt.Rows[0]["cnt"]);
                }

                _logger.LogInformation("GetListForAllTestCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// One page of the test's runs, newest first, with the same filter as
        /// GetOperationalReadinessTestHistoryCountAsync so the total agrees with the rows.
        /// </summary>
        async Task<List<OperationalReadinessTestHistory>> IOperationalReadinessTestRepository.GetOperationalReadinessTestHistorySummaryAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync : Started");

            List<OperationalReadinessTestHistory> list = new List<OperationalReadinessTestHistory>();

            try
            {
                // Rows are ordered newest first inside R1, and the LIMIT and OFFSET outside it cut
                // one page from that order.
                string statement = "SELECT * FROM( SELECT B.type AS type, B.hostname AS hostname, B.tester AS tester, A.svcid AS step, A.execdate AS execdate, A.status AS status, A.avgtime AS avgtime, A.comment AS testresult" +
                                   " FROM APIRUN_PERF_DATA A" +
                                   " INNER JOIN APIRUN_OPERATIONAL_READINESS_TEST B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID" +
                                   " WHERE B.OPERATIONAL_READINESS_TEST_ID = @Id" +
                                   " AND A.status <> 'INIT'" +
                                   " ORDER BY A.execdate DESC) R1 LIMIT @Limit OFFSET @Offset";

                // Limit and offset are bound as ints; PageNumber 1 gives offset 0.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "@Id", id },
                    { "@Limit", filter.PageSize },
                    { "@Offset", (filter.PageNumber - 1) * filter.PageSize }
                };

                _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync statement : " + statement);

                using (DataTable dt = await SelectAsync(statement, parameters))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OperationalReadinessTestHistory model = new OperationalReadinessTestHistory();

                        // As in the scenario history, the grouping column and the tester are
                        // reported as Team and Developer; for these tests the grouping column is
                        // the host name.
                        model.Type = row["type"].ToString();
                        model.Team = row["hostname"].ToString();
                        model.Developer = row["tester"].ToString();
                        model.Step = row["step"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Status = row["status"].ToString();
                        model.AvgTime = row["avgtime"].ToString();
                        // The stored comment goes through Util.DecodeMessageFromBase64 before it
                        // becomes TestResult.
                        model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());

                        list.Add(model);
                    }
                }

                _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestHistorySummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return list;
        }

        /// <summary>
        /// Runs per day and status between the two dates (inclusive, compared as text). The day is
        /// labelled MM-DD.
        /// </summary>
        async Task<List<OperationalReadinessTestTrend>> IOperationalReadinessTestRepository.GetTestHistoryTrendAsync(string id, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryTrendAsync : Started");

            List<OperationalReadinessTestTrend> modelList = new List<OperationalReadinessTestTrend>();

            try
            {
                // SUBSTR(A.execdate,6,5) takes characters 6 to 10, the MM-dd part of a yyyy-MM-dd
                // HH:mm:ss value, while grouping and ordering use the first ten characters, the
                // full day. The same MM-dd in different years therefore gives separate rows with
                // the same label.
                string statement = "SELECT SUBSTR(A.execdate,6,5) AS execdate, A.status AS status, COUNT(*) AS cnt" +
                                   " FROM APIRUN_PERF_DATA A" +
                                   " INNER JOIN APIRUN_OPERATIONAL_READINESS_TEST B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID" +
                                   " WHERE B.OPERATIONAL_READINESS_TEST_ID = @Id" +
                                   " AND A.execdate BETWEEN @StartDate AND @EndDate" +
                                   " AND A.status <> 'INIT'" +
                                   " GROUP BY SUBSTR(A.execdate,1,10), A.status" +
                                   " ORDER BY SUBSTR(A.execdate,1,10)";

                // A null date binds as an empty string. An end value given as a bare day ends at
                // the very start of that day, so runs later that day fall outside unless the end
                // value carries a time.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "@Id", id },
                    { "@StartDate", startDate ?? string.Empty },
                    { "@EndDate", endDate ?? string.Empty }
                };

                _logger.LogInformation("GetTestHistoryTrendAsync statement : {statement}", statement);

                using (DataTable dt = await SelectAsync(statement, parameters))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OperationalReadinessTestTrend model = new OperationalReadinessTestTrend();

                        model.ExecDate = row["execdate"].ToString();
                        model.Status = row["status"].ToString();
                        model.Count = row["cnt"].ToString();

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation("GetTestHistoryTrendAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryTrendAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Share of each status among the test's runs between the two dates, in whole percent.
        /// </summary>
        async Task<List<OperationalReadinessTestTrend>> IOperationalReadinessTestRepository.GetTestHistoryRatioAsync(string id, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryRatioAsync : Started");

            List<OperationalReadinessTestTrend> modelList = new List<OperationalReadinessTestTrend>();

            try
            {
                // The shared FROM and WHERE text is used twice, once grouped by status and once
                // for the total, so both subqueries read the same runs with the same three
                // parameters.
                string runs = " FROM APIRUN_PERF_DATA A" +
                              " INNER JOIN APIRUN_OPERATIONAL_READINESS_TEST B ON A.OPERATIONAL_READINESS_TEST_ID = B.OPERATIONAL_READINESS_TEST_ID" +
                              " WHERE B.OPERATIONAL_READINESS_TEST_ID = @Id" +
                              " AND A.execdate BETWEEN @StartDate AND @EndDate" +
                              " AND A.status <> 'INIT'";

                // Each status count is divided by the total from the one-row subquery B and
                // rounded to a whole percent: 3 of 8 runs gives 37.5, shown as 38. Three statuses
                // with one run each give 33 apiece, so the shares need not add up to 100. With no
                // runs in range the grouped subquery is empty and no row is returned.
                string statement = "SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt" +
                                   " FROM (SELECT A.status AS status, COUNT(*) AS cnt" + runs + " GROUP BY A.status) A," +
                                   " (SELECT COUNT(*) AS cnt" + runs + ") B";

                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "@Id", id },
                    { "@StartDate", startDate ?? string.Empty },
                    { "@EndDate", endDate ?? string.Empty }
                };

                _logger.LogInformation("GetTestHistoryRatioAsync statement : {statement}", statement);

                using (DataTable dt = await SelectAsync(statement, parameters))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        OperationalReadinessTestTrend model = new OperationalReadinessTestTrend();

                        model.Status = row["status"].ToString();
                        model.Count = row["cnt"].ToString();

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation("GetTestHistoryRatioAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryRatioAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }
    }
}
