/*
 * Keeps performance-test bookkeeping in MySQL up to date. It rebuilds today's defect-summary rows
 * for every active project, clears and releases per-test rows, bulk-loads JMeter CSV samples into
 * APIRUN_JMETER_RESULT, and turns those samples into throughput, response-time, success-rate and
 * CPU figures on the sub-test tables. UpdateTestResult drives the main path: it calls ImportDB,
 * then GetJMeterTestResultSummary (which reads the ramp-up and duration from GetWorkload), then
 * hands the summary to UpdateSubTestInfoWithTestResult. Each public method opens its own
 * MySqlDbConnectForQuartz from the connection string it is given. Methods pass data through
 * arguments and the database, not through fields. The two private helpers open that connection and
 * run one parameterized command.
 */
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models.SubTestDTO;
using static Backend.Helpers.Util;
using Backend.Models.TestDTO;
using MySql.Data.MySqlClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO.Compression;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Client supplied through the constructor; readonly, so it is fixed for the life of the
        /// repository.
        /// </summary>
        private readonly IWhatapClient _whatapClient;

        /// <summary>
        /// Per-instance map from a string key to a DataTable, created empty when the repository is
        /// constructed.
        /// </summary>
        private readonly Dictionary<string, DataTable> _csvDic = new Dictionary<string, DataTable>();

        /// <summary>
        /// The client is the only constructor dependency; connection strings arrive per call
        /// instead.
        /// </summary>
        public QuartzRepository(IWhatapClient whatapClient)
        {
            _whatapClient = whatapClient;
        }

        public async Task<bool> UpdateDefectSummaryAsync(string connectionString)
        {
            _logger.Info("UpdateDefectSummaryAsync : Started");

            // Reused across types and projects; each COUNT query below overwrites it before it is
            // tested.
            int count = 0;
            // typeList, testTypeList and cycleList are parallel lists: entry k of each comes from
            // the same result row, and index i in the loop below walks them together.
            List<string> typeList = new List<string>();
            List<string> testTypeList = new List<string>();
            List<string> cycleList = new List<string>();

            // 활성화된 프로젝트 List 획득
            List<string> activeProjectList = new List<string>();
            // The first connection uses the connection string as given (no database key appended)
            // only to find which project databases are active.
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                await dc.OpenConnection();
                activeProjectList = await dc.GetActiveProjectList(string.Empty);
                await dc.CloseConnection();
            }

            if (activeProjectList.Count > 0)
            {
                foreach (var project in activeProjectList)
                {
                    // The lists are shared across projects, so they are emptied before each
                    // project's rows are read.
                    typeList.Clear();
                    testTypeList.Clear();
                    cycleList.Clear();

                    // The project name is appended as a database key, so the incoming string must
                    // already end with a separator. For example, "server=h;uid=u;" plus project
                    // "p1" gives "server=h;uid=u;database=p1".
                    var sb = new StringBuilder();
                    sb.Append(connectionString);
                    sb.Append("database=" + project);

                    using (var dc = new MySqlDbConnectForQuartz(sb.ToString()))
                    {
                        await dc.OpenConnection();

                        // The command and transaction share one connection, and
                        // command.Transaction is set below so that every SELECT, INSERT and UPDATE
                        // for this project commits or rolls back together.
                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        using (MySqlTransaction myTrans = await dc.Connection.BeginTransactionAsync())
                        {
                            command.Connection = dc.Connection;
                            command.Transaction = myTrans;

                            try
                            {
                                // The query groups only by A.type, so each type yields one row.
                                // testtype is taken from one of that type's defect rows, and cycle
                                // is the constant 1 for every row.
                                command.CommandText = "SELECT A.type, B.testtype As testtype, 1 AS cycle FROM APIRUN_TEST A INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID WHERE B.tuntype = 'Y' GROUP by A.type";
                                _logger.Info("UpdateDefectSummaryAsync statement : " + command.CommandText);
                                using (var mdr1 = await command.ExecuteReaderAsync())
                                {
                                    while (await mdr1.ReadAsync())
                                    {
                                        typeList.Add(mdr1["type"].ToString());
                                        testTypeList.Add(mdr1["testtype"].ToString());
                                        cycleList.Add(mdr1["cycle"].ToString());
                                    }

                                    // The reader is closed before the same command and connection
                                    // are reused. The MySQL connector allows only one open reader
                                    // per connection.
                                    await mdr1.CloseAsync();
                                }

                                var i = 0;
                                if (typeList.Count > 0)
                                {
                                    foreach (string type in typeList)
                                    {
                                        // The command object is reused for every type, so
                                        // parameters from the previous iteration are cleared
                                        // before new ones are bound.
                                        command.Parameters.Clear();
                                        command.Parameters.AddWithValue("@testType", testTypeList[i]);
                                        command.Parameters.AddWithValue("@type", type);
                                        command.Parameters.AddWithValue("@cycle", cycleList[i]);
                                        // COUNT always returns exactly one row, so the loop below
                                        // sets count once. A value of 0 means no summary row
                                        // exists yet for today for this testType, type and cycle.
                                        command.CommandText = "SELECT COUNT(EXEC_DATE) As cnt "
                                            + " FROM APIRUN_DEFECT_SUMMARY WHERE EXEC_DATE = DATE(NOW()) AND TEST_TYPE = @testType AND TYPE = @type AND CYCLE = @cycle";
                                        _logger.Info("UpdateDefectSummaryAsync statement : " + command.CommandText);
                                        using (var mdr1 = await command.ExecuteReaderAsync())
                                        {
                                            while (await mdr1.ReadAsync())
                                            {
                                                count = int.Parse(mdr1["cnt"].ToString());
                                            }

                                            await mdr1.CloseAsync();
                                        }

                                        // When no row exists, an INSERT ... SELECT aggregates
                                        // every run-flagged defect of this type into one new row.
                                        // TOTAL counts all of them, each status column counts one
                                        // status value, and CLOSED counts either of two values.
                                        // EXEC_DATE and CREATED_DATE come from the application
                                        // clock as text, while the existence check compares
                                        // against the database's DATE(NOW()).
                                        if (count == 0)
                                        {
                                            // 신규 데이터일 경우
                                            command.CommandText = " INSERT INTO APIRUN_DEFECT_SUMMARY("
                                                + "  EXEC_DATE, "
                                                + "  TYPE, "
                                                + "  TEST_TYPE, "
                                                + "  CYCLE, "
                                                + "  TOTAL, "
                                                + "  NEW, "
                                                + "  REOPEN, "
                                                + "  OPEN, "
                                                + "  UNDER_GUIDE, "
                                                + "  IN_PROGRESS, "
                                                + "  FIXED, "
                                                + "  CLOSED, "
                                                + "  CREATED_DATE "
                                                + ") "
                                                + "SELECT '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'"
                                                + ", @type"
                                                + ", @testType"
                                                + ", @cycle"
                                                + ", IFNULL(COUNT(*),0)"
                                                + ", IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status = '가이드작성중' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0) "
                                                + ",  IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0) "
                                                + ",'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'"
                                                + " FROM APIRUN_DEFECT A "
                                                + " INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID "
                                                + "WHERE A.tuntype = 'Y'"
                                                + "  AND B.type = @type";
                                        }
                                        else
                                        {
                                            // 신규 데이터가 아닌경우
                                            command.CommandText = " UPDATE APIRUN_DEFECT_SUMMARY AS TS, "
                                                + " (SELECT "
                                                + "  B.type, A.testtype, "
                                                + "  IFNULL(COUNT(B.type),0) AS TOTAL, "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '등록됨' THEN 1 ELSE 0 END),0) AS NEW,  "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '재결함' THEN 1 ELSE 0 END),0) AS REOPEN,   "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '조치자지정' THEN 1 ELSE 0 END),0) AS OPEN,   "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '가이드작성중' THEN 1 ELSE 0 END),0) AS UNDER_GUIDE,  "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '조치중' THEN 1 ELSE 0 END),0) AS IN_PROGRESS,  "
                                                + "  IFNULL(SUM(CASE WHEN A.status = '조치완료' THEN 1 ELSE 0 END),0) AS FIXED, "
                                                + "  IFNULL(SUM(CASE WHEN A.status IN ('확인완료','조건부확인완료') THEN 1 ELSE 0 END),0) AS CLOSED "
                                                + " FROM APIRUN_DEFECT A INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID WHERE A.tuntype = 'Y' AND B.type = @type GROUP BY B.type) D "
                                                + " SET TS.TOTAL = D.TOTAL,   "
                                                + "   TS.NEW = D.NEW,   "
                                                + "   TS.REOPEN = D.REOPEN,   "
                                                + "   TS.OPEN = D.OPEN,   "
                                                + "   TS.UNDER_GUIDE = D.UNDER_GUIDE,   "
                                                + "   TS.IN_PROGRESS = D.IN_PROGRESS,   "
                                                + "   TS.FIXED = D.FIXED,   "
                                                + "   TS.CLOSED = D.CLOSED,   "
                                                + "   TS.UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'"
                                                + "  WHERE TS.TYPE = D.type AND TS.EXEC_DATE = '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                                        }

                                        // Example for either branch: three defects of a type, two
                                        // with the NEW status and one with a CLOSED status, give
                                        // TOTAL 3, NEW 2, CLOSED 1 and zeros elsewhere. The UPDATE
                                        // branch matches summary rows by TYPE and today's
                                        // EXEC_DATE only, so every such row for that type receives
                                        // the same counts.
                                        _logger.Info("UpdateDefectSummaryAsync statement1 : " + command.CommandText);
                                        await command.ExecuteNonQueryAsync();

                                        // Advances the index into testTypeList and cycleList to
                                        // stay aligned with the foreach over typeList.
                                        i += 1;
                                    }

                                    // Commit is reached only when the project had at least one
                                    // type. With no types nothing was written, and leaving the
                                    // using block disposes the uncommitted transaction.
                                    await myTrans.CommitAsync();
                                    _logger.Info("UpdateDefectSummaryAsync : Ended");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the inner exception message if there is one, otherwise the
                                // message and stack trace. It then rolls back this project's
                                // writes and rethrows, so a failure stops the remaining projects
                                // from being processed.
                                _logger.Error("UpdateDefectSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                                await myTrans.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                // Runs after commit, after rollback, or when no types were found,
                                // so each project's connection is closed before the next project
                                // opens its own.
                                await dc.CloseConnection();
                            }
                        }
                    }
                }
            }

            // True whenever no exception escaped, including when there were no active projects and
            // nothing ran.
            return true;
        }

        /// <summary>
        /// Removes every row in the jmeter table whose application equals testName, using a bound
        /// parameter. It returns true or rethrows after logging.
        /// </summary>
        public async Task<bool> InitialzeJmeterTable(string connectionString, string testName)
        {
            _logger.Info("InitialzeJmeterTable : Started");
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    var statement = "DELETE FROM jmeter WHERE application = @testName";
                    _logger.Info("InitialzeJmeterTable statement : {statement}", statement);
                    await RunNonQueryAsync(dc, statement, new MySqlParameter("@testName", testName));
                }

                _logger.Info("InitialzeJmeterTable : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("InitialzeJmeterTable Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        public async Task<bool> ReleaseAgent(string connectionString)
        {
            _logger.Info("ReleaseAgent : Started");
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // Lists every schema whose name starts with "myproject" (a LIKE prefix
                    // pattern). DISTINCT together with GROUP BY gives one row per schema.
                    var statement = "SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.COLUMNS "
                                    + " WHERE TABLE_SCHEMA LIKE 'myproject%' GROUP BY TABLE_SCHEMA";
                    using (var dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Release된 Agent 다시 사용하도록 설정
                                statement = $"UPDATE {row["TABLE_SCHEMA"]}.APIRUN_AGENT "
                                            + $" SET STATUS = '{TestStatus.대기중}'"
                                            + $" WHERE STATUS = '{TestStatus.예약중}'"
                                            + $" AND END_TIME <= now()";
                                // One UPDATE per schema, all on the same connection object; a
                                // failure in any schema aborts the rest through the catch below.
                                await dc.NonQueryAsync(statement);
                            }
                        }
                    }
                }


                _logger.Info("ReleaseAgent : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("ReleaseAgent Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        /// <summary>
        /// 테스트 결과 업데이트
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="projectName"></param>
        /// <param name="dtExportCSV"></param>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="testResult"></param>
        /// <returns></returns>
        public async Task<bool> UpdateTestResult(string connectionString, string projectName, DataTable dtExportCSV, string testId, string testCase, string testType, string startTime, string testResult)
        {
            // Imports the CSV rows, then recomputes result figures for the sub-tests that match
            // the test type. It returns false only when a unit-load summary comes back empty.
            // Exceptions are logged and rethrown.
            _logger.Info("UpdateTestResult : Started");
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // ImportDB either returns true or throws, so result is true exactly when the
                    // CSV had rows and they were imported.
                    bool result = false;
                    if (dtExportCSV.Rows.Count > 0)
                    {
                        result = await ImportDB(connectionString, dtExportCSV, testType, testResult); //결과 insert
                    }

                    if (result)
                    {
                        #region 단위부하, 목표부하
                        // Unit-load tests update only the sub-test named by testId and testCase.
                        if (testType == PerfTestType.단위부하.ToString())
                        {
                            using (var dtTestResult = await GetJMeterTestResultSummary(connectionString, projectName, testId, testCase, testType, startTime, testResult))
                            {
                                // An empty summary means no samples fell inside the measurement
                                // window. The method returns false here, before the final log
                                // line.
                                if (dtTestResult.Rows.Count == 0)
                                {
                                    return false;
                                }

                                if (await UpdateSubTestInfoWithTestResult(connectionString, dtTestResult, testResult, PerfTestType.단위부하.ToString(), testId, testCase))
                                {
                                    _logger.Info("UpdateTestResult - 테스트결과가 저장되었습니다.");
                                }
                            }
                        }
                        else if (testType == PerfTestType.목표부하.ToString())
                        {
                            // For target-load tests every sub-test returned by ListByCriteriaAsync
                            // is updated. The summary is queried with the passed testId and
                            // testCase on each pass, so only the row written to changes per model.
                            // The boolean result of each update is not checked.
                            var list = await ListByCriteriaAsync(connectionString, PerfTestType.목표부하.ToString(), string.Empty, string.Empty, 1);
                            if (list.Count > 0)
                            {
                                foreach (var model in list)
                                {
                                    using (var dtTestResult = await GetJMeterTestResultSummary(connectionString, projectName, testId, testCase, testType, startTime, testResult))
                                    {
                                        await UpdateSubTestInfoWithTestResult(connectionString, dtTestResult, testResult, PerfTestType.목표부하.ToString(), model.TestId, model.TestCase);
                                    }
                                }

                                _logger.Info("UpdateTestResult - 테스트결과가 저장되었습니다.");
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Overload tests are handled only on this branch, that is, when no CSV
                        // rows were imported on this call. Otherwise the pattern matches the
                        // target-load case.
                        if (testType == PerfTestType.과부하.ToString())
                        {
                            var list = await ListByCriteriaAsync(connectionString, PerfTestType.과부하.ToString(), string.Empty, string.Empty, 1);
                            if (list.Count > 0)
                            {
                                foreach (var model in list)
                                {
                                    using (var dtTestResult = await GetJMeterTestResultSummary(connectionString, projectName, testId, testCase, testType, startTime, testResult))
                                    {
                                        await UpdateSubTestInfoWithTestResult(connectionString, dtTestResult, testResult, PerfTestType.과부하.ToString(), model.TestId, model.TestCase);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateTestResult Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            _logger.Info("UpdateTestResult : Ended");
            return true;
        }

        public async Task<bool> SaveCpuUsage(string projectName, string connectionString, string testCase, string testType, string testPeriod)
        {
            // Thrown before the try block, so this argument error is not written to the error log.
            if (string.IsNullOrEmpty(testPeriod))
            {
                throw new ArgumentException("testPeriod 값이 없습니다.");
            }

            try
            {
                // The host list is a single string; a comma in it marks several hosts, otherwise
                // it is treated as one host name.
                var hostList = await GetSysmonList(projectName, connectionString); // 서버리스트 가져오기
                // The UPDATE target table is chosen from testType by GetSubTestTableName.
                var subTestTableName = GetSubTestTableName(testType);
                if (!string.IsNullOrEmpty(hostList))
                {
                    var startTime = string.Empty;
                    var endTime = string.Empty;

                    // testPeriod is expected as two key=value pairs separated by ';'. For example,
                    // "s=A;e=B" gives startTime "A" and endTime "B". Without a ';' both stay empty
                    // strings and are still bound into the BETWEEN.
                    if (testPeriod.Contains(';'))
                    {
                        startTime = testPeriod.Split(';')[0].Split('=')[1];
                        endTime = testPeriod.Split(';')[1].Split('=')[1];
                    }

                    using (var dc = new MySqlDbConnectForQuartz(connectionString))
                    {
                        // Column suffix for the sub-test table: the k-th host in the list is
                        // written to column server{k}.
                        int i = 1;

                        if (hostList.Contains(','))
                        {
                            var arrHostList = hostList.Split(',');
                            foreach (var host in arrHostList)
                            {
                                // IFNULL makes the average 0 when the host has no samples in the
                                // period, so the query always yields a number.
                                var statement = "SELECT IFNULL(AVG(TOTAL),0) As avg FROM sysmon.MON_CPU " +
                                                    " WHERE HOST = @host" +
                                                    " AND TIME BETWEEN @startTime AND @endTime";
                                _logger.Info("SaveCpuUsage statement : {statement}", statement);
                                using (var dt = await QueryDataTableAsync(dc, statement,
                                           new MySqlParameter("@host", host),
                                           new MySqlParameter("@startTime", startTime),
                                           new MySqlParameter("@endTime", endTime)))
                                {
                                    var cpuUsage = 0;
                                    if (dt.Rows.Count > 0)
                                    {
                                        // The average is parsed as a double and truncated toward
                                        // zero. For example, 37.8 is stored as 37, and any average
                                        // below 1 becomes 0.
                                        cpuUsage = (int)double.Parse(dt.Rows[0]["avg"].ToString());
                                    }

                                    // Only a positive average is written; a zero leaves the
                                    // existing server column value unchanged.
                                    if (cpuUsage > 0)
                                    {
                                        // The column name is built from i and the value is written
                                        // inline; only testcase is a bound parameter. Every row
                                        // with that testcase in the chosen table is updated.
                                        statement = "UPDATE " + subTestTableName + " SET" +
                                                        " server" + i.ToString() + " = " + cpuUsage.ToString() +
                                                        " WHERE testcase = @testCase";

                                        await RunNonQueryAsync(dc, statement, new MySqlParameter("@testCase", testCase));
                                    }
                                }

                                // Incremented even when nothing was written, so for hosts
                                // "h1,h2,h3" the third host always goes to server3 whatever the
                                // first two produced.
                                i += 1;
                            }
                        }
                        else
                        {
                            // With a single host the same averaging query runs once and any
                            // positive result goes to server1.
                            var statement = "SELECT IFNULL(AVG(TOTAL),0) As avg FROM sysmon.MON_CPU " +
                                                " WHERE HOST = @host" +
                                                " AND TIME BETWEEN @startTime AND @endTime";
                            _logger.Info("SaveCpuUsage statement : {statement}", statement);
                            var dt = await QueryDataTableAsync(dc, statement,
                                new MySqlParameter("@host", hostList),
                                new MySqlParameter("@startTime", startTime),
                                new MySqlParameter("@endTime", endTime));
                            var cpuUsage = 0;
                            if (dt.Rows.Count > 0)
                            {
                                cpuUsage = (int)double.Parse(dt.Rows[0]["avg"].ToString());
                            }

                            if (cpuUsage > 0)
                            {
                                statement = "UPDATE " + subTestTableName + " SET server1 = " + cpuUsage.ToString() +
                                                " WHERE testcase = @testCase";
                                await RunNonQueryAsync(dc, statement, new MySqlParameter("@testCase", testCase));
                            }
                        }
                    }
                }

                _logger.Info("SaveCpuUsage : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("SaveCpuUsage Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        public async Task<bool> ImportDB(string connectionString, DataTable dt, string testType, string testResult)
        {
            _logger.Info("ImportDB : Started");

            // Doubles single backslashes only when no doubled pair is present, so a path that was
            // already escaped is not escaped twice. The stored fileName below is turned back to
            // single backslashes.
            if (testResult.Contains('\\') && !testResult.Contains("\\\\"))
            {
                testResult = testResult.Replace("\\", "\\\\");
            }

            var seq = 1;
            // The twelve CSV columns copied per row. The DataTable must contain each of these
            // names, or the row lookup below throws.
            var columns = new[] { "timeStamp", "elapsed", "label", "responseCode", "responseMessage", "threadName", "dataType", "success", "bytes", "grpThreads", "allThreads", "Latency" };

            FileInfo file = new FileInfo(testResult);
            // The file name must end in 13 characters: one separator, eight characters and a
            // four-character extension. For example, "abc_12345678.csv" gives testName "abc" and
            // execDate "12345678". Names shorter than 13 characters make Substring throw.
            string testName = file.Name.Substring(0, file.Name.Length - 13);
            string execDate = file.Name.Substring(file.Name.Length - 12, 8);

            // The int division happens before the conversion, so quotient is the number of full
            // 1000-row batches. For example, 2500 rows give 2.
            double quotient = Math.Truncate(Convert.ToDouble(dt.Rows.Count / 1000));
            var sbStatement = new StringBuilder();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Batches run for i from 0 to quotient inclusive. For 2500 rows they cover rows
                // 0–999, 1000–1999 and 2000–2499, the last batch being capped at the row count.
                for (int i = 0; i <= quotient; i++)
                {
                    sbStatement.Clear();
                    var parameters = new List<MySqlParameter>();
                    sbStatement.Append("INSERT IGNORE INTO APIRUN_JMETER_RESULT(fileName, timeStamp, elapsed, label, responseCode, responseMessage, threadName, dataType, success, bytes, grpThreads, allThreads, Latency, TestName, ExecDate, TestType)");
                    sbStatement.Append(" VALUES ");

                    int customMaxCount;
                    if (i == quotient)
                        customMaxCount = dt.Rows.Count;
                    else
                        customMaxCount = 1000 * (i + 1);

                    // Skips a batch with no rows. For exactly 2000 rows, batch 2 has
                    // customMaxCount 2000, which is not above 2000, so it is skipped. An empty
                    // table skips batch 0 and inserts nothing.
                    if (customMaxCount <= 1000 * i)
                        continue;

                    for (int j = (1000 * i); j < customMaxCount; j++)
                    {
                        // Each row gets its own parameter names suffixed with the row index (for
                        // example @elapsed1500), so names stay unique within one multi-row INSERT.
                        // fileName, testName, execDate and testType are shared by all rows.
                        sbStatement.Append(" (@fileName, "
                                        + string.Join(", ", columns.Select(column => "@" + column + j)) + ", "
                                        + "@testName, "
                                        + "@execDate, "
                                        + "@testType),");

                        foreach (var column in columns)
                        {
                            // Every value is bound as its string form. A full batch binds 12,000
                            // row parameters plus the four shared ones.
                            parameters.Add(new MySqlParameter("@" + column + j, dt.Rows[j][column].ToString()));
                        }

                        seq = j;
                    }

                    await dc.OpenConnection();
                    using (MySqlCommand command = dc.Connection.CreateCommand())
                    {
                        // The trailing comma left by the last VALUES group is trimmed. INSERT
                        // IGNORE makes MySQL skip rows that would break a unique key instead of
                        // failing the batch.
                        command.CommandText = sbStatement.ToString().TrimEnd(',');
                        command.Parameters.AddWithValue("@fileName", testResult.Replace("\\\\", "\\"));
                        command.Parameters.AddWithValue("@testName", testName);
                        command.Parameters.AddWithValue("@execDate", execDate);
                        command.Parameters.AddWithValue("@testType", testType);
                        command.Parameters.AddRange(parameters.ToArray());
                        // Each batch is a separate statement with no surrounding transaction, so
                        // batches that completed stay written if a later batch throws. Exceptions
                        // propagate to the caller.
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }

            return true;
        }

        public async Task<bool> UpdateSubTestInfoWithTestResult(string connectionString, DataTable dt, string fileName, string testType, string testId, string testCase)
        {
            _logger.Info("UpdateSubTestInfoWithTestResult : Started");
            // The table name and the target-column prefix both depend on testType and are spliced
            // into the UPDATE text.
            var subTestTableName = GetSubTestTableName(testType);
            var subTestColumnName = GetSubTestColumnName(testType);

            try
            {
                var transactionname = string.Empty;
                var date = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                // Tps and Average are averaged over the rows, while Passed and Failed are summed.
                // transactionname ends up as the last row's label.
                float actualtps = 0, actualrt = 0, passed = 0, failed = 0, executed = 0;
                string executedrate = string.Empty;

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        transactionname = row["label"].ToString();
                        actualtps += float.Parse(row["Tps"].ToString());
                        actualrt += float.Parse(row["Average"].ToString());
                        passed += float.Parse(row["Passed"].ToString());
                        failed += float.Parse(row["Failed"].ToString());
                    }

                    // Example: rows with Tps 10 and 20, Average 200 and 400, Passed 90 and 96, and
                    // Failed 10 and 4 give actualtps 15, actualrt 300, executed 200 and
                    // executedrate "93".
                    actualtps = actualtps / dt.Rows.Count; //평균tps
                    actualrt = actualrt / dt.Rows.Count; //평균응답시간 
                    executed = passed + failed;
                    executedrate = (passed / (executed == 0 ? 1 : executed) * 100).ToString("F0"); //성공률

                    // Rejects an empty label or zero throughput, response time or executions. This
                    // also keeps actualrt nonzero for the division in rtrate below.
                    if (string.IsNullOrEmpty(transactionname) || actualtps == 0 || actualrt == 0 || executed == 0)
                    {
                        return false;
                    }

                    using (var dc = new MySqlDbConnectForQuartz(connectionString))
                    {
                        // actualrt is stored in seconds, so 300 ms becomes 0.3. tpsrate is actual
                        // over target TPS times 100, and rtrate is target over actual seconds
                        // times 100. For example, a 0.5 s target against 0.3 s gives 167. MySQL
                        // evaluates single-table UPDATE assignments left to right, so the status
                        // CASE sees the tpsrate, rtrate and executedrate just set. Status is
                        // success only at 95, 95 and 99 or more.
                        var statement = "UPDATE " + subTestTableName + " As A" +
                                                " SET " +
                                                "A.transactionname = @transactionname, " +
                                                "A.execdate = @execdate, " +
                                                "A.actualtps = " + actualtps.ToString() + "," +
                                                $"A.tpsrate = ROUND({actualtps.ToString()} / (SELECT {subTestColumnName}targettps FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) * 100,0), " +
                                                "A.actualrt = " + (actualrt / 1000).ToString() + "," + //second 단위로 저장
                                                $"A.rtrate = ROUND((SELECT {subTestColumnName}targetrt FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) / {(actualrt / 1000).ToString()} * 100,0), " + //second 단위로 저장
                                                "A.executed = " + executed.ToString() + "," +
                                                "A.passed = " + passed.ToString() + "," +
                                                "A.failed = " + failed.ToString() + "," +
                                                "A.executedrate = " + executedrate + "," +
                                                "A.status = (CASE WHEN A.tpsrate >= 95 AND A.rtrate >= 95 AND A.executedrate >= 99 THEN '" + TestStatus.성공 + "' ELSE '" + TestStatus.실패 + "' END)," +
                                                "UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +
                                            " WHERE A.TEST_ID = @testId";

                        _logger.Info("UpdateSubTestInfoWithTestResult statement2 : " + statement);
                        await RunNonQueryAsync(dc, statement,
                            new MySqlParameter("@transactionname", transactionname),
                            new MySqlParameter("@execdate", date),
                            new MySqlParameter("@testId", testId));
                    }
                }

                // With an empty DataTable nothing is written and the method still returns true.
                _logger.Info("UpdateSubTestInfoWithTestResult : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateSubTestInfoWithTestResult Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return true;
        }

        /// <summary>
        /// JMeter 테스트 결과 요약 조회
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="projectName"></param>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<DataTable> GetJMeterTestResultSummary(string connectionString, string projectName, string testId, string testCase, string testType, string startTime, string fileName)
        {
            // Returns per-label figures from imported samples of one run, restricted to a time
            // window after startTime. The window bounds come from the project workload settings.
            _logger.Info("GetJMeterTestResultSummary : Started");

            var fileInfo = new FileInfo(fileName);
            // The stem before the first '.' is cut using the full name's length, which assumes a
            // four-character extension. For "abc_12345678.csv" the stem "abc_12345678" gives
            // execDate "12345678", matching what ImportDB stored.
            var execDate = fileInfo.Name.Split('.')[0].Substring(fileInfo.Name.Length - 12, 8);

            // execDate를 날짜와 시간 형식으로 변환
            var fullExecDate = DateTime.Now.ToString("yyyy") + execDate + "00";
            // The eight execDate characters ab cd ef gh become "<current year>-ab-cd ef:gh:00",
            // and that text is returned in every row as execDate.
            var formattedExecDate = $"{fullExecDate.Substring(0, 4)}-{fullExecDate.Substring(4, 2)}-{fullExecDate.Substring(6, 2)} " +
                                    $"{fullExecDate.Substring(8, 2)}:{fullExecDate.Substring(10, 2)}:{fullExecDate.Substring(12, 2)}";

            // Read before the try, so a failure here is not logged by this method. When no
            // workload row exists, RampUp and Duration stay null and int.Parse in the statement
            // throws.
            WorkloadSetting wm = await GetWorkload(connectionString);
            DataTable dt;
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    var statement = string.Empty;
                    // Samples count only when Latency is 0 and dataType is not 'text'. The window
                    // runs from startTime plus ramp-up plus 10 seconds to startTime plus ramp-up
                    // plus duration. For example, ramp-up 60 and duration 600 give seconds 70
                    // through 660. Tps divides passed samples by the seconds between the first and
                    // last timestamp; if both fall in the same second, MySQL yields NULL. The
                    // maximum-value LIMIT keeps the derived table's ORDER BY, which MySQL may
                    // otherwise drop.
                    if (testType == PerfTestType.단위부하.ToString())
                        statement = " SELECT * FROM("
                                    + "       SELECT "
                                    + "       label As label,"
                                    + "      COUNT(label) As Executed,"
                                    + "      SUM(CASE WHEN success = 'TRUE' Then 1 ELSE 0 END) As Passed,"
                                    + "      SUM(CASE WHEN success = 'FALSE' Then 1 ELSE 0 END) As Failed,"
                                    + "      ROUND(AVG(elapsed),0) As Avg,"
                                    + "      MIN(elapsed) As Min,"
                                    + "      MAX(elapsed) As Max,"
                                    + "      ROUND(SUM(CASE WHEN success = 'TRUE'  Then 1 ELSE 0 END) / TIMESTAMPDIFF(second, MIN(timeStamp),MAX(timestamp)) , 2) As Tps,"
                                    + "      ROUND(AVG(grpThreads),0) As User,"
                                    + "      @formattedExecDate AS execDate "
                                    + "      FROM "
                                    + "      APIRUN_JMETER_RESULT"
                                    + "      WHERE ExecDate = @execDate"
                                    + "      AND TestName = @testName"
                                    + "      AND Latency = 0 "
                                    + "      AND dataType <> 'text' "
                                    + "      AND timeStamp BETWEEN (SELECT DISTINCT DATE_ADD(STR_TO_DATE(@startTime , '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + 10).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) "
                                    + "      AND (SELECT DISTINCT DATE_ADD(STR_TO_DATE(@startTime, '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.Duration)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) "
                                    + "       ORDER BY timeStamp"
                                    + "       LIMIT 18446744073709551615"
                                    + "       ) AS TMP"
                                    + "  GROUP BY label";
                    else
                        statement = " SELECT * FROM ("
                                    + "       SELECT "
                                    + "       label As label,"
                                    + "      COUNT(label) As Executed,"
                                    + "      SUM(CASE WHEN success = 'TRUE' Then 1 ELSE 0 END) As Passed,"
                                    + "      SUM(CASE WHEN success = 'FALSE' Then 1 ELSE 0 END) As Failed,"
                                    + "      ROUND(AVG(elapsed),0) As Avg,"
                                    + "      MIN(elapsed) As Min,"
                                    + "      MAX(elapsed) As Max,"
                                    + "      ROUND(SUM(CASE WHEN success = 'TRUE'  Then 1 ELSE 0 END) / TIMESTAMPDIFF(second, MIN(timeStamp),MAX(timestamp)) , 2) As Tps,"
                                    + "      ROUND(AVG(grpThreads),0) As User,"
                                    + "      @formattedExecDate AS execDate "
                                    + "      FROM "
                                    + "      APIRUN_JMETER_RESULT"
                                    + "      WHERE ExecDate = @execDate"
                                    + "      AND TestName = @testName"
                                    + "      AND SUBSTRING_INDEX(label,'-',1) = @label"
                                    + "      AND Latency = 0 "
                                    + "      AND dataType <> 'text' "
                                    + "      AND timeStamp BETWEEN (SELECT DISTINCT DATE_ADD(STR_TO_DATE(@startTime , '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + 10).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) "
                                    + "      AND (SELECT DISTINCT DATE_ADD(STR_TO_DATE(@startTime, '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.Duration)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) "
                                    + "       ORDER BY timeStamp"
                                    + "       LIMIT 18446744073709551615"
                                    + "       ) AS TMP"
                                    + "  GROUP BY label";
                    _logger.Info("GetJMeterTestResultSummary statement : {statement}", statement);
                    // Unit-load samples are stored under testId_testCase. Other types use
                    // projectName_testType and, in the second statement, also require the label
                    // text before the first '-' to equal testId_testCase, so a label "7_3-login"
                    // matches test 7, case 3.
                    var testName = testType == PerfTestType.단위부하.ToString()
                        ? testId + "_" + testCase
                        : projectName + "_" + testType;
                    // All five parameters are bound for both statements; @label is referenced only
                    // by the non-unit statement.
                    dt = await QueryDataTableAsync(dc, statement,
                        new MySqlParameter("@formattedExecDate", formattedExecDate),
                        new MySqlParameter("@execDate", execDate),
                        new MySqlParameter("@testName", testName),
                        new MySqlParameter("@label", testId + "_" + testCase),
                        new MySqlParameter("@startTime", startTime));
                }
                _logger.Info("GetJMeterTestResultSummary : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetJMeterTestResultSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return dt;
        }


        public async Task<WorkloadSetting> GetWorkload(string connectionString)
        {
            // Returned as-is, with default property values, when no matching project row exists.
            var model = new WorkloadSetting();
            try
            {
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // Always reads the row with PROJECT_ID 1 in the database that the connection
                    // string points to. Every value is kept as text, and callers parse what they
                    // need.
                    var statement = "SELECT ASIS_TPH, ASIS_SUBTOTAL, TARGET_TPH, TARGET_RT, TARGET_CPU_USAGE, SST_TOTAL_USER, CT_TOTAL_USER, ST_TOTAL_USER, SST_RATE, ST_RATE, RAMP_UP, DURATION FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";
                    _logger.Info("GetWorkload statement : {statement}", statement);
                    using (var dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // Values are overwritten per row, so if several rows came back the
                            // last one would win.
                            foreach (DataRow row in dt.Rows)
                            {
                                model.AsIsTph = row["ASIS_TPH"].ToString();
                                model.SubTotal = row["ASIS_SUBTOTAL"].ToString();
                                model.TargetTph = row["TARGET_TPH"].ToString();
                                model.TargetRt = row["TARGET_RT"].ToString();
                                model.TargetCpuUsage = row["TARGET_CPU_USAGE"].ToString();
                                model.SstVuser = row["SST_TOTAL_USER"].ToString();
                                model.CtVuser = row["CT_TOTAL_USER"].ToString();
                                model.StVuser = row["ST_TOTAL_USER"].ToString();
                                model.SstRate = row["SST_RATE"].ToString();
                                model.StRate = row["ST_RATE"].ToString();
                                model.RampUp = row["RAMP_UP"].ToString();
                                model.Duration = row["DURATION"].ToString();
                            }
                        }
                    }
                }

                _logger.Info("GetWorkload : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetWorkload Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return model;
        }

        private static async Task<DataTable> QueryDataTableAsync(MySqlDbConnectForQuartz dc, string statement, params MySqlParameter[] parameters)
        {
            // Opens the connection before creating the command, so callers can pass a freshly
            // constructed dc.
            await dc.OpenConnection();
            using (MySqlCommand command = dc.Connection.CreateCommand())
            {
                command.CommandText = statement;
                command.Parameters.AddRange(parameters);
                using (var reader = await command.ExecuteReaderAsync())
                {
                    var dt = new DataTable();
                    // Load reads the whole result set into a new DataTable before the reader is
                    // disposed. The caller owns the returned table.
                    dt.Load(reader);
                    return dt;
                }
            }
        }

        private static async Task<int> RunNonQueryAsync(MySqlDbConnectForQuartz dc, string statement, params MySqlParameter[] parameters)
        {
            // Runs one parameterized statement on the opened connection and returns the
            // affected-row count; the callers in this class discard that count.
            await dc.OpenConnection();
            using (MySqlCommand command = dc.Connection.CreateCommand())
            {
                command.CommandText = statement;
                command.Parameters.AddRange(parameters);
                return await command.ExecuteNonQueryAsync();
            }
        }
    }
}
