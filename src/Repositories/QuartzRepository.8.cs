/*
 * Stores a file from disk as a blob row in APIRUN_ATTACHMENT, keyed by test id and file name.
 * Inside one transaction it counts the rows that already match, then inserts a new row when there
 * are none or updates the matching rows otherwise. Any failure is logged, rolled back and
 * rethrown, and the connection is closed in every case.
 */
#region

using System;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using Backend.Helpers.Quartz;
using MySql.Data.MySqlClient;

#endregion

namespace Backend.Repositories;

public partial class QuartzRepository : IQuartzRepository
{
    /// <summary>
    /// Returns true only when the write has committed; on any error the exception reaches the
    /// caller instead. realfilePath is the file that is read, while fileName is the name stored in
    /// the row and used for matching.
    /// </summary>
    public async Task<bool> SaveAttachment(string connectionString, string id, string creator, string realfilePath, string fileName)
    {
        _logger.Info("SaveAttachment : Started");

        var rowCount = 0;

        using var dc1 = new MySqlDbConnectForQuartz(connectionString);
        using var command = dc1.Connection.CreateCommand();
        // The command and the transaction share this connection, and the using declarations
        // dispose them in reverse order when the method exits.
        using var transaction = await dc1.Connection.BeginTransactionAsync();
        try
        {
            // Binding the command to the transaction puts the count and the following write in the
            // same transaction.
            command.Connection = dc1.Connection;
            command.Transaction = transaction;

            try
            {
                // The whole file is loaded into memory before any SQL runs, so a missing or
                // unreadable file goes to the catch before anything has been written.
                var fs = new FileStream(realfilePath, FileMode.Open, FileAccess.Read);
                // This length is also stored as FILE_SIZE.
                var numBytes = (uint)fs.Length;
                var mybytearray = new byte[(int)numBytes];
                fs.Read(mybytearray, 0, (int)numBytes);
                fs.Close();

                var statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT " +
                                " WHERE FILE_NAME = @FileName AND TEST_ID = @Test_Id";
                command.CommandText = statement;
                command.Parameters.AddWithValue("@FileName", fileName);
                command.Parameters.AddWithValue("@Test_Id", id);
                _logger.Info($"SaveAttachment statement : {statement}", statement);
                using (DbDataReader reader = await command.ExecuteReaderAsync())
                {
                    // COUNT yields a single row, so rowCount ends up as that count; without a row
                    // it stays 0.
                    if (reader.HasRows)
                    {
                        while (await reader.ReadAsync())
                        {
                            rowCount = Convert.ToInt32(reader["Cnt"].ToString());
                        }

                        await reader.CloseAsync();
                    }
                }

                // The command is reused for the write, so the old parameters are cleared first to
                // keep their names from being added twice.
                command.Parameters.Clear();

                // A count of 0 leads to an insert, and any positive count leads to an update of
                // every row with this test id and file name.
                if (rowCount == 0)
                {
                    // CREATED_DATE and UPDATED_DATE both take the current local time, formatted as
                    // yyyy-MM-dd HH:mm:ss.
                    statement =
                        "INSERT INTO APIRUN_ATTACHMENT" +
                        "(CREATOR,FILE_NAME,FILE_SIZE,FILE,TEST_ID,CREATED_DATE,UPDATED_DATE)" +
                        "VALUES(" +
                        "@Creator,@FileName,@FileSize,@File,@Test_Id,'" +
                        string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "','" +
                        string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                    command.CommandText = statement;
                    command.Parameters.AddWithValue("@Creator", creator);
                    command.Parameters.AddWithValue("@FileName", fileName);
                    command.Parameters.AddWithValue("@FileSize", numBytes);
                    command.Parameters.AddWithValue("@File", mybytearray);
                    command.Parameters.AddWithValue("@Test_Id", id);
                    _logger.Info("SaveAttachment statement : {statement}", statement);
                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();

                    _logger.Info("SaveAttachment : Ended");
                }
                else
                {
                    // CREATED_DATE is left out here, so an update keeps the row's original
                    // creation time.
                    statement = "UPDATE APIRUN_ATTACHMENT SET " +
                                "CREATOR = @Creator, " +
                                "FILE_SIZE = @FileSize, " +
                                "FILE = @File, " +
                                "UPDATED_DATE = @Updated_Date " +
                                "WHERE TEST_ID = @Test_Id AND FILE_NAME = @FileName";

                    command.CommandText = statement;
                    command.Parameters.AddWithValue("@Creator", creator);
                    command.Parameters.AddWithValue("@FileName", fileName);
                    command.Parameters.AddWithValue("@FileSize", numBytes);
                    command.Parameters.AddWithValue("@File", mybytearray);
                    command.Parameters.AddWithValue("@Updated_Date",
                        string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    command.Parameters.AddWithValue("@Test_Id", id);
                    _logger.Info("SaveAttachment statement : {statement}", statement);
                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();
                }
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one, otherwise the outer
                // message with its stack trace.
                _logger.Error($"SaveAttachment Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                await transaction.RollbackAsync();
                throw;
            }
        }
        finally
        {
            // Runs after either commit or rollback, so the connection is closed on both paths.
            await dc1.CloseConnection();
        }

        return true;
    }
}
