/*
 * Wraps one Oracle connection and runs monitoring and administration queries over it: instance
 * details, cache and throughput metrics, sessions, locks, execution plans, SQL and AWR statistics,
 * table, column and index metadata, plus schema creation and setup scripts. A constructor builds
 * the OracleConnection, either from a connection string or from host, port, credentials and
 * service name. After that, each query method opens Connection, runs its statement and closes it
 * again in a finally block. Most tabular reads go through the Dt helpers, which fill a
 * disconnected DataTable and close the connection themselves, so one method can issue several Dt
 * calls in a row. Rows are copied column by column into models whose properties are strings, and
 * database NULLs become empty strings through ToString. Because every method opens and closes the
 * same Connection object, calls on one instance have to run one at a time.
 */
using NLog;

using System.Data;
using System.Text;

using Oracle.ManagedDataAccess.Client;


namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Implements IDisposable, but disposal only records a flag. The OracleConnection in Connection
    /// is opened and closed for each call by the query methods rather than held open between them.
    /// </summary>
    public class OracleDbConnectForQuartz : IDisposable
    {
        /// <summary>
        /// Shared by every method and null until a constructor or an Initialize overload assigns
        /// it. The open helpers check its State before opening, so the same object is reused across
        /// many open and close cycles.
        /// </summary>
        public OracleConnection Connection { get; set; } = null;
        /// <summary>
        /// Set only by the string constructor and read only by the parameterless Initialize. The
        /// five-part constructor builds its own string and leaves this property null.
        /// </summary>
        public string? ConnectionString { get; set; } = null;

        /// <summary>
        /// NLog logger named after this class. Each catch block writes here before rethrowing, and
        /// most query methods also log their start, their end and the statement text at Debug or
        /// Info level.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call returns at once; no other member
        /// reads it.
        /// </summary>
        private bool IsDisposed = false;
        /// <summary>
        /// Stores the string, then lets Initialize() create the connection object without opening
        /// it.
        /// </summary>
        public OracleDbConnectForQuartz(string connectionString)
        {
            ConnectionString = connectionString;
            Initialize();
        }
        /// <summary>
        /// Builds the connection from its parts. The arguments here come as user, password,
        /// service, but Initialize places them into its format string in a different order and maps
        /// each one explicitly.
        /// </summary>
        public OracleDbConnectForQuartz(string ipAddr, string port, string userId, string password, string serviceName)
        {
            Initialize(ipAddr, port, userId, password, serviceName);
        }

        /// <summary>
        /// Creates the OracleConnection from ConnectionString without opening it. A null or empty
        /// string creates nothing, so Connection stays null and the first open call fails when it
        /// reads Connection.State.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (!string.IsNullOrEmpty(ConnectionString))
                {
                    Connection = new OracleConnection(ConnectionString);
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception message when there is one, otherwise the outer message
                // plus its stack trace; most catch blocks below use the same expression. The
                // exception is then rethrown unchanged, so callers still see the original error.
                _logger.Error($"Initialize Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }
        /// <summary>
        /// Builds a TCP connect descriptor. Placeholder {0} takes the host, {1} the port, {2}
        /// serviceName (which goes into the SID= entry), {3} userId and {4} password. Example: port
        /// "1521" produces PORT=1521 inside ADDRESS.
        /// </summary>
        public void Initialize(string ipAddr, string port, string userId, string password, string serviceName)
        {
            string connectionString = string.Format("Data Source = (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVER=DEDICATED)(SID={2})));User Id={3};Password={4};", ipAddr, port, serviceName, userId, password);
            // Replaces whatever Connection referred to before; the previous object is not closed
            // here.
            Connection = new OracleConnection(connectionString);
        }

        /// <summary>
        /// Opens only when the state is anything other than Open, so repeated calls do no harm.
        /// Only OracleException is logged; other exception types, such as one caused by a null
        /// Connection, propagate without a log entry.
        /// </summary>
        public async Task OpenConnection()
        {
            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    await Connection.OpenAsync();
                }
            }
            catch (OracleException ex)
            {
                _logger.Error($"OpenConnection Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }
        /// <summary>
        /// Blocking counterpart of OpenConnection, used by DtSync and by the synchronous session
        /// and history methods.
        /// </summary>
        public void OpenConnectionSync()
        {
            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Connection.Open();
                }
            }
            catch (OracleException ex)
            {
                _logger.Error($"OpenConnection Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }

        /// <summary>
        /// Closes whenever a Connection object exists, whatever its current state. Finally blocks
        /// therefore call it even after a Dt call has already closed the connection.
        /// </summary>
        public async Task CloseConnection()
        {
            try
            {
                if (Connection != null)
                {
                    await Connection.CloseAsync();
                }
            }
            catch (OracleException ex)
            {
                _logger.Error($"CloseConnection Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }
        /// <summary>
        /// Blocking counterpart of CloseConnection, called from the finally blocks of DtSync and
        /// the synchronous list methods.
        /// </summary>
        public void CloseConnectionSync()
        {
            try
            {
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            catch (OracleException ex)
            {
                _logger.Error($"CloseConnection Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }

        /// <summary>
        /// Creates a database user with default tablespace USERS, temporary tablespace TEMP and
        /// unlimited quota on USERS, then grants CREATE SESSION and CREATE TABLE. It returns true
        /// on success. Any OracleException is logged with the failing statement and rethrown, so
        /// the method never returns false.
        /// </summary>
        public async Task<bool> CreateSchema(string schemaName)
        {
            // DDL cannot bind identifiers as parameters, so the name is placed into the statement
            // text. The pattern allows a leading letter followed by letters, digits, _, $ or #.
            // Example: WRT_01 passes, while 1WRT or a name with a space throws ArgumentException.
            // The check runs only for a non-empty name.
            if (!string.IsNullOrEmpty(schemaName) && !System.Text.RegularExpressions.Regex.IsMatch(schemaName, "^[A-Za-z][A-Za-z0-9_$#]*$"))
            {
                throw new ArgumentException("Invalid schema name.", nameof(schemaName));
            }

            // The connection must be open before BeginTransaction, which is why opening comes
            // first.
            await OpenConnection();

            var oraCommand = Connection.CreateCommand();
            // The transaction is started on the shared connection, and the command is bound to it
            // before either statement runs.
            var oraTx = Connection.BeginTransaction();
            try
            {
                try
                {
                    oraCommand.Connection = Connection;
                    oraCommand.Transaction = oraTx;

                    oraCommand.CommandText = $"CREATE USER {schemaName} IDENTIFIED BY 1234 DEFAULT TABLESPACE USERS TEMPORARY TABLESPACE TEMP QUOTA UNLIMITED ON USERS";
                    await oraCommand.ExecuteNonQueryAsync();

                    oraCommand.CommandText = $"GRANT CREATE SESSION, CREATE TABLE TO {schemaName}";
                    await oraCommand.ExecuteNonQueryAsync();

                    // Commit runs only after both statements have succeeded; an error in either
                    // one jumps to the rollback below.
                    await oraTx.CommitAsync();
                }
                catch (OracleException ex)
                {
                    // CommandText still holds whichever of the two statements failed, so the log
                    // entry shows the step that broke.
                    _logger.Error("CreateSchema Error : " + ex.Message + " " + oraCommand.CommandText);
                    await oraTx.RollbackAsync();
                    throw;
                }
            }
            finally
            {
                // Closes through Connection directly rather than CloseConnection, so an error
                // during the close is not logged here.
                await Connection.CloseAsync();
            }

            return true;
        }
        /// <summary>
        /// Lists user names that start with WRT. The Dt helper opens and closes the connection, and
        /// an empty result gives an empty list.
        /// </summary>
        public async Task<List<string>> GetSchemaListAsync()
        {
            _logger.Debug($"GetSchemaListAsync : Started");

            List<string> schemaList = new List<string>();
            try
            {
                // LIKE 'WRT%' keeps names whose first three characters are WRT. Reading DBA_USERS
                // requires access to the dictionary views.
                string statement = "SELECT USERNAME FROM DBA_USERS  WHERE USERNAME LIKE 'WRT%'";

                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Rows are read by column name; a NULL value would become an empty
                            // string.
                            schemaList.Add(row["USERNAME"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"GetSchemaListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            _logger.Debug($"GetSchemaListAsync : Ended");
            return schemaList;
        }
        /// <summary>
        /// Reads identifying fields of the database and instance from v$database and v$instance.
        /// The two views are listed with no join condition, so each database row pairs with each
        /// instance row. Every row overwrites the same OracleInfo, so with several rows the last
        /// one read wins, and with none the object keeps its defaults.
        /// </summary>
        public async Task<OracleInfo> GetOracleInfoAsync()
        {
            _logger.Debug($"GetOracleInfo : Started");
            OracleInfo oracleInfo = new OracleInfo();

            // Opened before the try, so a failed open is logged by OpenConnection and the finally
            // below is never reached.
            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM v$database, v$instance";
                    _logger.Debug($"GetOracleInfo statement :" + command.CommandText);

                    // The reader is closed explicitly after the loop, before the finally block
                    // closes the connection.
                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        oracleInfo.DBID = mdr["DBID"].ToString();
                        oracleInfo.NAME = mdr["NAME"].ToString();
                        oracleInfo.LOG_MODE = mdr["LOG_MODE"].ToString();
                        oracleInfo.INSTANCE_NUMBER = mdr["INSTANCE_NUMBER"].ToString();
                        oracleInfo.HOST_NAME = mdr["HOST_NAME"].ToString();
                        oracleInfo.VERSION = mdr["VERSION"].ToString();
                        // STARTUP_TIME is a date, so its text takes the current culture's date
                        // format.
                        oracleInfo.STARTUP_TIME = mdr["STARTUP_TIME"].ToString();
                        oracleInfo.DATABASE_STATUS = mdr["DATABASE_STATUS"].ToString();

                    }
                    await mdr.CloseAsync();
                }
                _logger.Debug($"GetOracleInfo : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleVersion Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return oracleInfo;
        }
        /// <summary>
        /// Returns one row per plan step for the given SQL id, joining V$SQL_PLAN_STATISTICS_ALL
        /// and V$SQL on SQL id and plan hash. Rows are sorted by SQL id, timestamp, child number
        /// and numeric step id. Each row carries a formatted PLAN_STR line, a RUNTIME_STATS
        /// summary, predicates, profile and object name. Dt opens and closes the connection, and
        /// the finally block calls close once more.
        /// </summary>
        public async Task<List<OracleSqlPlanView>> GetSqlPlanViewAsync(string sqlId)
        {
            List<OracleSqlPlanView> modelList = new List<OracleSqlPlanView>();
            try
            {
                // PLAN_STR begins with 2*(DEPTH+1)-LENGTH(ID)-1 dots, so that deeper steps sit
                // further right. Example: DEPTH 2 with ID '3' gives 2*3-1-1 = 4 dots, while ID
                // '12' at the same depth gives 3. Then come the operation, the options with round
                // brackets turned into square ones, owner.object, a shortened alias, the partition
                // range, parallel tags such as (P2S), temp space, optimizer mode, node, and
                // finally the runtime figures in brackets.
                string statement = @"SELECT DISTINCT  
                                    PARENT_ID PID, ID,
                                    REPLACE(LPAD(' ', 2*(DEPTH+1)-LENGTH(ID)-1), ' ', '.')
                                    ||SUBSTR(' '||TRIM(OPERATION)||DECODE(OPTIONS,NULL,' ',' '||REPLACE(REPLACE(OPTIONS,'(','['),')',']')||' ')||DECODE(OBJECT_OWNER,NULL,OBJECT_NAME,DECODE(OBJECT_NAME,NULL,NULL,OBJECT_OWNER||'.'||OBJECT_NAME)), 1, 100)  
                                    ||DECODE(SIGN(INSTR(OBJECT_ALIAS, OBJECT_NAME)),1, NULL,DECODE(OBJECT_ALIAS,NULL,NULL, ' '||DECODE(SIGN(INSTR(OBJECT_ALIAS, '@')),1, SUBSTR(OBJECT_ALIAS,1,INSTR(OBJECT_ALIAS,'@')-1), OBJECT_ALIAS)||''))  
                                    ||DECODE(PARTITION_START,NULL,NULL, 'ROW LOCATION',NULL,' (Part:'||PARTITION_START||','||PARTITION_STOP||')')   
                                    ||DECODE(OTHER_TAG,'SERIAL_FROM_REMOTE',' (S@R)','SERIAL_TO_PARALLEL',' (S2P)','PARALLEL_TO_PARALLEL',' (P2P)','PARALLEL_TO_SERIAL',' (P2S)','PARALLEL_COMBINED_WITH_PARENT',' (PCWP)','PARALLEL_COMBINED_WITH_CHILD',' (PCWC)')   
                                    ||DECODE(TEMP_SPACE,NULL,NULL,' (Temp:'||DECODE(SIGN(LENGTH(TEMP_SPACE)-6),1,ROUND(TEMP_SPACE/1048576,1)||'M',DECODE(SIGN(LENGTH(TEMP_SPACE)-3),1,ROUND(TEMP_SPACE/1024,1)||'K',TEMP_SPACE))||')')   
                                    ||DECODE(OPTIMIZER,NULL,NULL,'  Optimizer_mode = '||OPTIMIZER)  
                                    ||DECODE(OBJECT_NODE,NULL,NULL,' ('||OBJECT_NODE||')')  

                                    ||DECODE(SUM(NVL(instr(options, 'QC '),0)) OVER (),0, 
                                    decode(c.last_starts, null, null, case when  c.last_starts is not null and (c.last_starts > 0 or last_memory_used > 0) then  '  (starts='|| trim(to_char(nvl(c.last_starts,0),'99,999,999,999,999'))||decode(c.last_starts,0,null, 
                                    ' cr='||trim(to_char(nvl(c.last_cr_buffer_gets,0),'99,999,999,999,999'))||' cu=' ||trim(to_char(nvl(c.last_cu_buffer_gets,0),'99,999,999,999,999')) 
                                    ||' pr='||trim(to_char(nvl(c.last_disk_reads,0),'99,999,999,999,999'))||' pw='||trim(to_char(nvl(c.last_disk_writes,0),'99,999,999,999,999'))  
                                    ||replace(' time='||trim(to_char(round(nvl(c.last_elapsed_time,0)/1000,1),'999,999,999,999'))||'ms','=.','=0.') 
                                    ||decode(last_degree,null,null,1,null,' degree='||last_degree||' ') 
                                    ||decode(policy,null,null,decode(last_memory_used, null, null, 0, null, ' policy='||policy))||decode(last_memory_used,null,null, 0, null, ' mem='||decode(sign(length(last_memory_used)-9),1,round(last_memory_used/(1048576*1024),1)||'G',decode(sign(length(last_memory_used)-6),1,round(last_memory_used/1048576,1)||'M',decode(sign(length(last_memory_used)-3),1,round(last_memory_used/1024,1)||'K',last_memory_used)))) 
                                    ||decode(last_tempseg_size,null,decode(max_tempseg_size,null,null,' tempsize='),' tempsize='||decode(sign(length(last_tempseg_size)-9),1,round(last_tempseg_size/(1048576*1024),1)||'G',decode(sign(length(last_tempseg_size)-6),1,round(last_tempseg_size/1048576,1)||'M',decode(sign(length(last_tempseg_size)-3),1,round(last_tempseg_size/1024,1)||'K',last_tempseg_size)))) 
                                    ||decode(max_tempseg_size,null,null,decode(last_tempseg_size,null,null,',')||'max:'||decode(sign(length(max_tempseg_size)-9),1,round(max_tempseg_size/(1048576*1024),1)||'G',decode(sign(length(max_tempseg_size)-6),1,round(max_tempseg_size/1048576,1)||'M',decode(sign(length(max_tempseg_size)-3),1,round(max_tempseg_size/1024,1)||'K',max_tempseg_size)))) 
                                    ||decode(total_executions,0,null,null,null,' exes='||optimal_executions||'+'||onepass_executions||'+'||multipasses_executions||'='||total_executions||' ') 
                                    ||' rows='||nvl(trim(to_char(c.last_output_rows,'99,999,999,999,999')),0)) 
                                    ||' )' else ' (starts=0)' end) 
                                    ,decode((sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id)), null, null,   
                                    case when  sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id) is not null and (sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id) > 0 or sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id)> 0)   
                                    then  '  (starts='|| trim(to_char(nvl((sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999'))  
                                    ||decode((sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id)),0,null,  
                                    ' cr='||trim(to_char(nvl((sum(c.cr_buffer_gets) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999'))    
                                    ||' cu='||trim(to_char(nvl((sum(c.cu_buffer_gets) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999'))  
                                    ||' pr='||trim(to_char(nvl((sum(c.disk_reads) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999'))  
                                    ||' pw='||trim(to_char(nvl((sum(c.disk_writes) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999'))   
                                    ||replace(' time='||trim(to_char(round(nvl((sum(c.elapsed_time) over (partition by c.plan_hash_value, c.child_number, id)),0)/1000,1),'999,999,999,999'))||'ms','=.','=0.') 
                                    ||decode(sign((sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id))-1),1,replace(replace(replace(replace('('||trim(to_char(round(nvl((sum(c.elapsed_time) over (partition by c.plan_hash_value, c.child_number, id)),0)/(sum(c.starts) over (partition by c.plan_hash_value, c.child_number, id))/1000,1),'999,999,999,999'))||'ms)','=.','=0.'),'(.','(0.'),'(0ms)',''),'(0s)','')) 
                                    ||decode(sum(c.last_degree) over (partition by c.plan_hash_value, c.child_number, id),null,null,1,null,' degree='||(sum(c.last_degree) over (partition by c.plan_hash_value, c.child_number, id))||' ')  
                                    ||decode(max(c.policy) over (partition by c.plan_hash_value, c.child_number, id),null,null,decode(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id),null,null, 0, null, ' policy='||policy))   ||decode(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id),null,null, 0, null, ' mem='||decode(sign(length(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id))-9),1,round(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id)/(1048576*1024),1)||'G',decode(sign(length(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id))-6),1,round(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id)/1048576,1)||'M',decode(sign(length(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id))-3),1,round(sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id)/1024,1)||'K',sum(last_memory_used) over (partition by c.plan_hash_value, c.child_number, id)))))  
                                    ||decode(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id),null,null,' tempsize='||decode(sign(length(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-9),1,round(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/(1048576*1024),1)||'G',decode(sign(length(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-6),1,round(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/1024/1024,1)||'M',decode(sign(length(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-3),1,round(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/1024,1)||'K',sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))))) 
                                    ||decode(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id),null,null, decode(sum(last_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id),null,null,',')||'max='||decode(sign(length(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-9),1,round(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/(1048576*1024),1)||'G',decode(sign(length(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-6),1,round(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/1024/1024,1)||'M',decode(sign(length(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id))-3),1,round(sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)/1024,1)||'K',sum(max_tempseg_size) over (partition by c.plan_hash_value, c.child_number, id)))))
                                    ||decode(sum(c.total_executions) over (partition by c.plan_hash_value, c.child_number, id),0,null,null,null,' exes='  
                                    ||(sum(c.optimal_executions) over (partition by c.plan_hash_value, c.child_number, id))||'+'  
                                    ||(sum(c.onepass_executions) over (partition by c.plan_hash_value, c.child_number, id))||'+'  
                                    ||(sum(c.multipasses_executions) over (partition by c.plan_hash_value, c.child_number, id))||'='  
                                    ||(sum(c.total_executions) over (partition by c.plan_hash_value, c.child_number, id))||' ')  
                                    ||' rows='||trim(to_char(nvl((sum(c.output_rows) over (partition by c.plan_hash_value, c.child_number, id)),0),'99,999,999,999,999')))  
                                    ||' )' else ' (starts=0)' end)  
                                     ) PLAN_STR

                                    , REPLACE(DECODE(STARTS,'','', 0, '', 
                                       DECODE(STARTS,0,NULL,'starts='||LAST_STARTS||'/'||STARTS||', ')  
                                       ||DECODE(CR_BUFFER_GETS,0,NULL,'cr='||LAST_CR_BUFFER_GETS||'/'||CR_BUFFER_GETS||', ')  
                                       ||DECODE(CU_BUFFER_GETS,0,NULL,'cu='||LAST_CU_BUFFER_GETS||'/'||CU_BUFFER_GETS||', ')  
                                       ||DECODE(C.DISK_READS,0,NULL,'pr='||LAST_DISK_READS||'/'||C.DISK_READS||', ')  
                                       ||DECODE(DISK_WRITES,0,NULL,'pw='||LAST_DISK_WRITES||'/'||DISK_WRITES||', ')  
                                       ||DECODE(C.ELAPSED_TIME,0,NULL,'time='||trim(to_char(ROUND(LAST_ELAPSED_TIME/1000,1),'999,999,999,999'))||'ms/'||trim(to_char(ROUND(C.ELAPSED_TIME/1000,1),'999,999,999,999'))||'ms, ')  
                                       ||DECODE(LAST_MEMORY_USED,NULL,NULL,'mem='||LAST_MEMORY_USED||', ')  
                                       ||DECODE(LAST_DEGREE,NULL,NULL,'degree='||LAST_DEGREE||', ')  
                                       ||DECODE(MAX_TEMPSEG_SIZE,NULL,NULL,'last/max_tempsize='||LAST_TEMPSEG_SIZE||'/'||MAX_TEMPSEG_SIZE||', ')  
                                       ||DECODE(TOTAL_EXECUTIONS,0,NULL,NULL,NULL,'exes='||OPTIMAL_EXECUTIONS||'+'||ONEPASS_EXECUTIONS||'+'||MULTIPASSES_EXECUTIONS||'='||TOTAL_EXECUTIONS||', ') 
                                       ||'rows='||trim(to_char(nvl(LAST_OUTPUT_ROWS,0),'999,999,999,999'))||'/'||trim(to_char(nvl(OUTPUT_ROWS,0),'999,999,999,999'))),'=.','=0.') 
                                       ||' '||DECODE(POLICY,NULL,NULL,'( policy='||POLICY||' )') 
                                       RUNTIME_STATS
       
                                    , ACCESS_PREDICATES, FILTER_PREDICATES 
                                    , DECODE(SQL_PROFILE, NULL, NULL, ' *Profile='||SQL_PROFILE) SQL_Profile
                                    , NVL(SQL.SQL_ID, C.SQL_ID) SQL_ID  
                                    , SQL.PLAN_HASH_VALUE
                                    , SQL.CHILD_NUMBER 
                                    , TIMESTAMP 
                                    , OPERATION
                                    , DECODE(OBJECT_OWNER, NULL, NULL, OBJECT_OWNER||'.'||OBJECT_NAME) OBJECT_NAME
                                FROM V$SQL_PLAN_STATISTICS_ALL C, V$SQL SQL 
                                WHERE 1 = 1 
                                  AND SQL.SQL_ID = :sqlId
                                  AND SQL.SQL_ID = C.SQL_ID
                                  AND SQL.PLAN_HASH_VALUE = C.PLAN_HASH_VALUE
                                ORDER BY SQL_ID, TIMESTAMP, CHILD_NUMBER, TO_NUMBER(ID)
                                ";
                // Inside PLAN_STR the runtime figures come from the last execution's columns,
                // unless some step's OPTIONS contains 'QC '; then they are summed per plan hash,
                // child and step. Sizes are scaled by digit count: more than 9 digits in G, more
                // than 6 in M, more than 3 in K. Example: mem 2097152 has 7 digits, so
                // 2097152/1048576 gives 2M. Times are microseconds divided by 1000 to give ms.
                _logger.Debug($"GetOracleExecPlan statement :" + statement);

                // A null sqlId is sent as DBNull, and SQL_ID = NULL never matches, so the list
                // comes back empty. Dt binds by name, so the parameter name must equal the :sqlId
                // placeholder in the text.
                using (DataTable dt = await Dt(statement, new OracleParameter("sqlId", (object)sqlId ?? DBNull.Value)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            OracleSqlPlanView model = new OracleSqlPlanView();
                            model.PID = row["PID"].ToString();
                            model.ID = row["ID"].ToString();
                            // RUNTIME_STATS, read next, lists last/total pairs such as starts=1/5,
                            // with zero counters left out.
                            model.PLAN_STR = row["PLAN_STR"].ToString();

                            model.RUNTIME_STATS = row["RUNTIME_STATS"].ToString();
                            model.ACCESS_PREDICATES = row["ACCESS_PREDICATES"].ToString();
                            model.FILTER_PREDICATES = row["FILTER_PREDICATES"].ToString();
                            model.SQL_PROFILE = row["SQL_PROFILE"].ToString();
                            model.SQL_ID = row["SQL_ID"].ToString();
                            model.PLAN_HASH_VALUE = row["PLAN_HASH_VALUE"].ToString();
                            model.CHILD_NUMBER = row["CHILD_NUMBER"].ToString();
                            model.TIMESTAMP = row["TIMESTAMP"].ToString();
                            model.OPERATION = row["OPERATION"].ToString();
                            model.OBJECT_NAME = row["OBJECT_NAME"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
                _logger.Info($"GetOracleExecPlan : Ended");

            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleExecPlan Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                // Dt has already closed the connection after its fill; this call runs regardless,
                // on both the success and the error path.
                await CloseConnection();
            }
            return modelList;
        }
        /// <summary>
        /// Collects a snapshot of instance metrics: buffer cache and dictionary cache hit ratios,
        /// the session limit, the session count and four per-second rates. Each rate reads a
        /// cumulative v$sysstat counter, waits one second with Thread.Sleep, reads it again and
        /// stores the difference. The call therefore takes at least four seconds and holds its
        /// thread during each wait. Every Dt call opens and closes the connection on its own.
        /// </summary>
        public async Task<OracleMetric> GetOracleMetricAsync()
        {
            _logger.Debug($"GetOracleMetric : Started");

            OracleMetric OracleMetric = new OracleMetric();
            try
            {
                // Hit ratio = (consistent gets + db block gets - physical reads) / (consistent
                // gets + db block gets) * 100, rounded to 2 places. Example: 900 consistent gets,
                // 100 block gets and 50 physical reads give (1000-50)/1000*100 = 95.
                string statement = @"SELECT Sum(Decode(a.name, 'consistent gets', a.value, 0)) ""Consistent Gets"",
                                       Sum(Decode(a.name, 'db block gets', a.value, 0)) ""DB Block Gets"",
                                       Sum(Decode(a.name, 'physical reads', a.value, 0)) ""Physical Reads"",
                                       Round(((Sum(Decode(a.name, 'consistent gets', a.value, 0)) +
                                         Sum(Decode(a.name, 'db block gets', a.value, 0)) -
                                         Sum(Decode(a.name, 'physical reads', a.value, 0))  )/
                                           (Sum(Decode(a.name, 'consistent gets', a.value, 0)) +
                                             Sum(Decode(a.name, 'db block gets', a.value, 0))))
                                             *100,2) Hit_Ratio
                                FROM   v$sysstat a";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only Hit_Ratio is kept from this row; the three raw sums beside it are
                        // not stored.
                        OracleMetric.CacheHitRatio = dt.Rows[0]["Hit_Ratio"].ToString();
                    }
                }

                // Dictionary cache ratio = (1 - misses/gets) * 100, rounded to 2 places. Example:
                // 1000 gets and 20 misses give 98.
                statement = @"SELECT sum(GETS), 
                                    sum(GETMISSES),
                                    round((1 - (sum(GETMISSES) / sum(GETS))) * 100,2) AS Hit_Ratio
                            from v$rowcache";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        OracleMetric.DictionaryCache = dt.Rows[0]["Hit_Ratio"].ToString();
                    }
                }

                statement = @"select * from v$resource_limit
                            where RESOURCE_NAME = 'sessions'";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // LIMIT_VALUE is a text column, and Trim removes the padding around the
                        // number before it is stored.
                        OracleMetric.MaxConnections = dt.Rows[0]["LIMIT_VALUE"].ToString().Trim();
                    }
                }
                statement = @"SELECT COUNT (*) total_cnt
                                , COUNT (DECODE (status, 'ACTIVE', 1, NULL)) active_cnt
                              FROM v$session";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // total_cnt counts every row of v$session, background sessions included.
                        OracleMetric.Connections = dt.Rows[0]["total_cnt"].ToString();
                    }
                }

                // Throughput sums 'user commits' and 'transaction rollbacks' into one counter and
                // takes the difference of two readings. Example: 1500 now and 1620 one second
                // later give Throughput 120.
                long trasaction = 0;
                long trasaction1 = 0;
                statement = @"SELECT sum(s.value) transaction 
                            FROM v$sysstat s
                            where s.NAME in ('user commits','transaction rollbacks')";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // long.Parse throws FormatException if the sum is NULL and its text is
                        // empty. That is not an OracleException, so it leaves the method without
                        // passing through the logging catch below.
                        trasaction = long.Parse(dt.Rows[0]["transaction"].ToString());
                    }
                }
                // The one-second gap turns the difference of two cumulative readings into a
                // per-second figure. Changing the delay changes the unit of every rate below.
                Thread.Sleep(1000);
                statement = @"SELECT sum(s.value) transaction 
                            FROM v$sysstat s
                            where s.NAME in ('user commits','transaction rollbacks')";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        trasaction1 = long.Parse(dt.Rows[0]["transaction"].ToString());
                    }
                }
                // The result is stored as text; a counter reset between the two readings would
                // show up here as a negative number.
                OracleMetric.Throughput = (trasaction1 - trasaction).ToString();


                long value1 = 0;
                long value2 = 0;
                // sum(value) over () puts the combined read and write total on every returned row,
                // so Rows[0] alone holds the full figure.
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total IO requests',
                                'physical write total IO requests'
                                )";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total IO requests',
                                'physical write total IO requests'
                                )";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                // Example: 80000 total IO requests, then 80250 one second later, give Iops 250.
                OracleMetric.Iops = (value2 - value1).ToString();

                // Both variables are reset so that a query returning no rows leaves 0 rather than
                // the previous pair.
                value1 = 0;
                value2 = 0;
                // Same two-sample method, applied to byte counters; the difference is the number
                // of bytes read and written during the one-second wait.
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total bytes',
                                'physical write total bytes'
                                )";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total bytes',
                                'physical write total bytes'
                                )";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                OracleMetric.BytesPerSecond = (value2 - value1).ToString();


                value1 = 0;
                value2 = 0;
                // A single counter, aliased as total so the same reading code can be reused.
                statement = @"SELECT name, value, value total
                            FROM V$SYSSTAT
                            WHERE NAME = 'session logical reads'";
                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, value total
                            FROM V$SYSSTAT
                            WHERE NAME = 'session logical reads'";

                using (DataTable dt = await Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                // Logical reads per second, taken from the difference of the two readings.
                OracleMetric.SessionLogicalRead = (value2 - value1).ToString();

                _logger.Debug($"GetOracleMetric : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleMetric Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return OracleMetric;
        }
        /// <summary>
        /// Blocking copy of GetOracleMetricAsync. It runs the same statements through DtSync and
        /// produces the same fields, with the same four one-second waits.
        /// </summary>
        public OracleMetric GetOracleMetric()
        {
            _logger.Debug($"GetOracleMetric : Started");

            OracleMetric OracleMetric = new OracleMetric();
            try
            {
                string statement = @"SELECT Sum(Decode(a.name, 'consistent gets', a.value, 0)) ""Consistent Gets"",
                                       Sum(Decode(a.name, 'db block gets', a.value, 0)) ""DB Block Gets"",
                                       Sum(Decode(a.name, 'physical reads', a.value, 0)) ""Physical Reads"",
                                       Round(((Sum(Decode(a.name, 'consistent gets', a.value, 0)) +
                                         Sum(Decode(a.name, 'db block gets', a.value, 0)) -
                                         Sum(Decode(a.name, 'physical reads', a.value, 0))  )/
                                           (Sum(Decode(a.name, 'consistent gets', a.value, 0)) +
                                             Sum(Decode(a.name, 'db block gets', a.value, 0))))
                                             *100,2) Hit_Ratio
                                FROM   v$sysstat a";
                // DtSync opens and closes the connection around each statement, exactly as Dt does
                // in the async version.
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        OracleMetric.CacheHitRatio = dt.Rows[0]["Hit_Ratio"].ToString();
                    }
                }

                statement = @"SELECT sum(GETS), 
                                    sum(GETMISSES),
                                    round((1 - (sum(GETMISSES) / sum(GETS))) * 100,2) AS Hit_Ratio
                            from v$rowcache";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        OracleMetric.DictionaryCache = dt.Rows[0]["Hit_Ratio"].ToString();
                    }
                }

                statement = @"select * from v$resource_limit
                            where RESOURCE_NAME = 'sessions'";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        OracleMetric.MaxConnections = dt.Rows[0]["LIMIT_VALUE"].ToString().Trim();
                    }
                }
                statement = @"SELECT COUNT (*) total_cnt
                                , COUNT (DECODE (status, 'ACTIVE', 1, NULL)) active_cnt
                              FROM v$session";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        OracleMetric.Connections = dt.Rows[0]["total_cnt"].ToString();
                    }
                }

                long trasaction = 0;
                long trasaction1 = 0;
                statement = @"SELECT sum(s.value) transaction 
                            FROM v$sysstat s
                            where s.NAME in ('user commits','transaction rollbacks')";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        trasaction = long.Parse(dt.Rows[0]["transaction"].ToString());
                    }
                }
                // Blocks the calling thread for one second between the two readings of the
                // transaction counter.
                Thread.Sleep(1000);
                statement = @"SELECT sum(s.value) transaction 
                            FROM v$sysstat s
                            where s.NAME in ('user commits','transaction rollbacks')";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        trasaction1 = long.Parse(dt.Rows[0]["transaction"].ToString());
                    }
                }
                // Same per-second difference as in the async version.
                OracleMetric.Throughput = (trasaction1 - trasaction).ToString();


                long value1 = 0;
                long value2 = 0;
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total IO requests',
                                'physical write total IO requests'
                                )";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total IO requests',
                                'physical write total IO requests'
                                )";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                OracleMetric.Iops = (value2 - value1).ToString();

                value1 = 0;
                value2 = 0;
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total bytes',
                                'physical write total bytes'
                                )";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, sum(value) over () total
                                FROM V$SYSSTAT
                                WHERE NAME in (
                                'physical read total bytes',
                                'physical write total bytes'
                                )";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                OracleMetric.BytesPerSecond = (value2 - value1).ToString();


                value1 = 0;
                value2 = 0;
                statement = @"SELECT name, value, value total
                            FROM V$SYSSTAT
                            WHERE NAME = 'session logical reads'";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value1 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                Thread.Sleep(1000);
                statement = @"SELECT name, value, value total
                            FROM V$SYSSTAT
                            WHERE NAME = 'session logical reads'";
                using (DataTable dt = DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        value2 = long.Parse(dt.Rows[0]["total"].ToString());
                    }
                }
                OracleMetric.SessionLogicalRead = (value2 - value1).ToString();

                _logger.Debug($"GetOracleMetric : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleMetric Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return OracleMetric;
        }
        /// <summary>
        /// Lists the parameters in sys._vt_parameter whose value differs from the default, plus
        /// five named ones that are always included, sorted by name. Each row becomes a name and
        /// value pair.
        /// </summary>
        public async Task<List<OracleServerStatus>> GetOracleServerStatusListAsync()
        {
            _logger.Debug($"GetOracleServerStatusList : Started");

            List<OracleServerStatus> tiberoServerStatusList = new List<OracleServerStatus>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // The fragments are joined without a space before ORDER BY; the closing
                    // bracket just before it keeps the SQL valid, so keep it if the name list
                    // changes.
                    command.CommandText = "SELECT name \"Parameter Name\", " +
                            "       value \"Value\" " +
                            "FROM sys._vt_parameter " +
                            "WHERE  dflt_value <> value " +
                            "       OR name in ('OPTIMIZER_MODE', 'EX_MEMORY_AUTO_MANAGEMENT', " +
                            "                   'EX_MEMORY_HARD_LIMIT','_WTHR_PER_PROC', 'UNDO_RETENTION')" +
                            "ORDER BY 1";
                    _logger.Debug($"GetOracleServerStatusList statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleServerStatus tiberoServerStatus = new OracleServerStatus();

                        // Columns are read by their quoted aliases, including the space in
                        // "Parameter Name".
                        tiberoServerStatus.VariableName = mdr["Parameter Name"].ToString();
                        tiberoServerStatus.Value = mdr["Value"].ToString();

                        tiberoServerStatusList.Add(tiberoServerStatus);
                    }
                    await mdr.CloseAsync();
                }
                _logger.Debug($"GetOracleServerStatusList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleServerStatusList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                // Runs whether the read succeeds or fails, so the shared connection is closed
                // before the next call.
                await CloseConnection();
            }

            return tiberoServerStatusList;
        }

        /// <summary>
        /// Reads every row of DBA_USERS into OracleUserInfo objects, one per user; date columns
        /// arrive as their ToString text.
        /// </summary>
        public async Task<List<OracleUserInfo>> GetOracleUserListAsync()
        {
            _logger.Debug($"GetOracleUserList : Started");

            List<OracleUserInfo> userList = new List<OracleUserInfo>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // SELECT * is used and columns are then looked up by name, so the view must
                    // expose each of the fourteen names read below.
                    command.CommandText = "SELECT * FROM DBA_USERS";
                    _logger.Debug($"GetOracleUserList statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleUserInfo OracleUserInfo = new OracleUserInfo();

                        OracleUserInfo.USERNAME = mdr["USERNAME"].ToString();

                        OracleUserInfo.PASSWORD = mdr["PASSWORD"].ToString();
                        OracleUserInfo.ACCOUNT_STATUS = mdr["ACCOUNT_STATUS"].ToString();
                        OracleUserInfo.LOCK_DATE = mdr["LOCK_DATE"].ToString();
                        OracleUserInfo.EXPIRY_DATE = mdr["EXPIRY_DATE"].ToString();
                        OracleUserInfo.DEFAULT_TABLESPACE = mdr["DEFAULT_TABLESPACE"].ToString();
                        OracleUserInfo.TEMPORARY_TABLESPACE = mdr["TEMPORARY_TABLESPACE"].ToString();
                        OracleUserInfo.CREATED = mdr["CREATED"].ToString();
                        OracleUserInfo.PROFILE = mdr["PROFILE"].ToString();
                        OracleUserInfo.INITIAL_RSRC_CONSUMER_GROUP = mdr["INITIAL_RSRC_CONSUMER_GROUP"].ToString();
                        OracleUserInfo.EXTERNAL_NAME = mdr["EXTERNAL_NAME"].ToString();
                        OracleUserInfo.PASSWORD_VERSIONS = mdr["PASSWORD_VERSIONS"].ToString();
                        OracleUserInfo.EDITIONS_ENABLED = mdr["EDITIONS_ENABLED"].ToString();
                        OracleUserInfo.AUTHENTICATION_TYPE = mdr["AUTHENTICATION_TYPE"].ToString();

                        userList.Add(OracleUserInfo);
                    }
                    await mdr.CloseAsync();
                }

                _logger.Debug($"GetOracleUserList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleUserList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return userList;
        }
        /// <summary>
        /// Lists sessions with their current SQL text and process program. V$SESSION is joined to
        /// V$SQLAREA on hash value and address, and to V$PROCESS on process address. Sessions with
        /// no current statement drop out of this inner join.
        /// </summary>
        public async Task<List<OracleConnectionInfo>> GetOracleConnectionListAsync()
        {
            _logger.Debug($"GetOracleConnectionListAsync : Started");

            List<OracleConnectionInfo> modelList = new List<OracleConnectionInfo>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    command.CommandText = @"SELECT S.SID,
                                                    S.STATUS,
                                                    S.PROCESS,
                                                    S.SCHEMANAME,
                                                    S.OSUSER,
                                                    A.SQL_TEXT,
                                                    P.PROGRAM
                                            FROM   V$SESSION S,
                                                    V$SQLAREA A,
                                                    V$PROCESS P
                                            WHERE  S.SQL_HASH_VALUE = A.HASH_VALUE
                                            AND    S.SQL_ADDRESS = A.ADDRESS
                                            AND    S.PADDR = P.ADDR";
                    _logger.Debug($"GetOracleConnectionListAsync statement :" + command.CommandText);

                    // ExecuteReader runs synchronously, and rows are then fetched with ReadAsync.
                    // The using block disposes the reader after the explicit CloseAsync.
                    using (OracleDataReader mdr = command.ExecuteReader())
                    {
                        while (await mdr.ReadAsync())
                        {
                            OracleConnectionInfo model = new OracleConnectionInfo();
                            model.SID = mdr["SID"].ToString();
                            model.STATUS = mdr["STATUS"].ToString();
                            model.PROCESS = mdr["PROCESS"].ToString();
                            model.SCHEMANAME = mdr["SCHEMANAME"].ToString();
                            model.OSUSER = mdr["OSUSER"].ToString();
                            model.SQL_TEXT = mdr["SQL_TEXT"].ToString();
                            model.PROGRAM = mdr["PROGRAM"].ToString();

                            modelList.Add(model);
                        }
                        await mdr.CloseAsync();
                    }
                }
                _logger.Debug($"GetOracleConnectionListAsync : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleConnectionListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return modelList;
        }
        /// <summary>
        /// Takes a snapshot of ACTIVE sessions with process, wait event, temp and PGA usage,
        /// current SQL and blocker, producing one OracleActiveSession per row.
        /// </summary>
        public async Task<List<OracleActiveSession>> GetOracleActiveSessionListAsync()
        {
            _logger.Debug($"GetOracleActiveSessionList : Started");

            List<OracleActiveSession> oracleActiveSessionLists = new List<OracleActiveSession>();

            await OpenConnection();

            try
            {
                OracleCommand command = Connection.CreateCommand();
                // Subquery SU sums temp segment blocks per session into a 'sort,hash,lob,other' MB
                // string using db_block_size. Example: 256 SORT blocks at 8192 bytes give
                // 256*8192/1048576 = 2 MB. V$EVENT_NAME and the session side of V$PROCESS are
                // outer joined, so rows remain even without a matching event. BLOCKER has the form
                // instance:session_status. For enq and DFS events, P1 shows two characters from
                // its upper bytes and, after a comma, its low 16 bits.
                command.CommandText = @"SELECT 
                                               INSTANCE_NUMBER INST_ID
                                             --, TO_CHAR(STARTUP_TIME, 'YYMMDD-HH24MISS') INSTUP
                                             --, TO_CHAR(SYSDATE, 'YYMMDD-HH24MISS') TIMESTAMP
                                             , P1.SPID
                                             , P1.PID
                                             , S1.SID
                                             , S1.SERIAL# SERIAL
                                             , DECODE(TYPE, 'USER', S1.USERNAME, NULL, '(no_session)', NVL(S1.USERNAME, DECODE(INSTR(S1.PROGRAM, '('), 0, DECODE(INSTR(S1.TYPE, 'BACKGROUND'), 1, '(BGP)', ''), SUBSTR(S1.PROGRAM, INSTR(S1.PROGRAM, '('), 10)))) DBUSER
                                             , S1.OSUSER CUSER
                                             , S1.PROCESS CPID
                                             , DECODE(S1.STATE, 'WAITING', S1.EVENT) EVENT
                                             , S1.LAST_CALL_ET LAST_CALL
                                             , DECODE(S1.STATUS, 'ACTIVE', ROUND(S1.WAIT_TIME_MICRO / 1000000, 4), ROUND(S1.WAIT_TIME_MICRO / 1000000)) WAIT
                                             , DECODE(S1.STATE, 'WAITING', 'waiting', 'cpu') STATE
                                             , SU.SEGTYPE
                                             , SU.USED_MB ""SORT_MB""
                                             , ROUND(P1.PGA_ALLOC_MEM / 1024 / 1024, 1) ""PGA_MB""
                                             , S1.SQL_ID
                                             , S1.SQL_HASH_VALUE HASH_VALUE
                                             , SQL_CHILD_NUMBER CHILD#
                                             , S1.PREV_SQL_ID
                                             , S1.STATUS
                                             , S1.MACHINE
                                             , SERVICE_NAME
                                             , REPLACE(NVL(S1.PROGRAM, P1.PROGRAM), ' (TNS V1-V3)', '') PROGRAM
                                             , REPLACE(S1.MODULE, ' (TNS V1-V3)', '') MODULE
                                             , S1.ACTION
                                             , S1.TYPE
                                             , DECODE(S1.BLOCKING_SESSION, NULL, NULL, S1.BLOCKING_INSTANCE || ':' || S1.BLOCKING_SESSION || '_' || LOWER(S1.BLOCKING_SESSION_STATUS)) BLOCKER
                                             , TO_CHAR(S1.LOGON_TIME, 'YYMMDD-HH24MISS') LOGON     
                                             , PQ_STATUS
                                             , PDML_STATUS
                                             , PDDL_STATUS     
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'file#', 'gc current block busy', 'file#', 'gc cr grant busy', 'file#', 'gc current grant busy', 'file#', V1.PARAMETER1) PARAM1
                                             , CASE 
                                                 WHEN SUBSTR(S1.EVENT, 1, 3) IN ('enq', 'DFS') THEN CHR(TO_CHAR(BITAND(S1.P1, -16777216)) / 16777215) || CHR(TO_CHAR(BITAND(S1.P1, 16711680) / 65535)) || ',' || TO_CHAR(BITAND(S1.P1, 65535))
                                                 ELSE TO_CHAR(S1.P1)
                                               END AS P1
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'block#', 'gc current block busy', 'block#', 'gc cr grant busy', 'block#', 'gc current grant busy', 'block#', V1.PARAMETER2) PARAM2
                                             , DECODE(S1.EVENT, 'cursor: pin S wait on X', S1.P2 || ', blocking_sid : ' || to_number(substr(to_char(rawtohex(S1.P2RAW)), 1, 8), 'XXXXXXXX'), S1.P2) P2
                                             , S1.P1RAW
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'class#', 'gc current block busy', 'class#', 'gc cr grant busy', 'class#', 'gc current grant busy', 'class#', V1.PARAMETER3) PARAM3
                                             , S1.P3 || CASE 
                                                          WHEN S1.EVENT IN ('read by other session', 'buffer busy waits') THEN ', ' || DECODE(S1.P3, 0, 'NULL', 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (S1.P3 - 15) / 2 || ':' || decode(MOD(S1.P3, 2), 1, 'undo header block', 0, 'undo block'))
                                                          WHEN(    S1.EVENT LIKE 'gc %' 
                                                               AND V1.PARAMETER3 IN ('id#', 'class#')) 
                                               OR (S1.EVENT IN ('gc cr block busy', 'gc current block busy', 'gc cr grant busy', 'gc current grant busy')) THEN ', ' || DECODE(TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) || ROUND(MOD(S1.P3, 16))), 0, NULL, 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) * 16 + ROUND(MOD(S1.P3, 16))) - 15) / 2 || ':' || decode(MOD(TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) || ROUND(MOD(S1.P3, 16))), 2), 1, 'undo header block', 0, 'undo block'))
                                                        END AS P3
                                        FROM V$SESSION S1
                                           , V$INSTANCE I1
                                           , V$EVENT_NAME V1
                                           , V$PROCESS P1
                                           , (SELECT SESSION_ADDR
                                                   , ROUND(SUM(DECODE(SEGTYPE, 'SORT', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SEGTYPE, 'HASH', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SUBSTR(SEGTYPE, 1, 3), 'LOB', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SEGTYPE, 'SORT', 0, 'HASH', 0, DECODE(SUBSTR(SEGTYPE, 1, 3), 'LOB', 0, BLOCKS))) * MAX(S2.VALUE) / 1024 / 1024, 2) USED_MB
                                                   , 'S,H,L,E' SEGTYPE
                                              FROM V$SORT_USAGE S1
                                                 , V$PARAMETER S2
                                              WHERE S2.NAME = 'db_block_size'
                                              GROUP BY SESSION_ADDR) SU
                                        WHERE S1.EVENT = V1.NAME(+)
                                          AND S1.PADDR(+) = P1.ADDR
                                          AND S1.SADDR = SU.SESSION_ADDR(+)
                                          AND S1.STATUS = 'ACTIVE'";
                _logger.Debug($"GetOracleActiveSessionList statement :" + command.CommandText);

                // Neither the command nor the reader is in a using block. The reader is closed
                // after the loop and the connection in the finally block.
                OracleDataReader mdr = await command.ExecuteReaderAsync();
                while (mdr.Read())
                {
                    OracleActiveSession oracleActiveSession = new OracleActiveSession();

                    oracleActiveSession.INST_ID = mdr["INST_ID"].ToString();

                    oracleActiveSession.SPID = mdr["SPID"].ToString();
                    oracleActiveSession.PID = mdr["PID"].ToString();
                    oracleActiveSession.SID = mdr["SID"].ToString();
                    oracleActiveSession.SERIAL = mdr["SERIAL"].ToString();
                    oracleActiveSession.DBUSER = mdr["DBUSER"].ToString();
                    oracleActiveSession.CUSER = mdr["CUSER"].ToString();
                    oracleActiveSession.CPID = mdr["CPID"].ToString();
                    oracleActiveSession.EVENT = mdr["EVENT"].ToString();
                    oracleActiveSession.LAST_CALL = mdr["LAST_CALL"].ToString();
                    // WAIT is WAIT_TIME_MICRO in seconds, kept to 4 decimals for ACTIVE sessions;
                    // here the filter keeps only those.
                    oracleActiveSession.WAIT = mdr["WAIT"].ToString();
                    oracleActiveSession.STATE = mdr["STATE"].ToString();
                    oracleActiveSession.SEGTYPE = mdr["SEGTYPE"].ToString();
                    oracleActiveSession.SORT_MB = mdr["SORT_MB"].ToString();
                    oracleActiveSession.PGA_MB = mdr["PGA_MB"].ToString();
                    oracleActiveSession.SQL_ID = mdr["SQL_ID"].ToString();
                    oracleActiveSession.HASH_VALUE = mdr["HASH_VALUE"].ToString();
                    oracleActiveSession.CHILD = mdr["CHILD#"].ToString();
                    oracleActiveSession.PREV_SQL_ID = mdr["PREV_SQL_ID"].ToString();
                    oracleActiveSession.STATUS = mdr["STATUS"].ToString();
                    oracleActiveSession.MACHINE = mdr["MACHINE"].ToString();
                    oracleActiveSession.SERVICE_NAME = mdr["SERVICE_NAME"].ToString();
                    oracleActiveSession.PROGRAM = mdr["PROGRAM"].ToString();
                    oracleActiveSession.MODULE = mdr["MODULE"].ToString();
                    oracleActiveSession.ACTION = mdr["ACTION"].ToString();
                    oracleActiveSession.TYPE = mdr["TYPE"].ToString();
                    oracleActiveSession.BLOCKER = mdr["BLOCKER"].ToString();
                    oracleActiveSession.LOGON = mdr["LOGON"].ToString();
                    oracleActiveSession.PQ_STATUS = mdr["PQ_STATUS"].ToString();
                    oracleActiveSession.PDML_STATUS = mdr["PDML_STATUS"].ToString();
                    oracleActiveSession.PDDL_STATUS = mdr["PDDL_STATUS"].ToString();
                    oracleActiveSession.PARAM1 = mdr["PARAM1"].ToString();
                    oracleActiveSession.P1 = mdr["P1"].ToString();
                    oracleActiveSession.PARAM2 = mdr["PARAM2"].ToString();
                    oracleActiveSession.P2 = mdr["P2"].ToString();
                    oracleActiveSession.PARAM2 = mdr["PARAM3"].ToString();
                    oracleActiveSession.P2 = mdr["P3"].ToString();

                    oracleActiveSessionLists.Add(oracleActiveSession);
                }
                await mdr.CloseAsync();

                _logger.Debug($"GetOracleActiveSessionList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleActiveSessionList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return oracleActiveSessionLists;
        }
        /// <summary>
        /// Synchronous copy of GetOracleActiveSessionListAsync with the same statement and mapping,
        /// opened and closed with the blocking helpers.
        /// </summary>
        public List<OracleActiveSession> GetOracleActiveSessionList()
        {
            _logger.Debug($"GetOracleActiveSessionList : Started");

            List<OracleActiveSession> oracleActiveSessionLists = new List<OracleActiveSession>();

            OpenConnectionSync();

            try
            {
                OracleCommand command = Connection.CreateCommand();
                // P3 gets a block class name for 'buffer busy waits' and 'read by other session'.
                // Classes 1 to 16 map to fixed names, and higher values map to an undo slot.
                // Example: P3 = 17 gives '#'||(17-15)/2 = #1 and, being odd, 'undo header block',
                // so the result is '17, #1:undo header block'. For the gc busy events the class is
                // rebuilt from MOD(P3/16,16) and MOD(P3,16).
                command.CommandText = @"SELECT 
                                               INSTANCE_NUMBER INST_ID
                                             --, TO_CHAR(STARTUP_TIME, 'YYMMDD-HH24MISS') INSTUP
                                             --, TO_CHAR(SYSDATE, 'YYMMDD-HH24MISS') TIMESTAMP
                                             , P1.SPID
                                             , P1.PID
                                             , S1.SID
                                             , S1.SERIAL# SERIAL
                                             , DECODE(TYPE, 'USER', S1.USERNAME, NULL, '(no_session)', NVL(S1.USERNAME, DECODE(INSTR(S1.PROGRAM, '('), 0, DECODE(INSTR(S1.TYPE, 'BACKGROUND'), 1, '(BGP)', ''), SUBSTR(S1.PROGRAM, INSTR(S1.PROGRAM, '('), 10)))) DBUSER
                                             , S1.OSUSER CUSER
                                             , S1.PROCESS CPID
                                             , DECODE(S1.STATE, 'WAITING', S1.EVENT) EVENT
                                             , S1.LAST_CALL_ET LAST_CALL
                                             , DECODE(S1.STATUS, 'ACTIVE', ROUND(S1.WAIT_TIME_MICRO / 1000000, 4), ROUND(S1.WAIT_TIME_MICRO / 1000000)) WAIT
                                             , DECODE(S1.STATE, 'WAITING', 'waiting', 'cpu') STATE
                                             , SU.SEGTYPE
                                             , SU.USED_MB ""SORT_MB""
                                             , ROUND(P1.PGA_ALLOC_MEM / 1024 / 1024, 1) ""PGA_MB""
                                             , S1.SQL_ID
                                             , S1.SQL_HASH_VALUE HASH_VALUE
                                             , SQL_CHILD_NUMBER CHILD#
                                             , S1.PREV_SQL_ID
                                             , S1.STATUS
                                             , S1.MACHINE
                                             , SERVICE_NAME
                                             , REPLACE(NVL(S1.PROGRAM, P1.PROGRAM), ' (TNS V1-V3)', '') PROGRAM
                                             , REPLACE(S1.MODULE, ' (TNS V1-V3)', '') MODULE
                                             , S1.ACTION
                                             , S1.TYPE
                                             , DECODE(S1.BLOCKING_SESSION, NULL, NULL, S1.BLOCKING_INSTANCE || ':' || S1.BLOCKING_SESSION || '_' || LOWER(S1.BLOCKING_SESSION_STATUS)) BLOCKER
                                             , TO_CHAR(S1.LOGON_TIME, 'YYMMDD-HH24MISS') LOGON     
                                             , PQ_STATUS
                                             , PDML_STATUS
                                             , PDDL_STATUS     
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'file#', 'gc current block busy', 'file#', 'gc cr grant busy', 'file#', 'gc current grant busy', 'file#', V1.PARAMETER1) PARAM1
                                             , CASE 
                                                 WHEN SUBSTR(S1.EVENT, 1, 3) IN ('enq', 'DFS') THEN CHR(TO_CHAR(BITAND(S1.P1, -16777216)) / 16777215) || CHR(TO_CHAR(BITAND(S1.P1, 16711680) / 65535)) || ',' || TO_CHAR(BITAND(S1.P1, 65535))
                                                 ELSE TO_CHAR(S1.P1)
                                               END AS P1
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'block#', 'gc current block busy', 'block#', 'gc cr grant busy', 'block#', 'gc current grant busy', 'block#', V1.PARAMETER2) PARAM2
                                             , DECODE(S1.EVENT, 'cursor: pin S wait on X', S1.P2 || ', blocking_sid : ' || to_number(substr(to_char(rawtohex(S1.P2RAW)), 1, 8), 'XXXXXXXX'), S1.P2) P2
                                             , S1.P1RAW
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'class#', 'gc current block busy', 'class#', 'gc cr grant busy', 'class#', 'gc current grant busy', 'class#', V1.PARAMETER3) PARAM3
                                             , S1.P3 || CASE 
                                                          WHEN S1.EVENT IN ('read by other session', 'buffer busy waits') THEN ', ' || DECODE(S1.P3, 0, 'NULL', 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (S1.P3 - 15) / 2 || ':' || decode(MOD(S1.P3, 2), 1, 'undo header block', 0, 'undo block'))
                                                          WHEN(    S1.EVENT LIKE 'gc %' 
                                                               AND V1.PARAMETER3 IN ('id#', 'class#')) 
                                               OR (S1.EVENT IN ('gc cr block busy', 'gc current block busy', 'gc cr grant busy', 'gc current grant busy')) THEN ', ' || DECODE(TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) || ROUND(MOD(S1.P3, 16))), 0, NULL, 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) * 16 + ROUND(MOD(S1.P3, 16))) - 15) / 2 || ':' || decode(MOD(TO_NUMBER(ROUND(MOD(S1.P3 / 16, 16)) || ROUND(MOD(S1.P3, 16))), 2), 1, 'undo header block', 0, 'undo block'))
                                                        END AS P3
                                        FROM V$SESSION S1
                                           , V$INSTANCE I1
                                           , V$EVENT_NAME V1
                                           , V$PROCESS P1
                                           , (SELECT SESSION_ADDR
                                                   , ROUND(SUM(DECODE(SEGTYPE, 'SORT', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SEGTYPE, 'HASH', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SUBSTR(SEGTYPE, 1, 3), 'LOB', BLOCKS, 0)) * MAX(S2.VALUE) / 1024 / 1024, 2) || ',' || ROUND(SUM(DECODE(SEGTYPE, 'SORT', 0, 'HASH', 0, DECODE(SUBSTR(SEGTYPE, 1, 3), 'LOB', 0, BLOCKS))) * MAX(S2.VALUE) / 1024 / 1024, 2) USED_MB
                                                   , 'S,H,L,E' SEGTYPE
                                              FROM V$SORT_USAGE S1
                                                 , V$PARAMETER S2
                                              WHERE S2.NAME = 'db_block_size'
                                              GROUP BY SESSION_ADDR) SU
                                        WHERE S1.EVENT = V1.NAME(+)
                                          AND S1.PADDR(+) = P1.ADDR
                                          AND S1.SADDR = SU.SESSION_ADDR(+)
                                          AND S1.STATUS = 'ACTIVE'";
                _logger.Debug($"GetOracleActiveSessionList statement :" + command.CommandText);

                // The blocking ExecuteReader and Read keep this whole path synchronous, to match
                // OpenConnectionSync.
                OracleDataReader mdr = command.ExecuteReader();
                while (mdr.Read())
                {
                    OracleActiveSession oracleActiveSession = new OracleActiveSession();

                    oracleActiveSession.INST_ID = mdr["INST_ID"].ToString();

                    oracleActiveSession.SPID = mdr["SPID"].ToString();
                    oracleActiveSession.PID = mdr["PID"].ToString();
                    oracleActiveSession.SID = mdr["SID"].ToString();
                    oracleActiveSession.SERIAL = mdr["SERIAL"].ToString();
                    oracleActiveSession.DBUSER = mdr["DBUSER"].ToString();
                    oracleActiveSession.CUSER = mdr["CUSER"].ToString();
                    oracleActiveSession.CPID = mdr["CPID"].ToString();
                    oracleActiveSession.EVENT = mdr["EVENT"].ToString();
                    oracleActiveSession.LAST_CALL = mdr["LAST_CALL"].ToString();
                    oracleActiveSession.WAIT = mdr["WAIT"].ToString();
                    oracleActiveSession.STATE = mdr["STATE"].ToString();
                    oracleActiveSession.SEGTYPE = mdr["SEGTYPE"].ToString();
                    oracleActiveSession.SORT_MB = mdr["SORT_MB"].ToString();
                    oracleActiveSession.PGA_MB = mdr["PGA_MB"].ToString();
                    oracleActiveSession.SQL_ID = mdr["SQL_ID"].ToString();
                    oracleActiveSession.HASH_VALUE = mdr["HASH_VALUE"].ToString();
                    oracleActiveSession.CHILD = mdr["CHILD#"].ToString();
                    oracleActiveSession.PREV_SQL_ID = mdr["PREV_SQL_ID"].ToString();
                    oracleActiveSession.STATUS = mdr["STATUS"].ToString();
                    oracleActiveSession.MACHINE = mdr["MACHINE"].ToString();
                    oracleActiveSession.SERVICE_NAME = mdr["SERVICE_NAME"].ToString();
                    oracleActiveSession.PROGRAM = mdr["PROGRAM"].ToString();
                    oracleActiveSession.MODULE = mdr["MODULE"].ToString();
                    oracleActiveSession.ACTION = mdr["ACTION"].ToString();
                    oracleActiveSession.TYPE = mdr["TYPE"].ToString();
                    oracleActiveSession.BLOCKER = mdr["BLOCKER"].ToString();
                    oracleActiveSession.LOGON = mdr["LOGON"].ToString();
                    oracleActiveSession.PQ_STATUS = mdr["PQ_STATUS"].ToString();
                    oracleActiveSession.PDML_STATUS = mdr["PDML_STATUS"].ToString();
                    oracleActiveSession.PDDL_STATUS = mdr["PDDL_STATUS"].ToString();
                    oracleActiveSession.PARAM1 = mdr["PARAM1"].ToString();
                    oracleActiveSession.P1 = mdr["P1"].ToString();
                    oracleActiveSession.PARAM2 = mdr["PARAM2"].ToString();
                    oracleActiveSession.P2 = mdr["P2"].ToString();
                    oracleActiveSession.PARAM2 = mdr["PARAM3"].ToString();
                    oracleActiveSession.P2 = mdr["P3"].ToString();

                    oracleActiveSessionLists.Add(oracleActiveSession);
                }
                mdr.Close();

                _logger.Debug($"GetOracleActiveSessionList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleActiveSessionList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                // Blocking close, so the method does not return until the shared connection is
                // closed.
                CloseConnectionSync();
            }
            return oracleActiveSessionLists;
        }
        /// <summary>
        /// Returns the V$SQL statistics for one SQL id as a single OracleSqlStatistics. Every row
        /// overwrites the same model, so the values left are those of the last row in the ORDER BY:
        /// SQL id, hash, LAST_ACTIVE_TIME descending, child number. That is the least recently
        /// active cursor of the last hash. With no rows, every property keeps its default.
        /// </summary>
        public async Task<OracleSqlStatistics> GetSqlExecutionStatisticsAsync(string sqlId)
        {
            _logger.Info($"GetSqlExecutionStatisticsAsync : Started");

            OracleSqlStatistics model = new OracleSqlStatistics();
            string statement = string.Empty;
            try
            {
                statement = @"SELECT  
                            'V$SQL' GB,  
                            SUBSTR(SQL_TEXT,1,500) SQL_TEXT, DBMS_LOB.SUBSTR(SQL_FULLTEXT,3000,1) SQL_FULLTEXT,  
                            SQL_ID, CHILD_NUMBER, OLD_HASH_VALUE, PLAN_HASH_VALUE, SQL_PROFILE, SQL_PATCH, SQL_PLAN_BASELINE, MODULE, 
                            DECODE(PROGRAM_ID, 0, NULL, (SELECT LOWER(OWNER||'.'||OBJECT_NAME||' ['||OBJECT_TYPE||']') FROM DBA_OBJECTS D WHERE D.OBJECT_ID = PROGRAM_ID AND ROWNUM =1)) PLSQL_NAME, PROGRAM_LINE#, 
                            (select 
                                         case 
                                      when instr(sql_text, '/*') > 0 then
                                        trim(substr(sql_text, instr(sql_text, '/*')+2, instr(sql_text, '*/',instr(sql_text, '/*'))-instr(sql_text, '/*')-2))  
                                    else null 
                                    end 

                                      from v$sql s1 where s1.sql_id = v.sql_id and rownum = 1) do_id, 
                            TO_CHAR(TO_DATE(FIRST_LOAD_TIME, 'YYYY-MM-DD/HH24:MI:SS'),'YYMMDD-HH24MISS') FIRST_LOAD_TIME, LOADED_VERSIONS, 
                            -- DECODE(PROGRAM_ID, 0, NULL, (SELECT LOWER(OWNER||'.'||OBJECT_NAME||'.'||PROCEDURE_NAME||']') FROM DBA_PROCEDURES D WHERE D.OBJECT_ID = PROGRAM_ID AND ROWNUM =1)) PLSQL_NAME, PROGRAM_LINE#, TO_CHAR(TO_DATE(FIRST_LOAD_TIME, 'YYYY-MM-DD/HH24:MI:SS'),'YYMMDD-HH24MISS') FIRST_LOAD_TIME, LOADED_VERSIONS, 
                            TO_CHAR(TO_DATE(LAST_LOAD_TIME, 'YYYY-MM-DD/HH24:MI:SS'),'YYMMDD-HH24MISS')  LAST_LOAD_TIME, TO_CHAR(LAST_ACTIVE_TIME, 'YYMMDD-HH24MISS') LAST_ACTIVE_TIME, TRIM(TO_CHAR(EXECUTIONS,'99,999,999,999,999')) EXECUTIONS,        ROUND(EXECUTIONS/(DECODE((LAST_ACTIVE_TIME-TO_DATE(LAST_LOAD_TIME,'YYYY-MM-DD/HH24:MI:SS')),0,1,(LAST_ACTIVE_TIME-TO_DATE(LAST_LOAD_TIME,'YYYY-MM-DD/HH24:MI:SS')))*86400),5) ""EXEC_PER_SECOND"",  
                            TRIM(TO_CHAR(ROUND(BUFFER_GETS/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9'))  BUFFER_GETS_AVG, 
                            TRIM(TO_CHAR(ROUND(BUFFER_GETS/DECODE(EXECUTIONS,0,1,EXECUTIONS)/CEIL((DECODE(ROWS_PROCESSED,0,1,ROWS_PROCESSED)/DECODE(EXECUTIONS,0,1,EXECUTIONS))),1),'99,999,999,999,999.9')) BUFFER_GETS_PER_ROW,
                            TRIM(TO_CHAR(ROUND(DISK_READS/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) DISK_READS_AVG, 
                            REPLACE(ROUND((((BUFFER_GETS-DISK_READS)/DECODE(BUFFER_GETS,0,1,BUFFER_GETS)))*100,1)||'%','(.','(0.')  SQL_CACHE_HIT_RATIO,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CPU_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.999'),' .','0.')) ""CPU_TIME_AVG(ms)"", 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(ELAPSED_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.999'),' .','0.')) ""ELAPSED_TIME_AVG(ms)"", 
                            REPLACE(ROUND(((ELAPSED_TIME-CPU_TIME)*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME)),1)||'%','(.','(0.')  WAIT_RATIO, 
                            ROUND(PX_SERVERS_EXECUTIONS/DECODE(EXECUTIONS,0,1,EXECUTIONS)) PX_SERVER_EXECS_AVG, 
                            TRIM(TO_CHAR(ROUND(DIRECT_WRITES/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) DIRECT_WRITES_AVG,  
                            TRIM(TO_CHAR(ROUND(ROWS_PROCESSED/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) ROWS_PROCESSED_AVG, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(APPLICATION_WAIT_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(APPLICATION_WAIT_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') APPLICATION_WAIT_TIME, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CONCURRENCY_WAIT_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(CONCURRENCY_WAIT_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') CONCURRENCY_WAIT_TIME, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CLUSTER_WAIT_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(CLUSTER_WAIT_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') CLUSTER_WAIT_TIME, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(USER_IO_WAIT_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(USER_IO_WAIT_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') USER_IO_WAIT_TIME, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(PLSQL_EXEC_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(PLSQL_EXEC_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') PLSQL_EXEC_TIME, 
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(JAVA_EXEC_TIME/DECODE(EXECUTIONS,0,1,EXECUTIONS)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(JAVA_EXEC_TIME*100/DECODE(ELAPSED_TIME,0,1,ELAPSED_TIME),1)||'%)','(.','(0.') JAVA_EXEC_TIME, 
                            DECODE(command_type, 189, 'merge into',(select lower(name) from audit_actions aa where aa.action = command_type)) cmd, 
                            IS_BIND_SENSITIVE, IS_BIND_AWARE, IS_SHAREABLE, 
                            TRIM(TO_CHAR(ROUND(IO_CELL_OFFLOAD_ELIGIBLE_BYTES/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) IO_CELL_OFFLOAD_ELIGIBLE_AVG, 
                            TRIM(TO_CHAR(ROUND(IO_CELL_OFFLOAD_RETURNED_BYTES/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) IO_CELL_OFFLOAD_RETURNED_AVG, 
                            TRIM(TO_CHAR(ROUND(IO_CELL_UNCOMPRESSED_BYTES/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) IO_CELL_UNCOMPRESSED_AVG, 
                            TRIM(TO_CHAR(ROUND(IO_INTERCONNECT_BYTES/DECODE(EXECUTIONS,0,1,EXECUTIONS),1),'99,999,999,999,999.9')) IO_INTERCONNECT_AVG, 
                            LOCKED_TOTAL, PINNED_TOTAL, 
                            BUFFER_GETS, DISK_READS, CPU_TIME, ELAPSED_TIME, ROWS_PROCESSED, INVALIDATIONS, PARSE_CALLS, DIRECT_WRITES, 
                            IO_CELL_OFFLOAD_ELIGIBLE_BYTES, IO_CELL_OFFLOAD_RETURNED_BYTES, IO_CELL_UNCOMPRESSED_BYTES, IO_INTERCONNECT_BYTES, 
                            PX_SERVERS_EXECUTIONS, END_OF_FETCH_COUNT, USERS_EXECUTING, LOADS, 
                            FETCHES, ROUND(FETCHES/DECODE(EXECUTIONS,0,1,EXECUTIONS)) FETCHES_AVG, SORTS, 
                            OPTIMIZER_MODE, OPTIMIZER_COST, OPTIMIZER_ENV_HASH_VALUE, PARSING_USER_ID,  
                            PARSING_SCHEMA_ID, PARSING_SCHEMA_NAME, KEPT_VERSIONS, ADDRESS, TYPE_CHK_HEAP,  
                            PROGRAM_ID, PROGRAM_LINE#,  
                            SERVICE, SERVICE_HASH, MODULE, MODULE_HASH, ACTION, ACTION_HASH, SERIALIZABLE_ABORTS, SHARABLE_MEM, 
                            PERSISTENT_MEM, RUNTIME_MEM, OPEN_VERSIONS, USERS_OPENING,  
                            OUTLINE_CATEGORY, OUTLINE_SID, CHILD_ADDRESS, SQLTYPE, REMOTE, OBJECT_STATUS,  
                            LITERAL_HASH_VALUE, IS_OBSOLETE, CHILD_LATCH, -- PROGRAM_ID, PROGRAM_LINE#,  
                            TO_CHAR(EXACT_MATCHING_SIGNATURE) EXACT_MATCHING_SIGNATURE, TO_CHAR(FORCE_MATCHING_SIGNATURE) FORCE_MATCHING_SIGNATURE, RAWTOHEX(BIND_DATA) BIND_DATA 
                            FROM ( 
                            SELECT * FROM V$SQL T 
                              WHERE SQL_ID = :sqlId

                            ) V 
                            ORDER BY SQL_ID, HASH_VALUE, LAST_ACTIVE_TIME DESC, CHILD_NUMBER
                            ";

                // The full statement text is logged at Info level on every call.
                _logger.Info("GetSqlExecutionStatisticsAsync statement1 : " + statement);

                // Only the SQL id is bound. Dt opens and closes the connection around the fill.
                using (DataTable dt = await Dt(statement, new OracleParameter("sqlId", (object)sqlId ?? DBNull.Value)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each assignment overwrites the single model, so only the last row's
                            // values remain after the loop.
                            model.GB = row["GB"].ToString();
                            model.SQL_TEXT = row["SQL_TEXT"].ToString();
                            model.SQL_FULLTEXT = row["SQL_FULLTEXT"].ToString();
                            model.SQL_ID = row["SQL_ID"].ToString();
                            model.CHILD_NUMBER = row["CHILD_NUMBER"].ToString();
                            model.OLD_HASH_VALUE = row["OLD_HASH_VALUE"].ToString();
                            model.PLAN_HASH_VALUE = row["PLAN_HASH_VALUE"].ToString();
                            model.SQL_PROFILE = row["SQL_PROFILE"].ToString();
                            model.SQL_PATCH = row["SQL_PATCH"].ToString();
                            model.SQL_PLAN_BASELINE = row["SQL_PLAN_BASELINE"].ToString();
                            model.MODULE = row["MODULE"].ToString();
                            model.PLSQL_NAME = row["PLSQL_NAME"].ToString();
                            model.PROGRAM_LINE = row["PROGRAM_LINE#"].ToString();
                            model.DO_ID = row["DO_ID"].ToString();
                            model.FIRST_LOAD_TIME = row["FIRST_LOAD_TIME"].ToString();
                            model.LOADED_VERSIONS = row["LOADED_VERSIONS"].ToString();
                            model.LAST_LOAD_TIME = row["LAST_LOAD_TIME"].ToString();
                            model.LAST_ACTIVE_TIME = row["LAST_ACTIVE_TIME"].ToString();
                            model.EXECUTIONS = row["EXECUTIONS"].ToString();
                            model.EXEC_PER_SECOND = row["EXEC_PER_SECOND"].ToString();
                            model.BUFFER_GETS_AVG = row["BUFFER_GETS_AVG"].ToString();
                            model.BUFFER_GETS_PER_ROW = row["BUFFER_GETS_PER_ROW"].ToString();
                            model.DISK_READS_AVG = row["DISK_READS_AVG"].ToString();
                            model.SQL_CACHE_HIT_RATIO = row["SQL_CACHE_HIT_RATIO"].ToString();
                            // Aliases containing brackets, such as CPU_TIME_AVG(ms), were quoted
                            // in the SQL and are looked up here by that exact text.
                            model.CPU_TIME_AVG = row["CPU_TIME_AVG(ms)"].ToString();
                            model.ELAPSED_TIME_AVG = row["ELAPSED_TIME_AVG(ms)"].ToString();
                            model.WAIT_RATIO = row["WAIT_RATIO"].ToString();
                            model.PX_SERVER_EXECS_AVG = row["PX_SERVER_EXECS_AVG"].ToString();
                            model.ROWS_PROCESSED_AVG = row["ROWS_PROCESSED_AVG"].ToString();
                            model.APPLICATION_WAIT_TIME = row["APPLICATION_WAIT_TIME"].ToString();
                            model.CONCURRENCY_WAIT_TIME = row["CONCURRENCY_WAIT_TIME"].ToString();
                            model.CLUSTER_WAIT_TIME = row["CLUSTER_WAIT_TIME"].ToString();
                            model.USER_IO_WAIT_TIME = row["USER_IO_WAIT_TIME"].ToString();
                            model.PLSQL_EXEC_TIME = row["PLSQL_EXEC_TIME"].ToString();
                            model.JAVA_EXEC_TIME = row["JAVA_EXEC_TIME"].ToString();
                            model.CMD = row["CMD"].ToString();
                            model.IS_BIND_SENSITIVE = row["IS_BIND_SENSITIVE"].ToString();
                            model.IS_BIND_AWARE = row["IS_BIND_AWARE"].ToString();
                            model.IS_SHAREABLE = row["IS_SHAREABLE"].ToString();
                            model.IO_CELL_OFFLOAD_ELIGIBLE_AVG = row["IO_CELL_OFFLOAD_ELIGIBLE_AVG"].ToString();
                            model.IO_CELL_OFFLOAD_RETURNED_AVG = row["IO_CELL_OFFLOAD_RETURNED_AVG"].ToString();
                            model.IO_INTERCONNECT_AVG = row["IO_INTERCONNECT_AVG"].ToString();
                            model.LOCKED_TOTAL = row["LOCKED_TOTAL"].ToString();
                            model.PINNED_TOTAL = row["PINNED_TOTAL"].ToString();
                            model.BUFFER_GETS = row["BUFFER_GETS"].ToString();
                            model.DISK_READS = row["DISK_READS"].ToString();
                            model.CPU_TIME = row["CPU_TIME"].ToString();
                            model.ELAPSED_TIME = row["ELAPSED_TIME"].ToString();
                            model.ROWS_PROCESSED = row["ROWS_PROCESSED"].ToString();
                            model.INVALIDATIONS = row["INVALIDATIONS"].ToString();
                            model.PARSE_CALLS = row["PARSE_CALLS"].ToString();
                            model.DIRECT_WRITES = row["DIRECT_WRITES"].ToString();
                            model.IO_CELL_OFFLOAD_ELIGIBLE_BYTES = row["IO_CELL_OFFLOAD_ELIGIBLE_BYTES"].ToString();
                            model.IO_CELL_OFFLOAD_RETURNED_BYTES = row["IO_CELL_OFFLOAD_RETURNED_BYTES"].ToString();
                            model.IO_CELL_UNCOMPRESSED_BYTES = row["IO_CELL_UNCOMPRESSED_BYTES"].ToString();
                            model.IO_INTERCONNECT_BYTES = row["IO_INTERCONNECT_BYTES"].ToString();
                            model.PX_SERVERS_EXECUTIONS = row["PX_SERVERS_EXECUTIONS"].ToString();
                            model.END_OF_FETCH_COUNT = row["END_OF_FETCH_COUNT"].ToString();
                            model.USERS_EXECUTING = row["USERS_EXECUTING"].ToString();
                            model.LOADS = row["LOADS"].ToString();
                            model.FETCHES = row["FETCHES"].ToString();
                            model.FETCHES_AVG = row["FETCHES_AVG"].ToString();
                            model.SORTS = row["SORTS"].ToString();
                            model.OPTIMIZER_MODE = row["OPTIMIZER_MODE"].ToString();
                            model.OPTIMIZER_COST = row["OPTIMIZER_COST"].ToString();
                            model.OPTIMIZER_ENV_HASH_VALUE = row["OPTIMIZER_ENV_HASH_VALUE"].ToString();
                            model.PARSING_USER_ID = row["PARSING_USER_ID"].ToString();
                            model.PARSING_SCHEMA_ID = row["PARSING_SCHEMA_ID"].ToString();
                            model.PARSING_SCHEMA_NAME = row["PARSING_SCHEMA_NAME"].ToString();
                            model.KEPT_VERSIONS = row["KEPT_VERSIONS"].ToString();
                            model.ADDRESS = row["ADDRESS"].ToString();
                            model.TYPE_CHK_HEAP = row["TYPE_CHK_HEAP"].ToString();
                            model.SERVICE = row["SERVICE"].ToString();
                            model.SERVICE_HASH = row["SERVICE_HASH"].ToString();
                            model.MODULE = row["MODULE"].ToString();
                            model.MODULE_HASH = row["MODULE_HASH"].ToString();
                            model.ACTION = row["ACTION"].ToString();
                            model.ACTION_HASH = row["ACTION_HASH"].ToString();
                            model.SERIALIZABLE_ABORTS = row["SERIALIZABLE_ABORTS"].ToString();
                            model.OPEN_VERSIONS = row["OPEN_VERSIONS"].ToString();
                            model.USERS_OPENING = row["USERS_OPENING"].ToString();
                            model.OUTLINE_CATEGORY = row["OUTLINE_CATEGORY"].ToString();
                            model.OUTLINE_SID = row["OUTLINE_SID"].ToString();
                            model.CHILD_ADDRESS = row["CHILD_ADDRESS"].ToString();
                            model.SQLTYPE = row["SQLTYPE"].ToString();
                            model.REMOTE = row["REMOTE"].ToString();
                            model.OBJECT_STATUS = row["OBJECT_STATUS"].ToString();
                            model.CHILD_LATCH = row["CHILD_LATCH"].ToString();
                            model.FORCE_MATCHING_SIGNATURE = row["FORCE_MATCHING_SIGNATURE"].ToString();
                            model.BIND_DATA = row["BIND_DATA"].ToString();
                        }
                    }
                }

                _logger.Info($"GetSqlExecutionStatisticsAsync : Ended");
            }
            catch (Exception ex)
            {
                // This catch takes Exception, so a missing column or a conversion error is also
                // logged before the rethrow.
                _logger.Error($"GetSqlExecutionStatisticsAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return model;
        }
        /// <summary>
        /// Reads AWR history for one SQL id, plan hash and snapshot in one database. The single
        /// OracleAwrStatistics returned holds the values of the last row read.
        /// </summary>
        public async Task<OracleAwrStatistics> GetSqlAwrStatisticsListAsync(string dbId, string sqlId, string planHashValue, string snapId)
        {
            _logger.Info($"GetSqlAwrStatisticsListAsync : Started");

            OracleAwrStatistics model = new OracleAwrStatistics();
            string statement = string.Empty;
            try
            {
                // DELTA_MIN is END_INTERVAL_TIME minus the previous end time for the same instance
                // and SQL id, counted as days*1440 + hours*60 + minutes. LAG defaults to the row's
                // own time, so the first row in each partition gives 0. Wait columns show ms per
                // execution followed by the share of elapsed time. Example: 200000 µs of IO wait
                // over 1000000 µs elapsed with 2 executions gives '100.0 (20%)'.
                statement = @"SELECT 
                            'AWR' GB, 
                            T.SNAP_ID, 
                            TO_CHAR(BEGIN_INTERVAL_TIME, 'YYMMDD-HH24MISS') SNAP_BEGIN_TIME,
                            TO_CHAR(END_INTERVAL_TIME, 'YYMMDD-HH24MISS') SNAP_END_TIME,
                            EXTRACT(DAY FROM (END_INTERVAL_TIME - LAG(END_INTERVAL_TIME,1,END_INTERVAL_TIME) OVER  (PARTITION BY T.INSTANCE_NUMBER, SQL_ID ORDER BY END_INTERVAL_TIME)))*1440 +
                            EXTRACT(HOUR FROM (END_INTERVAL_TIME - LAG(END_INTERVAL_TIME,1,END_INTERVAL_TIME) OVER  (PARTITION BY T.INSTANCE_NUMBER, SQL_ID ORDER BY END_INTERVAL_TIME)))*60 +
                            EXTRACT(MINUTE FROM (END_INTERVAL_TIME - LAG(END_INTERVAL_TIME,1,END_INTERVAL_TIME) OVER  (PARTITION BY T.INSTANCE_NUMBER, SQL_ID ORDER BY END_INTERVAL_TIME))) DELTA_MIN,
                            T.INSTANCE_NUMBER INST_ID, 
                            SQL_ID, PLAN_HASH_VALUE, 
                            (SELECT SUBSTR(SQL_TEXT,1,50)||'...' FROM DBA_HIST_SQLTEXT S1 WHERE S1.DBID = T.DBID AND S1.SQL_ID = T.SQL_ID AND ROWNUM = 1) SQLTEXT, 
                            SQL_PROFILE, OPTIMIZER_MODE, MODULE, ACTION,  
                            EXECUTIONS_DELTA,  
                            ROUND(BUFFER_GETS_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) BUFFER_GETS_AVG,  
                            ROUND(DISK_READS_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) DISK_READS_AVG,  
                            REPLACE(ROUND((((BUFFER_GETS_DELTA-DISK_READS_DELTA)/DECODE(BUFFER_GETS_DELTA,0,1,BUFFER_GETS_DELTA)))*100,1)||'%','(.','(0.')  SQL_CACHE_HIT_RATIO,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CPU_TIME_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.999'),' .','0.')) ""CPU_TIME_AVG(ms)"",  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(ELAPSED_TIME_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.999'),' .','0.')) ""ELAPSED_TIME_AVG(ms)"",  
                            REPLACE(ROUND(((ELAPSED_TIME_DELTA-CPU_TIME_DELTA)*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA)),1)||'%','(.','(0.')  WAIT_RATIO,  
                            ROUND(ROWS_PROCESSED_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) ROWS_PROCESSED_AVG, 
                            ROUND(PX_SERVERS_EXECS_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)) PX_SERVERS_EXE_AVG,
                            ROUND(DIRECT_WRITES_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) DIRECT_WRITES_AVG,   
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(APWAIT_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(APWAIT_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') APWAIT_AVG,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CCWAIT_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(CCWAIT_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') CCWAIT_AVG,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(CLWAIT_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(CLWAIT_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') CLWAIT_AVG,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(IOWAIT_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(IOWAIT_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') IOWAIT_AVG,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(PLSEXEC_TIME_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(PLSEXEC_TIME_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') PLSEXEC_TIME_AVG,  
                            TRIM(REPLACE(' '||TO_CHAR(ROUND(JAVEXEC_TIME_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA)/1000,3),'99,999,999,999,999.9'),' .','0.'))||REPLACE(' ('||ROUND(JAVEXEC_TIME_DELTA*100/DECODE(ELAPSED_TIME_DELTA,0,1,ELAPSED_TIME_DELTA),1)||'%)','(.','(0.') JAVEXEC_TIME_AVG,  
                            ROUND(IO_INTERCONNECT_BYTES_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) IO_INTERCONNECT_DELTA_AVG, 
                            ROUND(IO_OFFLOAD_ELIG_BYTES_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) IO_OFFLOAD_ELIG_DELTA_AVG, 
                            ROUND(IO_OFFLOAD_RETURN_BYTES_DELTA/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),1) IO_OFFLOAD_RETURN_DELTA_AVG, 
                            PARSING_SCHEMA_NAME
    
                        --    , BUFFER_GETS_DELTA, DISK_READS_DELTA, 
                        --    CPU_TIME_DELTA, ELAPSED_TIME_DELTA, PX_SERVERS_EXECS_DELTA,
                        --    DIRECT_WRITES_DELTA, ROWS_PROCESSED_DELTA, 
                        --    FETCHES_DELTA, END_OF_FETCH_COUNT_DELTA,  
                        --    SORTS_DELTA,  
                        --    LOADS_DELTA, INVALIDATIONS_DELTA, PARSE_CALLS_DELTA,  
                        --    APWAIT_DELTA, CCWAIT_DELTA, CLWAIT_DELTA, IOWAIT_DELTA, PLSEXEC_TIME_DELTA, JAVEXEC_TIME_DELTA,  
                        --    IO_INTERCONNECT_BYTES_DELTA, IO_OFFLOAD_ELIG_BYTES_DELTA, IO_OFFLOAD_RETURN_BYTES_DELTA
    
                        FROM DBA_HIST_SQLSTAT T, DBA_HIST_SNAPSHOT D
                        WHERE T.DBID = :dbId   -- 필수 조건.   (SELECT DBID FROM V$DATABASE)
                            AND T.SNAP_ID = D.SNAP_ID
                            AND SQL_ID = :sqlId -- 필수 조건.
                            AND PLAN_HASH_VALUE = :planHashValue  -- 필수
                            AND T.SNAP_ID = :snapId -- 필수 조건.
                        ORDER BY SQL_ID, SNAP_ID, T.INSTANCE_NUMBER, PLAN_HASH_VALUE";

                _logger.Info("GetSqlAwrStatisticsListAsync statement1 : " + statement);

                // All four values are bound by name as strings, and Oracle converts them for the
                // numeric comparisons. Non-numeric text makes the query fail with an
                // OracleException, and a null becomes DBNull, which matches no row.
                using (DataTable dt = await Dt(statement,
                    new OracleParameter("dbId", (object)dbId ?? DBNull.Value),
                    new OracleParameter("sqlId", (object)sqlId ?? DBNull.Value),
                    new OracleParameter("planHashValue", (object)planHashValue ?? DBNull.Value),
                    new OracleParameter("snapId", (object)snapId ?? DBNull.Value)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // As in the V$SQL method, the loop overwrites one model, so the last
                            // row determines the result.
                            model.GB = row["GB"].ToString();
                            model.SNAP_ID = row["SNAP_ID"].ToString();
                            model.SNAP_BEGIN_TIME = row["SNAP_BEGIN_TIME"].ToString();
                            model.SNAP_END_TIME = row["SNAP_END_TIME"].ToString();
                            model.DELTA_MIN = row["DELTA_MIN"].ToString();
                            model.INST_ID = row["INST_ID"].ToString();
                            model.SQL_ID = row["SQL_ID"].ToString();
                            model.PLAN_HASH_VALUE = row["PLAN_HASH_VALUE"].ToString();
                            model.SQLTEXT = row["SQLTEXT"].ToString();
                            model.SQL_PROFILE = row["SQL_PROFILE"].ToString();
                            model.OPTIMIZER_MODE = row["OPTIMIZER_MODE"].ToString();
                            model.MODULE = row["MODULE"].ToString();
                            model.ACTION = row["ACTION"].ToString();
                            model.EXECUTIONS_DELTA = row["EXECUTIONS_DELTA"].ToString();
                            model.BUFFER_GETS_AVG = row["BUFFER_GETS_AVG"].ToString();
                            model.DISK_READS_AVG = row["DISK_READS_AVG"].ToString();
                            model.SQL_CACHE_HIT_RATIO = row["SQL_CACHE_HIT_RATIO"].ToString();
                            model.CPU_TIME_AVG = row["CPU_TIME_AVG(ms)"].ToString();
                            model.ELAPSED_TIME_AVG = row["ELAPSED_TIME_AVG(ms)"].ToString();
                            model.WAIT_RATIO = row["WAIT_RATIO"].ToString();
                            model.ROWS_PROCESSED_AVG = row["ROWS_PROCESSED_AVG"].ToString();
                            model.PX_SERVERS_EXE_AVG = row["PX_SERVERS_EXE_AVG"].ToString();
                            model.DIRECT_WRITES_AVG = row["DIRECT_WRITES_AVG"].ToString();
                            model.APWAIT_AVG = row["APWAIT_AVG"].ToString();
                            model.CCWAIT_AVG = row["CCWAIT_AVG"].ToString();
                            model.CLWAIT_AVG = row["CLWAIT_AVG"].ToString();
                            model.IOWAIT_AVG = row["IOWAIT_AVG"].ToString();
                            model.PLSEXEC_TIME_AVG = row["PLSEXEC_TIME_AVG"].ToString();
                            model.JAVEXEC_TIME_AVG = row["JAVEXEC_TIME_AVG"].ToString();
                            model.IO_INTERCONNECT_DELTA_AVG = row["IO_INTERCONNECT_DELTA_AVG"].ToString();
                            model.IO_OFFLOAD_ELIG_DELTA_AVG = row["IO_OFFLOAD_ELIG_DELTA_AVG"].ToString();
                            model.IO_OFFLOAD_RETURN_DELTA_AVG = row["IO_OFFLOAD_RETURN_DELTA_AVG"].ToString();
                            model.PARSING_SCHEMA_NAME = row["PARSING_SCHEMA_NAME"].ToString();
                        }
                    }
                }

                _logger.Info($"GetSqlAwrStatisticsListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetSqlAwrStatisticsListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return model;
        }


        /// <summary>
        /// Lists data files with their size, free space and maximum space in MB, plus a usage bar
        /// of eleven characters, ordered by tablespace and file name.
        /// </summary>
        public async Task<List<OracleTableSpaceList>> GetOracleTableSpaceListAsync()
        {
            _logger.Debug($"GetOracleTableSpaceList : Started");

            List<OracleTableSpaceList> tiberoTableSpaceList = new List<OracleTableSpaceList>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // MAX_FREE_MB = free + (max - size). GREATEST(BYTES, MAXBYTES) keeps a file's
                    // maximum at least at its current size when MAXBYTES is smaller, for example
                    // 0. USED_PCT draws round(used/max*10) X marks after a space and pads with '-'
                    // to 11 characters. Example: max 1000, size 800 and free 300 give max free
                    // 500, used 500, 5 marks: ' XXXXX-----'. The outer join leaves free values
                    // NULL for files with no free extents.
                    command.CommandText = "SELECT DF.TABLESPACE_NAME,\r\n" +
                                            "       DF.FILE_NAME,\r\n" +
                                            "       DF.SIZE_MB,\r\n" +
                                            "       F.FREE_MB,\r\n" +
                                            "       DF.MAX_SIZE_MB,\r\n" +
                                            "       F.FREE_MB + (DF.MAX_SIZE_MB - DF.SIZE_MB) AS MAX_FREE_MB,\r\n" +
                                            "       RPAD(' '|| RPAD('X',ROUND((DF.MAX_SIZE_MB-(F.FREE_MB + (DF.MAX_SIZE_MB - DF.SIZE_MB)))/MAX_SIZE_MB*10,0), 'X'),11,'-') AS USED_PCT\r\n" +
                                            "FROM   (SELECT FILE_ID,\r\n" +
                                            "               FILE_NAME,\r\n" +
                                            "               TABLESPACE_NAME,\r\n" +
                                            "               TRUNC(BYTES/1024/1024) AS SIZE_MB,\r\n" +
                                            "               TRUNC(GREATEST(BYTES,MAXBYTES)/1024/1024) AS MAX_SIZE_MB\r\n" +
                                            "        FROM   DBA_DATA_FILES) DF,\r\n" +
                                            "       (SELECT TRUNC(SUM(BYTES)/1024/1024) AS FREE_MB,\r\n" +
                                            "               FILE_ID\r\n" +
                                            "        FROM DBA_FREE_SPACE\r\n" +
                                            "        GROUP BY FILE_ID) F\r\n" +
                                            "WHERE  DF.FILE_ID = F.FILE_ID (+)\r\n" +
                                            "ORDER BY DF.TABLESPACE_NAME,\r\n" +
                                            "         DF.FILE_NAME";
                    _logger.Debug($"GetOracleTableSpaceList statement :" + command.CommandText);

                    // Rows are read with synchronous Read once the asynchronous execute has
                    // returned.
                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleTableSpaceList tableSpace = new OracleTableSpaceList();
                        tableSpace.TABLESPACE_NAME = mdr["TABLESPACE_NAME"].ToString();
                        tableSpace.FILE_NAME = mdr["FILE_NAME"].ToString();
                        tableSpace.SIZE_MB = mdr["SIZE_MB"].ToString();
                        tableSpace.FREE_MB = mdr["FREE_MB"].ToString();
                        tableSpace.MAX_SIZE_MB = mdr["MAX_SIZE_MB"].ToString();
                        tableSpace.MAX_FREE_MB = mdr["MAX_FREE_MB"].ToString();
                        tableSpace.USED_PCT = mdr["USED_PCT"].ToString();
                        tiberoTableSpaceList.Add(tableSpace);
                    }
                    await mdr.CloseAsync();
                }
                _logger.Debug($"GetOracleTableSpaceList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleTableSpaceList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return tiberoTableSpaceList;
        }
        /// <summary>
        /// Returns storage and statistics details for one table. Each DBA_TABLES row pairs with
        /// every segment-size row of the same owner and name, so a table whose segments have
        /// several types yields one row per type.
        /// </summary>
        public async Task<List<OracleTableInfo>> GetOracleTableInfoAsync(string schemaName, string tableName)
        {
            _logger.Debug($"GetOracleTableInfoAsync : Started");

            List<OracleTableInfo> modelList = new List<OracleTableInfo>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // STATTYPE_LOCKED shows 'NULL' when statistics are not locked, followed by the
                    // stale flag in brackets.
                    command.CommandText = @"SELECT D1.OWNER, 
                                              TABLE_NAME, 
                                              TABLESPACE_NAME, 
                                              (SELECT COMMENTS FROM DBA_TAB_COMMENTS DTC WHERE DTC.OWNER = D1.OWNER AND DTC.TABLE_NAME = D1.TABLE_NAME AND ROWNUM <= 1 ) COMMENTS,
                                              SEGMENT_TYPE,
                                              SIZE_MB, SIZE_GB,
                                              TO_CHAR(NUM_ROWS,'999,999,999,999') NUM_ROWS, 
                                              BLOCKS, 
                                              EMPTY_BLOCKS, 
                                              CHAIN_CNT, 
                                              AVG_ROW_LEN, 
                                              LAST_ANALYZED, 
                                              BUFFER_POOL, 
                                              ROW_MOVEMENT, 
                                              PARTITIONED, 
                                              COMPRESSION,  
                                              LOGGING, 
                                              TEMPORARY, 
                                              (SELECT NVL(STATTYPE_LOCKED,'NULL')||' (STALE='||STALE_STATS||')' FROM DBA_TAB_STATISTICS TS WHERE TS.OBJECT_TYPE = 'TABLE' AND TS.OWNER = D1.OWNER AND TS.TABLE_NAME = D1.TABLE_NAME ) STATTYPE_LOCKED, 
                                              DEGREE,
                                              INI_TRANS, 
                                              MAX_TRANS
                                            FROM DBA_TABLES D1, 
                                            (SELECT OWNER, SEGMENT_NAME, SEGMENT_TYPE,
                                                ROUND(SUM(BYTES)/1024/1024, 2) SIZE_MB,
                                                ROUND(SUM(BYTES)/1024/1024/1024, 2) SIZE_GB 
                                             FROM DBA_SEGMENTS
                                             WHERE OWNER = :schemaName 
                                               AND SEGMENT_NAME = :tableName 
                                             GROUP BY OWNER, SEGMENT_NAME, SEGMENT_TYPE
                                               ) D2
                                            WHERE D1.OWNER = :schemaName 
                                              AND D1.TABLE_NAME = :tableName
                                            ";
                    // Each placeholder appears twice in the text. Binding by name lets two
                    // parameters cover all four occurrences, where positional binding would need
                    // four.
                    command.BindByName = true;
                    command.Parameters.Add(new OracleParameter("schemaName", (object)schemaName ?? DBNull.Value));
                    command.Parameters.Add(new OracleParameter("tableName", (object)tableName ?? DBNull.Value));
                    _logger.Debug($"GetOracleTableInfoAsync statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleTableInfo model = new OracleTableInfo();

                        model.OWNER = mdr["OWNER"].ToString();
                        model.TABLE_NAME = mdr["TABLE_NAME"].ToString();
                        model.TABLESPACE_NAME = mdr["TABLESPACE_NAME"].ToString();
                        model.COMMENTS = mdr["COMMENTS"].ToString();
                        model.SEGMENT_TYPE = mdr["SEGMENT_TYPE"].ToString();
                        model.SIZE_MB = mdr["SIZE_MB"].ToString();
                        model.SIZE_GB = mdr["SIZE_GB"].ToString();
                        model.NUM_ROWS = mdr["NUM_ROWS"].ToString();
                        model.BLOCKS = mdr["BLOCKS"].ToString();
                        model.EMPTY_BLOCKS = mdr["EMPTY_BLOCKS"].ToString();
                        model.CHAIN_CNT = mdr["CHAIN_CNT"].ToString();
                        model.AVG_ROW_LEN = mdr["AVG_ROW_LEN"].ToString();
                        model.LAST_ANALYZED = mdr["LAST_ANALYZED"].ToString();
                        model.BUFFER_POOL = mdr["BUFFER_POOL"].ToString();
                        model.ROW_MOVEMENT = mdr["ROW_MOVEMENT"].ToString();
                        model.PARTITIONED = mdr["PARTITIONED"].ToString();
                        model.COMPRESSION = mdr["COMPRESSION"].ToString();
                        model.LOGGING = mdr["LOGGING"].ToString();
                        model.TEMPORARY = mdr["TEMPORARY"].ToString();
                        model.STATTYPE_LOCKED = mdr["STATTYPE_LOCKED"].ToString();
                        model.DEGREE = mdr["DEGREE"].ToString();
                        model.INI_TRANS = mdr["INI_TRANS"].ToString();
                        model.MAX_TRANS = mdr["MAX_TRANS"].ToString();

                        modelList.Add(model);
                    }
                    await mdr.CloseAsync();
                }
                _logger.Debug($"GetOracleTableInfoAsync : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleTableInfoAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return modelList;
        }
        /// <summary>
        /// Lists a table's columns with type, default, statistics and comments. The owner is
        /// matched with LIKE, so a schemaName containing % or _ can match several owners. Rows come
        /// hidden columns first, then virtual ones, then by column position.
        /// </summary>
        public async Task<List<OracleTableSchema>> GetOracleTableSchemaListAsync(string schemaName, string tableName)
        {
            _logger.Debug($"GetOracleTableSchemaList : Started");

            List<OracleTableSchema> oracleTableSchemaList = new List<OracleTableSchema>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // DATA_TYPE gets its length in brackets except for CLOB and BLOB; example:
                    // VARCHAR2 with DATA_LENGTH 30 becomes VARCHAR2(30). The comment subquery is
                    // inner joined on column name, so a column appears only when DBA_COL_COMMENTS
                    // has a row for it.
                    command.CommandText = @"SELECT  
                                              D.COLUMN_NAME NAME, 
                                              DATA_TYPE||DECODE(DATA_TYPE, 'CLOB', NULL, 'BLOB', NULL, DECODE(DATA_LENGTH, NULL, NULL, '('||DATA_LENGTH||')')) DATA_TYPE, 
                                              D.DATA_DEFAULT, 
                                              TO_CHAR(D.NUM_DISTINCT,'999,999,999,999')  ""DISTINCT"", 
                                              CM.COMMENTS COMMENTS, 
                                              D.HISTOGRAM, 
                                              D.DENSITY, 
                                              D.NULLABLE, 
                                              D.NUM_NULLS,   
                                              D.NUM_BUCKETS BUCKETS, 
                                              D.LAST_ANALYZED, D.GLOBAL_STATS, 
                                              D.USER_STATS , D.AVG_COL_LEN, 
                                              DATA_PRECISION, DATA_SCALE, 
                                              D.HIDDEN_COLUMN, D.VIRTUAL_COLUMN 
                                            FROM DBA_TAB_COLS D 
                                            , (SELECT CM.COLUMN_NAME, CM.COMMENTS FROM DBA_COL_COMMENTS CM WHERE CM.OWNER LIKE :schemaName AND CM.TABLE_NAME = :tableName ) CM 
                                            WHERE 1 = 1 
                                              AND D.OWNER LIKE :schemaName 
                                              AND D.TABLE_NAME = :tableName 
                                              AND D.COLUMN_NAME = CM.COLUMN_NAME 
                                            ORDER BY D.HIDDEN_COLUMN DESC, D.VIRTUAL_COLUMN DESC, D.COLUMN_ID --, D.COLUMN_NAME 
                                            ";
                    // By-name binding again, because :schemaName and :tableName each appear twice.
                    command.BindByName = true;
                    command.Parameters.Add(new OracleParameter("schemaName", (object)schemaName ?? DBNull.Value));
                    command.Parameters.Add(new OracleParameter("tableName", (object)tableName ?? DBNull.Value));
                    _logger.Debug($"GetOracleTableSchemaList statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleTableSchema oracleTableSchema = new OracleTableSchema();

                        oracleTableSchema.NAME = mdr["NAME"].ToString();
                        oracleTableSchema.DATA_TYPE = mdr["DATA_TYPE"].ToString();
                        oracleTableSchema.DATA_DEFAULT = mdr["DATA_DEFAULT"].ToString();
                        oracleTableSchema.DISTINCT = mdr["DISTINCT"].ToString();
                        oracleTableSchema.COMMENTS = mdr["COMMENTS"].ToString();
                        oracleTableSchema.HISTOGRAM = mdr["HISTOGRAM"].ToString();
                        oracleTableSchema.DENSITY = mdr["DENSITY"].ToString();
                        oracleTableSchema.NULLABLE = mdr["NULLABLE"].ToString();
                        oracleTableSchema.NUM_NULLS = mdr["NUM_NULLS"].ToString();
                        oracleTableSchema.BUCKETS = mdr["BUCKETS"].ToString();
                        oracleTableSchema.LAST_ANALYZED = mdr["LAST_ANALYZED"].ToString();
                        oracleTableSchema.GLOBAL_STATS = mdr["GLOBAL_STATS"].ToString();
                        oracleTableSchema.USER_STATS = mdr["USER_STATS"].ToString();
                        oracleTableSchema.AVG_COL_LEN = mdr["AVG_COL_LEN"].ToString();
                        oracleTableSchema.DATA_PRECISION = mdr["DATA_PRECISION"].ToString();
                        oracleTableSchema.DATA_SCALE = mdr["DATA_SCALE"].ToString();
                        oracleTableSchema.HIDDEN_COLUMN = mdr["HIDDEN_COLUMN"].ToString();
                        oracleTableSchema.VIRTUAL_COLUMN = mdr["VIRTUAL_COLUMN"].ToString();

                        oracleTableSchemaList.Add(oracleTableSchema);
                    }
                    await mdr.CloseAsync();

                }
                _logger.Debug($"GetOracleTableSchemaList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleTableSchemaList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return oracleTableSchemaList;
        }
        /// <summary>
        /// Lists the indexes of one table with key columns, size and statistics, one
        /// OracleIndexSchema per index.
        /// </summary>
        public async Task<List<OracleIndexSchema>> GetOracleTableIndexListAsync(string schemaName, string tableName)
        {
            _logger.Debug($"GetOracleTableIndexList : Started");

            List<OracleIndexSchema> OracleIndexSchemaList = new List<OracleIndexSchema>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // LOB indexes are excluded, and only top-level objects (no SUBOBJECT_NAME) are
                    // joined from DBA_OBJECTS for the dates. COLUMN_LIST joins key columns in
                    // position order, e.g. 'DEPTNO, EMPNO'. Sorting prefixes 'AA' to names
                    // containing _PK, so EMP_PK sorts as AAEMP_PK ahead of EMP_IX1. SIZE_MB sums
                    // the index's bytes from DBA_SEGMENTS.
                    command.CommandText = @"SELECT 
                                            D.OWNER, 
                                            D.INDEX_NAME, 
                                            D.BLEVEL,
                                            D4.COLUMN_LIST,
                                            D.TABLESPACE_NAME, 
                                            D.INDEX_TYPE, 
                                            D.TABLE_OWNER, 
                                            D.TABLE_NAME, 
                                            D.TABLE_TYPE, 
                                            D.UNIQUENESS, 
                                            D.STATUS, 
                                            (SELECT ROUND(SUM(BYTES)/1024/1024, 2) SIZE_MB
                                        --        ROUND(SUM(BYTES)/1024/1024/1024, 2) SIZE_GB 
                                                FROM DBA_SEGMENTS DS WHERE DS.OWNER = D.OWNER AND DS.SEGMENT_NAME = D.INDEX_NAME
                                                GROUP BY OWNER, SEGMENT_NAME, SEGMENT_TYPE
                                                ) SIZE_MB,
                                            TO_CHAR(D.NUM_ROWS,'999,999,999,999') NUM_ROWS, 
                                            TO_CHAR(D.CLUSTERING_FACTOR,'999,999,999,999') CLUSTERING_FACTOR, 
                                            TO_CHAR(D.DISTINCT_KEYS,'999,999,999,999') DISTINCT_KEYS, 
                                            D.LEAF_BLOCKS,
                                            D.COMPRESSION, 
                                            D.DEGREE, 
                                            D.BUFFER_POOL, 
                                            D.LAST_ANALYZED, 
                                            D.PARTITIONED, 
                                            D.DEGREE, 
                                            NVL(TO_CHAR(D3.CREATED,'YYMMDD-HH24MISS'), 'PARTION') CREATED, 
                                            NVL(TO_CHAR(D3.LAST_DDL_TIME,'YYMMDD-HH24MISS'), 'PARTION') LAST_DDL_TIME
                                        FROM DBA_INDEXES D, 
                                            DBA_OBJECTS D3, 
                                            (SELECT INDEX_NAME, LISTAGG(COLUMN_NAME, ', ') WITHIN GROUP ( ORDER BY COLUMN_POSITION ) COLUMN_LIST
                                            FROM DBA_IND_COLUMNS
                                            WHERE TABLE_OWNER = :schemaName 
                                                AND TABLE_NAME = :tableName
                                            GROUP BY INDEX_NAME
                                                )  D4
                                        WHERE D.TABLE_OWNER = :schemaName 
                                            AND D.TABLE_NAME = :tableName
                                            AND D.INDEX_TYPE NOT LIKE 'LOB%' 
                                            AND D.OWNER = D3.OWNER
                                            AND D.INDEX_NAME = D3.OBJECT_NAME
                                            AND D3.SUBOBJECT_NAME IS NULL 
                                            AND D.INDEX_NAME = D4.INDEX_NAME
                                        ORDER BY DECODE(SIGN(INSTR(D.INDEX_NAME , '_PK')),1, 'AA'||D.INDEX_NAME, D.INDEX_NAME)";
                    // Same reason as in the table queries: each placeholder occurs twice, so the
                    // parameters are bound by name.
                    command.BindByName = true;
                    command.Parameters.Add(new OracleParameter("schemaName", (object)schemaName ?? DBNull.Value));
                    command.Parameters.Add(new OracleParameter("tableName", (object)tableName ?? DBNull.Value));
                    _logger.Debug($"GetOracleTableIndexList statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleIndexSchema oracleIndexSchema = new OracleIndexSchema();
                        oracleIndexSchema.OWNER = mdr["OWNER"].ToString();
                        oracleIndexSchema.INDEX_NAME = mdr["INDEX_NAME"].ToString();
                        oracleIndexSchema.BLEVEL = mdr["BLEVEL"].ToString();
                        oracleIndexSchema.COLUMN_LIST = mdr["COLUMN_LIST"].ToString();
                        oracleIndexSchema.TABLESPACE_NAME = mdr["TABLESPACE_NAME"].ToString();
                        oracleIndexSchema.INDEX_TYPE = mdr["INDEX_TYPE"].ToString();
                        oracleIndexSchema.TABLE_OWNER = mdr["TABLE_OWNER"].ToString();
                        oracleIndexSchema.TABLE_NAME = mdr["TABLE_NAME"].ToString();
                        oracleIndexSchema.TABLE_TYPE = mdr["TABLE_TYPE"].ToString();
                        oracleIndexSchema.UNIQUENESS = mdr["UNIQUENESS"].ToString();
                        oracleIndexSchema.STATUS = mdr["STATUS"].ToString();
                        oracleIndexSchema.SIZE_MB = mdr["SIZE_MB"].ToString();
                        oracleIndexSchema.NUM_ROWS = mdr["NUM_ROWS"].ToString();
                        oracleIndexSchema.CLUSTERING_FACTOR = mdr["CLUSTERING_FACTOR"].ToString();
                        oracleIndexSchema.DISTINCT_KEYS = mdr["DISTINCT_KEYS"].ToString();
                        oracleIndexSchema.LEAF_BLOCKS = mdr["LEAF_BLOCKS"].ToString();
                        oracleIndexSchema.COMPRESSION = mdr["COMPRESSION"].ToString();
                        oracleIndexSchema.DEGREE = mdr["DEGREE"].ToString();
                        oracleIndexSchema.BUFFER_POOL = mdr["BUFFER_POOL"].ToString();
                        oracleIndexSchema.LAST_ANALYZED = mdr["LAST_ANALYZED"].ToString();
                        oracleIndexSchema.PARTITIONED = mdr["PARTITIONED"].ToString();
                        oracleIndexSchema.CREATED = mdr["CREATED"].ToString();
                        oracleIndexSchema.D = mdr["D"].ToString();
                        oracleIndexSchema.D3 = mdr["D3"].ToString();
                        oracleIndexSchema.D4 = mdr["D4"].ToString();


                        OracleIndexSchemaList.Add(oracleIndexSchema);

                    }
                    await mdr.CloseAsync();

                }
                _logger.Debug($"GetOracleTableIndexList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleTableIndexList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return OracleIndexSchemaList;
        }
        /// <summary>
        /// Lists objects currently locked in V$LOCKED_OBJECT with session, serial, user, owner and
        /// object name, ordered by the first four columns.
        /// </summary>
        public async Task<List<OracleDbLockWait>> GetOracleDbLockWaitsAsync()
        {
            _logger.Debug($"GetOracleDbLockWaits : Started");

            List<OracleDbLockWait> modelList = new List<OracleDbLockWait>();

            await OpenConnection();

            try
            {
                using (OracleCommand command = Connection.CreateCommand())
                {
                    // locked_mode values 0 to 6 are decoded into mode names, and any other number
                    // is shown as is. A missing Oracle user name is shown as '(oracle)'.
                    command.CommandText = @"SELECT lo.session_id AS sid,
                                               s.serial# AS serial,
                                               NVL(lo.oracle_username, '(oracle)') AS username,
                                               o.owner AS object_owner,
                                               o.object_name,
                                               Decode(lo.locked_mode, 0, 'None',
                                                                     1, 'Null (NULL)',
                                                                     2, 'Row-S (SS)',
                                                                     3, 'Row-X (SX)',
                                                                     4, 'Share (S)',
                                                                     5, 'S/Row-X (SSX)',
                                                                     6, 'Exclusive (X)',
                                                                     lo.locked_mode) locked_mode,
                                               lo.os_user_name
                                        FROM   v$locked_object lo
                                               JOIN dba_objects o ON o.object_id = lo.object_id
                                               JOIN v$session s ON lo.session_id = s.sid
                                        ORDER BY 1, 2, 3, 4";
                    _logger.Debug($"GetOracleDbLockWaits statement :" + command.CommandText);

                    OracleDataReader mdr = await command.ExecuteReaderAsync();
                    while (mdr.Read())
                    {
                        OracleDbLockWait OracleDbLockWait = new OracleDbLockWait();

                        OracleDbLockWait.Sid = mdr["sid"].ToString();
                        OracleDbLockWait.Serial = mdr["serial"].ToString();
                        OracleDbLockWait.UserName = mdr["username"].ToString();
                        OracleDbLockWait.ObjectOwner = mdr["object_owner"].ToString();
                        OracleDbLockWait.ObjectName = mdr["object_name"].ToString();
                        OracleDbLockWait.OsUserName = mdr["os_user_name"].ToString();

                        modelList.Add(OracleDbLockWait);
                    }
                    await mdr.CloseAsync();
                }

                _logger.Debug($"GetOracleDbLockWaits : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleDbLockWaits Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return modelList;
        }
        /// <summary>
        /// Returns Active Session History samples from the last 30 minutes, one row per sample,
        /// with the same P1 and P3 decoding as the active session query.
        /// </summary>
        public async Task<List<OracleActiveSessionHistory>> GetOracleActiveSessionHistoryAsync()
        {
            _logger.Debug($"GetOracleActiveSessionHistory : Started");

            List<OracleActiveSessionHistory> oracleActiveSessionHistoryList = new List<OracleActiveSessionHistory>();

            await OpenConnection();

            try
            {
                OracleCommand command = Connection.CreateCommand();
                // The window runs from SYSDATE - 30/(24*60), which is 30 minutes back, up to
                // SYSDATE. Both bounds and SAMPLE_TIME are compared as 'YYMMDD-HH24MISS' strings,
                // which sort like times within one century. LAST_CALL is the seconds from
                // SQL_EXEC_START to the sample; a sample 90 seconds after the start gives 90. CMD
                // shortens words, so 'create tablespace' becomes 'create tbs'.
                command.CommandText = @"SELECT (SELECT INSTANCE_NUMBER FROM V$INSTANCE I) INST_ID
                                             , TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS.FF3') SAMPLE_TIME
                                             , SESSION_ID SID
                                             , SESSION_SERIAL# SERIAL
                                             , (SELECT USERNAME DBUSER FROM DBA_USERS DU WHERE DU.USER_ID = S1.USER_ID) DBUSER
                                             , replace(replace(replace(replace(replace(replace(LOWER(SQL_OPNAME), 'database', 'db'), 'tablespace', 'tbs'), 'transaction', 'tx'), 'materialized view', 'mview'), 'package', 'pkg'), 'rollback seg', 'rbs') CMD
                                             , EVENT
                                             , ROUND(PGA_ALLOCATED / 1024 / 1024, 1) PGA_MB
                                             , ROUND(TEMP_SPACE_ALLOCATED / 1024 / 1024, 1) SORT_MB
                                             , PROGRAM
                                             , MODULE
                                             , ACTION
                                             , MACHINE
                                             , SQL_ID
                                             , SQL_PLAN_HASH_VALUE PLAN_HASH_VALUE
                                             , ROUND((TO_DATE(TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS'), 'YYMMDD-HH24MISS') - SQL_EXEC_START) * 86400, 3) LAST_CALL
                                             , DECODE(SESSION_STATE, 'WAITING', ROUND(TIME_WAITED / 1000000, 4), ROUND(WAIT_TIME / 1000000, 4)) WAIT
                                             , DECODE(SESSION_STATE, 'WAITING', 'waiting', 'ON CPU', 'cpu', SESSION_STATE) STATE
                                             , TOP_LEVEL_SQL_ID TOP_SQL_ID
                                             , DECODE(BLOCKING_SESSION, NULL, NULL, BLOCKING_INST_ID || ':' || BLOCKING_SESSION || '.' || BLOCKING_SESSION_SERIAL# || '_' || LOWER(BLOCKING_SESSION_STATUS) || '_' || BLOCKING_HANGCHAIN_INFO) BLOCKER
                                             , S1.WAIT_CLASS
                                             , SESSION_TYPE
     
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'file#', 'gc current block busy', 'file#', 'gc cr grant busy', 'file#', 'gc current grant busy', 'file#', P1TEXT) P1TEXT
                                             , CASE 
                                                 WHEN SUBSTR(S1.EVENT, 1, 3) IN ('enq', 'DFS') THEN CHR(TO_CHAR(BITAND(S1.P1, -16777216)) / 16777215) || CHR(TO_CHAR(BITAND(S1.P1, 16711680) / 65535)) || ',' || TO_CHAR(BITAND(S1.P1, 65535))
                                                 ELSE TO_CHAR(S1.P1)
                                               END AS P1
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'block#', 'gc current block busy', 'block#', 'gc cr grant busy', 'block#', 'gc current grant busy', 'block#', P2TEXT) P2TEXT
                                             , P2
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'class#', 'gc current block busy', 'class#', 'gc cr grant busy', 'class#', 'gc current grant busy', 'class#', P3TEXT) P3TEXT
                                             , P3 || CASE 
                                                       WHEN EVENT IN ('read by other session', 'buffer busy waits') THEN ', ' || DECODE(P3, 0, 'NULL', 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (P3 - 15) / 2 || ':' || decode(MOD(P3, 2), 1, 'undo header block', 0, 'undo block'))
                                                       WHEN(    S1.EVENT LIKE 'gc %' 
                                                            AND P3TEXT IN ('id#', 'class#')) 
                                               OR (EVENT IN ('gc cr block busy', 'gc current block busy', 'gc cr grant busy', 'gc current grant busy')) THEN ', ' || DECODE(TO_NUMBER(ROUND(MOD(P3 / 16, 16)) || ROUND(MOD(P3, 16))), 0, NULL, 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (TO_NUMBER(ROUND(MOD(P3 / 16, 16)) * 16 + ROUND(MOD(P3, 16))) - 15) / 2 || ':' || decode(MOD(TO_NUMBER(ROUND(MOD(P3 / 16, 16)) || ROUND(MOD(P3, 16))), 2), 1, 'undo header block', 0, 'undo block'))
                                                     END AS P3
     
                                        FROM V$ACTIVE_SESSION_HISTORY S1
                                        WHERE 1 = 1
                                          AND TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS') BETWEEN TO_CHAR(SYSDATE-30/(24*60),'YYMMDD-HH24MISS') AND TO_CHAR(SYSDATE, 'YYMMDD-HH24MISS')";
                _logger.Debug($"GetOracleActiveSessionHistory statement :" + command.CommandText);

                // The command is not disposed here; the reader is closed after the loop and the
                // connection in the finally block.
                OracleDataReader mdr = await command.ExecuteReaderAsync();
                while (mdr.Read())
                {
                    OracleActiveSessionHistory oracleActiveSessionHistory = new OracleActiveSessionHistory();

                    oracleActiveSessionHistory.INST_ID = mdr["INST_ID"].ToString();
                    oracleActiveSessionHistory.SAMPLE_TIME = mdr["SAMPLE_TIME"].ToString();
                    oracleActiveSessionHistory.SID = mdr["SID"].ToString();
                    oracleActiveSessionHistory.SERIAL = mdr["SERIAL"].ToString();
                    oracleActiveSessionHistory.DBUSER = mdr["DBUSER"].ToString();
                    oracleActiveSessionHistory.CMD = mdr["CMD"].ToString();
                    oracleActiveSessionHistory.EVENT = mdr["EVENT"].ToString();
                    oracleActiveSessionHistory.PGA_MB = mdr["PGA_MB"].ToString();
                    oracleActiveSessionHistory.SORT_MB = mdr["SORT_MB"].ToString();
                    oracleActiveSessionHistory.PROGRAM = mdr["PROGRAM"].ToString();
                    oracleActiveSessionHistory.MODULE = mdr["MODULE"].ToString();
                    oracleActiveSessionHistory.ACTION = mdr["ACTION"].ToString();
                    oracleActiveSessionHistory.MACHINE = mdr["MACHINE"].ToString();
                    oracleActiveSessionHistory.SQL_ID = mdr["SQL_ID"].ToString();
                    oracleActiveSessionHistory.PLAN_HASH_VALUE = mdr["PLAN_HASH_VALUE"].ToString();
                    oracleActiveSessionHistory.LAST_CALL = mdr["LAST_CALL"].ToString();
                    oracleActiveSessionHistory.WAIT = mdr["WAIT"].ToString();
                    oracleActiveSessionHistory.TOP_SQL_ID = mdr["TOP_SQL_ID"].ToString();
                    oracleActiveSessionHistory.BLOCKER = mdr["BLOCKER"].ToString();
                    oracleActiveSessionHistory.WAIT_CLASS = mdr["WAIT_CLASS"].ToString();
                    oracleActiveSessionHistory.SESSION_TYPE = mdr["SESSION_TYPE"].ToString();
                    oracleActiveSessionHistory.P1TEXT = mdr["P1TEXT"].ToString();
                    oracleActiveSessionHistory.P1 = mdr["P1"].ToString();
                    oracleActiveSessionHistory.P2TEXT = mdr["P2TEXT"].ToString();
                    oracleActiveSessionHistory.P2 = mdr["P2"].ToString();
                    oracleActiveSessionHistory.P2TEXT = mdr["P3TEXT"].ToString();
                    oracleActiveSessionHistory.P3 = mdr["P3"].ToString();

                    oracleActiveSessionHistoryList.Add(oracleActiveSessionHistory);
                }
                await mdr.CloseAsync();

                _logger.Debug($"GetOracleActiveSessionHistory : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleActiveSessionHistory Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return oracleActiveSessionHistoryList;
        }
        /// <summary>
        /// Synchronous copy of GetOracleActiveSessionHistoryAsync with the same SQL and mapping,
        /// opened and closed with the blocking helpers.
        /// </summary>
        public List<OracleActiveSessionHistory> GetOracleActiveSessionHistory()
        {
            _logger.Debug($"GetOracleActiveSessionHistory : Started");

            List<OracleActiveSessionHistory> oracleActiveSessionHistoryList = new List<OracleActiveSessionHistory>();

            OpenConnectionSync();

            try
            {
                OracleCommand command = Connection.CreateCommand();
                command.CommandText = @"SELECT (SELECT INSTANCE_NUMBER FROM V$INSTANCE I) INST_ID
                                             , TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS.FF3') SAMPLE_TIME
                                             , SESSION_ID SID
                                             , SESSION_SERIAL# SERIAL
                                             , (SELECT USERNAME DBUSER FROM DBA_USERS DU WHERE DU.USER_ID = S1.USER_ID) DBUSER
                                             , replace(replace(replace(replace(replace(replace(LOWER(SQL_OPNAME), 'database', 'db'), 'tablespace', 'tbs'), 'transaction', 'tx'), 'materialized view', 'mview'), 'package', 'pkg'), 'rollback seg', 'rbs') CMD
                                             , EVENT
                                             , ROUND(PGA_ALLOCATED / 1024 / 1024, 1) PGA_MB
                                             , ROUND(TEMP_SPACE_ALLOCATED / 1024 / 1024, 1) SORT_MB
                                             , PROGRAM
                                             , MODULE
                                             , ACTION
                                             , MACHINE
                                             , SQL_ID
                                             , SQL_PLAN_HASH_VALUE PLAN_HASH_VALUE
                                             , ROUND((TO_DATE(TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS'), 'YYMMDD-HH24MISS') - SQL_EXEC_START) * 86400, 3) LAST_CALL
                                             , DECODE(SESSION_STATE, 'WAITING', ROUND(TIME_WAITED / 1000000, 4), ROUND(WAIT_TIME / 1000000, 4)) WAIT
                                             , DECODE(SESSION_STATE, 'WAITING', 'waiting', 'ON CPU', 'cpu', SESSION_STATE) STATE
                                             , TOP_LEVEL_SQL_ID TOP_SQL_ID
                                             , DECODE(BLOCKING_SESSION, NULL, NULL, BLOCKING_INST_ID || ':' || BLOCKING_SESSION || '.' || BLOCKING_SESSION_SERIAL# || '_' || LOWER(BLOCKING_SESSION_STATUS) || '_' || BLOCKING_HANGCHAIN_INFO) BLOCKER
                                             , S1.WAIT_CLASS
                                             , SESSION_TYPE
     
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'file#', 'gc current block busy', 'file#', 'gc cr grant busy', 'file#', 'gc current grant busy', 'file#', P1TEXT) P1TEXT
                                             , CASE 
                                                 WHEN SUBSTR(S1.EVENT, 1, 3) IN ('enq', 'DFS') THEN CHR(TO_CHAR(BITAND(S1.P1, -16777216)) / 16777215) || CHR(TO_CHAR(BITAND(S1.P1, 16711680) / 65535)) || ',' || TO_CHAR(BITAND(S1.P1, 65535))
                                                 ELSE TO_CHAR(S1.P1)
                                               END AS P1
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'block#', 'gc current block busy', 'block#', 'gc cr grant busy', 'block#', 'gc current grant busy', 'block#', P2TEXT) P2TEXT
                                             , P2
                                             , DECODE(S1.EVENT, 'gc cr block busy', 'class#', 'gc current block busy', 'class#', 'gc cr grant busy', 'class#', 'gc current grant busy', 'class#', P3TEXT) P3TEXT
                                             , P3 || CASE 
                                                       WHEN EVENT IN ('read by other session', 'buffer busy waits') THEN ', ' || DECODE(P3, 0, 'NULL', 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (P3 - 15) / 2 || ':' || decode(MOD(P3, 2), 1, 'undo header block', 0, 'undo block'))
                                                       WHEN(    S1.EVENT LIKE 'gc %' 
                                                            AND P3TEXT IN ('id#', 'class#')) 
                                               OR (EVENT IN ('gc cr block busy', 'gc current block busy', 'gc cr grant busy', 'gc current grant busy')) THEN ', ' || DECODE(TO_NUMBER(ROUND(MOD(P3 / 16, 16)) || ROUND(MOD(P3, 16))), 0, NULL, 1, 'data block', 2, 'sort block', 3, 'save undo block', 4, 'segment header', 5, 'save undo header', 6, 'free list', 7, 'extent map', 8, '1st level bmb', 9, '2nd level bmb', 10, '3rd level bmb', 11, 'bitmap block', 12, 'bitmap index block', 13, 'file header block', 14, 'unused', 15, 'system undo header', 16, 'system undo block', '#' || (TO_NUMBER(ROUND(MOD(P3 / 16, 16)) * 16 + ROUND(MOD(P3, 16))) - 15) / 2 || ':' || decode(MOD(TO_NUMBER(ROUND(MOD(P3 / 16, 16)) || ROUND(MOD(P3, 16))), 2), 1, 'undo header block', 0, 'undo block'))
                                                     END AS P3
     
                                        FROM V$ACTIVE_SESSION_HISTORY S1
                                        WHERE 1 = 1
                                          AND TO_CHAR(SAMPLE_TIME, 'YYMMDD-HH24MISS') BETWEEN TO_CHAR(SYSDATE-30/(24*60),'YYMMDD-HH24MISS') AND TO_CHAR(SYSDATE, 'YYMMDD-HH24MISS')";
                _logger.Debug($"GetOracleActiveSessionHistory statement :" + command.CommandText);

                // The blocking reader keeps this path synchronous, to match OpenConnectionSync.
                OracleDataReader mdr = command.ExecuteReader();
                while (mdr.Read())
                {
                    OracleActiveSessionHistory oracleActiveSessionHistory = new OracleActiveSessionHistory();

                    oracleActiveSessionHistory.INST_ID = mdr["INST_ID"].ToString();
                    oracleActiveSessionHistory.SAMPLE_TIME = mdr["SAMPLE_TIME"].ToString();
                    oracleActiveSessionHistory.SID = mdr["SID"].ToString();
                    oracleActiveSessionHistory.SERIAL = mdr["SERIAL"].ToString();
                    oracleActiveSessionHistory.DBUSER = mdr["DBUSER"].ToString();
                    oracleActiveSessionHistory.CMD = mdr["CMD"].ToString();
                    oracleActiveSessionHistory.EVENT = mdr["EVENT"].ToString();
                    oracleActiveSessionHistory.PGA_MB = mdr["PGA_MB"].ToString();
                    oracleActiveSessionHistory.SORT_MB = mdr["SORT_MB"].ToString();
                    oracleActiveSessionHistory.PROGRAM = mdr["PROGRAM"].ToString();
                    oracleActiveSessionHistory.MODULE = mdr["MODULE"].ToString();
                    oracleActiveSessionHistory.ACTION = mdr["ACTION"].ToString();
                    oracleActiveSessionHistory.MACHINE = mdr["MACHINE"].ToString();
                    oracleActiveSessionHistory.SQL_ID = mdr["SQL_ID"].ToString();
                    oracleActiveSessionHistory.PLAN_HASH_VALUE = mdr["PLAN_HASH_VALUE"].ToString();
                    oracleActiveSessionHistory.LAST_CALL = mdr["LAST_CALL"].ToString();
                    oracleActiveSessionHistory.WAIT = mdr["WAIT"].ToString();
                    oracleActiveSessionHistory.TOP_SQL_ID = mdr["TOP_SQL_ID"].ToString();
                    oracleActiveSessionHistory.BLOCKER = mdr["BLOCKER"].ToString();
                    oracleActiveSessionHistory.WAIT_CLASS = mdr["WAIT_CLASS"].ToString();
                    oracleActiveSessionHistory.SESSION_TYPE = mdr["SESSION_TYPE"].ToString();
                    oracleActiveSessionHistory.P1TEXT = mdr["P1TEXT"].ToString();
                    oracleActiveSessionHistory.P1 = mdr["P1"].ToString();
                    oracleActiveSessionHistory.P2TEXT = mdr["P2TEXT"].ToString();
                    oracleActiveSessionHistory.P2 = mdr["P2"].ToString();
                    oracleActiveSessionHistory.P2TEXT = mdr["P3TEXT"].ToString();
                    oracleActiveSessionHistory.P3 = mdr["P3"].ToString();

                    oracleActiveSessionHistoryList.Add(oracleActiveSessionHistory);
                }
                mdr.Close();

                _logger.Debug($"GetOracleActiveSessionHistory : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetOracleActiveSessionHistory Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                CloseConnectionSync();
            }
            return oracleActiveSessionHistoryList;
        }

        /// <summary>
        /// Turns an 'owner.index' string into 'table_owner.table_name' for the indexed table, or an
        /// empty string when no index matches.
        /// </summary>
        public async Task<string> GetOracleTableNameByIndexAsync(string indexName)
        {
            _logger.Info($"GetOracleTableNameByIndexAsync : Started");

            string tableInfo = string.Empty;

            await OpenConnection();

            try
            {
                // The input must contain a dot; without one, element [1] throws
                // IndexOutOfRangeException. With more dots, the parts after the second are
                // ignored. Example: 'HR.EMP_PK' gives schema HR and index EMP_PK.
                string schemaName = indexName.Split(new string[] { "." }, StringSplitOptions.None)[0];
                indexName = indexName.Split(new string[] { "." }, StringSplitOptions.None)[1];

                OracleCommand command = Connection.CreateCommand();
                command.CommandText = @"SELECT TABLE_OWNER, TABLE_NAME
                                        FROM DBA_INDEXES D
                                        WHERE OWNER = :schemaName
                                          AND INDEX_NAME = :indexName
                                        ";
                command.BindByName = true;
                command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                command.Parameters.Add(new OracleParameter("indexName", indexName));
                _logger.Info($"GetOracleTableNameByIndexAsync statement :" + command.CommandText);

                OracleDataReader mdr = await command.ExecuteReaderAsync();
                StringBuilder sb = new StringBuilder();
                // An owner and an index name identify one index, so the builder normally receives
                // a single owner.table pair.
                while (await mdr.ReadAsync())
                {
                    sb.Append(mdr["TABLE_OWNER"].ToString());
                    sb.Append(".");
                    sb.Append(mdr["TABLE_NAME"].ToString());
                }
                tableInfo = sb.ToString();
                await mdr.CloseAsync();

                _logger.Info($"GetOracleTableNameByIndexAsync : Ended");

            }
            catch (OracleException ex)
            {
                _logger.Error($"GetTableNameByIndexAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return tableInfo;
        }
        /// <summary>
        /// Lists the cursors of one SQL id from V$SQL, narrowed to one plan hash when a value is
        /// given. The '(REAL)' literals fill the name and capture columns with a fixed marker.
        /// </summary>
        public async Task<List<OracleSqlDetailList>> GetSqlDetailListAsync(string id, string planHashValue)
        {
            _logger.Info($"GetSqlDetailListAsync : Started");

            List<OracleSqlDetailList> modelList = new List<OracleSqlDetailList>();
            try
            {
                string statement = string.Empty;
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The else-if tests the exact negation, so exactly one branch always builds the
                // statement.
                if (!string.IsNullOrEmpty(planHashValue))
                {
                    statement = @"SELECT '(REAL)' PRJ_NM,
                                    '(REAL)' TASK_NM,
                                    '(REAL)' TASK_GB,
                                    '(REAL)' EXEC_NM,
                                    SQL_ID,
                                    PLAN_HASH_VALUE,
                                    CHILD_NUMBER,
                                    PARSING_SCHEMA_NAME DBUSER,
                                    MODULE,
                                    TO_CHAR(LAST_ACTIVE_TIME, 'YYMMDD-HH24MISS') LAST_ACTIVE_TIME,
                                    '(REAL)' CAPTURE_ID
                                FROM V$SQL
                                WHERE 1 = 1
                                  AND SQL_ID = :sqlId
                                  AND PLAN_HASH_VALUE = :planHashValue";
                    parameters.Add(new OracleParameter("sqlId", (object)id ?? DBNull.Value));
                    // planHashValue is non-empty in this branch, so it needs no DBNull fallback.
                    parameters.Add(new OracleParameter("planHashValue", planHashValue));
                }
                else if (string.IsNullOrEmpty(planHashValue))
                {
                    statement = @"SELECT '(REAL)' PRJ_NM,
                                    '(REAL)' TASK_NM,
                                    '(REAL)' TASK_GB,
                                    '(REAL)' EXEC_NM,
                                    SQL_ID,
                                    PLAN_HASH_VALUE,
                                    CHILD_NUMBER,
                                    PARSING_SCHEMA_NAME DBUSER,
                                    MODULE,
                                    TO_CHAR(LAST_ACTIVE_TIME, 'YYMMDD-HH24MISS') LAST_ACTIVE_TIME,
                                    '(REAL)' CAPTURE_ID
                                FROM V$SQL
                                WHERE 1 = 1
                                  AND SQL_ID = :sqlId";
                    parameters.Add(new OracleParameter("sqlId", (object)id ?? DBNull.Value));
                }
                _logger.Info("GetSqlDetailListAsync statement : " + statement);

                // Dt binds by name, so the list carries either one or two parameters to match the
                // chosen statement.
                using (DataTable dt = await Dt(statement, parameters.ToArray()))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            OracleSqlDetailList model = new OracleSqlDetailList();
                            model.PRJ_NM = row["PRJ_NM"].ToString();
                            model.TASK_NM = row["TASK_NM"].ToString();
                            model.EXEC_NM = row["EXEC_NM"].ToString();
                            model.SQL_ID = row["SQL_ID"].ToString();
                            model.PLAN_HASH_VALUE = row["PLAN_HASH_VALUE"].ToString();
                            model.CHILD_NUMBER = row["CHILD_NUMBER"].ToString();
                            model.DBUSER = row["DBUSER"].ToString();
                            model.MODULE = row["MODULE"].ToString();
                            model.LAST_ACTIVE_TIME = row["LAST_ACTIVE_TIME"].ToString();
                            model.CAPTURE_ID = row["CAPTURE_ID"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.Info($"GetSqlDetailListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetSqlDetailListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Returns SCHEMA_NAME for the active rows of WRT_ADMIN.WRT$LICENSE, filtered by customer
        /// only when one is given.
        /// </summary>
        public async Task<List<string>> GetActiveSchemaList(string customer)
        {
            _logger.Info($"GetActiveSchemaList : Started");

            List<string> schemaList = new List<string>();

            await OpenConnection();

            try
            {
                OracleCommand command = Connection.CreateCommand();
                command.CommandText = $@"SELECT SCHEMA_NAME FROM WRT_ADMIN.WRT$LICENSE  WHERE ACTIVE = 'Y'";
                if (!string.IsNullOrEmpty(customer))
                {
                    // The filter is added as a placeholder with a matching parameter. With only
                    // one parameter its position always matches, so BindByName is left unset.
                    command.CommandText += " AND CUSTOMER = :customer";
                    command.Parameters.Add(new OracleParameter("customer", customer));
                }

                _logger.Info($"GetActiveSchemaList statement :" + command.CommandText);

                OracleDataReader mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    schemaList.Add(mdr["SCHEMA_NAME"].ToString());
                }
                await mdr.CloseAsync();

                _logger.Info($"GetActiveSchemaList : Ended");
            }
            catch (OracleException ex)
            {
                _logger.Error($"GetActiveSchemaList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
            return schemaList;
        }

        /// <summary>
        /// Opens the shared connection, fills a new DataTable through OracleDataAdapter and closes
        /// the connection in finally. The table lives in memory, so it stays readable after the
        /// close, and callers dispose it with using. Any exception is logged with the statement
        /// text and rethrown.
        /// </summary>
        public async Task<DataTable> Dt(string statement)
        {
            var dt = new DataTable();

            // The open happens before the try, so a failed open is logged by OpenConnection rather
            // than by this catch.
            await OpenConnection();
            var da = new OracleDataAdapter(statement, Connection);

            try
            {
                // Reset leaves the new table empty; Fill then creates the columns and adds the
                // rows from the result.
                dt.Reset();
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                _logger.Error("Dt Error : {message}\r\n{statement}", ex.Message, statement);
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        /// <summary>
        /// Parameterized variant. BindByName is turned on, so parameters match the :placeholders by
        /// name in any order, and a name used twice in the text needs only one parameter.
        /// </summary>
        private async Task<DataTable> Dt(string statement, params OracleParameter[] parameters)
        {
            var dt = new DataTable();

            await OpenConnection();
            var da = new OracleDataAdapter(statement, Connection);
            da.SelectCommand.BindByName = true;
            da.SelectCommand.Parameters.AddRange(parameters);

            try
            {
                dt.Reset();
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                _logger.Error("Dt Error : {message}\r\n{statement}", ex.Message, statement);
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
        /// <summary>
        /// Blocking variant used by GetOracleMetric; apart from that it follows the same open, fill
        /// and close cycle as Dt.
        /// </summary>
        public DataTable DtSync(string statement)
        {
            var dt = new DataTable();

            OpenConnectionSync();

            var da = new OracleDataAdapter(statement, Connection);

            try
            {
                dt.Reset();
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                _logger.Error("Dt Error : message\r\n{statement}", ex.Message, statement);
                throw;
            }
            finally
            {
                CloseConnectionSync();
            }
        }
        /// <summary>
        /// Runs the statement text as a single command and returns the count from
        /// ExecuteNonQueryAsync, then closes the connection. The setup methods use it to run whole
        /// script files.
        /// </summary>
        public async Task<int> NonQueryAsync(string statement)
        {
            await OpenConnection();
            using (OracleCommand cmd = new OracleCommand(statement, Connection))
            {
                try
                {
                    var rc = await cmd.ExecuteNonQueryAsync();
                    return rc;
                }
                catch (OracleException ex)
                {
                    _logger.Error("NonQuery Error : {message}\r\n{statement}", ex.Message, statement);
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
        }
        /// <summary>
        /// Runs a scalar query and parses the result as int. A NULL or missing scalar becomes an
        /// empty string, which int.Parse rejects with FormatException, and a value beyond int range
        /// gives OverflowException. Neither is an OracleException, so both skip the log, but the
        /// finally block still closes the connection.
        /// </summary>
        public async Task<int> CountAsync(string statement)
        {
            await OpenConnection();
            using (OracleCommand cmd = new OracleCommand(statement, Connection))
            {
                try
                {
                    // ExecuteScalar runs synchronously here even though the method is async.
                    var Count = int.Parse(cmd.ExecuteScalar()?.ToString() ?? "");
                    return Count;
                }
                catch (OracleException ex)
                {
                    _logger.Error("Count Error : {message}\r\n{statement}", ex.Message, statement);
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
        }
        /// <summary>
        /// Reads every row into a string array with one entry per column, in column order. NULL
        /// columns become empty strings through DBNull.ToString.
        /// </summary>
        public async Task<List<string[]>> SelectAsync(string statement)
        {
            var list = new List<string[]>();

            await OpenConnection();
            using (OracleCommand cmd = new OracleCommand(statement, Connection))
            {
                try
                {
                    OracleDataReader dataReader = await cmd.ExecuteReaderAsync();

                    while (await dataReader.ReadAsync())
                    {
                        var row = new string[dataReader.FieldCount];
                        for (var i = 0; i < row.Length; i++) row[i] = dataReader[i].ToString();
                        list.Add(row);
                    }
                    // The reader is closed before the return, and the finally block then closes
                    // the connection.
                    dataReader.Close();

                    return list;
                }
                catch (OracleException ex)
                {
                    _logger.Error("Select Error : " + ex.Message + "\r\n " + ex.StackTrace);
                    throw;
                }
                finally
                {
                    await CloseConnection();
                }
            }
        }

        /// <summary>
        /// Returns a fixed root folder under Program Files (x86) on Windows, /wrt/project on Linux,
        /// and an empty string on any other platform. The setup methods build their script paths
        /// from it.
        /// </summary>
        public string GetWrtFolderPath()
        {
            _logger.Info($"GetWrtFolderPath : Started");

            string rootFolder = string.Empty;

            try
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    rootFolder = System.IO.Path.Combine("C:\\", "Program Files (x86)", "Velredex", "WRT");
                }
                else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                {
                    rootFolder = System.IO.Path.Combine(@"/wrt", "project");
                }
                _logger.Info($"GetWrtFolderPath : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetWrtFolderPath Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return rootFolder;
        }
        /// <summary>
        /// Runs six setup scripts from config/1.Setup under the root folder, in the order 1.1 to
        /// 1.5, then 1.8. If a file is missing, the method returns false at that point, after the
        /// earlier scripts have already run. It returns true once all six have run; a failing
        /// script throws and stops the rest.
        /// </summary>
        public async Task<bool> InitializeWrtTableAsync(string schemaName)
        {

            bool result = false;
            try
            {
                string rootFolder = GetWrtFolderPath();

                var wrtTableName = "1.1.Capture Table.SQL";
                var filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                // The whole file content is passed to NonQueryAsync as one command text, on a
                // connection that is opened and closed for each script.
                var sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                wrtTableName = "1.2.AddOn Table.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                wrtTableName = "1.3.Logging Object.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                wrtTableName = "1.4.Project_Info.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                wrtTableName = "1.5.Explan Table.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                wrtTableName = "1.8. WebUI Table.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);
                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);
            }
            catch (OracleException ex)
            {
                // Only OracleException is caught and logged; file read errors pass through
                // unlogged.
                _logger.Error("CreateTable Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return true;
        }
        /// <summary>
        /// Same pattern for the two admin scripts, 1.6 then 1.7: it returns false when a file is
        /// missing and true after both have run.
        /// </summary>
        public async Task<bool> InitializeWrtAdminTableAsync()
        {

            bool result = false;
            try
            {
                string wrtTableName = "1.6.Quartz Table.SQL";
                string rootFolder = GetWrtFolderPath();
                var filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                var sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);

                rootFolder = GetWrtFolderPath();
                wrtTableName = "1.7. WRT_ADMIN Table.SQL";
                filePath = System.IO.Path.Combine(rootFolder, "config", "1.Setup", wrtTableName);

                fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) return result;
                sql = System.IO.File.ReadAllText(filePath);
                await NonQueryAsync(sql);
            }
            catch (OracleException ex)
            {
                _logger.Error("CreateTable Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Standard dispose pattern: the work happens in Dispose(true), and finalization is then
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the instance as disposed; the connection and the other members are left as
        /// they are, and the flag does not block later calls.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed) return;

            IsDisposed = true;
        }

        /// <summary>
        /// Lists AWR snapshots between two times for one SQL id, optionally for one plan hash,
        /// newest snapshot first, with the execution count and the elapsed time per execution for
        /// each snapshot.
        /// </summary>
        internal async Task<List<OracleAwrList>> GetSqlAwrListAsync(string awrStartTime, string awrEndTime, string id, string planHashValue)
        {
            _logger.Info($"GetSqlAwrStatisticsListAsync : Started");

            List<OracleAwrList> modelList = new List<OracleAwrList>();
            string statement = string.Empty;
            try
            {
                // The time strings must follow the YYMMDD-HH24MISS layout that TO_DATE applies in
                // the query; any other layout makes Oracle reject the conversion.
                List<OracleParameter> parameters = new List<OracleParameter>
                {
                    new OracleParameter("awrStartTime", (object)awrStartTime ?? DBNull.Value),
                    new OracleParameter("awrEndTime", (object)awrEndTime ?? DBNull.Value),
                    new OracleParameter("sqlId", (object)id ?? DBNull.Value)
                };

                if (!string.IsNullOrEmpty(planHashValue))
                {
                    // DELTA_MIN is the snapshot length in minutes, (end - begin) days * 1440
                    // rounded to one place, so a one-hour snapshot gives 60. ELAP_TM(ms) is
                    // ELAPSED_TIME_DELTA / 1000 / executions, with 0 executions treated as 1;
                    // example: 5000000 µs over 10 executions gives 500. The database id comes from
                    // V$DATABASE, so only the connected database's history is read.
                    statement = @"SELECT SNAP_BEGIN_TIME, SNAP_END_TIME, T.SNAP_ID, 
                                    ROUND((TO_DATE(SNAP_END_TIME,'YYMMDD-HH24MISS')-TO_DATE(SNAP_BEGIN_TIME,'YYMMDD-HH24MISS'))*1440,1) DELTA_MIN,
                                    SYS_CONTEXT('USERENV','DB_NAME') DBNAME, T.DBID, T.INSTANCE_NUMBER INST_ID, SQL_ID, PLAN_HASH_VALUE, PARSING_SCHEMA_NAME DBUSER, MODULE, 
                                    EXECUTIONS_DELTA EXECUTIONS, ROUND(ELAPSED_TIME_DELTA/1000/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),2) ""ELAP_TM(ms)""
                                FROM DBA_HIST_SQLSTAT T,
                                    (SELECT DBID, INSTANCE_NUMBER, SNAP_ID,
                                        MIN(SNAP_ID) OVER () SNID, MAX(SNAP_ID) OVER () MNID,
                                        TO_CHAR(BEGIN_INTERVAL_TIME,'YYMMDD-HH24MISS') SNAP_BEGIN_TIME, 
                                        TO_CHAR(END_INTERVAL_TIME,'YYMMDD-HH24MISS') SNAP_END_TIME
                                     FROM DBA_HIST_SNAPSHOT D 
                                     WHERE D.BEGIN_INTERVAL_TIME BETWEEN TO_DATE(:awrStartTime,'YYMMDD-HH24MISS') AND TO_DATE(:awrEndTime,'YYMMDD-HH24MISS') -- 필수 조건.
                                       AND D.DBID = (SELECT DBID FROM V$DATABASE)
                                     ) D
                                WHERE T.SNAP_ID = D.SNAP_ID
                                  AND T.DBID = (SELECT DBID FROM V$DATABASE)
                                  AND T.DBID = D.DBID
                                  AND T.INSTANCE_NUMBER = D.INSTANCE_NUMBER
                                  AND T.SQL_ID = :sqlId -- 필수 조건.
                                  AND T.PLAN_HASH_VALUE = :planHashValue  -- Optional.
                                ORDER BY SNAP_ID DESC, SQL_ID, PLAN_HASH_VALUE";
                    // Added last to the list; since Dt binds by name, its position does not
                    // matter.
                    parameters.Add(new OracleParameter("planHashValue", planHashValue));
                }
                else
                    statement = @"SELECT SNAP_BEGIN_TIME, SNAP_END_TIME, T.SNAP_ID, 
                                    ROUND((TO_DATE(SNAP_END_TIME,'YYMMDD-HH24MISS')-TO_DATE(SNAP_BEGIN_TIME,'YYMMDD-HH24MISS'))*1440,1) DELTA_MIN,
                                    SYS_CONTEXT('USERENV','DB_NAME') DBNAME, T.DBID, T.INSTANCE_NUMBER INST_ID, SQL_ID, PLAN_HASH_VALUE, PARSING_SCHEMA_NAME DBUSER, MODULE, 
                                    EXECUTIONS_DELTA EXECUTIONS, ROUND(ELAPSED_TIME_DELTA/1000/DECODE(EXECUTIONS_DELTA,0,1,EXECUTIONS_DELTA),2) ""ELAP_TM(ms)""
                                FROM DBA_HIST_SQLSTAT T,
                                    (SELECT DBID, INSTANCE_NUMBER, SNAP_ID,
                                        MIN(SNAP_ID) OVER () SNID, MAX(SNAP_ID) OVER () MNID,
                                        TO_CHAR(BEGIN_INTERVAL_TIME,'YYMMDD-HH24MISS') SNAP_BEGIN_TIME, 
                                        TO_CHAR(END_INTERVAL_TIME,'YYMMDD-HH24MISS') SNAP_END_TIME
                                     FROM DBA_HIST_SNAPSHOT D 
                                     WHERE D.BEGIN_INTERVAL_TIME BETWEEN TO_DATE(:awrStartTime,'YYMMDD-HH24MISS') AND TO_DATE(:awrEndTime,'YYMMDD-HH24MISS') -- 필수 조건.
                                       AND D.DBID = (SELECT DBID FROM V$DATABASE)
                                     ) D
                                WHERE T.SNAP_ID = D.SNAP_ID
                                  AND T.DBID = (SELECT DBID FROM V$DATABASE)
                                  AND T.DBID = D.DBID
                                  AND T.INSTANCE_NUMBER = D.INSTANCE_NUMBER
                                  AND T.SQL_ID = :sqlId -- 필수 조건.
                                  --AND T.PLAN_HASH_VALUE = 818762898  -- Optional.
                                ORDER BY SNAP_ID DESC, SQL_ID, PLAN_HASH_VALUE";

                _logger.Info("GetSqlAwrStatisticsListAsync statement1 : " + statement);

                // Dt opens and closes the connection; each row becomes a new OracleAwrList, so
                // every matching snapshot is kept.
                using (DataTable dt = await Dt(statement, parameters.ToArray()))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            OracleAwrList model = new OracleAwrList();
                            model.SNAP_BEGIN_TIME = row["SNAP_BEGIN_TIME"].ToString();
                            model.SNAP_END_TIME = row["SNAP_END_TIME"].ToString();
                            model.SNAP_ID = row["SNAP_ID"].ToString();
                            model.DELTA_MIN = row["DELTA_MIN"].ToString();
                            model.INST_ID = row["INST_ID"].ToString();
                            model.DBNAME = row["DBNAME"].ToString();
                            model.DBID = row["DBID"].ToString();
                            model.SQL_ID = row["SQL_ID"].ToString();
                            model.PLAN_HASH_VALUE = row["PLAN_HASH_VALUE"].ToString();
                            model.DBUSER = row["DBUSER"].ToString();
                            model.MODULE = row["MODULE"].ToString();
                            model.EXECUTIONS = row["EXECUTIONS"].ToString();
                            model.ELAP_TM = row["ELAP_TM(ms)"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.Info($"GetSqlAwrStatisticsListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetSqlAwrStatisticsListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
            return modelList;
        }
    }
}
