/*
 * Wraps one MySqlConnection built from a connection string and runs setup, lookup and monitoring
 * queries against a MySQL or MariaDB server through it. Each query method follows the same cycle:
 * open the shared Connection, run one or more commands, turn every row into a string or model
 * field with ToString, log MySqlException details and rethrow, then close the connection in a
 * finally block. Methods that call Dt or GetInnoDbLockWaitsAsync inside that cycle find the
 * connection closed by the inner call before they return, and they close it again themselves.
 * Several queries take a version string, such as the one GetMySqlVersionAsync returns, and switch
 * to MariaDB-specific SQL or skip columns when it contains "MariaDB". Dispose releases the
 * connection once, and later Dispose calls do nothing.
 */
using System.Data;
using MySql.Data.MySqlClient;
using NLog;
using ILogger = NLog.ILogger;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Keeps the connection as public, settable state shared by every method on the instance, so
    /// all calls on one object open and close the same MySqlConnection in turn. Changing
    /// ConnectionString alone does not affect an existing Connection; Initialize has to run again
    /// to build a new one. IDisposable lets a using block release the connection when the caller is
    /// done.
    /// </summary>
    public class MySqlDbConnectForQuartz : IDisposable
    {
        //Create a private instance of the log object
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        //Disposed flag
        private bool IsDisposed = false;

        /// <summary>
        /// Set by Initialize only when ConnectionString is non-empty, and null otherwise. With a
        /// null Connection the open methods fail on the State check with a NullReferenceException,
        /// which their MySqlException handlers do not catch, so nothing is logged for it.
        /// </summary>
        public MySqlConnection Connection { get; set; }
        /// <summary>
        /// Read only by Initialize. The MySqlConnection keeps the string it was built from, so
        /// assigning this property later leaves the existing Connection on the old string until
        /// Initialize is called again.
        /// </summary>
        public string ConnectionString { get; set; }

        #region Constructor
        /// <summary>
        /// Create the helper for the given connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public MySqlDbConnectForQuartz(string connectionString)
        {
            // Assigned before Initialize because Initialize reads the property, not the parameter.
            ConnectionString = connectionString;
            // Only builds the connection object; no network traffic happens until OpenConnection
            // or OpenConnectionSync runs, so an unreachable server surfaces on the first query,
            // not here.
            Initialize();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the ConnectionString
        /// </summary>
        public void Initialize()
        {
            // The MySqlConnection constructor parses the connection string, so a malformed string
            // throws here. This catch takes any exception type, logs it and rethrows, and because
            // the assignment never completed, Connection keeps whatever value it had before (null
            // when called from the constructor).
            try
            {
                // A null or empty string is skipped without error, which leaves Connection null
                // rather than rejecting the input.
                if (!string.IsNullOrEmpty(ConnectionString))
                    Connection = new MySqlConnection(ConnectionString);
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one; otherwise the outer
                // message, a CRLF and the stack trace. Every other catch block in the class uses
                // this same format unless it says otherwise.
                _logger.Error("Initialize Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the parsing failure after it is logged.
                throw;
            }
        }
        /// <summary>
        /// Open MySQL Connection
        /// </summary>
        public async Task OpenConnection()
        {
            // Shared by all async query methods, which call it before their own try block, so an
            // open failure there skips their finally and reaches the caller directly.
            try
            {

                // Opens only when the state is not Open; any other state, such as Closed, triggers
                // OpenAsync. A second call while already open does nothing, which lets Dt and
                // GetInnoDbLockWaitsAsync run inside a method that opened the connection first.
                if (Connection.State != ConnectionState.Open)
                {
                    await Connection.OpenAsync();
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is logged here. A null Connection or any other exception
                // type passes straight to the caller without a log entry.
                _logger.Error("OpenConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Open MySQL Connection (SYNC)
        /// </summary>
        public void OpenConnectionSync()
        {
            // Synchronous counterpart of OpenConnection, used by DtSync, with the same state check
            // and the same logging rule.
            try
            {

                // Same Open-state check as the async version, so calling it on an open connection
                // is a no-op.
                if (Connection.State != ConnectionState.Open)
                {
                    Connection.Open();
                }
            }
            catch (MySqlException ex)
            {
                _logger.Error("OpenConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Close MySQL Connection
        /// </summary>
        public async Task CloseConnection()
        {
            // Called from the finally block of every query method, including methods whose inner
            // calls have already closed the connection.
            try
            {
                // Tolerates a null Connection. Closing a connection that is already closed is
                // allowed by ADO.NET, which is what happens when a nested helper such as Dt closes
                // it first and the outer method closes it again.
                if (Connection != null)
                {
                    // Closing returns the underlying session to the driver's pool when pooling is
                    // on; the Connection object itself stays usable and can be opened again by the
                    // next method.
                    await Connection.CloseAsync();
                }
            }
            catch (MySqlException ex)
            {
                _logger.Error("CloseConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Close MySQL Connection (SYNC)
        /// </summary>
        public void CloseConnectionSync()
        {
            // Synchronous counterpart of CloseConnection, paired with OpenConnectionSync in
            // DtSync.
            try
            {
                // Same null guard as the async version; a Close on an already closed connection
                // does not throw.
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            catch (MySqlException ex)
            {
                _logger.Error("CloseConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        #endregion

        #region Auxiliary Methods




        /// <summary>
        /// Get MySQL schema list
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> GetSchemaList()
        {
            // Returns the names of schemas that own at least one column in
            // INFORMATION_SCHEMA.COLUMNS, so a schema with no tables never appears in the list.
            _logger.Debug("GetSchemaList : Started");

            // Returned as-is, so an empty server yields an empty list rather than null.
            var projectList = new List<string>();

            // Opened before the try, so an open failure is thrown without running the finally that
            // closes the connection.
            await OpenConnection();
            try
            {


                var command = Connection.CreateCommand();
                // DISTINCT and GROUP BY both reduce the one-row-per-column result to one row per
                // schema. The NOT IN list removes six names, among them the server's own mysql,
                // sys, information_schema and performance_schema schemas.
                command.CommandText = "SELECT DISTINCT TABLE_SCHEMA FROM " +
                                      " INFORMATION_SCHEMA.COLUMNS " +
                                      " WHERE TABLE_SCHEMA NOT IN ('performance_schema', 'mysql'," +
                                      "'information_schema','sakila', 'sys','world') GROUP BY TABLE_SCHEMA";

                _logger.Debug("SchemaList statement :" + command.CommandText);

                // The reader is closed explicitly after the loop so the connection is free before
                // the finally closes it.
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    // A DBNull column value turns into an empty string through ToString rather
                    // than throwing; the same holds for every ToString mapping in this class.
                    projectList.Add(mdr["TABLE_SCHEMA"].ToString());
                }
                await mdr.CloseAsync();

                _logger.Debug("GetSchemaList : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetSchemaList Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                // Runs on success and on a logged MySqlException alike, so the connection does not
                // stay open after either outcome.
                await CloseConnection();
            }

            return projectList;
        }

        /// <summary>
        /// Create MySQL Schema(DB)
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public async Task<bool> CreateSchema(string dbName)
        {
            // Opens first, then creates the command and starts the transaction outside the try. A
            // failure in BeginTransaction therefore propagates without logging, rollback or the
            // closing finally.
            await OpenConnection();
            // The command already belongs to Connection; its Connection and Transaction are set
            // explicitly inside the try before use.
            var command = Connection.CreateCommand();
            var myTrans = Connection.BeginTransaction();
            try
            {
                command.Connection = Connection;
                command.Transaction = myTrans;
                // Backticks inside dbName are doubled before the name is wrapped in backticks, so
                // the whole value is read as one quoted identifier. Example: a`b becomes CREATE
                // DATABASE IF NOT EXISTS `a``b`. IF NOT EXISTS makes a repeated call succeed
                // without an error.
                command.CommandText = "CREATE DATABASE IF NOT EXISTS `" + dbName?.Replace("`", "``") + "`";

                await command.ExecuteNonQueryAsync();
                // Commit runs only after the statement succeeded. On a MySqlException the catch
                // rolls back and rethrows, so the method returns true on success and never returns
                // false.
                myTrans.Commit();
            }
            catch (MySqlException ex)
            {
                // Uses NLog's structured form, passing the message and the statement text as
                // separate values instead of concatenating them.
                _logger.Error("CreateSchema Error : {message} {commandText}", ex.Message,
                    command.CommandText);
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Create MySQL necessary table
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public async Task<bool> CreateTable(string dbName)
        {
            // Runs every statement on one command object and one transaction, replacing
            // CommandText each time. When any statement fails, the catch logs the CommandText that
            // was current, which is exactly the statement that failed.
            await OpenConnection();

            // As in CreateSchema, the command and transaction are created before the try, so a
            // failure there escapes without rollback or the closing finally.
            var command = Connection.CreateCommand();
            var myTrans = Connection.BeginTransaction();
            try
            {
                command.Connection = Connection;
                // Attaching the transaction makes every statement below run within it, so the
                // commit or rollback at the end covers them.
                command.Transaction = myTrans;

                // Only the exact, case-sensitive name sysmon creates anything. Any other dbName
                // skips straight to Commit on an empty transaction and still returns true. The
                // table names below are unqualified, so they are created in whatever database the
                // connection currently uses, not in a database named by dbName.
                if (dbName == "sysmon")
                {
                    #region sysmon

                    // Notice table with an AUTO_INCREMENT NOTICE_ID key; TITLE, MESSAGE and
                    // CREATED_DATE are required, UPDATED_DATE may be null.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS `APIRUN_NOTICE` (" +
                                          "  `NOTICE_ID` int NOT NULL AUTO_INCREMENT," +
                                          "  `TITLE` varchar(1000) NOT NULL," +
                                          "  `MESSAGE` varchar(5000) NOT NULL," +
                                          "  `CREATED_DATE` datetime NOT NULL," +
                                          "  `UPDATED_DATE` datetime DEFAULT NULL," +
                                          "  PRIMARY KEY(`NOTICE_ID`)" +
                                          ") ENGINE = InnoDB";

                    // Each ExecuteNonQueryAsync must succeed before CommandText is replaced; an
                    // exception jumps to the catch with this text still in place for logging.
                    await command.ExecuteNonQueryAsync();


                    // Project table read by GetActiveProjectList. ACTIVE defaults to 'Y', so a new
                    // row is returned by that method unless ACTIVE is set to something else.
                    // PROJECT_NAME is unique, so inserting a duplicate name fails.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS `APIRUN_PROJECT` ("+
                                          "  `PROJECT_ID` int NOT NULL AUTO_INCREMENT,"+
                                          "  `PROJECT_NAME` varchar(100) NOT NULL,"+
                                          "  `ACTIVE` varchar(1) DEFAULT 'Y',"+
                                          "  `CUSTOMER` varchar(45) NOT NULL,"+
                                          "  `CONTACT` varchar(45) NOT NULL,"+
                                          "  `PUBLIC_KEY` varchar(200) DEFAULT NULL,"+
                                          "  `LICENSE_INFO` varchar(2000) DEFAULT NULL,"+
                                          "  `RUN_MODE` int DEFAULT '0',"+
                                          "  `UPDATED_DATE` datetime DEFAULT NULL,"+
                                          "  PRIMARY KEY (`PROJECT_ID`),"+
                                          "  UNIQUE KEY `PROJECTS_ID_UNIQUE` (`PROJECT_ID`),"+
                                          "  UNIQUE KEY `PROJECTNAME_UNIQUE` (`PROJECT_NAME`)" +
                                          ") ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();


                    // System monitor table with an AUTO_INCREMENT SM_ID; PROJECT, HOST and
                    // CREATED_DATE are required, COMMENT and UPDATED_DATE may be null.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS `APIRUN_SYSTEM_MONITOR` ("+
                                          " `SM_ID` int NOT NULL AUTO_INCREMENT,"+
                                          "       `PROJECT` varchar(100) NOT NULL, "+
                                          "       `HOST` varchar(100) NOT NULL, "+
                                          "       `COMMENT` varchar(200) DEFAULT NULL,"+
                                          "       `CREATED_DATE` datetime NOT NULL," +
                                          "    `UPDATED_DATE` datetime DEFAULT NULL,"+ 
                                          "        PRIMARY KEY(`SM_ID`)," +
                                            "       UNIQUE KEY `SM_ID_UNIQUE` (`SM_ID`)" +
                                        ") ENGINE = InnoDB AUTO_INCREMENT=1 ";

                    await command.ExecuteNonQueryAsync();

                    #endregion

                    #region quartz
                    // Job details come before triggers because QRTZ_TRIGGERS declares a foreign
                    // key to this table on (SCHED_NAME, JOB_NAME, JOB_GROUP), and that CREATE
                    // fails if the referenced table does not exist yet. Every QRTZ_ primary key
                    // starts with SCHED_NAME, so rows stored under different scheduler names never
                    // collide.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_JOB_DETAILS(" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "JOB_GROUP VARCHAR(200) NOT NULL,"+
                                          "DESCRIPTION VARCHAR(250) NULL,"+
                                          "JOB_CLASS_NAME VARCHAR(250) NOT NULL,"+
                                          "IS_DURABLE BOOLEAN NOT NULL,"+
                                          "IS_NONCONCURRENT BOOLEAN NOT NULL,"+
                                          "IS_UPDATE_DATA BOOLEAN NOT NULL,"+
                                          "REQUESTS_RECOVERY BOOLEAN NOT NULL,"+
                                          "JOB_DATA BLOB NULL,"+
                                          "JOB_NAME VARCHAR(200) NOT NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,JOB_NAME,JOB_GROUP)"+
                                          ")ENGINE=InnoDB";

                    // IF NOT EXISTS on each CREATE TABLE leaves an existing table untouched,
                    // including its current columns.
                    await command.ExecuteNonQueryAsync();
                    
                    // Trigger table keyed by (SCHED_NAME, TRIGGER_NAME, TRIGGER_GROUP). Its fire
                    // and start times are BIGINT numbers rather than datetime values, and every
                    // trigger row must point at an existing job detail row through the foreign
                    // key.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_TRIGGERS ("+
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "JOB_NAME VARCHAR(200) NOT NULL,"+
                                          "JOB_GROUP VARCHAR(200) NOT NULL,"+
                                          "DESCRIPTION VARCHAR(250) NULL,"+
                                          "NEXT_FIRE_TIME BIGINT(19) NULL,"+
                                          "PREV_FIRE_TIME BIGINT(19) NULL,"+
                                          "PRIORITY INTEGER NULL,"+
                                          "TRIGGER_STATE VARCHAR(16) NOT NULL,"+
                                          "TRIGGER_TYPE VARCHAR(8) NOT NULL,"+
                                          "START_TIME BIGINT(19) NOT NULL,"+
                                          "END_TIME BIGINT(19) NULL,"+
                                          "CALENDAR_NAME VARCHAR(200) NULL,"+
                                          "MISFIRE_INSTR SMALLINT(2) NULL,"+
                                          "JOB_DATA BLOB NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP),"+
                                          "FOREIGN KEY (SCHED_NAME,JOB_NAME,JOB_GROUP)" +
                                          "REFERENCES QRTZ_JOB_DETAILS(SCHED_NAME,JOB_NAME,JOB_GROUP)"+
                                          ")ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // The simple, cron, simprop and blob trigger tables use the trigger key both
                    // as their primary key and as a foreign key into QRTZ_TRIGGERS, so they must
                    // be created after it, and each of their rows can exist only for an existing
                    // trigger.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_SIMPLE_TRIGGERS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "REPEAT_COUNT BIGINT(7) NOT NULL,"+
                                          "REPEAT_INTERVAL BIGINT(12) NOT NULL,"+
                                          "TIMES_TRIGGERED BIGINT(10) NOT NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP),"+
                                          "FOREIGN KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP)"+
                                          "REFERENCES QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP))"+
                                          "ENGINE=InnoDB";

                    // Execution order matters from here on only for the foreign keys: each child
                    // trigger table references QRTZ_TRIGGERS created above.
                    await command.ExecuteNonQueryAsync();

                    // Cron trigger rows hold the cron expression text and an optional
                    // TIME_ZONE_ID.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_CRON_TRIGGERS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "CRON_EXPRESSION VARCHAR(120) NOT NULL,"+
                                          "TIME_ZONE_ID VARCHAR(80),"+
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP),"+
                                          "FOREIGN KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP)"+
                                          "REFERENCES QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // Generic property table: three string, two int, two long, two decimal and two
                    // boolean columns, all nullable, plus an optional time zone.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_SIMPROP_TRIGGERS ("+
                                          "  SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "STR_PROP_1 VARCHAR(512) NULL,"+
                                          "STR_PROP_2 VARCHAR(512) NULL,"+
                                          "STR_PROP_3 VARCHAR(512) NULL,"+
                                          "INT_PROP_1 INT NULL,"+
                                          "INT_PROP_2 INT NULL,"+
                                          "LONG_PROP_1 BIGINT NULL,"+
                                          "LONG_PROP_2 BIGINT NULL,"+
                                          "DEC_PROP_1 NUMERIC(13,4) NULL,"+
                                          "DEC_PROP_2 NUMERIC(13,4) NULL,"+
                                          "BOOL_PROP_1 BOOLEAN NULL,"+
                                          "BOOL_PROP_2 BOOLEAN NULL,"+
                                          "TIME_ZONE_ID VARCHAR(80) NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP),"+
                                          "FOREIGN KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP)"+
                                          " REFERENCES QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // Blob trigger rows hold BLOB_DATA and, besides the primary key, declare an
                    // extra INDEX on the same three columns.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_BLOB_TRIGGERS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "BLOB_DATA BLOB NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP),"+
                                          "INDEX (SCHED_NAME,TRIGGER_NAME, TRIGGER_GROUP),"+
                                          "FOREIGN KEY (SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP)"+
                                          "REFERENCES QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // Calendars are keyed by scheduler and name only and have no foreign key;
                    // QRTZ_TRIGGERS.CALENDAR_NAME is not declared as a reference to this table.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_CALENDARS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "CALENDAR_NAME VARCHAR(200) NOT NULL,"+
                                          "CALENDAR BLOB NOT NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,CALENDAR_NAME))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // One row per paused trigger group within a scheduler, keyed by (SCHED_NAME,
                    // TRIGGER_GROUP).
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_PAUSED_TRIGGER_GRPS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+ 
                                          "PRIMARY KEY (SCHED_NAME,TRIGGER_GROUP))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();
                    
                    // Fired trigger rows are keyed by (SCHED_NAME, ENTRY_ID) with no foreign keys,
                    // so they do not depend on trigger or job rows existing; JOB_NAME and
                    // JOB_GROUP may be null.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_FIRED_TRIGGERS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "ENTRY_ID VARCHAR(140) NOT NULL,"+
                                          "TRIGGER_NAME VARCHAR(200) NOT NULL,"+
                                          "TRIGGER_GROUP VARCHAR(200) NOT NULL,"+
                                          "INSTANCE_NAME VARCHAR(200) NOT NULL,"+
                                          "FIRED_TIME BIGINT(19) NOT NULL,"+
                                          "SCHED_TIME BIGINT(19) NOT NULL,"+
                                          "PRIORITY INTEGER NOT NULL,"+
                                          "STATE VARCHAR(16) NOT NULL,"+
                                          "JOB_NAME VARCHAR(200) NULL,"+
                                          "JOB_GROUP VARCHAR(200) NULL,"+
                                          "IS_NONCONCURRENT BOOLEAN NULL,"+
                                          "REQUESTS_RECOVERY BOOLEAN NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,ENTRY_ID))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();
                    
                    // One row per scheduler instance, keyed by (SCHED_NAME, INSTANCE_NAME), with
                    // check-in time and interval stored as BIGINT.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_SCHEDULER_STATE (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "INSTANCE_NAME VARCHAR(200) NOT NULL,"+
                                          "LAST_CHECKIN_TIME BIGINT(19) NOT NULL,"+
                                          "CHECKIN_INTERVAL BIGINT(19) NOT NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,INSTANCE_NAME))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // Lock rows keyed by scheduler and a lock name of at most 40 characters.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS QRTZ_LOCKS (" +
                                          "SCHED_NAME VARCHAR(120) NOT NULL,"+
                                          "LOCK_NAME VARCHAR(40) NOT NULL,"+
                                          "PRIMARY KEY (SCHED_NAME,LOCK_NAME))"+
                                          "ENGINE=InnoDB";

                    await command.ExecuteNonQueryAsync();

                    // Indexes are created only after every table exists, because each CREATE INDEX
                    // names a table from above. Each index key begins with SCHED_NAME, matching
                    // the leading column of the table keys.
                    command.CommandText = "CREATE INDEX IDX_QRTZ_J_REQ_RECOVERY ON " +
                                          "QRTZ_JOB_DETAILS(SCHED_NAME,REQUESTS_RECOVERY)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_J_GRP ON " +
                                          "QRTZ_JOB_DETAILS(SCHED_NAME,JOB_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    // The QRTZ_TRIGGERS indexes cover lookups by job, job group, calendar, trigger
                    // group, state and next fire time, alone and in combinations.
                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_J ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,JOB_NAME,JOB_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_JG ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,JOB_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_C ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,CALENDAR_NAME)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_G ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_STATE ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_STATE)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_N_STATE ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP,TRIGGER_STATE)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_N_G_STATE ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_GROUP,TRIGGER_STATE)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_NEXT_FIRE_TIME ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,NEXT_FIRE_TIME)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_NFT_ST ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,TRIGGER_STATE,NEXT_FIRE_TIME)";

                    await command.ExecuteNonQueryAsync();

                    // These three indexes combine MISFIRE_INSTR with NEXT_FIRE_TIME and then add
                    // state and group, each extending the previous one by one column.
                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_NFT_MISFIRE ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,MISFIRE_INSTR,NEXT_FIRE_TIME)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_NFT_ST_MISFIRE ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,MISFIRE_INSTR,NEXT_FIRE_TIME,TRIGGER_STATE)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_T_NFT_ST_MISFIRE_GRP ON " +
                                          "QRTZ_TRIGGERS(SCHED_NAME,MISFIRE_INSTR,NEXT_FIRE_TIME,TRIGGER_GROUP,TRIGGER_STATE)";

                    await command.ExecuteNonQueryAsync();

                    // QRTZ_FIRED_TRIGGERS indexes cover lookups by instance, instance with
                    // recovery flag, job, job group, trigger and trigger group.
                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_TRIG_INST_NAME ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,INSTANCE_NAME)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_INST_JOB_REQ_RCVRY ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,INSTANCE_NAME,REQUESTS_RECOVERY)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_J_G ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,JOB_NAME,JOB_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_JG ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,JOB_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_T_G ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,TRIGGER_NAME,TRIGGER_GROUP)";

                    await command.ExecuteNonQueryAsync();

                    command.CommandText = "CREATE INDEX IDX_QRTZ_FT_TG ON " +
                                          "QRTZ_FIRED_TRIGGERS(SCHED_NAME,TRIGGER_GROUP)";

                    await command.ExecuteNonQueryAsync();
                    #endregion
                }
                
                // Reached for any dbName once all of its statements, if any, have succeeded.
                myTrans.Commit();
            }
            catch (MySqlException ex)
            {
                // CommandText here is the statement that failed; the message is concatenated
                // rather than passed as a structured value.
                _logger.Error("CreateTable Error : " + ex.Message + " " + command.CommandText);
                // Rolls back the transaction before rethrowing so the connection is not left in an
                // open transaction when the finally closes it.
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            // Returns true on every path that does not throw, including a dbName other than sysmon
            // that created nothing.
            return true;
        }

        /// <summary>
        /// Get Active Project List
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> GetActiveProjectList(string customer)
        {
            // Lists PROJECT_NAME of APIRUN_PROJECT rows whose ACTIVE is 'Y', reading from the
            // SYSMON schema named in the query itself, so it does not depend on the connection's
            // current database.
            _logger.Debug("GetActiveProjectList : Started");

            var projectList = new List<string>();

            await OpenConnection();
            try
            {
                var command = Connection.CreateCommand();
                // Base statement; the customer filter below is appended to this text only when a
                // customer is given.
                command.CommandText = "SELECT PROJECT_NAME FROM SYSMON.APIRUN_PROJECT  WHERE ACTIVE = 'Y'";
                    
                // A null or empty customer leaves the filter out and returns active projects of
                // every customer. Otherwise the value is bound as @customer rather than pasted
                // into the SQL; for customer X the text becomes ... WHERE ACTIVE = 'Y' AND
                // CUSTOMER = @customer with @customer set to X.
                if (!string.IsNullOrEmpty(customer))
                {
                    command.CommandText += " AND CUSTOMER = @customer";
                    command.Parameters.AddWithValue("@customer", customer);
                }

                // The logged text shows the @customer placeholder, not the bound value.
                _logger.Debug("GetActiveProjectList statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    // Names are added in the order the server returns them; the query has no ORDER
                    // BY.
                    projectList.Add(mdr["PROJECT_NAME"].ToString());
                }
                await mdr.CloseAsync();

                _logger.Debug("GetActiveProjectList : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetActiveProjectList Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return projectList;
        }

        /// <summary>
        /// Get DataTable
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public async Task<DataTable> Dt(string statement)
        {
            // Runs the statement text verbatim through a data adapter and returns the first result
            // set as a new DataTable that the caller owns. GetMySqlExecPlanAsync, its two variants
            // and GetMySqlGlobalStatusAsync all get their rows through this method.
            DataTable dt = new DataTable();
            // Opens before Fill so the adapter finds an open connection; an adapter leaves an
            // already open connection open, so closing falls to the finally below.
            await OpenConnection();
            // The adapter builds its select command from the statement and the shared Connection;
            // no parameters are added, so the statement text is run exactly as passed.
            var da = new MySqlDataAdapter(statement, Connection);
            try
            {
                dt.Reset();
                // On success the table holds one DataRow per result row and one column per result
                // column, with the server's column names.
                await da.FillAsync(dt);
                // Returning from inside try still runs the finally, so the connection is closed
                // before the caller receives the table.
                return dt;
            }
            catch (Exception ex)
            {
                // Unlike most methods here, this catches every exception type, so adapter failures
                // that are not MySqlException are logged too.
                _logger.Error("Dt Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                // Always closes, even when the caller opened the connection itself, so any caller
                // still holding the connection afterwards finds it closed.
                await CloseConnection();
            }
        }

        /// <summary>
        /// Get DataTable (SYNC)
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public DataTable DtSync(string statement)
        {
            // Synchronous twin of Dt: same verbatim statement, same ownership of the returned
            // table, same close in finally.
            DataTable dt = new DataTable();
            // Uses the synchronous open so the whole method runs without await.
            OpenConnectionSync();
            var da = new MySqlDataAdapter(statement, Connection);
            try
            {
                dt.Reset();
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                // Logs with the same Dt Error label as the async version, so the two entries are
                // not told apart in the log.
                _logger.Error("Dt Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                // Closes through the synchronous path, which also tolerates a null Connection.
                CloseConnectionSync();
            }
        }

        /// <summary>
        /// Executes a query (Non-query)
        /// </summary>
        /// <param name="statement"></param>
        public async Task<int> NonQueryAsync(string statement)
        {
            // Returns the number of rows the server reports as affected by the statement, which is
            // sent verbatim with no parameters.
            await OpenConnection();

            // The using declaration disposes the command at the end of the method, after the
            // finally has already closed the connection.
            using var cmd = new MySqlCommand(statement, Connection);
            try
            {
                var rc = await cmd.ExecuteNonQueryAsync();
                return rc;
            }
            catch (MySqlException ex)
            {
                // Structured log entry carrying the exception message and the statement text as
                // separate values.
                _logger.Error("NonQuery Error : {message}\r\n{statement}", ex.Message, statement);
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }

        /// <summary>
        /// Get Count
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public async Task<int> Count(string statement)
        {
            // Expects a statement that returns a scalar whose text parses as an int, such as a
            // COUNT query.
            await OpenConnection();

            using var cmd = new MySqlCommand(statement, Connection);
            try
            {
                // The first column of the first row is turned into text and parsed; a COUNT of 42
                // arrives as a long, becomes "42", then 42. A null result or a value outside the
                // int range makes int.Parse throw FormatException or OverflowException, which the
                // MySqlException handler below does not log, though the finally still closes the
                // connection.
                var Count = int.Parse((await cmd.ExecuteScalarAsync())?.ToString() ?? "");
                return Count;
            }
            catch (MySqlException ex)
            {
                _logger.Error("Count Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }

        #endregion

        #region Query Methods

        #region AlwaysOn
        /// <summary>
        /// Get MySQL Version
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetMySqlVersionAsync()
        {
            // Returns the text of the server's VERSION() function; other methods look for the
            // substring MariaDB in this kind of value to choose their queries.
            _logger.Debug("GetMySqlVersion : Started");

            // Stays String.Empty only if the reader produces no row.
            string version = String.Empty;

            await OpenConnection();
            try
            {
                var command = Connection.CreateCommand();
                command.CommandText = "SELECT VERSION() AS version";

                _logger.Debug("GetMySqlVersion statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                // The loop keeps the value of the last row read; the SELECT has no FROM clause and
                // returns exactly one row.
                while (await mdr.ReadAsync())
                {
                    // Read by the column alias version set in the query text.
                    version = mdr["version"].ToString();
                }
                await mdr.CloseAsync();

                _logger.Debug("GetMySqlVersion : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlVersion Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return version;
        }

        #region MySqlExecPlan
        /// <summary>
        /// Get MySQL ExecPlan
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlExecPlan>> GetMySqlExecPlanAsync(string version, string statement)
        {
            //Create and declare model class
            var execPlanList = new List<MySqlExecPlan>();

            // Opens here, then Dt reuses the open connection and closes it before returning, so
            // the CloseConnection in the finally below runs on a connection that is already
            // closed.
            await OpenConnection();
            try
            {

                // The statement is appended verbatim after explain, so it has to be a single
                // statement that the server's EXPLAIN accepts.
                string explainStatement = "explain " + statement;

                _logger.Debug("GetMySqlExecPlanAsync statement :" + explainStatement);

                // Any MySqlException from Dt is logged once inside Dt and again by this method's
                // catch before it reaches the caller.
                DataTable dt = await Dt(explainStatement);
                // Each result row becomes one MySqlExecPlan in the server's row order; an empty
                // result gives an empty list.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var execPlan = new MySqlExecPlan();
                        execPlan.Id = row["id"].ToString();
                        execPlan.SelectType = row["select_type"].ToString();
                        execPlan.Table = row["table"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // When version contains MariaDB the partitions column is not read and
                            // Partitions is left empty. For any other version the result must
                            // contain a partitions column, or the DataRow indexer throws an
                            // ArgumentException that the MySqlException handler does not log.
                            execPlan.Partitions = String.Empty;
                        }
                        else
                        {
                            execPlan.Partitions = row["partitions"].ToString();
                        }
                        //-----------------------------------

                        execPlan.Type = row["type"].ToString();
                        // possible_keys, key, ref and Extra can be NULL in EXPLAIN output; DBNull
                        // turns into an empty string here.
                        execPlan.PossibleKeys = row["possible_keys"].ToString();
                        execPlan.Key = row["key"].ToString();
                        execPlan.KeyLen = row["key_len"].ToString();
                        execPlan.Ref = row["ref"].ToString();
                        execPlan.Rows = row["rows"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // Same MariaDB rule as for partitions: the filtered column is read
                            // only for other versions, and Filtered is left empty otherwise.
                            execPlan.Filtered = String.Empty;
                        }
                        else
                        {
                            execPlan.Filtered = row["filtered"].ToString();
                        }
                        //---------------------------
                        execPlan.Extra = row["Extra"].ToString();

                        // The model is added only after every field is set, so a missing column
                        // aborts the whole call rather than adding a partial row.
                        execPlanList.Add(execPlan);
                    }
                }

                _logger.Debug("GetMySqlExecPlanAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlExecPlanAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                // Also reached for failures raised inside Dt, so those are logged twice in total.
                throw;
            }
            finally
            {
                // The connection is already closed by Dt at this point; the second Close is
                // harmless.
                await CloseConnection();
            }

            // version must not be null: the Contains calls above would throw a
            // NullReferenceException for a null string before any row is mapped.
            return execPlanList;
        }
        /// <summary>
        /// Get MySQL ExecPlanTree
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlExecPlan>> GetMySqlExecPlanTreeAsync(string version, string statement)
        {
            //Create and declare model class
            var execPlanList = new List<MySqlExecPlan>();

            // Same open, Dt, map and close sequence as GetMySqlExecPlanAsync.
            await OpenConnection();
            try
            {
                // Differs from GetMySqlExecPlanAsync only in the format=tree prefix; the column
                // mapping below is identical and expects the same column names.
                string explainStatement = "explain format=tree " + statement;

                _logger.Debug("GetMySqlExecPlanTreeAsync statement :" + explainStatement);

                DataTable dt = await Dt(explainStatement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var execPlan = new MySqlExecPlan();
                        execPlan.Id = row["id"].ToString();
                        execPlan.SelectType = row["select_type"].ToString();
                        execPlan.Table = row["table"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // Same MariaDB rule: Partitions stays empty and the partitions column
                            // is not read.
                            execPlan.Partitions = String.Empty;
                        }
                        else
                        {
                            execPlan.Partitions = row["partitions"].ToString();
                        }
                        //-----------------------------------

                        execPlan.Type = row["type"].ToString();
                        execPlan.PossibleKeys = row["possible_keys"].ToString();
                        execPlan.Key = row["key"].ToString();
                        execPlan.KeyLen = row["key_len"].ToString();
                        execPlan.Ref = row["ref"].ToString();
                        execPlan.Rows = row["rows"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // Same MariaDB rule for the filtered column.
                            execPlan.Filtered = String.Empty;
                        }
                        else
                        {
                            execPlan.Filtered = row["filtered"].ToString();
                        }
                        //---------------------------
                        execPlan.Extra = row["Extra"].ToString();

                        execPlanList.Add(execPlan);
                    }
                }

                _logger.Debug("GetMySqlExecPlanTreeAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlExecPlanTreeAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return execPlanList;
        }
        /// <summary>
        /// Get MySQL ExecPlanAnalyze
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlExecPlan>> GetMySqlExecPlanAnalyzeAsync(string version, string statement)
        {
            //Create and declare model class
            var execPlanList = new List<MySqlExecPlan>();

            // Same open, Dt, map and close sequence as the two methods above.
            await OpenConnection();
            try
            {
                // Differs only in the analyze prefix; with EXPLAIN ANALYZE the server executes the
                // statement, so it runs for real, not only planned.
                string explainStatement = "explain analyze " + statement;


                _logger.Debug("GetMySqlExecPlanAnalyzeAsync statement :" + explainStatement);

                DataTable dt = await Dt(explainStatement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var execPlan = new MySqlExecPlan();
                        execPlan.Id = row["id"].ToString();
                        execPlan.SelectType = row["select_type"].ToString();
                        execPlan.Table = row["table"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // Same MariaDB rule for partitions as in the other two explain
                            // methods.
                            execPlan.Partitions = String.Empty;
                        }
                        else
                        {
                            execPlan.Partitions = row["partitions"].ToString();
                        }
                        //-----------------------------------
                        execPlan.Type = row["type"].ToString();
                        execPlan.PossibleKeys = row["possible_keys"].ToString();
                        execPlan.Key = row["key"].ToString();
                        execPlan.KeyLen = row["key_len"].ToString();
                        execPlan.Ref = row["ref"].ToString();
                        execPlan.Rows = row["rows"].ToString();

                        //Version Exceptions
                        if (version.Contains("MariaDB"))
                        {
                            // Same MariaDB rule for filtered.
                            execPlan.Filtered = String.Empty;
                        }
                        else
                        {
                            execPlan.Filtered = row["filtered"].ToString();
                        }
                        //-------------------------------
                        execPlan.Extra = row["Extra"].ToString();

                        execPlanList.Add(execPlan);
                    }
                }

                _logger.Debug("GetMySqlExecPlanAnalyzeAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlExecPlanAnalyzeAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return execPlanList;
        }
        #endregion

        #region GlobalStatus

        /// <summary>
        /// Get MySQL Global Status
        /// </summary>
        /// <returns></returns>
        public async Task<MySqlMetric> GetMySqlGlobalStatusAsync(string version)
        {
            // Collects fourteen server status counters, the max_connections setting and a count of
            // current lock waits into one MySqlMetric, using three separate queries that each
            // close the connection when they finish.
            _logger.Debug("GetMySqlGlobalStatusAsync : Started");

            var mySqlMetric = new MySqlMetric();

            await OpenConnection();
            try
            {
                //For mariaDB is information_schema, for others is performance_schema
                string schema = version.Contains("MariaDB") ? "information_schema" : "performance_schema";
                // Asks for fourteen variable names; the table read is
                // information_schema.global_status when version contains MariaDB and
                // performance_schema.global_status otherwise. Each value comes back as the single
                // VARIABLE_VALUE column.
                var statement = "SELECT VARIABLE_VALUE " +
                                 " FROM " + schema + ".global_status " +
                                 " WHERE VARIABLE_NAME IN ('Aborted_connects','Connections'," +
                                 "'Innodb_buffer_pool_read_requests','Innodb_buffer_pool_reads','Innodb_pages_read'," +
                                 "'Innodb_pages_written','Innodb_dblwr_writes','Innodb_buffer_pool_pages_flushed'," +
                                 "'Max_used_Connections','Queries','Questions','Slow_queries','Threads_connected',"+
                                 "'Uptime')";

                _logger.Debug("GetMySqlGlobalStatusAsync statement :" + statement);

                // Dt closes the connection before this method goes on, and the later calls reopen
                // it themselves.
                var dt = await Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    // Rows are assigned by position, not by VARIABLE_NAME: row 0 goes to
                    // AbortedConnects, row 1 to Connections and so on up to row 13 for UpTime, an
                    // index sequence that mirrors the order of names in the IN list. Rows beyond
                    // index 13 are ignored, and when fewer rows come back the remaining fields
                    // keep their defaults.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (i == 0)
                        {
                            mySqlMetric.AbortedConnects = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 1)
                        {
                            mySqlMetric.Connections = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 2)
                        {
                            mySqlMetric.Innodb_buffer_pool_read_requests = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 3)
                        {
                            mySqlMetric.Innodb_buffer_pool_reads = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 4)
                        {
                            // Row 4 is stored in the property named Innodb_page_read.
                            mySqlMetric.Innodb_page_read = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 5)
                        {
                            mySqlMetric.Innodb_pages_written = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 6)
                        {
                            mySqlMetric.Innodb_dblwr_writes = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 7)
                        {
                            mySqlMetric.Innodb_buffer_pool_pages_flushed = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 8)
                        {
                            mySqlMetric.MaxUsedConnections = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 9)
                        {
                            mySqlMetric.Queries = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 10)
                        {
                            mySqlMetric.Question = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 11)
                        {
                            mySqlMetric.SlowQueries = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 12)
                        {
                            mySqlMetric.ThreadsConnected = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                        else if (i == 13)
                        {
                            mySqlMetric.UpTime = dt.Rows[i]["VARIABLE_VALUE"].ToString();
                        }
                    }
                }

                // SHOW VARIABLES returns Variable_name and Value columns, one row per matching
                // variable.
                statement = "SHOW Variables like 'max_connections'";

                _logger.Debug("GetGlobalStatus maxConnections statement :" + statement);

                // Requires at least one row: Rows[0] on an empty table throws
                // IndexOutOfRangeException, which the MySqlException handler does not log. The
                // using declaration disposes the table when the method ends.
                using var dt1 = await Dt(statement);
                mySqlMetric.MaxConnections = dt1.Rows[0]["Value"].ToString();

                // GetInnoDbLockWaitsAsync opens and closes the connection itself. LockHolderCount
                // is the number of waiting and blocking pairs it returns, as text; three rows in
                // the view give "3".
                var lockList = await GetInnoDbLockWaitsAsync();
                mySqlMetric.LockHolderCount = lockList.Count.ToString();

                _logger.Debug("GetMySqlGlobalStatusAsync : Ended");

            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlGlobalStatusAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                // Every inner call has already closed the connection; this Close finds it closed.
                await CloseConnection();
            }

            return mySqlMetric;
        }
        #endregion

        #region ProcessList

        /// <summary>
        /// Get MySQL process list
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlProcessList>> GetMySqlProcessListAsync(string version)
        {
            // Lists foreground threads together with their current wait event, longest-running
            // first, using a query chosen by version.
            _logger.Debug("GetMySqlProcessListAsync : Started");

            var processListList = new List<MySqlProcessList>();

            await OpenConnection();
            try
            {
                var command = Connection.CreateCommand();
                // The MariaDB branch leaves THREAD_OS_ID out of the select and does not set
                // ThreadOsId. Apart from that and the case of the THREADS table name, the two
                // queries match.
                if (version.Contains("MariaDB"))
                {
                    // The inner join keeps only threads that have a row in events_waits_current,
                    // and the WHERE keeps only non-background threads with a non-null
                    // PROCESSLIST_STATE. TIMER_WAIT is divided by 10^12, so 3000000000000 shows as
                    // 3.
                    command.CommandText = "SELECT " +
                                          "    th.THREAD_ID," +
                                          "    PROCESSLIST_USER," +
                                          "    PROCESSLIST_HOST," +
                                          "    PROCESSLIST_DB," +
                                          "    PROCESSLIST_TIME," +
                                          "    PROCESSLIST_STATE," +
                                          "    PROCESSLIST_INFO," +
                                          "    EVENT_NAME," +
                                          "    TIMER_WAIT/1000000000000 AS Avg_Wait_Time"+
                                          " FROM performance_schema.threads th" +
                                          " JOIN performance_schema.events_waits_current wc ON th.thread_id = wc.thread_id" +
                                          " WHERE" +
                                          " TYPE <> 'BACKGROUND'" +
                                          " AND PROCESSLIST_STATE is not null" +
                                          "  ORDER BY PROCESSLIST_TIME DESC";


                    _logger.Debug("GetMySqlProcessListAsync statement :" + command.CommandText);

                    // The reader is mapped inside the branch because the two branches read
                    // different column sets.
                    var mdr = await command.ExecuteReaderAsync();
                    while (await mdr.ReadAsync())
                    {
                        var processList = new MySqlProcessList();
                        processList.Id = mdr["THREAD_ID"].ToString();
                        processList.User = mdr["PROCESSLIST_USER"].ToString();
                        processList.Host = mdr["PROCESSLIST_HOST"].ToString();
                        processList.Db = mdr["PROCESSLIST_DB"].ToString();
                        processList.Time = mdr["PROCESSLIST_TIME"].ToString();
                        processList.State = mdr["PROCESSLIST_STATE"].ToString();
                        processList.Info = mdr["PROCESSLIST_INFO"].ToString();
                        processList.EventName = mdr["EVENT_NAME"].ToString();
                        // Avg_Wait_Time is the alias of the divided TIMER_WAIT, so it is the
                        // current wait's value, not an average over several waits.
                        processList.AvgWaitTime = mdr["Avg_Wait_Time"].ToString();

                        
                        processListList.Add(processList);
                    }
                    // Each branch closes its own reader before the shared finally closes the
                    // connection.
                    await mdr.CloseAsync();
                }
                else
                {
                    

                    // Same query as the MariaDB branch plus THREAD_OS_ID, with the same join,
                    // filter and ordering.
                    command.CommandText = "SELECT " +
                                      "    th.THREAD_ID," +
                                      "    PROCESSLIST_USER," +
                                      "    PROCESSLIST_HOST," +
                                      "    PROCESSLIST_DB," +
                                      "    PROCESSLIST_TIME," +
                                      "    PROCESSLIST_STATE," +
                                      "    PROCESSLIST_INFO," +
                                      "    THREAD_OS_ID," +
                                      "    EVENT_NAME," +
                                      "    TIMER_WAIT/1000000000000 AS Avg_Wait_Time"+
                                      " FROM performance_schema.THREADS th" +
                                      " JOIN performance_schema.events_waits_current wc ON th.thread_id = wc.thread_id" +
                                      " WHERE" +
                                      " TYPE <> 'BACKGROUND'" +
                                      " AND PROCESSLIST_STATE is not null" +
                                      "  ORDER BY PROCESSLIST_TIME DESC";

                    _logger.Debug("GetMySqlProcessListAsync statement :" + command.CommandText);

                    var mdr = await command.ExecuteReaderAsync();
                    while (await mdr.ReadAsync())
                    {
                        var processList = new MySqlProcessList();
                        processList.Id = mdr["THREAD_ID"].ToString();
                        processList.User = mdr["PROCESSLIST_USER"].ToString();
                        processList.Host = mdr["PROCESSLIST_HOST"].ToString();
                        processList.Db = mdr["PROCESSLIST_DB"].ToString();
                        processList.Time = mdr["PROCESSLIST_TIME"].ToString();
                        processList.State = mdr["PROCESSLIST_STATE"].ToString();
                        processList.Info = mdr["PROCESSLIST_INFO"].ToString();
                        // Only this branch fills ThreadOsId.
                        processList.ThreadOsId = mdr["THREAD_OS_ID"].ToString();
                        processList.EventName = mdr["EVENT_NAME"].ToString();
                        processList.AvgWaitTime = mdr["Avg_Wait_Time"].ToString();
                        processListList.Add(processList);
                    }
                    await mdr.CloseAsync();
                }

                _logger.Debug("GetMySqlProcessListAsync : Ended");
            }
            catch (MySqlException ex)
            {
                // The log label here is GetProcessList, shorter than the method name used in the
                // Debug entries.
                _logger.Error("GetProcessList Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return processListList;
        }

        #endregion

        #region Deadlock
        #endregion

        #region AutoGrowth
        #endregion

        #region EventStatementSummaryByDigest
        /// <summary>
        /// Get MySQL time zone list
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlTimeZone>> GetMySqlTimeZoneListAsync()
        {
            // Reads the global, session and system time zone settings of the server in a single
            // query.
            _logger.Debug("GetMySqlTimeZoneListAsync : Started");

            var mySqlTimeZoneList = new List<MySqlTimeZone>();

            await OpenConnection();
            try
            {


                // The using block disposes the command once the reader is done, before the finally
                // closes the connection.
                using (var command = Connection.CreateCommand())
                {
                    // A SELECT of three system variables with no FROM clause returns exactly one
                    // row, so the list always holds one element when the query succeeds.
                    command.CommandText =
                        "SELECT @@global.time_zone As gbl, @@session.time_zone As ses,@@system_time_zone  As sys";

                    _logger.Debug("GetMySqlTimeZoneListAsync statement :" + command.CommandText);

                    var mdr = await command.ExecuteReaderAsync();
                    while (await mdr.ReadAsync())
                    {
                        var mySqlTimeZone = new MySqlTimeZone();
                        // The three columns are read by their aliases gbl, ses and sys.
                        mySqlTimeZone.Global = mdr["gbl"].ToString();
                        mySqlTimeZone.Session = mdr["ses"].ToString();
                        mySqlTimeZone.System = mdr["sys"].ToString();

                        mySqlTimeZoneList.Add(mySqlTimeZone);
                    }
                    await mdr.CloseAsync();

                }

                _logger.Debug("GetMySqlTimeZoneListAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlTimeZoneListAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return mySqlTimeZoneList;
        }

        #region EventStatementSummaryByDigest

        /// <summary>
        /// Get EventStatementSummaryByDigest
        /// </summary>
        /// <returns></returns>
        public async Task<List<EventStatementSummaryByDigest>> GetEventStatementSummaryByDigestAsync(string version, string startTime, string endTime)
        {
            // Returns at most 20 statement digests last seen between startTime and endTime,
            // ordered by average execution time, highest first.
            _logger.Debug("GetEventStatementSummaryByDigestAsync : Started");

            var eventStatementSummaryByDigestsList = new List<EventStatementSummaryByDigest>();

            await OpenConnection();
            try
            {
                // One command serves both branches; only its text differs, and the parameters are
                // added after the branch.
                var command = Connection.CreateCommand();
                // Both branches select the same aliases so that the single mapping loop below
                // serves either; the MariaDB text reads DIGEST_TEXT as query, the other reads
                // QUERY_SAMPLE_TEXT.
                if (version.Contains("MariaDB"))
                {
                    // full_scan is '*' when any execution used no index or no good index. ratio is
                    // a digest's share of SUM_TIMER_WAIT over all digests in the time window times
                    // 100, rounded to a whole number; the window sum is taken before LIMIT, so the
                    // returned ratios need not add up to 100. Example: totals 300, 100 and 100
                    // give 60, 20 and 20. rows_sent_avg rounds rows per execution: 25 rows over 4
                    // runs gives 6.
                    command.CommandText =
                        "SELECT SCHEMA_NAME as schema_name, " +
                        " DIGEST_TEXT AS query," +
                        " IF(SUM_NO_GOOD_INDEX_USED > 0 OR SUM_NO_INDEX_USED > 0, '*', '') AS full_scan," +
                        " COUNT_STAR AS exec_count," +
                        " SUM_ERRORS AS err_count," +
                        " SUM_WARNINGS AS warn_count," +
                        " SEC_TO_TIME(SUM_TIMER_WAIT/1000000000000) AS exec_time_total," +
                        " SEC_TO_TIME(MAX_TIMER_WAIT/1000000000000) AS exec_time_max," +
                        " (AVG_TIMER_WAIT/1000000000) AS exec_time_avg_ms," +
                        " SUM_ROWS_SENT AS rows_sent," +
                        " ROUND(SUM_ROWS_SENT / COUNT_STAR) AS rows_sent_avg," +
                        " SUM_ROWS_EXAMINED AS rows_scanned," +
                        " DIGEST AS digest," +
                        " ROUND(SUM_TIMER_WAIT/SUM(SUM_TIMER_WAIT)  OVER () *100,0) AS ratio " +
                        "     FROM performance_schema.events_statements_summary_by_digest AS b" +
                        "     WHERE LAST_SEEN BETWEEN @startTime AND @endTime" +
                        "     ORDER BY  (AVG_TIMER_WAIT/1000000000) DESC LIMIT 20";




                }
                else
                {
                    // Same columns, window and ordering as the MariaDB text; only the source of
                    // the query column differs.
                    command.CommandText =
                        "SELECT SCHEMA_NAME as schema_name, " +
                        " QUERY_SAMPLE_TEXT as query, " +
                        " IF(SUM_NO_GOOD_INDEX_USED > 0 OR SUM_NO_INDEX_USED > 0, '*', '') AS full_scan," +
                        " COUNT_STAR AS exec_count," +
                        " SUM_ERRORS AS err_count," +
                        " SUM_WARNINGS AS warn_count," +
                        " SEC_TO_TIME(SUM_TIMER_WAIT/1000000000000) AS exec_time_total," +
                        " SEC_TO_TIME(MAX_TIMER_WAIT/1000000000000) AS exec_time_max," +
                        " (AVG_TIMER_WAIT/1000000000) AS exec_time_avg_ms," +
                        " SUM_ROWS_SENT AS rows_sent," +
                        " ROUND(SUM_ROWS_SENT / COUNT_STAR) AS rows_sent_avg," +
                        " SUM_ROWS_EXAMINED AS rows_scanned," +
                        " DIGEST AS digest," +
                        " ROUND(SUM_TIMER_WAIT/SUM(SUM_TIMER_WAIT)  OVER () *100,0) AS ratio" +
                        "      FROM performance_schema.events_statements_summary_by_digest" +
                        "     WHERE LAST_SEEN BETWEEN @startTime AND @endTime" +
                        "     ORDER BY  (AVG_TIMER_WAIT/1000000000) DESC LIMIT 20";
                }

                // Both bounds are bound as string parameters and compared with LAST_SEEN by the
                // server, so they must be in a text form it can convert to a timestamp; BETWEEN
                // includes both ends.
                command.Parameters.AddWithValue("@startTime", startTime);
                command.Parameters.AddWithValue("@endTime", endTime);

                
                // Executed with the parameters attached above, whichever branch supplied the text.
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var eventStatementSummaryByDigest = new EventStatementSummaryByDigest();

                    eventStatementSummaryByDigest.Query = mdr["schema_name"].ToString();
                    eventStatementSummaryByDigest.Query = mdr["query"].ToString();
                    // Each remaining column is copied as text, so numbers and SEC_TO_TIME values
                    // keep the server's formatting.
                    eventStatementSummaryByDigest.FullScan = mdr["full_scan"].ToString();
                    eventStatementSummaryByDigest.ExecCount = mdr["exec_count"].ToString();
                    eventStatementSummaryByDigest.ErrCount = mdr["err_count"].ToString();
                    eventStatementSummaryByDigest.WarnCount = mdr["warn_count"].ToString();
                    eventStatementSummaryByDigest.ExecTimeTotal = mdr["exec_time_total"].ToString();
                    eventStatementSummaryByDigest.ExecTimeMax = mdr["exec_time_max"].ToString();
                    eventStatementSummaryByDigest.ExecTimeAvgMs = mdr["exec_time_avg_ms"].ToString();
                    eventStatementSummaryByDigest.RowSent = mdr["rows_sent"].ToString();
                    eventStatementSummaryByDigest.RowSentAvg = mdr["rows_sent_avg"].ToString();
                    eventStatementSummaryByDigest.RowsScanned = mdr["rows_scanned"].ToString();

                    // Ratio holds the rounded percentage described at the query text.
                    eventStatementSummaryByDigest.Ratio = mdr["ratio"].ToString();

                    eventStatementSummaryByDigestsList.Add(eventStatementSummaryByDigest);
                }
                await mdr.CloseAsync();

                _logger.Debug("GetEventStatementSummaryByDigestAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetEventStatementSummaryByDigestAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return eventStatementSummaryByDigestsList;
        }

        #endregion

        #endregion



        #region IndexManager

        #endregion

        #region ConnectionManager

        /// <summary>
        /// Get DB user list
        /// </summary>
        /// <returns></returns>
        public async Task<List<MySqlConnectionInfo>> GetMySqlConnectionListAsync()
        {
            // Lists the rows of SHOW PROCESSLIST, one MySqlConnectionInfo per session the current
            // user is allowed to see.
            _logger.Debug("GetMySqlConnectionListAsync : Started");

            var userList = new List<MySqlConnectionInfo>();

            await OpenConnection();
            try
            {

                // The using blocks dispose the reader and then the command before the finally
                // closes the connection.
                using (var command = Connection.CreateCommand())
                {
                    // Without the FULL keyword the Info column may carry only the start of a long
                    // statement.
                    command.CommandText = "show processlist";

                    _logger.Debug("GetMySqlConnectionListAsync statement :" + command.CommandText);

                    using (var mdr = command.ExecuteReader())
                    {
                        while (await mdr.ReadAsync())
                        {
                            var mySqlConnectionInfo = new MySqlConnectionInfo();
                            // Columns are read by the names SHOW PROCESSLIST uses, including the
                            // lowercase db.
                            mySqlConnectionInfo.Id = mdr["Id"].ToString();
                            mySqlConnectionInfo.User = mdr["User"].ToString();
                            mySqlConnectionInfo.Host = mdr["Host"].ToString();
                            mySqlConnectionInfo.Db = mdr["db"].ToString();
                            mySqlConnectionInfo.Command = mdr["Command"].ToString();
                            mySqlConnectionInfo.Time = mdr["Time"].ToString();
                            mySqlConnectionInfo.State = mdr["State"].ToString();
                            // Info is NULL for sleeping sessions and then becomes an empty string
                            // here.
                            mySqlConnectionInfo.Info = mdr["Info"].ToString();
                            userList.Add(mySqlConnectionInfo);
                        }
                        // The explicit close runs before the using block also disposes the reader;
                        // disposing a closed reader is allowed.
                        await mdr.CloseAsync();
                    }
                }

                _logger.Debug("GetMySqlConnectionListAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetMySqlConnectionListAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return userList;
        }
        #endregion

        #region EventStatementsHistory
        /// <summary>
        /// Get EventStatementsHistory
        /// </summary>
        /// <returns></returns>
        public async Task<List<EventStatementsHistory>> GetEventStatementsHistoryAsync()
        {
            // Returns up to 40 statement events gathered from the current, history and long
            // history tables, slowest first.
            _logger.Debug("GetEventStatementsHistoryAsync : Started");

            var eventStatementsHistoriesList = new List<EventStatementsHistory>();

            await OpenConnection();
            try
            {

                // The command is not wrapped in a using block, unlike the time zone and connection
                // list methods.
                var command = Connection.CreateCommand();
                // Each of the three selects applies the same filter: ping, commit, rollback and
                // set-option events are dropped and digest_text must be non-null. UNION ALL keeps
                // duplicates, so a statement held in more than one table can appear more than
                // once. The outer WHERE drops text starting with SELECT 1 FROM, then rows are
                // ordered by EXECUTION_TIME descending and, on ties, by the larger TIMER_END
                // first.
                command.CommandText = "SELECT * FROM(" +
                                      " SELECT        '1.current' gb, " +
                                      "                CURRENT_SCHEMA, " +
                                      "                LOCK_TIME, " +
                                      "                EVENT_NAME, " +
                                      "                SQL_TEXT, " +
                                      "                SEC_TO_TIME(TIMER_WAIT / 1000000000000) AS EXECUTION_TIME, " +
                                      "                TIMER_END " +
                                      "                FROM performance_schema.events_statements_current" +
                                      "                WHERE EVENT_NAME NOT IN " +
                                      "('statement/com/Ping','statement/sql/commit','statement/sql/rollback','statement/sql/set_option') " +

                                      " AND digest_text IS NOT NULL " +
                                      " UNION ALL " +
                                      "SELECT       '2.history' gb, " +
                                      "                CURRENT_SCHEMA, " +
                                      "                LOCK_TIME, " +
                                      "                EVENT_NAME, " +
                                      "                SQL_TEXT, " +
                                      "                SEC_TO_TIME(TIMER_WAIT / 1000000000000) AS EXECUTION_TIME, " +
                                      "                TIMER_END  " +
                                      "                FROM performance_schema.events_statements_history" +
                                      "                WHERE EVENT_NAME NOT IN " +
                                      "('statement/com/Ping','statement/sql/commit','statement/sql/rollback','statement/sql/set_option') " +
                                      " AND digest_text IS NOT NULL " +
                                      " UNION " +
                                      " ALL " +
                                      "SELECT       '3.history_long' gb, " +
                                      "                CURRENT_SCHEMA, " +
                                      "                LOCK_TIME, " +
                                      "                EVENT_NAME, " +
                                      "                SQL_TEXT, " +
                                      "                SEC_TO_TIME(TIMER_WAIT / 1000000000000) AS EXECUTION_TIME, " +
                                      "                TIMER_END  " +
                                      "                FROM performance_schema.events_statements_history_long" +
                                      "                WHERE EVENT_NAME NOT IN " +
                                      "('statement/com/Ping','statement/sql/commit','statement/sql/rollback','statement/sql/set_option') " +

                                      " AND digest_text IS NOT NULL " +
                                      " ) A " +
                                      "  WHERE sql_text not like 'SELECT 1 FROM%' " +

                                      "   ORDER BY  EXECUTION_TIME DESC, A.TIMER_END DESC LIMIT 40";

                _logger.Debug("GetEventStatementsHistoryAsync statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var eventStatementsHistory = new EventStatementsHistory();

                    // Only five of the selected columns are mapped; the others are used by the
                    // query for labels and ordering.
                    eventStatementsHistory.CurrentSchema = mdr["CURRENT_SCHEMA"].ToString();
                    eventStatementsHistory.LockTime = mdr["LOCK_TIME"].ToString();
                    eventStatementsHistory.EventName = mdr["EVENT_NAME"].ToString();
                    eventStatementsHistory.SqlText = mdr["SQL_TEXT"].ToString();
                    // EXECUTION_TIME is the SEC_TO_TIME text of TIMER_WAIT divided by 10^12.
                    eventStatementsHistory.ExecutionTime = mdr["EXECUTION_TIME"].ToString();

                    eventStatementsHistoriesList.Add(eventStatementsHistory);
                }
                await mdr.CloseAsync();

                _logger.Debug("GetEventStatementsHistoryAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetEventStatementsHistoryAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return eventStatementsHistoriesList;
        }
        #endregion

        #region InnoDbLockWaits
        /// <summary>
        /// Get InnoDbLockWaits
        /// </summary>
        /// <returns></returns>
        public async Task<List<InnoDbLockWait>> GetInnoDbLockWaitsAsync()
        {
            // Lists current InnoDB lock waits, one model per waiting and blocking transaction
            // pair; GetMySqlGlobalStatusAsync uses only the count of this list.
            _logger.Debug("GetInnoDbLockWaitsAsync : Started");

            var modelList = new List<InnoDbLockWait>();

            // When called from GetMySqlGlobalStatusAsync the connection is already closed, so this
            // opens it again and closes it in its own finally.
            await OpenConnection();
            try
            {

                var command = Connection.CreateCommand();
                // Reads the sys.innodb_lock_waits view, so the sys schema must exist on the
                // server; an empty result means no transaction was waiting for a lock at that
                // moment.
                command.CommandText =
                    "SELECT " +
                    "waiting_trx_id," +
                    "waiting_pid," +
                    "waiting_query," +
                    "wait_age_secs," +
                    "blocking_trx_id," +
                    "blocking_pid," +
                    "blocking_query " +
                    " FROM sys.innodb_lock_waits";

                _logger.Debug("GetInnoDbLockWaitsAsync statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var innoDbLockWait = new InnoDbLockWait();
                    // Each pair's waiting side is read first, then the age of the wait in seconds,
                    // then the blocking side.
                    innoDbLockWait.WaitingTrxId = mdr["waiting_trx_id"].ToString();
                    innoDbLockWait.WaitingPid = mdr["waiting_pid"].ToString();
                    innoDbLockWait.WaitingQuery = mdr["waiting_query"].ToString();
                    innoDbLockWait.WaitAgeSecs = mdr["wait_age_secs"].ToString();
                    innoDbLockWait.BlockingTrxId = mdr["blocking_trx_id"].ToString();
                    innoDbLockWait.BlockingPid = mdr["blocking_pid"].ToString();
                    // The blocking query text goes into the property named BlocingQuery.
                    innoDbLockWait.BlocingQuery = mdr["blocking_query"].ToString();

                    modelList.Add(innoDbLockWait);
                }
                await mdr.CloseAsync();

                _logger.Debug("GetInnoDbLockWaitsAsync : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetInnoDbLockWaitsAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return modelList;
        }
        #endregion

        #region HotIOStatistics

        /// <summary>
        /// Get Hot IO Statistics
        /// </summary>
        /// <returns></returns>
        public async Task<List<HotIOStatistics>> GetHotIOStatistics()
        {
            // Returns the ten tables or indexes with the largest combined read and write wait
            // timers.
            _logger.Debug("GetHotIoStatistics : Started");

            var hotIOStatisticsList = new List<HotIOStatistics>();

            await OpenConnection();
            try
            {

                var command = Connection.CreateCommand();
                // Merges per-index and per-table I/O wait summaries; table-level rows get a NULL
                // Index_Name, which turns into an empty IndexName. UNION without ALL removes rows
                // identical in all six columns. Only objects with at least one read or write are
                // kept, ordered by read plus write timer, largest first. Timer sums are divided by
                // 1e9, so SUM_TIMER_READ 4500000000 becomes 4.5.
                command.CommandText =
                    "SELECT     `io`.`OBJECT_NAME` AS `Table_Name`,    `io`.`INDEX_NAME` AS `Index_Name`,    " +
                    "`io`.`COUNT_READ` AS `Read_Count`,    (`io`.`SUM_TIMER_READ` / 1e9) AS `Read_Time_seconds`,    " +
                    "`io`.`COUNT_WRITE` AS `Write_Count`,    (`io`.`SUM_TIMER_WRITE` / 1e9) AS `Write_Time_seconds` FROM" +
                    "    (SELECT         `OBJECT_NAME` AS `OBJECT_NAME`,         `INDEX_NAME`,       " +
                    "  `SUM_TIMER_READ`,         `COUNT_READ`,         `SUM_TIMER_WRITE`,         `COUNT_WRITE`     " +
                    "FROM `performance_schema`.`table_io_waits_summary_by_index_usage`     UNION     " +
                    "SELECT         `OBJECT_NAME` AS `OBJECT_NAME`,         NULL AS `INDEX_NAME`,         `SUM_TIMER_READ`," +
                    "         `COUNT_READ`,         `SUM_TIMER_WRITE`,         `COUNT_WRITE`    " +
                    "     FROM         `performance_schema`.`table_io_waits_summary_by_table`    ) AS `io`" +
                    " WHERE `io`.`COUNT_READ` + `io`.`COUNT_WRITE` > 0 ORDER BY (`io`.`SUM_TIMER_READ` + `io`.`SUM_TIMER_WRITE`) DESC LIMIT 10";

                _logger.Debug("GetHotIoStatistics statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var hotIOStatistics = new HotIOStatistics();
                    // Table_Name comes from OBJECT_NAME only; the schema name is not selected, so
                    // tables with the same name in different schemas are not told apart here.
                    hotIOStatistics.TableName = mdr["Table_Name"].ToString();
                    hotIOStatistics.IndexName = mdr["Index_Name"].ToString();
                    hotIOStatistics.ReadCount = mdr["Read_Count"].ToString();
                    hotIOStatistics.ReadTimeSeconds = mdr["Read_Time_seconds"].ToString();
                    hotIOStatistics.WriteCount = mdr["Write_Count"].ToString();
                    hotIOStatistics.WriteTimeSeconds = mdr["Write_Time_seconds"].ToString();

                    hotIOStatisticsList.Add(hotIOStatistics);
                }
                await mdr.CloseAsync();

                // The Debug labels here mix GetHotIoStatistics and GetHotIOStatistics spellings.
                _logger.Debug("GetHotIOStatistics : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetHotIOStatistics Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return hotIOStatisticsList;
        }
        #endregion

        #region GlobalWaitEventStatistics

        /// <summary>
        /// GlobalWaitEventStatistics
        /// </summary>
        /// <returns></returns>
        public async Task<List<GlobalWaitEventStatistics>> GetGlobalWaitEventStatistics()
        {
            // Returns the ten wait events with the largest summed wait time since the server's
            // counters were last reset.
            _logger.Debug("GetGlobalWaitEventStatistics : Started");

            var globalWaitEventStatisticsList = new List<GlobalWaitEventStatistics>();

            await OpenConnection();
            try
            {

                var command = Connection.CreateCommand();
                // Events never counted are filtered out by COUNT_STAR > 0. All three timer columns
                // are divided by 10^12, so SUM_TIMER_WAIT 7000000000000 shows as 7 and
                // AVG_TIMER_WAIT 500000000000 as 0.5.
                command.CommandText =
                    "SELECT " +
                    "EVENT_NAME," +
                    "COUNT_STAR AS `Total_Waits`," +
                    "SUM_TIMER_WAIT/1000000000000 AS `Total_Wait_Time`," +
                    "MAX_TIMER_WAIT/1000000000000 AS `Max_Wait_Time`," +
                    "AVG_TIMER_WAIT/1000000000000 AS `Avg_Wait_Time` " +
                    "FROM performance_schema.events_waits_summary_global_by_event_name " +
                    "WHERE COUNT_STAR > 0 " +
                    "ORDER BY `Total_Wait_Time` DESC LIMIT 10";
                
                _logger.Debug("GetGlobalWaitEventStatistics statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var globalWaitEventStatistics = new GlobalWaitEventStatistics();
                    // Column names are read by the backtick aliases given in the query.
                    globalWaitEventStatistics.EventName = mdr["EVENT_NAME"].ToString();
                    globalWaitEventStatistics.TotalWaits = mdr["Total_Waits"].ToString();
                    globalWaitEventStatistics.TotalWaitTime = mdr["Total_Wait_Time"].ToString();
                    globalWaitEventStatistics.MaxWaitTime = mdr["Max_Wait_Time"].ToString();
                    globalWaitEventStatistics.AvgWaitTime = mdr["Avg_Wait_Time"].ToString();

                    globalWaitEventStatisticsList.Add(globalWaitEventStatistics);
                }
                await mdr.CloseAsync();

                _logger.Debug("GetGlobalWaitEventStatistics : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetGlobalWaitEventStatistics Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return globalWaitEventStatisticsList;
        }
        #endregion

        #region DBUsageStatistics
        /// <summary>
        /// DBUsageStatistics
        /// </summary>
        /// <returns></returns>
        public async Task<List<DBUsageStatistics>> GetDBUsageStatisitcs()
        {
            // Summarises table counts, row counts and storage size per storage engine across every
            // schema visible to the connected user, system schemas included.
            _logger.Debug("GetDBUsageStatisitcs : Started");

            var dBUsageStatisticsList = new List<DBUsageStatistics>();

            await OpenConnection();
            try
            {

                var command = Connection.CreateCommand();
                // Views have a NULL engine and form their own group, which arrives here with an
                // empty Engine. table_rows summing to 2500000 gives round(2.5, 2) followed by M;
                // data_length 3221225472 divided by 1073741824 gives 3 followed by G. index_frac
                // divides total index bytes by total data bytes, so 1 GiB of index over 4 GiB of
                // data gives 0.25.
                command.CommandText =
                    "SELECT engine, count(*) AS table_count, concat(round(sum(table_rows)/1000000,2),'M') AS table_rows, concat(round(sum(data_length)/(1024*1024*1024),2),'G') AS total_data, concat(round(sum(index_length)/(1024*1024*1024),2),'G') AS total_index, concat(round(sum(data_length+index_length)/(1024*1024*1024),2),'G') AS total_size, round(sum(index_length)/sum(data_length),2) AS index_frac "+
                    "  FROM information_schema.TABLES" +
                    "    GROUP BY engine ";

                _logger.Debug("GetGlobalWaitEventStatistics statement :" + command.CommandText);

                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var dBUsageStatistics = new DBUsageStatistics();

                    // Each aggregated value is already text with its suffix, so only ToString is
                    // needed.
                    dBUsageStatistics.Engine = mdr["engine"].ToString();
                    dBUsageStatistics.TableCount = mdr["table_count"].ToString();
                    dBUsageStatistics.TableRows = mdr["table_rows"].ToString();
                    dBUsageStatistics.TotalData = mdr["total_data"].ToString();
                    dBUsageStatistics.TotalIndex = mdr["total_index"].ToString();
                    dBUsageStatistics.TotalSize = mdr["total_size"].ToString();
                    // index_frac has no suffix and is a plain ratio of index bytes to data bytes.
                    dBUsageStatistics.IndexFrac = mdr["index_frac"].ToString();

                    dBUsageStatisticsList.Add(dBUsageStatistics);
                }
                await mdr.CloseAsync();

                _logger.Debug("GetDBUsageStatisitcs : Ended");
            }
            catch (MySqlException ex)
            {
                _logger.Error("GetDBUsageStatisitcs Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return dBUsageStatisticsList;
        }
        #endregion

        #endregion




        #region Dispose Method
        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            // Runs the shared release path with isDisposing true; SuppressFinalize tells the
            // runtime that no finalizer call is needed for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

       
        /// <summary>
        /// Disposes the Connection, so that it goes back to the pool; repeated calls return immediately.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                // Managed objects are touched only on this path; the null-conditional call covers
                // an instance whose Initialize never created a connection.
                Connection?.Dispose();
            }

            // Set even when isDisposing is false, so a later Dispose() call returns at the guard
            // without disposing the connection.
            IsDisposed = true;
        }

        #endregion
    }
}
