/*
 * Gathers live usage snapshots for a project's hosts: CPU, load, memory, disk and network figures
 * from Linux hosts over SSH and Windows hosts through an agent, plus throughput, connection, cache
 * and lock figures from MySQL, PostgreSQL, Tibero and Oracle servers. Each method loads the tool
 * setting and host list, stops unless monitoring is SSH and hosts exist, then adds one summary per
 * host in list order. Async helpers are waited on through Task.Run(...).Result, which blocks the
 * caller. Any exception ends the walk and is logged, and the items gathered so far are returned.
 */
using System.Text;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using Microsoft.Extensions.Logging;

namespace Backend.Repositories
{
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// Builds one HostUsageSummary per monitored host by querying it live. The list follows
        /// host-list order and may be partial: a failure on any host ends the loop, and only the
        /// items already added are returned.
        /// </summary>
        public List<HostUsageSummary> GetRealTimeHostUsageSummary(string connectionString, string projectName)
        {
            // Created before the try so that the catch path can still return whatever was added.
            var HostUsage = new List<HostUsageSummary> { };
            try
            {
                var toolSetting = GetToolSetting(connectionString);
                // Task.Run(...).Result blocks until the async lookup completes, and a failure
                // surfaces as an AggregateException. The catch block therefore logs the
                // InnerException message first.
                var hostList = Task.Run(async () => await GetHostListAsync(connectionString)).Result;
                // Returns the empty list when Monitoring is not exactly the string SSH (the
                // comparison is case-sensitive) or the project has no hosts.
                if (toolSetting.Monitoring != "SSH" || hostList.Count == 0) return HostUsage;

                // These accumulators and the port builder are declared outside the host loop, so
                // all hosts share them. The disk sums are reset for each Linux host below, while
                // ports keeps growing across every Windows host for the whole call.
                var diskSum = 0.0f;
                var readWrtSum = 0.0f;
                var isOk = false;
                var ports = new StringBuilder();
                // One agent client serves all Windows hosts, and each call passes it only the
                // host's IP address.
                var Agent = new WindowsAgent();
                foreach (var item in hostList)
                {
                    // A host whose Type is neither Linux nor Windows still gets this empty summary
                    // added at the end of the loop body.
                    var rsultSummary = new HostUsageSummary { };
                    if (item.Type == "Linux")
                    {
                        // The using declaration disposes the SSH session at the end of the Linux
                        // branch, even when a throw below leaves the branch early.
                        using var ssh = new SshHandler();
                        // Without a key file the connection uses the password alone. A failed
                        // connect throws BizException, which aborts all remaining hosts.
                        if (string.IsNullOrEmpty(item.KeyFile))
                        {
                            var sshConnect = ssh.Connect(item.IpAddr, item.Port, item.UserName, item.Password, string.Empty);
                            if (!sshConnect)
                                throw new BizException($"서버 연결도중에 오류가 발생했습니다. ");
                        }
                        else
                        {
                            // Only the file name of the stored key path is kept. For example,
                            // C:\keys\web01.pem becomes web01.pem, which is then looked up under
                            // WebRootPath/download/attachment/<projectName>/. Paths that use
                            // forward slashes are not split here.
                            var filename = item.KeyFile;
                            if (filename.Contains("\\"))
                            {
                                var split = filename.Split('\\');
                                filename = split[split.Length - 1];
                            }
                            var keyPath = string.IsNullOrEmpty(item.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName, filename);
                            var sshConnect = ssh.Connect(item.IpAddr, item.Port, item.UserName, item.Password, keyPath);
                            if (!sshConnect)
                                throw new BizException($"서버 연결도중에 오류가 발생했습니다. ");
                        }

                        // Real-Time Start
                        rsultSummary.Type = item.Type;
                        rsultSummary.HostName = item.HostName;
                        rsultSummary.IpAddr = item.IpAddr;
                        rsultSummary.Alias = item.Alias;
                        // ExecDate records only the local time of day, not the date.
                        rsultSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                        
                        // Cpu
                        var getCpuUsage = ssh.GetCpuUtilization();
                        // The CPU reply is a semicolon-separated string read by position: 0 user,
                        // 1 system, 2 total, 3 wait. A reply of 12;5;20;3 gives Total 20, User 12,
                        // System 5, Wait 3 and CpuUsageTotal "20(<cpu info>)". Each field must
                        // parse as an int, so a fractional value throws and ends the whole call.
                        rsultSummary.CpuUsageTotal = $"{getCpuUsage.Split(';')[2]}({ssh.GetCpuInfo()})";
                        rsultSummary.Total = int.Parse(getCpuUsage.Split(';')[2]);
                        rsultSummary.User = int.Parse(getCpuUsage.Split(';')[0]);
                        rsultSummary.System = int.Parse(getCpuUsage.Split(';')[1]);
                        rsultSummary.Wait = int.Parse(getCpuUsage.Split(';')[3]);
                       
                        // Load Avg
                        var loadAvg = ssh.GetLoadAverage();
                        // Load averages arrive as three semicolon-separated fields for 1, 5 and 15
                        // minutes. This branch parses them as double; the Windows branch parses
                        // them as int.
                        rsultSummary.OneMin = double.Parse(loadAvg.Split(';')[0]);
                        rsultSummary.FiveMin = double.Parse(loadAvg.Split(';')[1]);
                        rsultSummary.FiteenMin = double.Parse(loadAvg.Split(';')[2]);
                       
                        // Memory
                        rsultSummary.MemoryUsage = double.Parse(ssh.GetMemoryUtilization());
                        // MemoryUsage must parse as a double. The display string joins it with the
                        // memory info text, so 63.5 becomes "63.5(<memory info>)".
                        rsultSummary.MemoryUsageTotal = $"{rsultSummary.MemoryUsage.ToString()}({ssh.GetMemoryInfo()})";
                        
                        // Disk
                        var diskDevName = ssh.GetDiskDeviceName();
                        // The disk reply is a comma-separated list with one entry per device. Each
                        // entry is semicolon-separated, with the two usage figures at positions 1
                        // and 2.
                        var getDiskUsage = ssh.GetDiskUtilization(diskDevName).Split(',').ToList();

                        // The accumulators are shared with earlier hosts, so they must be reset
                        // here. Without the reset, a second Linux host would report the first
                        // host's totals added to its own.
                        diskSum = 0.0f;
                        readWrtSum = 0.0f;
                        foreach (var jtem in getDiskUsage)
                        {
                            // For example, entries sda;10.5;3 and sdb;4.5;1 give diskSum 15 and
                            // readWrtSum 4, stored below as "15/4". An entry with fewer than three
                            // fields throws IndexOutOfRangeException.
                            diskSum = diskSum + float.Parse(jtem.Split(';')[1]);
                            readWrtSum = readWrtSum + float.Parse(jtem.Split(';')[2]);
                        }

                        rsultSummary.DiskUsage = diskSum.ToString() + "/" + readWrtSum.ToString();
                        
                        // Network
                        var getInterface = ssh.GetNetworkDeviceName().TrimEnd(':');
                        // The interface name has its trailing colon trimmed before use. The reply
                        // holds two newline-separated samples, each written as first;second
                        // counters.
                        var netWorkReadWrte = ssh.GetNetworkUtilization(getInterface);
                        var netWorkReadWrteList = netWorkReadWrte.Split('\n').ToList();
                        // The session is closed once every command has run; the remaining work
                        // only parses strings already received.
                        ssh.Close();

                        // Element 0 of the split reply is the earlier sample and element 1 the
                        // later one. Field 0 and field 1 are diffed separately.
                        var rxlast = netWorkReadWrteList[0].Split(';');
                        var txlastLastError = rxlast[0];
                        var rxlastError = rxlast[1];

                        var rxNow = netWorkReadWrteList[1].Split(';');
                        var txnowError = rxNow[0];
                        var rxnowError = rxNow[1];

                        // The per-field deltas are formatted with no decimals: samples 1000;2000
                        // then 1500;2600 give "500/600". A reply with fewer than two lines throws
                        // and aborts the call.
                        var rxResult = float.Parse(txnowError) - float.Parse(txlastLastError);
                        var txResult = float.Parse(rxnowError) - float.Parse(rxlastError);

                        rsultSummary.NetWorkUsage = rxResult.ToString("F0") + "/" + txResult.ToString("F0");
                        // Real-Time End
                    }
                    else if (item.Type == "Windows")
                    {
                        // The agent's host-name reply also serves as a reachability check. A null
                        // or empty name throws BizException and stops processing of the remaining
                        // hosts.
                        var hostName = Task.Run(async () => await Agent.GetHostNameAsync(item.IpAddr)).Result;
                        if (string.IsNullOrEmpty(hostName)) throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");

                        // Real-Time Start
                        rsultSummary.Type = item.Type;
                        rsultSummary.HostName = item.HostName;
                        rsultSummary.IpAddr = item.IpAddr;
                        rsultSummary.Alias = item.Alias;
                        rsultSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                        
                        // Cpu
                        var getCpuUsage = Task.Run(async () => await Agent.GetCpuUtilizationAsync(item.IpAddr)).Result;
                        // Agent CPU figures use the same positional layout as the SSH reply
                        // (user;system;total;wait). The CPU info text comes from a separate agent
                        // call.
                        var getCpuInfo = Task.Run(async () => await Agent.GetCpuInfoAsync(item.IpAddr)).Result;
                        rsultSummary.CpuUsageTotal = $"{getCpuUsage.Split(';')[2]}({getCpuInfo})";
                        rsultSummary.Total = int.Parse(getCpuUsage.Split(';')[2]);
                        rsultSummary.User = int.Parse(getCpuUsage.Split(';')[0]);
                        rsultSummary.System = int.Parse(getCpuUsage.Split(';')[1]);
                        rsultSummary.Wait = int.Parse(getCpuUsage.Split(';')[3]);
                        
                        // Load Avg
                        var getLoadAvg = Task.Run(async () => await Agent.GetLoadAverageAsync(item.IpAddr)).Result;
                        // Agent load averages are parsed as int, so a reply such as 0.5 throws
                        // FormatException instead of being stored.
                        rsultSummary.OneMin = int.Parse(getLoadAvg.Split(';')[0]);
                        rsultSummary.FiveMin = int.Parse(getLoadAvg.Split(';')[1]);
                        rsultSummary.FiteenMin = int.Parse(getLoadAvg.Split(';')[2]);
                       
                        // Memory
                        rsultSummary.MemoryUsage = double.Parse(Task.Run(async () => await Agent.GetMemoryUtilizationAsync(item.IpAddr)).Result);
                        // Memory follows the SSH pattern: the utilization must parse as a double,
                        // and it is shown joined with the info text in parentheses.
                        var getMemoryUsage = Task.Run(async () => await Agent.GetMemoryInfoAsync(item.IpAddr)).Result;
                        rsultSummary.MemoryUsageTotal = $"{rsultSummary.MemoryUsage.ToString()}({getMemoryUsage})";
                       
                        // Disk
                        var diskDevName = Task.Run(async () => await Agent.GetDiskDeviceNameAsync(item.IpAddr)).Result;
                        // Unlike the Linux branch, the disk figure is stored exactly as the agent
                        // returns it, with no summing.
                        rsultSummary.DiskUsage = Task.Run(async () => await Agent.GetDiskUtilizationAsync(item.IpAddr, diskDevName)).Result;
                        
                        // Ports
                        if (!string.IsNullOrEmpty(item.ServicePort))
                        {
                            // Each configured port is probed with a 1000 ms timeout and recorded
                            // as port;100 when reachable or port;0 otherwise. So "80;443" with
                            // only port 80 open appends "80;100,443;0,". int.Parse throws on a
                            // non-numeric entry, including the empty entry left by a trailing ';'.
                            var portArray = item.ServicePort.Split(';');
                            for (int index = 0; index < portArray.Length; index++)
                            {
                                var port = portArray[index];
                                ports.Append(port);
                                ports.Append(';');
                                isOk = Task.Run(async () => await Util.GetConnectionStatusAsync(item.IpAddr, int.Parse(port), 1000)).Result;
                                ports.Append(isOk ? 100 : 0);
                                ports.Append(',');
                            }
                        }

                  
                        // The network figure is stored as the agent returns it. The agent is
                        // called with the IP address and the disk device name obtained above.
                        rsultSummary.NetWorkUsage = Task.Run(async () => await Agent.GetNetworkUtilizationAsync(item.IpAddr, diskDevName)).Result;
                        // Real-Time End
                    }
                    // Every host is added here, including types matched by neither branch, whose
                    // fields stay at their defaults.
                    HostUsage.Add(rsultSummary);
                }

            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, the logged text is either the inner exception's
                // message alone, or the outer message followed by its stack trace. The exception
                // is not rethrown, so callers receive the partial list and learn of the failure
                // only through the log.
                _logger.LogError($"GetRealTimeHostUsageSummary Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");
            }

            return HostUsage;
        }

        /// <summary>
        /// Builds one DbUsageSummary per host whose ServiceList is exactly mysql, postgresql,
        /// tibero or oracle; hosts with any other value add nothing. MySQL figures come from two
        /// status samples, while the other engines report ready-made figures from a single metric
        /// query.
        /// </summary>
        public List<DbUsageSummary> GetRealTimeDbUsageSummary(string connectionString, string projectName)
        {
            var dbUsageList = new List<DbUsageSummary> { };
            // These sample variables are declared once for the whole host loop. Each MySQL host
            // overwrites every value it reads in its first sample, so no reading carries over
            // between hosts.
            var qps = 0.0f;
            var nowComQps = 0.0f;
            var maxCon = 0;
            var nowCon = 0;
            var lastLokConNo = 0;
            var nowLokConNo = 0;
            var lastUptime = 0;
            var nowTimeUpTm = 0;
            var interval = 0;
            var lastReadCnt = 0.0f;
            var rowReadCnt = 0.0f;
            var nowReadCount = 0.0f;
            var lastReadCount = 0.0f;
            try
            {
                var hostList = Task.Run(async () => await GetHostListAsync(connectionString)).Result;
                var toolSetting = GetToolSetting(connectionString);
                if (toolSetting.Monitoring != "SSH" || hostList.Count == 0) return dbUsageList;

                foreach (var item in hostList)
                {
                    if (item.ServiceList == "mysql")
                    {
                        // MySQL is always reached on port 3306 with the host's database
                        // credentials; item.Port is not used for this engine.
                        string mysqlConnectStr = $"server={item.IpAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={item.DbUserName};password={item.DbPassword};Logging=True;allowPublicKeyRetrieval=true;";
                        using (var mySqlConnect = new MySqlDbConnectForQuartz(mysqlConnectStr))
                        {
                            // First sample. The server version is fetched first because the
                            // global-status query takes it as an argument.
                            var version = Task.Run(async () => await mySqlConnect.GetMySqlVersionAsync()).Result;
                            var metric = Task.Run(async () => await mySqlConnect.GetMySqlGlobalStatusAsync(version)).Result;

                            qps = float.Parse(metric.Question);
                            maxCon = int.Parse(metric.MaxConnections);
                            nowCon = int.Parse(metric.ThreadsConnected);
                            lastLokConNo = int.Parse(metric.LockHolderCount);
                            lastUptime = int.Parse(metric.UpTime);
                            lastReadCnt = float.Parse(metric.Innodb_buffer_pool_read_requests);
                            lastReadCount = float.Parse(metric.Innodb_buffer_pool_reads);
                        }


                        // Only 1 ms separates the two samples, so the uptime difference is usually
                        // 0 and the interval below falls back to 1.
                        System.Threading.Thread.Sleep(1);

                        // A fresh connection takes the second sample, and the version is queried
                        // again on it.
                        using (var mySqlConnect = new MySqlDbConnectForQuartz(mysqlConnectStr))
                        {
                            var CacheName = "[" + item.ServiceList + " STATISTICS]";
                            var version = Task.Run(async () => await mySqlConnect.GetMySqlVersionAsync()).Result;
                            var metric = Task.Run(async () => await mySqlConnect.GetMySqlGlobalStatusAsync(version)).Result;

                            nowComQps = float.Parse(metric.Question);
                            maxCon = int.Parse(metric.MaxConnections);
                            nowCon = int.Parse(metric.ThreadsConnected);
                            nowLokConNo = int.Parse(metric.LockHolderCount);
                            nowTimeUpTm = int.Parse(metric.UpTime);
                            rowReadCnt = float.Parse(metric.Innodb_buffer_pool_read_requests);
                            nowReadCount = float.Parse(metric.Innodb_buffer_pool_reads);

                            var pfItem = new DbUsageSummary();
                            // The interval is the uptime difference between the samples, forced to
                            // 1 when it is 0 so the division below never divides by zero.
                            interval = nowTimeUpTm - lastUptime == 0 ? 1 : nowTimeUpTm - lastUptime;

                            pfItem.Type = item.Type;
                            pfItem.HostName = item.HostName;
                            pfItem.IpAddr = item.IpAddr;
                            pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                            // Queries per second is the Questions counter delta over the interval,
                            // clamped at 0 when negative. For example, Questions 5000 then 5030
                            // with unchanged uptime gives interval 1 and a rate of 30.
                            pfItem.QueryPerSecond = ((nowComQps - qps) / interval) < 0 ? 0 : (nowComQps - qps) / interval;
                            pfItem.ActiveConnection = nowCon;
                            pfItem.MaxConnection = maxCon;
                            // The cache hit ratio is 100 minus the percentage of buffer-pool read
                            // requests that had to read from disk. If requests rise from 1000 to
                            // 1400 and disk reads from 50 to 54, the ratio is 100 - 100 * 4 / 400
                            // = 99. With no new requests the denominator becomes 1, and with no
                            // new disk reads the ratio is 100.
                            var read_tot = rowReadCnt - lastReadCnt == 0 ? 1 : rowReadCnt - lastReadCnt;
                            pfItem.CacheHitRatio = 100 -(100 * (nowReadCount - lastReadCount) / read_tot );
                            pfItem.LockHolderCount = nowLokConNo;
                            dbUsageList.Add(pfItem);
                        }
                    }
                    else if (item.ServiceList == "postgresql")
                    {
                        // PostgreSQL connects on item.Port. It takes throughput, connection and
                        // hit-ratio values directly from one metric query, with no second sample.
                        using (var pgSqlConnect = new PgSqlDbConnectForQuartz(item.IpAddr, item.Port, item.DbUserName, item.DbPassword, item.DbName))
                        {
                            var metric = Task.Run(async () => await pgSqlConnect.GetPgSqlMetricAsync()).Result;

                            var pfItem = new DbUsageSummary();
                            maxCon = int.Parse(metric.MaxConnections);

                            pfItem.Type = item.Type;
                            pfItem.HostName = item.HostName;
                            pfItem.IpAddr = item.IpAddr;
                            pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                            pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                            pfItem.ActiveConnection = int.Parse(metric.Connections);
                            pfItem.MaxConnection = maxCon;
                            pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                            pfItem.IndexHitRatio = float.Parse(metric.IndexHitRatio);
                            pfItem.LockHolderCount = int.Parse(metric.DeadLockCreationRate); // 데드락 생성비율
                            dbUsageList.Add(pfItem);
                        }
                    }
                    else if (item.ServiceList == "tibero")
                    {
                        // Tibero and Oracle connect on item.ServicePort rather than item.Port.
                        // They also copy the host alias into the summary, which the MySQL and
                        // PostgreSQL paths leave unset.
                        using (var pgSqlConnect = new TiberoDbConnectForQuartz(item.IpAddr, item.ServicePort, item.DbUserName, item.DbPassword, item.DbName))
                        {
                            // Task.Run here receives the task returned by the metric call
                            // directly; .Result still blocks until that task completes.
                            var metric = Task.Run(() => pgSqlConnect.GetTiberoMetricAsync()).Result;

                            var pfItem = new DbUsageSummary();
                            maxCon = int.Parse(metric.MaxConnections);

                            pfItem.Type = item.Type;
                            pfItem.HostName = item.HostName;
                            pfItem.IpAddr = item.IpAddr;
                            pfItem.Alias = item.Alias;
                            pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                            pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                            pfItem.ActiveConnection = int.Parse(metric.Connections);
                            pfItem.MaxConnection = maxCon;
                            pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                            // libraryHitRatio is filled only for Tibero, from the SQL library
                            // cache figure.
                            pfItem.libraryHitRatio = float.Parse(metric.SQLLibraryCache);
                            pfItem.LockHolderCount = int.Parse(metric.LockHolderCount);
                            dbUsageList.Add(pfItem);
                        }
                    }
                    else if (item.ServiceList == "oracle")
                    {
                        // Oracle adds session logical reads, IOPS and bytes per second on top of
                        // the common fields. Each value must parse as a float or int, or the call
                        // ends.
                        using (var pgSqlConnect = new OracleDbConnectForQuartz(item.IpAddr, item.ServicePort, item.DbUserName, item.DbPassword, item.DbName))
                        {
                            var metric = Task.Run(() => pgSqlConnect.GetOracleMetricAsync()).Result;

                            var pfItem = new DbUsageSummary();
                            maxCon = int.Parse(metric.MaxConnections);

                            pfItem.Type = item.Type;
                            pfItem.HostName = item.HostName;
                            pfItem.IpAddr = item.IpAddr;
                            pfItem.Alias = item.Alias;
                            pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                            pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                            pfItem.ActiveConnection = int.Parse(metric.Connections);
                            pfItem.MaxConnection = maxCon;
                            pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                            pfItem.SessionLogicalRead = float.Parse(metric.SessionLogicalRead);
                            pfItem.LockHolderCount = int.Parse(metric.LockHolderCount);
                            pfItem.Iops = float.Parse(metric.Iops);
                            pfItem.BytesPerSecond = float.Parse(metric.BytesPerSecond);
                            dbUsageList.Add(pfItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Follows the same logging rule as the host summary. The returned list holds only
                // the hosts processed before the failure.
                _logger.LogError($"GetRealTimeDbUsageSummary Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");
            }

            return dbUsageList;

        }

        /// <summary>
        /// Runs the database pass for every active project rather than one. It reads the project
        /// list from the system database and tags each summary with its project name; the per-host
        /// logic matches GetRealTimeDbUsageSummary.
        /// </summary>
        public List<DbUsageSummary> GetRealTimeDbUsageSummaryAll()
        {
            var dbUsageList = new List<DbUsageSummary> { };
            var qps = 0.0f;
            var nowComQps = 0.0f;
            var maxCon = 0;
            var nowCon = 0;
            var lastLokConNo = 0;
            var nowLokConNo = 0;
            var lastUptime = 0;
            var nowTimeUpTm = 0;
            var interval = 0;
            var lastReadCnt = 0.0f;
            var rowReadCnt = 0.0f;
            var nowReadCount = 0.0f;
            var lastReadCount = 0.0f;
            try
            {
                var projectNameList = new List<string>();
                // The system database connection string is read from the user options under the
                // systemdb key.
                var connectionString = _userOption.GetConnectionSettings("systemdb");
                using (var cqdt = new MySqlDbConnectForQuartz(connectionString))
                {
                    // The project list is read between explicit open and close calls, inside a
                    // using block that also disposes the connection.
                    cqdt.OpenConnectionSync();
                    projectNameList = Task.Run(async () => await cqdt.GetActiveProjectList(string.Empty)).Result;
                    cqdt.CloseConnectionSync();
                }

                // With no active projects the method returns an empty list.
                if (projectNameList.Count > 0)
                {
                    foreach (var projectName in projectNameList)
                    {
                        var realtimeConnect = new StringBuilder();
                        realtimeConnect.Append(connectionString);
                        // The project's connection string is the system string with
                        // database=<project> appended directly. The stored setting must therefore
                        // already end with a ';' separator for the result to parse.
                        realtimeConnect.Append("database=" + projectName);

                        var toolSetting = GetToolSetting(realtimeConnect.ToString());
                        var hostList = Task.Run(async () => await GetHostListAsync(realtimeConnect.ToString())).Result;
                        // A project that is not SSH-monitored or has no hosts is skipped with
                        // continue, so the remaining projects are still polled.
                        if (toolSetting.Monitoring != "SSH" || hostList.Count == 0) continue;

                        foreach (var item in hostList)
                        {
                            // MySQL uses the same two-sample method as the per-project version,
                            // with its QPS and cache-hit-ratio calculations unchanged.
                            if (item.ServiceList == "mysql")
                            {
                                string mysqlConnectStr = $"server={item.IpAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={item.DbUserName};password={item.DbPassword};Logging=True;allowPublicKeyRetrieval=true;";
                                using (var MySqlConnect = new MySqlDbConnectForQuartz(mysqlConnectStr))
                                {
                                    var version = Task.Run(async () => await MySqlConnect.GetMySqlVersionAsync()).Result;
                                    var metric = Task.Run(async () => await MySqlConnect.GetMySqlGlobalStatusAsync(version)).Result;

                                    qps = float.Parse(metric.Question);
                                    maxCon = int.Parse(metric.MaxConnections);
                                    nowCon = int.Parse(metric.ThreadsConnected);
                                    lastLokConNo = int.Parse(metric.LockHolderCount);
                                    lastUptime = int.Parse(metric.UpTime);
                                    lastReadCnt = float.Parse(metric.Innodb_buffer_pool_read_requests);
                                    lastReadCount = float.Parse(metric.Innodb_buffer_pool_reads);
                                }


                                System.Threading.Thread.Sleep(1);

                                using (var MySqlConnect = new MySqlDbConnectForQuartz(mysqlConnectStr))
                                {
                                    var CacheName = "[" + item.ServiceList + " STATISTICS]";
                                    var version = Task.Run(async () => await MySqlConnect.GetMySqlVersionAsync()).Result;
                                    var metric = Task.Run(async () => await MySqlConnect.GetMySqlGlobalStatusAsync(version)).Result;

                                    nowComQps = float.Parse(metric.Question);
                                    maxCon = int.Parse(metric.MaxConnections);
                                    nowCon = int.Parse(metric.ThreadsConnected);
                                    nowLokConNo = int.Parse(metric.LockHolderCount);
                                    nowTimeUpTm = int.Parse(metric.UpTime);
                                    rowReadCnt = float.Parse(metric.Innodb_buffer_pool_read_requests);
                                    nowReadCount = float.Parse(metric.Innodb_buffer_pool_reads);

                                    var pfItem = new DbUsageSummary();
                                    // A zero uptime delta falls back to 1 so the rate division
                                    // never divides by zero.
                                    interval = nowTimeUpTm - lastUptime == 0 ? 1 : nowTimeUpTm - lastUptime;

                                    // Only this variant sets ProjectName, so callers can group the
                                    // combined results by project.
                                    pfItem.ProjectName = projectName;
                                    pfItem.Type = item.Type;
                                    pfItem.HostName = item.HostName;
                                    pfItem.IpAddr = item.IpAddr;
                                    pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                                    pfItem.QueryPerSecond = ((nowComQps - qps) / interval) < 0 ? 0 : (nowComQps - qps) / interval;
                                    pfItem.ActiveConnection = nowCon;
                                    pfItem.MaxConnection = maxCon;

                                    var read_tot = rowReadCnt - lastReadCnt == 0 ? 1 : rowReadCnt - lastReadCnt;
                                    pfItem.CacheHitRatio = 100 - (100 * (nowReadCount - lastReadCount) / read_tot);
                                    pfItem.LockHolderCount = nowLokConNo;
                                    dbUsageList.Add(pfItem);
                                }
                            }
                            else if (item.ServiceList == "postgresql")
                            {
                                using (var pgSqlConnect = new PgSqlDbConnectForQuartz(item.IpAddr, item.Port, item.DbUserName, item.DbPassword, item.DbName))
                                {
                                    var metric = Task.Run(async () => await pgSqlConnect.GetPgSqlMetricAsync()).Result;

                                    var pfItem = new DbUsageSummary();
                                    maxCon = int.Parse(metric.MaxConnections);

                                    pfItem.ProjectName = projectName;
                                    pfItem.Type = item.Type;
                                    pfItem.HostName = item.HostName;
                                    pfItem.IpAddr = item.IpAddr;
                                    pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                                    pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                                    pfItem.ActiveConnection = int.Parse(metric.Connections);
                                    pfItem.MaxConnection = maxCon;
                                    pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                                    pfItem.IndexHitRatio = float.Parse(metric.IndexHitRatio);
                                    pfItem.LockHolderCount = int.Parse(metric.DeadLockCreationRate); // 데드락 생성비율
                                    dbUsageList.Add(pfItem);
                                }
                            }
                            else if (item.ServiceList == "tibero")
                            {
                                using (var pgSqlConnect = new TiberoDbConnectForQuartz(item.IpAddr, item.ServicePort, item.DbUserName, item.DbPassword, item.DbName))
                                {
                                    var metric = Task.Run(() => pgSqlConnect.GetTiberoMetricAsync()).Result;

                                    var pfItem = new DbUsageSummary();
                                    maxCon = int.Parse(metric.MaxConnections);

                                    pfItem.ProjectName = projectName;
                                    pfItem.Type = item.Type;
                                    pfItem.HostName = item.HostName;
                                    pfItem.IpAddr = item.IpAddr;
                                    pfItem.Alias = item.Alias;
                                    pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                                    pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                                    pfItem.ActiveConnection = int.Parse(metric.Connections);
                                    pfItem.MaxConnection = maxCon;
                                    pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                                    pfItem.libraryHitRatio = float.Parse(metric.SQLLibraryCache);
                                    pfItem.LockHolderCount = int.Parse(metric.LockHolderCount);
                                    dbUsageList.Add(pfItem);
                                }
                            }
                            else if (item.ServiceList == "oracle")
                            {
                                using (var pgSqlConnect = new OracleDbConnectForQuartz(item.IpAddr, item.ServicePort, item.DbUserName, item.DbPassword, item.DbName))
                                {
                                    var metric = Task.Run(() => pgSqlConnect.GetOracleMetricAsync()).Result;

                                    var pfItem = new DbUsageSummary();
                                    maxCon = int.Parse(metric.MaxConnections);

                                    pfItem.ProjectName = projectName;
                                    pfItem.Type = item.Type;
                                    pfItem.HostName = item.HostName;
                                    pfItem.IpAddr = item.IpAddr;
                                    pfItem.Alias = item.Alias;
                                    pfItem.ExecDate = $"{DateTime.Now.ToString("HH:mm:ss")}";
                                    pfItem.QueryPerSecond = float.Parse(metric.Throughput);
                                    pfItem.ActiveConnection = int.Parse(metric.Connections);
                                    pfItem.MaxConnection = maxCon;
                                    pfItem.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                                    pfItem.SessionLogicalRead = float.Parse(metric.SessionLogicalRead);
                                    pfItem.LockHolderCount = int.Parse(metric.LockHolderCount);
                                    pfItem.Iops = float.Parse(metric.Iops);
                                    pfItem.BytesPerSecond = float.Parse(metric.BytesPerSecond);
                                    dbUsageList.Add(pfItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any project stops all remaining projects, but summaries from
                // earlier projects are still returned.
                _logger.LogError($"GetRealTimeDbUsageSummary Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");
            }

            return dbUsageList;
        }
    }
}
