/*
 * Deletes scenario-test data and attachments from MySQL tables. Each method opens the shared
 * connection held by _dbContext, creates one command and starts a transaction. It then runs one or
 * more parameterized DELETE statements through that same command, changing only CommandText
 * between them, and commits. On any failure it logs the error, rolls back and rethrows the
 * original exception, so true is returned only when every statement succeeded. The connection is
 * closed in a finally block and the command is disposed in an outer one.
 */
using System;
using MySql.Data.MySqlClient;
using NLog;
using Microsoft.Extensions.Logging;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mscc.GenerativeAI;
using OpenAI.Chat;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /// <summary>
        /// Removes one scenario test and its related performance, REST builder and tuning rows in a
        /// single transaction, keyed by the scenario test id.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            _logger.LogInformation("DeleteAsync : Started");
            await _dbContext.OpenConnection();
            MySqlCommand command = _dbContext.Connection.CreateCommand();
            try
            {
                using (var tran = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = tran;
                    try
                    {
                        // The parameter is added once and reused by all four statements, since
                        // only CommandText changes between executions.
                        command.Parameters.AddWithValue("@id", id);

                        // This delete must run first because its subquery reads
                        // APIRUN_SCENARIO_TEST. If the scenario row were removed before it, the
                        // subquery would match nothing and the performance rows would stay. If the
                        // subquery yields more than one row, MySQL raises an error and the whole
                        // transaction rolls back.
                        command.CommandText
                           = "DELETE FROM APIRUN_PERF_DATA WHERE svcid = (SELECT testcase FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id)";
                        _logger.LogInformation("DeleteAsync statement4 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText

                            = "DELETE FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id";
                        _logger.LogInformation("DeleteAsync statement: " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText
                           = "DELETE FROM APIRUN_REST_BUILDER WHERE SCENARIO_TEST_ID = @id";
                        _logger.LogInformation("DeleteAsync statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText
                           = "DELETE FROM APIRUN_TUNING WHERE SCENARIO_TEST_ID = @id";
                        _logger.LogInformation("DeleteAsync statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();
                        // Commit happens only after all four deletes succeed, so a failure partway
                        // leaves every table unchanged.
                        await tran.CommitAsync();
                        _logger.LogInformation("DeleteAsync : Ended");



                    }
                    catch (Exception ex)
                    {
                        // Because ?? binds looser than +, an exception with an inner exception
                        // logs only the inner message. One without an inner exception logs its own
                        // message followed by its stack trace.
                        _logger.LogError("DeleteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        await tran.RollbackAsync();
                        // Rethrows the caught exception with its original stack trace, so the
                        // return true below is not reached on failure.
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                    finally
                    {
                        // Closes the shared connection on both success and failure, before the
                        // using block disposes the transaction.
                        await _dbContext.CloseConnection();
                    }

                    return true;
                }
            }
            finally
            {
                // The outer finally disposes the command even when BeginTransactionAsync throws
                // before the inner try is entered.
                command.Dispose();

            }
        }

        /// <summary>
        /// Deletes a single attachment row by id inside a transaction. When no row matches, the
        /// delete affects zero rows, still commits and the method returns true.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string attachmentId)
        {
            _logger.LogInformation("DeleteAttachmentAsync : Started");
            await _dbContext.OpenConnection();
            MySqlCommand command = _dbContext.Connection.CreateCommand();
            try
            {
                using (var tran = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = tran;
                    try
                    {
                        command.CommandText

                                = "DELETE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @attachmentId ";
                        // The parameter can be added after CommandText is set, because values are
                        // bound only when the command executes.
                        command.Parameters.AddWithValue("@attachmentId", attachmentId);

                        _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();
                        // Commits the single delete; any exception from it is handled by the
                        // rollback-and-rethrow path below.
                        await tran.CommitAsync();
                        _logger.LogInformation("DeleteAttachmentAsync : Ended");



                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        await tran.RollbackAsync();
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }

                    return true;
                }
            }
            finally
            {
                command.Dispose();

            }
        }


        /// <summary>
        /// Deletes every row matching both testType and cycle from the scenario test, REST builder
        /// and tuning tables in one transaction. Unlike DeleteAsync, APIRUN_PERF_DATA is not
        /// touched here.
        /// </summary>
        public async Task<bool> DeleteScenarioTestByCycleAsync(string testType, string cycle)
        {
            _logger.LogInformation("DeleteScenarioTestByCycleAsync : Started");
            await _dbContext.OpenConnection();
            MySqlCommand command = _dbContext.Connection.CreateCommand();
            try
            {
                using (var tran = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = tran;
                    try
                    {
                        // Both parameters are bound once and shared by all three statements, which
                        // use the same column names for the filter.
                        command.Parameters.AddWithValue("@testType", testType);
                        command.Parameters.AddWithValue("@cycle", cycle);

                        command.CommandText
                            = @"DELETE FROM APIRUN_SCENARIO_TEST WHERE TESTTYPE=@testType AND CYCLE_NUMBER=@cycle";
                        _logger.LogInformation("DeleteScenarioTestByCycleAsync statement1: " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText
                           = @"DELETE FROM APIRUN_REST_BUILDER WHERE TESTTYPE=@testType AND CYCLE_NUMBER=@cycle";
                        _logger.LogInformation("DeleteScenarioTestByCycleAsync statement2 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        command.CommandText
                           = @"DELETE FROM APIRUN_TUNING WHERE TESTTYPE=@testType AND CYCLE_NUMBER=@cycle";
                        _logger.LogInformation("DeleteScenarioTestByCycleAsync statement3 : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();
                        // Commits only after all three deletes complete, so rows for the cycle are
                        // removed from all three tables or from none.
                        await tran.CommitAsync();
                        _logger.LogInformation("DeleteScenarioTestByCycleAsync : Ended");


                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteScenarioTestByCycleAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        await tran.RollbackAsync();
                        // Rethrows the original exception after rollback, so callers see the real
                        // failure rather than a false result.
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }

                    return true;
                }
            }
            finally
            {
                // Disposes the command in every case, including when opening the transaction
                // fails.
                command.Dispose();

            }
        }


    }
}
