/*
 * Raises host usage alerts from per-project MySQL databases, and loads hosts, environment URLs and
 * REST steps. SendAlertAsync reads the active project names, builds a connection string for each
 * project's database, and loads that project's enabled alert settings. When the tool setting's
 * Monitoring value is "SSH", it checks each active host from GetHostListAsync against those
 * thresholds over a recent time window. It inserts at most one alert row per host pass, all inside
 * one transaction per project. GetRestBuilderList filters steps by an id list sanitised through
 * ToIdList and derives each step's server root through GetServerInfo.
 */
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using System.Data;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using NLog;
using System.Data.Common;
using Backend.Models;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Returns true whenever it finishes; a failure inside a project's block is logged, that
        /// project's inserts are rolled back, and the exception propagates, so projects after it in
        /// the list are not processed. Each project gets a fresh connection and transaction, and
        /// the same command object is reused for the settings read, every host query and every
        /// insert.
        /// </summary>
        public async Task<bool> SendAlertAsync(string connectionString)
        {
            _logger.Debug($"SendAlertAsync : Started");

            // Refilled for each project from that project's enabled settings.
            List<AlertSetting> modelList = new List<AlertSetting>();
            
            // Cleared for each host, so only that host's figures decide its alert.
            string alertMessage = string.Empty;
            string alertLevel = string.Empty;

            // The project list is read on its own short-lived connection before any per-project
            // work starts; each entry is later used as a database name.
            List<string> activeProjectList = new List<string>();
            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                await dc.OpenConnection();
                activeProjectList = await dc.GetActiveProjectList(string.Empty);
                await dc.CloseConnection();
            }
            

            // With no active projects nothing is queried or inserted and the method still returns
            // true.
            if (activeProjectList.Count > 0)
            {
                foreach( var project in activeProjectList)
                {   
                    // Without this clear, the settings of an earlier project would stay in the
                    // list and could be matched by the Find lookups for this one.
                    modelList.Clear();
                    var connectionStringBuilder = new System.Text.StringBuilder();
                    connectionStringBuilder.Append(connectionString);
                    // The key is appended with no separator, so the base connection string must
                    // already end with a semicolon for "database=" to be read as its own key.
                    connectionStringBuilder.Append($"database={project}"); 

                    using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionStringBuilder.ToString()))
                    {
                        await dc.OpenConnection();

                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        {
                            // The settings read, every host query and every insert for this
                            // project share this transaction, so a failure anywhere undoes all
                            // alerts written for the project.
                            using (MySqlTransaction myTrans = await dc.Connection.BeginTransactionAsync())
                            {
                                command.Connection = dc.Connection;
                                command.Transaction = myTrans;

                                try
                                {
                                    // Only enabled settings are loaded. Each later Find by
                                    // ALERT_NAME needs its row to be present, or Find returns
                                    // null, the property access throws, and the whole project
                                    // rolls back.
                                    command.CommandText = $@"SELECT ALERT_TYPE, ALERT_NAME, ALERT_ENABLED, ALERT_DURATION, ALERT_WARNING, ALERT_CRITICAL, ALERT_HOST_LIST FROM APIRUN_ALERT_SETTING WHERE ALERT_ENABLED = 'Y'";
                                    
                                    _logger.Debug($"SendAlertAsync statement : {command.CommandText}");

                                    using (DbDataReader mdr = await command.ExecuteReaderAsync())
                                    {
                                        while (await mdr.ReadAsync())
                                        {
                                            var model = new AlertSetting()
                                            {
                                                AlertType = mdr["ALERT_TYPE"].ToString(),
                                                AlertName = mdr["ALERT_NAME"].ToString(),
                                                AlertDuration = mdr["ALERT_DURATION"].ToString(),
                                                AlertWarning = mdr["ALERT_WARNING"].ToString(),
                                                AlertCritical = mdr["ALERT_CRITICAL"].ToString(),
                                                AlertHostList = mdr["ALERT_HOST_LIST"].ToString(),
                                            };
                                            modelList.Add(model);
                                        }
                                        // The reader is closed before the command is reused, since
                                        // a MySQL connection serves only one open reader at a
                                        // time.
                                        await mdr.CloseAsync();
                                    }

                                    // With no enabled settings no host is checked, but the
                                    // transaction below is still committed.
                                    if (modelList.Count > 0)
                                    {
                                        // Every enabled setting repeats the tool-setting read and
                                        // the full host scan, each using its own duration for the
                                        // time window.
                                        foreach (AlertSetting model in modelList)
                                        {
                                            // The window runs from AlertDuration minutes ago up to
                                            // now. For example, "10" at 12:00:00 gives a window of
                                            // 11:50:00 to 12:00:00. double.Parse throws on an empty
                                            // or non-numeric value, which goes to the catch block below.
                                            string startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMinutes(-double.Parse(model.AlertDuration)));
                                            string endTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                                            var toolSetting = await GetToolSetting(connectionStringBuilder.ToString());

                                            // Only the "SSH" value leads to the usage checks
                                            // below.
                                            if (toolSetting.Monitoring == "SSH")
                                            { 
                                                // GetHostListAsync opens its own connection, so the
                                                // host list is read outside this project's
                                                // transaction.
                                                List<Host> hostList = await GetHostListAsync(connectionStringBuilder.ToString());

                                                foreach (Host host in hostList)
                                                {
                                                    // alertLevel is not reset here, but it is written
                                                    // together with alertMessage in every branch, so a
                                                    // stale level is never inserted.
                                                    alertMessage = string.Empty;
                                                    // The command already holds parameters from the
                                                    // previous host or insert; without the clear, the
                                                    // same names would be added a second time.
                                                    command.Parameters.Clear();
                                                    // CPU uses the second-to-last ';' field of
                                                    // CPU_USAGE, so "a;b;7" gives "b". Load average uses
                                                    // the first field, and network adds the first and
                                                    // last fields, so "3;4" gives 7. Each value is
                                                    // averaged over the window. BETWEEN is inclusive, so
                                                    // an average equal to either threshold is classed as
                                                    // WARNING. The query filters on one host name and
                                                    // groups by it, so it returns at most one row. It
                                                    // returns none when the host has no usage rows in
                                                    // the window.
                                                    command.CommandText = $@"SELECT HOSTNAME, CASE WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) < @cpuWarning THEN 'CPU_NORMAL'
                                     WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) BETWEEN @cpuWarning AND @cpuCritical THEN 'CPU_WARNING'
                                     WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) > @cpuCritical THEN 'CPU_CRITICAL'
                                     END AS CPU_ALERT,
                                     CASE WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) < @runQueueWarning THEN 'RUN_QUEUE_NORMAL'
                                     WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) BETWEEN @runQueueWarning AND @runQueueCritical THEN 'RUN_QUEUE_WARNING'
                                     WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) > @runQueueCritical THEN 'RUN_QUEUE_CRITICAL'
                                     END AS RUN_QUEUE_ALERT, CASE WHEN AVG(MEMORY_USAGE) < @memoryWarning THEN 'MEMORY_NORMAL'
                                     WHEN AVG(MEMORY_USAGE) BETWEEN @memoryWarning AND @memoryCritical THEN 'MEMORY_WARNING'
                                     WHEN AVG(MEMORY_USAGE) > @memoryCritical THEN 'MEMORY_CRITICAL'
                                     END AS MEMORY_ALERT,
                                     CASE WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1)) < @networkWarning THEN 'NETWORK_NORMAL'
                                     WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1)) BETWEEN @networkWarning AND @networkCritical THEN 'NETWORK_WARNING'
                                     WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1)) > @networkCritical THEN 'NETWORK_CRITICAL' END AS NETWORK_ALERT,
                                     DISK_FREE,
                                     DISK_USAGE,
                                     SERVICE_PORT_STATUS
                                     FROM APIRUN_HOST A 
                                     INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID
                                     LEFT JOIN APIRUN_HOST_USAGE_DETAIL C ON A.HOST_ID = C.HOST_ID
                                     WHERE EXEC_DATE BETWEEN @startTime AND @endTime AND HOSTNAME = @hostName GROUP BY HOSTNAME";
                                                    // The thresholds are bound as the strings stored in
                                                    // the settings rows. A missing setting name makes
                                                    // Find return null and throws here.
                                                    command.Parameters.AddWithValue("@cpuWarning", modelList.Find(a => a.AlertName == "CPU_USAGE").AlertWarning);
                                                    command.Parameters.AddWithValue("@cpuCritical", modelList.Find(a => a.AlertName == "CPU_USAGE").AlertCritical);
                                                    command.Parameters.AddWithValue("@runQueueWarning", modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertWarning);
                                                    command.Parameters.AddWithValue("@runQueueCritical", modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertCritical);
                                                    command.Parameters.AddWithValue("@memoryWarning", modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertWarning);
                                                    command.Parameters.AddWithValue("@memoryCritical", modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertCritical);
                                                    command.Parameters.AddWithValue("@networkWarning", modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertWarning);
                                                    command.Parameters.AddWithValue("@networkCritical", modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertCritical);
                                                    // Both window bounds are local-time strings in the
                                                    // same yyyy-MM-dd HH:mm:ss form used for EXEC_DATE
                                                    // comparisons.
                                                    command.Parameters.AddWithValue("@startTime", startTime);
                                                    command.Parameters.AddWithValue("@endTime", endTime);
                                                    command.Parameters.AddWithValue("@hostName", host.HostName);

                                                    _logger.Debug($"SaveAlert statement : {command.CommandText}");
                                                    using (DbDataReader mdr = await command.ExecuteReaderAsync())
                                                    {
                                                        while (await mdr.ReadAsync())
                                                        {
                                                            // The checks run in a fixed order: CPU, run queue,
                                                            // memory, network, then disk free, disk usage and
                                                            // service ports. Only the first matching category
                                                            // sets the alert, so one pass reports a single
                                                            // category per host. For example, a CPU warning
                                                            // threshold of 80 gives the message "CPU_USAGE
                                                            // exceeds 80".
                                                            if (mdr["CPU_ALERT"].ToString() == "CPU_WARNING")
                                                            {
                                                                alertLevel = "WARNING";
                                                                alertMessage = $"CPU_USAGE exceeds {modelList.Find(a => a.AlertName == "CPU_USAGE").AlertWarning}";
                                                            }
                                                            else if (mdr["CPU_ALERT"].ToString() == "CPU_CRITICAL")
                                                            {
                                                                alertLevel = "CRITICAL";
                                                                alertMessage = $"CPU_USAGE exceeds {modelList.Find(a => a.AlertName == "CPU_USAGE").AlertCritical}";
                                                            }
                                                            else if (mdr["RUN_QUEUE_ALERT"].ToString() == "RUN_QUEUE_WARNING")
                                                            {
                                                                alertLevel = "WARNING";
                                                                alertMessage = $"RUN_QUEUE_USAGE exceeds {modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertWarning}";
                                                            }
                                                            else if (mdr["RUN_QUEUE_ALERT"].ToString() == "RUN_QUEUE_CRITICAL")
                                                            {
                                                                alertLevel = "CRITICAL";
                                                                alertMessage = $"RUN_QUEUE_USAGE exceeds {modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertCritical}";
                                                            }
                                                            else if (mdr["MEMORY_ALERT"].ToString() == "MEMORY_WARNING")
                                                            {
                                                                alertLevel = "WARNING";
                                                                alertMessage = $"MEMORY_USAGE exceeds {modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertWarning}";
                                                            }
                                                            else if (mdr["MEMORY_ALERT"].ToString() == "MEMORY_CRITICAL")
                                                            {
                                                                alertLevel = "CRITICAL";
                                                                alertMessage = $"MEMORY_USAGE exceeds {modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertCritical}";
                                                            }
                                                            else if (mdr["NETWORK_ALERT"].ToString() == "NETWORK_WARNING")
                                                            {
                                                                alertLevel = "WARNING";
                                                                alertMessage = $"NETWORK_USAGE exceeds {modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertWarning}";
                                                            }
                                                            else if (mdr["NETWORK_ALERT"].ToString() == "NETWORK_CRITICAL")
                                                            {
                                                                alertLevel = "CRITICAL";
                                                                alertMessage = $"NETWORK_USAGE exceeds {modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertCritical}";
                                                            }
                                                            else if (!string.IsNullOrEmpty(mdr["DISK_FREE"].ToString()))
                                                            {
                                                                // /boot;23%
                                                                List<string> diskFreeList = mdr["DISK_FREE"].ToString().Replace("\r", string.Empty).Split((char)10).ToList();
                                                                // Reached only when none of the four averaged
                                                                // categories came back as WARNING or CRITICAL.
                                                                // Entries are split on line feeds after carriage
                                                                // returns are removed. A blank entry, such as one
                                                                // left after a trailing line feed, has no second
                                                                // field and throws.
                                                                foreach (var item in diskFreeList)
                                                                {
                                                                    // The percentage after ';' is compared with the
                                                                    // DISK_FREE_WARNING warning value and the
                                                                    // DISK_FREE_CRITICAL critical value. With 20 and 90,
                                                                    // "/boot;23%" gives WARNING "/boot DISK_FREE exceeds
                                                                    // 20" and 95% gives CRITICAL. Exactly 90 matches
                                                                    // neither branch. When several entries match, the
                                                                    // last one's message is kept.
                                                                    if (int.Parse(item.Split(';')[1].TrimEnd('%')) > int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_WARNING").AlertWarning) && int.Parse(item.Split(';')[1].TrimEnd('%')) < int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical))
                                                                    {
                                                                        alertLevel = "WARNING";
                                                                        alertMessage = item.Split(';')[0] + " " + $"DISK_FREE exceeds {modelList.Find(a => a.AlertName == "DISK_FREE_WARNING").AlertWarning}";
                                                                    }
                                                                    else if (int.Parse(item.Split(';')[1].TrimEnd('%')) > int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical))
                                                                    {
                                                                        alertLevel = "CRITICAL";
                                                                        alertMessage = item.Split(';')[0] + " " + $"DISK_FREE exceeds {modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical}";
                                                                    }
                                                                }
                                                            }else if (!string.IsNullOrEmpty(mdr["DISK_USAGE"].ToString()))
                                                            {
                                                                // 139,778;0;0;15%;/boot,
                                                                List < string > diskUsageList = mdr["DISK_USAGE"].ToString().Split(',').ToList();
                                                                // Reached only when DISK_FREE is empty and no
                                                                // earlier category matched. Entries are separated by
                                                                // commas.
                                                                foreach (var item in diskUsageList)
                                                                {
                                                                    // The fourth ';' field is parsed as a whole integer
                                                                    // and compared with the DISK_USAGE_WARNING warning
                                                                    // value and the DISK_USAGE_CRITICAL critical value.
                                                                    // The same strict comparisons apply: a value equal
                                                                    // to the critical threshold sets nothing. The first
                                                                    // field names the entry in the message, and the last
                                                                    // matching entry wins.
                                                                    if ( int.Parse(item.Split(';')[3]) > int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_WARNING").AlertWarning) && int.Parse(item.Split(';')[3]) < int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical))
                                                                    {
                                                                        alertLevel = "WARNING";
                                                                        alertMessage = item.Split(';')[0] + " " + $"DISK_USAGE exceeds {modelList.Find(a => a.AlertName == "DISK_USAGE_WARNING").AlertWarning}";
                                                                    }
                                                                    else if (int.Parse(item.Split(';')[3]) > int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical))
                                                                    {
                                                                        alertLevel = "CRITICAL";
                                                                        alertMessage = item.Split(';')[0] + " " + $"DISK_USAGE exceeds {modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical}";
                                                                    }
                                                                }
                                                            }
                                                            else if (!string.IsNullOrEmpty(mdr["SERVICE_PORT_STATUS"].ToString()))
                                                            {
                                                                // Each comma-separated entry is read as a name and a
                                                                // status number separated by ';'.
                                                                List<string> servicePortStatusList = mdr["SERVICE_PORT_STATUS"].ToString().Split(',').ToList();

                                                                foreach (var item in servicePortStatusList)
                                                                {
                                                                    // A status of 0 is CRITICAL. For example,
                                                                    // "8080;1,3306;0" yields "3306 SERVICE DOWN ". Any
                                                                    // non-numeric status throws and rolls back the
                                                                    // project.
                                                                    if (int.Parse(item.Split(';')[1]) == 0)
                                                                    {
                                                                        alertLevel = "CRITICAL";
                                                                        alertMessage = item.Split(';')[0] + " " + "SERVICE DOWN ";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The reader must be closed before the INSERT below
                                                        // can run on the same connection.
                                                        await mdr.CloseAsync();
                                                    }

                                                    // A host whose figures matched no branch, or that
                                                    // had no usage rows in the window, gets no alert
                                                    // row.
                                                    if (!string.IsNullOrEmpty(alertMessage))
                                                    {
                                                        command.Parameters.Clear();
                                                        // USERNAME, ENTITY_TYPE and STATUS are fixed
                                                        // literals. CREATED_DATE is formatted into the SQL
                                                        // text as local time, while level, host and message
                                                        // are bound as parameters.
                                                        command.CommandText = $@" INSERT INTO APIRUN_ALERT(
                                     USERNAME, 
                                    LEVEL, ENTITY_TYPE, ENTITY_KEY, DESCRIPTION, 
                                     CREATED_DATE, STATUS) VALUES (
                                     'testmanager', @alertLevel, 'HOST', @hostName, @alertMessage, '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}', 'N')";
                                                        command.Parameters.AddWithValue("@alertLevel", alertLevel);
                                                        command.Parameters.AddWithValue("@hostName", host.HostName);
                                                        command.Parameters.AddWithValue("@alertMessage", alertMessage);

                                                        _logger.Debug($"SaveAlert statement : {command.CommandText}");

                                                        // The row becomes visible only when the project's
                                                        // transaction commits after all settings and hosts
                                                        // are done.
                                                        await command.ExecuteNonQueryAsync();
                                                    }                                               
                                                }
                                            }else if(toolSetting.Monitoring=="Whatap")
                                            {
                                            }
                                        }

                                        _logger.Debug($"SaveAlert : Ended");
                                    }
                                    // One commit per project, after all of its alerts are inserted.
                                    await myTrans.CommitAsync();

                                }
                                catch (Exception ex)
                                {
                                    // Because ?? binds more loosely than +, the log gets the inner
                                    // exception's message alone when one exists. Only otherwise
                                    // does it get the outer message followed by the stack trace.
                                    _logger.Error($"SaveAlert Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                                    // Rolling back discards every alert inserted so far for this
                                    // project; the rethrow then ends the loop over the remaining
                                    // projects.
                                    await myTrans.RollbackAsync();
                                    throw;
                                }
                                finally
                                {
                                    // Runs after either commit or rollback, before the using block
                                    // disposes the connection.
                                    await dc.CloseConnection();
                                }
                            }
                        }
                    }

                }
            }         
            // The result does not reflect how many alerts were written or whether any project was
            // checked.
            return true;
        }

        /// <summary>
        /// Returns only hosts marked ACTIVE = 'Y', mapped column by column into Host objects, or an
        /// empty list when none exist. Any failure is logged and rethrown. SendAlertAsync calls it
        /// once per host scan with the project connection string.
        /// </summary>
        public async Task<List<Host>> GetHostListAsync(string connectionString)
        {
            _logger.Info($"GetHostListAsync : Started");

            List<Host> modelList = new List<Host>();

            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    string statement = $@"SELECT TYPE, HOSTNAME, IP_ADDR, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, OS_VERSION, CPU_NUM, MEMORY_SIZE, DISK_INFO, NETWORK_INFO, SERVICE_PORT, SERVICE_LIST, ACTIVE, KEYFILE FROM APIRUN_HOST WHERE ACTIVE = 'Y'";
                    // The string is verbatim rather than interpolated, so {statement} is a logger
                    // template hole filled from the following argument.
                    _logger.Info(@"GetHostListAsync statement : {statement}", statement);
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                Host model = new Host();
                                model.Type = row["TYPE"].ToString();
                                model.HostName = row["HOSTNAME"].ToString();
                                model.IpAddr = row["IP_ADDR"].ToString();
                                model.UserName = row["USERNAME"].ToString();
                                model.Password = row["PASSWORD"].ToString();
                                model.DbUserName = row["DB_USERNAME"].ToString();
                                model.DbPassword = row["DB_PASSWORD"].ToString();
                                model.OSVersion = row["OS_VERSION"].ToString();
                                model.CpuNum = row["CPU_NUM"].ToString();
                                model.MemorySize = row["MEMORY_SIZE"].ToString();
                                model.DiskInfo = row["DISK_INFO"].ToString();
                                model.NetworkInfo = row["NETWORK_INFO"].ToString();
                                model.ServicePort = row["SERVICE_PORT"].ToString();
                                // Semicolon separators in SERVICE_LIST become commas, so "a;b" is
                                // stored as "a,b".
                                model.ServiceList = row["SERVICE_LIST"].ToString().Replace(";", ",");
                                model.Active = row["ACTIVE"].ToString();
                                model.KeyFile = row["KEYFILE"].ToString();

                                modelList.Add(model);
                            }
                        }
                    }

                    _logger.Info($"GetHostListAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.Error($"GetHostListAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                    throw;
                }
            }
            // Every column is copied with ToString, so a NULL column becomes an empty string
            // rather than null.
            return modelList;
        }

        /// <summary>
        /// Reads the three environment base URLs for project 1. If that row is missing, the
        /// returned object keeps the default values set by its constructor.
        /// </summary>
        public async Task<EnvironmentInfo> GetEnvironmentInfoAsync(string connectionString)
        {
            _logger.Info($"GetEnvironmentInfoAsync : Started");

            EnvironmentInfo sysInfo = new EnvironmentInfo();
            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // The project id is fixed at 1 regardless of which database the connection
                    // string selects.
                    string statement = $@"SELECT DEV_URL, STG_URL, PRD_URL FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";
                    _logger.Info(@"GetEnvironmentInfoAsync statement : {statement}", statement);
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // TrimEnd removes every trailing slash, so a stored "…/api//"
                                // becomes "…/api". Callers can then append paths that begin with
                                // "/".
                                sysInfo.DevUrl = row["DEV_URL"].ToString().TrimEnd('/');
                                sysInfo.StgUrl = row["STG_URL"].ToString().TrimEnd('/');
                                sysInfo.PrdUrl = row["PRD_URL"].ToString().TrimEnd('/');
                            }
                        }
                    }
                }

                _logger.Info($"GetEnvironmentInfoAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetEnvironmentInfoAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return sysInfo;
        }

        /// <summary>
        /// Builds the SQL from the id filter rules below, then maps each row into a RestBuilder.
        /// Each row's URLs are resolved and the request details are copied from its decoded JSON.
        /// Any parse or database failure is logged and rethrown, so one bad row fails the whole
        /// call.
        /// </summary>
        public async Task<List<RestBuilder>> GetRestBuilderList(string connectionString, string id, string testType, bool initEnabled)
        {
            _logger.Info($"GetProjecList : Started");

            List<RestBuilder> rbList = new List<RestBuilder>();

            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    string statement = $@"SELECT REST_BUILDER_ID AS id,  stepno, step, apitype, url, baseuri, jsonstring, binaryfile, paramdata, variable, verification, status, TEST_ID, SERVICE_ID, SCENARIO_TEST_ID FROM APIRUN_REST_BUILDER WHERE 1=1";

                    // testType "0" filters on SERVICE_ID, "2" on SCENARIO_TEST_ID, and any other value on TEST_ID.
                    // initEnabled also adds id 0 to the list. An empty id adds no filter, so every
                    // row is returned. A null id throws on ToString.
                    if (!string.IsNullOrEmpty(id.ToString()) && testType == "0" && initEnabled == true)
                    {
                        // ToIdList turns the id text into parsed integers before it is placed in
                        // the SQL, so only digits and commas reach the IN list.
                        statement += $@" AND SERVICE_ID IN (0, {ToIdList(id)})";
                    }
                    else if (!string.IsNullOrEmpty(id.ToString()) && testType == "0" && initEnabled == false)
                    {
                        statement += $@" AND SERVICE_ID IN ({ToIdList(id)})";
                    }
                    else if (!string.IsNullOrEmpty(id.ToString()) && testType != "0" && initEnabled == true)
                    {
                        statement += $@" AND {(testType == "2" ? "SCENARIO_TEST_ID" : "TEST_ID")} IN (0, {ToIdList(id)})";
                    }
                    else if (!string.IsNullOrEmpty(id.ToString()) && testType != "0" && initEnabled == false)
                    {
                        statement += $@" AND {(testType == "2" ? "SCENARIO_TEST_ID" : "TEST_ID")} IN ({ToIdList(id)})";
                    }

                    // Rows are returned in SERVICE_ID order regardless of which column was
                    // filtered.
                    statement += " ORDER BY SERVICE_ID";

                    _logger.Info($"GetAllAync statement : " + statement);

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {

                                RestBuilder rb = new RestBuilder();
                                rb.Id = row["id"].ToString();
                                rb.StepNo = row["stepno"].ToString();
                                rb.Step = row["step"].ToString();
                                rb.ApiType = row["apitype"].ToString();
                                rb.Url = row["url"].ToString();
                                // new Uri throws on an empty or relative base URI, which fails the
                                // whole list.
                                rb.BaseUri = new Uri(row["baseuri"].ToString());
                                // Uri.ToString adds a slash after a bare host, so it is trimmed
                                // before the "{BaseUri}" placeholder is replaced. This avoids a
                                // doubled slash when the stored url continues with "/".
                                rb.RealUrl = new Uri((rb.Url).Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                                // TestUrl starts out equal to RealUrl.
                                rb.TestUrl = rb.RealUrl;
                                // The stored JSON text is passed through
                                // Util.DecodeMessageFromBase64 before it is parsed below.
                                rb.JsonString = Util.DecodeMessageFromBase64(row["jsonstring"].ToString());
                                rb.BinaryFile = row["binaryfile"].ToString();
                                rb.ParamData = row["paramdata"].ToString();
                                rb.Variable = row["variable"].ToString();
                                rb.Verification = row["verification"].ToString();
                                rb.Status = row["status"].ToString();
                                rb.Service_Id = row["SERVICE_ID"].ToString();
                                rb.Test_Id = row["TEST_ID"].ToString();
                                rb.ScenarioTest_Id = row["SCENARIO_TEST_ID"].ToString();

                                // Server keeps only the scheme, host and port of the resolved URL.
                                rb.Server = GetServerInfo(rb.RealUrl);

                                // If deserialization yields null, the .log access on the next line
                                // throws.
                                HttpRoot jsonObject = JsonConvert.DeserializeObject<HttpRoot>(rb.JsonString);
                                if(jsonObject.log.entries.Count > 0)
                                {
                                    // Headers, query strings, post data and method are copied only
                                    // when the first entry's request has at least one header;
                                    // otherwise these properties keep their default values.
                                    if (jsonObject.log.entries[0].request.headers.Count > 0)
                                    {
                                        rb.RequestHeaders = jsonObject.log.entries[0].request.headers;
                                        rb.QueryStrings = jsonObject.log.entries[0].request.queryString;
                                        rb.PostDataDb = jsonObject.log.entries[0].request.postData.text;
                                        rb.Method = jsonObject.log.entries[0].request.method;


                                        // The header name must equal "Content-Type" exactly,
                                        // including case. If it occurs more than once, the last
                                        // value is kept.
                                        foreach (Header item in jsonObject.log.entries[0].request.headers)
                                        {
                                            if (item.name == "Content-Type")
                                                rb.ContentType = item.value;
                                        }
                                    }
                                }                              

                                // Every row returned from the database starts with both flags
                                // false.
                                rb.Modified = false;
                                rb.NewType = false;

                                rbList.Add(rb);
                            }
                        }
                    }
                }

                _logger.Info($"GetProjecList : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error($"GetProjecList Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            // Returns an empty list when no rows match the filter.
            return rbList;
        }

        /// <summary>
        /// Parses each comma-separated part as a long with invariant culture and rejoins the parts
        /// with commas. An empty part or a non-numeric part throws FormatException, and
        /// GetRestBuilderList logs and rethrows it.
        /// </summary>
        private static string ToIdList(string id)
        {
            // Surrounding spaces are trimmed first, so " 3, 5 " becomes "3,5".
            var ids = id.Split(',').Select(s => long.Parse(s.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture));
            return string.Join(",", ids);
        }

        /// <summary>
        /// Returns the scheme, host and port of a URL with any path and query dropped, and no
        /// trailing slash. Null input throws ArgumentException.
        /// </summary>
        public string GetServerInfo(Uri url)
        {
            if (url == null)
                throw new ArgumentException($"url 정보가 없습니다.");

            // Port is copied from url.Port. When it is the scheme's default, Uri leaves it out of
            // the text, so a default-port HTTPS address yields just the scheme and host.
            UriBuilder uriBuilder = new UriBuilder
            {
                Scheme = url.Scheme,
                Host = url.Host,
                Port = url.Port
            };

            // ToString on a URI with an empty path ends in "/", which is trimmed here so callers
            // get the bare root.
            return uriBuilder.Uri.ToString().TrimEnd('/');
        }
    }
}
