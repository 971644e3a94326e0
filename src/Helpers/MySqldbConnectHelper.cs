/*
 * Removes a project's database and its dashboard registration row. It opens the shared connection,
 * runs both statements on one command inside a transaction, and closes the connection afterwards
 * whether or not they succeed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;

namespace Backend.Helpers
{
    public partial class MySqldbConnect : IDisposable, IMySqldbConnect
    {
        public async Task<bool> DropSchemaAsync(string dbName)
        {
            await OpenConnection();
            MySqlCommand cmd = Connection.CreateCommand();
            MySqlTransaction trans = await Connection.BeginTransactionAsync();

            try
            {
                cmd.Connection = Connection;
                cmd.Transaction = trans;
                
                // Doubling each backtick keeps the name inside the quoted identifier, so a`b
                // becomes `a``b`; an identifier cannot be bound as a parameter, so the name is
                // concatenated here.
                cmd.CommandText = "DROP DATABASE IF EXISTS `" + dbName?.Replace("`", "``") + "`";
                await cmd.ExecuteNonQueryAsync();
                        
                // 대시보드 서버 등록정보 삭제
                cmd.CommandText = "DELETE FROM SYSMON.APIRUN_PROJECT WHERE PROJECT_NAME = @projectName";
                cmd.Parameters.AddWithValue("@projectName", dbName);
                _logger.LogInformation("DeleteProjectAsync statement1 : {commandText}", cmd.CommandText);
                await cmd.ExecuteNonQueryAsync();
                   
                await trans.CommitAsync();
            }
            catch (MySqlException ex)
            {
                _logger.LogError("DropSchema Error : {message}", ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace);
                // Only MySqlException is rolled back, logged and rethrown; other exceptions skip
                // this block, though the finally still closes the connection.
                await trans.RollbackAsync();
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            // True is returned only after both statements and the commit complete; failures reach
            // the caller as exceptions.
            return true;
        }
    }
}
