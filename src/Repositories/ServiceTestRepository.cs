/*
 * Reads and writes service-test records, their tuning links, performance history and file
 * attachments in a MySQL database through the injected IMySqldbConnect helper. Read methods build
 * a SQL string, pass it to the helper's Dt, Select or Count calls, and copy each result column
 * into a DTO as a string. Write methods open the shared connection, run their commands inside one
 * transaction, commit, and close the connection in a finally block. Test results are
 * Base64-encoded on the way in and decoded on the way out, so both directions must stay in step.
 * Paged list methods use LIMIT/OFFSET and have separate count methods for totals, and every catch
 * block logs the error and rethrows it.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceTestDTO;
using Backend.Models.SystemDTO;
using Backend.Models.TuningDTO;
using MySql.Data.MySqlClient;
using System.Data;
using System.Text;

namespace Backend.Repositories
{
    /// <summary>
    /// Implements IServiceTestRepository. Most members are explicit interface implementations,
    /// reachable only through the interface. GetLastCycleAsync, GetPeakDayAsync and
    /// GetTestHistoryRatioAsync are public and can also be called on the class itself.
    /// </summary>
    public class ServiceTestRepository : IServiceTestRepository
    {
        /// <summary>
        /// Receives a Started marker from most methods, the SQL text before it runs, an Ended
        /// marker on success, and error messages from every catch block.
        /// </summary>
        private readonly ILogger<ServiceTestRepository> _logger;
        /// <summary>
        /// Used only by GetBinaryFileAsync, which reads the projectName item of the current request
        /// to choose the download subfolder.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Shared database helper. Write methods call OpenConnection, build commands and
        /// transactions on its Connection, and call CloseConnection in finally. Read methods pass a
        /// finished SQL string to its Dt, Select and Count helpers.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Source of the alert settings whose RESPONSE_TIME entry gives GetAllAsync and
        /// GetCountAsync their response-time thresholds.
        /// </summary>
        private readonly ISystemRepository _systemRepository;

        /// <summary>
        /// Stores the injected services. No database work happens here.
        /// </summary>
        public ServiceTestRepository(ILogger<ServiceTestRepository> logger, IHttpContextAccessor httpContextAccessor, IMySqldbConnect dbContext, ISystemRepository systemRepository )
        {
            _logger = logger;
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _systemRepository = systemRepository;

        }

        //INSERT
        async Task<int> IServiceTestRepository.AddAsync(ServiceTest serviceTest)
        {
            // Inserts one test row and returns the highest SERVICE_TEST_ID read back inside the
            // same transaction. The service is located by its svcid through a subquery, so the
            // caller supplies the svcid text rather than the numeric SERVICE_ID.
            _logger.LogInformation("AddAsync : Started");
            // Holds the id returned to the caller. It is set from the MAX query below.
            int maxId = 0;


            // The connection must be open before CreateCommand and BeginTransaction, because both
            // use _dbContext.Connection.
            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())

            {
                // Binding the command to the transaction makes the insert and the MAX read below
                // run inside it. They are then committed or rolled back together.
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {

                    // CREATED_DATE is written as local time formatted yyyy-MM-dd HH:mm:ss, the
                    // same layout the other writers in this class use. All other values go through
                    // parameters. If no APIRUN_SERVICE row has the given svcid, the subquery
                    // yields NULL for SERVICE_ID.
                    command.CommandText = "INSERT INTO APIRUN_SERVICE_TEST " +
                        "( cycle, execdate, status, testresult, comment, REST_BUILDER_ID, " +
                        "SERVICE_ID, CREATED_DATE " +
                        " ) " +
                        " VALUES(" +
                        "@Cycle, " +
                        "@ExecDate, " +
                        "@Status, " +
                        "@TestResult, " +
                        "@Comment," +
                        "@RestBuilder_Id," +
                        "(SELECT SERVICE_ID FROM APIRUN_SERVICE WHERE svcid = @SvcId), " +
                        "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                    command.Parameters.AddWithValue("@Cycle", serviceTest.Cycle);
                    command.Parameters.AddWithValue("@ExecDate", serviceTest.ExecDate);
                    command.Parameters.AddWithValue("@Status", serviceTest.Status);
                    // TestResult is stored Base64-encoded. GetByIdAsync decodes it with
                    // Util.DecodeMessageFromBase64, so the two sides must change together.
                    command.Parameters.AddWithValue("@TestResult", Util.EncodeMessageToBase64(serviceTest.TestResult));
                    command.Parameters.AddWithValue("@Comment", serviceTest.Comment);
                    command.Parameters.AddWithValue("@RestBuilder_Id", serviceTest.RestBuilder_Id);
                    command.Parameters.AddWithValue("@SvcId", serviceTest.SvcId);

                    _logger.LogInformation("AddAsync add statement : " + command.CommandText);

                    // rc is the number of affected rows. It decides below whether the transaction
                    // is committed.
                    int rc = await command.ExecuteNonQueryAsync();

                    // Reuses the same command and transaction. The insert parameters stay
                    // attached, but this statement references none of them. MAX runs inside the
                    // open transaction, so it sees the row just inserted.
                    command.CommandText = "SELECT MAX(SERVICE_TEST_ID) As id FROM APIRUN_SERVICE_TEST";
                    _logger.LogInformation("AddAsync statement : " + command.CommandText);

                    // The reader is closed before anything else uses the connection, because a
                    // MySQL connection allows only one open reader at a time.
                    using (MySqlDataReader mdr1 = command.ExecuteReader())
                    {
                        while (mdr1.Read())
                        {
                            // MAX returns a single row, so this assignment happens once. The value
                            // passes through ToString before Convert.ToInt32.
                            maxId = Convert.ToInt32(mdr1["id"].ToString());

                        }
                        mdr1.Close();
                    }

                    // Commits only when exactly one row was inserted. With any other count the
                    // transaction is never committed and is disposed by the using block, yet maxId
                    // is still returned.
                    if (rc == 1)
                    {
                        myTrans.Commit();
                    }



                    _logger.LogInformation("AddAsync : Ended");
                }
                catch (Exception ex)
                {
                    // The ?? operator binds looser than +, so when an inner exception exists only
                    // its message is logged. Otherwise the outer message is logged followed by its
                    // stack trace. Every catch block in this class uses the same expression.
                    _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    // Undoes the insert before the exception is rethrown to the caller.
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the shared connection is closed even
                    // while an exception propagates.
                    await _dbContext.CloseConnection();

                }

            }


            // Returned after the using blocks, once the connection has been closed.
            return maxId;
        }




        /// <summary>
        /// Loads one service test by SERVICE_TEST_ID, together with its service fields and tuning
        /// link. All joins are INNER, so a test without any APIRUN_TUNING row produces no result.
        /// In that case the caller receives an EditServiceTest with default values rather than
        /// null.
        /// </summary>
        async Task<EditServiceTest> IServiceTestRepository.GetByIdAsync(string id)
        {
            _logger.LogInformation("GetByIdAsync : Started");
            // Created up front so that an empty result still returns an object.
            EditServiceTest model = new EditServiceTest();

            try
            {

                // Every column gets an alias so the row indexer below can read it by name.
                // defect_Status is the tuning row's status, kept separate from the test's own
                // status.
                var statement = "SELECT C.SERVICE_TEST_ID As id " +
                              ",A.type As type " +
                              ",A.biztype As biztype " +
                              ",A.bizdetail As bizdetail " +
                              ",A.scnid As scnid " +
                              ",A.scnname As scnname " +
                              ",A.priority As priority " +
                              ",A.automation As automation " +
                              ",A.team As team " +
                              ",A.developer As developer " +
                              ",A.svcid As svcid " +
                              ",A.svcname As svcname " +
                              ",C.cycle As cycle " +
                              ",C.execdate As execdate " +
                              ",C.tester As tester " +
                              ",C.status As status " +
                              ",C.testresult As testresult " +
                              ",C.comment As comment " +
                              ",C.history As history " +
                              ",C.SERVICE_ID As SERVICE_ID " +
                              ",B.TUNING_ID As TUNING_ID " +
                              ",B.status As defect_Status";


                // id is appended to the SQL text as it is, so it must be a numeric SERVICE_TEST_ID
                // string.
                statement += " FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID " +
                                      " INNER JOIN APIRUN_TUNING B ON C.SERVICE_TEST_ID = B.SERVICE_TEST_ID " +
                                            " WHERE C.SERVICE_TEST_ID = " + id;


                _logger.LogInformation("GetByIdAsync statement1 : " + statement);

                // Dt returns a DataTable, which is disposed when this block ends.
                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        // Each row overwrites every field. When several tuning rows match one
                        // test, the values from the last row returned are kept.
                        foreach (DataRow row in dt.Rows)
                        {
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.BizDetail = row["bizdetail"].ToString();
                            // DataRow lookup by column name ignores case when no two columns
                            // differ only by case, so scnId finds the scnid alias. The same
                            // applies to svcId below.
                            model.ScnId = row["scnId"].ToString();
                            model.ScnName = row["scnname"].ToString();
                            model.Priority = row["priority"].ToString();
                            model.Automation = row["automation"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.SvcId = row["svcId"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Tester = row["tester"].ToString();
                            // Decoded to match the Base64 encoding applied by AddAsync and
                            // SaveAsync.
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                            model.Comment = row["comment"].ToString();
                            model.History = row["history"].ToString();
                            model.Tuning_Id = row["TUNING_ID"].ToString();
                            model.Defect_Status = row["defect_status"].ToString();
                            model.Service_Id = row["SERVICE_ID"].ToString();
                        }

                    }

                }


                _logger.LogInformation("GetByIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return model;
        }

        /// <summary>
        /// Updates the editable fields of one test row, identified by SERVICE_TEST_ID, inside a
        /// transaction. Returns true whenever no exception occurs.
        /// </summary>
        async Task<bool> IServiceTestRepository.SaveAsync(string id, ServiceTest serviceTest)
        {
            _logger.LogInformation("SaveAsync : Started");

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())

            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    string statement = "";

                    // Both execdate and UPDATED_DATE are set to the current local time in
                    // yyyy-MM-dd HH:mm:ss form, so the caller's ExecDate is not written by this
                    // statement. cycle, status, tester, the result, comment, history and the
                    // builder id come from parameters.
                    statement = "UPDATE APIRUN_SERVICE_TEST " +
                                 "SET cycle = @Cycle" +
                                 " ,execdate = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                 " ,status = @Status" +
                                 " ,tester = @Tester" +
                                 " ,testresult = @TestResult" +
                                 " ,comment = @Comment" +
                                 " ,history = @History" +
                                 " ,REST_BUILDER_ID = @RestBuilder_Id " +
                                " ,UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +
                                " WHERE SERVICE_TEST_ID = @Id";

                    command.CommandText = statement;
                    command.Parameters.AddWithValue("@Cycle", serviceTest.Cycle);
                    command.Parameters.AddWithValue("@Status", serviceTest.Status);
                    command.Parameters.AddWithValue("@Tester", serviceTest.Tester);
                    // Encoded the same way as in AddAsync, so GetByIdAsync can decode it.
                    command.Parameters.AddWithValue("@TestResult", Util.EncodeMessageToBase64(serviceTest.TestResult));
                    command.Parameters.AddWithValue("@Comment", serviceTest.Comment);
                    command.Parameters.AddWithValue("@History", serviceTest.History);
                    command.Parameters.AddWithValue("@RestBuilder_Id", serviceTest.RestBuilder_Id);
                    // The id string is bound as a parameter and compared with SERVICE_TEST_ID.
                    command.Parameters.AddWithValue("@Id", id);

                    _logger.LogInformation("SaveAsync statement : {statement}", statement);

                    // The affected-row count is not checked, so an id that matches no row still
                    // commits and returns true.
                    await command.ExecuteNonQueryAsync();


                    // Committed directly after the single update. An exception raised before this
                    // point is rolled back in the catch block.
                    myTrans.Commit();

                    _logger.LogInformation("SaveAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();

                }
            }

            return true;
        }


        /// <summary>
        /// Lists the tuning entries with tuntype 'Y' attached to one service test, newest
        /// UPDATED_DATE first. The joins to the test and service rows give each entry the service
        /// type, business type, svcid and the test's cycle.
        /// </summary>
        async Task<List<RelatedTuningList>> IServiceTestRepository.GetRelatedTuningListByIdAsync(string id)
        {
            _logger.LogInformation("GetRelatedTuningListByIdAsync : Started");

            List<RelatedTuningList> modelList = new List<RelatedTuningList>();

            try
            {


                // The id is appended directly to the SQL text as a numeric SERVICE_TEST_ID. The
                // alias id here is the TUNING_ID, not the test id.
                var statement = "SELECT C.TUNING_ID As id" +
                             " ,A.type As type" +
                             " ,A.biztype As biztype" +
                             " ,A.svcid As svcid" +
                             " ,C.severity As severity" +
                             " ,C.deftype As deftype" +
                             " ,C.testtype As testtype" +
                             " ,B.cycle As cycle" +
                             " ,C.status As status" +
                             " ,C.reviewer As reviewer" +
                             " ,C.reviewdate As reviewdate" +
                             " ,C.team As team" +
                             " ,C.responsible As responsible" +
                             " ,C.description As description" +
                             " ,C.SERVICE_TEST_ID AS SERVICE_TEST_ID" +
                             " FROM   APIRUN_SERVICE A" +
                             " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID " +
                             " INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID " +
                             " WHERE C.tuntype = 'Y'" +
                             " AND B.SERVICE_TEST_ID = " + id +
                             " ORDER BY  C.UPDATED_DATE DESC";


                _logger.LogInformation("GetRelatedTuningListByIdAsync statement : {statement}", statement);

                // Each row becomes a new RelatedTuningList. An empty result returns an empty list,
                // never null.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            RelatedTuningList model = new RelatedTuningList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            // TestCase is filled from the service's svcid column.
                            model.TestCase = row["svcid"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.DefectTYpe = row["deftype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.Status = row["status"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Team = row["team"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Description = row["description"].ToString();
                            // FK_Id carries the owning SERVICE_TEST_ID back to the caller.
                            model.FK_Id = row["SERVICE_TEST_ID"].ToString();
                            modelList.Add(model);
                        }
                    }

                }


                _logger.LogInformation("GetRelatedTuningListByIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRelatedTuningListByIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns the highest cycle number in APIRUN_SERVICE_TEST through the Select helper. There
        /// are three outcomes: 0 when the helper returns no rows, 1 when a row comes back whose
        /// first value is empty, and otherwise the parsed maximum. For example, a stored maximum of
        /// 3 returns 3.
        /// </summary>
        public async Task<int> GetLastCycleAsync()
        {
            _logger.LogInformation("GetLastCycleAsync : Started");


            // Default kept when the returned value is null or empty.
            int lastCycle = 1;
            try
            {
                var statement = "SELECT MAX(Cycle) FROM APIRUN_SERVICE_TEST";

                _logger.LogInformation("GetLastCycleAsync statement : {statement}", statement);

                var lst = await _dbContext.Select(statement);

                if (lst.Count > 0)
                {
                    // Each element is a String[] holding one row's columns. Only the first column,
                    // the MAX value, is read, and the last row wins.
                    foreach (String[] str in lst)
                    {
                        if (!string.IsNullOrEmpty(str[0].ToString()))
                        {
                            lastCycle = Convert.ToInt32(str[0]);
                        }
                    }

                    _logger.LogInformation("GetLastCycleAsync : Ended");
                }
                else
                {
                    _logger.LogInformation("GetLastCycleAsync : Ended");
                    // Returned when the helper gives back no rows at all. This differs from the
                    // empty-value case above, which keeps 1.
                    return 0;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetLastCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return lastCycle;
        }


        /// <summary>
        /// Pages through the performance-data rows of one service, identified by its numeric
        /// SERVICE_ID. Rows with status INIT are skipped, and the newest execdate comes first.
        /// GetServiceTestHistoryCountAsync counts the same rows to give the total.
        /// </summary>
        async Task<List<ServiceTestHistory>> IServiceTestRepository.GetServiceTestHistorySummaryAsync(PaginationFilter filter,string id )
        {
            _logger.LogInformation("GetServiceTestHistorySummaryAsync : Started");

            List<ServiceTestHistory> modelList = new List<ServiceTestHistory>();

            try
            {
                // Page numbers start at 1. PageNumber 3 with PageSize 10 gives LIMIT 10 OFFSET 20,
                // and PageNumber 1 gives OFFSET 0.
                int limit = filter.PageSize;
                int offset = (filter.PageNumber - 1) * filter.PageSize;

                // The ordered query is wrapped as R1 so that LIMIT and OFFSET apply to rows that
                // are already sorted. The performance row's svcid is reported as step, and its
                // comment column is aliased testresult.
                var statement = " SELECT * FROM ( " 
                                + " SELECT  B.type AS type,B.team AS team,B.developer AS developer,A.svcid AS step,A.execdate AS execdate,A.status AS status,A.avgtime AS avgtime,A.comment AS testresult "
                                + "   FROM APIRUN_PERF_DATA A"
                                + "   INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid "
                                + "   WHERE B.SERVICE_ID = " + id
                                + "   AND A.status <> 'INIT'"
                                + "   ORDER BY A.execdate DESC) R1" 
                                + "   LIMIT " + limit.ToString() + "   OFFSET " + offset.ToString();
                _logger.LogInformation("GetServiceTestHistorySummaryAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestHistory model = new ServiceTestHistory();

                            model.Type = row["type"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.Step = row["step"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            // The comment column is Base64-decoded like TestResult elsewhere, so
                            // it is expected to contain Base64 text.
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());

                            modelList.Add(model);
                        }


                    }
                }

               
            
                    _logger.LogInformation("GetServiceTestHistorySummaryAsync : Ended");
                
            }
            catch (Exception ex)
            {
                _logger.LogError("GetServiceTestHistorySummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Finds the day with the largest summed cnt among APM and AT rows of APIRUN_PERF_DATA and
        /// returns its ten-character day prefix. Returns an empty string when no such rows exist.
        /// </summary>
        public async Task<string> GetPeakDayAsync()
        {
            _logger.LogInformation("GetPeakDayAsync : Started");

            string peakDay = string.Empty;
  
            try
            {
                // SUBSTR(CREATED_DATE,1,10) takes the yyyy-MM-dd part of the stored timestamp
                // text, so all rows from one day form one group. Sorting by the sum in descending
                // order with LIMIT 1 keeps only the busiest day.
                var statement = "SELECT SUBSTR(CREATED_DATE,1,10) As peakday, sum(cnt) As count" +
                        "   FROM APIRUN_PERF_DATA" +
                        "   WHERE sourcetype IN ('APM', 'AT')" +
                        "   GROUP BY SUBSTR(CREATED_DATE,1,10)" +
                        "   ORDER BY SUM(cnt) DESC" +
                        "   LIMIT 1";

                // Unlike most readers in this class, this method logs neither its statement nor an
                // Ended marker.
                using (var dt = await _dbContext.Dt(statement))

                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            peakDay = row["peakday"].ToString();
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetPeakDayAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return peakDay;
        }


        /// <summary>
        /// Reads MAX(Cycle) through the Dt helper and parses it. The initial value of 1 is kept
        /// only when the returned table has no rows.
        /// </summary>
        async Task<int> IServiceTestRepository.GetMaxCycleAsync()
        {
            _logger.LogInformation("GetMaxCycleAsync : Started");
            int lastCycle = 1;
            try
            {


                var statement = "SELECT MAX(Cycle) As cycle FROM APIRUN_SERVICE_TEST";

                _logger.LogInformation("GetMaxCycleAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // int.Parse expects the column text to contain digits. The aggregate
                            // yields a single row, so this assignment happens once.
                            lastCycle = int.Parse(row["cycle"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMaxCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }
             _logger.LogInformation("GetMaxCycleAsync : Ended");
            return lastCycle;
        }

        /// <summary>
        /// Starts a new cycle by inserting test rows with one INSERT ... SELECT over every service,
        /// inside a transaction. The command and transaction are plain locals here rather than
        /// using blocks.
        /// </summary>
        async Task<bool> IServiceTestRepository.AddCycleAsync()
        {
            _logger.LogInformation("AddCycleAsync : Started");

            await _dbContext.OpenConnection();

            MySqlCommand command = _dbContext.Connection.CreateCommand();
            MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {

                // The SELECT yields one row per SERVICE_ID. The LEFT JOIN keeps services that have
                // no test rows; for them MAX(B.cycle) is NULL and IFNULL turns it into 0, so their
                // next cycle is 1. A service whose highest cycle is 4 gets 5. Each service's next
                // cycle comes from its own rows, not from a table-wide maximum. The status text is
                // the ToString of Util.TestStatus.미수행, and the date is current local time.
                command.CommandText = "INSERT INTO APIRUN_SERVICE_TEST " +
                            "( SERVICE_ID, cycle, status, CREATED_DATE) " +
                            "SELECT A.SERVICE_ID, " +
                            " IFNULL(Max(B.cycle),0)+1 , " +
                            "'N', " +
                            "'" + Util.TestStatus.미수행 + "', " +
                            " '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                            "FROM APIRUN_SERVICE A LEFT JOIN " +
                            "APIRUN_SERVICE_TEST B " +
                            "ON A.SERVICE_ID = B.SERVICE_ID " +
                            "GROUP BY A.SERVICE_ID";

                _logger.LogInformation("AddCycleAsync statement : " + command.CommandText);

                // The affected-row count is not inspected. Any run that does not throw counts as
                // success.
                await command.ExecuteNonQueryAsync();


                myTrans.Commit();


                _logger.LogInformation("AddCycleAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("AddCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();

            }
            return true;
        }


        /// <summary>
        /// Deletes every test row of the given cycle across all services in one transaction. A
        /// cycle with no rows deletes nothing and still returns true.
        /// </summary>
        async Task<bool> IServiceTestRepository.DeleteCycleAsync(string cycle)
        {
            _logger.LogInformation("DeleteCycleAsync : Started");

            await _dbContext.OpenConnection();

            MySqlCommand command = _dbContext.Connection.CreateCommand();
            MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction();
            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {

                command.CommandText = "DELETE FROM APIRUN_SERVICE_TEST WHERE cycle = @Cycle";
                // cycle is bound as a string parameter and compared by the server against the
                // cycle column.
                command.Parameters.AddWithValue("@Cycle", cycle);
                _logger.LogInformation("DeleteCycleAsync statement : " + command.CommandText);

                await command.ExecuteNonQueryAsync();


                myTrans.Commit();


                _logger.LogInformation("DeleteCycleAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();

            }
            return true;
        }

        /// <summary>
        /// Returns each distinct jobid that has a non-null buildno on at least one row, in
        /// ascending order. An empty result returns an empty list and skips the Ended log, which
        /// sits inside the row check.
        /// </summary>
        async Task<List<String>> IServiceTestRepository.GetJobIdListAsync()
        {
            _logger.LogInformation("GetJobIdList : Started");

            List<String> lst = new List<String>();

            try
            {
                var statement = "SELECT DISTINCT jobid " +
                             " FROM APIRUN_SERVICE_TEST" +
                             " WHERE jobid is NOT NULL" +
                             "   AND buildno is NOT NULL" +
                             " ORDER BY jobid ASC";

 
                _logger.LogInformation("GetJobIdList statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {

                            lst.Add(row["jobid"].ToString());
                        }

                        _logger.LogInformation("GetJobIdList : Ended");

                    }

                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetJobIdList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return lst;
        }

        /// <summary>
        /// Returns up to ten distinct build numbers, ordered descending by the column's own type. A
        /// null or empty jobid leaves out the job filter, so builds from all jobs are listed.
        /// </summary>
        async Task<List<String>> IServiceTestRepository.GetBuildNoListAsync(string jobid)
        {
            _logger.LogInformation("GetBuildNoList : Started");

            List<String> lst = new List<String>();
            try
            {
                 var statement = "SELECT DISTINCT buildno " +
                                 " FROM APIRUN_SERVICE_TEST" +
                                 " WHERE buildno is NOT NULL";

                // jobid is placed inside quotes in the SQL text, so it must be a literal job id.
                if (!string.IsNullOrEmpty(jobid)) statement += "   AND jobid = '" + jobid + "'";

                // ORDER BY and LIMIT are appended after the optional filter so that the WHERE
                // clause stays in one piece.
                statement += " ORDER BY buildno DESC LIMIT 10";

                _logger.LogInformation("GetBuildNoList statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {

                            lst.Add(row["buildno"].ToString());
                        }

                        _logger.LogInformation("GetBuildNoList : Ended");

                    }

                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetBuildNoList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return lst;
        }

        /// <summary>
        /// Pages the main service-test list with optional filters and a response-time band. It
        /// first loads the RESPONSE_TIME alert thresholds. It then builds one grouped query joining
        /// each test with its service and that service's non-LOG performance data, summing cnt and
        /// averaging avgtime per group. GetCountAsync builds a similar filter set for the total.
        /// </summary>
        async Task<List<ServiceTestList>> IServiceTestRepository.GetAllAsync(PaginationFilter filter, ServiceTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");

            List<ServiceTestList> modelList = new List<ServiceTestList>();

            // Loaded before the try block, so an exception from GetAlertSettingAsync is not logged
            // by this method's catch.
            var alertList = await _systemRepository.GetAlertSettingAsync(false);

            int rtWarning = 0;
            int rtCritical = 0;

            // Only the RESPONSE_TIME entry matters. If several exist the last one wins, and if
            // none exists both thresholds stay 0. int.Parse requires the warning and critical
            // values to be integer text.
            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    if (alert.AlertName  == "RESPONSE_TIME")
                    {
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                int limit = filter.PageSize;
                // Same 1-based paging as elsewhere: PageNumber 2 with PageSize 20 gives OFFSET 20.
                int offset = (filter.PageNumber - 1) * filter.PageSize;

                // The grouped inner query is wrapped as R1 so that LIMIT and OFFSET apply after
                // grouping and ordering.
                var statement = "SELECT R1.* FROM(SELECT C.SERVICE_TEST_ID As id";
                statement += ",A.type As type";
                statement += ",A.biztype As biztype";
                statement += ",A.bizdetail As bizdetail";
                statement += ",A.scnid  As scnid";
                statement += ",A.scnname  As scnname";
                statement += ",A.svcid As svcid";
                statement += ",A.svcname As  svcname";
                statement += ",A.priority As priority";
                statement += ",A.team As team";
                statement += ",A.developer As developer";
                statement += ",A.automation As automation";
                // LEFT(C.execdate,10) keeps only the yyyy-MM-dd part of the stored text.
                statement += ",LEFT(C.execdate,10) As execdate";
                statement += ",C.status As status";
                // IFNULL reports 0 when a group has no cnt to sum. AVG of avgtime is rounded to a
                // whole number.
                statement += ",IFNULL(SUM(B.cnt),0) cnt";
                statement += ",ROUND(AVG(B.avgtime),0) As avgtime";
                statement += ",C.SERVICE_ID As serviceid";
                
                statement += " FROM APIRUN_SERVICE A";
                statement += "  INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID ";
               
                statement += " LEFT OUTER JOIN APIRUN_PERF_DATA B ON A.svcid = B.svcid";
                // WHERE 1=1 lets each optional filter below start with AND, whichever filters are
                // present.
                statement += " WHERE 1=1 AND B.sourcetype NOT IN('LOG')";



                // Each equality filter is skipped when its value is empty or the literal All.
                // BizType and SvcId have no All case; they use LIKE with % on both sides, so they
                // match substrings.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All") statement += " AND A.type = '" + searchCriteria.Type + "'";
                if (!string.IsNullOrEmpty(searchCriteria.BizType)) statement += " AND A.biztype like '%" + searchCriteria.BizType + "%'";

                if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All") statement += " AND A.team = '" + searchCriteria.Team + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Developer) && searchCriteria.Developer != "All") statement += " AND A.developer = '" + searchCriteria.Developer + "'";
                if (!string.IsNullOrEmpty(searchCriteria.SvcId)) statement += " AND A.svcid like '%" + searchCriteria.SvcId + "%'";


                // These two filter on the test row's jobid and buildno, the same columns that
                // GetJobIdListAsync and GetBuildNoListAsync list.
                if (!string.IsNullOrEmpty(searchCriteria.JobId) && searchCriteria.JobId != "All") statement += " AND C.jobid = '" + searchCriteria.JobId + "'";
                if (!string.IsNullOrEmpty(searchCriteria.BuildNo) && searchCriteria.BuildNo != "All") statement += " AND C.buildno = '" + searchCriteria.BuildNo + "'";

                // Status filters the test row's status, while Automation filters the service row.
                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All") statement += " AND C.status = '" + searchCriteria.Status + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Automation) && searchCriteria.Automation != "All") statement += " AND A.automation = '" + searchCriteria.Automation + "'";

                // Rt is compared with labels built from the thresholds plus fixed suffixes. With
                // rtWarning 3 and rtCritical 5, the first label keeps averages above 0 and below
                // 3, the middle label keeps 3 to 5 inclusive, and the last keeps values above 5.
                // Here the middle label is rtWarning, a suffix, a separator, rtCritical and
                // another suffix. An Rt that matches no label adds no response-time filter.
                if (searchCriteria.Rt == rtWarning  + "초이내") statement += " AND B.avgtime > 0 AND B.avgtime < " + rtWarning;
                else if (searchCriteria.Rt == rtWarning + "초- " + rtCritical + "초") statement += " AND B.avgtime >= " + rtWarning + " AND B.avgtime <= " + rtCritical;
                else if (searchCriteria.Rt == rtCritical + "초이상") statement += " AND B.avgtime > " + rtCritical;

                // OrderBy is inserted as it is after ORDER BY, so it must be a valid ordering
                // expression over the columns of the inner query.
                statement += " GROUP BY A.type,A.biztype,A.bizdetail,A.scnid,A.scnname,A.priority,A.automation,A.team,A.developer,A.svcid,A.svcname,C.status,C.SERVICE_ID ORDER BY  " + searchCriteria.OrderBy + ") R1 ";

                // Appended after the closing R1 alias so that paging applies to the outer select.
                statement += "LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                _logger.LogInformation("GetAllAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    // Each row maps to one ServiceTestList. Counts and averages are copied as
                    // strings.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestList model = new ServiceTestList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.BizDetail = row["bizdetail"].ToString();
                            model.ScnId = row["scnId"].ToString();
                            model.ScnName = row["scnname"].ToString();
                            model.SvcId = row["svcId"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.Priority = row["priority"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.Automation = row["automation"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Cnt = row["cnt"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            model.Service_Id = row["serviceid"].ToString();

                            modelList.Add(model);
                        }

                    }

                }

                _logger.LogInformation("GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the distinct svcid values that pass filters like those of GetAllAsync. It runs
        /// the grouped query and returns the number of rows in the result.
        /// </summary>
        async Task<int> IServiceTestRepository.GetCountAsync(ServiceTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("CountAsync : Started");

            int count = 0;

            // Thresholds are loaded and chosen exactly as in GetAllAsync: the last RESPONSE_TIME
            // entry wins, and both stay 0 if none exists.
            var alertList = await _systemRepository.GetAlertSettingAsync(false);

            int rtWarning = 0;
            int rtCritical = 0;

            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                var statement = "SELECT A.svcid As svcid ";
                statement += " FROM   APIRUN_SERVICE A ";

                statement += "  INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID ";
               
                statement += "  INNER JOIN APIRUN_PERF_DATA B ON A.svcid = B.svcid";
                // WHERE 1=1 lets every optional filter below begin with AND.
                statement += " WHERE 1=1 AND B.sourcetype NOT IN('LOG')";


                // Filters are skipped on an empty value or the literal All. BizType and SvcId
                // always apply when non-empty and match substrings with LIKE.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All") statement += " AND A.type = '" + searchCriteria.Type + "'";
                if (!string.IsNullOrEmpty(searchCriteria.BizType)) statement += " AND A.biztype like '%" + searchCriteria.BizType + "%'";

                if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All") statement += " AND A.team = '" + searchCriteria.Team + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Developer) && searchCriteria.Developer != "All") statement += " AND A.developer = '" + searchCriteria.Developer + "'";
                if (!string.IsNullOrEmpty(searchCriteria.SvcId)) statement += " AND A.svcid like '%" + searchCriteria.SvcId + "%'";
                if (!string.IsNullOrEmpty(searchCriteria.JobId) && searchCriteria.JobId != "All") statement += " AND C.jobid = '" + searchCriteria.JobId + "'";
                if (!string.IsNullOrEmpty(searchCriteria.BuildNo) && searchCriteria.BuildNo != "All") statement += " AND C.buildno = '" + searchCriteria.BuildNo + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All") statement += " AND C.status = '" + searchCriteria.Status + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Automation) && searchCriteria.Automation != "All") statement += " AND A.automation = '" + searchCriteria.Automation + "'";

                // In this method the middle label is rtWarning with one suffix, a separator, then
                // rtCritical with another suffix. With rtWarning 3 and rtCritical 5 it keeps
                // averages from 3 to 5 inclusive. An Rt that matches none of the three labels adds
                // no filter.
                if (searchCriteria.Rt == rtWarning + "초이내") statement += " AND B.avgtime > 0 AND B.avgtime < " + rtWarning;
                else if (searchCriteria.Rt == rtWarning + "초이상~ " + rtCritical + "초이내") statement += " AND B.avgtime >= " + rtWarning + " AND B.avgtime <= " + rtCritical;
                else if (searchCriteria.Rt == rtCritical + "초이상") statement += " AND B.avgtime > " +rtCritical;

                // Grouping by svcid alone makes each matching service count once, however many
                // test or performance rows it has.
                statement += " GROUP BY A.svcid";


                _logger.LogInformation("CountAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    // The total is the number of groups returned, not a SQL COUNT value.
                    count = dt.Rows.Count;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return count;
        }




        /// <summary>
        /// Counts the tuntype 'Y' tuning rows of one SERVICE_TEST_ID through the Count helper. It
        /// uses the same tuntype filter as GetRelatedTuningListByIdAsync.
        /// </summary>
        async Task<int> IServiceTestRepository.GetServiceTestTuningCountAsync(string id)
        {
            _logger.LogInformation("GetServiceTestTuningCountAsync : Started");
            int ret = 0;
            try
            {
                var statement = "SELECT COUNT(TUNING_ID) FROM APIRUN_TUNING " +
                                "  WHERE SERVICE_TEST_ID = " + id +
                               " AND tuntype = 'Y'";

                _logger.LogInformation("GetServiceTestTuningCountAsync statement : " + statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetServiceTestTuningCountAsync : Ended");
            }
            catch (Exception ex)
            {

                _logger.LogError("GetServiceTestTuningCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return ret;
        }

        /// <summary>
        /// Builds per-day, per-status counts of one service's non-INIT performance rows within a
        /// date range.
        /// </summary>
        async Task<List<ServiceTestTrend>> IServiceTestRepository.GetTestHistoryTrendAsync(string serviceId, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryTrendAsync : Started");

            List<ServiceTestTrend> modelList = new List<ServiceTestTrend>();

            try
            {

                // SUBSTR(execdate,6,5) takes characters 6 to 10 of a yyyy-MM-dd... value, the
                // MM-dd part, as the label. Grouping and ordering use the full ten-character date,
                // so matching month-days in different years stay separate. BETWEEN compares the
                // stored execdate text with startDate and endDate and includes both bounds.
                var statement = " SELECT " +
                                "    SUBSTR(A.execdate,6,5) AS execdate," +
                                "    A.status AS status," +
                                "    COUNT(*) AS cnt" +
                                " FROM APIRUN_PERF_DATA A " +
                                "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                "        WHERE B.SERVICE_ID = " + serviceId +
                                "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                "        AND A.status <> 'INIT' GROUP BY SUBSTR(A.execdate,1,10), A.status ORDER BY SUBSTR(A.execdate,1,10) ASC, A.status";


                _logger.LogInformation("GetTestHistoryTrendAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestTrend model = new ServiceTestTrend();

                            // ExecDate holds the MM-dd label. Count holds the row count of that
                            // day and status, as text.
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Count = row["cnt"].ToString();
 

                            modelList.Add(model);
                        }
                    }
                }

       

             
                    _logger.LogInformation("GetTestHistoryTrendAsync : Ended");
                
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryTrendAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Pages the automated services (automation = 'Y'), with optional type, team and developer
        /// filters and an optional comma-separated svcId list. It sums cnt and averages avgtime
        /// from their non-LOG performance rows. The unpaged overload below runs the same query
        /// without LIMIT.
        /// </summary>
        async Task<List<ServiceTestList>> IServiceTestRepository.GetListForAllTestAsync(PaginationFilter filter, string type, string team, string developer, string svcId)
        {
            _logger.LogInformation("GetListForAllTestAsync : Started");

            List<ServiceTestList> modelList = new List<ServiceTestList>();

            // Same 1-based paging: PageNumber 1 yields OFFSET 0.
            var limit = filter.PageSize;
            var offset = (filter.PageNumber - 1) * filter.PageSize;

            StringBuilder sb = new StringBuilder();


            try
            {
                if (!string.IsNullOrEmpty(svcId))
                {

                    // Splitting a,b yields two items. Each item is wrapped in quotes with a
                    // trailing comma, giving 'a','b', and the last comma is trimmed when the IN
                    // list is appended.
                    string[] arrStr = svcId.Split(',');

                    foreach (var item in arrStr)
                    {

                        sb.Append("'");
                        sb.Append(item);
                        sb.Append("',");
                    }
                }
                // MAX(C.execdate) reports the latest execution date in each group. R1 wraps the
                // grouped query so that paging applies afterwards.
                var statement = " SELECT R1.* FROM ( SELECT C.SERVICE_TEST_ID As id " +
                                " ,A.type As type " +
                                " ,A.biztype As biztype " +
                                " ,A.svcid As svcid " +
                                " ,A.svcname As  svcname" +
                                " ,A.team As team " +
                                " ,A.developer As developer " +
                                " ,MAX(C.execdate) As execdate " +
                                " ,C.status As status " +
                                " ,IFNULL(SUM(B.cnt),0) cnt " +
                                " ,ROUND(AVG(B.avgtime),0) As avgtime " +
                                " ,C.SERVICE_ID As serviceid " +
                                " FROM APIRUN_SERVICE A " +
                                " INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID " +
                                " INNER JOIN APIRUN_PERF_DATA B ON A.svcid = B.svcid " +
                                " WHERE 1=1 " +
                                "AND B.sourcetype NOT IN('LOG') " +
                                " AND A.automation = 'Y' ";



                // Each filter is skipped when its value is empty or All.
                if (!string.IsNullOrEmpty(type) && type != "All") statement += " AND A.type = '" + type + "'";
                if (!string.IsNullOrEmpty(team) && team != "All") statement += " AND A.team = '" + team + "'";
                if (!string.IsNullOrEmpty(developer) && developer != "All") statement += " AND A.developer = '" + developer + "'";

                // Added only when svcId is non-empty, so the IN list is never empty.
                if (!string.IsNullOrEmpty(svcId)) statement += " AND A.svcid IN (" + sb.ToString().TrimEnd(',') + ")";

                statement += " GROUP BY A.type,A.biztype,A.team,A.developer,A.svcid,A.svcname,C.SERVICE_ID ORDER BY A.type) R1 ";

                statement += " LIMIT " + limit.ToString() + " OFFSET " + offset.ToString() ;


                _logger.LogInformation("GetListForAllTestAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestList model = new ServiceTestList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.SvcId = row["svcId"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Cnt = row["cnt"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            model.Service_Id = row["serviceid"].ToString();

                            modelList.Add(model);
                        }

                    }

                }


                _logger.LogInformation("GetListForAllTestAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Same query, filters and mapping as the paged overload, but without the R1 wrapper and
        /// LIMIT/OFFSET, so it returns every matching group.
        /// </summary>
        async Task<List<ServiceTestList>> IServiceTestRepository.GetListForAllTestAsync(string type, string team, string developer, string svcId)
        {
            _logger.LogInformation("GetListForAllTestAsync : Started");

            List<ServiceTestList> modelList = new List<ServiceTestList>();
            StringBuilder sb = new StringBuilder();


            try
            {
                // Builds the quoted IN list the same way as the paged overload: a,b becomes
                // 'a','b' after trimming.
                if (!string.IsNullOrEmpty(svcId))
                 {

                     string[] arrStr = svcId.Split(',');

                     foreach (var item in arrStr)
                     {

                         sb.Append("'");
                         sb.Append(item);
                         sb.Append("',");
                     }
                 }

                 var statement = "SELECT C.SERVICE_TEST_ID As id " +
                                 ",A.type As type " +
                                 ",A.biztype As biztype " +
                                 ",A.svcid As svcid " +
                                 ",A.svcname As  svcname " +
                                 ",A.team As team " +
                                 ",A.developer As developer " +
                                 ",MAX(C.execdate) As execdate " +
                                 ",C.status As status " +
                                 ",IFNULL(SUM(B.cnt),0) cnt " +
                                 ",ROUND(AVG(B.avgtime),0) As avgtime " +
                                 ",C.SERVICE_ID As serviceid" +
                                 " FROM APIRUN_SERVICE A " +
                                 " INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID " +
                                 " INNER JOIN APIRUN_PERF_DATA B ON A.svcid = B.svcid " +
                                 " WHERE 1=1 " +
                                 " AND B.sourcetype NOT IN('LOG') " +
                                 " AND A.automation = 'Y' ";

                
                if (!string.IsNullOrEmpty(type) && type != "All") statement += " AND A.type = '" + type + "'";
                if (!string.IsNullOrEmpty(team) && team != "All") statement += " AND A.team = '" + team + "'";
                if (!string.IsNullOrEmpty(developer) && developer != "All") statement += " AND A.developer = '" + developer + "'";

                if (!string.IsNullOrEmpty(svcId)) statement += " AND A.svcid IN (" + sb.ToString().TrimEnd(',') + ")";

                statement += " GROUP BY A.type,A.biztype,A.team,A.developer,A.svcid,A.svcname, C.SERVICE_ID ORDER BY A.type";


                _logger.LogInformation("GetListForAllTestAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestList model = new ServiceTestList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.SvcId = row["svcId"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Cnt = row["cnt"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            model.Service_Id = row["serviceid"].ToString();

                            modelList.Add(model);
                        }

                    }

                }


                _logger.LogInformation("GetListForAllTestAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Stores a file from disk as a blob attachment of one service test, unless an attachment
        /// with the same file name already exists for that test. Returns true in both cases; in the
        /// duplicate case nothing is written.
        /// </summary>
        async Task<bool> IServiceTestRepository.SaveAttachmentAsync(string id, string creator, string fileName)
        {
            _logger.LogInformation("SaveAttachment : Started");

            // Receives the number of existing attachments with this name for this test. It stays 0
            // if the reader returns no rows.
            int count = 0;

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {

                    // The whole file is read into memory before any database work. fileName must
                    // be a path the process can open for reading.
                    FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);


                    // The length is cast to uint for FILE_SIZE and to int for the buffer, so the
                    // file must fit in an int-sized array.
                    var fileSize = (uint)fs.Length;

                    byte[] rawData = new byte[(int)fileSize];


                    fs.Read(rawData, 0, (int)fileSize);
                    fs.Close();

                    // FileInfo.Name drops the directory, so only the bare file name is compared
                    // and stored.
                    FileInfo fileInfo = new FileInfo(fileName);


                    // The duplicate check compares the bare name within the same SERVICE_TEST_ID.
                    // The same name under a different test is allowed.
                    var statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                    " WHERE FILE_NAME = @FileName AND SERVICE_TEST_ID = @Service_Test_Id"; 

                    command.CommandText = statement;
                    command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                    command.Parameters.AddWithValue("@Service_Test_Id", id);
                   _logger.LogInformation("SaveAttachment statement : " + statement);

                    // The reader is disposed before the insert reuses the command, because a MySQL
                    // connection allows one open reader at a time.
                    using (MySqlDataReader mdr = command.ExecuteReader())
                    {
                        if (mdr.HasRows)
                        {
                            while (mdr.Read())
                            {
                                count = Convert.ToInt32(mdr["Cnt"].ToString());
                            }
                            mdr.Close();
                        }
                    }

                    // Only a count of 0 leads to the insert. Otherwise the transaction is disposed
                    // without a commit.
                    if (count == 0)
                    {
                        statement = "INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,SERVICE_TEST_ID,CREATED_DATE)" +
                    "VALUES(@Creator,@FileName,@FileSize,@File,@Service_Test_Id,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                    
                        command.CommandText = statement;
                        // Cleared because the insert defines @FileName and @Service_Test_Id again,
                        // and both are already on the command from the check.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Creator", creator);
                        command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                        command.Parameters.AddWithValue("@FileSize", fileSize);
                        command.Parameters.AddWithValue("@File", rawData);
                        command.Parameters.AddWithValue("@Service_Test_Id", id);

                        _logger.LogInformation("SaveAttachment statement : {statement}", statement);
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation("SaveAttachment : Ended");
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveAttachment Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;

                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }


            return true;
        }

        /// <summary>
        /// Pages the attachment metadata of one service test in creation order, oldest first,
        /// without selecting the FILE blob. GetAttachmentCountAsync supplies the total.
        /// </summary>
        async Task<List<Attachment>> IServiceTestRepository.GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            var limit = filter.PageSize;
            var offset = (filter.PageNumber - 1) * filter.PageSize;

            try
            {

               // id is appended directly as a numeric SERVICE_TEST_ID. The ordered inner query is
               // wrapped as R1 so that LIMIT and OFFSET apply after sorting.
               var statement = "SELECT R1.* " +
                               " FROM (" +
                               " SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE " +
                               " FROM APIRUN_ATTACHMENT " +
                                " WHERE SERVICE_TEST_ID = " + id + 
                               " ORDER BY CREATED_DATE ) R1" +
                                 "  LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();



                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (var dt = await _dbContext.Dt(statement))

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
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the attachments of one SERVICE_TEST_ID through the Dt helper.
        /// </summary>
        async Task<int> IServiceTestRepository.GetAttachmentCountAsync(string id)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");
            int count = 0;

            try
            {
                var statement = "SELECT COUNT(ATTACHMENT_ID)  AS count" +
                    " FROM APIRUN_ATTACHMENT " +
                    " WHERE SERVICE_TEST_ID = " + id ;

                _logger.LogInformation("GetCountAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT returns a single row, so only the first row is read and its text
                        // is parsed.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {

                _logger.LogError("GetAttachmentCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return count;
        }

        /// <summary>
        /// Deletes one attachment row by id in a transaction. Returns true even when no row
        /// matched.
        /// </summary>
        async Task<bool> IServiceTestRepository.DeleteAttachmentAsync(string attachmentId )
        {
            _logger.LogInformation("DeleteAttachmentAsync : Started");


            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    command.CommandText = "DELETE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId ";
                    command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                  
                   _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                   _logger.LogInformation("DeleteAttachmentAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;

                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }


            return true;
        }

        /// <summary>
        /// Copies one attachment's blob from the database into a file under
        /// wwwroot/download/attachment/&lt;projectName&gt; and returns that file's full path.
        /// Returns an empty string when no attachment has the id. The transaction only wraps the
        /// select and is rolled back on error.
        /// </summary>
        async Task<string> IServiceTestRepository.GetBinaryFileAsync(string attachmentId)
        {
            string id = string.Empty;
            string fileName = string.Empty;

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    command.CommandText = "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE "
                                            + " FROM APIRUN_ATTACHMENT "
                                            + " WHERE ATTACHMENT_ID = @AttachmentId";
                    command.Parameters.AddWithValue("@AttachmentId", attachmentId);

                    // The blob is copied by a single GetBytes call into a buffer sized from
                    // FILE_SIZE, so FILE_SIZE must equal the number of stored bytes.
                    MySqlDataReader dataReader = command.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            // FILE_SIZE is read as an unsigned 32-bit value, the type
                            // SaveAttachmentAsync writes.
                            var fileSize = dataReader.GetUInt32(dataReader.GetOrdinal("FILE_SIZE"));

                            byte[] rawData = new byte[(int)fileSize];


                            dataReader.GetBytes(dataReader.GetOrdinal("FILE"), 0, rawData, 0, (int)fileSize);


                            id = dataReader["ATTACHMENT_ID"].ToString();
                            fileName = dataReader["FILE_NAME"].ToString();


                            FileInfo fileInfo = new FileInfo(fileName);
                            // projectName comes from HttpContext.Items of the current request, so
                            // this method needs a request context with that item set.
                            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                            // The path is relative, so it resolves against the process's current
                            // directory.
                            string path = Path.Combine("wwwroot", "download", "attachment", projectName);

                            DirectoryInfo Directory = new DirectoryInfo(path);

                            // If directory does not exist, create it. 
                            if (!Directory.Exists)
                            {
                                Directory.Create();
                            }

                            // The attachment id prefix keeps attachments with the same name apart:
                            // id 7 with report.txt gives 7-report.txt. GetFullPath makes the
                            // returned path absolute.
                            fileName = Path.GetFullPath($"{path}/{id}-{fileInfo.Name}");

                            FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, System.IO.FileAccess.Write);

                            fs.Write(rawData, 0, (int)fileSize);
                            fs.Close();
                        }
                    }

                    dataReader.Close();
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;

                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }

            // Holds the full written path when a row was read, and the initial empty string
            // otherwise.
            return fileName;


        }

        /// <summary>
        /// Counts the rows that GetServiceTestHistorySummaryAsync pages through: the non-INIT
        /// performance rows of one SERVICE_ID.
        /// </summary>
        async Task<int> IServiceTestRepository.GetServiceTestHistoryCountAsync(string serviceId)
        {
            _logger.LogInformation("GetServiceTestHistoryCountAsync : Started");
            int ret = 0;
            try
            {
                var statement = "SELECT COUNT(*) " +
                                "FROM APIRUN_PERF_DATA A " +
                                "  INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                "  WHERE B.SERVICE_ID = " + serviceId +
                                "  AND A.status <> 'INIT'";

                _logger.LogInformation("GetServiceTestTuningCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetServiceTestTuningCountAsync : Ended");
            }
            catch (Exception ex)
            {

                _logger.LogError("GetServiceTestHistoryCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return ret;
        }

        /// <summary>
        /// Returns the number of groups from a query grouped like GetListForAllTestAsync, using the
        /// same automation, type, team, developer and svcId filters. The count is the row count of
        /// the DataTable.
        /// </summary>
        async Task<int> IServiceTestRepository.GetListForAllTestCountAsync(string type, string team, string developer, string svcId)
        {
            _logger.LogInformation("GetListForAllTestCountAsync : Started");

            StringBuilder sb = new StringBuilder();

            int count = 0;

            try
            {
                if (!string.IsNullOrEmpty(svcId))
                {

                    // The svcId list is quoted the same way as in the list methods: a,b becomes
                    // 'a','b' once the trailing comma is trimmed.
                    string[] arrStr = svcId.Split(',');

                    foreach (var item in arrStr)
                    {

                        sb.Append("'");
                        sb.Append(item);
                        sb.Append("',");
                    }
                }

                var statement = "SELECT C.SERVICE_TEST_ID As id " +
                                " FROM APIRUN_SERVICE A " +
                                " INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID " +
                                " LEFT OUTER JOIN APIRUN_PERF_DATA B ON A.svcid = B.svcid" +
                                " WHERE 1=1 " +
                                "AND B.sourcetype NOT IN('LOG') " +
                                " AND A.automation = 'Y' ";

                
                if (!string.IsNullOrEmpty(type) && type != "All") statement += " AND A.type = '" + type + "'";
                if (!string.IsNullOrEmpty(team) && team != "All") statement += " AND A.team = '" + team + "'";
                if (!string.IsNullOrEmpty(developer) && developer != "All") statement += " AND A.developer = '" + developer + "'";

                if (!string.IsNullOrEmpty(svcId)) statement += " AND A.svcid IN (" + sb.ToString().TrimEnd(',') + ")";

                statement += " GROUP BY A.type,A.biztype,A.team,A.developer,A.svcid,A.svcname,C.SERVICE_ID ORDER BY A.type";

                _logger.LogInformation("GetListForAllTestCountAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                        count = dt.Rows.Count;

                }


            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return count;
        }

        /// <summary>
        /// Same paging and mapping as GetServiceTestHistorySummaryAsync, but selects performance
        /// rows by FAVORITE_ID instead of by service.
        /// </summary>
        async Task<List<ServiceTestHistory>> IServiceTestRepository.GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId)
        {
            _logger.LogInformation("GetFavoriteHistorySummaryAsync : Started");

            List<ServiceTestHistory> modelList = new List<ServiceTestHistory>();

            try
            {
                int limit = filter.PageSize;
                int offset = (filter.PageNumber - 1) * filter.PageSize;

                // The join to APIRUN_SERVICE supplies type, team and developer, so a performance
                // row whose svcid has no service row is left out.
                var statement = " SELECT * FROM ( "
                                + " SELECT  B.type AS type,B.team AS team,B.developer AS developer,A.svcid AS step,A.execdate AS execdate,A.status AS status,A.avgtime AS avgtime,A.comment AS testresult "
                                + "   FROM APIRUN_PERF_DATA A"
                                + "   INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid "
                                + "   WHERE A.FAVORITE_ID = " + favoriteId
                                + "   AND A.status <> 'INIT'"
                                + "   ORDER BY A.execdate DESC) R1"
                                + "   LIMIT " + limit.ToString() + "   OFFSET " + offset.ToString();
                _logger.LogInformation("GetFavoriteHistorySummaryAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestHistory model = new ServiceTestHistory();

                            model.Type = row["type"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.Step = row["step"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());

                            modelList.Add(model);
                        }
                    }
                }

               
            
                    _logger.LogInformation("GetFavoriteHistorySummaryAsync : Ended");
                
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteHistorySummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetFavoriteHistorySummaryAsync : Failed");

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the rows that GetFavoriteHistorySummaryAsync pages through, using the same
        /// FAVORITE_ID, join and INIT filter.
        /// </summary>
        async Task<int> IServiceTestRepository.GetFavoriteHistoryCountAsync(string favoriteId)
        {
            _logger.LogInformation("GetFavoriteHistoryCountAsync : Started");
            int ret = 0;
            try
            {
                var statement = "SELECT COUNT(*) FROM APIRUN_PERF_DATA A" +
                                    "  INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid" +
                                    "  WHERE A.FAVORITE_ID = " + favoriteId +
                                        "  AND A.status <> 'INIT'";

                _logger.LogInformation("GetFavoriteHistoryCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetFavoriteHistoryCountAsync : Ended");
            }
            catch (Exception ex)
            {

                _logger.LogError("GetFavoriteHistoryCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return ret;
        }


        /// <summary>
        /// Produces per-day, per-status counts like GetTestHistoryTrendAsync, but selects rows by
        /// FAVORITE_ID.
        /// </summary>
        async Task<List<ServiceTestTrend>> IServiceTestRepository.GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryTrendAsync : Started");

            List<ServiceTestTrend> modelList = new List<ServiceTestTrend>();

            try
            {

                // MM-dd labels and grouping on the full date work as in GetTestHistoryTrendAsync.
                // The date bounds are inclusive text comparisons.
                var statement = " SELECT " +
                                "    SUBSTR(A.execdate,6,5) AS execdate," +
                                "    A.status AS status," +
                                "    COUNT(*) AS cnt" +
                                " FROM APIRUN_PERF_DATA A " +
                                "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                "        WHERE A.FAVORITE_ID = " + favoriteId +
                                "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                "        AND A.status <> 'INIT' GROUP BY SUBSTR(A.execdate,1,10), A.status ORDER BY SUBSTR(A.execdate,1,10) ASC, A.status";


                _logger.LogInformation("GetTestHistoryTrendAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestTrend model = new ServiceTestTrend();

                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Count = row["cnt"].ToString();


                            modelList.Add(model);
                        }
                    }
                }




                _logger.LogInformation("GetTestHistoryTrendAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryTrendAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns each status's share of one service's non-INIT performance rows in the date
        /// range, as a rounded whole percentage.
        /// </summary>
        public async Task<List<ServiceTestTrend>> GetTestHistoryRatioAsync(string serviceId, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryRatioAsync : Started");

            List<ServiceTestTrend> modelList = new List<ServiceTestTrend>();

            try
            {

                // Subquery A counts rows per status and subquery B counts all of them. The comma
                // join pairs every status row with the single total, so 3 of 4 rows gives
                // ROUND(3/4*100,0) = 75, and 1 of 3 gives 33. When no rows fall in the range A is
                // empty, and so is the result.
                var statement = " SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt " +
                    "  FROM (SELECT " +
                                "    A.status AS status," +
                                "    COUNT(*) AS cnt" +
                                " FROM APIRUN_PERF_DATA A " +
                                "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                "        WHERE B.SERVICE_ID = " + serviceId +
                                "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                "        AND A.status <> 'INIT' GROUP BY A.status) A, " +
                     "        (SELECT " +
                                 "    'All' AS status," +
                                 "    COUNT(*) AS cnt " +
                                 " FROM APIRUN_PERF_DATA A " +
                                 "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                 "        WHERE B.SERVICE_ID = " + serviceId +
                                 "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                 "        AND A.status <> 'INIT') B";
                               

                _logger.LogInformation("GetTestHistoryRatioAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestTrend model = new ServiceTestTrend();

                            model.Status = row["status"].ToString();
                            // Count holds the percentage here, not a raw count.
                            model.Count = row["cnt"].ToString();


                            modelList.Add(model);
                        }
                    }
                }




                _logger.LogInformation("GetTestHistoryRatioAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryRatioAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;

        }

        /// <summary>
        /// Computes per-status percentages like GetTestHistoryRatioAsync, but both subqueries
        /// select rows by FAVORITE_ID.
        /// </summary>
        async Task<List<ServiceTestTrend>> IServiceTestRepository.GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate)
        {
            _logger.LogInformation("GetFavoriteHistoryRatioAsync : Started");

            List<ServiceTestTrend> modelList = new List<ServiceTestTrend>();

            try
            {

                // The same cross join of per-status counts with the single total: 2 of 8 rows
                // gives 25. An empty range returns an empty list.
                var statement = " SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt " +
                    "  FROM (SELECT " +
                                "    A.status AS status," +
                                "    COUNT(*) AS cnt" +
                                "    FROM APIRUN_PERF_DATA A " +
                                "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                "        WHERE A.FAVORITE_ID = " + favoriteId +
                                "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                "        AND A.status <> 'INIT' GROUP BY A.status) A, " +
                     "        (SELECT " +
                                 "    'All' AS status," +
                                 "    COUNT(*) AS cnt" +
                                 "    FROM APIRUN_PERF_DATA A " +
                                 "        INNER JOIN APIRUN_SERVICE B ON A.svcid = B.svcid " +
                                 "        WHERE A.FAVORITE_ID = " + favoriteId +
                                 "        AND A.execdate BETWEEN '" + startDate + "' AND '" + endDate + "'" +
                                 "        AND A.status <> 'INIT') B";
                              

                _logger.LogInformation("GetFavoriteHistoryRatioAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))

                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestTrend model = new ServiceTestTrend();

                            model.Status = row["status"].ToString();
                            model.Count = row["cnt"].ToString();


                            modelList.Add(model);
                        }
                    }
                }




                _logger.LogInformation("GetFavoriteHistoryRatioAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteHistoryRatioAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return modelList;

        }
    }
}
