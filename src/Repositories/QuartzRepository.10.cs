/*
 * Updates one REST builder step row and, when that step has just succeeded, marks its owning
 * service, test or scenario test as automated. The step row and any owner updates run in one MySQL
 * transaction on a single reused command. For test and scenario test owners, the owner is flagged
 * only after every sibling step row's status is counted as TestStatus.성공. Any exception rolls back
 * the whole change and is rethrown to the caller.
 */
using AutoMapper;
using Backend.Helpers.Quartz;
using Backend.Helpers;
using Backend.Models;
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using static Backend.Helpers.Util;
using Backend.Models.SystemDTO;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Returns true whenever it completes; failures surface as rethrown exceptions, not as
        /// false. The row to change is chosen by rb.Id, not by the id argument.
        /// </summary>
        public async Task<bool> UpdateAsync(string connectionString, RestBuilder rb, string id)
        {
            _logger.Info("UpdateAsync : Started");

            // Captured before the escaping below, so the paramdata column receives the unescaped
            // value, while rb itself is left holding the escaped copy.
            string paramData = rb.ParamData;

            // Doubles backslashes only when none are already doubled. For example, C:\dir becomes
            // C:\\dir, but a\\b is left as is.
            if (!string.IsNullOrEmpty(rb.ParamData) && rb.ParamData.Contains('\\') && !rb.ParamData.Contains("\\\\"))
            {
                rb.ParamData = rb.ParamData.Replace("\\", "\\\\");
            }

            using (MySqlDbConnectForQuartz db = new MySqlDbConnectForQuartz(connectionString))
            {
                // The connection must be open before a transaction can be started on it.
                await db.OpenConnection();

                using (var command = db.Connection.CreateCommand())
                {
                    using (var transaction = await db.Connection.BeginTransactionAsync())
                    {
                        try
                        {
                            command.Connection = db.Connection;
                            // Every later statement reuses this command, so each one joins this
                            // transaction.
                            command.Transaction = transaction;

                            // UPDATED_DATE is the server's local time in yyyy-MM-dd HH:mm:ss form,
                            // written into the SQL text rather than bound as a parameter.
                            command.CommandText = $@"UPDATE APIRUN_REST_BUILDER  SET url = @url, stepno =  @stepNo, step = @step, apitype = @apiType, baseuri = @baseUri, jsonstring = @jsonString, binaryfile = @binaryFile, paramdata = @paramData, variable = @variable, verification = @verification, status = @status, TEST_ID =  @testId, SERVICE_ID =  @serviceId, SCENARIO_TEST_ID =  @scenarioTestId, UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}', VERSION =  @version WHERE REST_BUILDER_ID = @id";
                            command.Parameters.AddWithValue("@url", rb.Url ?? string.Empty);
                            command.Parameters.AddWithValue("@stepNo", rb.StepNo);
                            command.Parameters.AddWithValue("@step", rb.Step ?? string.Empty);
                            command.Parameters.AddWithValue("@apiType", rb.ApiType ?? string.Empty);
                            command.Parameters.AddWithValue("@baseUri", rb.BaseUri.ToString().TrimEnd('/'));
                            // The JSON body is stored in Base64 form through the shared Util
                            // helper.
                            command.Parameters.AddWithValue("@jsonString", Helpers.Util.EncodeMessageToBase64(rb.JsonString));
                            command.Parameters.AddWithValue("@binaryFile", rb.BinaryFile ?? string.Empty);
                            command.Parameters.AddWithValue("@paramData", paramData ?? string.Empty);
                            command.Parameters.AddWithValue("@variable", rb.Variable ?? string.Empty);
                            command.Parameters.AddWithValue("@verification", rb.Verification ?? string.Empty);
                            command.Parameters.AddWithValue("@status", rb.Status ?? string.Empty);
                            command.Parameters.AddWithValue("@testId", rb.Test_Id);
                            command.Parameters.AddWithValue("@serviceId", rb.Service_Id);
                            command.Parameters.AddWithValue("@scenarioTestId", rb.ScenarioTest_Id);
                            command.Parameters.AddWithValue("@version", rb.Version ?? string.Empty);
                            command.Parameters.AddWithValue("@id", rb.Id);
                            _logger.Info($"UpdateAsync statement : {command.CommandText}");
                            // The affected row count is not checked, so a missing REST_BUILDER_ID
                            // still lets the method reach commit.
                            await command.ExecuteNonQueryAsync();

                            // An owner is touched only when the step succeeded and exactly one of
                            // the three owner ids differs from "-1", the value that means no
                            // owner. Any other mix skips all three branches.
                            if (rb.Status == Util.TestStatus.성공.ToString() && rb.Service_Id != "-1" && rb.ScenarioTest_Id == "-1" && rb.Test_Id == "-1")
                            {
                                command.Parameters.Clear();
                                command.CommandText = $"UPDATE APIRUN_SERVICE  SET automation = 'Y', UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' WHERE SERVICE_ID = @serviceId";
                                command.Parameters.AddWithValue("@serviceId", rb.Service_Id);
                                await command.ExecuteNonQueryAsync();
                            }
                            else if (rb.Status == Util.TestStatus.성공.ToString() && rb.Service_Id == "-1" && rb.ScenarioTest_Id == "-1" && rb.Test_Id != "-1")
                            {
                                // Clearing parameters first stops values from the step update from
                                // carrying over into the owner queries.
                                string selectCommand = "SELECT status FROM APIRUN_REST_BUILDER WHERE TEST_ID = @testId";
                                command.Parameters.Clear();
                                command.CommandText = selectCommand;
                                command.Parameters.AddWithValue("@testId", rb.Test_Id);
                                int count = 0;
                                int total = 0;
                                // The reader reads every step under this test and tallies
                                // successes in count and all rows in total.
                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    if (reader.HasRows)
                                    {
                                        while (await reader.ReadAsync())
                                        {
                                            if (reader["status"].ToString() == Util.TestStatus.성공.ToString())
                                            {
                                                count++;
                                            }

                                            total++;
                                        }
                                        // The reader has to be closed before the same command can
                                        // run the next statement on this connection.
                                        await reader.CloseAsync();
                                    }
                                }

                                // If the query returns no rows, count and total are both 0, so the
                                // test is still flagged. Otherwise a single non-성공 step, such as 2
                                // of 3 succeeding, leaves it unchanged.
                                if (count == total)
                                {
                                    command.Parameters.Clear();
                                    command.CommandText = $"UPDATE APIRUN_TEST  SET automation = 'Y', UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' WHERE TEST_ID = @testId";
                                    command.Parameters.AddWithValue("@testId", rb.Test_Id);
                                    await command.ExecuteNonQueryAsync();
                                }
                            }
                            else if (rb.Status == Util.TestStatus.성공.ToString() && rb.Service_Id == "-1" && rb.ScenarioTest_Id != "-1" && rb.Test_Id == "-1")
                            {
                                // This mirrors the test branch, but counts the steps grouped under
                                // the scenario test id.
                                string selectCommand = "SELECT status FROM APIRUN_REST_BUILDER WHERE SCENARIO_TEST_ID = @scenarioTestId";
                                command.Parameters.Clear();
                                command.CommandText = selectCommand;
                                command.Parameters.AddWithValue("@scenarioTestId", rb.ScenarioTest_Id);
                                int count = 0;
                                int total = 0;
                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    if (reader.HasRows)
                                    {
                                        while (await reader.ReadAsync())
                                        {
                                            if (reader["status"].ToString() == Util.TestStatus.성공.ToString())
                                            {
                                                count++;
                                            }

                                            total++;
                                        }
                                        await reader.CloseAsync();
                                    }
                                }

                                // The same all-succeeded rule applies here, so zero rows also sets
                                // automation to Y.
                                if (count == total)
                                {
                                    command.Parameters.Clear();
                                    command.CommandText = $"UPDATE APIRUN_SCENARIO_TEST  SET automation = 'Y', UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}' WHERE SCENARIO_TEST_ID = @scenarioTestId";
                                    command.Parameters.AddWithValue("@scenarioTestId", rb.ScenarioTest_Id);
                                    await command.ExecuteNonQueryAsync();
                                }
                            }

                            // The commit covers the step update and any owner update together, so
                            // neither is kept without the other.
                            await transaction.CommitAsync();
                            _logger.Info("UpdateAsync : Ended");
                        }
                        catch (Exception ex)
                        {
                            // Logs only the inner exception's message when there is one, and
                            // otherwise the outer message with its stack trace.
                            _logger.Error($"UpdateAsync Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");

                            await transaction.RollbackAsync();
                            // Rethrowing after rollback lets callers tell a failure apart from the
                            // true returned on success.
                            throw;
                        }
                        finally
                        {
                            // This runs on both success and failure, before the using blocks
                            // dispose the transaction and command.
                            await db.CloseConnection();
                        }
                    }
                }
            }

            return true;
        }
    }
}
