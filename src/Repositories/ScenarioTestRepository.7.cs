/*
 * Updates one scenario test row by its id, then recomputes the shared ts_status for every row with
 * the same testscenario, all inside one MySQL transaction. SaveAsync opens the connection held by
 * _dbContext and reuses one command for three statements: the row update, a SELECT of the sibling
 * statuses, and a ts_status update across the scenario. It commits only after all three succeed.
 * On any exception it logs, rolls back and rethrows, and it closes the connection either way.
 * AddParameter binds every value as a string and turns null into an empty string.
 */
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Runtime.ExceptionServices;

namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        #region SaveAsync
        /// <summary>
        /// Returns true only after the commit; a failure never returns false but surfaces as the
        /// rethrown exception.
        /// </summary>
        public async Task<bool> SaveAsync(Models.ScenarioTest scenarioTest)
        {
            _logger.LogInformation("SaveAsync : Started");

            var openConn = await _dbContext.OpenConnection();

            using (MySqlCommand cmd = _dbContext.Connection.CreateCommand())
            {
                // The command and the transaction share _dbContext.Connection, so all three
                // statements commit or roll back together.
                using (MySqlTransaction transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    cmd.Connection = _dbContext.Connection;
                    cmd.Transaction = transaction;

                    try
                    {
                        try
                        {
                            // WHERE SCENARIO_TEST_ID = @id limits this update to one row.
                            // UPDATED_DATE comes from DateTime.Now, the local clock of the running
                            // process, and is formatted into the SQL text rather than bound as a
                            // parameter.
                            var statement = @$"UPDATE APIRUN_SCENARIO_TEST SET type = @type ,biztype = @biztype ,bizdetail = @bizdetail ,testscenario = @testscenario ,ts_description = @ts_description ,scnid = @scnid ,scnname = @scnname ,priority = @priority ,interfacetype = @interfacetype ,devicename = @devicename ,testtype = @testtype ,testtool = @testtool ,automation = @automation ,planneddate = @planneddate ,tester = @tester ,testcase = @testcase ,description = @description ,teststep = @teststep ,testdata = @testdata ,expectedresult = @expectedresult ,cycle = @cycle ,status = @status ,execdate = @execdate ,testresult = @testresult ,history = @history ,UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' WHERE SCENARIO_TEST_ID = @id";
                            cmd.CommandText = statement;
                            AddParameter(cmd, "@type", scenarioTest.Type);
                            AddParameter(cmd, "@biztype", scenarioTest.BizType);
                            AddParameter(cmd, "@bizdetail", scenarioTest.BizDetail);
                            AddParameter(cmd, "@testscenario", scenarioTest.TestScenario);
                            AddParameter(cmd, "@ts_description", scenarioTest.Ts_Description);
                            AddParameter(cmd, "@scnid", scenarioTest.ScnId);
                            AddParameter(cmd, "@scnname", scenarioTest.ScnName);
                            AddParameter(cmd, "@priority", scenarioTest.Priority);
                            AddParameter(cmd, "@interfacetype", scenarioTest.InterfaceType);
                            AddParameter(cmd, "@devicename", scenarioTest.DeviceName);
                            AddParameter(cmd, "@testtype", scenarioTest.TestType);
                            AddParameter(cmd, "@testtool", scenarioTest.TestTool);
                            AddParameter(cmd, "@automation", scenarioTest.Automation);
                            AddParameter(cmd, "@planneddate", scenarioTest.PlannedDate);
                            AddParameter(cmd, "@tester", scenarioTest.Tester);
                            AddParameter(cmd, "@testcase", scenarioTest.TestCase);
                            AddParameter(cmd, "@description", scenarioTest.Description);
                            AddParameter(cmd, "@teststep", scenarioTest.TestStep);
                            AddParameter(cmd, "@testdata", scenarioTest.TestData);
                            AddParameter(cmd, "@expectedresult", scenarioTest.ExpectedResult);
                            AddParameter(cmd, "@cycle", scenarioTest.Cycle);
                            AddParameter(cmd, "@status", scenarioTest.Status);
                            AddParameter(cmd, "@execdate", scenarioTest.ExecDate);
                            AddParameter(cmd, "@testresult", scenarioTest.TestResult);
                            AddParameter(cmd, "@history", scenarioTest.History);
                            // The id is bound as a string like every other value, because it goes
                            // through AddParameter.
                            AddParameter(cmd, "@id", scenarioTest.Id);
                            _logger.LogInformation("SaveAsync statement : {statement}", statement);

                            // 테스트 데이터 수정
                            await cmd.ExecuteNonQueryAsync();

                            // 테스트 시나리오 상태 수정
                            statement = @"SELECT status FROM APIRUN_SCENARIO_TEST WHERE testscenario = @testscenario";
                            _logger.LogInformation("SaveAsync statement : {statement}", statement);

                            cmd.CommandText = statement;
                            // The same command object is reused, so the update's parameters must
                            // be cleared before the SELECT binds only @testscenario.
                            cmd.Parameters.Clear();
                            AddParameter(cmd, "@testscenario", scenarioTest.TestScenario);

                            // testResult counts rows whose status is 제외 or 성공, or becomes -1 once
                            // any row is 실패; totalCount counts the rows read.
                            int testResult = 0;
                            int totalCount = 0;

                            // The reader is disposed before the next ExecuteNonQueryAsync, because
                            // a MySQL connection allows only one open reader at a time.
                            using (DbDataReader reader = await cmd.ExecuteReaderAsync())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Each status is compared as a string against a TestStatus
                                        // enum name, so stored values must match those names
                                        // exactly.
                                        if (reader["status"].ToString() == Helpers.Util.TestStatus.실패.ToString())
                                        {
                                            testResult = -1;
                                            // A single 실패 row decides the outcome, so the scan
                                            // stops here.
                                            break;
                                        }

                                        else if (reader["status"].ToString() == Helpers.Util.TestStatus.미수행.ToString())
                                        {
                                            testResult = testResult + 0;
                                        }

                                        else if (reader["status"].ToString() == Helpers.Util.TestStatus.제외.ToString())
                                        {
                                            testResult = testResult + 1;
                                        }
                                        else if (reader["status"].ToString() == Helpers.Util.TestStatus.성공.ToString())
                                        {
                                            testResult = testResult + 1;
                                        }

                                        // A status that matches none of the four names still
                                        // counts toward totalCount but adds nothing to testResult.
                                        totalCount = totalCount + 1;
                                    }

                                    reader.Close();
                                }
                            }

                            // Example: statuses 성공, 미수행 and 제외 give testResult 2 and totalCount 3,
                            // so Ts_Status becomes "수행중". Two 성공 rows give 2 of 2, which maps to
                            // 성공. No rows, or only 미수행 rows, leave 0, which maps to 미수행.
                            if (testResult == 0)
                            {
                                scenarioTest.Ts_Status = Helpers.Util.TestStatus.미수행.ToString();
                            }
                            else if (testResult == -1)
                            {
                                scenarioTest.Ts_Status = Helpers.Util.TestStatus.실패.ToString();
                            }
                            else if (testResult > 0 && testResult < totalCount)
                            {
                                // "수행중" is written as a literal here rather than taken from
                                // TestStatus.
                                scenarioTest.Ts_Status = "수행중";
                            }
                            else if (testResult > 0 && testResult == totalCount)
                            {
                                scenarioTest.Ts_Status = Helpers.Util.TestStatus.성공.ToString();
                            }

                            // The computed status is written to every row of the scenario,
                            // including the row just updated, so all sibling rows carry the same
                            // ts_status.
                            statement = @"UPDATE APIRUN_SCENARIO_TEST SET ts_status = @ts_status WHERE testscenario = @testscenario";
                            cmd.CommandText = statement;
                            cmd.Parameters.Clear();
                            AddParameter(cmd, "@ts_status", scenarioTest.Ts_Status);
                            AddParameter(cmd, "@testscenario", scenarioTest.TestScenario);

                            _logger.LogInformation("SaveAsync statement : {statement}", statement);
                            await cmd.ExecuteNonQueryAsync();

                            await transaction.CommitAsync();

                            _logger.LogInformation("SaveAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            // Logs only the inner exception's message when there is one; otherwise
                            // it logs the message followed by the stack trace.
                            _logger.LogError($"SaveAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");

                            await transaction.RollbackAsync();
                            // Rethrows the caught exception after the rollback and keeps its
                            // original stack trace.
                            ExceptionDispatchInfo.Capture(ex).Throw();
                        }
                    }
                    finally
                    {
                        // Runs on both success and failure, after the commit or the rollback.
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Null values are stored as empty strings, never as SQL NULL.
        /// </summary>
        private static void AddParameter(MySqlCommand cmd, string name, string value)
        {
            cmd.Parameters.AddWithValue(name, value ?? string.Empty);
        }
        #endregion
    }
}
