/*
 * Stores and reads per-cycle performance-test results, load-generator agents and file attachments
 * in MySQL, and reads and rewrites JMeter scenario files on disk. Most database methods build a
 * statement, run it through the shared _dbContext connection and copy each DataRow into a
 * string-valued model. Writes that need several statements open the connection, begin one
 * transaction on it, then commit or roll back and close it in a finally block. Table, key and
 * column-prefix names come from Util by test type, and the project name comes from the current
 * request's HttpContext.Items. Scenario methods find .jmx files under the project folder, parse
 * them line by line for thread groups, user counts, pacing times and CSV files, and hand derived
 * values to FileMgmt to rewrite them.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Logging;
using Backend.Models;
using Backend.Models.SubTestDTO;
using Backend.Models.TestDTO;
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Helpers.Exceptions;
using AutoMapper;
using System.Linq;
using System.Runtime.Loader;
using NLog;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Backend.Models.SystemDTO;

namespace Backend.Repositories
{
    /// <summary>
    /// Implements ISubTestRepository. Many members are explicit interface implementations, so
    /// callers reach them only through the interface. Public members such as
    /// GetAgentConnectionStatusAsync, GetAllForMergeAsync and GetReservedLoadGeneratorCountAsync
    /// are also called from inside this class.
    /// </summary>
    public class SubTestRepository : ISubTestRepository
    {
        private readonly ILogger<SubTestRepository> _logger;
        /// <summary>
        /// Used only by ChangeJmeterSettingAsync, to persist ramp-up, duration and step count
        /// before the scenario file is rewritten.
        /// </summary>
        private readonly ITestRepository _testRepository;
        /// <summary>
        /// Used only while merging scenarios, to list a test's attachments and to write their
        /// stored bytes to local files.
        /// </summary>
        private readonly IFileRepository _fileRepository;
        /// <summary>
        /// Supplies the project root folder for scenario paths and the ToolSetting that decides
        /// between the LoadRunner ('LR') and JMeter ('JM') paths and holds the InfluxDB URL and
        /// token.
        /// </summary>
        private readonly ISystemRepository _systemRepository;
        /// <summary>
        /// Its WebRootPath locates PsExec64.exe and the HTTP_Template.jmx template, and is passed
        /// to FileMgmt.UpdateScenario.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Source of the current request. Every method that reads Items["projectName"] calls
        /// ToString on the result, so it throws when there is no HttpContext or the item was never
        /// set.
        /// </summary>
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Connection wrapper shared by every database method. Methods that call OpenConnection
        /// themselves close it in a finally block, while the Dt and NonQueryAsync helpers are
        /// called without an explicit open here.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Holds JmeterServerPort as a string; the agent-listing methods parse it with int.Parse,
        /// so a non-numeric setting makes them throw.
        /// </summary>
        private readonly IUserOption _userOption;

        /// <summary>
        /// Receives its collaborators by injection and only stores them; no connection is opened
        /// and no file is touched during construction.
        /// </summary>
        public SubTestRepository(
            ILogger<SubTestRepository> logger
            , ITestRepository testRepository
            , IWebHostEnvironment webHostEnvironment
            , ISystemRepository systemRepository
            , IMySqldbConnect dbContext
            , Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor
            , IUserOption userOption
            , IFileRepository fileRepository
        )
        {
            this._logger = logger;
            this._testRepository = testRepository;
            this._systemRepository = systemRepository;
            this._webHostEnvironment = webHostEnvironment;
            this._dbContext = dbContext;
            this._httpContextAccessor = httpContextAccessor;
            this._userOption = userOption;
            this._fileRepository = fileRepository;
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal with
        /// MySqlHelper.EscapeString. A null input returns null, and a null interpolated into a C#
        /// string becomes empty, so a null field is written as the empty literal ''.
        /// </summary>
        private static string? EscapeSql(string? value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Runs a SELECT with exactly one bound parameter and returns the filled DataTable. The
        /// connection is opened first and closed in finally, so it is released even when Fill
        /// throws. The table is returned after the command and adapter are disposed, which leaves
        /// its already-filled rows intact.
        /// </summary>
        private async Task<DataTable> QueryWithParameterAsync(string statement, string parameterName, object? parameterValue)
        {
            await this._dbContext.OpenConnection();
            try
            {
                using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
                {
                    command.CommandText = statement;
                    command.Parameters.AddWithValue(parameterName, parameterValue);
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);
                        return dt;
                    }
                }
            }
            finally
            {
                await this._dbContext.CloseConnection();
            }
        }

        /// <summary>
        /// Inserts one result row into the sub-test table for model.TestType and binds loadRunnerId
        /// as a parameter. TEST_ID is resolved in the same statement from the APIRUN_TEST row whose
        /// testcase equals model.FunName. The returned number is MAX(TEST_ID) from the
        /// '{TestType}info' table, read in the same transaction; it is not the key of the inserted
        /// row.
        /// </summary>
        public async Task<int> AddAsync(SubTest model, string loadRunnerId)
        {
            _logger.LogInformation($"AddAsync : Started");

            int maxId = 0;
            await this._dbContext.OpenConnection();
            using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = this._dbContext.Connection.BeginTransaction())
                {
                    command.Connection = this._dbContext.Connection;
                    command.Transaction = myTrans;

                    // The table name is chosen by test type, so each type writes to its own table,
                    // and every such table must have the column list named in the INSERT.
                    string subTestTableName = Util.GetSubTestTableName(model.TestType);

                    try
                    {
                        // Text fields are escaped and quoted, while numeric fields are written
                        // unquoted in their ToString form. If no APIRUN_TEST row matches FunName,
                        // the subquery yields NULL for TEST_ID; if several match, the subquery
                        // fails and the catch rolls back. CREATED_DATE uses the application
                        // server's local clock.
                        command.CommandText = $"INSERT INTO {subTestTableName} " +
                            $"(transactionname, cycle, execdate, status, comment" +
                            $", actualtps, tpsrate, actualrt, actual90pctrt, rtrate" +
                            $", executed, passed, failed, executedrate, " +
                            $" server1, server2, server3, server4, server5, server6, server7, server8, server9, server10" +
                            $", LOADRUN_RESULT_ID, TEST_ID, CREATED_DATE ) " +
                            $" VALUES('{EscapeSql(model.TransactionName)}'," +
                            $"{model.Cycle}, '{EscapeSql(model.ExecDate)}', '{EscapeSql(model.Status)}', " +
                            $"'{EscapeSql(model.Comment)}'," +
                            $"{model.ActualTps},{model.TpsRate},{model.ActualRt},{model.Actual90Pct},{model.RtRate}," +
                            $"{model.Executed},{model.Passed},{model.Failed},{model.ExecutedRate}," +
                            $"{model.Server1},{model.Server2},{model.Server3},{model.Server4},{model.Server5}," +
                            $"{model.Server6},{model.Server7},{model.Server8},{model.Server9},{model.Server10}," +
                            $"@LoadRunnerId," +
                            $"(SELECT TEST_ID FROM APIRUN_TEST WHERE testcase = '{EscapeSql(model.FunName)}'), " +
                            $"'{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}')";

                        command.Parameters.AddWithValue("@LoadRunnerId", loadRunnerId);
                        _logger.LogInformation("AddAsync add statement : " + command.CommandText);
                        var rc = await command.ExecuteNonQueryAsync();

                        // Reuses the same command and transaction to read the largest TEST_ID. The
                        // aggregate always returns one row, so the loop sets maxId once.
                        command.CommandText = $"SELECT MAX(TEST_ID) As id FROM {model.TestType}info";
                        _logger.LogInformation("AddAsync statement : " + command.CommandText);
                        using (var mdr1 = command.ExecuteReader())
                        {
                            while (mdr1.Read())
                            {
                                maxId = Convert.ToInt32(mdr1["id"].ToString());
                            }
                            mdr1.Close();
                        }

                        // Commits only when the insert reported exactly one affected row. With any
                        // other count, the transaction is left uncommitted and is disposed at the
                        // end of the using block, but maxId is still returned to the caller.
                        if (rc == 1)
                        {
                            myTrans.Commit();
                        }


                        _logger.LogInformation($"AddAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        // Logs the inner exception's message when there is one, otherwise the
                        // message and stack trace. It then rolls back and rethrows, so callers see
                        // the original exception.
                        _logger.LogError("AddAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // Runs after commit or rollback, so the connection is released on the
                        // success path and on the failure path alike.
                        await this._dbContext.CloseConnection();
                    }
                }
            }

            return maxId;
        }

        /// <summary>
        /// Reports whether a test has a non-zero virtual-user setting for the given type, read from
        /// the type's column prefix plus 'vuser' in APIRUN_TEST. The result is false when no row
        /// matches or the value is 0, and true otherwise. A value that is not an integer, including
        /// NULL, whose string is empty, makes int.Parse throw.
        /// </summary>
        async Task<bool> ISubTestRepository.GetTestConditionAsync(string testId, string testType)
        {
            _logger.LogInformation($"GetTestConditionAsync : Started");

            int ret = 0;

            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                string statement = $"SELECT {subTestColumnName}vuser As user FROM APIRUN_TEST WHERE TEST_ID = @TestId";

                _logger.LogInformation("GetTestConditionAsync statement : {statement}", statement);
                var dt = await QueryWithParameterAsync(statement, "@TestId", testId);

                // Only the last row's value survives the loop; with a single row for the TEST_ID,
                // that row decides the result.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ret = int.Parse(row["user"].ToString());
                    }
                }

                // Returning here skips the 'Ended' log line, so that line is logged only for tests
                // that have users.
                if (ret == 0)
                {
                    return false;
                }

                _logger.LogInformation($"GetTestConditionAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestConditionAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Starts a new cycle for every active test (usetype 'Y'). It inserts one row per test with
        /// the next cycle number, regression type 'N' and status 미수행. The return value is
        /// MAX(TEST_ID) from APIRUN_TEST, read in the same transaction after the insert.
        /// </summary>
        async Task<int> ISubTestRepository.AddSubTestCycleAsync(string testType)
        {
            _logger.LogInformation($"AddSubTestCycleAsync : Started");

            int maxId = 0;
            await this._dbContext.OpenConnection();
            MySqlCommand command = this._dbContext.Connection.CreateCommand();
            MySqlTransaction? myTrans = this._dbContext.Connection.BeginTransaction();
            command.Connection = this._dbContext.Connection;
            command.Transaction = myTrans;

            string subTestTableName = Util.GetSubTestTableName(testType);

            try
            {
                // The LEFT JOIN with IFNULL makes a test with no rows yet start at cycle 1, and a
                // test whose rows reach cycle 3 gets a row for cycle 4. GROUP BY A.TEST_ID yields
                // exactly one inserted row per active test, whatever its number of existing
                // cycles.
                command.CommandText = $"INSERT INTO {subTestTableName} " +
            $" ( TEST_ID, cycle, regressiontype, status, CREATED_DATE)" +
            $" SELECT A.TEST_ID, IFNULL(Max(B.cycle),0)+1 , 'N', '{Util.TestStatus.미수행.ToString()}', " +
            $" '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}'" +
            $" FROM APIRUN_TEST A LEFT JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID" +
            $" WHERE A.usetype = 'Y' GROUP BY A.TEST_ID";

                _logger.LogInformation("AddSubTestCycleAsync statement2 : " + command.CommandText);
                await command.ExecuteNonQueryAsync();

                command.CommandText = $"SELECT MAX(TEST_ID) As id FROM APIRUN_TEST";
                _logger.LogInformation("AddSubTestCycleAsync statement : " + command.CommandText);
                using (var mdr1 = command.ExecuteReader())
                {
                    while (mdr1.Read())
                    {
                        maxId = Convert.ToInt32(mdr1["id"].ToString());
                    }
                    mdr1.Close();
                }

                // The insert and the read are committed together; a failure in either rolls back
                // the whole new cycle.
                myTrans.Commit();

                _logger.LogInformation($"AddSubTestCycleAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("AddSubTestCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await this._dbContext.CloseConnection();
            }

            return maxId;
        }

        /// <summary>
        /// Deletes every row with the given cycle number, for all tests, from the type's table
        /// inside one transaction. The cycle is bound as a parameter. The result is true whenever
        /// no exception occurs, even when no row matched.
        /// </summary>
        async Task<bool> ISubTestRepository.DeleteSubTestCycleAsync(string testType, string cycle)
        {
            _logger.LogInformation($"DeleteSubTestCycle : Started");

            await this._dbContext.OpenConnection();
            MySqlCommand command = this._dbContext.Connection.CreateCommand();
            MySqlTransaction? myTrans = this._dbContext.Connection.BeginTransaction();
            command.Connection = this._dbContext.Connection;
            command.Transaction = myTrans;

            string subTestTableName = Util.GetSubTestTableName(testType);

            try
            {                             
                command.CommandText = $"DELETE FROM {subTestTableName} WHERE cycle = @Cycle";
                command.Parameters.AddWithValue("@Cycle", cycle);
                _logger.LogInformation("DeleteSubTestCycle statement : " + command.CommandText);
                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation($"DeleteSubTestCycle : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteSubTestCycle Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await this._dbContext.CloseConnection();
            }

            return true;
        }

        /// <summary>
        /// Loads one sub-test row by the type's primary key, joined with its APIRUN_TEST
        /// definition, and copies every column as a string. Target TPS and target response time
        /// come from the type-prefixed definition columns; the actual values and rates come from
        /// the sub-test row. When no row matches, an empty EditSubTest is returned rather than
        /// null.
        /// </summary>
        async Task<EditSubTest> ISubTestRepository.GetByIdAsync(string id, string testType)
        {
            _logger.LogInformation($"GetByIdAsync : Started");

            EditSubTest model = new EditSubTest();

            var addType = "open";
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                if (addType == "open")
                {
                    // The INNER JOIN drops a sub-test row whose TEST_ID has no definition, so such
                    // a row reads as not found.
                    string statement =
                    $"SELECT A.TEST_ID As id ,A.type As type ,A.biztype As biztype ,A.bizdetail As bizdetail " +
                    $",A.scnid As scnid ,A.scnname As scnname ,A.testcase As testcase ,A.comment As testcomment " +
                    $",B.transactionname As transactionname ,B.cycle As cycle ,B.execdate As execdate ,B.status As status " +
                    $",B.comment As comment ,A.{subTestColumnName}targettps As targettps ,B.actualtps As actualtps " +
                    $",B.tpsrate As tpsrate ,A.{subTestColumnName}targetrt As targetrt ,B.actualrt As actualrt " +
                    $",B.actual90pctrt As actual90pct ,B.rtrate As rtrate ,B.executed As executed ,B.passed As passed " +
                    $",B.failed As failed ,B.executedrate As executedrate ,B.server1 As server1 " +
                    $",B.server2 As server2 ,B.server3 As server3 ,B.server4 As server4 ,B.server5 As server5 " +
                    $",B.server6 As server6 ,B.server7 As server7 ,B.server8 As server8 ,B.server9 As server9 ,B.server10 As server10 " +
                    $" FROM APIRUN_TEST A INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID " +
                    $" WHERE B.{subTestPrimaryKey} = @Id";

                    _logger.LogInformation("GetByIdAsync Open statement : {statement}", statement);
                    using (var dt = await QueryWithParameterAsync(statement, "@Id", id))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                model.Id = row["id"].ToString();
                                model.Type = row["type"].ToString();
                                model.BizType = row["biztype"].ToString();
                                model.BizDetail = row["bizdetail"].ToString();
                                model.ScnId = row["scnid"].ToString();
                                model.ScnName = row["scnname"].ToString();
                                model.TestCase = row["testcase"].ToString();
                                model.TestComment = row["testcomment"].ToString();
                                model.TransactionName = row["transactionname"].ToString();
                                model.Cycle = row["cycle"].ToString();
                                model.ExecDate = row["execdate"].ToString();
                                model.Status = row["status"].ToString();
                                model.Comment = row["comment"].ToString();
                                model.TargetTps = row["targettps"].ToString();
                                model.ActualTps = row["actualtps"].ToString();
                                model.TpsRate = row["tpsrate"].ToString();
                                model.TargetRt = row["targetrt"].ToString();
                                model.ActualRt = row["actualrt"].ToString();
                                model.Actual90Pct = row["actual90pct"].ToString();
                                model.RtRate = row["rtrate"].ToString();
                                model.Executed = row["executed"].ToString();
                                model.Passed = row["passed"].ToString();
                                model.Failed = row["failed"].ToString();
                                model.ExecutedRate = row["executedrate"].ToString();
                                model.Server1 = row["server1"].ToString();
                                model.Server2 = row["server2"].ToString();
                                model.Server3 = row["server3"].ToString();
                                model.Server4 = row["server4"].ToString();
                                model.Server5 = row["server5"].ToString();
                                model.Server6 = row["server6"].ToString();
                                model.Server7 = row["server7"].ToString();
                                model.Server8 = row["server8"].ToString();
                                model.Server9 = row["server9"].ToString();
                                model.Server10 = row["server10"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation($"GetByIdAsync : Ended");

            return model;
        }

        async Task<List<SubTestHistory>> ISubTestRepository.GetSubTestHistoryAsync(Backend.Helpers.Filters.PaginationFilter validFilter, string testId, string testCase, string testType, string testTool)
        {
            _logger.LogInformation($"GetSubTestHistoryAsync : Started");

            List<SubTestHistory> modelList = new List<SubTestHistory>();

            int limit = validFilter.PageSize;
            int offset = ((validFilter.PageNumber - 1) * validFilter.PageSize);

            // The project name comes from the request, so this method needs an active HttpContext
            // with Items["projectName"] set. Otherwise it throws before the try block and nothing
            // is logged.
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string testName = string.Empty;

            // Derives the TestName stored with results. For 단위부하 it is '{testId}_{testCase}', for
            // example '12_login'. For 목표부하, 과부하 and 장시간부하, 'LR' uses the project name plus _CT,
            // _ST or _ET, and any other tool uses the project name, an underscore and the type
            // name. Any other type leaves it empty.
            if (testType == Util.PerfTestType.단위부하.ToString())
            {
                testName = testId + "_" + testCase;
            }
            else if (testType == Util.PerfTestType.목표부하.ToString())
                testName = (testTool == "LR") ? projectName + "_CT" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.과부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ST" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.장시간부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ET" : projectName + "_" + testType;
            // Rows come back newest start time first. A page holds PageSize rows starting at
            // (PageNumber - 1) * PageSize, so page 3 of size 10 skips 20 rows.
            try
            {
                string statement = string.Empty;

                // For LR, the unit type matches the exact TestName, while the other types take
                // every row of the type whose TRANSACTION_NAME contains testCase, across all
                // projects' names.
                if (testTool == "LR")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                        $"SELECT R1.* FROM" +
                        $"(SELECT  ExecDate AS execDate" +
                        $", FILE_NAME fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", objectcount As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"WHERE TestType = '{EscapeSql(testType)}' AND TestName = '{EscapeSql(testName)}' ORDER BY startTime DESC ) R1 LIMIT " + limit + " OFFSET " + offset;
                    }
                    else
                    {
                        statement =
                        $"SELECT R1.* FROM" +
                        $"(SELECT  ExecDate AS execDate" +
                        $", FILE_NAME As fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", starttime, endtime" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", objectcount As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"      WHERE TestType = '{EscapeSql(testType)}'" +
                        $"      AND TRANSACTION_NAME LIKE '%{EscapeSql(testCase)}%' " +
                        $"      ORDER BY startTime DESC ) R1 LIMIT " + limit + " OFFSET " + offset;
                    }
                }
                else if (testTool == "JM")
                {
                    // JMeter summaries store TOTAL, PASS and FAIL directly and are aliased to the
                    // same names as the LR query, so one mapping loop reads either table. Non-unit
                    // types match label rather than TestName.
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                        $"SELECT R1.* FROM(" +
                        $" SELECT " +
                        $"    ExecDate AS execDate," +
                        $"    fileName," +
                        $"    label As label," +
                        $"    TOTAL As Executed," +
                        $"    PASS As Passed," +
                        $"    FAIL As Failed," +
                        $"    MINTIME As Min," +
                        $"    AVGTIME As Avg," +
                        $"    MAXTIME As Max," +
                        $"    TPS As Tps," +
                        $"    USER As User " +
                        $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                        $"   WHERE TestType = '{EscapeSql(testType)}' " +
                        $"   AND TestName = '{EscapeSql(testName)}' " +
                        $"   ORDER BY startTime DESC ) R1 LIMIT " + limit + " OFFSET " + offset;
                    }
                    else
                    {
                        statement =
                        $"SELECT R1.* FROM(" +
                        $" SELECT " +
                        $"    ExecDate AS execDate," +
                        $"    fileName," +
                        $"    label As label," +
                        $"    TOTAL As Executed," +
                        $"    PASS As Passed," +
                        $"    FAIL As Failed," +
                        $"    MINTIME As Min," +
                        $"    AVGTIME As Avg," +
                        $"    MAXTIME As Max," +
                        $"    TPS As Tps," +
                        $"    USER As User " +
                        $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                        $"   WHERE TestType = '{EscapeSql(testType)}' " +
                        $"   AND label LIKE '%{EscapeSql(testCase)}%' " +
                        $"   ORDER BY startTime DESC ) R1 LIMIT " + limit + " OFFSET " + offset;
                    }
                }

                _logger.LogInformation("GetSubTestHistoryAsync statement : {statement}", statement);
                // The loop reads columns by these aliases: execDate, fileName, label, Executed,
                // Passed, Failed, Min, Avg, Max, Tps, User. Renaming an alias in any branch breaks
                // the mapping for that branch only.
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestHistory model = new SubTestHistory();
                            model.ExecDate = row["execDate"].ToString();
                            model.FileName = row["fileName"].ToString();
                            model.Label = row["label"].ToString();
                            model.Executed = row["Executed"].ToString();
                            model.Passed = row["Passed"].ToString();
                            model.Failed = row["Failed"].ToString();
                            model.Min = row["Min"].ToString();
                            model.Average = row["Avg"].ToString();
                            model.Max = row["Max"].ToString();
                            model.Tps = row["Tps"].ToString();
                            model.User = row["User"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetSubTestHistoryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestHistoryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetSubTestHistoryAsync : Failed");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Lists every registered agent and replaces its stored status with '접속오류' when a TCP probe
        /// to the configured JMeter server port does not succeed within 1000 ms. Probes run one
        /// after another, so n unreachable agents can add about n seconds. When the tool is not
        /// 'JM', the probe returns true and the stored status is kept.
        /// </summary>
        async Task<List<LoadGenerator>> ISubTestRepository.GetAgentListAsync()
        {
            _logger.LogInformation($"GetAgentListAsync : Started");

            List<LoadGenerator> modelList = new List<LoadGenerator>();

            try
            {
                string statement = $"SELECT `HOSTNAME`,`IP_ADDR`,`OS`,`CPU_NUM`,`MEMORY_SIZE`,`STATUS`,`CPU_USAGE`,`MEMORY_USAGE`" +
                $",`CREATED_DATE`,`UPDATED_DATE`,`PROJECT_NAME`,`TESTER`,`START_TIME`,`END_TIME` " +
                $"FROM APIRUN_AGENT";

                _logger.LogInformation("GetAgentListAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            LoadGenerator model = new LoadGenerator();
                            model.HostName = row["HOSTNAME"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.OS = row["OS"].ToString();
                            model.CpuNum = row["CPU_NUM"].ToString();
                            model.MemorySize = row["MEMORY_SIZE"].ToString();
                            model.CpuUsage = row["CPU_USAGE"].ToString();
                            model.MemoryUsage = row["MEMORY_USAGE"].ToString();
                            model.ProjectName = row["PROJECT_NAME"].ToString();
                            model.Tester = row["TESTER"].ToString();
                            model.StartTime = row["START_TIME"].ToString();
                            model.EndTime = row["END_TIME"].ToString();
                            model.Status = row["STATUS"].ToString();

                            // The port is parsed again for each row; a non-numeric value throws
                            // inside the try, and the catch logs it and rethrows.
                            int jmeterServerPort = int.Parse(this._userOption.JmeterServerPort);
                            if (!await GetAgentConnectionStatusAsync(model.IpAddr, jmeterServerPort, 1000))
                            {
                                model.Status = "접속오류";
                            }

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetAgentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAgentListAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetAgentListAsync : Failed");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns the addresses of agents whose STATUS is '대기중' as one comma-separated string, for
        /// example 'A,B' for two agents. With no such agent, the result is the empty string.
        /// </summary>
        public async Task<string> GetBookedAgentListAsync()
        {
            _logger.LogInformation($"GetBookedAgentListAsync : Started");

            string agentList = string.Empty;

            try
            {
                string statement = $"SELECT " +
                    $"    IP_ADDR FROM APIRUN_AGENT " +
                    $"WHERE STATUS = '대기중'";

                _logger.LogInformation("GetLoadGeneratorInfo statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRow row in dt.Rows)
                        {
                            sb.Append(row["IP_ADDR"].ToString());
                            sb.Append(",");
                        }

                        // Drops the trailing comma added after the last address. It runs only when
                        // at least one row exists, so the builder is never empty here.
                        agentList = sb.ToString().Substring(0, sb.Length - 1);
                    }
                }

                _logger.LogInformation($"GetBookedAgentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetBookedAgentListAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetBookedAgentListAsync : Failed");
                throw;
            }

            return agentList;
        }

        /// <summary>
        /// Collects host name, OS name, processor and total memory by running the Windows
        /// systeminfo command and parsing its labelled output lines. On a non-Windows host nothing
        /// runs, and an empty object without IpAddr is returned. Despite its name, it is
        /// synchronous and blocks until the process exits.
        /// </summary>
        AddLoadGenerator ISubTestRepository.GetSystemInfoAsync(string ipAddr, string userName, string password)
        {
            AddLoadGenerator lg = new AddLoadGenerator();

            try
            {
                var cmd = new ProcessStartInfo();
                using (var process = new Process())
                {
                    process.StartInfo = cmd;
                    cmd.CreateNoWindow = true;
                    cmd.RedirectStandardOutput = true;
                    cmd.RedirectStandardError = true;
                    cmd.UseShellExecute = false;
                    cmd.WindowStyle = ProcessWindowStyle.Normal;
                    // Output is redirected and read by this method, and no window or shell is
                    // used, so the command's text is available to the parser below.
                    process.EnableRaisingEvents = false;

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // For an address other than this machine's own, as reported by Util.GetIP,
                        // systeminfo runs remotely through PsExec64.exe from the web root's
                        // JMIntegrationMgmt/Lib folder, with the given user name and password. For
                        // the local address it runs through cmd.exe.
                        if (ipAddr != Util.GetIP())
                        {
                            cmd.FileName = Path.Combine(this._webHostEnvironment.WebRootPath, "JMIntegrationMgmt", "Lib", "PsExec64.exe");
                            cmd.Arguments = string.Format("\\\\{0} -i -u {1} -p {2} systeminfo", ipAddr, userName, password);
                        }
                        else
                        {
                            cmd.FileName = "cmd.exe";
                            cmd.Arguments = @" /C systeminfo";
                        }

                        process.Start();
                        // Reading all standard output before WaitForExit lets the process finish
                        // writing without waiting on a full output pipe.
                        using (StreamReader result = process.StandardOutput)
                        {
                            string content = result.ReadToEnd();
                            // Lines are split on CR and LF, with empty entries removed. The loop
                            // stops one short of the last line, so a label on the final line is
                            // not read.
                            string[] arrContent = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                            for (var i = 0; i < arrContent.Length - 1; i++)
                            {
                                // The labels are matched as Korean text, so values are filled only
                                // when systeminfo prints in that language. Split(':')[1] keeps the
                                // text between the first and second colon, so 'X: Y' yields 'Y',
                                // and a value with a further colon is cut at it.
                                if (arrContent[i].Contains("호스트 이름:"))
                                {
                                    lg.HostName = arrContent[i].Split(':')[1].Trim();
                                }
                                else if (arrContent[i].Contains("OS 이름:"))
                                {
                                    lg.OS = arrContent[i].Split(':')[1].Trim();
                                }
                                else if (arrContent[i].Contains("프로세서:"))
                                {
                                    lg.CpuNum = arrContent[i].Split(':')[1].Trim();
                                }
                                else if (arrContent[i].Contains("총 실제 메모리:"))
                                {
                                    lg.MemorySize = arrContent[i].Split(':')[1].Trim();
                                }
                            }

                            // The address is the one passed in, not one read from the output, so
                            // it matches the key later used to update or delete the agent.
                            lg.IpAddr = ipAddr;
                        }

                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSystemInfoAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return lg;
        }

        /// <summary>
        /// Overwrites the project, tester, time window and status of the agent row whose IP_ADDR
        /// equals lg.IpAddr. UPDATED_DATE is stamped with the database server's clock through
        /// now(). Returns true when no exception occurs, even if no agent has that address.
        /// </summary>
        async Task<bool> ISubTestRepository.UpdateLoadGeneratorAsync(LoadGenerator lg)
        {
            _logger.LogInformation($"UpdateLoadGeneratorAsync : Started");

            try
            {
                string statement = $"UPDATE APIRUN_AGENT " +
            $" SET PROJECT_NAME = '{EscapeSql(lg.ProjectName)}'" +
            $", TESTER = '{EscapeSql(lg.Tester)}'" +
            $", START_TIME = '{EscapeSql(lg.StartTime)}'" +
            $", END_TIME = '{EscapeSql(lg.EndTime)}'" +
            $", STATUS = '{EscapeSql(lg.Status)}'" +
            ", UPDATED_DATE = DATE_FORMAT(now(), '%Y-%m-%d %H:%i:%s') " +
            $"WHERE IP_ADDR = '{EscapeSql(lg.IpAddr)}'";

                _logger.LogInformation("UpdateLoadGeneratorAsync statement : {statement}", statement);
                await this._dbContext.NonQueryAsync(statement);

                _logger.LogInformation($"UpdateLoadGeneratorAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateLoadGeneratorAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Looks up one agent by address and probes it as GetAgentListAsync does, replacing the
        /// status with '접속오류' when the probe fails. When no row matches, an empty LoadGenerator is
        /// returned and no probe is made.
        /// </summary>
        async Task<LoadGenerator> ISubTestRepository.GetAgentListByIpAddrAsync(string ipAddr)
        {
            _logger.LogInformation($"GetAgentListByIpAddrAsync : Started");

            // The port is parsed before the try block, so a non-numeric setting throws without the
            // error log written below.
            int jmeterServerPort = int.Parse(this._userOption.JmeterServerPort);
            LoadGenerator model = new LoadGenerator();

            try
            {
                string statement = $"SELECT " +
                    $"    HOSTNAME," +
                    $"    IP_ADDR," +
                    $"    OS," +
                    $"    CPU_NUM," +
                    $"    MEMORY_SIZE," +
                    $"    STATUS," +
                    $"    CPU_USAGE," +
                    $"    MEMORY_USAGE " +
                    $"FROM APIRUN_AGENT " +
                    $"WHERE IP_ADDR = '{EscapeSql(ipAddr)}'";

                _logger.LogInformation("GetAgentListByIpAddrAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.HostName = row["HOSTNAME"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.OS = row["OS"].ToString();
                            model.CpuNum = row["CPU_NUM"].ToString();
                            model.MemorySize = row["MEMORY_SIZE"].ToString();
                            model.Status = row["STATUS"].ToString();
                            model.MemoryUsage = row["MEMORY_USAGE"].ToString();

                            if (!await GetAgentConnectionStatusAsync(model.IpAddr, jmeterServerPort, 1000))
                            {
                                model.Status = "접속오류";
                            }
                        }
                    }
                }
                _logger.LogInformation($"GetAgentListByIpAddrAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAgentListByIpAddrAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetAgentListByIpAddrAsync : Failed");
                throw;
            }

            return model;
        }

        /// <summary>
        /// Registers an agent with status '대기중' after refusing a null object or one already marked
        /// '접속오류' by a failed probe. Registration is keyed by HOSTNAME: an existing host name
        /// throws BizException inside the transaction, and the catch rolls it back. Returns
        /// MAX(AGENT_ID) read after the insert.
        /// </summary>
        async Task<int> ISubTestRepository.AddLoadGeneratorAsync(LoadGenerator lg)
        {
            // This check runs before the connection is opened, so a rejected agent never opens a
            // connection or a transaction.
            if (lg == null || lg.Status == "접속오류")
            {
                throw new ArgumentException("부하 발생기가 없거나 접속 오류가 발생했습니다.");
            }

            _logger.LogInformation($"AddLoadGeneratorAsync : Started");

            int maxId = 0;

            await this._dbContext.OpenConnection();
            MySqlCommand command = this._dbContext.Connection.CreateCommand();
            MySqlTransaction? myTrans = this._dbContext.Connection.BeginTransaction();
            command.Connection = this._dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                command.CommandText =
                    $"SELECT AGENT_ID FROM APIRUN_AGENT WHERE HOSTNAME = '{EscapeSql(lg.HostName)}'";

                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);
                // The reader must be closed before the same command runs again, so it is closed on
                // both branches, before throwing and before continuing.
                var mdr = command.ExecuteReader();
                if (mdr.HasRows)
                {
                    mdr.Close();
                    throw new BizException("이미 등록된 부하발생기입니다.");
                }
                mdr.Close();

                // The NOT EXISTS clause repeats the host-name check inside the statement, so the
                // insert adds nothing when the name is already present. Status is always written
                // as '대기중', whatever lg.Status holds.
                command.CommandText = "INSERT INTO APIRUN_AGENT " +
                $" (  `HOSTNAME`" +
                $",    `IP_ADDR`" +
                $",    `OS`" +
                $",    `CPU_NUM`" +
                $",    `MEMORY_SIZE`" +
                $",    `STATUS`" +
                $",    `MEMORY_USAGE` " +
                $",     `CREATED_DATE`) " +
                $"SELECT '{EscapeSql(lg.HostName)}', " +
                $"'{EscapeSql(lg.IpAddr)}', " +
                $"'{EscapeSql(lg.OS)}', " +
                $"'{EscapeSql(lg.CpuNum)}', " +
                $"'{EscapeSql(lg.MemorySize)}', " +
                $"'대기중', " +
                $"'{EscapeSql(lg.MemoryUsage)}', " +
                $" '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' " +
                $" FROM DUAL WHERE NOT EXISTS " +
                $" ( SELECT CREATED_DATE FROM APIRUN_AGENT " +
                $" WHERE HOSTNAME = '{EscapeSql(lg.HostName)}')";

                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);
                await command.ExecuteNonQueryAsync();

                // The returned id is the highest AGENT_ID visible to this transaction after the
                // insert, read before the commit.
                command.CommandText = $"SELECT MAX(AGENT_ID) As id FROM APIRUN_AGENT";
                _logger.LogInformation("AddLoadGeneratorAsync statement : " + command.CommandText);
                using (var mdr1 = command.ExecuteReader())
                {
                    while (mdr1.Read())
                    {
                        maxId = Convert.ToInt32(mdr1["id"].ToString());
                    }
                    mdr1.Close();
                }

                myTrans.Commit();

                _logger.LogInformation($"AddLoadGeneratorAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"CreateLoadGenerator Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"CreateLoadGenerator : Failed");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await this._dbContext.CloseConnection();
            }

            return maxId;
        }

        /// <summary>
        /// Removes every agent row with the given address in a single statement, with no
        /// transaction, and returns true when no exception occurs, whether or not a row matched.
        /// </summary>
        public async Task<bool> DeleteLoadGeneratorAsync(string ipAddr)
        {
            _logger.LogInformation($"DeleteLoadGeneratorAsync : Started");

            string statement = string.Empty;

            try
            {
                statement = $"DELETE FROM APIRUN_AGENT " +
                $" WHERE IP_ADDR = '{EscapeSql(ipAddr)}'";
                await this._dbContext.NonQueryAsync(statement);

                _logger.LogInformation($"DeleteLoadGeneratorAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteLoadGeneratorAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Builds one JMeter scenario for a load type by splicing the unit scripts of the listed
        /// sub-test ids into a copy of HTTP_Template.jmx. The steps run in order: copy the
        /// template, set the InfluxDB URL, token and run name, fetch each test's attachments, then
        /// insert the merged script text at a marker comment. Each step depends on the file the
        /// previous one wrote.
        /// </summary>
        async Task<bool> ISubTestRepository.CreateMergedTestScenarioAsync(string projectName, string testType, string idList)
        {
            if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(testType))
            {
                throw new ArgumentException("프로젝트명과 테스트유형 정보가 누락되었습니다.");
            }

            try
            {
                string source = Path.Combine(this._webHostEnvironment.WebRootPath, "JMIntegrationMgmt", "Scenario", "HTTP_Template.jmx");
                string rootFolder = this._systemRepository.GetProjectFolderPath();
                string testName = projectName + "_" + testType;
                string testTool = "JM";
                ToolSetting toolSetting = await this._systemRepository.GetToolSettingAsync();

                // The target is '{projectName}_{testType}.jmx' in the type's scenario-design
                // folder, the same layout GetJmeterSetting reads for 목표부하 and 과부하.
                string target = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", testType, testName + ".jmx");

                StringBuilder sbMergedMessage = new StringBuilder();
                FileMgmt.UpdateFilePart(testTool, source, target, "Performance Test1", "Performance Test1");

                int ret1 = 0;
                int ret2 = 0;
                int ret3 = 0;
                // Each UpdateFile call replaces one template placeholder line with the configured
                // value. A return of 1 counts as failure, so if any of the three fails the build
                // stops with BizException. ret3 names the run '{projectName}-{testName}', for
                // example 'P-P_목표부하' for project P and type 목표부하.
                ret1 = FileMgmt.UpdateFile(testTool, target,
                    $"http://localhost:8086",
                    $"              <stringProp name=\"Argument.value\">{toolSetting.InfluxDbUrl}/</stringProp>");
                ret2 = FileMgmt.UpdateFile(testTool, target,
                    $"put token here",
                    $"              <stringProp name=\"Argument.value\">{toolSetting.InfluxDbToken}</stringProp>");
                ret3 = FileMgmt.UpdateFile(testTool, target,
                    $"<stringProp name=\"Argument.value\">R001</stringProp>",
                    $"              <stringProp name=\"Argument.value\">{projectName}-{testName}</stringProp>");

                if (ret1 == 1 || ret2 == 1 || ret3 == 1)
                {
                    throw new BizException("BackEnd Listener 정보를 업데이트 하는 도중 오류가 발생했습니다.");
                }

                if (idList.Split(',').Length > 0)
                {
                    // For each id, the jmx attachments listed with the argument "1" are always
                    // written out again through the file repository. csv attachments are written
                    // only when no file exists at FILE_NAME, or when the local copy was last
                    // written before the attachment's UPDATED_DATE.
                    foreach (string id in idList.Split(','))
                    {
                        List<Attachment> attachmentList = await this._fileRepository.GetAttachmentListAsync(id, "1", "jmx");
                        if (attachmentList.Count > 0)
                        {
                            foreach (Attachment attachment in attachmentList)
                            {
                                await this._fileRepository.GetBinaryFileAsync(attachment.Id);
                            }
                        }

                        attachmentList = await this._fileRepository.GetAttachmentListAsync(id, "1", "csv");
                        if (attachmentList.Count > 0)
                        {
                            foreach (Attachment attachment in attachmentList)
                            {
                                if (!File.Exists(attachment.FILE_NAME))
                                {
                                    await this._fileRepository.GetBinaryFileAsync(attachment.Id);
                                }
                                else if (File.Exists(attachment.FILE_NAME) && File.GetLastWriteTime(attachment.FILE_NAME) < DateTime.Parse(attachment.UPDATED_DATE))
                                {
                                    await this._fileRepository.GetBinaryFileAsync(attachment.Id);
                                }
                            }
                        }
                    }

                    // The merge candidates are the cycle-1 rows of active, automated tests not
                    // marked SST_ONLY. Each listed id is matched against their primary-key value.
                    List<SubTestListForMerge> allTest = await GetAllForMergeAsync(testType);

                    foreach (string id in idList.Split(','))
                    {
                        SubTestListForMerge subTest = allTest.Find(x => x.Id == id);
                        // The source is the unit scenario '{TEST_ID}_{testcase}.jmx', so a unit
                        // scenario file must exist for every merged test.
                        source = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", Util.PerfTestType.단위부하.ToString(), subTest.Test_Id + "_" + subTest.TestCase + ".jmx");

                        // FileMgmt.CopyFile returns the script text to splice in; the arguments 13
                        // and 'BackendListenerGui' are passed as given.
                        string script = FileMgmt.CopyFile(source, 13, "BackendListenerGui");

                        char[] delims = new[] { '\r', '\n' };
                        string[] messageArr = script.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < messageArr.Length; i++)
                        {
                            // When a line names the variable '{id}_vuser', the value on the next
                            // line becomes the test's target users; a next line holding ...>10<
                            // with TargetUser 25 becomes ...>25<. The edited line is appended on
                            // the following iteration, so the edit is what gets merged. Replace
                            // changes every occurrence of the old value text within that line.
                            if (messageArr[i].Contains("<stringProp name=\"Argument.name\">" + id + "_vuser</stringProp>"))
                            {
                                messageArr[i + 1] = messageArr[i + 1].Replace(messageArr[i + 1].Split('>')[1].Split('<')[0], subTest.TargetUser);
                            }
                            if (messageArr[i].Contains("<stringProp name=\"Argument.name\">" + id + "_pacingTime</stringProp>"))
                            {
                                // PacingTime is multiplied by 1000 before writing, so '1.5'
                                // becomes '1500'. A non-numeric PacingTime makes float.Parse
                                // throw.
                                messageArr[i + 1] = messageArr[i + 1].Replace(messageArr[i + 1].Split('>')[1].Split('<')[0], (float.Parse(subTest.PacingTime) * 1000).ToString());
                            }

                            sbMergedMessage.AppendLine(messageArr[i]);
                        }
                    }

                    // All collected lines replace the marker '<!-- Will be Added by
                    // TestManager-->' in one call, and a return of 1 is treated as failure.
                    if (FileMgmt.UpdateFile(testTool, target, "<!-- Will be Added by TestManager-->", sbMergedMessage.ToString()) == 1)
                    {
                        throw new BizException("테스트 시나리오 생성작업이 실패하였습니다.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CreateMergedTesScenarioAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns the cycle-1 rows of tests that are active, automated and not SST_ONLY. Target
        /// users, TPS and pacing come from the type-prefixed definition columns, and rows are
        /// ordered by the sub-test key, then type, then test case. CreateMergedTestScenarioAsync
        /// finds its scripts' values in this list.
        /// </summary>
        public async Task<List<SubTestListForMerge>> GetAllForMergeAsync(string testType)
        {
            _logger.LogInformation($"GetAllForMergeAsync : Started");

            List<SubTestListForMerge> modelList = new List<SubTestListForMerge>();
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                string statement = $"SELECT B.{subTestPrimaryKey} As id" +
                $" ,A.type As type" +
                $" ,A.testcase As testcase" +
                $" ,A.{subTestColumnName}vuser As targetuser" +
                $" ,A.{subTestColumnName}targettps As targettps" +
                $" ,A.{subTestColumnName}pacingtime As pacingtime" +
                $" ,B.status As status" +
                $" ,A.TEST_ID As TEST_ID " +
                $" FROM APIRUN_TEST A " +
                $" INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID " +
                $" WHERE A.usetype = 'Y' AND A.SST_ONLY = 'N' " +
                $"   AND A.automation = 'Y' AND B.cycle = 1 " +
                $" ORDER BY B.{subTestPrimaryKey} , A.type, A.testcase ";

                _logger.LogInformation("GetAllForMergeAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestListForMerge model = new SubTestListForMerge();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.TargetUser = row["targetuser"].ToString();
                            model.TargetTps = row["targettps"].ToString();
                            model.PacingTime = row["pacingtime"].ToString();
                            model.Status = row["status"].ToString();
                            model.Test_Id = row["TEST_ID"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetAllForMergeAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllForMergeAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Same shape as GetAllForMergeAsync, but fixed to the 단위부하 type and without the SST_ONLY
        /// filter, so SST_ONLY tests are included. Type is not filled on the returned models.
        /// </summary>
        public async Task<List<SubTestListForMerge>> GetAllForTestSuiteAsync()
        {
            _logger.LogInformation($"GetAllForTestSuiteAsync : Started");

            List<SubTestListForMerge> modelList = new List<SubTestListForMerge>();
            string testType = Util.PerfTestType.단위부하.ToString();
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                string statement = $"SELECT B.{subTestPrimaryKey} As id" +
                $" ,A.testcase As testcase" +
                $" ,A.{subTestColumnName}vuser As targetuser" +
                $" ,A.{subTestColumnName}targettps As targettps" +
                $" ,A.{subTestColumnName}pacingtime As pacingtime" +
                $" ,B.STATUS As status" +
                $" ,A.TEST_ID As TEST_ID" +
                $" FROM APIRUN_TEST A " +
                $" INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID " +
                $" WHERE A.usetype = 'Y' AND A.automation = 'Y' AND B.cycle = 1 " +
                $" ORDER BY B.{subTestPrimaryKey} , A.type, A.testcase ";

                _logger.LogInformation("GetAllForTestSuiteAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestListForMerge model = new SubTestListForMerge();
                            model.Id = row["id"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.TargetUser = row["targetuser"].ToString();
                            model.TargetTps = row["targettps"].ToString();
                            model.PacingTime = row["pacingtime"].ToString();
                            model.Status = row["status"].ToString();
                            model.Test_Id = row["TEST_ID"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetAllForTestSuiteAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllForTestSuiteAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Reads ramp-up, step count, duration and the per-type total users from APIRUN_PROJECT as
        /// strings. The query has no filter, so with several project rows the last one read wins;
        /// with none, the model keeps its defaults.
        /// </summary>
        async Task<JmterRunTimeSetting> ISubTestRepository.GetRunTimeSettingAsync()
        {
            _logger.LogInformation($"GetRunTimeSettingAsync : Started");

            JmterRunTimeSetting model = new JmterRunTimeSetting();

            try
            {
                string statement = $"SELECT  RAMP_UP, STEP_COUNT, DURATION, SST_TOTAL_USER, CT_TOTAL_USER, ST_TOTAL_USER FROM APIRUN_PROJECT";

                _logger.LogInformation("GetRunTimeSettingAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.RamUp = row["RAMP_UP"].ToString();
                            model.StepCount = row["STEP_COUNT"].ToString();
                            model.Duration = row["DURATION"].ToString();
                            model.SstTotalUser = row["SST_TOTAL_USER"].ToString();
                            model.CtTotalUser = row["CT_TOTAL_USER"].ToString();
                            model.StTotalUser = row["ST_TOTAL_USER"].ToString();
                        }
                    }
                }
                _logger.LogInformation($"GetRunTimeSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRunTimeSettingAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return model;
        }

        /// <summary>
        /// Builds chart points for a linear ramp to maxUser followed by a flat hold. Points 0 to
        /// rampUp rise as i * maxUser / rampUp; points from rampUp to duration - 1 stay at maxUser.
        /// With rampUp 2, maxUser 10 and duration 4, the key:value pairs are 0:0, 1:5, 2:10, 2:10,
        /// 3:10, so the key equal to rampUp appears twice.
        /// </summary>
        List<ChartData> ISubTestRepository.GetTestScheduleChartAsync(string rampUp, double maxUser, string duration)
        {
            List<ChartData> modelList = new List<ChartData>();

            try
            {
                for (int i = 0; i <= int.Parse(rampUp); i++)
                {
                    ChartData model = new ChartData();
                    model.Key = i.ToString();
                    // The product is a double, so the division is floating point. With rampUp 0,
                    // the single ramp point is 0/0, which is NaN rather than an exception. A
                    // non-numeric rampUp or duration makes int.Parse throw.
                    model.Value = i * maxUser / int.Parse(rampUp);
                    modelList.Add(model);
                }

                // When duration is not greater than rampUp, no hold points are added, and the
                // chart ends at the top of the ramp.
                for (decimal j = int.Parse(rampUp); j < int.Parse(duration); j++)
                {
                    ChartData model = new ChartData();
                    model.Key = j.ToString();
                    model.Value = maxUser;
                    modelList.Add(model);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestScheduleChartAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns the highest cycle number across all rows of the type's table. MAX always returns
        /// one row; on an empty table that row is NULL, whose string is empty, so int.Parse throws
        /// before the default of 1 could be returned.
        /// </summary>
        async Task<int> ISubTestRepository.GetSubTestMaxCycleAsync(string testType)
        {
            _logger.LogInformation($"GetSubTestMaxCycleAsync : Started");

            int lastCycle = 1;
            string subTestTableName = Util.GetSubTestTableName(testType);

            try
            {
                string statement = $"SELECT MAX(cycle) As cycle FROM {subTestTableName}";

                _logger.LogInformation("GetSubTestMaxCycleAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            lastCycle = int.Parse(row["cycle"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestMaxCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation($"GetSubTestMaxCycleAsync : Ended");

            return lastCycle;
        }

        /// <summary>
        /// Overwrites every measured field, including the cycle, of the sub-test row whose primary
        /// key equals id, inside a transaction. LOADRUN_RESULT_ID is always written as 0, because
        /// loadRun_id keeps its initial value. UPDATED_DATE uses the application server's local
        /// clock.
        /// </summary>
        async Task<bool> ISubTestRepository.UpdateAsync(string id, string testType, SubTest model)
        {
            _logger.LogInformation($"UpdateAsync : Started");

            await this._dbContext.OpenConnection();
            int loadRun_id = 0;

            using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = this._dbContext.Connection.BeginTransaction())
                {
                    command.Connection = this._dbContext.Connection;
                    command.Transaction = myTrans;

                    string subTestTableName = Util.GetSubTestTableName(testType);
                    string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

                    try
                    {
                        // Numeric fields are written unquoted in their string form, and text
                        // fields are escaped and quoted; only id is bound as a parameter.
                        string statement =
                        $"UPDATE {subTestTableName} " +
                        $" SET transactionname = '{EscapeSql(model.TransactionName)}' " +
                        $",cycle = {model.Cycle} " +
                        $",execdate = '{EscapeSql(model.ExecDate)}' " +
                        $",status = '{EscapeSql(model.Status)}' " +
                        $",comment = '{EscapeSql(model.Comment)}' " +
                        $",actualtps = {model.ActualTps} " +
                        $",tpsrate = {model.TpsRate} " +
                        $",actualrt = {model.ActualRt} " +
                        $",actual90pctrt = {model.Actual90Pct} " +
                        $",rtrate = {model.RtRate} " +
                        $",executed = {model.Executed} " +
                        $",passed = {model.Passed} " +
                        $",failed = {model.Failed} " +
                        $",executedrate = {model.ExecutedRate} " +
                        $",server1 = {model.Server1} " +
                        $",server2 = {model.Server2} " +
                        $",server3 = {model.Server3} " +
                        $",server4 = {model.Server4} " +
                        $",server5 = {model.Server5} " +
                        $",server6 = {model.Server6} " +
                        $",server7 = {model.Server7} " +
                        $",server8 = {model.Server8} " +
                        $",server9 = {model.Server9} " +
                        $",server10 = {model.Server10} " +
                        $",LOADRUN_RESULT_ID = {loadRun_id.ToString()} " +
                        $",UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' " +
                            $" WHERE {subTestPrimaryKey} = @Id";

                        command.CommandText = statement;
                        command.Parameters.AddWithValue("@Id", id);
                        _logger.LogInformation("UpdateAsync statement : {statement}", statement);
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation($"UpdateAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveSubTestInfo Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await this._dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves one tester's agents between states. When activeEnabled is true, agents in '예약중'
        /// for that tester become '사용중'. Otherwise, agents in '사용중' for that tester return to
        /// '대기중', with project, tester and time window cleared. Agents in any other state are left
        /// as they are.
        /// </summary>
        async Task<bool> ISubTestRepository.ChangeActiveLoadGeneratorAsync(string tester, bool activeEnabled)
        {
            _logger.LogInformation($"SaveActiveLoadGenerator : Started");

            string statement = string.Empty;

            try
            {
                if (activeEnabled)
                {
                    statement = $"UPDATE APIRUN_AGENT " +
                  $" SET STATUS = '사용중'" +
                  $" WHERE STATUS = '예약중' " +
                  $"AND TESTER = '{EscapeSql(tester)}'";
                }
                else
                {
                    statement = $"UPDATE APIRUN_AGENT " +
                  $" SET STATUS = '대기중', PROJECT_NAME = '', TESTER = '', START_TIME = '', END_TIME = ''" +
                  $" WHERE STATUS = '사용중' " +
                  $"AND TESTER = '{EscapeSql(tester)}'";
                }

                _logger.LogInformation("SaveActiveLoadGenerator statement : {statement}", statement);
                await this._dbContext.NonQueryAsync(statement);

                _logger.LogInformation($"SaveActiveLoadGenerator : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveActiveLoadGenerator Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Lists the CSV file names used by enabled CSV Data Set Config elements in the unit
        /// scenario '{testId}_{testCase}.jmx'. The name is the element text on the line after the
        /// element: '&lt;stringProp name="filename"&gt;data.csv&lt;/stringProp&gt;' yields
        /// 'data.csv'.
        /// </summary>
        public List<string> GetTestDataLocation(string testId, string testCase)
        {
            List<string> modelList = new List<string>();

            try
            {
                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                string rootFolder = _systemRepository.GetProjectFolderPath();

                string filePath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "단위부하", testId + "_" + testCase + ".jmx");

                List<string> lines = File.ReadAllLines(filePath, Encoding.UTF8).ToList();

                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].Contains("CSV Data Set Config\" enabled=\"true\">"))
                    {
                        string isExistCSV = lines[i + 1];

                        // A next line containing '><' is an empty element, so it adds no name to
                        // the list.
                        if (!isExistCSV.Contains("><"))
                        {
                            string fullName = lines[i + 1].Split('>')[1].Split('<')[0];

                            modelList.Add(fullName);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestDataLocationAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;

        }

        /// <summary>
        /// Reads the same unit scenario but, for each enabled CSV Data Set Config, returns the next
        /// line with a fixed 42-character prefix and 13-character suffix removed. A 60-character
        /// line yields the 5 characters from index 42; a line shorter than 55 characters makes
        /// Substring throw.
        /// </summary>
        public List<string> GetTransaction(int testId, string testCase)
        {
            List<string> modelList = new List<string>();

            try
            {
                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                string rootFolder = _systemRepository.GetProjectFolderPath();

                string filePath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "단위부하", testId.ToString() + "_" + testCase + ".jmx");

                List<string> lines = File.ReadAllLines(filePath, Encoding.UTF8).ToList();

                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].Contains("CSV Data Set Config\" enabled=\"true\">"))
                    {
                        string testName = lines[i + 1].Substring(42, (lines[i + 1].Length) - (42 + 13));


                        modelList.Add(testName);
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTransaction Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;

        }

        /// <summary>
        /// Probes an agent by opening a TCP connection to ipAddr and port when the configured tool
        /// is 'JM'. For any other tool, it returns true without probing. The connect attempt races
        /// a Task.Delay of connectTimeout milliseconds.
        /// </summary>
        public async Task<bool> GetAgentConnectionStatusAsync(string ipAddr, int port, int connectTimeout)
        {
            _logger.LogInformation($"GetAgentConnectionStatusAsync : Started");

            ToolSetting ti = await this._systemRepository.GetToolSettingAsync();

            if (ti.TestTool == "JM")
            {
                using (var tcpClient = new System.Net.Sockets.TcpClient())
                {
                    try
                    {
                        var cancelTask = System.Threading.Tasks.Task.Delay(connectTimeout);
                        var connectTask = tcpClient.ConnectAsync(ipAddr, port);

                        // The inner await yields whichever task finished first, and the outer
                        // await rethrows that task's exception. A refused or failed connection is
                        // therefore caught below and yields false.
                        await await System.Threading.Tasks.Task.WhenAny(connectTask, cancelTask);

                        // If the delay has completed by this check, the attempt counts as timed
                        // out, even if the connect also finished. A still-pending connect is
                        // abandoned when the client is disposed.
                        if (cancelTask.IsCompleted)
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetAgentConnectionStatusAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        return false;
                    }
                }

                _logger.LogInformation($"GetAgentConnectionStatusAsync : Ended");
            }

            return true;
        }

        /// <summary>
        /// Counts the rows GetAllAsync would list before paging, using the same filters: active,
        /// automated, cycle 1, SST_ONLY 'N' for types other than 단위부하, and optional type, test-case
        /// substring and status. 'All' or an empty value turns off the type and status filters.
        /// </summary>
        public async Task<int> GetCountAsync(string testType, SubTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation($"CountAsync : Started");

            int count = 0;

            try
            {
                string subTestTableName = Util.GetSubTestTableName(testType);
                string? statement;

                statement = $"SELECT IFNULL(COUNT(*),0) As count " +
                $" FROM APIRUN_TEST A " +
                $" INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID " +
                $" WHERE A.usetype = 'Y'";

                if (testType != Util.PerfTestType.단위부하.ToString())
                {
                    statement += $" AND A.SST_ONLY = 'N'";
                }

                statement += $" AND A.automation = 'Y' AND B.cycle = 1";

                // Criteria are escaped and appended one by one, so the WHERE clause grows only
                // with the filters actually given; the test-case filter matches anywhere within
                // testcase.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement = statement + $" AND A.type = '{EscapeSql(searchCriteria.Type)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestCase))
                    statement = statement + $" AND A.testcase like '%{EscapeSql(searchCriteria.TestCase)}%'";

                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement = statement + $" AND B.statuS = '{EscapeSql(searchCriteria.Status)}'";

                _logger.LogInformation("CountAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Returns one page of cycle-1 sub-tests, with targets from the definition table and
        /// measured values from the sub-test table, filtered as in GetCountAsync. For types other
        /// than 단위부하, a TOTAL row summarising the page is appended before mapping, so the list is
        /// one longer than the page.
        /// </summary>
        public async Task<List<SubTestList>> GetAllAsync(PaginationFilter validFilter, string testType, SubTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation($"GetAllAsync : Started");

            List<SubTestList> modelList = new List<SubTestList>();
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                int limit = validFilter.PageSize;
                int offset = ((validFilter.PageNumber - 1) * validFilter.PageSize);

                string statement = $"SELECT R1.* FROM(" +
                $"SELECT B.{subTestPrimaryKey} As id" +
                $" ,A.type As type" +
                $" ,A.testcase As testcase" +
                $" ,A.comment As description" +
                $" ,B.execdate As execdate" +
                $" ,B.status As status" +
                $" ,A.{subTestColumnName}vuser As targetuser" +
                $" ,A.{subTestColumnName}targettps As targettps" +
                $" ,B.actualtps As actualtps" +
                $" ,B.tpsrate As tpsrate" +
                $" ,A.{subTestColumnName}targetrt As targetrt" +
                $" ,B.actualrt As actualrt" +
                $" ,B.actual90pctrt As actual90pctrt" +
                $" ,B.rtrate As rtrate" +
                $" ,B.executed As executed" +
                $" ,B.passed As passed" +
                $" ,B.failed As failed" +
                $" ,B.executedrate As executedrate" +
                $" ,A.TEST_ID As TEST_ID" +
                $" ,B.comment As comment" +
                $" FROM APIRUN_TEST A " +
                $" INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID " +
                $" WHERE A.usetype = 'Y'";

                if (testType != Util.PerfTestType.단위부하.ToString())
                {
                    statement += $" AND A.SST_ONLY = 'N'";
                }

                statement += $" AND A.automation = 'Y' AND B.cycle = 1";

                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement = statement + $" AND A.type = '{EscapeSql(searchCriteria.Type)}'";

                if (!string.IsNullOrEmpty(searchCriteria.TestCase))
                    statement = statement + $" AND A.testcase like '%{EscapeSql(searchCriteria.TestCase)}%'";

                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement = statement + $" AND B.status = '{EscapeSql(searchCriteria.Status)}'";

                // An ORDER BY made only of word characters, whitespace, dots and commas is used as
                // given. Anything else, such as a value with parentheses or quotes, falls back to
                // 'id'.
                string orderBy = Regex.IsMatch(searchCriteria.OrderBy ?? string.Empty, @"^[\w\s.,]*$") ? searchCriteria.OrderBy : "id";
                // Ordering happens inside the subquery and LIMIT/OFFSET outside it, so the page is
                // taken from the ordered rows.
                statement = statement + $" ORDER BY {orderBy}) R1 LIMIT " + limit + " OFFSET " + offset;

                _logger.LogInformation("GetSubTestList statement : {statement}", statement);
                DataTable dt = await this._dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    if (testType != Util.PerfTestType.단위부하.ToString())
                    {
                        // The totals cover only the rows of the current page. Users, TPS, counts
                        // and executedrate are summed; tpsrate, rtrate and the response times are
                        // averaged. The TOTAL row's id is the page's largest id plus 1.
                        object no = dt.Compute("MAX(id)", string.Empty);
                        object targetUser = dt.Compute("SUM(targetuser)", string.Empty);
                        object targetTps = dt.Compute("SUM(targettps)", string.Empty);
                        object actualTps = dt.Compute("SUM(actualtps)", string.Empty);
                        object tpsRate = dt.Compute("AVG(tpsrate)", string.Empty);
                        object targetRt = dt.Compute("AVG(targetrt)", string.Empty);
                        object actualRt = dt.Compute("AVG(actualrt)", string.Empty);
                        object actual90 = dt.Compute("AVG(actual90pctrt)", string.Empty);
                        object rtRate = dt.Compute("AVG(rtrate)", string.Empty);
                        object executed = dt.Compute("SUM(executed)", string.Empty);
                        object passed = dt.Compute("SUM(passed)", string.Empty);
                        object failed = dt.Compute("SUM(failed)", string.Empty);
                        object executedRate = dt.Compute("SUM(executedrate)", string.Empty);
                        object testId = dt.Compute("MAX(TEST_ID)", string.Empty);
                        string overallStatus = string.Empty;

                        // The overall status is 성공 when average tpsrate, average rtrate and summed
                        // executedrate are all at least 100, and 미수행 when all three are exactly 0.
                        // Otherwise it is 실패. For example, 105, 100 and 120 give 성공, while 105, 90
                        // and 120 give 실패.
                        if (float.Parse(tpsRate.ToString()) >= 100 && float.Parse(rtRate.ToString()) >= 100 && float.Parse(executedRate.ToString()) >= 100)
                            overallStatus = Util.TestStatus.성공.ToString();
                        else if (float.Parse(tpsRate.ToString()) == 0 && float.Parse(rtRate.ToString()) == 0 && float.Parse(executedRate.ToString()) == 0)
                            overallStatus = Util.TestStatus.미수행.ToString();
                        else
                            overallStatus = Util.TestStatus.실패.ToString();

                        // Values follow the SELECT column order, twenty in all, so adding or
                        // moving a selected column needs the same change here. execdate is DBNull
                        // and comment is empty for the total row.
                        dt.Rows.Add(Convert.ToInt32(no) + 1, "TOTAL", string.Empty, string.Empty, DBNull.Value, overallStatus,
                            targetUser, targetTps, actualTps, tpsRate, targetRt, actualRt, actual90, rtRate,
                            executed, passed, failed, executedRate,
                            testId, string.Empty);
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        SubTestList model = new SubTestList();

                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Description = row["description"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Status = row["status"].ToString();
                        model.TargetUser = row["targetuser"].ToString();
                        // Rounding differs by field: TPS to 2 decimals (12.3456 becomes 12.35),
                        // rates to whole numbers, and response times to 3 decimals. A NULL
                        // measured value has an empty string form, which float.Parse rejects.
                        model.TargetTps = Math.Round(float.Parse(row["targettps"].ToString()), 2).ToString();
                        model.ActualTps = Math.Round(float.Parse(row["actualtps"].ToString()), 2).ToString();
                        model.TpsRate = Math.Round(float.Parse(row["tpsrate"].ToString()), 0).ToString();
                        model.TargetRt = Math.Round(float.Parse(row["targetrt"].ToString()), 3).ToString();
                        model.ActualRt = Math.Round(float.Parse(row["actualrt"].ToString()), 3).ToString();
                        model.Actual90Pct = Math.Round(float.Parse(row["actual90pctrt"].ToString()), 3).ToString();
                        model.RtRate = Math.Round(float.Parse(row["rtrate"].ToString()), 0).ToString();
                        model.Executed = row["executed"].ToString();
                        model.Passed = row["passed"].ToString();
                        model.Failed = row["failed"].ToString();
                        model.ExecutedRate = Math.Round(float.Parse(row["executedrate"].ToString()), 0).ToString();
                        model.TestId = row["TEST_ID"].ToString();
                        // Every doubled backslash in the stored comment is collapsed to a single
                        // backslash before it is returned.
                        model.Comment = row["comment"].ToString().Replace(@"\\", @"\");

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation($"GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns a preview of a CSV data file: only its first data row, as one string array with
        /// one entry per column, wrapped in a list. A file with no data rows gives an empty list. A
        /// missing file throws ArgumentException before any parsing.
        /// </summary>
        public List<string[]> GetTestDataAsync(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("데이터 파일이 없습니다.");
            }

            List<string[]> modelList = new List<string[]>();
            try
            {
                using (DataTable dt = FileMgmt.GetCSVtoDataTable(fileName))
                {
                    if (dt.Rows.Count > 0)
                    {
                        string[] model = new string[dt.Columns.Count];

                        for (int i = 0; i < model.Length; i++)
                            model[i] = dt.Rows[0][i].ToString();

                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestDataAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the result runs of one test selection, using the same TestName rules as the
        /// history queries. The table branch follows the tool in the saved ToolSetting, whereas
        /// TestName is built from the testTool argument.
        /// </summary>
        public async Task<int> GetSubTestHistoryCountAsync(string testId, string testCase, string testType, string testTool)
        {
            _logger.LogInformation($"GetSubTestHistoryCountAsync : Started");

            int count = 0;
            try
            {
                string statement = string.Empty;
                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                string testName = string.Empty;
                ToolSetting ti = await this._systemRepository.GetToolSettingAsync();

                if (testType == Util.PerfTestType.단위부하.ToString())
                {
                    testName = testId + "_" + testCase;
                }
                else if (testType == Util.PerfTestType.목표부하.ToString())
                    testName = (testTool == "LR") ? projectName + "_CT" : projectName + "_" + testType;
                else if (testType == Util.PerfTestType.과부하.ToString())
                    testName = (testTool == "LR") ? projectName + "_ST" : projectName + "_" + testType;
                else if (testType == Util.PerfTestType.장시간부하.ToString())
                    testName = (testTool == "LR") ? projectName + "_ET" : projectName + "_" + testType;

                if (ti.TestTool == "LR")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement = $"SELECT IFNULL(COUNT(ExecDate), 0) As count " +
                        $"FROM ( SELECT ExecDate, FILE_NAME FROM APIRUN_LOADRUN_RESULT " +
                        $"   WHERE TestType = '{EscapeSql(testType)}'" +
                        $"   AND TestName = '{EscapeSql(testName)}') A";
                    }
                    else
                    {
                        // For LR non-unit types, the match is testId appearing in
                        // TRANSACTION_NAME, whereas the paged history query matches testCase
                        // there.
                        statement = $"SELECT IFNULL(COUNT(ExecDate), 0) As count " +
                        $"FROM ( SELECT ExecDate, FILE_NAME FROM APIRUN_LOADRUN_RESULT " +
                        $"   WHERE TestType = '{EscapeSql(testType)}'" +
                        $"   AND TRANSACTION_NAME LIKE '%{EscapeSql(testId)}%') A";
                    }
                }
                else
                {
                    // JMeter counts distinct ExecDate values, so a run with several labels counts
                    // once. The unit type also requires the label '{testId}_{testCase}'.
                    if (testType == Util.PerfTestType.단위부하.ToString())
                        statement = $"SELECT IFNULL(COUNT(ExecDate), 0) As count " +
                        $"FROM ( SELECT DISTINCT ExecDate " +
                        $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                        $"   WHERE TestType = '{EscapeSql(testType)}' " +
                        $"   AND TestName = '{EscapeSql(testName)}'" +
                        $"   AND label = '{EscapeSql(testId)}_{EscapeSql(testCase)}') A";
                    else
                    {
                        statement = $"SELECT IFNULL(COUNT(ExecDate), 0) As count " +
                        $"FROM ( SELECT DISTINCT ExecDate " +
                        $"FROM APIRUN_JMETER_RESULT_SUMMARY " +
                        $"   WHERE TestType = '{EscapeSql(testType)}' " +
                        $"   AND TRANSACTION_NAME LIKE '%{EscapeSql(testCase)}%') A";
                    }
                }

                _logger.LogInformation("GetSubTestHistoryCountAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestHistoryCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Turns the tuple from GetJmeterSetting into a load-profile table: one row per user-count
        /// entry with test-case name, users, pacing and TPS, followed by a '합계' row with total
        /// users and total TPS. TPS is users / pacing * 1000, so 10 users with pacing 2000 give
        /// 5.00. An empty first dictionary returns an empty list.
        /// </summary>
        public List<LoadProfile> GetLoadProfileAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple)
        {
            List<LoadProfile> modelList = new List<LoadProfile>();
            LoadProfile info;

            int cnt = 1;
            int totalUser = 0;
            float totalTps = 0F;
            try
            {
                if (tuple.Item1.Count > 0)
                {
                    foreach (var j in tuple.Item2)
                    {
                        info = new LoadProfile();

                        info.No = cnt.ToString();
                        // The name and pacing are looked up by the same script id as the user
                        // count. An id missing from either dictionary throws KeyNotFoundException,
                        // and a pacing of 0 gives an infinite TPS.
                        info.TestCase = tuple.Item1[j.Key];
                        info.User = j.Value;
                        info.Tps = ((float.Parse(j.Value) / float.Parse(tuple.Item3[j.Key])) * 1000).ToString("F2");
                        info.PacingTime = tuple.Item3[j.Key];
                        modelList.Add(info);
                        cnt++;
                        // Total users need integer user counts, while per-row TPS accepts
                        // decimals, so a value like '2.5' fails here after its row was already
                        // built.
                        totalUser += int.Parse(j.Value);
                        totalTps += (float.Parse(j.Value) / float.Parse(tuple.Item3[j.Key])) * 1000;
                    }

                    info = new LoadProfile();

                    info.No = "합계";
                    info.TestCase = string.Empty;
                    info.User = totalUser.ToString();
                    info.Tps = totalTps.ToString("F2");
                    info.PacingTime = string.Empty;
                    modelList.Add(info);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetLoadProfileAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Parses a scenario .jmx into four parts: script id to thread-group kind, id to virtual
        /// users, id to pacing time, and CSV data file names. The file depends on the type. Types
        /// other than 단위부하, 목표부하 and 과부하 leave the path empty, so the existence check throws
        /// BizException.
        /// </summary>
        public Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> GetJmeterSetting(string testId, string testCase, string testType)
        {
            Dictionary<int, string> testScriptKinds = new Dictionary<int, string>();
            Dictionary<int, string> testScriptUserCounts = new Dictionary<int, string>();
            Dictionary<int, string> testScriptUserPacingTimes = new Dictionary<int, string>();
            List<string> dataFiles = new List<string>();

            Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple = new Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>>(testScriptKinds, testScriptUserCounts, testScriptUserPacingTimes, dataFiles);

            string testFile = string.Empty;
            string projectName;
            string rootFolder;

            try
            {
                projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                rootFolder = this._systemRepository.GetProjectFolderPath();

                if (testType == "단위부하")
                {
                    testFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "단위부하", testId + "_" + testCase + ".jmx");
                }
                else if (testType == "목표부하")
                {
                    testFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "목표부하", projectName + "_목표부하.jmx");
                }
                else if (testType == "과부하")
                {
                    testFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "과부하", projectName + "_과부하.jmx");
                }

                if (!File.Exists(testFile))
                {
                    throw new BizException("Jmeter 스크립트 파일이 없습니다. 확인 후 다시 시도하시기 바랍니다.");
                }

                List<string> lines = File.ReadAllLines(testFile, Encoding.UTF8).ToList();

                // Before parsing, the file must contain a ConcurrencyThreadGroup, a transaction
                // controller, and the '{testId}_vuser' and '{testId}_pacingTime' variables. Each
                // missing piece throws its own BizException.
                var foundThreadGroup = lines.FindAll(x => x.Contains("ConcurrencyThreadGroup"));
                if (foundThreadGroup.Count == 0)
                {
                    throw new BizException("ConcurrencyThreadGroup가 정의되어 있지 않습니다.");
                }

                var foundController = lines.FindAll(x => x.Contains("TransactionControllerGui"));
                if (foundController.Count == 0)
                {
                    throw new BizException("트랜잭션 컨트롤러가 정의되어 있지 않습니다.");
                }

                var foundVuser = lines.FindAll(x => x.Contains(testId + "_vuser</stringProp>"));
                if (foundVuser.Count == 0)
                {
                    throw new BizException("사용자정의변수에 vuser 변수('Id_vuser')가 없습니다.");
                }

                var foundPacingTime = lines.FindAll(x => x.Contains(testId + "_pacingTime</stringProp>"));
                if (foundPacingTime.Count == 0)
                {
                    throw new BizException("사용자정의변수에 pacinfgTime 변수('Id_pacingTime')가 없습니다.");
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    // Only enabled concurrency thread groups register an id. After splitting on
                    // quotes, the field at index 5 is the testname value: testname="12_login"
                    // registers id 12 with kind 'login'. A repeated id makes Dictionary.Add throw.
                    if (lines[i].Contains("com.blazemeter.jmeter.threads.concurrency.ConcurrencyThreadGroup\" testname") && !lines[i].Contains("enabled=\"false\">"))
                    {
                        int id = int.Parse(lines[i].Split('"')[5].Split('_')[0]);
                        testScriptKinds.Add(id, lines[i].Split('"')[5].Split('_')[1]);
                    }

                    // A variable counts only if its id was registered by a thread group earlier in
                    // the file, so a variable defined above its thread group is ignored. The value
                    // is read from the next line, between '>' and '<'.
                    if (lines[i].Contains("_vuser</stringProp>"))
                    {
                        int id = int.Parse(lines[i].Split('>')[1].Split('<')[0].Split('_')[0]);
                        if (testScriptKinds.ContainsKey(id))
                        {
                            testScriptUserCounts.Add(id, lines[i + 1].Split('>')[1].Split('<')[0]);
                        }
                    }

                    if (lines[i].Contains("_pacingTime</stringProp>"))
                    {
                        int id = int.Parse(lines[i].Split('>')[1].Split('<')[0].Split('_')[0]);
                        if (testScriptKinds.ContainsKey(id))
                        {
                            testScriptUserPacingTimes.Add(id, lines[i + 1].Split('>')[1].Split('<')[0]);
                        }
                    }

                    // Three data-set forms are recognised: the standard CSV Data Set Config, the
                    // bzm random variant, and the Extended variant when it is not disabled. An
                    // empty filename element is skipped; otherwise the next line's element text is
                    // added.
                    if ((lines[i].Contains("CSV Data Set Config\" enabled=\"true\">") && !lines[i + 1].Contains("><")) ||
                        (lines[i].Contains("bzm - Random CSV Data Set Config\" enabled = \"true\">") && !lines[i + 1].Contains(" ><")) ||
                        (lines[i].Contains("Extended CSV Data Set Config\"") && !lines[i].Contains("enabled=\"false\">") && !lines[i + 1].Contains(" ><")))
                    {
                        dataFiles.Add(lines[i + 1].Split('>')[1].Split('<')[0]);
                    }
                }

                // At least one user count and one pacing time must have matched an enabled thread
                // group, beyond the earlier text-only checks.
                if (testScriptUserCounts.Count == 0 || testScriptUserPacingTimes.Count == 0)
                {
                    throw new BizException("Jmeter 스크립트내에 사용자수, pacingTime 사용자 정의 변수가 없습니다. 확인 후 다시 시도하시기 바랍니다.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetJmeterSettingAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetJmeterSettingAsync : Failed");
                throw;
            }

            return tuple;
        }

        /// <summary>
        /// Counts agents in status '사용중' for the given tester. COUNT always returns one row, so the
        /// result is 0 when none match.
        /// </summary>
        public async Task<int> GetReservedLoadGeneratorCountAsync(string tester)
        {
            int count = 0;
            try
            {
                string statement = $"SELECT IFNULL(COUNT(STATUS),0) AS count FROM APIRUN_AGENT WHERE STATUS = '사용중' AND TESTER = '{EscapeSql(tester)}'";

                _logger.LogInformation("GetReservedLoadGeneratorCountAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetReservedLoadGeneratorCountAsync Error: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Splits each script's virtual users across the tester's agents in use and rewrites the
        /// scenario with the per-agent value, never below 1. When bStarted is false the divisor is
        /// 1, so the full user count is written.
        /// </summary>
        public async Task<bool> ChangeJmeterSettingByAgentAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple, string testId, string testCase, string testType, string fullName, bool bStarted, string runId)
        {
            try
            {
                int count = await this.GetReservedLoadGeneratorCountAsync(fullName);
                int reservedAgentCount = bStarted ? count : 1;

                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                string rootFolder = this._systemRepository.GetProjectFolderPath();
                ToolSetting ti = await this._systemRepository.GetToolSettingAsync();

                if (testType == Util.PerfTestType.단위부하.ToString())
                {
                    // For the unit type, only the first user count is used, with integer division:
                    // 100 users on 3 agents give 33. With bStarted true and no agent in use, the
                    // divisor is 0 and the division throws DivideByZeroException.
                    decimal updatedUser = Convert.ToDecimal(Math.Round((float)((float)(Convert.ToInt32(int.Parse(tuple.Item2.Values.ToList()[0]) / reservedAgentCount)))));
                    updatedUser = updatedUser > 1 ? updatedUser : 1;

                    FileMgmt.UpdateScenario(projectName, this._webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, testId + "_" + testCase, testType,
                        string.Empty, updatedUser.ToString(), string.Empty,
                        string.Empty, string.Empty, string.Empty, "S", runId);
                }
                else
                {
                    for (int i = 0; i < tuple.Item1.Count; i++)
                    {
                        // For merged types, each position in the user-count dictionary pairs with
                        // the same position in the kinds dictionary. Convert.ToInt32 rounds the
                        // float quotient to the nearest integer, ties to even: 50 users on 4
                        // agents give 12, and 100 on 3 give 33. A zero divisor gives infinity, and
                        // Convert.ToInt32 throws OverflowException.
                        float vUser = float.Parse(tuple.Item2.Values.ToList()[i]);

                        decimal updatedUser = Convert.ToDecimal(Math.Round((float)Convert.ToInt32(vUser / reservedAgentCount)));
                        updatedUser = updatedUser > 1 ? updatedUser : 1;

                        // The script name passed on is '{id}_{kind}', built from the kinds
                        // dictionary at the same position.
                        FileMgmt.UpdateScenario(projectName, this._webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, tuple.Item1.Keys.ToList()[i].ToString() + "_" + tuple.Item1.Values.ToList()[i], testType,
                             string.Empty, updatedUser.ToString(), string.Empty,
                            string.Empty, string.Empty, string.Empty, "S", runId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ChangeJmeterSettingByAgentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Saves ramp-up, duration and step count as run-time settings through the test repository
        /// first, then rewrites the unit scenario '{TestId}_{TestCase}' with all values from
        /// jmeterSetting. If the save throws, the file is left unchanged.
        /// </summary>
        public async Task<bool> ChangeJmeterSettingAsync(JmeterSetting jmeterSetting)
        {
            try
            {
                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                string rootFolder = this._systemRepository.GetProjectFolderPath();
                ToolSetting ti = await this._systemRepository.GetToolSettingAsync();

                JmeterRunTimeSetting jmeterRunTimeSetting = new JmeterRunTimeSetting();
                jmeterRunTimeSetting.RampUp = jmeterSetting.RampUp;
                jmeterRunTimeSetting.Duration = jmeterSetting.Duration;
                jmeterRunTimeSetting.StepCount = jmeterSetting.StepCount;

                await this._testRepository.UpdateRunTimeSettingAsync(jmeterRunTimeSetting);

                FileMgmt.UpdateScenario(projectName, this._webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, jmeterSetting.TestId + "_" + jmeterSetting.TestCase, jmeterSetting.TestType, jmeterSetting.OnSampleError,
                    jmeterSetting.Vuser, jmeterSetting.RampUp, jmeterSetting.StepCount, jmeterSetting.Duration, jmeterSetting.PacingTime, "S", string.Empty);

            }
            catch (Exception ex)
            {
                _logger.LogError("ChangeJmeterSettingAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns all result rows of one run, identified by execDate, using the same test
        /// selection as GetSubTestHistoryAsync. LR rows report User as 0, because that query
        /// selects a constant.
        /// </summary>
        public async Task<List<SubTestHistory>> GetSubTestLastHistoryAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor)
        {
            _logger.LogInformation($"GetSubTestLastHistoryAsync : Started");

            List<SubTestHistory> modelList = new List<SubTestHistory>();
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string testName = string.Empty;
            string statement = string.Empty;

            if (testType == Util.PerfTestType.단위부하.ToString())
            {
                testName = testId + "_" + testCase;
            }
            else if (testType == Util.PerfTestType.목표부하.ToString())
                testName = (testTool == "LR") ? projectName + "_CT" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.과부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ST" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.장시간부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ET" : projectName + "_" + testType;

            try
            {
                if (testTool == "LR")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                        $"SELECT " +
                        $" ExecDate AS execDate" +
                        $", FILE_NAME fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", 0 As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"WHERE ExecDate = '{EscapeSql(execDate)}' AND TestType = '{EscapeSql(testType)}' AND TestName = '{EscapeSql(testName)}'";
                    }
                    else
                    {
                        statement =
                        $"SELECT " +
                        $" ExecDate AS execDate" +
                        $", FILE_NAME fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", 0 As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"WHERE ExecDate = '{EscapeSql(execDate)}' AND TestType = '{EscapeSql(testType)}' AND TRANSACTION_NAME LIKE '%{EscapeSql(testCase)}%'";
                    }
                }
                else
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                      $"SELECT " +
                      $"  ExecDate AS execDate" +
                      $", FileName" +
                      $", label As label" +
                      $", TOTAL As Executed" +
                      $", PASS As Passed" +
                      $", FAIL As Failed" +
                      $", MINTIME As Min" +
                      $", AVGTIME As Avg" +
                      $", MAXTIME As Max" +
                      $", TPS As Tps" +
                      $", USER As User " +
                      $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                      $"   WHERE TestName = '{EscapeSql(testName)}'" +
                      $"   AND TestType = '{EscapeSql(testType)}'" +
                      $"   AND ExecDate = '{EscapeSql(execDate)}'";
                    }
                    else
                    {
                        statement =
                      $"SELECT " +
                      $"  ExecDate AS execDate" +
                      $", FileName" +
                      $", label As label" +
                      $", TOTAL As Executed" +
                      $", PASS As Passed" +
                      $", FAIL As Failed" +
                      $", MINTIME As Min" +
                      $", AVGTIME As Avg" +
                      $", MAXTIME As Max" +
                      $", TPS As Tps" +
                      $", USER As User " +
                      $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                      $"   WHERE ExecDate = '{EscapeSql(execDate)}'" +
                      $"   AND TestType = '{EscapeSql(testType)}'" +
                      $"   AND label LIKE '%{EscapeSql(testCase)}%'";
                    }
                }

                _logger.LogInformation("GetSubTestLastHistoryAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestHistory model = new SubTestHistory();
                            model.ExecDate = row["execDate"].ToString();
                            model.Label = row["label"].ToString();
                            model.FileName = row["fileName"].ToString();
                            model.Executed = row["Executed"].ToString();
                            model.Passed = row["Passed"].ToString();
                            model.Failed = row["Failed"].ToString();
                            model.Min = row["Min"].ToString();
                            model.Average = row["Avg"].ToString();
                            model.Max = row["Max"].ToString();
                            model.Tps = row["Tps"].ToString();
                            model.User = row["User"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetSubTestLastHistoryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestLastHistoryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetSubTestLastHistoryAsync : Failed");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Like GetSubTestLastHistoryAsync for one run, except that for types other than 단위부하 it
        /// returns every row of the run's type with no test-case filter and appends a '합계' summary
        /// row.
        /// </summary>
        public async Task<List<SubTestHistory>> GetSubTestLastHistoryForDiffAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor)
        {
            _logger.LogInformation($"GetSubTestLastHistoryForDiffAsync : Started");

            List<SubTestHistory> modelList = new List<SubTestHistory>();
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string testName = string.Empty;
            string statement = string.Empty;

            if (testType == Util.PerfTestType.단위부하.ToString())
            {
                testName = testId + "_" + testCase;
            }
            else if (testType == Util.PerfTestType.목표부하.ToString())
                testName = (testTool == "LR") ? projectName + "_CT" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.과부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ST" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.장시간부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ET" : projectName + "_" + testType;

            try
            {
                if (testTool == "LR")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                        $"SELECT " +
                        $" ExecDate AS execDate" +
                        $", FILE_NAME fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", 0 As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"WHERE ExecDate = '{EscapeSql(execDate)}' AND TestType = '{EscapeSql(testType)}' AND TestName = '{EscapeSql(testName)}'";
                    }
                    else
                    {
                        statement =
                        $"SELECT " +
                        $" ExecDate AS execDate" +
                        $", FILE_NAME fileName" +
                        $", TRANSACTION_NAME As label" +
                        $", passcount + failcount As Executed" +
                        $", passcount As Passed" +
                        $", failcount As Failed" +
                        $", mininum As Min" +
                        $", average As Avg" +
                        $", maximum As Max" +
                        $", tps As Tps" +
                        $", 0 As User" +
                        $" FROM APIRUN_LOADRUN_RESULT " +
                        $"WHERE ExecDate = '{EscapeSql(execDate)}' AND TestType = '{EscapeSql(testType)}'";
                    }
                }
                else
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                    $"SELECT " +
                    $"  ExecDate AS execDate" +
                    $", fileName" +
                    $", label As label" +
                    $", TOTAL As Executed" +
                    $", PASS As Passed" +
                    $", FAIL As Failed" +
                    $", MINTIME As Min" +
                    $", AVGTIME As Avg" +
                    $", MAXTIME As Max" +
                    $", TPS As Tps" +
                    $", USER As User " +
                    $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                    $"   WHERE ExecDate = '{EscapeSql(execDate)}'" +
                    $"   AND TestType = '{EscapeSql(testType)}'" +
                    $"   AND TestName = '{EscapeSql(testName)}'";
                    }
                    else
                    {
                        statement =
                    $"SELECT " +
                    $"  ExecDate AS execDate" +
                    $", FileName" +
                    $", label As label" +
                    $", TOTAL As Executed" +
                    $", PASS As Passed" +
                    $", FAIL As Failed" +
                    $", MINTIME As Min" +
                    $", AVGTIME As Avg" +
                    $", MAXTIME As Max" +
                    $", TPS As Tps" +
                    $", USER As User " +
                    $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                    $"   WHERE ExecDate = '{EscapeSql(execDate)}'" +
                    $"   AND TestType = '{EscapeSql(testType)}'";
                    }
                }

                _logger.LogInformation("GetSubTestLastHistoryForDiffAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (testType != Util.PerfTestType.단위부하.ToString())
                        {
                            // The summary sums counts, TPS and users, takes the smallest Min and
                            // the largest Max, and averages Avg, formatted to two decimals. Values
                            // follow the column order execDate, fileName, label and then the
                            // measures, so the first three cells all read '합계'.
                            object executed = dt.Compute("SUM(Executed)", string.Empty);
                            object passed = dt.Compute("SUM(Passed)", string.Empty);
                            object failed = dt.Compute("SUM(Failed)", string.Empty);
                            object min = dt.Compute("MIN(Min)", string.Empty);
                            object avg = dt.Compute("AVG(Avg)", string.Empty);
                            object max = dt.Compute("MAX(Max)", string.Empty);
                            object tps = dt.Compute("SUM(Tps)", string.Empty);
                            object user = dt.Compute("SUM(User)", string.Empty);

                            dt.Rows.Add("합계", "합계", "합계", executed, passed, failed, min, float.Parse(avg.ToString()).ToString("F2"), max, tps, user);
                        }

                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestHistory model = new SubTestHistory();
                            model.ExecDate = row["execDate"].ToString();
                            model.Label = row["label"].ToString();
                            model.FileName = row["fileName"].ToString();

                            model.Executed = row["Executed"].ToString();
                            model.Passed = row["Passed"].ToString();
                            model.Failed = row["Failed"].ToString();
                            model.Average = row["Avg"].ToString();
                            model.Min = row["Min"].ToString();
                            model.Max = row["Max"].ToString();
                            model.Tps = row["Tps"].ToString();
                            model.User = row["User"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetSubTestLastHistoryForDiffAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestLastHistoryForDiffAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetSubTestLastHistoryForDiffAsync : Failed");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Stores a file as a BLOB in APIRUN_ATTACHMENT, linked to the sub-test row through the
        /// type's primary-key column. The whole file is read into memory first. If the same file
        /// name is already attached to that id, nothing is inserted, but the method still returns
        /// true.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string fileName)
        {
            _logger.LogInformation($"SaveAttachmentAsync : Started");

            int count = 0;

            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

            await this._dbContext.OpenConnection();
            using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = this._dbContext.Connection.BeginTransaction())
                {
                    command.Connection = this._dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        // The size is kept as an unsigned 32-bit number and the buffer is sized
                        // from it, so the file must fit in one byte array.
                        uint fileSize = (uint)fs.Length;
                        byte[] rawData = new byte[fileSize];
                        fs.Read(rawData, 0, (int)fileSize);
                        fs.Close();

                        FileInfo fileInfo = new FileInfo(fileName);

                        //Duplicate check
                        string statement = $"SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                            $" WHERE FILE_NAME = @CheckFileName AND {subTestPrimaryKey} = @CheckId";

                        // Duplicate detection compares only the file-name part and the id, not the
                        // path or the content.
                        command.CommandText = statement;
                        command.Parameters.AddWithValue("@CheckFileName", fileInfo.Name);
                        command.Parameters.AddWithValue("@CheckId", id);
                        _logger.LogInformation("SaveAttachmentAsync statement : " + statement, statement);
                        using (var mdr = command.ExecuteReader())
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

                        // The commit happens only on insert. On the duplicate path the transaction
                        // is disposed without a commit, which changes nothing, since only a SELECT
                        // ran.
                        if (count == 0)
                        {
                            statement = "INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE," + subTestPrimaryKey + ",CREATED_DATE)" +
                                "VALUES(@Creator,@FileName,@FileSize,@File," +
                                "@" + subTestPrimaryKey + ",'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                            command.CommandText = statement;
                            command.Parameters.AddWithValue("@Creator", creator);
                            command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                            command.Parameters.AddWithValue("@FileSize", fileSize);
                            command.Parameters.AddWithValue("@File", rawData);
                            // The key column's parameter name is built from the column name, so
                            // the '@' placeholder in the statement and this binding must stay
                            // identical.
                            command.Parameters.AddWithValue("@" + subTestPrimaryKey, id);

                            _logger.LogInformation("SaveAttachmentAsync statement : {statement}", statement);
                            await command.ExecuteNonQueryAsync();

                            myTrans.Commit();

                            _logger.LogInformation($"SaveAttachmentAsync : Ended");
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAttachmentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await this._dbContext.CloseConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Returns one page of attachment metadata for a sub-test id, oldest CREATED_DATE first.
        /// The FILE column is not selected, so no content is read.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id, string testType)
        {
            _logger.LogInformation($"GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            int limit = filter.PageSize;
            int offset = ((filter.PageNumber - 1) * filter.PageSize);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

            try
            {
                string statement = @"SELECT R1.* FROM
                                   (SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE
                                   FROM APIRUN_ATTACHMENT " +
                                   $"WHERE {subTestPrimaryKey} = @Id" +
                                   $" ORDER BY CREATED_DATE ) R1 LIMIT " + limit + " OFFSET " + offset;

                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);
                using (var dt = await QueryWithParameterAsync(statement, "@Id", id))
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

                _logger.LogInformation($"GetAttachmentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Deletes one attachment by ATTACHMENT_ID in a transaction. Returns true when no exception
        /// occurs, whether or not a row existed.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string attachmentId)
        {
            _logger.LogInformation($"DeleteAttachmentAsync : Started");

            await this._dbContext.OpenConnection();
            using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = this._dbContext.Connection.BeginTransaction())
                {
                    command.Connection = this._dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = $"DELETE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId ";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                        _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation($"DeleteAttachmentAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await this._dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes an attachment's stored bytes to
        /// 'wwwroot/download/attachment/{projectName}/{id}-{name}', creating the folder when
        /// needed, and returns that file's full path. When no row matches, nothing is written and
        /// the empty string is returned.
        /// </summary>
        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            string id = string.Empty;
            string fileName = string.Empty;

            await this._dbContext.OpenConnection();
            using (MySqlCommand command = this._dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = this._dbContext.Connection.BeginTransaction())
                {
                    command.Connection = this._dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = $"SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                        MySqlDataReader dataReader = command.ExecuteReader();

                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                // The buffer is sized from FILE_SIZE, and exactly that many bytes
                                // are copied from the FILE column, so the stored size must match
                                // the BLOB's length.
                                uint fileSize = dataReader.GetUInt32(dataReader.GetOrdinal("FILE_SIZE"));
                                byte[] rawData = new byte[fileSize];
                                dataReader.GetBytes(dataReader.GetOrdinal("FILE"), 0, rawData, 0, (int)fileSize);

                                id = dataReader["ATTACHMENT_ID"].ToString();
                                fileName = dataReader["FILE_NAME"].ToString();
                                FileInfo fileInfo = new FileInfo(fileName);

                                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                                // The relative 'wwwroot' path resolves against the process's
                                // current directory, not the configured web root.
                                string path = Path.Combine("wwwroot", "download", "attachment", projectName);

                                DirectoryInfo Directory = new DirectoryInfo(path);

                                if (!Directory.Exists)
                                {
                                    Directory.Create();
                                }

                                // Prefixing the attachment id gives attachments that share a file
                                // name separate local files.
                                fileName = Path.GetFullPath($"{path}/{id}-{fileInfo.Name}");
                                FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
                                fs.Write(rawData, 0, (int)fileSize);
                                fs.Close();

                            }
                        }

                        dataReader.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await this._dbContext.CloseConnection();
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Counts the attachments linked to a sub-test id through the type's key column. COUNT
        /// always returns one row, so 0 means no attachments.
        /// </summary>
        public async Task<int> GetAttachmentCountAsync(string id, string testType)
        {
            _logger.LogInformation($"GetAttachmentCountAsync : Started");

            int count = 0;

            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

            try
            {
                string statement = "SELECT COUNT(ATTACHMENT_ID)  AS count" +
                " FROM APIRUN_ATTACHMENT " +
                $" WHERE {subTestPrimaryKey} = @Id";

                _logger.LogInformation("GetAttachmentCountAsync statement : {statement}", statement);
                using (var dt = await QueryWithParameterAsync(statement, "@Id", id))
                {
                    if (dt.Rows.Count > 0)
                    {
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
        /// Returns every result row for a test, newest first, without paging. It uses the same tool
        /// and type branches as GetSubTestHistoryAsync, except that LR non-unit types are filtered
        /// only by TestType.
        /// </summary>
        public async Task<List<SubTestHistory>> GetSubTestHistoryForDiffAsync(string testId, string testCase, string testType, string testTool)
        {
            _logger.LogInformation($"GetSubTestHistoryAsync : Started");

            List<SubTestHistory> modelList = new List<SubTestHistory>();

            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string testName = string.Empty;

            if (testType == Util.PerfTestType.단위부하.ToString())
            {
                testName = testId + "_" + testCase;
            }
            else if (testType == Util.PerfTestType.목표부하.ToString())
                testName = (testTool == "LR") ? projectName + "_CT" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.과부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ST" : projectName + "_" + testType;
            else if (testType == Util.PerfTestType.장시간부하.ToString())
                testName = (testTool == "LR") ? projectName + "_ET" : projectName + "_" + testType;

            try
            {
                string statement = string.Empty;

                if (testTool == "LR")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                          $"SELECT " +
                          $"    ExecDate AS execDate," +
                          $"    FILE_NAME fileName," +
                          $"    TRANSACTION_NAME As label," +
                          $"    passcount + failcount As Executed," +
                          $"    passcount As Passed," +
                          $"    failcount As Failed," +
                          $"    mininum As Min," +
                          $"    average As Avg," +
                          $"    maximum As Max," +
                          $"    tps As Tps," +
                          $"    objectcount As User" +
                          $" FROM APIRUN_LOADRUN_RESULT " +
                          $"WHERE TestType = '{EscapeSql(testType)}' " +
                          $"AND TestName = '{EscapeSql(testName)}' ORDER BY startTime DESC";
                    }
                    else
                    {
                        statement =
                          $"SELECT " +
                          $"    ExecDate AS execDate," +
                          $"    FILE_NAME As fileName," +
                          $"    TRANSACTION_NAME As label," +
                          $"    passcount + failcount As Executed," +
                          $"    passcount As Passed," +
                          $"    failcount As Failed," +
                          $"    mininum As Min," +
                          $"    average As Avg," +
                          $"    maximum As Max," +
                          $"    tps As Tps," +
                          $"    objectcount As User" +
                          $" FROM APIRUN_LOADRUN_RESULT " +
                          $"      WHERE TestType = '{EscapeSql(testType)}'" +
                          $"      ORDER BY startTime DESC";
                    }
                }
                else if (testTool == "JM")
                {
                    if (testType == Util.PerfTestType.단위부하.ToString())
                    {
                        statement =
                       $" SELECT " +
                       $"    ExecDate AS execDate," +
                       $"    fileName," +
                       $"    label As label," +
                       $"    TOTAL As Executed," +
                       $"    PASS As Passed," +
                       $"    FAIL As Failed," +
                       $"    MINTIME As Min," +
                       $"    AVGTIME As Avg," +
                       $"    MAXTIME As Max," +
                       $"    TPS As Tps," +
                       $"    USER As User " +
                       $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                       $"   WHERE TestType = '{EscapeSql(testType)}'" +
                       $"   AND TestName = '{EscapeSql(testName)}' " +
                       $"   ORDER BY startTime DESC";
                    }
                    else
                    {
                        statement =
                       $" SELECT " +
                       $"    ExecDate AS execDate," +
                       $"    fileName," +
                       $"    label As label," +
                       $"    TOTAL As Executed," +
                       $"    PASS As Passed," +
                       $"    FAIL As Failed," +
                       $"    MINTIME As Min," +
                       $"    AVGTIME As Avg," +
                       $"    MAXTIME As Max," +
                       $"    TPS As Tps," +
                       $"    USER As User " +
                      $"   FROM APIRUN_JMETER_RESULT_SUMMARY " +
                      $"   WHERE TestType = '{EscapeSql(testType)}'" +
                      $"   AND label LIKE '%{EscapeSql(testCase)}%' " +
                       $"   ORDER BY startTime DESC";
                    }
                }

                _logger.LogInformation("GetSubTestHistoryAsync statement : {statement}", statement);
                using (var dt = await this._dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestHistory model = new SubTestHistory();
                            model.ExecDate = row["execDate"].ToString();
                            model.FileName = row["fileName"].ToString();
                            model.Label = row["label"].ToString();
                            model.Executed = row["Executed"].ToString();
                            model.Passed = row["Passed"].ToString();
                            model.Failed = row["Failed"].ToString();
                            model.Min = row["Min"].ToString();
                            model.Average = row["Avg"].ToString();
                            model.Max = row["Max"].ToString();
                            model.Tps = row["Tps"].ToString();
                            model.User = row["User"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetSubTestHistoryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubTestHistoryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                _logger.LogInformation($"GetSubTestHistoryAsync : Failed");
                throw;
            }

            return modelList;
        }
    }
}
