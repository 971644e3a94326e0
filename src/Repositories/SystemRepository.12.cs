/*
 * Collects a live usage snapshot for every host registered under a connection string and returns
 * one HostUsage per host it visits. The host's Type picks the path: Linux hosts are read over SSH,
 * Windows hosts through an agent addressed by IP, and the two RDS types only through a database
 * connection. After the OS metrics, a substring match on ServiceList picks one web-server or
 * database probe, and its results go into the same HostUsage. Every async helper is waited on
 * synchronously, and any exception is logged and rethrown to the caller.
 */
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models;
using Microsoft.Extensions.Options;
using Backend.Helpers.Exceptions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Extensions.Hosting.Internal;
using Backend.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Quartz;
using Newtonsoft.Json;
using System;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;

namespace Backend.Repositories;
public partial class SystemRepository : ISystemRepository
{
    /// <summary>
    /// Probes hosts one at a time, in list order, and blocks until all are done. projectName only
    /// picks the folder that holds SSH key files. If no hosts are registered, an empty list comes
    /// back. If connecting to any Linux or Windows host fails, the method throws, so one
    /// unreachable host fails the whole call and no partial list is returned.
    /// </summary>
    public List<HostUsage> GetRealTimeHostUsageDetail(string connectionString, string projectName)
    {
        // Filled in host order. A host is added only after all of its probes finish, so an
        // exception or a break in the loop leaves that host and all later hosts out.
        var retHostUsageList = new List<HostUsage>();
        List<Host> hostList;
        List<HostProcessDetail> hostProcessDetailList;
        List<HostDiskUtilization> hostDiskUtilizationList;
        List<HostDiskFree> hostDiskFreeList;


        try
        {
            // Task.Run(...).Result blocks this thread until the lookup completes. A failure
            // surfaces as an AggregateException wrapping the real error, and the catch block logs
            // that inner message.
            hostList = Task.Run(async () => await GetHostListAsync(connectionString)).Result;
            // With no hosts, the method returns before creating any agent, SSH handler or database
            // connection.
            if (hostList.Count == 0)
            {
                return retHostUsageList;
            }
            // One instance of each list is used for every host in this call, and each HostUsage
            // receives a reference to that same object. The process and disk-free lists are
            // cleared before each refill. The disk-utilization list is never cleared and keeps
            // growing across hosts. A later host therefore changes what earlier HostUsage entries
            // point to.
            hostProcessDetailList = new List<HostProcessDetail>();
            hostDiskUtilizationList = new List<HostDiskUtilization>();
            hostDiskFreeList = new List<HostDiskFree>();
            // One agent client serves every Windows host and the Windows web-server probes. Each
            // call names its target by IP address.
            WindowsAgent wAgent = new WindowsAgent();

            // These MySQL counters are declared outside the host loop, so their values carry over
            // from one MySQL or RDS for MySQL host to the next. mysqlMaxConnections is also reused
            // to carry the maximum connections for PostgreSQL, Tibero and Oracle.
            var mysqlQuestionDiff = 0.0f;
            var mysqlQuestion = 0.0f;
            var mysqlMaxConnections = 0;
            var mysqlThreadsConnected = 0;

            // Copied from the server's reported LockHolderCount on each MySQL sample; the second
            // sample's value is the one reported.
            var mysqlLockHolderCount = 0;

            // mysqlStartTimeDiff holds the UpTime from the first sample. mysqlTimeDiff holds the
            // UpTime difference between the two samples and is the divisor for queries per second.
            var mysqlStartTimeDiff = 0;
            var mysqlTimeDiff = 0;

            // First-sample values and deltas for buffer pool read requests and disk reads, used
            // for the cache hit ratio.
            var mysqlIBPDiff = 0.0f;
            var mysqlIBrequests = 0.0f;

            var mysqlIBPReadDiff = 0.0f;
            var mysqlIBReads = 0.0f;



            // 서버정보 수집 loop
            foreach (var host in hostList)
            {
                // A host whose Type is not Linux, Windows, RDS for MySQL or RDS for PostgreSQL
                // still gets an entry, holding only default values.
                var hostUsage = new HostUsage();
                if (host.Type == "Linux" || host.Type == "Windows")
                {
                    // The SSH handler is created for both OS types and disposed when the block
                    // ends. Only Linux hosts connect it, and the Linux web-server probes further
                    // down reuse that same connection.
                    using (SshHandler sshHandler = new SshHandler())
                    {
                        if (host.Type == "Linux")
                        {
                            // Without a key file, the password is passed with an empty key path.
                            if (string.IsNullOrEmpty(host.KeyFile))
                            {
                                var retcon = sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                                // A failed SSH connect throws BizException, which the outer catch
                                // logs and rethrows. The whole call fails, not just this host.
                                if (!retcon)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }
                            }
                            else
                            {

                                // Only the file name of the stored key path is kept. For a value
                                // like keys\host1.pem, the part after the last backslash,
                                // host1.pem, is used. That file is then looked up under the web
                                // root in download/attachment/<projectName>.
                                var azureKeyFile = host.KeyFile;
                                if (azureKeyFile.Contains("\\"))
                                {
                                    var pfileParts = azureKeyFile.Split('\\');
                                    azureKeyFile = pfileParts[pfileParts.Length - 1];
                                }

                                var privateKey = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName, azureKeyFile);
                                var retcon = sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, privateKey);
                                if (!retcon)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }

                            }


                            hostUsage.Type = host.Type;
                            hostUsage.IpAddr = host.IpAddr;
                            hostUsage.HostName = host.HostName;
                            // ExecDate holds only the local time of day in HH:mm:ss form, with no
                            // date.
                            hostUsage.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);

                            // The CPU reply is one semicolon-separated record read by position:
                            // index 0 is user, 1 system, 2 total and 3 wait. Each is parsed as a
                            // whole number, so a fractional value such as 12.5 throws
                            // FormatException, and a reply with fewer than four fields throws an
                            // index error.
                            var cpuUsage = sshHandler.GetCpuUtilization();
                            hostUsage.User = Int32.Parse(cpuUsage.Split(';')[0]);
                            hostUsage.System = Int32.Parse(cpuUsage.Split(';')[1]);
                            hostUsage.Wait = Int32.Parse(cpuUsage.Split(';')[3]);
                            hostUsage.Total = Int32.Parse(cpuUsage.Split(';')[2]);


                            // Three semicolon-separated load averages for 1, 5 and 15 minutes.
                            // Double.Parse uses the current culture, so the reply's decimal
                            // separator must match the culture of this process.
                            var loadAvg = sshHandler.GetLoadAverage();
                            hostUsage.OneMin = Double.Parse(loadAvg.Split(';')[0]);
                            hostUsage.FiveMin = Double.Parse(loadAvg.Split(';')[1]);
                            hostUsage.FiteenMin = Double.Parse(loadAvg.Split(';')[2]);

                            var memUs = sshHandler.GetMemoryUtilization();
                            // Memory usage arrives as a single number and is stored as given.
                            hostUsage.MemoryUsage = Double.Parse(memUs);

                            var networkDev = sshHandler.GetNetworkDeviceName();
                            var rtSend2 = sshHandler.GetNetworkUtilization(networkDev);
                            var rtSend2lst = rtSend2.Split('\n').ToList();
                            var rtParts1 = rtSend2lst[0].Split(';');
                            var n_Rx1 = rtParts1[0];
                            var n_Tx1 = rtParts1[1];

                            var rtParts2 = rtSend2lst[1].Split(';');
                            var n_Rx2 = rtParts2[0];
                            var n_Tx2 = rtParts2[1];

                            var n_Rx = float.Parse(n_Rx2) - float.Parse(n_Rx1);
                            var n_Tx = float.Parse(n_Tx2) - float.Parse(n_Tx1);

                            // Formatting with F0 rounds the float difference to a whole number
                            // before it is stored, so 500.6 becomes 501.
                            hostUsage.Rx = double.Parse(n_Rx.ToString("F0"));
                            hostUsage.Tx = double.Parse(n_Tx.ToString("F0"));



                            //디스크 사용률 
                            var devName = sshHandler.GetDiskDeviceName();
                            // Disk records are comma-separated, and each holds
                            // device;read;write;busy with decimal values allowed. Every record is
                            // appended to the list shared across hosts.
                            var diskUtilLst = sshHandler.GetDiskUtilization(devName);
                            if (!string.IsNullOrEmpty(diskUtilLst))
                            {
                                var diskParts = diskUtilLst.Split(',').ToList();
                                if (diskParts.Count > 0)
                                {
                                    foreach (var diskInfo in diskParts)
                                    {
                                        var hDisk = new HostDiskUtilization();
                                        hDisk.DeviceName = diskInfo.Split(';')[0];
                                        hDisk.Read = Double.Parse(diskInfo.Split(';')[1]);
                                        hDisk.Write = Double.Parse(diskInfo.Split(';')[2]);
                                        hDisk.BusyRate = Double.Parse(diskInfo.Split(';')[3]);
                                        hDisk.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);
                                        hostDiskUtilizationList.Add(hDisk);
                                    }
                                }
                            }
                            hostUsage.DiskUtilizationList = hostDiskUtilizationList;

                            //HOST Process Detail
                            var procResut = sshHandler.GetCpuDetail();
                            // Process output has one row per line, with columns
                            // user;pid;cpu;mem;program kept as strings. Lines containing COMMAND
                            // (the header) and blank lines, such as the one after a trailing
                            // newline, are skipped. Any other row with fewer than five fields
                            // throws.
                            if (!string.IsNullOrEmpty(procResut))
                            {
                                var procParts = procResut.Split('\n').ToList();
                                hostProcessDetailList.Clear();
                                if (procParts.Count > 0)
                                {
                                    foreach (var proc in procParts)
                                    {
                                        if (proc.Contains("COMMAND") || string.IsNullOrEmpty(proc))
                                        {
                                            continue;
                                        }

                                        var proces = new HostProcessDetail();
                                        proces.User = proc.Split(';')[0];
                                        proces.Pid = proc.Split(';')[1];
                                        proces.CpuUsage = proc.Split(';')[2];
                                        proces.MemUsage = proc.Split(';')[3];
                                        proces.Program = proc.Split(';')[4];
                                        hostProcessDetailList.Add(proces);
                                    }
                                }
                            }
                            hostUsage.hostProcessDetailList = hostProcessDetailList;


                            // Disk-free rows hold filesystem;usage;mount, and the header is
                            // recognized by the word Filesystem. As with processes, the shared
                            // list is cleared first and then refilled from this host's reply.
                            var diskFreeInfo = sshHandler.GetDiskUsage();
                            if (!string.IsNullOrEmpty(diskFreeInfo))
                            {
                                var diskFreeList = diskFreeInfo.Split('\n').ToList();
                                hostDiskFreeList.Clear();
                                if (diskFreeList.Count > 0)
                                {
                                    foreach (var diskFree in diskFreeList)
                                    {
                                        if (diskFree.Contains("Filesystem") || string.IsNullOrEmpty(diskFree))
                                        {
                                            continue;
                                        }

                                        var hostDiskFree = new HostDiskFree();
                                        hostDiskFree.FileSystem = diskFree.Split(';')[0];
                                        hostDiskFree.Usage = diskFree.Split(';')[1];
                                        hostDiskFree.Mounted = diskFree.Split(';')[2];
                                        hostDiskFreeList.Add(hostDiskFree);
                                    }
                                }
                            }
                            hostUsage.DiskFreeList = hostDiskFreeList;


                            //Linux Connection Close
                            sshHandler.Close();
                        }
                        else if (host.Type == "Windows")
                        {
                            // The agent's host-name call doubles as a reachability check. An empty
                            // answer means the agent is not responding, and the whole call fails
                            // with BizException.
                            var windowsHostName = Task.Run(async () => await wAgent.GetHostNameAsync(host.IpAddr)).Result;
                            if (string.IsNullOrEmpty(windowsHostName))
                            {
                                throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");
                            }

                            hostUsage.Type = host.Type;
                            hostUsage.HostName = host.HostName;
                            hostUsage.IpAddr = host.IpAddr;
                            hostUsage.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);

                            // Windows gives one overall CPU figure, stored in Total; User, System
                            // and Wait keep their defaults. Of the load averages only FiveMin is
                            // set, parsed as an integer, as is memory usage.
                            hostUsage.Total = int.Parse(Task.Run(async () => await wAgent.GetCpuUtilizationAsync(host.IpAddr)).Result);

                            var loadAvg = Task.Run(async () => await wAgent.GetLoadAverageAsync(host.IpAddr)).Result;
                            hostUsage.FiveMin = Int32.Parse(loadAvg);

                            var memUs = Task.Run(async () => await wAgent.GetMemoryUtilizationAsync(host.IpAddr)).Result;
                            hostUsage.MemoryUsage = Int32.Parse(memUs);

                            // GetNetworkUtilizationAsync is called twice, once for the rx field
                            // and once for the tx field, so the two values come from separate
                            // agent replies. Both must be integers.
                            hostUsage.Rx = Int32.Parse(Task.Run(async () => await wAgent.GetNetworkUtilizationAsync(host.IpAddr)).Result.Split(';')[0]);
                            hostUsage.Tx = Int32.Parse(Task.Run(async () => await wAgent.GetNetworkUtilizationAsync(host.IpAddr)).Result.Split(';')[1]);

                            // All four disk and process reads are fetched before any parsing. The
                            // device name from the first call is passed to the utilization query.
                            var diskDevName = Task.Run(async () => await wAgent.GetDiskDeviceNameAsync(host.IpAddr)).Result;
                            var diskUtilLst = Task.Run(async () => await wAgent.GetDiskUtilizationAsync(host.IpAddr, diskDevName)).Result;
                            var diskFreeInfo = Task.Run(async () => await wAgent.GetDiskUsageAsync(host.IpAddr)).Result;
                            var procResut = Task.Run(async () => await wAgent.GetCpuDetailAsync(host.IpAddr)).Result;

                            if (!string.IsNullOrEmpty(diskUtilLst))
                            {
                                var diskParts = diskUtilLst.Split(',').ToList();
                                if (diskParts.Count > 0)
                                {
                                    foreach (var diskInfo in diskParts)
                                    {
                                        var hDisk = new HostDiskUtilization();
                                        hDisk.DeviceName = diskInfo.Split(';')[0];
                                        // Unlike the Linux path, read and write must be integers
                                        // here; only the busy rate may be fractional.
                                        hDisk.Read = Int32.Parse(diskInfo.Split(';')[1]);
                                        hDisk.Write = Int32.Parse(diskInfo.Split(';')[2]);
                                        hDisk.BusyRate = Double.Parse(diskInfo.Split(';')[3]);
                                        hDisk.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);
                                        hostDiskUtilizationList.Add(hDisk);
                                    }
                                }
                            }
                            hostUsage.DiskUtilizationList = hostDiskUtilizationList;


                            if (!string.IsNullOrEmpty(diskFreeInfo))
                            {
                                var diskFreeList = diskFreeInfo.Split('\n').ToList();
                                hostDiskFreeList.Clear();
                                if (diskFreeList.Count > 0)
                                {
                                    foreach (var diskFree in diskFreeList)
                                    {
                                        // On Windows the disk header is recognized by DeviceID.
                                        // Any data line that contains that word is skipped too.
                                        if (diskFree.Contains("DeviceID") || string.IsNullOrEmpty(diskFree))
                                        {
                                            continue;
                                        }

                                        var hostDiskFree = new HostDiskFree();
                                        hostDiskFree.FileSystem = diskFree.Split(';')[0];
                                        hostDiskFree.Usage = diskFree.Split(';')[1];
                                        hostDiskFree.Mounted = diskFree.Split(';')[2];
                                        hostDiskFreeList.Add(hostDiskFree);
                                    }
                                }
                            }
                            hostUsage.DiskFreeList = hostDiskFreeList;

                            //HOST Process Detail
                            if (!string.IsNullOrEmpty(procResut))
                            {
                                var procParts = procResut.Split('\n').ToList();
                                hostProcessDetailList.Clear();
                                if (procParts.Count > 0)
                                {
                                    foreach (var proc in procParts)
                                    {
                                        // The Windows process header is recognized by the word
                                        // Name. Any data row that contains Name anywhere is
                                        // dropped as well.
                                        if (proc.Contains("Name") || string.IsNullOrEmpty(proc))
                                        {
                                            continue;
                                        }

                                        var proces = new HostProcessDetail();
                                        proces.User = proc.Split(';')[0];
                                        proces.Pid = proc.Split(';')[1];
                                        proces.CpuUsage = proc.Split(';')[2];
                                        proces.MemUsage = proc.Split(';')[3];
                                        proces.Program = proc.Split(';')[4];
                                        hostProcessDetailList.Add(proces);
                                    }
                                }
                            }
                            hostUsage.hostProcessDetailList = hostProcessDetailList;


                        }

                        //---> Web Service StatusCode Detail 

                        //Apache
                        if (host.ServiceList.Contains("apache"))
                        {
                            // Only one service is probed per host. ServiceList is tested by
                            // substring in the order apache, nginx, mysql, postgresql, tibero,
                            // oracle, and the first match wins. A ServiceList naming both nginx
                            // and mysql therefore gets only the nginx probe.
                            if (host.Type == "Linux")
                            {
                                var apacheStatusCode = sshHandler.GetApacheStatus(host.ServicePort);

                                // A reply without ReqPerSec counts as missing status. The error is
                                // logged, and break leaves the host loop, so this host and every
                                // later host are left out of the returned list without any
                                // exception.
                                if (!apacheStatusCode.Contains("ReqPerSec"))
                                {
                                    _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                // The status is stored as indented JSON of a Tuple. Json.NET
                                // writes it as Item1, a title such as [apache STATISTICS], and
                                // Item2, the raw reply text.
                                var statTitle = "[" + host.ServiceList + " STATISTICS]";
                                Tuple<string, string> retTuple = new Tuple<string, string>(statTitle, apacheStatusCode);
                                var groupstring = JsonConvert.SerializeObject(retTuple, Formatting.Indented);
                                hostUsage.ServiceListStatus = groupstring;
                            } 
                            else if (host.Type == "Windows")
                            {
                                var apacheStatusCode = wAgent.GetNginxStatus(host.IpAddr);

                                if (!apacheStatusCode.Contains("ReqPerSec"))
                                {
                                    _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                var statTitle = "[" + host.ServiceList + " STATISTICS]";
                                Tuple<string, string> retTuple = new Tuple<string, string>(statTitle, apacheStatusCode);
                                var groupstring = JsonConvert.SerializeObject(retTuple, Formatting.Indented);
                                hostUsage.ServiceListStatus = groupstring;
                            }
                        }
                        else if (host.ServiceList.Contains("nginx"))
                        {
                            if (host.Type == "Linux")
                            {
                                var nginxStatusCode = sshHandler.GetNginxStatus(host.ServicePort);
                                // An nginx reply must contain Active connections; otherwise the
                                // same log-and-break ends the host loop.
                                if (!nginxStatusCode.Contains("Active connections"))
                                {
                                    _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                var statTitle = "[" + host.ServiceList + " STATISTICS]";
                                Tuple<string, string> retTuple = new Tuple<string, string>(statTitle, nginxStatusCode);
                                var groupstring = JsonConvert.SerializeObject(retTuple, Formatting.Indented);
                                hostUsage.ServiceListStatus = groupstring;
                            }
                            else if (host.Type == "Windows")
                            {
                                var nginxStatusCode = wAgent.GetNginxStatus(host.IpAddr);
                                if (!nginxStatusCode.Contains("Active connections"))
                                {
                                    _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                var statTitle = "[" + host.ServiceList + " STATISTICS]";
                                Tuple<string, string> retTuple = new Tuple<string, string>(statTitle, nginxStatusCode);
                                var groupstring = JsonConvert.SerializeObject(retTuple, Formatting.Indented);
                                hostUsage.ServiceListStatus = groupstring;
                            }
                        }

                        //DB Session 모니터링 

                        //mariadb, mysqld
                        else if (host.ServiceList.Contains("mysql"))
                        {
                            // Two global-status samples are taken over two separate connections
                            // with a one-millisecond pause between them. Queries per second and
                            // cache hit ratio come from the differences between the samples.
                            var version = string.Empty;
                            // The connection string always targets port 3306 on the host address,
                            // not host.Port, and uses the host's database credentials.
                            var conString = $"server={host.IpAddr};port=3306;Charset=utf8;ssl-mode=Preferred;user={host.DbUserName};password={host.DbPassword}";
                            using (var dbConn = new MySqlDbConnectForQuartz(conString))
                            {
                                // The server version is read first and passed to the status,
                                // process-list and statement queries that follow.
                                version = Task.Run(async () => await dbConn.GetMySqlVersionAsync()).Result;
                                var metric = Task.Run(async () => await dbConn.GetMySqlGlobalStatusAsync(version)).Result;
                                mysqlQuestion = float.Parse(metric.Question);
                                mysqlMaxConnections = int.Parse(metric.MaxConnections);
                                mysqlThreadsConnected = int.Parse(metric.ThreadsConnected);
                                mysqlLockHolderCount = int.Parse(metric.LockHolderCount);
                                mysqlStartTimeDiff = int.Parse(metric.UpTime);

                                mysqlIBrequests = float.Parse(metric.Innodb_buffer_pool_read_requests);
                                mysqlIBReads = float.Parse(metric.Innodb_buffer_pool_reads);
                            }

                            Thread.Sleep(1);

                            using (var dbConn = new MySqlDbConnectForQuartz(conString))
                            {
                                var statTitle = "[" + host.ServiceList + " STATISTICS]";

                                version = Task.Run(async () => await dbConn.GetMySqlVersionAsync()).Result;
                                var metric = Task.Run(async () => await dbConn.GetMySqlGlobalStatusAsync(version)).Result;

                                mysqlQuestionDiff = float.Parse(metric.Question) - mysqlQuestion;
                                mysqlMaxConnections = int.Parse(metric.MaxConnections);
                                mysqlThreadsConnected = int.Parse(metric.ThreadsConnected);
                                mysqlLockHolderCount = int.Parse(metric.LockHolderCount);

                                // The uptime delta is the divisor for queries per second. If both
                                // samples report the same uptime the delta would be zero, so 1 is
                                // used instead. Example: Question 1000 then 1050 with equal
                                // uptimes gives 50 / 1 = 50 queries per second.
                                mysqlTimeDiff = (int.Parse(metric.UpTime) - mysqlStartTimeDiff) == 0 ? 1 : (int.Parse(metric.UpTime) - mysqlStartTimeDiff);

                                mysqlIBPDiff = float.Parse(metric.Innodb_buffer_pool_read_requests) - mysqlIBrequests;
                                mysqlIBPReadDiff = float.Parse(metric.Innodb_buffer_pool_reads) - mysqlIBReads;

                                var procList = Task.Run(async () => await dbConn.GetMySqlProcessListAsync(version)).Result;
                                // The System value in the first row of the time-zone query picks
                                // the offset below. An empty result throws.
                                var mqlTimezone = Task.Run(async () => await dbConn.GetMySqlTimeZoneListAsync()).Result[0].System;


                                // startTime1 is 30 seconds ago in UTC. endTime1 is now in UTC,
                                // shifted by a fixed number of hours only for the five listed
                                // abbreviations. At 12:00:00 UTC with KST, the window passed is
                                // 11:59:30 to 21:00:00. Any other zone leaves both ends in UTC.
                                DateTime startTime = DateTime.Now;
                                startTime = startTime.AddSeconds(-30);
                                DateTime startTime1 = startTime.ToUniversalTime();

                                DateTime endDate = System.Convert.ToDateTime(DateTime.Now);
                                DateTime endTime1 = endDate.ToUniversalTime();
                                switch (mqlTimezone)
                                {
                                    case "CAT":
                                        endTime1 = endTime1.AddHours(2);
                                        break;
                                    case "EDT":
                                        endTime1 = endTime1.AddHours(-4);
                                        break;
                                    case "EST":
                                        endTime1 = endTime1.AddHours(-5);
                                        break;
                                    case "PST":
                                        endTime1 = endTime1.AddHours(-8);
                                        break;
                                    case "KST":
                                        endTime1 = endTime1.AddHours(9);
                                        break;
                                }

                                //30초간 SQL 수행이력 갯수 확인
                                var sqlHist = Task.Run(async () => await dbConn.GetEventStatementSummaryByDigestAsync(version, string.Format("{0:yyyy-MM-dd HH:mm:ss}", startTime1), string.Format("{0:yyyy-MM-dd HH:mm:ss}", endTime1))).Result;

                                //Active History Query
                                var topActHist = Task.Run(async () => await dbConn.GetEventStatementsHistoryAsync()).Result;

                                var dbusageSummary = new DbUsageSummary();
                                // If the quotient comes out negative, 0 is stored instead.
                                dbusageSummary.QueryPerSecond = (mysqlQuestionDiff / mysqlTimeDiff) < 0 ? 0 : (mysqlQuestionDiff / mysqlTimeDiff);
                                dbusageSummary.ActiveConnection = mysqlThreadsConnected;
                                dbusageSummary.MaxConnection = mysqlMaxConnections;
                                dbusageSummary.LockHolderCount = mysqlLockHolderCount;
                                // Cache hit ratio is 100 minus the percentage of new buffer pool
                                // requests that needed a disk read. The request delta is forced to
                                // 1 when it is zero. Example: 200 new requests and 10 new reads
                                // give 100 - 1000 / 200 = 95.
                                var cacheHitDiff = mysqlIBPDiff == 0 ? 1 : mysqlIBPDiff;
                                dbusageSummary.CacheHitRatio = 100 - ((100 * mysqlIBPReadDiff) / cacheHitDiff);
                                hostUsage.DbUsageSummary = dbusageSummary;


                                // Both session payloads are serialized to indented JSON and then
                                // Base64-encoded. The history here is the 30-second digest
                                // summary.
                                hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(procList, Formatting.Indented));
                                hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(sqlHist, Formatting.Indented));

                            }
                        }
                        else if (host.ServiceList.Contains("postgresql"))
                        {
                            // PostgreSQL connects with host.Port and a named database. Its rates
                            // come already computed from a single metric query, not from two
                            // samples.
                            using (var dbConn = new PgSqlDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))
                            {

                                var statTitle = "[" + host.ServiceList + " STATISTICS]";

                                var metric = Task.Run(async () => await dbConn.GetPgSqlMetricAsync()).Result;

                                // Session 상태
                                var actSessHist = Task.Run(async () => await dbConn.GetPgSqlStatActivityListAsync()).Result;

                                //Active History Query
                                var topActHist = Task.Run(async () => await dbConn.GetPgStatStatementHistoryAsync()).Result;

                                var dbusageSummary = new DbUsageSummary();

                                mysqlMaxConnections = int.Parse(metric.MaxConnections);

                                dbusageSummary.QueryPerSecond = float.Parse(metric.Throughput);
                                dbusageSummary.ActiveConnection = int.Parse(metric.Connections);
                                dbusageSummary.MaxConnection = mysqlMaxConnections;
                                dbusageSummary.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                                dbusageSummary.IndexHitRatio = float.Parse(metric.IndexHitRatio);
                                // LockHolderCount is filled from DeadLockCreationRate parsed as an
                                // integer, so a fractional value throws FormatException.
                                dbusageSummary.LockHolderCount = int.Parse(metric.DeadLockCreationRate);

                                hostUsage.DbUsageSummary = dbusageSummary;


                                hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(actSessHist, Formatting.Indented));
                                hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(topActHist, Formatting.Indented));

                            }
                        }
                        else if (host.ServiceList.Contains("tibero"))
                        {
                            // Tibero follows the PostgreSQL pattern with one metric query. It also
                            // fills the library cache ratio, and lock holders come from
                            // LockHolderCount.
                            using (var dbConn = new TiberoDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))
                            {
                                var statTitle = "[" + host.ServiceList + " STATISTICS]";

                                var metric = Task.Run(async () => await dbConn.GetTiberoMetricAsync()).Result;

                                // Session 상태
                                var actSess = Task.Run(async () => await dbConn.GetTiberoActiveSessionListAsync()).Result;

                                // Active Session History
                                var actSessHist = Task.Run(async () => await dbConn.GetTiberoActiveSessionHistoryAsync()).Result;

                                var dbusageSummary = new DbUsageSummary();

                                mysqlMaxConnections = int.Parse(metric.MaxConnections);

                                dbusageSummary.QueryPerSecond = float.Parse(metric.Throughput);
                                dbusageSummary.ActiveConnection = int.Parse(metric.Connections);
                                dbusageSummary.MaxConnection = mysqlMaxConnections;
                                dbusageSummary.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                                dbusageSummary.libraryHitRatio = float.Parse(metric.SQLLibraryCache);
                                dbusageSummary.LockHolderCount = int.Parse(metric.LockHolderCount);

                                hostUsage.DbUsageSummary = dbusageSummary;

                                hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(actSess, Formatting.Indented));
                                hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(actSessHist, Formatting.Indented));

                            }
                        }
                        else if (host.ServiceList.Contains("oracle"))
                        {
                            // Oracle connects on ServicePort rather than Port. Its helpers are
                            // synchronous, so each is queued to a pool thread and waited on.
                            using (var dbConn = new OracleDbConnectForQuartz(host.IpAddr, host.ServicePort, host.DbUserName, host.DbPassword, host.DbName))
                            {
                                var statTitle = "[" + host.ServiceList + " STATISTICS]";

                                var orclMetric = Task.Run(() => dbConn.GetOracleMetric()).Result;

                                // Session 상태
                                var actSess = Task.Run(() => dbConn.GetOracleActiveSessionList()).Result;

                                // Active Session History
                                var actSessHist = Task.Run(() => dbConn.GetOracleActiveSessionHistory()).Result;

                                var dbusageSummary = new DbUsageSummary();

                                mysqlMaxConnections = int.Parse(orclMetric.MaxConnections);

                                dbusageSummary.QueryPerSecond = float.Parse(orclMetric.Throughput);
                                dbusageSummary.ActiveConnection = int.Parse(orclMetric.Connections);
                                dbusageSummary.MaxConnection = mysqlMaxConnections;
                                dbusageSummary.CacheHitRatio = float.Parse(orclMetric.CacheHitRatio);
                                dbusageSummary.SessionLogicalRead = float.Parse(orclMetric.SessionLogicalRead);
                                dbusageSummary.LockHolderCount = int.Parse(orclMetric.LockHolderCount);

                                // IOPS and bytes per second are set only on the Oracle path. Other
                                // databases leave them at their defaults.
                                dbusageSummary.Iops = float.Parse(orclMetric.Iops);
                                dbusageSummary.BytesPerSecond = float.Parse(orclMetric.BytesPerSecond);

                                hostUsage.DbUsageSummary = dbusageSummary;


                                hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(actSess, Formatting.Indented));
                                // The Oracle history is stored as plain indented JSON, while
                                // ActiveSession is Base64-encoded.
                                hostUsage.ActiveSessionDetail.ActiveSessionHistory = JsonConvert.SerializeObject(actSessHist, Formatting.Indented);
                            }
                        }

                    }
                }
                else if (host.Type == "RDS for MySQL")
                {
                    // RDS for MySQL is reached only over the database, with no OS metrics. It
                    // repeats the two-sample MySQL calculation, again on port 3306.
                    var version = string.Empty;
                    var conString = $"server={host.IpAddr};port=3306;Charset=utf8;ssl-mode=Preferred;user={host.DbUserName};password={host.DbPassword}";

                    using (var dbConn = new MySqlDbConnectForQuartz(conString))
                    {
                        version = Task.Run(async () => await dbConn.GetMySqlVersionAsync()).Result;
                        var metric = Task.Run(async () => await dbConn.GetMySqlGlobalStatusAsync(version)).Result;
                        mysqlQuestion = float.Parse(metric.Question);
                        mysqlMaxConnections = int.Parse(metric.MaxConnections);
                        mysqlThreadsConnected = int.Parse(metric.ThreadsConnected);
                        mysqlLockHolderCount = int.Parse(metric.LockHolderCount);
                        mysqlStartTimeDiff = int.Parse(metric.UpTime);

                        mysqlIBrequests = float.Parse(metric.Innodb_buffer_pool_read_requests);
                        mysqlIBReads = float.Parse(metric.Innodb_buffer_pool_reads);
                    }

                    Thread.Sleep(1);

                    using (var dbConn = new MySqlDbConnectForQuartz(conString))
                    {
                        var statTitle = "[" + host.ServiceList + " STATISTICS]";


                        version = Task.Run(async () => await dbConn.GetMySqlVersionAsync()).Result;
                        var metric = Task.Run(async () => await dbConn.GetMySqlGlobalStatusAsync(version)).Result;

                        mysqlQuestionDiff = float.Parse(metric.Question) - mysqlQuestion;
                        mysqlMaxConnections = int.Parse(metric.MaxConnections);
                        mysqlThreadsConnected = int.Parse(metric.ThreadsConnected);
                        mysqlLockHolderCount = int.Parse(metric.LockHolderCount);

                        // Same zero-uptime guard as the on-host MySQL path: equal uptimes give a
                        // divisor of 1.
                        mysqlTimeDiff = (int.Parse(metric.UpTime) - mysqlStartTimeDiff) == 0 ? 1 : (int.Parse(metric.UpTime) - mysqlStartTimeDiff);

                        mysqlIBPDiff = float.Parse(metric.Innodb_buffer_pool_read_requests) - mysqlIBrequests;
                        mysqlIBPReadDiff = float.Parse(metric.Innodb_buffer_pool_reads) - mysqlIBReads;


                        var procList = Task.Run(async () => await dbConn.GetMySqlProcessListAsync(version)).Result;
                        var mqlTimezone = Task.Run(async () => await dbConn.GetMySqlTimeZoneListAsync()).Result[0].System;

                        DateTime startTime = DateTime.Now;
                        startTime = startTime.AddSeconds(-30);
                        DateTime startTime1 = startTime.ToUniversalTime();

                        DateTime endDate = System.Convert.ToDateTime(DateTime.Now);
                        DateTime endTime1 = endDate.ToUniversalTime();
                        // Same fixed-offset shift of the window's end for CAT, EDT, EST, PST and
                        // KST; other zones stay in UTC.
                        switch (mqlTimezone)
                        {
                            case "CAT":
                                endTime1 = endTime1.AddHours(2);
                                break;
                            case "EDT":
                                endTime1 = endTime1.AddHours(-4);
                                break;
                            case "EST":
                                endTime1 = endTime1.AddHours(-5);
                                break;
                            case "PST":
                                endTime1 = endTime1.AddHours(-8);
                                break;
                            case "KST":
                                endTime1 = endTime1.AddHours(9);
                                break;
                        }

                        //30초간 SQL 수행이력 갯수 확인
                        var sqlHist = Task.Run(async () => await dbConn.GetEventStatementSummaryByDigestAsync(version, string.Format("{0:yyyy-MM-dd HH:mm:ss}", startTime1), string.Format("{0:yyyy-MM-dd HH:mm:ss}", endTime1))).Result;

                        //Active History Query
                        var topActHist = Task.Run(async () => await dbConn.GetEventStatementsHistoryAsync()).Result;

                        var dbusageSummary = new DbUsageSummary();
                        dbusageSummary.QueryPerSecond = (mysqlQuestionDiff / mysqlTimeDiff) < 0 ? 0 : (mysqlQuestionDiff / mysqlTimeDiff);
                        dbusageSummary.ActiveConnection = mysqlThreadsConnected;
                        dbusageSummary.MaxConnection = mysqlMaxConnections;
                        // Same cache-ratio formula, with a request delta of zero forced to 1.
                        var cacheHitDiff = mysqlIBPDiff == 0 ? 1 : mysqlIBPDiff;
                        dbusageSummary.CacheHitRatio = 100 - ((100 * mysqlIBPReadDiff) / cacheHitDiff);
                        dbusageSummary.LockHolderCount = mysqlLockHolderCount;

                        hostUsage.DbUsageSummary = dbusageSummary;


                        hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(procList, Formatting.Indented));
                        hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(sqlHist, Formatting.Indented));

                    }

                }
                else if (host.Type == "RDS for PostgreSQL")
                {
                    // RDS for PostgreSQL repeats the PostgreSQL probe, with the same single metric
                    // query and Base64 payloads, and collects no OS metrics.
                    using (var dbConn = new PgSqlDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))
                    {

                        var statTitle = "[" + host.ServiceList + " STATISTICS]";

                        var metric = Task.Run(async () => await dbConn.GetPgSqlMetricAsync()).Result;

                        // Session 상태
                        var actSessHist = Task.Run(async () => await dbConn.GetPgSqlStatActivityListAsync()).Result;

                        //Active History Query
                        var topActHist = Task.Run(async () => await dbConn.GetPgStatStatementHistoryAsync()).Result;

                        var dbusageSummary = new DbUsageSummary();

                        mysqlMaxConnections = int.Parse(metric.MaxConnections);

                        dbusageSummary.QueryPerSecond = float.Parse(metric.Throughput);
                        dbusageSummary.ActiveConnection = int.Parse(metric.Connections);
                        dbusageSummary.MaxConnection = mysqlMaxConnections;
                        dbusageSummary.CacheHitRatio = float.Parse(metric.CacheHitRatio);
                        dbusageSummary.IndexHitRatio = float.Parse(metric.IndexHitRatio);
                        dbusageSummary.LockHolderCount = int.Parse(metric.DeadLockCreationRate);

                        hostUsage.DbUsageSummary = dbusageSummary;


                        hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(actSessHist, Formatting.Indented));
                        hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(topActHist, Formatting.Indented));

                    }
                }


                // Reached only when the loop body finishes for this host without a break or an
                // exception.
                retHostUsageList.Add(hostUsage);

            }

        }
        catch (Exception ex)
        {
            // Because ?? binds more loosely than +, the stack trace is logged only when there is
            // no inner exception. When there is one, only the inner message is written.
            _logger.LogError("GetRealTimeHostUsageDetail Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            // throw; rethrows the same exception with its stack intact, so the caller sees the
            // AggregateException or BizException and never a partial list.
            throw;
        }
        return retHostUsageList;
    }
}
