/*
 * Updates one scenario test's status, result and timestamps, then recomputes a shared status over
 * every row in the same test scenario and writes it to all of those rows. All three statements run
 * on one command inside one transaction, which is committed only after the last update. On any
 * error the transaction is rolled back and the exception is rethrown. The connection is closed in
 * every case.
 */
using System.Data.Common;
using Backend.Helpers;
using MySql.Data.MySqlClient;

namespace Backend.Repositories;

public partial class ScenarioTestRepository : IScenarioTestRepository
{
    public async Task<bool> SaveScenarioTestStatusAsync(string id, string testStatus, string testResult)
    {
        _logger.LogInformation("SaveScenarioTestStatusAsync : Started");
        // The command and the transaction are both created from the connection opened here, so
        // this call must come before them.
        await _dbContext.OpenConnection();
        using var cmd = _dbContext.Connection!.CreateCommand();
        using MySqlTransaction myTrans = await _dbContext.Connection!.BeginTransactionAsync();
        cmd.Connection = _dbContext.Connection;
        // Each of the three statements below runs on this command, so all of them join this
        // transaction.
        cmd.Transaction = myTrans;

        try
        {
            try
            {
                var statement =
                    @"UPDATE APIRUN_SCENARIO_TEST SET " +
                    "status = @status " +
                    ",execdate = @execdate " +
                    ",testresult = @testresult " +
                    ",UPDATED_DATE = @updatedDate " +
                    "WHERE SCENARIO_TEST_ID = @id";

                cmd.CommandText = statement;
                cmd.Parameters.AddWithValue("@status", testStatus);
                // Both timestamps are the local clock formatted as text, so execdate and
                // UPDATED_DATE get the same second unless the clock ticks between the two calls.
                cmd.Parameters.AddWithValue("@execdate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                cmd.Parameters.AddWithValue("@testresult", testResult);
                cmd.Parameters.AddWithValue("@updatedDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                cmd.Parameters.AddWithValue("@id", id);
                _logger.LogInformation("SaveScenarioTestStatusAsync statement : {statement}", statement);
                await cmd.ExecuteNonQueryAsync();

                // Parameters are never cleared, so this query reuses the @id bound above. It reads
                // the row just updated together with all other rows of its scenario.
                statement =
                    "SELECT status,  testscenario  " +
                    "FROM APIRUN_SCENARIO_TEST  " +
                    "WHERE testscenario = " +
                    "(SELECT testscenario FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id)";
                cmd.CommandText = statement;

                _logger.LogInformation("SaveScenarioTestStatusAsync statement : " + cmd.CommandText);

                // ok counts successful rows, or becomes -1 on the first failed row. no counts the
                // rows read.
                var ok = 0;
                var no = 0;
                var tsResult = String.Empty;
                var ts = String.Empty;
                using (DbDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ts = reader["testscenario"].ToString()!;

                            // The first row equal to TestStatus.실패 stops the loop. The rows after
                            // it are not counted, and the result is 실패 whatever came before.
                            if (reader["status"].ToString() == Util.TestStatus.실패.ToString())
                            {
                                ok = -1;
                                break;
                            }
                            else if (reader["status"].ToString() == Util.TestStatus.미수행.ToString())
                                ok = ok;
                            else if (reader["status"].ToString() == Util.TestStatus.제외.ToString())
                                ok = ok;
                            else if (reader["status"].ToString() == Util.TestStatus.성공.ToString())
                                ok += 1;

                            // A status matching none of the four branches still counts here, so it
                            // keeps the scenario from reaching 성공.
                            no += 1;
                        }
                        reader.Close();
                    }
                }


                // Example with three rows: two 성공 and one 제외 give ok=2, no=3, which becomes "수행중".
                // Three 성공 rows give ok=3=no, which becomes 성공. With no rows, ok stays 0 and the
                // result is 미수행.
                if (ok == 0)
                {
                    tsResult = Util.TestStatus.미수행.ToString();
                }
                else if (ok == -1)
                {
                    tsResult = Util.TestStatus.실패.ToString();
                }
                else if (ok > 0 && ok < no)
                {
                    tsResult = "수행중";
                }
                else if (ok > 0 && ok == no)
                {
                    tsResult = Util.TestStatus.성공.ToString();
                }

                statement = @"UPDATE APIRUN_SCENARIO_TEST SET " +
                    "ts_status = @tsStatus " +
                    "WHERE testscenario = @testscenario";

                cmd.CommandText = statement;
                // The earlier parameters remain bound and unused. The update reaches every row
                // whose testscenario equals the value read from the last row seen.
                cmd.Parameters.AddWithValue("@tsStatus", tsResult);
                cmd.Parameters.AddWithValue("@testscenario", ts);

                _logger.LogInformation("SaveScenarioTestStatusAsync statement : {statement}", statement);

                await cmd.ExecuteNonQueryAsync();

                await myTrans.CommitAsync();

                _logger.LogInformation("SaveScenarioTestStatusAsync : Ended");

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveScenarioTestStatusAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // The error is logged and the transaction rolled back before the exception goes to
                // the caller, so no partial update is kept.
                await myTrans.RollbackAsync();
                throw;
            }
        }
        finally
        {
            // This runs after the commit, the return or the rethrow.
            await _dbContext.CloseConnection();
        }
    }
}
