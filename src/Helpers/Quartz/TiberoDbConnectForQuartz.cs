/*
 * Wraps one Tibero connection and runs monitoring and catalog queries against it: license and
 * instance details, cache ratios, sessions, waits, locks, tablespaces, undo, file I/O, memory
 * settings, redo history, tables, columns and indexes. It also offers generic helpers for
 * selecting rows, filling a DataTable, running a non-query and counting. The constructor only
 * builds the connection through Initialize. Each query method opens it through OpenConnection when
 * it is not already open, reads rows into model objects or text, and closes it in a finally block.
 * GetTiberoMetricAsync and GetTiberoExecPlanAsync go through Dt instead, which opens and closes
 * the connection once per statement. The open connection is shared state, so two calls running at
 * once on one instance would let one close the connection the other is still reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Tibero.DataAccess.Client;

namespace Backend.Helpers.Quartz;

/// <summary>
/// Keeps the connection in the Connection property and a disposal flag. Apart from the logger,
/// nothing else lives between calls, so every result is queried fresh.
/// </summary>
public class TiberoDbConnectForQuartz : IDisposable
{
    /// <summary>
    /// Assigned by Initialize and publicly settable, so replacing it changes which database later
    /// calls reach. The query methods read it directly and expect it to be non-null, which the
    /// constructor ensures.
    /// </summary>
    public TiberoConnection? Connection { get; set; }
     /// <summary>
     /// NLog logger named after this class. It receives a Debug entry with the SQL text of most
     /// queries and an Error entry before each rethrown exception.
     /// </summary>
     private readonly Logger _logger = LogManager.GetCurrentClassLogger();
     /// <summary>
     /// Set by Dispose(bool) so that a second dispose returns at the flag check.
     /// </summary>
     private bool IsDisposed = false;

     /// <summary>
     /// Passes the parts of the data source straight to Initialize. Nothing is opened here, so a
     /// wrong host, port or password only shows up on the first query.
     /// </summary>
     public TiberoDbConnectForQuartz(string ipAddr, string port, string userId, string password, string dbName)
    {
        Initialize(ipAddr, port, userId, password, dbName);
    }

    /// <summary>
    /// Composes the connection string and replaces Connection with a new, unopened
    /// TiberoConnection. Calling it again points every later query at the new target.
    /// </summary>
    public void Initialize(string ipAddr, string port, string userId, string password, string dbName)
    {
        // Values are interpolated as given. HOST, PORT and DB_NAME form the INSTANCE descriptor,
        // and the rest sets the credentials plus Enlist, Pooling=false, pool sizes, connection
        // validation and local promotable transactions. For host dbhost, port 5000 and DB name
        // sample, the start reads Data Source=(INSTANCE=(HOST=dbhost)(PORT=5000)(DB_NAME=sample)).
        string connectStr = $"Data Source=(INSTANCE=(HOST={ipAddr})(PORT={port})(DB_NAME={dbName}));" +
                            $"User Id={userId};Password={password};Enlist=true;Pooling=false;Min Pool Size=1;Max Pool Size=50;Decr Pool Size=1;Incr Pool Size=1;Validate Connection=true;Promotable Transaction=Local";
        Connection = new TiberoConnection(connectStr);
    }

    //connection check
    public async Task OpenConnection()
    {
        try
        {
            // Any state other than Open, such as Closed, leads to OpenAsync. A second call while
            // the connection is open does nothing, so helpers can call this freely before each
            // statement.
            if (Connection.State != ConnectionState.Open)
            {
                await Connection.OpenAsync();
            }
        }

        catch (TiberoException e)
        {
            // The ?? operator binds more loosely than +. When an inner exception exists, only its
            // message is logged; otherwise the log gets the outer message, a line break and the
            // stack trace. The same expression recurs in most catch blocks below.
            _logger.Error("OpenConnection Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            // A bare throw keeps the driver's stack for the caller. Only TiberoException is caught
            // here, so other exception types pass through without this log entry.
            throw;
        }
    }

    //connection close
    public async Task CloseConnection()
    {
        try
        {
            // Each query method calls this from its finally block, also after failures, so the
            // connection is not left open between calls. The null check lets it run even when
            // Connection was cleared.
            if (Connection != null)
            {
                await Connection.CloseAsync();
            }
        }
        catch (TiberoException e)
        {
            _logger.Error("CloseConnection Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
    }

    //Get DB License
    public async Task<String> GetTiberoLicenseAsync()
    {
        // Reads the product name and version from v$license and returns them as one string.
        _logger.Debug($"GetTiberoLicense : Started");
        string version = string.Empty;
        // The open happens before the try. If opening fails, the exception leaves the method
        // without reaching the finally block below.
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // The database joins PRODUCT_NAME and PRODUCT_VERSION with one space into a single
                // column named version. For example, name A and version 7 come back as "A 7".
                command.CommandText = $"SELECT PRODUCT_NAME || ' ' || PRODUCT_VERSION AS version from v$license";
                _logger.Debug("GetTiberoLicense statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                // Each row overwrites version. With several rows the last one wins, and with none
                // the method returns the string.Empty set above.
                while (await mdr.ReadAsync())
                {
                    version = mdr["version"].ToString();
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoLicense : Ended");
            return version;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoLicense Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            // Runs on success and after a rethrow alike, closing the connection opened above.
            await CloseConnection();
        }
    }

    //Get DB Info
    public async Task<List<TiberoInfo>> GetTiberoInfoAsync()
    {
        // Collects instance, database, build, character set and license details into TiberoInfo
        // objects, one per result row.
        _logger.Debug($"GetTiberoInfo : Started");
        var tiberoInfoList = new List<TiberoInfo>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // There are no join conditions, so the rows form a cross product of the instance
                // view, v$database, the license view and two subqueries (build number from
                // _vt_version, character set from _dd_props). The row count is the product of the
                // source row counts: one row from each gives exactly one TiberoInfo.
                command.CommandText =
                    $"SELECT i.version,bd.value \"Build Ver\" ,i.instance_name ,d.name \"DB name\" ,i.status,ch.value \"NLS_CHARACTERSET\" ,d.log_mode ,d.create_date \"DB create_date\" ,d.current_tsn ,d.ckpt_tsn ,l.edition,l.expire_date,l.limit_user,l.limit_cpu FROM _vt_instance i, v$database d, _vt_license l,(SELECT value FROM _vt_version WHERE name='BUILD_NUMBER') bd ,(SELECT value FROM _dd_props WHERE name='NLS_CHARACTERSET') ch";
                _logger.Debug("GetTiberoInfo statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var tiberoInfo = new TiberoInfo();
                    // Columns are read by alias or upper-case name. Quoted aliases such as "Build
                    // Ver", "DB name" and "DB create_date" must match the SQL exactly, spaces and
                    // case included. The ?? string.Empty only covers a null returned by ToString.
                    tiberoInfo.Version = mdr["version"].ToString() ?? string.Empty;
                    tiberoInfo.BuildVer = mdr["Build Ver"].ToString() ?? string.Empty; 
                    tiberoInfo.InstanceName = mdr["INSTANCE_NAME"].ToString() ?? string.Empty;
                    tiberoInfo.DbName = mdr["DB name"].ToString() ?? string.Empty;
                    tiberoInfo.Status = mdr["status"].ToString() ?? string.Empty;
                    tiberoInfo.NlsCharacterSet = mdr["NLS_CHARACTERSET"].ToString() ?? string.Empty;
                    tiberoInfo.LogMode = mdr["LOG_MODE"].ToString() ?? string.Empty;
                    tiberoInfo.CreateDate = mdr["DB create_date"].ToString() ?? string.Empty;
                    tiberoInfo.CurrentTsn = mdr["CURRENT_TSN"].ToString() ?? string.Empty;
                    tiberoInfo.CkptTsn = mdr["CKPT_TSN"].ToString() ?? string.Empty;
                    tiberoInfo.Edition = mdr["EDITION"].ToString() ?? string.Empty;
                    tiberoInfo.ExpireDate = mdr["EXPIRE_DATE"].ToString() ?? string.Empty;
                    tiberoInfo.LimitUser = mdr["LIMIT_USER"].ToString() ?? string.Empty;
                    tiberoInfo.LimitCpu = mdr["LIMIT_CPU"].ToString() ?? string.Empty;
                    // One object is added per row, so the list length equals the row count of the
                    // cross product above.
                    tiberoInfoList.Add(tiberoInfo);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoInfo : Ended");
            return tiberoInfoList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoVersion Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get SQL Explain
    public async Task<string> GetTiberoExecPlanAsync(string sqlId)
    {
        // Collects one line per result row, in the order the DataTable holds them.
        var explainResult = new StringBuilder();

        try
        {
            // The plan rows built below indent each step by LPAD(' ', 2*depth), so a step at depth
            // 2 starts with four spaces. The operation name follows, then " of [name (obj#=n)]"
            // when object# is set, then "(Cost=c) " and "(Card=n)" when cost is present. The
            // object name comes from dba_objects, limited to the first match by rownum.
            string explainStatement = string.Empty;
        
             // Four parts are joined with UNION ALL. First come the statement text rows from
             // v$sqltext, with command_type decoded (1 SELECT, 2 INSERT, 3 UPDATE, 4 DELETE, 5
             // CALL, else 0). Next come three fixed banner rows from dual, then one row per plan
             // step from v$sql_plan. Every single quote in sqlId is doubled so it stays inside its
             // literal; ab'c is sent as 'ab''c'.
             explainStatement = "SELECT DECODE(command_type,1 ,'SELECT'"
                               + ", 2 ,'INSERT'"
                               + ", 3, 'UPDATE'"
                               + ", 4 , 'DELETE' "
                               + ", 5, 'CALL'"
                               + ", 0) \"SQL Type\","
                               + "       0 \"ID\","
                               + "       0 parent_id,"
                               + "       sql_text \"PLAN\""
                               + " FROM   v$sqltext "
                               + " WHERE sql_id = '" + sqlId?.Replace("'", "''") + "'"
                               + " UNION ALL"
                               + " SELECT  NULL, 0, NULL, '.----------------.' FROM dual"
                               + " UNION ALL"
                               + " SELECT  NULL, 0, NULL, '| Execution Plan |' FROM dual"
                               + " UNION ALL"
                               + " SELECT  NULL, 0, NULL, '+-----------------------------------------------------------------------------------------' FROM dual"
                               + " UNION ALL"
                               + " SELECT '' \"SQL Type\" ,"
                               + "       id,"
                               + "       parent_id,"
                               + "       LPAD(' ', 2*(depth))"
                               + "           ||operation"
                               + "           ||case when object# is NULL"
                               + "                   then ''"
                               + "                   else ' of ['||(SELECT object_name FROM dba_objects WHERE object_id = object# and rownum =1)||' (obj#='||object# ||')]' end"
                               + "           ||decode(cost,NULL,'','(Cost='||cost||') '||decode(cardinality, NULL,'','(Card='||CARDINALITY||')')"
                               + "           ) \"PLAN\""
                               + " FROM   v$sql_plan"
                               + " WHERE sql_id = '" + sqlId?.Replace("'", "''") + "'";



            
          _logger.Debug("GetTiberoExecPlan statement :" + explainStatement);
          // This method does not call OpenConnection itself. Dt opens the connection, fills the
          // table and closes it, and the finally below then calls CloseConnection once more.
          var dt = await Dt(explainStatement);
          // Only the PLAN column is used. The result is the SQL text, the banner and the indented
          // plan steps, one line each, and it is an empty string when no rows match.
          if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    explainResult.AppendLine(dt.Rows[i]["PLAN"].ToString());
                }
            }
            _logger.Info($"GetTiberoExecPlan : Ended");
            return explainResult.ToString();
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoExecPlan Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }
    //Get Db Statistics
    public async Task<TiberoMetric> GetTiberoMetricAsync()
    {
        _logger.Debug($"GetTiberoMetric : Started");
        // Collects each measured value as text. The local shares its name with its type.
        var TiberoMetric = new TiberoMetric();
      
        try
        {
            // Buffer cache hit ratio. Physical reads are block disk reads plus multi-block read
            // blocks; logical reads sum three get counters; Hit = ROUND((1 -
            // physical/logical)*100, 2). With 200 physical and 10000 logical reads, Hit is 98,
            // which the CASE labels Good. Only Hit is copied out; Time and Status are not read.
            string statement = "SELECT  TO_CHAR(sysdate,'yyyy/mm/dd hh24:mi:ss') \"Time\"" +
                   "        ,\"Physical read\"" +
                   "        ,\"Logical read\"" +
                   "       ,\"Hit\"" +
                   "       ,CASE WHEN \"Hit\" > 90 then 'Good'" +
                   "             WHEN \"Hit\" between 70 and 90 then 'Average'" +
                   "             ELSE 'Not Good'" +
                   "        END as \"Status\"" +
                   " FROM (" +
                   "       SELECT  pr1.value + pr2.value  \"Physical read\"" +
                   "           ,bg1.value + bg2.value + bg3.value \"Logical read\"" +
                   "           ,ROUND( (1 - (pr1.value + pr2.value) / (bg1.value + bg2.value + bg3.value) ) * 100, 2) \"Hit\"" +
                   "   FROM v$sysstat pr1, v$sysstat pr2," +
                   "      v$sysstat bg1 , v$sysstat bg2 , v$sysstat bg3" +
                   " WHERE pr1.name = 'block disk read'" +
                   "   and pr2.name = 'multi block disk read - blocks'" +
                   "  and bg1.name = 'consistent block gets'" +
                   "  and bg2.name = 'consistent multi gets - blocks'" +
                   "  and bg3.name = 'current block gets'" +
                   "  )";
            _logger.Debug("GetTiberoMetric active statement :" + statement);
            // Dt opens and closes the connection for this one statement. The using block disposes
            // the DataTable after the first row's value is copied. With no rows, the property
            // keeps whatever value it had.
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.CacheHitRatio = dt.Rows[0]["Hit"].ToString();
                }
            }
            // SQL library cache. gethitratio for the SQL AREA namespace is taken as Hit without
            // scaling. The CASE bands (above 90 Good, 70 to 90 Average, otherwise Not Good) are
            // computed by the database but not read.
            statement = "SELECT  TO_CHAR(sysdate,'yyyy/mm/dd hh24:mi:ss') \"Time\"" +
                               "       ,\"Hit\"" +
                               "        ,CASE WHEN \"Hit\" > 90 then 'Good'" +
                               "             WHEN \"Hit\" between 70 and 90 then 'Average'" +
                               "             ELSE 'Not Good'" +
                               "        END as \"Status\"" +
                               "FROM ( SELECT gethitratio \"Hit\" FROM v$librarycache WHERE namespace = 'SQL AREA' )";
            _logger.Debug("GetTiberoMetric active statement :" + statement);
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.SQLLibraryCache = dt.Rows[0]["Hit"].ToString();
                }
            }
            // Dictionary cache ratio over all v$rowcache rows: ROUND((1 -
            // sum(miss_cnt)/sum(hit_cnt+miss_cnt))*100, 3). With 950 hits and 50 misses in total
            // this is 1 - 50/1000 = 0.95, giving 95.
            statement = " SELECT TO_CHAR(sysdate,'yyyy/mm/dd hh24:mi:ss') \"Time\"" +
                               "       ,\"Hit\"" +
                               "       ,CASE WHEN \"Hit\" > 90 then 'Good'" +
                               "             WHEN \"Hit\" between 70 and 90 then 'Average'" +
                               "             ELSE 'Not Good'" +
                               "         END as \"Status\"" +
                               " FROM ( SELECT ROUND((1- sum(miss_cnt)/(sum(hit_cnt+miss_cnt)))*100, 3) \"Hit\" FROM    v$rowcache )";
            _logger.Debug("GetTiberoMetric active statement :" + statement);
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.DictionaryCache = dt.Rows[0]["Hit"].ToString();
                }
            } 
            // Takes ROUND(used/total*100, 3) from the SHARED POOL MEMORY row, which is the used
            // share of that pool. 300 used of 1200 total stores 25. This statement is not written
            // to the debug log.
            statement = "SELECT TO_CHAR(sysdate,'yyyy/mm/dd hh24:mi:ss') \"Time\"" +
                               "       ,'Shared Cache Free Space : '  \"Shared Cache Free Space\"" +
                               "      ,TOTAL" +
                               "      ,USED" +
                               "      ,ROUND((used/total*100),3)  \"Memory Usage %\"" +
                               "FROM v$sga WHERE name='SHARED POOL MEMORY'";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.SharedCacheFreeSpace = dt.Rows[0]["Memory Usage %"].ToString();
                }
            }
            // Throughput is the difference between two reads of the cumulative user calls counter.
            // int.Parse converts each VALUE; text that is not an integer, or a value beyond the
            // int range, throws an exception that is not a TiberoException, so it bypasses the
            // error log and only the finally runs.
            int userCall = 0;
            int userCall1 = 0;
            statement = "select value from v$sysstat where name like 'user calls'";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    userCall = int.Parse(dt.Rows[0]["VALUE"].ToString());
                }
            }
            // Blocks the current thread for 1000 ms between the two samples, so the difference
            // counts calls in about one second. Readings of 120000 and then 120345 store "345". If
            // the first read returned no row, userCall stays 0 and the full counter value is
            // stored.
            System.Threading.Thread.Sleep(1000);
            statement = "select value from v$sysstat where name like 'user calls'";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    userCall1 = int.Parse(dt.Rows[0]["VALUE"].ToString());
                    TiberoMetric.Throughput = (userCall1 - userCall).ToString();
                }
            }
            // The configured session limit from the MAX_SESSION_COUNT parameter, kept as text.
            statement = "select VALUE from _vt_parameter  where name='MAX_SESSION_COUNT'";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.MaxConnections = dt.Rows[0]["VALUE"].ToString();
                }
            }
            // Counts every row of v$session, so background sessions listed there are included.
            statement = "select COUNT(*) AS VALUE from v$session";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.Connections = dt.Rows[0]["VALUE"].ToString();
                }
            }
            // Counts rows of V$BLOCKER_SESSION and stores the count as the number of lock holders.
            statement = "select COUNT(*) AS VALUE from V$BLOCKER_SESSION";
            using (var dt = await Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    TiberoMetric.LockHolderCount = dt.Rows[0]["VALUE"].ToString();
                }
            }

            _logger.Debug($"GetTiberoMetric : Ended");
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoMetric Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
        // Returned only after the finally has closed the connection. An exception in any step
        // skips all later steps and returns nothing.
        return TiberoMetric;
    }


    //Get DB Status
    public async Task<List<TiberoServerStatus>> GetTiberoServerStatusListAsync()
    {
        // Returns parameters that deviate from their defaults, plus a fixed set of named ones.
        _logger.Debug($"GetTiberoServerStatusList : Started");
        var tiberoServerStatusList = new List<TiberoServerStatus>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Keeps rows where value differs from dflt_value, plus five named parameters such
                // as OPTIMIZER_MODE and UNDO_RETENTION even at default. By SQL rules a NULL on
                // either side fails the <> test, so such rows appear only if they are named. ORDER
                // BY 1 sorts by parameter name.
                command.CommandText =
                    $"SELECT name \"Parameter Name\","
                    + "  value \"Value\""
                    + "  FROM sys._vt_parameter"
                    + " WHERE  dflt_value <> value"
                    + "       OR name in ('OPTIMIZER_MODE', 'EX_MEMORY_AUTO_MANAGEMENT',"
                    + "                    'EX_MEMORY_HARD_LIMIT','_WTHR_PER_PROC', 'UNDO_RETENTION')"
                    + "ORDER BY 1";
                _logger.Debug("GetTiberoServerStatusList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    // Each row becomes a name and value pair; the list order is the name order
                    // from the query.
                    var tiberoServerStatus = new TiberoServerStatus();
                    tiberoServerStatus.VariableName = mdr["Parameter Name"].ToString() ?? string.Empty;
                    tiberoServerStatus.Value = mdr["Value"].ToString() ?? string.Empty;
                    tiberoServerStatusList.Add(tiberoServerStatus);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoServerStatusList : Ended");
            return tiberoServerStatusList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoServerStatusList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get User Information
    public async Task<List<TiberoUserInfo>> GetTiberoUserListAsync()
    {
        // Lists database accounts from DBA_USERS.
        _logger.Debug($"GetTiberoUserList : Started");
        var userList = new List<TiberoUserInfo>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // The query uses select *, but only five columns are mapped. The result must
                // expose USER_ID, USERNAME, PROFILE, ACCOUNT_STATUS and AUTHENTICATION_TYPE under
                // those names, or reading the row fails.
                command.CommandText = $"select * from DBA_USERS";
                _logger.Debug("GetTiberoUserList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var TiberoUserInfo = new TiberoUserInfo();
                    TiberoUserInfo.UserId = mdr["USER_ID"].ToString() ?? string.Empty;
                    TiberoUserInfo.UserName = mdr["USERNAME"].ToString() ?? string.Empty;
                    TiberoUserInfo.Profile = mdr["PROFILE"].ToString() ?? string.Empty;
                    TiberoUserInfo.AccountStatus = mdr["ACCOUNT_STATUS"].ToString() ?? string.Empty;
                    TiberoUserInfo.AuthenticationType = mdr["AUTHENTICATION_TYPE"].ToString() ?? string.Empty;
                    userList.Add(TiberoUserInfo);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoUserList : Ended");
            return userList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoUserList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Connection Information
    public async Task<List<TiberoConnectionInfo>> GetTiberoConnectionListAsync()
    {
        // Lists every session plus one summary row of running and total counts.
        _logger.Debug($"GetTiberoConnectionList : Started");
        var tiberoConnectionInfoLists = new List<TiberoConnectionInfo>();
        await OpenConnection();
        try
        {
            // The inner query gives each session's sid and serial# joined by a comma, PGA memory
            // divided by 1024 as KB, and SQL_ID taken from the current statement or, when null,
            // the previous one. The (+) outer join keeps sessions without a _vt_session row, with
            // a null SQL_ID. The inner ORDER BY 1 sorts sessions by that text.
            TiberoCommand command = Connection.CreateCommand();
            // The UNION ALL part appends one row holding "[Run: n]" in the Session Info column and
            // "[Tot: n]" in Username. For 3 running of 20 sessions it reads [Run: 3] and [Tot:
            // 20], with PGA 0 and the remaining columns null.
            command.CommandText = $"SELECT * FROM( "
                                  + "SELECT  vs.sid || ',' ||vs.serial# \"Session Info\"" +
                                      "        ,vs.username \"Username\"" +
                                       "         ,vs.status \"Status\"" +
                                       "        ,vs.ipaddr \"IPaddr\"" +
                                       "        ,to_char(vs.logon_time,'yyyy/mm/dd hh24:mi:ss') \"Logon_Time\"" +
                                       "        ,vs.prog_name \"Program\"" +
                                       "        ,vs.pga_used_mem/1024 \"PGA(KB)\"" +
                                       "        ,vs.wlock_wait \"Wlock_Wait\"" +
                                       "        ,NVL(vt.sql_id, vt.prev_sql_id) \"SQL_ID\"" +
                                       " FROM   v$session vs, _vt_session vt where vs.sid = vt.sess_id(+)" +
                                       " ORDER BY  1)" +
                                       " UNION ALL" +
                                       " SELECT '[Run: ' || runcnt || ']'" +
                                       "       , '[Tot: ' || totcnt || ']'" +
                                       "       ,null ,null ,null ,null ,0 ,null ,null" +
                                       " FROM"+
                                       " (SELECT  count(*) totcnt from v$session)" +
                                       " ,(SELECT  count(*) runcnt from v$session where status='RUNNING')";

            _logger.Debug("GetTiberoConnectionList statement :" + command.CommandText);
            var mdr = await command.ExecuteReaderAsync();
            while (await mdr.ReadAsync())
            {
                var tiberoConnectionInfo = new TiberoConnectionInfo();
                // The summary row goes through the same mapping, so the returned list holds one
                // extra element whose SessionInfo and UserName carry the counts instead of session
                // data.
                tiberoConnectionInfo.SessionInfo = mdr["Session Info"].ToString() ?? string.Empty;
                tiberoConnectionInfo.UserName = mdr["Username"].ToString() ?? string.Empty;
                tiberoConnectionInfo.Status = mdr["Status"].ToString() ?? string.Empty;
                tiberoConnectionInfo.IpAddr = mdr["IPaddr"].ToString() ?? string.Empty;
                tiberoConnectionInfo.LogonTime = mdr["Logon_Time"].ToString() ?? string.Empty;
                tiberoConnectionInfo.Program = mdr["Program"].ToString() ?? string.Empty;
                tiberoConnectionInfo.Pga = mdr["PGA(KB)"].ToString() ?? string.Empty;
                tiberoConnectionInfo.WlockWait = mdr["Wlock_Wait"].ToString() ?? string.Empty;
                tiberoConnectionInfo.SqlId = mdr["SQL_ID"].ToString() ?? string.Empty;
                tiberoConnectionInfoLists.Add(tiberoConnectionInfo);
            }
            mdr.Close();
            _logger.Debug($"GetTiberoConnectionList : Ended");
            return tiberoConnectionInfoLists;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoConnectionList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Active Session Information
    public async Task<List<TiberoActiveSession>> GetTiberoActiveSessionListAsync()
    {
        // Lists sessions with open transactions, together with the object accessed and the
        // statement text.
        _logger.Debug($"GetTiberoActiveSessionList : Started");
        var tiberoActiveSessionLists = new List<TiberoActiveSession>();
        await OpenConnection();
        try
        {
            TiberoCommand command = Connection.CreateCommand();
            // Joins sessions, transactions, statement text and accessed objects by session id;
            // Object is username.object. DISTINCT drops rows identical in every selected column.
            // sysdate - start_time is in days. For 0.05 days the hours are floor(mod(1.2,24))=1,
            // minutes floor(mod(72,60))=12 and seconds floor(mod(4320,60))=0, each padded to two
            // digits with 0, giving 1:12:00. Hours are taken mod 24, so 1.05 days also shows
            // 1:12:00.
            command.CommandText = $"select distinct vs.sid,vs.serial#,vs.username,vs.username || '.' || va.object \"Object\",vs.ipaddr,vs.status,vt.used_blk,vt.usn "
                                  + ",vt.start_time,floor(mod((sysdate - vt.start_time)*24, 24)) || ':'||lpad(floor(mod((sysdate - vt.start_time)*1440, 60)), 2, 0) "
                                  + "||':'||lpad(floor(mod((sysdate - vt.start_time)*86400, 60)), 2, 0) AS \"Transaction Time\",vst.sql_text "
                                  + "FROM v$session vs, vt_transaction vt, v$sqltext vst, v$access va "
                                  + "WHERE vt.sess_id = vs.sid and vt.sess_id = va.sid and nvl(vs.sql_id, vs.prev_sql_id) = vst.sql_id";
            _logger.Debug("GetTiberoActiveSessionList statement :" + command.CommandText);
            var mdr = await command.ExecuteReaderAsync();
            while (await mdr.ReadAsync())
            {
                var tiberoActiveSession = new TiberoActiveSession();
                // Unquoted columns are read by upper-case names, while the quoted aliases Object
                // and Transaction Time keep their case. serial# is selected but not mapped.
                tiberoActiveSession.Sid = mdr["SID"].ToString() ?? string.Empty;
                tiberoActiveSession.UserName = mdr["USERNAME"].ToString() ?? string.Empty;
                tiberoActiveSession.Object = mdr["Object"].ToString() ?? string.Empty;
                tiberoActiveSession.IpAddr = mdr["IPADDR"].ToString() ?? string.Empty;
                tiberoActiveSession.Status = mdr["STATUS"].ToString() ?? string.Empty;
                tiberoActiveSession.UsedBlk = mdr["USED_BLK"].ToString() ?? string.Empty;
                tiberoActiveSession.Usn = mdr["USN"].ToString() ?? string.Empty;
                tiberoActiveSession.StartTime = mdr["START_TIME"].ToString() ?? string.Empty;
                tiberoActiveSession.TrasactionTime = mdr["Transaction Time"].ToString() ?? string.Empty;
                tiberoActiveSession.SqlText = mdr["SQL_TEXT"].ToString() ?? string.Empty;
                tiberoActiveSessionLists.Add(tiberoActiveSession);
            }
            mdr.Close();
            _logger.Debug($"GetTiberoActiveSessionList : Ended");
            return tiberoActiveSessionLists;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoActiveSessionList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Session Wait Information
    public async Task<List<TiberoActiveSessionWait>> GetTiberoActiveSessionWaitListAsync()
    {
        // Lists session waits that have accumulated some waiting time.
        _logger.Debug($"GetTiberoActiveSessionWaitList : Started");
        var tiberoActiveSessionWaitLists = new List<TiberoActiveSessionWait>();
        await OpenConnection();
        try
        {
            TiberoCommand command = Connection.CreateCommand();
            // Keeps only waits with time_waited above 0 and sorts them ascending, so the longest
            // wait comes last. Pid comes from client_pid. The time columns carry (ms) in their
            // aliases and are read back under exactly those names.
            command.CommandText = $"SELECT  vs.sid \"Sid\"  ,vs.client_pid \"Pid\" ,vs.username \"User\""
                                  + " ,vsw.name \"Event\" ,vsw.time_waited \"Time_waited(ms)\"  "
                                  + " ,vsw.timeout \"Timeout(ms)\" ,vs.prog_name \"Program\"      "
                                  + " ,vs.ipaddr \"IP\""
                                  + " FROM  v$session vs, v$session_wait vsw"
                                  + " WHERE vs.sid = vsw.sid AND vs.type = vsw.name"
                                  + " AND vsw.time_waited > 0"
                                  + " ORDER BY vsw.time_waited";
            _logger.Debug("GetTiberoActiveSessionWaitList statement :" + command.CommandText);
            var mdr = await command.ExecuteReaderAsync();
            while (await mdr.ReadAsync())
            {
                var TiberoProcessWait = new TiberoActiveSessionWait();
                TiberoProcessWait.Sid = mdr["Sid"].ToString() ?? string.Empty;
                TiberoProcessWait.Pid = mdr["Pid"].ToString() ?? string.Empty;
                TiberoProcessWait.User = mdr["User"].ToString() ?? string.Empty;
                TiberoProcessWait.Event = mdr["Event"].ToString() ?? string.Empty;
                TiberoProcessWait.TimeWaited = mdr["Time_waited(ms)"].ToString() ?? string.Empty;
                TiberoProcessWait.Timeout = mdr["Timeout(ms)"].ToString() ?? string.Empty;
                TiberoProcessWait.Program = mdr["Program"].ToString() ?? string.Empty;
                TiberoProcessWait.IP = mdr["IP"].ToString() ?? string.Empty;
                tiberoActiveSessionWaitLists.Add(TiberoProcessWait);
            }
            mdr.Close();
            _logger.Debug($"GetTiberoActiveSessionWaitList : Ended");
            return tiberoActiveSessionWaitLists;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoActiveSessionWaitList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get All of Table space Information
    public async Task<List<TiberoTableSpaceList>> GetTiberoTableSpaceListAsync()
    {
        // Reports size, usage and growth limit per tablespace.
        _logger.Debug($"GetTiberoTableSpaceList : Started");
        var tiberoTableSpaceList = new List<TiberoTableSpaceList>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Sums bytes per tablespace from data files and from free space, then joins the
                // two sums by name, so a tablespace with no free-space rows drops out. For 1000 MB
                // allocated and 250 MB free: Used 750, Percent 75, Free 250, Free(%) 25. MaxBytes
                // sums maxbytes in MB to two places. Rows are sorted by used fraction, fullest
                // first.
                command.CommandText = $"SELECT ddf.tablespace_name \"Tablespace Name\"," +
                                      "       ddf.bytes/1024/1024 \"Bytes(MB)\"," +
                                      "       (ddf.bytes - dfs.bytes)/1024/1024 \"Used(MB)\"," +
                                      "       round(((ddf.bytes - dfs.bytes) / ddf.bytes) * 100, 2) \"Percent(%)\"," +
                                      "       dfs.bytes/1024/1024 \"Free(MB)\"," +
                                      "       round((1 - ((ddf.bytes - dfs.bytes) / ddf.bytes)) * 100, 2) \"Free(%)\"," +
                                      "       ROUND(ddf.MAXBYTES / 1024/1024,2) \"MaxBytes(MB)\"" +
                                      "    FROM (SELECT tablespace_name, sum(bytes) bytes, sum(maxbytes) maxbytes" +
                                      "   FROM   dba_data_files" +
                                      "   GROUP BY tablespace_name) ddf," +
                                      " (SELECT tablespace_name, sum(bytes) bytes" +
                                      "   FROM   dba_free_space" +
                                      "   GROUP BY tablespace_name) dfs" +
                                      " WHERE ddf.tablespace_name = dfs.tablespace_name" +
                                      " ORDER BY ((ddf.bytes-dfs.bytes)/ddf.bytes) DESC";
                _logger.Debug("GetTiberoTableSpaceList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var tableSpace = new TiberoTableSpaceList();
                    tableSpace.TablespaceName = mdr["Tablespace Name"].ToString() ?? string.Empty;
                    tableSpace.Bytes = mdr["Bytes(MB)"].ToString() ?? string.Empty;
                    tableSpace.Used = mdr["Used(MB)"].ToString() ?? string.Empty;
                    tableSpace.Percent = mdr["Percent(%)"].ToString() ?? string.Empty;
                    tableSpace.Free = mdr["Free(MB)"].ToString() ?? string.Empty;
                    // Ratio holds the free percentage, the complement of Percent.
                    tableSpace.Ratio = mdr["Free(%)"].ToString() ?? string.Empty;
                    tableSpace.MaxBytes = mdr["MaxBytes(MB)"].ToString() ?? string.Empty;
                    tiberoTableSpaceList.Add(tableSpace);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoTableSpaceList : Ended");
            return tiberoTableSpaceList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoTableSpaceList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get UNDO Information
    public async Task<List<TiberoUndoList>> GetTiberoUndoSegmentListAsync()
    {
        // Reports each undo segment with its size and active transaction count.
        _logger.Debug($"GetTiberoUndoSegmentList : Started");
        var tiberoUndoList = new List<TiberoUndoList>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // The database multiplies rssize by DB_BLOCK_SIZE from a one-row subquery and
                // divides by 1024 for KB: an rssize of 128 with a block size of 8192 gives 1024.
                // Segments are joined on segment_id = usn, and ORDER BY 5 sorts ascending by that
                // KB column.
                command.CommandText = $"SELECT dr.segment_ID," +
                                      "       dr.tablespace_name," +
                                      "       dr.status," +
                                      "       vr.extents," +
                                      "       (vr.rssize * pt.value)/1024 \"RSSIZE[KB]\"," +
                                      "       vr.curext," +
                                      "       vr.cursize," +
                                      "       vr.xacts" +
                                      " FROM   dba_rollback_segs dr, v$rollstat vr," +
                                      "       (select value from _vt_parameter where name='DB_BLOCK_SIZE') pt" +
                                      " WHERE  dr.segment_id=vr.usn" +
                                      " ORDER BY 5";
                _logger.Debug("GetTiberoUndoSegmentList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var undo = new TiberoUndoList();
                    undo.SegmentId = mdr["SEGMENT_ID"].ToString() ?? string.Empty;
                    undo.TablespaceName = mdr["TABLESPACE_NAME"].ToString() ?? string.Empty;
                    undo.Status = mdr["STATUS"].ToString() ?? string.Empty;
                    undo.Extents = mdr["EXTENTS"].ToString() ?? string.Empty;
                    undo.RsSize = mdr["RSSIZE[KB]"].ToString() ?? string.Empty;
                    undo.CurExt = mdr["CUREXT"].ToString() ?? string.Empty;
                    undo.CurSize = mdr["CURSIZE"].ToString() ?? string.Empty;
                    undo.Xacts = mdr["XACTS"].ToString() ?? string.Empty;
                    tiberoUndoList.Add(undo);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoUndoSegmentList : Ended");
            return tiberoUndoList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoUndoSegmentList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Disk IO Information
    public async Task<List<TiberoDiskIOList>> GetTiberoDiskIoListAsync()
    {
        // Reports read and write counts per data file and each file's share of the total.
        _logger.Debug($"GetTiberoDiskIoList : Started");
        var tiberoDiskIOList = new List<TiberoDiskIOList>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Joins v$datafile, v$filestat and dba_data_files on file number. p_read and t_io
                // divide by the total reads or total I/O of all files; a file with 300 of 1200
                // total reads gets p_read 25.0. p_write wraps the write total in DECODE, turning 0
                // into 1, so with no writes anywhere every p_write is 0. AVGIOTIM is divided by
                // 1000 and rounded to three places. Rows are sorted by tablespace, then file name.
                command.CommandText = "SELECT fl.tablespace_name, " +
                                      "       df.name file_name, " +
                                      "       fs.phyrds, " +
                                      "       fs.phywrts, " +
                                      "       ROUND((PHYRDS / (SELECT SUM(phyrds) FROM v$filestat)) *100, 1) p_read," +
                                      "       ROUND((PHYWRTS / decode((SELECT SUM(phywrts)FROM v$filestat), 0, 1, (select SUM(phywrts)FROM v$filestat))) *100, 1) p_write," +
                                      "       ROUND((phyrds + phywrts)/" +
                                      "             (SELECT SUM(phyrds) + SUM(phywrts) FROM v$filestat) * 100, 1) t_io ," +
                                      "       ROUND(fs.AVGIOTIM/1000,3) \"AVG_TIME(sec)\"" +
                                      " FROM  v$datafile df     " +
                                      "     ,v$filestat fs     " +
                                      "     ,dba_data_files fl" +
                                      " WHERE df.file# = fs.file#  " +
                                      "   AND df.file# = fl.file_id" +
                                      " ORDER BY 1,2";
                _logger.Debug("GetTiberoDiskIoList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var diskIO = new TiberoDiskIOList();
                    diskIO.TablespaceName = mdr["TABLESPACE_NAME"].ToString() ?? string.Empty;
                    diskIO.FileName = mdr["FILE_NAME"].ToString() ?? string.Empty;
                    diskIO.PhyRds = mdr["PHYRDS"].ToString() ?? string.Empty;
                    diskIO.PhyWrts = mdr["PHYWRTS"].ToString() ?? string.Empty;
                    diskIO.PRead = mdr["P_READ"].ToString() ?? string.Empty;
                    diskIO.PWrite = mdr["P_WRITE"].ToString() ?? string.Empty;
                    diskIO.TIo = mdr["T_IO"].ToString() ?? string.Empty;
                    diskIO.AvgTime = mdr["AVG_TIME(sec)"].ToString() ?? string.Empty;
                    tiberoDiskIOList.Add(diskIO);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoDiskIoList : Ended");
            return tiberoDiskIOList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoDiskIoList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get TSM Information
    public async Task<string> GetTiberTsmListAsync()
    {
        // Returns memory and buffer settings as lines of text.
        _logger.Debug($"GetTiberTsmList : Started");
        StringBuilder sb = new StringBuilder();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Six single-row selects are glued with UNION ALL, each yielding one labelled
                // string in column result. Byte values divided by 1024 twice give MB: 536870912
                // becomes 512(MB). DB Block Size is divided once and carries no unit, and WPM is
                // rounded to K.
                command.CommandText =
                    $"SELECT 'Tibero Shared Memory     : '||total/1024/1024 || '(MB)' AS result" +
                    " FROM v$sga WHERE name = 'SHARED MEMORY'" +
                    "UNION ALL" +
                    " SELECT 'Shared Cache Size : '||round(total/1024/1024) || '(MB)' AS result" +
                    " FROM v$sga WHERE name = 'SHARED POOL MEMORY' "+
                    "UNION ALL" +
                    " SELECT 'Database Buffer Size     : '||value/1024/1024 || '(MB)' AS result" +
                    " FROM sys._vt_parameter WHERE name ='DB_CACHE_SIZE' " +
                    "UNION ALL" +
                    "             SELECT 'DB Block Size     : '||value/1024 AS result" +
                    " FROM sys._vt_parameter WHERE name = 'DB_BLOCK_SIZE' " +
                    "UNION ALL" +
                    " SELECT 'Redo Log BUffer Size   : '||value/1024/1024 || '(MB)' AS result" +
                    " FROM sys._vt_parameter WHERE name = 'LOG_BUFFER' " +
                    "UNION ALL" +
                    " SELECT 'WPM(Working Process Memory) : ' || ROUND(value/1024, 0) || ' K' AS result" +
                    " FROM _vt_parameter WHERE name='EX_MEMORY_HARD_LIMIT'";
                _logger.Debug("GetTiberTsmList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    // Reads only the first column by position and writes one line per row.
                    sb.AppendLine(mdr.GetValue(0).ToString());
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberTsmList : Ended");
            return sb.ToString();
        }
        catch (TiberoException e)
        {
            // Passes the message and stack trace as parameters to an NLog message template instead
            // of concatenating them. The inner exception is not consulted here.
            _logger.Error("GetTiberTsmList Error : {message}\r\n {stackTrace}", e.Message, e.StackTrace);
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get TAC TSM Information
    public async Task<string> GetTiberTacTsmListAsync()
    {
        // Returns the same memory settings as GetTiberTsmListAsync, once for each instance id.
        _logger.Debug($"GetTiberTacTsmList : Started");
        StringBuilder sb = new StringBuilder();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // The gv$sga and _gvt_parameter sources carry inst_id, so each setting appears
                // once for every instance they return. Values are divided by 1024 once and
                // labelled K. The outer ORDER BY 1 groups the lines by instance.
                command.CommandText =
                    $"SELECT * FROM (SELECT Inst_id,'TSM(Tibero Shared Memory) : '||total/1024 || ' K' as TSM" +
                    " FROM gv$sga WHERE name = 'SHARED MEMORY' " +
                    "UNION ALL" +
                    " SELECT Inst_id,'Shared Cache Size : '||ROUND(total/1024, 0) || ' K' as TSM" +
                    " FROM gv$sga WHERE name = 'SHARED POOL MEMORY' " +
                    "UNION ALL" +
                    " SELECT inst_id,'Database Buffer Size : '||value/1024 || ' K' as TSM" +
                    " FROM _gvt_parameter WHERE name='DB_CACHE_SIZE' " +
                    "UNION ALL" +
                    " SELECT inst_id,'DB Block Size : '||value/1024 || ' K' as TSM" +
                    " FROM _gvt_parameter WHERE name = 'DB_BLOCK_SIZE' " +
                    "UNION ALL" +
                    " SELECT inst_id,'Redo Log BUffer Size : '||value/1024 || ' K' as TSM" +
                    " FROM _gvt_parameter WHERE name = 'LOG_BUFFER' " +
                    "UNION ALL" +
                    " SELECT inst_id,'WPM(Working Process Memory) : ' || ROUND(value/1024, 0) || ' K'" +
                    " FROM _gvt_parameter WHERE name='EX_MEMORY_HARD_LIMIT') ORDER BY 1";
                _logger.Debug("GetTiberTacTsmList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    // Writes instance id and text joined by " : ", for example "1 : DB Block Size
                    // : 8 K".
                    sb.AppendLine(mdr.GetValue(0) + " : " + mdr.GetValue(1));
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberTacTsmList : Ended");
            return sb.ToString();
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberTacTsmList Error : {message}\r\n {stackTrace}", e.Message, e.StackTrace);
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Redo Log Information
    public async Task<List<TiberoRedoLogList>> GetTiberoRedoLogSwitchCountListAsync()
    {
        // Builds a text grid of log switches per day and hour from v$log.
        _logger.Debug($"GetTiberoRedoLogSwitchCountList : Started");
        var tiberoRedoLogList = new List<TiberoRedoLogList>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Two heading rows from dual come first. Each day, formatted as MM/DD, then gets a
                // line of 24 slots: DECODE yields 1 when the hour of first_time matches the slot,
                // SUM counts these, TO_CHAR with '99' pads the count, and '|' separates the slots.
                // Three v$log rows starting in hour 13 of one day put 3 in slot 13 of that day's
                // line. The same MM/DD in different years falls into one group.
                command.CommandText = $"SELECT 'Hourly  00  01  02  03  04  05  06  07  08  09  10  11  12  13  14  15  16  17  18  19  20  21  22  23' loghistory FROM dual" +
                                      " UNION ALL" +
                                      " SELECT '-------------------------------------------------------------------------------------------------------' FROM dual" +
                                      " UNION ALL" +
                                      " SELECT TO_CHAR(first_time,'MM/DD') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'00',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'01',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'02',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'03',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'04',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'05',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'06',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'07',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'08',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'09',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'10',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'11',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'12',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'13',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'14',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'15',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'16',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'17',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'18',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'19',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'20',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'21',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'22',1,0)),'99') ||'|'||" +
                                      "       TO_CHAR(SUM(DECODE(TO_CHAR(first_time,'hh24'),'23',1,0)),'99') ||'|'" +
                                      "          as Loghistory" +
                                      "  FROM v$log" +
                                      " GROUP BY TO_CHAR(first_time,'MM/DD')";
                _logger.Debug("GetTiberoRedoLogSwitchCountList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var redoLog = new TiberoRedoLogList();
                    redoLog.Hourly = mdr["Hourly"].ToString() ?? string.Empty;
                    redoLog.H00 = mdr["00"].ToString() ?? string.Empty;
                    redoLog.H01 = mdr["01"].ToString() ?? string.Empty;
                    redoLog.H02 = mdr["02"].ToString() ?? string.Empty;
                    redoLog.H03 = mdr["03"].ToString() ?? string.Empty;
                    redoLog.H04 = mdr["04"].ToString() ?? string.Empty;
                    redoLog.H05 = mdr["05"].ToString() ?? string.Empty;
                    redoLog.H06 = mdr["06"].ToString() ?? string.Empty;
                    redoLog.H07 = mdr["07"].ToString() ?? string.Empty;
                    redoLog.H08 = mdr["08"].ToString() ?? string.Empty;
                    redoLog.H09 = mdr["09"].ToString() ?? string.Empty;
                    redoLog.H10 = mdr["10"].ToString() ?? string.Empty;
                    redoLog.H11 = mdr["11"].ToString() ?? string.Empty;
                    redoLog.H12 = mdr["12"].ToString() ?? string.Empty;
                    redoLog.H13 = mdr["13"].ToString() ?? string.Empty;
                    redoLog.H14 = mdr["14"].ToString() ?? string.Empty;
                    redoLog.H15 = mdr["15"].ToString() ?? string.Empty;
                    redoLog.H16 = mdr["16"].ToString() ?? string.Empty;
                    redoLog.H17 = mdr["17"].ToString() ?? string.Empty;
                    redoLog.H18 = mdr["18"].ToString() ?? string.Empty;
                    redoLog.H19 = mdr["19"].ToString() ?? string.Empty;
                    redoLog.H20 = mdr["20"].ToString() ?? string.Empty;
                    redoLog.H21 = mdr["21"].ToString() ?? string.Empty;
                    redoLog.H22 = mdr["22"].ToString() ?? string.Empty;
                    redoLog.H23 = mdr["23"].ToString() ?? string.Empty;
                    tiberoRedoLogList.Add(redoLog);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoRedoLogSwitchCountList : Ended");
            return tiberoRedoLogList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoRedoLogSwitchCountList Error : {message}\r\n {stackTrace}", e.Message, e.StackTrace);
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Table Information
    public async Task<List<TiberoTableList>> GetTiberoTableListAsync()
    {
        // Reads every row of ALL_TAB_COMMENTS and maps owner, name, type and comment.
        _logger.Debug($"GetTiberoTableList : Started");
        var TiberoTableList = new List<TiberoTableList>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                command.CommandText = $"SELECT * FROM ALL_TAB_COMMENTS";
                _logger.Debug("GetTiberoTableList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var table = new TiberoTableList();
                    table.Owner = mdr["OWNER"].ToString() ?? string.Empty;
                    table.TableName = mdr["TABLE_NAME"].ToString() ?? string.Empty;
                    table.TableType = mdr["TABLE_TYPE"].ToString() ?? string.Empty;
                    table.Comments = mdr["COMMENTS"].ToString() ?? string.Empty;
                    TiberoTableList.Add(table);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoTableList : Ended");
            return TiberoTableList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoTableList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get a Columns in Table
    public async Task<List<TiberoTableSchema>> GetTiberoTableSchemaListAsync(string tableName)
    {
        // Lists column definitions for a table name across all owners in ALL_TAB_COLUMNS.
        _logger.Debug($"GetTiberoTableSchemaList : Started");
        var tiberoTableSchemaList = new List<TiberoTableSchema>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Filters only on TABLE_NAME, so same-named tables of different owners all
                // contribute columns, each tagged with its Owner. Single quotes are doubled as in
                // the plan query. The match is exact, so the name must be given in the case in
                // which it is stored.
                command.CommandText = $"SELECT * FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = '{tableName?.Replace("'", "''")}'";
                _logger.Debug("GetTiberoTableSchemaList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var tiberoTableSchema = new TiberoTableSchema();
                    tiberoTableSchema.Owner = mdr["OWNER"].ToString() ?? string.Empty;
                    tiberoTableSchema.TableName = mdr["TABLE_NAME"].ToString() ?? string.Empty;
                    tiberoTableSchema.ColumnName = mdr["COLUMN_NAME"].ToString() ?? string.Empty;
                    tiberoTableSchema.DataType = mdr["DATA_TYPE"].ToString() ?? string.Empty;
                    tiberoTableSchema.DataLength = mdr["DATA_LENGTH"].ToString() ?? string.Empty;
                    tiberoTableSchema.Nullable = mdr["NULLABLE"].ToString() ?? string.Empty;
                    tiberoTableSchema.ColumnId = mdr["COLUMN_ID"].ToString() ?? string.Empty;
                    tiberoTableSchema.DataDefault = mdr["DATA_DEFAULT"].ToString() ?? string.Empty;
                    tiberoTableSchemaList.Add(tiberoTableSchema);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoTableSchemaList : Ended");
            return tiberoTableSchemaList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoTableSchemaList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get INDEX Information
    public async Task<List<TiberoIndexSchema>> GetTiberoTableIndexListAsync(string tableName)
    {
        // Lists the indexed columns of a table together with their column comments.
        _logger.Debug($"GetTiberoTableIndexList : Started");
        var TiberoIndexSchemaList = new List<TiberoIndexSchema>();
        await OpenConnection();
        try
        {
            using (TiberoCommand command = Connection.CreateCommand())
            {
                // Joins index columns to column comments on owner, table and column, so an index
                // column without a comment row is left out. Rows are ordered by index name, then
                // column_position, so each index's columns follow key order. The table is matched
                // by name only, across owners, with quotes doubled.
                command.CommandText =
                    $"SELECT a.table_name     , a.index_name     , a.column_name     , b.comments " +
                    " FROM all_ind_columns a     , all_col_comments b" +
                    " WHERE a.table_name = '" + tableName?.Replace("'", "''") + "'" +
                    "   AND a.table_owner = b.owner" +
                    "   AND a.table_name = b.table_name" +
                    "   AND a.column_name = b.column_name" +
                    " ORDER BY a.index_name        , a.column_position";
                _logger.Debug("GetTiberoTableIndexList statement :" + command.CommandText);
                var mdr = await command.ExecuteReaderAsync();
                while (await mdr.ReadAsync())
                {
                    var TiberoIndexSchema = new TiberoIndexSchema();
                    TiberoIndexSchema.TableName = mdr["TABLE_NAME"].ToString() ?? string.Empty;
                    TiberoIndexSchema.IndexName = mdr["INDEX_NAME"].ToString() ?? string.Empty;
                    TiberoIndexSchema.ColumnName = mdr["COLUMN_NAME"].ToString() ?? string.Empty;
                    TiberoIndexSchema.Comments = mdr["COMMENTS"].ToString() ?? string.Empty;
                    TiberoIndexSchemaList.Add(TiberoIndexSchema);
                }
                await mdr.CloseAsync();
            }
            _logger.Debug($"GetTiberoTableIndexList : Ended");
            return TiberoIndexSchemaList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoTableIndexList Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Active Session History
    public async Task<List<TiberoActiveSessionHistory>> GetTiberoActiveSessionHistoryAsync()
    {
        // Reads active session history samples for the current moment.
        _logger.Debug($"GetTiberoActiveSessionHistory : Started");
        var tiberoActiveSessionHistoryList = new List<TiberoActiveSessionHistory>();
        await OpenConnection();
        try
        {
            TiberoCommand command = Connection.CreateCommand();
            // Keeps only samples whose SAMPLE_TIME equals sysdate at the moment the statement
            // runs, sorted by SID. Nine of the returned columns are mapped.
            command.CommandText = $"SELECT * FROM "
                                  + " V$ACTIVE_SESSION_HISTORY "
                                  + "    WHERE SAMPLE_TIME = sysdate  "
                                  + "  ORDER BY SID";
            _logger.Debug("GetTiberoActiveSessionHistory statement :" + command.CommandText);
            var mdr = await command.ExecuteReaderAsync();
            while (await mdr.ReadAsync())
            {
                var tiberoActiveSessionHistory = new TiberoActiveSessionHistory();
                tiberoActiveSessionHistory.SampleId = mdr["SAMPLE_ID"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.SampleTime = mdr["SAMPLE_TIME"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.Sid = mdr["SID"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.SessSerialNo = mdr["SESS_SERIAL_NO"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.UserNo = mdr["USER_NO"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.WaitEvent = mdr["WAIT_EVENT"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.TimeWaited = mdr["TIME_WAITED"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.SqlId = mdr["SQL_ID"].ToString() ?? string.Empty;
                tiberoActiveSessionHistory.ActionName = mdr["ACTION_NAME"].ToString() ?? string.Empty;
                tiberoActiveSessionHistoryList.Add(tiberoActiveSessionHistory);
            }
            mdr.Close();
            _logger.Debug($"GetTiberoActiveSessionHistory : Ended");
            return tiberoActiveSessionHistoryList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoActiveSessionHistory Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    //Get Blocking Session Lock List
    public async Task<List<TiberoDbLockWait>> GetTiberoDbLockWaitsAsync()
    {
        // Lists waiting and blocking session pairs for each contended lock.
        _logger.Debug($"GetTiberoDbLockWaits : Started");
        var modelList = new List<TiberoDbLockWait>();
        await OpenConnection();
        try
        {
            TiberoCommand command = Connection.CreateCommand();
            // Pairs a WAITER row of vt_wlock with an OWNER row on the same type, id1 and id2,
            // requiring the owner's lmode above 1. Each side is joined to vt_session for its user
            // and session id, and Sql_id is the blocker's current statement or else its previous
            // one. One row is produced per pair, so a session waiting behind two holders appears
            // twice. Rows are sorted by blocking user.
            command.CommandText = $"SELECT bs.user_name \"Blocking User\""
                                  + " ,ws.user_name \"Waiting User\""
                                  + " ,bs.sess_id \"Blocking Sid\""
                                  + " ,ws.sess_id \"Waiting Sid\""
                                  + " ,wk.type \"Lock Type\""
                                  + " ,hk.lmode \"Holding mode\""
                                  + " ,wk.lmode \"Request mode\""
                                  + " ,nvl(bs.sql_id, bs.prev_sql_id) \"Sql_id\""
                                  + "FROM vt_wlock hk,vt_session bs,vt_wlock wk,vt_session ws"
                                  + " WHERE wk.status = 'WAITER' and hk.status = 'OWNER' and hk.lmode > 1"
                                  + " and wk.type = hk.type"
                                  + " and wk.id1 = hk.id1"
                                  + " and wk.id2 = hk.id2"
                                  + " and wk.sess_id = ws.sess_id"
                                  + " and hk.sess_id = bs.sess_id"
                                  + " ORDER BY 1";

            _logger.Debug("GetTiberoDbLockWaits statement :" + command.CommandText);
            var mdr = await command.ExecuteReaderAsync();
            while (await mdr.ReadAsync())
            {
                var TiberoDbLockWait = new TiberoDbLockWait();
                
                TiberoDbLockWait.BlockingUser = mdr["Blocking User"].ToString() ?? string.Empty;
                TiberoDbLockWait.WaitingUser = mdr["Waiting User"].ToString() ?? string.Empty;
                TiberoDbLockWait.BlockingSid = mdr["Blocking Sid"].ToString() ?? string.Empty;
                TiberoDbLockWait.WaitingSid = mdr["Waiting Sid"].ToString() ?? string.Empty;
                TiberoDbLockWait.LockType = mdr["Lock Type"].ToString() ?? string.Empty;
                TiberoDbLockWait.HoldingMode = mdr["Holding mode"].ToString() ?? string.Empty;
                TiberoDbLockWait.RequestMode = mdr["Request mode"].ToString() ?? string.Empty;
                TiberoDbLockWait.SqlId = mdr["Sql_id"].ToString() ?? string.Empty;
                modelList.Add(TiberoDbLockWait);
            }
            mdr.Close();
            _logger.Debug($"GetTiberoDbLockWaits : Ended");
            return modelList;
        }
        catch (TiberoException e)
        {
            _logger.Error("GetTiberoDbLockWaits Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    /// <summary>
    /// Runs the statement text as given and returns each row as a string array sized to FieldCount,
    /// in column order, so callers can read results without a model type. The connection opens
    /// before the using block, so a failed open skips the finally. Only TiberoException is logged,
    /// together with its message and stack trace.
    /// </summary>
    public async Task<List<string[]>> SelectAsync(string statement)
    {
        var stringArray = new List<string[]>();
        await OpenConnection();
        using (TiberoCommand cmd = new TiberoCommand(statement, Connection))
        {
            try
            {
                DbDataReader dataReader = await cmd.ExecuteReaderAsync();
                while (await dataReader.ReadAsync())
                {
                    // A fresh array per row keeps earlier rows intact. A three-column row yields a
                    // string[3] holding each value's ToString text.
                    string[] row = new string[dataReader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = dataReader[i].ToString() ?? string.Empty;
                    stringArray.Add(row);
                }
                await dataReader.CloseAsync();
                return stringArray;
            }
            catch (TiberoException e)
            {
                _logger.Error("Select Error : " + e.Message + "\r\n " + e.StackTrace);
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
    }

    /// <summary>
    /// Fills a new DataTable through TiberoDataAdapter and hands ownership to the caller;
    /// GetTiberoMetricAsync disposes it through using. Unlike the other helpers it catches every
    /// exception type, logs the message with the statement text and rethrows. The connection is
    /// opened here and closed in the finally for each statement.
    /// </summary>
    public async Task<DataTable> Dt(string statement)
    {
        DataTable dt = new DataTable();
        await OpenConnection();
        TiberoDataAdapter da = new TiberoDataAdapter(statement, Connection);
        try
        {
            dt.Reset();
            da.Fill(dt);
            return dt;
        }
        catch (Exception e)
        {
            _logger.Error("Dt Error{message}\r\n{statement}", e.Message, statement);
            throw;
        }
        finally
        {
            await CloseConnection();
        }
    }

    /// <summary>
    /// Returns the count reported by ExecuteNonQueryAsync, for example 3 for an UPDATE that changes
    /// three rows. On a driver error the message and statement text are logged before the rethrow,
    /// and the finally closes the connection.
    /// </summary>
    public async Task<int> NonQueryAsync(string statement)
    {
        await OpenConnection();
        using (TiberoCommand cmd = new TiberoCommand(statement, Connection))
        {
            try
            {
                int rc = await cmd.ExecuteNonQueryAsync();
                return rc;
            }
            catch (TiberoException e)
            {
                _logger.Error("NonQuery Error : {message}\r\n{statement}", e.Message, statement);
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
    }

    /// <summary>
    /// ExecuteScalar runs synchronously, and the first column of the first row is parsed as an int.
    /// A null result becomes "" and int.Parse throws FormatException, as it does for text such as
    /// "12.5"; a count above int.MaxValue throws OverflowException. Neither is a TiberoException,
    /// so they skip the log but still close the connection in the finally.
    /// </summary>
    public async Task<int> CountAsync(string statement)
    {
        await OpenConnection();
        using (TiberoCommand cmd = new TiberoCommand(statement, Connection))
        {
            try
            {
                int Count = int.Parse(cmd.ExecuteScalar()?.ToString() ?? "");
                return Count;
            }
            catch (TiberoException e)
            {
                _logger.Error("Count Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }
        }
    }

     /// <summary>
     /// Calls the virtual overload with true and suppresses finalization, so a derived class can
     /// add cleanup by overriding Dispose(bool).
     /// </summary>
     public void Dispose()
     {
         Dispose(true);
         GC.SuppressFinalize(this);
     }

     /// <summary>
     /// Only sets IsDisposed: the first call sets it and later calls return at the check. The
     /// connection is closed by each query's finally block rather than here.
     /// </summary>
     protected virtual void Dispose(bool isDisposing)
     {
         if (IsDisposed)
             return;
         
         IsDisposed = true;
     }
}
