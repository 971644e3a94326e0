/*
 * Collects a point-in-time snapshot of web server load (Apache or nginx) from monitored hosts,
 * either for one project database or for every active project listed in the system database. Both
 * methods read a project's tool setting and host list, do nothing unless monitoring is set to SSH,
 * then reach each host by SSH (Linux) or through WindowsAgent, fetch its status text and parse
 * "key: value" lines into one WebUsageSummary per host. The parsing is written out four times per
 * method, once for each server and platform pair, and the copies must stay in step. Any exception
 * inside either method ends the scan, is logged, and the list gathered so far is returned, so
 * callers get partial results instead of an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using global::Backend.Helpers;
using global::Backend.Helpers.Exceptions;
using global::Backend.Helpers.Integration;
using global::Backend.Helpers.Quartz;
using global::Backend.Models.SystemDTO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Backend.Repositories
{
    /// <summary>
    /// SystemRepository
    /// </summary>
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// GetRealTimeWebUsageSummary
        /// </summary>
        public List<WebUsageSummary> GetRealTimeWebUsageSummary(string connectionString, string projectName)
        {
            // Returned even after a failure, holding the summaries of every host parsed before the
            // error.
            var webUsageSummaryList = new List<WebUsageSummary>();
            
            // Connection failures thrown as BizException, blocking-call failures and any int,
            // float or double parse error all land in the single catch below, which stops the scan
            // for every remaining host.
            try
            {
                // Blocks on the async host query through Task.Run; a failure there arrives as an
                // AggregateException, whose inner message is what the catch logs.
                var hostList = Task.Run(async () => await GetHostListAsync(connectionString)).Result;

                var toolSetting = GetToolSetting(connectionString);
                
                // Only SSH-mode monitoring is served: any other Monitoring value, or an empty host
                // list, returns the empty list without contacting a server.
                if (toolSetting.Monitoring != "SSH" || hostList.Count == 0) return webUsageSummaryList;

                // At most one summary is added per host; hosts whose ServiceList is neither
                // "apache" nor "nginx" are passed over without a log entry.
                foreach (var host in hostList)
                {
                    // ServiceList is compared as a whole string, so a value that names several
                    // services or differs in case matches neither branch.
                    if (host.ServiceList == "apache")
                    {
                        var webUsageSummary = new WebUsageSummary();
                        
                        // Apache hosts must be typed exactly "Linux" or "Windows"; any other Type
                        // gets no summary and no log entry.
                        if (host.Type == "Linux")
                        {
                            // SSH connection
                            using var handler = new SshHandler();

                            // The handler declared above is disposed when the Linux block ends,
                            // including when break or an exception leaves it. With no key file,
                            // login uses the password and an empty key path.
                            if (string.IsNullOrEmpty(host.KeyFile))
                            {
                                var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);

                                // A failed login throws rather than skipping the host, so one
                                // unreachable server ends the whole scan through the catch.
                                if (connectResult == false)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }
                            }
                            else
                            {
                                // Only the file name of a stored key path is kept:
                                // "C:\keys\id_rsa" splits on backslashes to "id_rsa"; a name
                                // without backslashes is used unchanged.
                                var fileName = host.KeyFile;
                                if (fileName.Contains("\\"))
                                {
                                    var fnameArr = fileName.Split('\\');
                                    fileName = fnameArr[fnameArr.Length - 1];
                                }

                                var filePath = string.IsNullOrEmpty(host.KeyFile) ? "N/A"
                                        : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName, fileName);

                                // The password is passed alongside the key path; a false result
                                // throws as in the password-only case.
                                var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, filePath);

                                if (connectResult == false)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }
                            }

                            // Fetches the Apache status text over the open SSH session, using the
                            // host's service port.
                            var dataResult = handler.GetApacheStatus(host.ServicePort);

                            // Text lacking "ReqPerSec" counts as no status; break leaves the host
                            // loop, not just this host, so later hosts get no summary and the list
                            // so far is returned.
                            if (!dataResult.Contains("ReqPerSec"))
                            {
                                _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                break;
                            }

                            // parsing
                            var dataResultArr = dataResult.Split('\n').ToList();

                            // string.Split always returns at least one element, so this check
                            // passes for any status text that reached this point.
                            if (dataResultArr.Count > 0)
                            {
                                // Worker counts are summed over matching lines rather than
                                // overwritten, so two "BusyWorkers: 3" lines give 6.
                                var busyWorkTotal = 0;
                                var idleWorkTotal = 0;

                                // Keys are found by substring, and the value is the text after the
                                // first colon, trimmed; lines with no known key are ignored.
                                foreach (var singleWord in dataResultArr)
                                {
                                    // Lines without a colon, such as the empty element left by a
                                    // trailing newline, are skipped before any parsing.
                                    if (!singleWord.Contains(":")) continue;

                                    // The else-if order decides a line holding more than one key:
                                    // the first key tested wins. Example: "ReqPerSec: 12" sets
                                    // RequestPerSecond to 12, "ConnsTotal: 5" sets ConnectionTotal
                                    // to 5; a value that does not parse throws and ends the scan.
                                    if (singleWord.Contains("ReqPerSec"))
                                        webUsageSummary.RequestPerSecond = float.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("IdleWorkers"))
                                        idleWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("BusyWorkers"))
                                        busyWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("BytesPerSec"))
                                        webUsageSummary.BytePerSecond = double.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("ConnsTotal"))
                                        webUsageSummary.ConnectionTotal = int.Parse(singleWord.Split(':')[1].Trim());
                                }

                                // ExecDate holds only local wall-clock time in 24-hour form, for
                                // example "14:05:09", with no date part.
                                webUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                webUsageSummary.Type = host.Type;
                                webUsageSummary.HostName = host.HostName;
                                webUsageSummary.IpAddr = host.IpAddr;
                                webUsageSummary.IdleWorker = idleWorkTotal;
                                webUsageSummary.BusyWorker = busyWorkTotal;
                                // Added only after every line parsed, so a host whose output
                                // throws mid-parse contributes nothing.
                                webUsageSummaryList.Add(webUsageSummary);
                            }
                        }
                        else if (host.Type == "Windows")
                        {
                            // Windows hosts are queried through WindowsAgent with no login step;
                            // this Apache query takes the host address, while the nginx query
                            // further down takes the service port.
                            WindowsAgent cmd = new WindowsAgent();
                            var dataResult = cmd.GetApacheStatus(host.IpAddr);

                            // Same presence check and whole-loop exit as the Linux branch.
                            if (!dataResult.Contains("ReqPerSec"))
                            {
                                _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                break;
                            }

                            // parsing
                            var dataResultArr = dataResult.Split('\n').ToList();

                            // Mirrors the Linux parse key for key; a change to either should be
                            // copied here and to the two Apache copies in
                            // GetRealTimeWebUsageSummaryAll.
                            if (dataResultArr.Count > 0)
                            {
                                var busyWorkTotal = 0;
                                var idleWorkTotal = 0;

                                foreach (var singleWord in dataResultArr)
                                {
                                    if (!singleWord.Contains(":")) continue;

                                    if (singleWord.Contains("ReqPerSec"))
                                        webUsageSummary.RequestPerSecond = float.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("IdleWorkers"))
                                        idleWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("BusyWorkers"))
                                        busyWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("BytesPerSec"))
                                        webUsageSummary.BytePerSecond = double.Parse(singleWord.Split(':')[1].Trim());
                                    else if (singleWord.Contains("ConnsTotal"))
                                        webUsageSummary.ConnectionTotal = int.Parse(singleWord.Split(':')[1].Trim());
                                }

                                // Same stamping as on Linux: time of day, host identity and the
                                // summed worker counts.
                                webUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                webUsageSummary.Type = host.Type;
                                webUsageSummary.HostName = host.HostName;
                                webUsageSummary.IpAddr = host.IpAddr;
                                webUsageSummary.IdleWorker = idleWorkTotal;
                                webUsageSummary.BusyWorker = busyWorkTotal;
                                webUsageSummaryList.Add(webUsageSummary);
                            }
                        }
                    }
                    else if (host.ServiceList == "nginx")
                    {
                        // Per-host state, all reset for every host: nginxNewNum is the request
                        // count just read, nginxRealalNum the first count seen, and reasList holds
                        // one difference per "Active connection" line.
                        float nginxNewNum = 0;
                        float nginxRealalNum = 0;
                        List<string> reasList = new List<string>();

                        // Any non-Linux nginx host falls to the else branch below, whatever its
                        // Type, unlike Apache, which requires "Windows".
                        var nginxWebUsageSummary = new WebUsageSummary();
                        if (host.Type == "Linux")
                        {
                            // SSH connection
                            using var handler = new SshHandler();
                            // Same login sequence as the Apache branch: password only when KeyFile
                            // is empty, otherwise a key from the project's attachment folder.
                            if (string.IsNullOrEmpty(host.KeyFile))
                            {
                                var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);

                                if (connectResult == false)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }
                            }
                            else
                            {
                                // Keeps only the last backslash-separated segment of the stored
                                // key path.
                                var fileName = host.KeyFile;
                                if (fileName.Contains("\\"))
                                {
                                    var fnameArr = fileName.Split('\\');
                                    fileName = fnameArr[fnameArr.Length - 1];
                                }

                                var filePath = string.IsNullOrEmpty(host.KeyFile) ? "N/A"
                                        : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName, fileName);

                                // A false result throws and ends the scan.
                                var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, filePath);

                                if (connectResult == false)
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                }
                            }

                            // Fetches the nginx status text over SSH from the host's service port.
                            var dataResult = handler.GetNginxStatus(host.ServicePort);

                            // Text lacking "Active connections" counts as no status, and break
                            // ends the whole host loop.
                            if (!dataResult.Contains("Active connections"))
                            {
                                _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                break;
                            }

                            // parsing
                            var dataResultArr = dataResult.Split('\n').ToList();

                            // Always true for non-null text, as Split returns at least one
                            // element.
                            if (dataResultArr.Count > 0)
                            {
                                // An indexed loop is used because the request count is read from
                                // the line two below the matched one.
                                for (var i = 0; i < dataResultArr.Count; i++)
                                {
                                    if (!dataResultArr[i].Contains(":")) continue;

                                    // The value after the colon becomes BusyWorker: "Active
                                    // connections: 7 " gives 7.
                                    if (dataResultArr[i].Contains("Active connection"))
                                    {
                                        nginxWebUsageSummary.BusyWorker = int.Parse(dataResultArr[i].Split(':')[1].Trim());

                                        // Reads the line two below and takes element 3 of a
                                        // single-space split: " 10 10 20 " splits into "", "10",
                                        // "10", "20", "", so 20 is read. Output that is too short
                                        // or differently spaced throws and ends the scan.
                                        nginxNewNum = int.Parse(dataResultArr[i + 2].Split(' ')[3].Trim());
                                        // The first match sets the baseline, so its recorded
                                        // difference is 0 and RequestPerSecond is left unset; only
                                        // a later match in the same output sets it.
                                        if (reasList.Count == 0)
                                        {
                                            nginxRealalNum = nginxNewNum;
                                            reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                        }
                                        else
                                        {
                                            reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                            // Growth since the baseline divided by 15: a baseline
                                            // of 1000 and a later count of 1150 give 150 / 15 =
                                            // 10. Both operands are float, so the result keeps
                                            // fractions.
                                            nginxWebUsageSummary.RequestPerSecond = (nginxNewNum - nginxRealalNum) / 15;
                                        }
                                    }
                                    else if (dataResultArr[i].Contains("Reading"))
                                    {
                                        // Takes the number after the second colon: "Reading: 0
                                        // Writing: 1 Waiting: 2" splits on ':' into "Reading", " 0
                                        // Writing", " 1 Waiting", " 2"; element 2 split on spaces
                                        // gives "", "1", "Waiting", so 1 is stored.
                                        nginxWebUsageSummary.IdleWorker = int.Parse(dataResultArr[i].Split(':')[2].Split(' ')[1]);
                                    }
                                }

                                // nginx summaries leave BytePerSecond and ConnectionTotal at their
                                // defaults.
                                nginxWebUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                nginxWebUsageSummary.Type = host.Type;
                                nginxWebUsageSummary.HostName = host.HostName;
                                nginxWebUsageSummary.IpAddr = host.IpAddr;

                                webUsageSummaryList.Add(nginxWebUsageSummary);
                            }
                        }
                        else
                        {
                            // The Windows agent is given the service port, not the address as in
                            // the Apache case.
                            WindowsAgent cmd = new WindowsAgent();
                            var dataResult = cmd.GetNginxStatus(host.ServicePort);

                            // Same presence check and whole-loop exit as the Linux nginx branch.
                            if (!dataResult.Contains("Active connections"))
                            {
                                _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                break;
                            }

                            // parsing
                            var dataResultArr = dataResult.Split('\n').ToList();

                            // Mirrors the Linux nginx parse; keep the two, and the copies in
                            // GetRealTimeWebUsageSummaryAll, in step.
                            if(dataResultArr.Count > 0)
                            {
                                for(var i=0; i < dataResultArr.Count; i++)
                                {
                                    if (!dataResultArr[i].Contains(":")) continue;

                                    if (dataResultArr[i].Contains("Active connection"))
                                    {
                                        nginxWebUsageSummary.BusyWorker = int.Parse(dataResultArr[i].Split(':')[1].Trim());
                                         
                                        // Same fixed offsets as on Linux: two lines down, element
                                        // 3 of a single-space split.
                                        nginxNewNum = int.Parse(dataResultArr[i + 2].Split(' ')[3].Trim()); 
                                        if (reasList.Count == 0)
                                        {
                                            nginxRealalNum = nginxNewNum;
                                            reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                        }
                                        else
                                        {
                                            reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                            // Same baseline-difference-over-15 rule; with a single
                                            // "Active connection" line it is never reached.
                                            nginxWebUsageSummary.RequestPerSecond = ((nginxNewNum - nginxRealalNum) / 15);
                                        }
                                    }
                                    else if (dataResultArr[i].Contains("Reading"))
                                    {
                                        // Same second-colon extraction as the Linux branch.
                                        nginxWebUsageSummary.IdleWorker = int.Parse(dataResultArr[i].Split(':')[2].Split(' ')[1]);
                                    }
                                }

                                nginxWebUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                nginxWebUsageSummary.Type = host.Type;
                                nginxWebUsageSummary.HostName = host.HostName;
                                nginxWebUsageSummary.IpAddr = host.IpAddr;

                                // One nginx summary per host, added only if every line parsed.
                                webUsageSummaryList.Add(nginxWebUsageSummary);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, the stack trace is appended only when there is
                // no inner exception; with one, such as from the blocking async calls, only the
                // inner message is logged.
                _logger.LogError("GetRealTimeWebUsageSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            }

            // Holds whatever was collected: an empty list means non-SSH monitoring, no hosts, or a
            // failure before the first summary.
            return webUsageSummaryList;
        }

        /// <summary>
        /// GetRealTimeWebUsageSummaryAll
        /// </summary>
        public List<WebUsageSummary> GetRealTimeWebUsageSummaryAll()
        {
            // Collects summaries across all active projects; each entry carries its ProjectName so
            // callers can group them.
            var webUsageSummaryList = new List<WebUsageSummary>();

            try
            {
                var projectList = new List<string>();
                // The system database connection string; each project's string is built from it
                // below.
                var connectionStringForSystemProject = _userOption.GetConnectionSettings("systemdb");

                // 현재 Active인 프로젝트 목록 조회
                using (var db = new MySqlDbConnectForQuartz(connectionStringForSystemProject))
                {
                    // Opened and closed explicitly inside the using block, which still disposes
                    // the connection if the query throws.
                    db.OpenConnectionSync();
                    // Blocking wait on the async project query; a failure here returns an empty
                    // list through the catch.
                    projectList = Task.Run(async () => await db.GetActiveProjectList(string.Empty)).Result;
                    db.CloseConnectionSync();
                }

                if (projectList.Count > 0)
                {
                    foreach (var project in projectList)
                    {
                        // Appends "database=<project>" to the system string, which must therefore
                        // end in a separator: "server=h;user=u;" with project "p1" gives
                        // "server=h;user=u;database=p1". A new builder per project keeps earlier
                        // database keys out.
                        var db2 = new StringBuilder();
                        db2.Append(connectionStringForSystemProject);
                        db2.Append("database=" + project);

                        // Each project's own tool setting and host list are read from its
                        // database.
                        var toolSetting = GetToolSetting(db2.ToString());
                        var hostList = Task.Run(async () => await GetHostListAsync(db2.ToString())).Result;

                        // continue skips only this project, where the single-project method
                        // returns outright.
                        if (toolSetting.Monitoring != "SSH" || hostList.Count == 0) continue;

                        // Same per-host dispatch as GetRealTimeWebUsageSummary; hosts with other
                        // ServiceList values add nothing.
                        foreach (var host in hostList)
                        {
                            if (host.ServiceList == "apache")
                            {
                                var webUsageSummary = new WebUsageSummary();

                                // As in the single-project method, only "Linux" and "Windows"
                                // Apache hosts are handled.
                                if (host.Type == "Linux")
                                {
                                    // SSH connection
                                    using var handler = new SshHandler();

                                    // No key file means a password login with an empty key path.
                                    if (string.IsNullOrEmpty(host.KeyFile))
                                    {
                                        var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);

                                        if (connectResult == false)
                                        {
                                            // A connection failure still throws, which ends the
                                            // scan for all remaining projects, not just this one.
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }
                                    else
                                    {
                                        // Reduces a backslash path to its file name, for example
                                        // "D:\k\web.pem" to "web.pem".
                                        var fileName = host.KeyFile;
                                        if (fileName.Contains("\\"))
                                        {
                                            var fnameArr = fileName.Split('\\');
                                            fileName = fnameArr[fnameArr.Length - 1];
                                        }

                                        // The key is looked up under the current project's
                                        // attachment folder, so each project must hold its own key
                                        // files.
                                        var filePath = string.IsNullOrEmpty(host.KeyFile) ? "N/A"
                                                : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", project, fileName);

                                        var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, filePath);

                                        if (connectResult == false)
                                        {
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }

                                    // Fetches Apache status over SSH from the host's service port.
                                    var dataResult = handler.GetApacheStatus(host.ServicePort);

                                    // Here break leaves only this project's host loop; the next
                                    // project is still scanned.
                                    if (!dataResult.Contains("ReqPerSec"))
                                    {
                                        _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    // parsing
                                    var dataResultArr = dataResult.Split('\n').ToList();

                                    // Always true for non-null text.
                                    if (dataResultArr.Count > 0)
                                    {
                                        var busyWorkTotal = 0;
                                        var idleWorkTotal = 0;

                                        // Same substring matching and first-colon value extraction
                                        // as the single-project method.
                                        foreach (var singleWord in dataResultArr)
                                        {
                                            if (!singleWord.Contains(":")) continue;

                                            if (singleWord.Contains("ReqPerSec"))
                                                webUsageSummary.RequestPerSecond = float.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("IdleWorkers"))
                                                idleWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("BusyWorkers"))
                                                busyWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("BytesPerSec"))
                                                webUsageSummary.BytePerSecond = double.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("ConnsTotal"))
                                                webUsageSummary.ConnectionTotal = int.Parse(singleWord.Split(':')[1].Trim());
                                        }

                                        // ProjectName is stamped only in this method; the
                                        // single-project method leaves it at its default.
                                        webUsageSummary.ProjectName = project;
                                        webUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                        webUsageSummary.Type = host.Type;
                                        webUsageSummary.HostName = host.HostName;
                                        webUsageSummary.IpAddr = host.IpAddr;
                                        webUsageSummary.IdleWorker = idleWorkTotal;
                                        webUsageSummary.BusyWorker = busyWorkTotal;
                                        webUsageSummaryList.Add(webUsageSummary);
                                    }
                                }
                                else if (host.Type == "Windows")
                                {
                                    // Windows Apache hosts are queried by address through
                                    // WindowsAgent.
                                    WindowsAgent cmd = new WindowsAgent();
                                    var dataResult = cmd.GetApacheStatus(host.IpAddr);

                                    // break skips the rest of this project's hosts only.
                                    if (!dataResult.Contains("ReqPerSec"))
                                    {
                                        _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    // parsing
                                    var dataResultArr = dataResult.Split('\n').ToList();

                                    // Always true for non-null text.
                                    if (dataResultArr.Count > 0)
                                    {
                                        var busyWorkTotal = 0;
                                        var idleWorkTotal = 0;

                                        // Keep this parse in step with the other three Apache
                                        // copies.
                                        foreach (var singleWord in dataResultArr)
                                        {
                                            if (!singleWord.Contains(":")) continue;

                                            if (singleWord.Contains("ReqPerSec"))
                                                webUsageSummary.RequestPerSecond = float.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("IdleWorkers"))
                                                idleWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("BusyWorkers"))
                                                busyWorkTotal += int.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("BytesPerSec"))
                                                webUsageSummary.BytePerSecond = double.Parse(singleWord.Split(':')[1].Trim());
                                            else if (singleWord.Contains("ConnsTotal"))
                                                webUsageSummary.ConnectionTotal = int.Parse(singleWord.Split(':')[1].Trim());
                                        }

                                        // Same stamping as the Linux branch, including the project
                                        // name.
                                        webUsageSummary.ProjectName = project;
                                        webUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                        webUsageSummary.Type = host.Type;
                                        webUsageSummary.HostName = host.HostName;
                                        webUsageSummary.IpAddr = host.IpAddr;
                                        webUsageSummary.IdleWorker = idleWorkTotal;
                                        webUsageSummary.BusyWorker = busyWorkTotal;
                                        webUsageSummaryList.Add(webUsageSummary);
                                    }
                                }
                            }
                            else if (host.ServiceList == "nginx")
                            {
                                // Reset for every host, so the rate baseline never carries over
                                // between hosts or projects.
                                float nginxNewNum = 0;
                                float nginxRealalNum = 0;
                                List<string> reasList = new List<string>();

                                var nginxWebUsageSummary = new WebUsageSummary();
                                // Non-Linux nginx hosts fall to the else branch whatever their
                                // Type.
                                if (host.Type == "Linux")
                                {
                                    // SSH connection
                                    using var handler = new SshHandler();
                                    // Password login when no key file is stored.
                                    if (string.IsNullOrEmpty(host.KeyFile))
                                    {
                                        var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);

                                        if (connectResult == false)
                                        {
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }
                                    else
                                    {
                                        // Keeps only the last backslash-separated segment of the
                                        // key path.
                                        var fileName = host.KeyFile;
                                        if (fileName.Contains("\\"))
                                        {
                                            var fnameArr = fileName.Split('\\');
                                            fileName = fnameArr[fnameArr.Length - 1];
                                        }

                                        // Built under this project's attachment folder.
                                        var filePath = string.IsNullOrEmpty(host.KeyFile) ? "N/A"
                                                : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", project, fileName);

                                        // A false result throws and ends the scan for all
                                        // projects.
                                        var connectResult = handler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, filePath);

                                        if (connectResult == false)
                                        {
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }

                                    // Fetches nginx status over SSH.
                                    var dataResult = handler.GetNginxStatus(host.ServicePort);

                                    // break ends this project's host loop only.
                                    if (!dataResult.Contains("Active connections"))
                                    {
                                        _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    // parsing
                                    var dataResultArr = dataResult.Split('\n').ToList();

                                    if (dataResultArr.Count > 0)
                                    {
                                        // Indexed so the count two lines below can be read.
                                        for (var i = 0; i < dataResultArr.Count; i++)
                                        {
                                            if (!dataResultArr[i].Contains(":")) continue;

                                            // BusyWorker takes the value after the colon on the
                                            // "Active connection" line.
                                            if (dataResultArr[i].Contains("Active connection"))
                                            {
                                                nginxWebUsageSummary.BusyWorker = int.Parse(dataResultArr[i].Split(':')[1].Trim());

                                                // Fixed offsets: two lines down, element 3 of a
                                                // single-space split; other layouts throw.
                                                nginxNewNum = int.Parse(dataResultArr[i + 2].Split(' ')[3].Trim());
                                                // The first match only sets the baseline, recording
                                                // a difference of 0.
                                                if (reasList.Count == 0)
                                                {
                                                    nginxRealalNum = nginxNewNum;
                                                    reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                                }
                                                else
                                                {
                                                    reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                                    // Example: baseline 600, later 660, stored rate 60 /
                                                    // 15 = 4.
                                                    nginxWebUsageSummary.RequestPerSecond = (nginxNewNum - nginxRealalNum) / 15;
                                                }   
                                            }
                                            else if (dataResultArr[i].Contains("Reading"))
                                            {
                                                // Number after the second colon, as traced in the
                                                // single-project method.
                                                nginxWebUsageSummary.IdleWorker = int.Parse(dataResultArr[i].Split(':')[2].Split(' ')[1]);
                                            }
                                        }

                                        // Stamped with the project and time of day before adding.
                                        nginxWebUsageSummary.ProjectName = project;
                                        nginxWebUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                        nginxWebUsageSummary.Type = host.Type;
                                        nginxWebUsageSummary.HostName = host.HostName;
                                        nginxWebUsageSummary.IpAddr = host.IpAddr;

                                        webUsageSummaryList.Add(nginxWebUsageSummary);
                                    }
                                }
                                else
                                {
                                    // WindowsAgent receives the service port for nginx.
                                    WindowsAgent cmd = new WindowsAgent();
                                    var dataResult = cmd.GetNginxStatus(host.ServicePort);

                                    // break skips the rest of this project's hosts.
                                    if (!dataResult.Contains("Active connections"))
                                    {
                                        _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    // parsing
                                    var dataResultArr = dataResult.Split('\n').ToList();

                                    if (dataResultArr.Count > 0)
                                    {
                                        // Keep this loop in step with the three other nginx
                                        // copies.
                                        for (var i = 0; i < dataResultArr.Count; i++)
                                        {
                                            if (!dataResultArr[i].Contains(":")) continue;

                                            if (dataResultArr[i].Contains("Active connection"))
                                            {
                                                nginxWebUsageSummary.BusyWorker = int.Parse(dataResultArr[i].Split(':')[1].Trim());

                                                // Same two-lines-down, element-3 read; a short
                                                // output throws.
                                                nginxNewNum = int.Parse(dataResultArr[i + 2].Split(' ')[3].Trim());

                                                // First match sets the baseline, so RequestPerSecond
                                                // needs a second match in the same output.
                                                if (reasList.Count == 0)
                                                {
                                                    nginxRealalNum = nginxNewNum;
                                                    reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                                }
                                                else
                                                {
                                                    reasList.Add((nginxNewNum - nginxRealalNum).ToString());
                                                    // Difference from the baseline over 15, in float.
                                                    nginxWebUsageSummary.RequestPerSecond = (nginxNewNum - nginxRealalNum) / 15;
                                                }
                                            }
                                            else if (dataResultArr[i].Contains("Reading"))
                                            {
                                                // Same second-colon extraction.
                                                nginxWebUsageSummary.IdleWorker = int.Parse(dataResultArr[i].Split(':')[2].Split(' ')[1]);
                                            }
                                        }

                                        // Project, time, type, name and address are stamped before
                                        // adding.
                                        nginxWebUsageSummary.ProjectName = project;
                                        nginxWebUsageSummary.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                        nginxWebUsageSummary.Type = host.Type;
                                        nginxWebUsageSummary.HostName = host.HostName;
                                        nginxWebUsageSummary.IpAddr = host.IpAddr;

                                        webUsageSummaryList.Add(nginxWebUsageSummary);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message text is identical to the single-project method's, so a search for it
                // finds failures from both.
                _logger.LogError("GetRealTimeWebUsageSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            }

            // Returns summaries from every project scanned before any failure, in project order
            // and then host order.
            return webUsageSummaryList;
        }
    }
}
