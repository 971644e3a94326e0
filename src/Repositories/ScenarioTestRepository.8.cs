/*
 * Stores a file's bytes as a row in the APIRUN_ATTACHMENT table, matched by file name and scenario
 * test id. Both overloads read the whole file from disk and open the connection held by
 * _dbContext. They start a transaction, count the rows that already match the name and id, and
 * then write inside that transaction. The first overload inserts a new row or updates the matching
 * rows; the second only inserts, and it stores the last segment of the path it is given. A failure
 * is logged, rolled back and rethrown, and the finally block closes the connection whether the
 * write succeeds or fails.
 */
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Data.Common;

namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /// <summary>
        /// Reads the bytes from realfilePath but stores and matches them under fileName, so the two
        /// may differ. Returns true on success; if a step fails, the exception reaches the caller
        /// after the rollback instead of a false result.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName)
        {
            _logger.LogInformation("SaveAttachmentAsync : Started");
            int n = 0;
            // The command and the transaction below are both created from this connection, so it
            // must be open before either is made.
            await _dbContext.OpenConnection();
            using (MySqlCommand? S_Command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction? S_Transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    string? v_Statement = string.Empty;
                    S_Command.Connection = _dbContext.Connection;
                    // Binding the transaction to the command runs the count and the insert or
                    // update inside it, so a rollback undoes them together.
                    S_Command.Transaction = S_Transaction;

                    try
                    {
                        try
                        {
                            // The whole file is loaded into memory before any SQL runs. A missing
                            // or unreadable path throws here and goes to the catch block, which
                            // rolls back a transaction that has written nothing yet.
                            FileStream S_FileStream = new FileStream(realfilePath, FileMode.Open, FileAccess.Read);
                            // filesize sets both the buffer length and the stored FILE_SIZE: a
                            // file of 1,024 bytes gives a buffer of 1,024 elements and a FILE_SIZE
                            // of 1024.
                            uint filesize = (uint)S_FileStream.Length;
                            byte[] largeBuffer = new byte[filesize];
                            S_FileStream.Read(largeBuffer, 0, (int)filesize);
                            S_FileStream.Close();

                            // A COUNT without GROUP BY yields one row, so n ends up as the number
                            // of rows that already match this file name and scenario test id.
                            v_Statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                    " WHERE FILE_NAME = @FileName AND SCENARIO_TEST_ID = @Scenario_Test_Id";

                            S_Command.CommandText = v_Statement;
                            S_Command.Parameters.AddWithValue("@FileName", fileName);
                            S_Command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                            _logger.LogInformation($"SaveAttachment statement : {v_Statement}", v_Statement);
                            // The reader is closed before the next statement runs on this command
                            // and connection.
                            using (var S_Reader = await S_Command.ExecuteReaderAsync())
                            {
                                if (S_Reader.HasRows)
                                {
                                    while (await S_Reader.ReadAsync())
                                    {
                                        // Cnt is converted through its string form. With the
                                        // single row, the loop sets n once.
                                        n = Convert.ToInt32(S_Reader["Cnt"].ToString());
                                    }
                                    await S_Reader.CloseAsync();
                                }
                            }
                            // Clearing the parameters gives the next statement an empty set, so
                            // the same names can be added again.
                            S_Command.Parameters.Clear();

                            // With zero matches a new row is inserted. With one or more matches
                            // every matching row is updated; a count of 2 rewrites both rows with
                            // the new bytes.
                            if (n == 0)
                            {
                                // CREATED_DATE and UPDATED_DATE both take the local time. It is
                                // written into the SQL text as a quoted yyyy-MM-dd HH:mm:ss
                                // literal and is not passed as a parameter.
                                v_Statement = @"INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,SCENARIO_TEST_ID,CREATED_DATE,UPDATED_DATE)" +
                                                @"VALUES(@Creator,@FileName,@FileSize,@File,@Scenario_Test_Id,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "','" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                                S_Command.CommandText = v_Statement;
                                S_Command.Parameters.AddWithValue("@Creator", creator);
                                S_Command.Parameters.AddWithValue("@FileName", fileName);
                                S_Command.Parameters.AddWithValue("@FileSize", filesize);
                                S_Command.Parameters.AddWithValue("@File", largeBuffer);
                                S_Command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                                _logger.LogInformation("SaveAttachment statement : {statement}", v_Statement);
                                await S_Command.ExecuteNonQueryAsync();
                                // The commit runs only after the insert succeeds. An exception
                                // before it leaves the open transaction for the catch block to
                                // roll back.
                                await S_Transaction.CommitAsync();
                                _logger.LogInformation("SaveAttachment : Ended");
                            }
                            else
                            {
                                // The update leaves CREATED_DATE as it is and passes the new
                                // UPDATED_DATE as a formatted string parameter.
                                v_Statement = "UPDATE APIRUN_ATTACHMENT SET CREATOR = @Creator, FILE_SIZE = @FileSize, FILE = @File, UPDATED_DATE = @Updated_Date" +
                                    " WHERE SCENARIO_TEST_ID = @Scenario_Test_Id AND FILE_NAME = @FileName";
                                S_Command.CommandText = v_Statement;
                                S_Command.Parameters.AddWithValue("@Creator", creator);
                                S_Command.Parameters.AddWithValue("@FileName", fileName);
                                S_Command.Parameters.AddWithValue("@FileSize", filesize);
                                S_Command.Parameters.AddWithValue("@File", largeBuffer);
                                S_Command.Parameters.AddWithValue("@Updated_Date", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                                S_Command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                                _logger.LogInformation("SaveAttachment statement : {statement}", v_Statement);
                                await S_Command.ExecuteNonQueryAsync();
                                await S_Transaction.CommitAsync();
                            }
                            v_Statement = null;
                        }
                        catch (Exception mssqlException)
                        {
                            // The log gets the inner exception's message when there is one;
                            // otherwise it gets the outer message followed by its stack trace.
                            _logger.LogError($"SaveAttachmentAsync Error : {(mssqlException.InnerException != null ? mssqlException.InnerException.Message : mssqlException.Message + "\r\n" + mssqlException.StackTrace)}");
                            await S_Transaction.RollbackAsync();
                            // A bare throw keeps the original exception and its stack trace for
                            // the caller.
                            throw;
                        }
                    }
                    finally
                    {
                        // This runs after the commit or after the rollback and rethrow, so the
                        // connection is closed on both paths.
                        await _dbContext.CloseConnection();
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// An insert-only variant where fileName is a path. The file is read from that path, but
        /// only its final segment is stored and matched, so logs/report.txt is saved as report.txt.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
        {
            _logger.LogInformation("SaveAttachmentAsync : Started");
            int n = 0;
            await _dbContext.OpenConnection();
            using (MySqlCommand? S_Command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction? S_Transaction = await _dbContext.Connection.BeginTransactionAsync())
                {
                    string? v_Statement = string.Empty;
                    S_Command.Connection = _dbContext.Connection;
                    S_Command.Transaction = S_Transaction;

                    try
                    {
                        try
                        {
                            FileStream S_FileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                            uint filesize = (uint)S_FileStream.Length;
                            byte[] largeBuffer = new byte[filesize];
                            S_FileStream.Read(largeBuffer, 0, (int)filesize);
                            S_FileStream.Close();
                            // FileInfo.Name drops the directory part of the path. That short name
                            // is used for both the duplicate check and the stored FILE_NAME.
                            FileInfo fileInfo = new FileInfo(fileName);

                            v_Statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                    " WHERE FILE_NAME = @FileName AND SCENARIO_TEST_ID = @Scenario_Test_Id";

                            S_Command.CommandText = v_Statement;
                            S_Command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                            S_Command.Parameters.AddWithValue("@Scenario_Test_Id", id);
                            _logger.LogInformation($"SaveAttachmentAsync statement : {v_Statement}", v_Statement);
                            using (var S_Reader = await S_Command.ExecuteReaderAsync())
                            {
                                if (S_Reader.HasRows)
                                {
                                    while (await S_Reader.ReadAsync())
                                    {
                                        n = Convert.ToInt32(S_Reader["Cnt"].ToString());
                                    }
                                    await S_Reader.CloseAsync();
                                }
                            }
                            S_Command.Parameters.Clear();

                            // Only a count of zero writes anything. When a matching row already
                            // exists, nothing is written or committed, and the method still
                            // returns true.
                            if (n == 0)
                            {
                                // Only CREATED_DATE gets a timestamp here, as a local-time literal
                                // inside the SQL text; UPDATED_DATE is not in the column list.
                                v_Statement = @"INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,SCENARIO_TEST_ID,CREATED_DATE)" +
                                                @"VALUES(@Creator,@FileName,@FileSize,@File,@Scenario_Test_Id,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                                S_Command.CommandText = v_Statement;
                                S_Command.Parameters.AddWithValue("@Creator", creator);
                                S_Command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                                S_Command.Parameters.AddWithValue("@FileSize", filesize);
                                S_Command.Parameters.AddWithValue("@File", largeBuffer);
                                S_Command.Parameters.AddWithValue("@Scenario_Test_Id", id);

                                _logger.LogInformation("SaveAttachmentAsync statement : {statement}", v_Statement);
                                await S_Command.ExecuteNonQueryAsync();
                                await S_Transaction.CommitAsync();
                                _logger.LogInformation("SaveAttachmentAsync : Ended");
                            }
                            v_Statement = null;
                        }
                        catch (Exception mssqlException)
                        {
                            _logger.LogError($"SaveAttachmentAsync Error : {(mssqlException.InnerException != null ? mssqlException.InnerException.Message : mssqlException.Message + "\r\n" + mssqlException.StackTrace)}");
                            await S_Transaction.RollbackAsync();
                            throw;
                        }
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }

                    // This line is reached only when no exception escaped the inner try, because
                    // the catch block always rethrows.
                    return true;
                }
            }
        }
    }
}
