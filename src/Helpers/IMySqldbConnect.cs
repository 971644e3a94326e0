/*
 * Declares the MySQL access contract. It exposes a settable MySqlConnection with ProjectName and
 * AdminEnabled, asynchronous create and drop methods keyed by a dbName string, and raw-statement
 * helpers that return a count, a DataTable or rows as string arrays. It also declares listing
 * methods for customers, projects and schemas.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using MySql.Data.MySqlClient;

namespace Backend.Helpers
{
    public interface IMySqldbConnect
    {
        MySqlConnection Connection { get; set; }
        string ProjectName { get; set; }        
        public bool AdminEnabled { get; set; }
        Task CloseConnection();
        Task<int> Count(string statement);
        Task<bool> CreateSchema(string dbName);
        Task<bool> CreateTable(string dbName);
        Task<bool> DropSchema(string dbName);
        Task<bool> DropSchemaAsync(string dbName);
        Task<DataTable> Dt(string statement);
        Task<List<string>> GetActiveProjectList(string customer);
        Task<List<string>> GetCustomerListAsync();
        Task<List<string>> GetProjectList(string customer);
        Task<List<string>> GetSchemaList();

        /// <summary>
        /// Initialize is the only method here that is not asynchronous; every other method returns
        /// a Task that callers must await.
        /// </summary>
        void Initialize();
        Task<int> NonQueryAsync(string statement);
        Task<MySqlConnection> OpenConnection();
        Task<List<string[]>> Select(string statement);
    }
}
