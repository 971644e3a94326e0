/*
 * Persists and removes scenario test run records in MySQL, and exports stored attachment bytes to
 * disk. Each method opens the shared _dbContext connection, creates one command bound to a
 * transaction on it, runs its statements in a try block, rolls back and rethrows on error, and
 * closes the connection in finally. All three methods share that one connection's state. Save
 * chains several statements on a single command and clears Parameters between them, because the
 * statements reuse names such as TEST_POSITION and ACTION_ID. GetBinaryFileAsync writes files into
 * a per-project folder under wwwroot and returns the path it wrote.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Backend.Models;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;

namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /** 시나리오 테스트 수행 이력 비우기 */
        public async Task<bool> DeleteScenarioTestCycle(string testType, string cycle)
        {
            _logger.LogInformation("DeleteScenarioTestCycle : Started");
            // The connection must be open before CreateCommand and BeginTransactionAsync, which
            // both go through _dbContext.Connection.
            await _dbContext.OpenConnection();
            using MySqlCommand cmd = _dbContext.Connection.CreateCommand();

            //Transaction Begin
            using MySqlTransaction transactionScope = await _dbContext.Connection.BeginTransactionAsync();

            //Command Setting
            cmd.Connection = _dbContext.Connection;
            // Binding the transaction to the command makes the DELETE part of it, so the commit or
            // rollback below covers it.
            cmd.Transaction = transactionScope;

            try
            {
                // Removes every run row for the given cycle and test type pair; the parameters
                // keep the caller's strings out of the SQL text.
                cmd.CommandText = "DELETE FROM APIRUN_SCENARIO_TEST WHERE cycle = @CYCLE AND testtype = @TESTTYPE";
                cmd.Parameters.AddWithValue("CYCLE", cycle);
                cmd.Parameters.AddWithValue("TESTTYPE", testType);

                _logger.LogInformation("DeleteScenarioTestCycle statement : " + cmd.CommandText);

                // The affected row count is discarded, so a cycle with no rows still commits and
                // the method returns true.
                cmd.ExecuteNonQuery();
                await transactionScope.CommitAsync();
                _logger.LogInformation("DeleteScenarioTestCycle : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteScenarioTestCycle Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                // Undoes the transaction before rethrowing, so the caller sees the original
                // exception and true is not returned.
                await transactionScope.RollbackAsync();
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the connection opened above is released
                // either way.
                await _dbContext.CloseConnection();
            }


            return true;
        }

        /// <summary>
        /// Fetches an attachment row by id and writes its bytes to a file under
        /// wwwroot/download/attachment/&lt;project&gt;. It returns the full path written, or an
        /// empty string when no row matches.
        /// </summary>
        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            string file = string.Empty;
            string file_name = string.Empty;
            string project_name;
            uint filesize;

            byte[] fileContents;
            FileStream fs;
            string dir;
            FileInfo fi;

            await _dbContext.OpenConnection();
            using MySqlCommand cmd = _dbContext.Connection.CreateCommand();

            using MySqlTransaction transactionScope = await _dbContext.Connection.BeginTransactionAsync();

            cmd.Connection = _dbContext.Connection;
            cmd.Transaction = transactionScope;

            try
            {
                cmd.CommandText = "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @ATTACHMENT_ID";
                cmd.Parameters.AddWithValue("ATTACHMENT_ID", attachmentId);

                using var rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                     
                        // FILE_SIZE sets both the buffer length and how many bytes GetBytes copies
                        // from FILE. For example, a FILE_SIZE of 1024 allocates 1024 bytes and
                        // copies bytes 0 to 1023 of the blob.
                        filesize = rdr.GetUInt32(rdr.GetOrdinal("FILE_SIZE"));
                        fileContents = new byte[filesize];
                        rdr.GetBytes(rdr.GetOrdinal("FILE"), 0, fileContents, 0, (int)filesize);

                        file = rdr["ATTACHMENT_ID"].ToString();
                        file_name = rdr["FILE_NAME"].ToString();

                        // FileInfo.Name keeps only the last path segment of the stored name, so a
                        // stored "docs/report.pdf" yields "report.pdf".
                        fi = new FileInfo(file_name);

                        // Requires the current request to carry projectName in HttpContext.Items;
                        // its value selects the per-project download folder.
                        project_name = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                        dir = Path.Combine("wwwroot", "download", "attachment" , project_name);

                        DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                        // Create also makes any missing parent folders, so the first download for
                        // a project works.
                        if (!directoryInfo.Exists)
                        {
                            directoryInfo.Create();
                        }

                        // Prefixing the attachment id keeps same-named files from different
                        // attachments apart; for example, id 42 and report.pdf give
                        // "42-report.pdf".
                        file_name = Path.GetFullPath($"{dir}/{file}-{fi.Name}");
                        fs = new FileStream(file_name, FileMode.OpenOrCreate, FileAccess.Write);
                        fs.Write(fileContents, 0, (int)filesize);

                        fs.Close();

                    }
                }

                rdr.Close();


            }
            catch (Exception ex)
            {
                _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                await transactionScope.RollbackAsync();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            // After the loop this holds the last path written. If no row was read, it is still the
            // empty string set at the start.
            return file_name;
        }

        /// <summary>
        /// Records one scenario test run and bumps related counters. It first updates
        /// last_test_result on earlier runs, then inserts the new run row and commits. Finally it
        /// increments the action's exe_result and the test case's exe_count.
        /// </summary>
        public async Task<bool> Save(ScenarioTest scenarioTest)
        {
            _logger.LogInformation("save : Started");
            await _dbContext.OpenConnection().ConfigureAwait(false);
            MySqlCommand cmd = _dbContext.Connection.CreateCommand();

            int ret = 0;
            object ret_result;

            //Transaction Begin
            MySqlTransaction transactionScope;
            transactionScope = await _dbContext.Connection.BeginTransactionAsync().ConfigureAwait(false);

            try
            {
                //Command Setting
                cmd.Connection = _dbContext.Connection;
                cmd.Transaction = transactionScope;

                string sql;

                DateTime dt = DateTime.Now;
                // The cycle is a 12-digit year-month-day-hour-minute stamp, so runs saved within
                // the same minute share a cycle. It is concatenated unquoted into the insert,
                // where MySQL reads it as a number.
                string cycle = dt.ToString("yyyyMMddHHmm");

                int retNN = 0;
                object retNN_result;

                // Failures in this block are only written to the console and do not stop the
                // insert. retNN then keeps whatever value it had, which is 0 if the lookup did not
                // finish.
                try
                {
                    // Looks up the stored test_result plus one for prior runs with the same
                    // position, type and test case. With ORDER BY cycle, ExecuteScalar takes the
                    // row with the smallest cycle.
                    string sql_u = "select test_result + 1 from apirun_scenario_test where test_position = @TEST_POSITION " +
                            "and test_type = @TEST_TYPE " +
                            "and testcase_id = (select testcase_id from apirun_scenario_testcase where feature = @FEATURE and scenario = @SCENARIO ) " +
                            "order by cycle" ;

                    cmd.CommandText = sql_u;
                    cmd.Parameters.AddWithValue("TEST_POSITION", scenarioTest.TEST_POSITION);
                    cmd.Parameters.AddWithValue("TEST_TYPE", scenarioTest.TEST_TYPE);
                    cmd.Parameters.AddWithValue("FEATURE", scenarioTest.FEATURE);
                    cmd.Parameters.AddWithValue("SCENARIO", scenarioTest.SCENARIO);
                    Console.WriteLine(sql_u);

                    retNN = 0;
                    // With no matching run, ExecuteScalar returns null, which Convert.ToInt32
                    // turns into 0. A SQL NULL is skipped by the IsDBNull check and also leaves 0.
                    retNN_result = cmd.ExecuteScalar();
                    if (!Convert.IsDBNull(retNN_result))
                    {
                        retNN = Convert.ToInt32(retNN_result);
                    }

                    // Clears the parameters so the next statement starts with only its own, since
                    // it adds the same names again.
                    cmd.Parameters.Clear();

                    // retNN is placed into the SQL text directly, so every prior run of this test
                    // case gets last_test_result = retNN. For example, an earliest test_result of
                    // 3 gives 4 here and 5 for the new row's test_result.
                    string sql_ud = $"update apirun_scenario_test set last_test_result = {retNN}, updater = @UPDATER, updated = now() where test_position = @TEST_POSITION " +
                            "and test_type = @TEST_TYPE " +
                            "and testcase_id = (select testcase_id from apirun_scenario_testcase where feature = @FEATURE and scenario = @SCENARIO )";

                    cmd.CommandText = sql_ud;
                    cmd.Parameters.AddWithValue("TEST_POSITION", scenarioTest.TEST_POSITION);
                    cmd.Parameters.AddWithValue("TEST_TYPE", scenarioTest.TEST_TYPE);
                    cmd.Parameters.AddWithValue("FEATURE", scenarioTest.FEATURE);
                    cmd.Parameters.AddWithValue("SCENARIO", scenarioTest.SCENARIO);

                    // Hardware runs record HW_UPDATER and all other positions record SW_UPDATER;
                    // the insert later uses the plain UPDATER field instead.
                    if (scenarioTest.TEST_POSITION == "HW")
                    {
                        cmd.Parameters.AddWithValue("UPDATER", scenarioTest.HW_UPDATER);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("UPDATER", scenarioTest.SW_UPDATER);
                    }
                    Console.WriteLine(sql_ud);
                    await cmd.ExecuteNonQueryAsync();
                    cmd.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error!! - " + ex.Message);
                }
               

                // The two statements differ only in action_id. With no ACTION_ID, a literal NULL
                // is written and no ACTION_ID parameter is added below.
                if (scenarioTest.ACTION_ID != null)
                {
                    // INSERT ... SELECT takes testcase_id from each test case matching feature and
                    // scenario, so nothing is inserted when none matches. Each state and level
                    // name is turned into its id by a subquery, which yields NULL when the name is
                    // unknown.
                    sql = "insert into apirun_scenario_test(testcase_id, " +
                        "test_position, test_type, test_result, cycle, result, test_state, exe_level1, exe_level2, exe_level3, exe_level4, exe_level5, exe_level6," +
                        "attachment_id, action_id, writer, updater, written, updated, description, ineffective_eval_result) " +
                        "select testcase_id, @TEST_POSITION, @TEST_TYPE, @TEST_RESULT, " + cycle + ", @RESULT, " +
                        "(select state_id from apirun_state where state = @TEST_STATE), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL1), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL2), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL3), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL4), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL5), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL6), " +
                        "@ATTACHMENT_ID, @ACTION_ID, @WRITER, @UPDATER, now(), now(), @DESCRIPTION, @INEFFECTIVE_EVAL_RESULT " +
                        "from apirun_scenario_testcase where feature = @FEATURE and scenario = @SCENARIO;";
                }
                else
                {
                    sql = "insert into apirun_scenario_test(testcase_id, " +
                        "test_position, test_type, test_result, cycle, result, test_state, exe_level1, exe_level2, exe_level3, exe_level4, exe_level5, exe_level6," +
                        "attachment_id, action_id, writer, updater, written, updated, description, ineffective_eval_result) " +
                        "select testcase_id, @TEST_POSITION, @TEST_TYPE, @TEST_RESULT, " + cycle + ", @RESULT, " +
                        "(select state_id from apirun_state where state = @TEST_STATE), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL1), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL2), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL3), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL4), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL5), " +
                        "(select level_id from apirun_level where level = @EXE_LEVEL6), " +
                        "@ATTACHMENT_ID, NULL , @WRITER, @UPDATER, now(), now(), @DESCRIPTION, @INEFFECTIVE_EVAL_RESULT " +
                        "from apirun_scenario_testcase where feature = @FEATURE and scenario = @SCENARIO;";
                }

                cmd.CommandText = sql;

                cmd.Parameters.AddWithValue("TEST_POSITION", scenarioTest.TEST_POSITION);
                cmd.Parameters.AddWithValue("TEST_TYPE", scenarioTest.TEST_TYPE);
                // One more than retNN, so a test case with no earlier runs gets test_result 1.
                cmd.Parameters.AddWithValue("TEST_RESULT", retNN+1);
                cmd.Parameters.AddWithValue("RESULT", scenarioTest.RESULT);
                cmd.Parameters.AddWithValue("TEST_STATE", scenarioTest.TEST_STATE);
                cmd.Parameters.AddWithValue("EXE_LEVEL1", scenarioTest.EXE_LEVEL1);
                cmd.Parameters.AddWithValue("EXE_LEVEL2", scenarioTest.EXE_LEVEL2);
                cmd.Parameters.AddWithValue("EXE_LEVEL3", scenarioTest.EXE_LEVEL3);
                cmd.Parameters.AddWithValue("EXE_LEVEL4", scenarioTest.EXE_LEVEL4);
                cmd.Parameters.AddWithValue("EXE_LEVEL5", scenarioTest.EXE_LEVEL5);
                cmd.Parameters.AddWithValue("EXE_LEVEL6", scenarioTest.EXE_LEVEL6);
                cmd.Parameters.AddWithValue("ATTACHMENT_ID", scenarioTest.ATTACHMENT_ID);
                if(scenarioTest.ACTION_ID != null)
                    cmd.Parameters.AddWithValue("ACTION_ID", scenarioTest.ACTION_ID);
                cmd.Parameters.AddWithValue("WRITER", scenarioTest.WRITER);
                cmd.Parameters.AddWithValue("UPDATER", scenarioTest.UPDATER);
                cmd.Parameters.AddWithValue("WRITTEN", DateTime.Now);
                cmd.Parameters.AddWithValue("UPDATED", DateTime.Now);
                cmd.Parameters.AddWithValue("DESCRIPTION", scenarioTest.DESCRIPTION);
                cmd.Parameters.AddWithValue("INEFFECTIVE_EVAL_RESULT", scenarioTest.INEFFECTIVE_EVAL_RESULT);
                cmd.Parameters.AddWithValue("FEATURE", scenarioTest.FEATURE);
                cmd.Parameters.AddWithValue("SCENARIO", scenarioTest.SCENARIO);

                _logger.LogInformation("save statement : " + cmd.CommandText);

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                // The inserted run is committed here, before the counter updates below run.
                await transactionScope.CommitAsync();

                cmd.Parameters.Clear();

                try
                {
                    // Reads the action's current exe_result so it can be written back incremented.
                    // With no row or a NULL value it starts from 0 and becomes 1.
                    string sql_r = "select exe_result from apirun_action where action_id = @ACTION_ID;";

                    cmd.CommandText = sql_r;
                    cmd.Parameters.AddWithValue("ACTION_ID", scenarioTest.ACTION_ID);
                    ret = 0;
                    ret_result = cmd.ExecuteScalar();
                    if (!Convert.IsDBNull(ret_result))
                    {
                        ret = Convert.ToInt32(ret_result);
                    }

                    cmd.Parameters.Clear();

                    string sql_1 = "update apirun_action set exe_result = @EXE_RESULT where action_id = @ACTION_ID;";

                    cmd.CommandText = sql_1;

                    cmd.Parameters.AddWithValue("EXE_RESULT", ret + 1);
                    cmd.Parameters.AddWithValue("ACTION_ID", scenarioTest.ACTION_ID);

                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    await transactionScope.CommitAsync();

                    cmd.Parameters.Clear();

                    string sql_c = "select exe_count from apirun_scenario_testcase where testcase_id = @TESTCASE_ID;";

                    cmd.CommandText = sql_c;
                    // TESTCASE_ID comes from the passed object, not from the feature and scenario
                    // lookup the insert used.
                    cmd.Parameters.AddWithValue("TESTCASE_ID", scenarioTest.TESTCASE_ID);
                    ret = 0;
                    ret_result = cmd.ExecuteScalar();
                    if (!Convert.IsDBNull(ret_result))
                    {
                        ret = Convert.ToInt32(ret_result);
                    }

                    cmd.Parameters.Clear();

                    string sql_2 =
                    "update apirun_scenario_testcase set exe_result = @EXE_RESULT, exe_count = @EXE_COUNT where testcase_id = @TESTCASE_ID;";

                    cmd.CommandText = sql_2;

                    // The test case's exe_result is overwritten with this run's RESULT, while
                    // exe_count goes up by one, for example from 7 to 8.
                    cmd.Parameters.AddWithValue("EXE_RESULT", scenarioTest.RESULT);
                    cmd.Parameters.AddWithValue("EXE_COUNT", ret + 1);
                    cmd.Parameters.AddWithValue("TESTCASE_ID", scenarioTest.TESTCASE_ID);

                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    await transactionScope.CommitAsync();

                    cmd.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    // Errors in the counter updates are logged here and rethrown, so the outer
                    // handler also logs them and rolls back.
                    _logger.LogError("Update Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                    await transactionScope.RollbackAsync();
                    throw;
                }                

                _logger.LogInformation("save : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("Save Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                await transactionScope.RollbackAsync();
                throw;
            }
            finally
            {
                // Closes the connection whether Save finished or rethrew. The method returns true
                // only when no exception escaped.
                await _dbContext.CloseConnection().ConfigureAwait(false);
            }


            return true;
        }
    }
}
