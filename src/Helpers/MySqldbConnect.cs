/*
 * Wraps MySQL access for the backend. Each query method builds a fresh connection through
 * Initialize, opens it, runs its SQL and closes it in a finally block. The connection string comes
 * from IUserOption, keyed by ProjectName when that is set, or else by the "projectName" item of
 * the current HTTP request. Schema methods create or drop a database and rebuild a fixed set of
 * tables with seed rows, while the helpers run caller-supplied SQL and return a DataTable, string
 * rows, an affected-row count or a scalar count. Every method works on the shared Connection
 * field, so calls on one instance should be awaited one after another.
 */
using Backend.Helpers.Exceptions;
using Backend.Models.SystemDTO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Backend.Helpers
{
    public partial class MySqldbConnect : IDisposable, IMySqldbConnect
    {
        private readonly ILogger<MySqldbConnect> _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUserOption _uOptions;
        /// <summary>
        /// Replaced by a new MySqlConnection on every Initialize call and closed by
        /// CloseConnection. It holds whichever connection the most recent call built.
        /// </summary>
        public MySqlConnection Connection { get; set; }
        /// <summary>
        /// When non-empty, Initialize uses this name ahead of the HTTP request's project item. Set
        /// it before calling any method outside a request, where HttpContext is null.
        /// </summary>
        public string ProjectName { get; set; }
        public bool AdminEnabled { get; set; }
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call returns at once.
        /// </summary>
        private bool IsDisposed = false;
        /// <summary>
        /// Only stores the injected services. No connection exists until a method calls
        /// OpenConnection.
        /// </summary>
        public MySqldbConnect(
            IHttpContextAccessor httpContextAccessor,
            IUserOption uOptions,
            ILogger<MySqldbConnect> logger)
        {
            _uOptions = uOptions;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
        }

        /// <summary>
        /// Replaces Connection with a new, unopened MySqlConnection built from the settings for the
        /// current project. The name comes from ProjectName first, then from
        /// HttpContext.Items["projectName"]. With neither, Connection is set to null and a
        /// BizException is thrown, logged and rethrown.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (!string.IsNullOrEmpty(ProjectName))
                {
                    string? conStr = _uOptions.GetConnectionSettings(ProjectName);
                    Connection = new MySqlConnection(conStr);
                }
                else if (string.IsNullOrEmpty(ProjectName) && _httpContextAccessor.HttpContext != null)
                {
                    // If the request carries no "projectName" item, calling ToString on null
                    // throws a NullReferenceException, which the catch below logs and rethrows.
                    string? conStr = _uOptions.GetConnectionSettings(_httpContextAccessor.HttpContext.Items["projectName"].ToString());
                    Connection = new MySqlConnection(conStr);
                }
                else
                {
                    Connection = null;
                    throw new BizException("Connection 정보가 없습니다.");
                }
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one, or else the message
                // plus the stack trace. Every catch in this class logs the same way.
                _logger.LogError("Initialize Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
        }
        /// <summary>
        /// Runs Initialize on every call, so it always opens a newly built connection rather than
        /// reusing the last one. The open connection is stored in Connection and also returned, and
        /// callers that use it directly must call CloseConnection themselves.
        /// </summary>
        public async Task<MySqlConnection> OpenConnection()
        {

            try
            {
                Initialize();
                if (Connection.State != System.Data.ConnectionState.Open)
                {
                    await Connection.OpenAsync();
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught here. Errors raised inside Initialize were already
                // logged there and pass through unchanged.
                _logger.LogError("OpenConnection Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            return Connection;
        }

        /// <summary>
        /// Closes whatever Connection currently holds and does nothing when it is null, for example
        /// after Initialize found no project name.
        /// </summary>
        public async Task CloseConnection()
        {
            try
            {
                if (Connection != null)
                    await Connection.CloseAsync();
            }
            catch (MySqlException ex)
            {
                _logger.LogError("CloseConnection Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
        }
        /// <summary>
        /// Drops the named database if it exists and returns true. On a MySqlException it logs,
        /// rolls back and rethrows, and the finally block closes the connection in either case.
        /// </summary>
        public async Task<bool> DropSchema(string dbName)
        {
            await OpenConnection();
            MySqlCommand command = Connection.CreateCommand();
            MySqlTransaction transaction = await Connection.BeginTransactionAsync();
            try
            {
                command.Connection = Connection;
                command.Transaction = transaction;

                // Backticks inside the name are doubled so it stays one quoted identifier: my`db
                // becomes `my``db`. A null name leaves nothing between the backticks.
                command.CommandText = "DROP DATABASE IF EXISTS `" + dbName?.Replace("`", "``") + "`";
                await command.ExecuteNonQueryAsync();

                await transaction.CommitAsync();
                return true;
            }
            catch (MySqlException ex)
            {
                _logger.LogError("CreateSchema Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        /// <summary>
        /// Follows the same flow as DropSchema but with CREATE DATABASE IF NOT EXISTS, so an
        /// existing database is left untouched and the call still returns true.
        /// </summary>
        public async Task<bool> CreateSchema(string dbName)
        {
            await OpenConnection();
            MySqlCommand command = Connection.CreateCommand();
            MySqlTransaction transaction = await Connection.BeginTransactionAsync();
            try
            {
                command.Connection = Connection;
                command.Transaction = transaction;

                command.CommandText = "CREATE DATABASE IF NOT EXISTS `" + dbName?.Replace("`", "``") + "`";
                await command.ExecuteNonQueryAsync();

                await transaction.CommitAsync();
                return true;
            }
            catch (MySqlException ex)
            {
                _logger.LogError("CreateSchema Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        /// <summary>
        /// Rebuilds the application tables inside dbName. Each table is dropped if present, created
        /// and then given its primary key, after which seed rows are added and the transaction is
        /// committed. Rows already in these tables are lost. One command object carries the
        /// transaction and is reused for every statement.
        /// </summary>
        public async Task<bool> CreateTable(string dbName)
        {
            await OpenConnection();
            MySqlCommand command = Connection.CreateCommand();
            MySqlTransaction transaction = await Connection.BeginTransactionAsync();
            try
            {
                command.Connection = Connection;
                command.Transaction = transaction;
                // Switches the session's default database so that the unqualified table names
                // below resolve inside dbName. The name is escaped the same way as in DropSchema.
                command.CommandText = "use `" + dbName?.Replace("`", "``") + "`";
                await command.ExecuteNonQueryAsync();

                // Turns off foreign key checks for this session so that foreign keys pointing at
                // these tables do not block the drops and re-creates that follow.
                command.CommandText = "SET FOREIGN_KEY_CHECKS = 0";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_CONSUMER";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "CREATE TABLE APIRUN_CONSUMER(CONSUMER_USERNAME varchar(255) NOT NULL, CONSUMER_PASSWORD varchar(255) NOT NULL, CONSUMER_FIRST_NAME varchar(255) NOT NULL, CONSUMER_LAST_NAME varchar(255) NOT NULL, CONSUMER_EMAIL varchar(255) NOT NULL, CONSUMER_ROLE varchar(100) NOT NULL, CONSUMER_INITIAL_PASSWORD INT NOT NULL, CONSUMER_RESET_PASSWORD_AT DATETIME DEFAULT NULL, CONSUMER_LOCKED_AT DATETIME DEFAULT NULL, CONSUMER_CREATED_AT DATETIME DEFAULT CURRENT_TIMESTAMP, CONSUMER_UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP)";
                await command.ExecuteNonQueryAsync();

                // With the primary key on CONSUMER_USERNAME, each user name can appear only once.
                command.CommandText = "ALTER TABLE APIRUN_CONSUMER ADD CONSTRAINT PK_CONSUMER_USERNAME PRIMARY KEY (CONSUMER_USERNAME)";
                await command.ExecuteNonQueryAsync();

                // Seeds one account with role SuperAdmin and CONSUMER_INITIAL_PASSWORD set to 1.
                // The columns it leaves out take their defaults, so CONSUMER_CREATED_AT is filled
                // from CURRENT_TIMESTAMP.
                command.CommandText = "INSERT INTO APIRUN_CONSUMER(CONSUMER_USERNAME,CONSUMER_PASSWORD,CONSUMER_FIRST_NAME,CONSUMER_LAST_NAME,CONSUMER_EMAIL, CONSUMER_INITIAL_PASSWORD, CONSUMER_ROLE) VALUES ('INTERP', 'INTERP', 'Interp', 'Owner', 'admin@mail.example', 1, 'SuperAdmin')";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_CONSUMER_HISTORY";
                await command.ExecuteNonQueryAsync();

                // Has the same columns as APIRUN_CONSUMER, except that CONSUMER_CREATED_AT has no
                // timestamp default, so a copied row keeps the value given on insert. Its key is
                // also the user name, which allows one history row per user.
                command.CommandText = "CREATE TABLE APIRUN_CONSUMER_HISTORY(CONSUMER_USERNAME varchar(255) NOT NULL, CONSUMER_PASSWORD varchar(255) NOT NULL, CONSUMER_FIRST_NAME varchar(255) NOT NULL, CONSUMER_LAST_NAME varchar(255) NOT NULL, CONSUMER_EMAIL varchar(255) NOT NULL, CONSUMER_ROLE varchar(100) NOT NULL, CONSUMER_INITIAL_PASSWORD INT NOT NULL, CONSUMER_RESET_PASSWORD_AT DATETIME DEFAULT NULL, CONSUMER_LOCKED_AT DATETIME DEFAULT NULL, CONSUMER_CREATED_AT DATETIME DEFAULT NULL, CONSUMER_UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP )";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_CONSUMER_HISTORY ADD CONSTRAINT PK_CONSUMER_HISTORY PRIMARY KEY (CONSUMER_USERNAME)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_DATASET_PROPERTY";
                await command.ExecuteNonQueryAsync();

                // An AUTO_INCREMENT column must be indexed when the table is created, so
                // IDX_DATASET_PROPERTY_ID lets this CREATE succeed before the primary key is added
                // below.
                command.CommandText = "CREATE TABLE APIRUN_DATASET_PROPERTY (DATASET_PROPERTY_ID INT NOT NULL AUTO_INCREMENT, FEATURE_ID INT NOT NULL, DATASET_NAME varchar(255) NOT NULL, DATASET_PROPERTY_GROUP varchar(255) NOT NULL, DATASET_PROPERTY_START INT NOT NULL, DATASET_PROPERTY_END INT NOT NULL, DATASET_PROPERTY_IGNORE_CASE char(1) NOT NULL DEFAULT 'N', INDEX IDX_FEATURE_ID (FEATURE_ID), INDEX IDX_DATASET_PROPERTY_ID (DATASET_PROPERTY_ID))";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_DATASET_PROPERTY ADD CONSTRAINT PK_DATASET_PROPERTY_ID PRIMARY KEY (DATASET_PROPERTY_ID)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_DATASET";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "CREATE TABLE APIRUN_DATASET(DATASET_NAME varchar(255) NOT NULL, FEATURE_ID INT NOT NULL, DATASET_KEY_COLUMN varchar(255) DEFAULT NULL, DATASET_GROUP_COLUMN varchar(255) DEFAULT NULL, DATASET_CREATED_AT DATETIME DEFAULT CURRENT_TIMESTAMP, DATASET_UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_DATASET ADD CONSTRAINT PK_DATASET_NAME PRIMARY KEY (DATASET_NAME)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_PROJECT";
                await command.ExecuteNonQueryAsync();

                // ACTIVE defaults to 'Y'. GetCustomerListAsync and GetActiveProjectList read only
                // rows with ACTIVE = 'Y', and they query the SYSMON schema, not dbName.
                command.CommandText = "CREATE TABLE APIRUN_PROJECT(PROJECT_NAME VARCHAR(255) NOT NULL, CUSTOMER VARCHAR(255) NOT NULL, ACTIVE CHAR(1) NOT NULL DEFAULT 'Y', CREATED_AT DATETIME DEFAULT CURRENT_TIMESTAMP, UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_PROJECT ADD CONSTRAINT PK_PROJECT_NAME PRIMARY KEY (PROJECT_NAME)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_MAIL_CONFIG";
                await command.ExecuteNonQueryAsync();

                // ACTIVE defaults to 'N' here. The key added below is MAIL_SERVER, so there can be
                // one row per server.
                command.CommandText = "CREATE TABLE APIRUN_MAIL_CONFIG(MAIL_SERVER varchar(255) NOT NULL, MAIL_SERVER_PORT INT NOT NULL, MAIL_USERNAME varchar(255) NOT NULL, MAIL_PASSWORD varchar(255) NOT NULL, ALERT_SENDER_NAME varchar(255) NOT NULL, ALERT_SENDER_EMAIL varchar(255) NOT NULL, ACTIVE CHAR(1) DEFAULT 'N', CREATED_AT DATETIME DEFAULT CURRENT_TIMESTAMP, UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_MAIL_CONFIG ADD CONSTRAINT PK_MAIL_CONFIG PRIMARY KEY (MAIL_SERVER)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_ALERT_SETTING";
                await command.ExecuteNonQueryAsync();

                // Apart from the timestamps, ALERT_HOST_LIST is the only nullable column.
                // GetAlertSettingAsync adds it to its SELECT only when hostListEnabled is true.
                command.CommandText = "CREATE TABLE APIRUN_ALERT_SETTING (ALERT_TYPE varchar(255) NOT NULL,ALERT_NAME varchar(255) NOT NULL,ALERT_MESSAGE1 varchar(255) NOT NULL,ALERT_MESSAGE2 varchar(255) NOT NULL,ALERT_MESSAGE3 varchar(255) NOT NULL,ALERT_ENABLED char(1) NOT NULL DEFAULT 'N',ALERT_DURATION INT NOT NULL,ALERT_WARNING INT NOT NULL,ALERT_CRITICAL INT NOT NULL,ALERT_HOST_LIST varchar(255) NULL,CREATED_AT DATETIME DEFAULT CURRENT_TIMESTAMP,UPDATED_AT DATETIME DEFAULT NULL ON UPDATE CURRENT_TIMESTAMP)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "ALTER TABLE APIRUN_ALERT_SETTING ADD CONSTRAINT PK_ALERT_TYPE PRIMARY KEY (ALERT_TYPE)";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "DROP TABLE IF EXISTS APIRUN_ALERT_MAIL_RECIPIENTS";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "CREATE TABLE APIRUN_ALERT_MAIL_RECIPIENTS (MAIL_RECIPIENT_USERNAME varchar(255) NOT NULL, PRIMARY KEY (MAIL_RECIPIENT_USERNAME))";
                await command.ExecuteNonQueryAsync();

                // The tables the repositories use beside the ones above (src/Schema, copied beside the binary).
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema", "project.sql"));
                // The whole file is sent as one command text, so it may hold several statements.
                // It runs on the same transaction and after the USE above, so its tables land in
                // dbName. A missing file throws an I/O exception that the MySqlException catch
                // below does not handle; it propagates after the finally block closes the
                // connection.
                await command.ExecuteNonQueryAsync();

                // Reads the alert rows through GetAlertSettingAsync, which runs its own SELECT
                // through OpenConnection and Dt instead of using this command. Host lists are not
                // requested.
                List<AlertSetting> alertList = await GetAlertSettingAsync(false);
                
                foreach (var alert in alertList)
                {
                    int? duration, warning, critical;
                    // Only an exact "Y" gives duration 30, warning 30 and critical 60. Any other
                    // value, including the empty string a NULL column produces, leaves all three
                    // null.
                    if (alert.AlertEnabled == "Y")
                    {
                        duration = 30;
                        warning = 30;
                        critical = 60;
                    }
                    else
                    {
                        duration = null;
                        warning = null;
                        critical = null;
                    }
                    // INSERT IGNORE leaves any row that already has the same ALERT_TYPE as it is.
                    // A duplicate type in the list, or one already in the table, is skipped
                    // instead of stopping the loop.
                    command.CommandText = "INSERT IGNORE INTO APIRUN_ALERT_SETTING (ALERT_TYPE,ALERT_NAME,ALERT_MESSAGE1,ALERT_MESSAGE2,ALERT_MESSAGE3,ALERT_ENABLED,ALERT_DURATION,ALERT_WARNING,ALERT_CRITICAL) VALUES (@alertType,@alertName,@alertMessage1,@alertMessage2,@alertMessage3,@alertEnabled,@duration,@warning,@critical)";
                    // The same command is reused on each pass, so the previous parameters must be
                    // cleared first; otherwise AddWithValue would try to add a second parameter
                    // with the same name.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@alertType", alert.AlertType ?? string.Empty);
                    command.Parameters.AddWithValue("@alertName", alert.AlertName ?? string.Empty);
                    command.Parameters.AddWithValue("@alertMessage1", alert.AlertMessage1 ?? string.Empty);
                    command.Parameters.AddWithValue("@alertMessage2", alert.AlertMessage2 ?? string.Empty);
                    command.Parameters.AddWithValue("@alertMessage3", alert.AlertMessage3 ?? string.Empty);
                    command.Parameters.AddWithValue("@alertEnabled", alert.AlertEnabled ?? string.Empty);
                    // The cast to object lets ?? choose between a boxed int and DBNull.Value,
                    // which is sent as SQL NULL.
                    command.Parameters.AddWithValue("@duration", (object?)duration ?? DBNull.Value);
                    command.Parameters.AddWithValue("@warning", (object?)warning ?? DBNull.Value);
                    command.Parameters.AddWithValue("@critical", (object?)critical ?? DBNull.Value);
                    await command.ExecuteNonQueryAsync();
                }

                // Commits only after every statement and every alert insert has run. A
                // MySqlException anywhere above goes to the rollback in the catch instead.
                await transaction.CommitAsync();
                return true;
            }
            catch (MySqlException ex)
            {
                _logger.LogError("CreateSchema Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        /// <summary>
        /// Returns the server's VERSION() string, or an empty string if the query yields no row. If
        /// there were several rows, the last one would win.
        /// </summary>
        public async Task<string> GetVersionAsync()
        {
            _logger.LogInformation($"GetVersion : Started");
            string version = string.Empty;
            await OpenConnection();
            try
            {
                MySqlCommand command = Connection.CreateCommand();
                command.CommandText = "SELECT VERSION() AS version";
                _logger.LogInformation("GetVersion statement :{commandText}", command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    version = mdr["version"].ToString();
                }
                await mdr.CloseAsync();
                _logger.LogInformation($"GetVersion : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.LogError("GetVersion Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return version;
        }
        /// <summary>
        /// Lists each database that owns at least one table column, leaving out the MySQL system
        /// schemas, the sakila and world sample schemas, and sysmon. A database with no tables does
        /// not appear, because INFORMATION_SCHEMA.COLUMNS has no rows for it.
        /// </summary>
        public async Task<List<string>> GetSchemaList()
        {
            _logger.LogInformation($"GetSchemaList : Started");
            List<string> projectList = new();
            await OpenConnection();
            try
            {
                MySqlCommand command = Connection.CreateCommand();
                command.CommandText = "SELECT DISTINCT TABLE_SCHEMA FROM  INFORMATION_SCHEMA.COLUMNS  WHERE TABLE_SCHEMA NOT IN ('performance_schema', 'mysql','information_schema','sakila', 'sys','world', 'sysmon') GROUP BY TABLE_SCHEMA";
                _logger.LogInformation("SchemaList statement :{commandText}", command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    projectList.Add(mdr["TABLE_SCHEMA"].ToString());
                }
                await mdr.CloseAsync();
                _logger.LogInformation($"GetSchemaList : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.LogError("GetSchemaList Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return projectList;
        }
        /// <summary>
        /// Returns each distinct CUSTOMER that has at least one active project. The table is
        /// qualified with SYSMON, so the result does not depend on the default database in the
        /// connection string.
        /// </summary>
        public async Task<List<string>> GetCustomerListAsync()
        {
            _logger.LogInformation($"GetCustomerList : Started");
            List<string> customerList = new();
            await OpenConnection();
            try
            {
                MySqlCommand command = Connection.CreateCommand();
                command.CommandText = "SELECT DISTINCT CUSTOMER AS CUSTOMER FROM SYSMON.APIRUN_PROJECT  WHERE ACTIVE = 'Y'";
                _logger.LogInformation("GetCustomerList statement :{commandText}", command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    customerList.Add(mdr["CUSTOMER"].ToString());
                }
                await mdr.CloseAsync();
                _logger.LogInformation($"GetCustomerList : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.LogError("GetProjectList Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return customerList;
        }
        public async Task<List<string>> GetProjectList(string customer)
        {
            _logger.LogInformation($"GetProjectList : Started");
            List<string> projectList = new();
            await OpenConnection();
            try
            {
                MySqlCommand command = Connection.CreateCommand();
                command.CommandText = "SELECT PROJECT_NAME FROM SYSMON.APIRUN_PROJECT ";
                if (!string.IsNullOrEmpty(customer))
                {
                    command.CommandText += " WHERE CUSTOMER = @customer";
                    command.Parameters.AddWithValue("@customer", customer);
                }
                _logger.LogInformation("GetProjectList statement :{commandText}", command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    projectList.Add(mdr["PROJECT_NAME"].ToString());
                }
                await mdr.CloseAsync();
                _logger.LogInformation($"GetProjectList : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.LogError("GetProjectList Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return projectList;
        }
        public async Task<List<string>> GetActiveProjectList(string customer)
        {
            _logger.LogInformation($"GetActiveProjectList : Started");
            List<string> projectList = new();
            await OpenConnection();
            try
            {
                MySqlCommand command = Connection.CreateCommand();
                command.CommandText = "SELECT PROJECT_NAME FROM SYSMON.APIRUN_PROJECT  WHERE ACTIVE = 'Y'";
                if (!string.IsNullOrEmpty(customer))
                {
                    command.CommandText += " AND CUSTOMER = @customer";
                    command.Parameters.AddWithValue("@customer", customer);
                }
                _logger.LogInformation("GetActiveProjectList statement :{commandText}", command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    projectList.Add(mdr["PROJECT_NAME"].ToString());
                }
                await mdr.CloseAsync();
                _logger.LogInformation($"GetActiveProjectList : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.LogError("GetActiveProjectList Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return projectList;
        }
        //查
        public async Task<DataTable> Dt(string statement)
        {
            // Runs the caller's SQL text as given through a MySqlDataAdapter and returns the
            // filled table. The connection is closed in finally, but the returned DataTable stays
            // usable; GetAlertSettingAsync disposes it with using.
            DataTable dt = new DataTable();
            await OpenConnection();
            MySqlDataAdapter da = new (statement, Connection);

            try
            {
                dt.Reset();
                await da.FillAsync(dt);
                return dt;
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this catch logs every exception type, not only
                // MySqlException.
                _logger.LogError("Dt Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        //增, 刪, 改
        public async Task<int> NonQueryAsync(string statement)
        {
            // Executes the caller's statement as given and returns the affected-row count the
            // server reports. The finally block closes the connection before the using block
            // disposes the command.
            await OpenConnection();
            using (MySqlCommand cmd = new (statement, Connection))
            {
                try
                {
                    int rc = await cmd.ExecuteNonQueryAsync();
                    return rc;
                }
                catch (MySqlException ex)
                {
                    _logger.LogError("NonQueryAsync Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
        }
        /// <summary>
        /// Returns each row as an array of strings in column order. NULL values become empty
        /// strings through DBNull.ToString, so a row (7, NULL, 'x') becomes ["7", "", "x"]. An
        /// empty result gives an empty list.
        /// </summary>
        public async Task<List<string[]>> Select(string statement)
        {
            List<string[]> list = new();
            await OpenConnection();
            using (MySqlCommand cmd = new (statement, Connection))
            {
                try
                {
                    var dataReader = await cmd.ExecuteReaderAsync();
                    while (await dataReader.ReadAsync())
                    {
                        string[] row = new string[dataReader.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = dataReader[i].ToString();
                        list.Add(row);
                    }
                    await dataReader.CloseAsync();
                }
                catch (MySqlException ex)
                {
                    _logger.LogError("Select Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
            return list;
        }
        public async Task<int> Count(string statement)
        {
            await OpenConnection();
            using (MySqlCommand cmd = new (statement, Connection))
            {
                try
                {
                    // Reads the first column of the first row as text and parses it, so a COUNT(*)
                    // of 12 gives 12. No row or a NULL value yields "", and int.Parse then throws
                    // a FormatException. A value above int.MaxValue throws an OverflowException.
                    // Neither is a MySqlException, so both propagate unlogged after the finally
                    // block runs.
                    int Count = int.Parse((await cmd.ExecuteScalarAsync())?.ToString() ?? "");
                    return Count;
                }
                catch (MySqlException ex)
                {
                    _logger.LogError("Count Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
        }
        /// <summary>
        /// Builds AlertSetting models from APIRUN_ALERT_SETTING in the connection's default
        /// database. Columns are mapped by position, so the first six SELECT columns must keep this
        /// order. Every value is kept as a string, and NULL columns become empty strings.
        /// </summary>
        public async Task<List<AlertSetting>> GetAlertSettingAsync(bool hostListEnabled)
        {
            _logger.LogInformation($"GetAlertSettingAsync : Started");
            List<AlertSetting> modelList = new List<AlertSetting>();

            try
            {
                await OpenConnection();
                string statement = "SELECT ALERT_TYPE, ALERT_NAME, ALERT_ENABLED, ALERT_DURATION, ALERT_WARNING, ALERT_CRITICAL";
                if (hostListEnabled)
                {
                    statement += ", ALERT_HOST_LIST";
                }
                statement += " FROM APIRUN_ALERT_SETTING";
                _logger.LogInformation("GetAlertSettingAsync statement : {statement}", statement);

                // The using block disposes the DataTable that Dt returns once its rows have been
                // copied into models.
                using (DataTable dt = await Dt(statement))
                {
                    // An empty table leaves modelList empty, and the caller receives an empty list
                    // rather than null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            AlertSetting model = new AlertSetting();
                            model.AlertType = row[0].ToString();
                            model.AlertName = row[1].ToString();
                            model.AlertEnabled = row[2].ToString();
                            model.AlertDuration = row[3].ToString();
                            model.AlertWarning = row[4].ToString();
                            model.AlertCritical = row[5].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetAlertSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAlertSettingAsync Error : " + (ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"));
                throw;
            }
            finally
            {
                // Closes whatever Connection holds once Dt has run. This runs on both the success
                // and the failure path.
                await CloseConnection();
            }
            return modelList;
        }
        /// <summary>
        /// Follows the standard dispose pattern, and SuppressFinalize is called after the overload
        /// below has run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns early on repeat calls. It only records the disposed state and does not close
        /// Connection, which the query methods close in their own finally blocks.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed) return;
            IsDisposed = true;
        }
    }
}
