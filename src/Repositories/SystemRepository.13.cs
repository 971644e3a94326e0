/*
 * Collects a live usage snapshot for the monitored hosts of every active project and returns one
 * HostUsage record per host it finishes. It first reads the active project names from the system
 * database. For each project it appends the project name to that connection string, loads the
 * project's tool setting and host list, and skips the project unless monitoring is "SSH" and hosts
 * exist. Linux hosts are measured over SSH and Windows hosts through a WindowsAgent, and then one
 * service step adds web-server status or database metrics. RDS host types skip the
 * operating-system step and gather only database metrics. Every helper is waited on synchronously,
 * and any exception is logged and rethrown, including a failed connection on a single host.
 */
using AutoMapper;
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Backend.Models;
using Backend.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Backend.Helpers;
using Backend.Helpers.Integration;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Backend.Helpers.Quartz;
using Backend.Helpers.Exceptions;
using SystemDTO = Backend.Models.SystemDTO;


namespace Backend.Repositories
{
    public partial class SystemRepository: ISystemRepository
    {
      /// <summary>
      /// Records come out in project order, and in host order within each project. A host whose
      /// type matches none of the branches still gets a record, holding only default values.
      /// </summary>
      public List<SystemDTO.HostUsage> GetRealTimeHostUsageDetailAll()
      {
          // Filled only as each host completes. Because the catch rethrows, a caller never
          // receives a partly filled list.
          List<SystemDTO.HostUsage> resultList = new List<SystemDTO.HostUsage>();

          try
          {
              List<string> projectList = new List<string>();
              // The systemdb string serves two purposes: it reads the project list here, and it is
              // the base of every per-project connection string built further down.
              string mydbConnect = _userOption.GetConnectionSettings("systemdb");
              using (MySqlDbConnectForQuartz app = new MySqlDbConnectForQuartz(mydbConnect))
              {
                  // The connection is opened explicitly before the query and closed explicitly
                  // after it, inside the using block that finally disposes the connector.
                  app.OpenConnectionSync();

                  // Task.Run(...).Result blocks the calling thread until the list arrives. A
                  // failure surfaces as an AggregateException whose InnerException is what the
                  // catch logs. The empty string is passed as the only argument.
                  projectList = Task.Run(async () => await app.GetActiveProjectList(string.Empty))?.Result;

                  // The system-db connection is closed before the per-host loop starts, so it is
                  // not held open during the SSH, agent and database calls below.
                  app.CloseConnectionSync();
              }

              // With no active project, nothing else runs and the method returns an empty list.
              if (projectList.Count > 0)
              {
                  foreach (string project in projectList)
                  {
                      // A new builder is made for each project, so project names never accumulate
                      // from one iteration to the next.
                      StringBuilder dbConnectStr = new StringBuilder();
                      dbConnectStr.Append(mydbConnect);
                      // No separator is added, so this works only when the systemdb string already
                      // ends with ';'. For example, "server=h;user=u;" plus project "p1" becomes
                      // "server=h;user=u;database=p1".
                      dbConnectStr.Append("database=" + project);

                      // Both the tool setting and the host list are read from the project's own
                      // database through the same composed string.
                      SystemDTO.ToolSetting toolSetting = GetToolSetting(dbConnectStr.ToString());

                      List<SystemDTO.Host> hostList = Task.Run(async () => await GetHostListAsync(dbConnectStr.ToString()))?.Result;

                      // The comparison is exact and case-sensitive, so "ssh" or any other value
                      // skips the project. A project with an empty host list is skipped as well.
                      if (toolSetting.Monitoring != "SSH" || hostList.Count == 0)
                          continue;

                      // These three lists are replaced for every host inside the loop. Declaring
                      // them here only gives them a scope shared by the Linux and Windows
                      // branches.
                      List<SystemDTO.HostProcessDetail> hostProcessDetailList = new List<SystemDTO.HostProcessDetail>();
                      List<SystemDTO.HostDiskUtilization> hostDiskUtilizationList = new List<SystemDTO.HostDiskUtilization>();
                      List<SystemDTO.HostDiskFree> hostDiskFreeList = new List<SystemDTO.HostDiskFree>();
                      // One agent instance serves every Windows host of the project. Each call on
                      // it names the target host by its IP address.
                      WindowsAgent agentToolType = new WindowsAgent();
                      // These MySQL sampling values live for the whole project, not for one host.
                      // Each MySQL branch overwrites every before and after value it uses, so
                      // figures from one host do not feed into the next host's results.
                      float beforeQueryPerSecond = 0;
                      float afterQueryPerSecond = 0;
                      int maxConnection = 0;
                      int activeConnecion = 0;
                      int lockHolderCount = 0;
                      int beforeUptime = 0;
                      int afterUptime = 0;
                      int uptime = 0;
                      float hitRatio = 0;

                      float BeforeInnodb_buffer_pool_read_requests = 0;
                      float BeforeInnodb_buffer_pool_reads = 0;
                      float AfterInnodb_buffer_pool_read_requests = 0;
                      float AfterInnodb_buffer_pool_reads = 0;

                      // Each host yields at most one HostUsage. A break in the service step ends
                      // this loop early for the whole project.
                      foreach (SystemDTO.Host host in hostList)
                      {
                          SystemDTO.HostUsage hostUsage = new SystemDTO.HostUsage();
                          // Fresh lists per host are needed because each list is handed to
                          // hostUsage by reference. Reusing one list would make every record show
                          // the last host's entries.
                          hostProcessDetailList = new List<SystemDTO.HostProcessDetail>();
                          hostDiskUtilizationList = new List<SystemDTO.HostDiskUtilization>();
                          hostDiskFreeList = new List<SystemDTO.HostDiskFree>();

                          // Linux and Windows hosts first get OS metrics and then service metrics,
                          // both inside one SshHandler scope. The handler is created for Windows
                          // hosts too, but only the Linux path connects it.
                          if (host.Type == "Linux" || host.Type == "Windows")
                          {
                              using (SshHandler sshHandler = new SshHandler())
                              {
                                  #region SSH Server

                                  if (host.Type == "Linux")
                                  {
                                      // With no key file stored, the login uses the password alone
                                      // and passes an empty key path.
                                      if (string.IsNullOrEmpty(host.KeyFile))
                                      {
                                          bool isConnect = sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);

                                          // A failed connection throws instead of skipping the
                                          // host. This aborts the whole run through the outer
                                          // catch, and hosts after it get no record.
                                          if (!isConnect)
                                              throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                      }
                                      else
                                      {
                                          var KeyFileNames = host.KeyFile;
                                          // Only the last backslash-separated segment is kept, so
                                          // a stored path such as "C:\keys\id_rsa" reduces to
                                          // "id_rsa". A value with forward slashes or no separator
                                          // is used whole.
                                          if (KeyFileNames.Contains("\\"))
                                          {
                                              string[] subs = KeyFileNames.Split('\\');
                                              KeyFileNames = subs[(subs.Length) - 1];
                                          }

                                          var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", project, KeyFileNames);
                                          bool isConnect = sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);

                                          if (!isConnect)
                                              throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                      }

                                      // The identifying fields are filled only after the
                                      // connection succeeds.
                                      hostUsage.ProjectName = project;
                                      hostUsage.Type = host.Type;
                                      hostUsage.IpAddr = host.IpAddr;
                                      hostUsage.HostName = host.HostName;
                                      // ExecDate keeps only the local time of day, e.g.
                                      // "14:05:09", with no date part.
                                      hostUsage.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);

                                      // The CPU reply is a ';'-separated string read by position.
                                      var cpuPercent = sshHandler.GetCpuUtilization();

                                      // Field 0 is user, 1 system, 2 total and 3 wait, so Total
                                      // and Wait are read out of order. A reply of "12;5;20;3"
                                      // gives User 12, System 5, Total 20 and Wait 3. A
                                      // non-integer field or a missing field throws.
                                      hostUsage.User = int.Parse(cpuPercent.Split(';')[0]);
                                      hostUsage.System = int.Parse(cpuPercent.Split(';')[1]);
                                      hostUsage.Wait = int.Parse(cpuPercent.Split(';')[3]);
                                      hostUsage.Total = int.Parse(cpuPercent.Split(';')[2]);

                                      var loadAverage = sshHandler.GetLoadAverage();
                                      // The load average arrives as three ';'-separated decimals
                                      // for one, five and fifteen minutes. double.Parse uses the
                                      // current culture, so the reply's decimal separator must
                                      // match it.
                                      hostUsage.OneMin = double.Parse(loadAverage.Split(';')[0]);
                                      hostUsage.FiveMin = double.Parse(loadAverage.Split(';')[1]);
                                      hostUsage.FiteenMin = double.Parse(loadAverage.Split(';')[2]);

                                      var memoryUsage = sshHandler.GetMemoryUtilization();
                                      // The memory reply must be a single number, which is stored
                                      // as MemoryUsage.
                                      hostUsage.MemoryUsage = double.Parse(memoryUsage);

                                      var networkDeviceName = sshHandler.GetNetworkDeviceName();
                                      // The device name found first is passed back in, so
                                      // utilisation is measured for that one interface only.
                                      var networkUtilization = sshHandler.GetNetworkUtilization(networkDeviceName);
                                      // The reply must hold at least two newline-separated lines
                                      // of "rx;tx" counters. The first line is the earlier sample
                                      // and the second the later one.
                                      var networkValueList = networkUtilization.Split('\n').ToList();

                                      var firstResult = networkValueList[0].Split(';');
                                      var firstRx = firstResult[0];
                                      var firstTx = firstResult[1];

                                      var lastResult = networkValueList[1].Split(';');
                                      var lastRx = lastResult[0];
                                      var lastTx = lastResult[1];

                                      // Rx and Tx are the differences between the two samples. For
                                      // example, first "1000;500" and last "4500;900" give 3500
                                      // and 400.
                                      var rxBytes = float.Parse(lastRx) - float.Parse(firstRx);
                                      var txBytes = float.Parse(lastTx) - float.Parse(firstTx);

                                      // Formatting with F0 and parsing back rounds to a whole
                                      // number, so 3499.6 is stored as 3500.
                                      hostUsage.Rx = double.Parse(rxBytes.ToString("F0"));
                                      hostUsage.Tx = double.Parse(txBytes.ToString("F0"));

                                      var diskDeviceName = sshHandler.GetDiskDeviceName();
                                      // The disk device name found first is passed in, and the
                                      // utilisation reply covers the devices it names.
                                      var diskUtilization = sshHandler.GetDiskUtilization(diskDeviceName);

                                      // An empty reply leaves the host with an empty disk list,
                                      // never a null one.
                                      if (!string.IsNullOrEmpty(diskUtilization))
                                      {
                                          // Devices are separated by ',', and each device record
                                          // is "name;read;write;busy". For example,
                                          // "sda;1.5;2.0;30" yields one entry.
                                          List<string> diskUtilizationList = diskUtilization.Split(',').ToList();

                                          if (diskUtilizationList.Count > 0)
                                          {
                                              foreach (string array in diskUtilizationList)
                                              {
                                                  var arry = new SystemDTO.HostDiskUtilization();
                                                  arry.DeviceName = array.Split(';')[0];
                                                  arry.Read = double.Parse(array.Split(';')[1]);
                                                  arry.Write = double.Parse(array.Split(';')[2]);
                                                  arry.BusyRate = double.Parse(array.Split(';')[3]);
                                                  // Each entry is stamped at the moment it is parsed,
                                                  // so entries of one host can differ by a second.
                                                  arry.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);
                                                  hostDiskUtilizationList.Add(arry);
                                              }
                                          }
                                      }
                                      hostUsage.DiskUtilizationList = hostDiskUtilizationList;

                                      var cpuDetail = sshHandler.GetCpuDetail();

                                      if (!string.IsNullOrEmpty(cpuDetail))
                                      {
                                          // The process listing is split on newlines. Every kept
                                          // line must carry five ';' fields: user, pid, cpu,
                                          // memory and program.
                                          List<string> cpuComanndList = cpuDetail.Split('\n').ToList();

                                          // Clear acts on the fresh per-host list, so it has
                                          // nothing carried over to remove.
                                          hostProcessDetailList.Clear();

                                          if (cpuComanndList.Count > 0)
                                          {
                                              foreach (string cmdList in cpuComanndList)
                                              {
                                                  // A line containing "COMMAND" anywhere is taken as
                                                  // the header and skipped, and so is an empty line
                                                  // such as the one after a trailing newline.
                                                  if (cmdList.Contains("COMMAND") || string.IsNullOrEmpty(cmdList))
                                                      continue;

                                                  var cmnd = new SystemDTO.HostProcessDetail();
                                                  // The fields are kept as strings, so no numeric
                                                  // parsing can fail here. Fewer than five fields
                                                  // throws an IndexOutOfRangeException.
                                                  cmnd.User = cmdList.Split(';')[0];
                                                  cmnd.Pid = cmdList.Split(';')[1];
                                                  cmnd.CpuUsage = cmdList.Split(';')[2];
                                                  cmnd.MemUsage = cmdList.Split(';')[3];
                                                  cmnd.Program = cmdList.Split(';')[4];
                                                  hostProcessDetailList.Add(cmnd);
                                              }
                                          }
                                      }
                                      hostUsage.hostProcessDetailList = hostProcessDetailList;

                                      // The disk-space listing is one row per filesystem,
                                      // separated by newlines.
                                      var diskUsage = sshHandler.GetDiskUsage();

                                      if (!string.IsNullOrEmpty(diskUsage))
                                      {
                                          List<string> diskUsageList = diskUsage.Split('\n').ToList();

                                          hostDiskFreeList.Clear();

                                          if (diskUsageList.Count > 0)
                                          {
                                              foreach (string array in diskUsageList)
                                              {
                                                  // "Filesystem" marks the header. Data rows have the
                                                  // form "filesystem;usage;mount".
                                                  if (array.Contains("Filesystem") || string.IsNullOrEmpty(array))
                                                      continue;

                                                  var arry = new SystemDTO.HostDiskFree();
                                                  arry.FileSystem = array.Split(';')[0];
                                                  arry.Usage = array.Split(';')[1];
                                                  arry.Mounted = array.Split(';')[2];
                                                  hostDiskFreeList.Add(arry);
                                              }
                                          }
                                      }
                                      hostUsage.DiskFreeList = hostDiskFreeList;

                                      // Ends the SSH session used for the OS metrics. The handler
                                      // object itself is disposed when the surrounding using block
                                      // closes.
                                      sshHandler.Close();
                                  }
                                  else if (host.Type == "Windows")
                                  {
                                      //Windows Server는 에이전트를 통한 모니터링 수행
                                      var hostName = Task.Run(async () => await agentToolType.GetHostNameAsync(host.IpAddr))?.Result;

                                      // The host-name reply doubles as a liveness check. An empty
                                      // answer means the agent did not respond, and the run aborts
                                      // with a BizException.
                                      if (string.IsNullOrEmpty(hostName))
                                          throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");

                                      hostUsage.ProjectName = project;
                                      hostUsage.Type = host.Type;
                                      hostUsage.HostName = host.HostName;
                                      hostUsage.IpAddr = host.IpAddr;
                                      hostUsage.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);

                                      // The agent replies are parsed with int.Parse, so a decimal
                                      // reply throws. Windows hosts fill only Total among the CPU
                                      // fields and only FiveMin among the load fields.
                                      hostUsage.Total = int.Parse(Task.Run(async () => await agentToolType.GetCpuUtilizationAsync(host.IpAddr))?.Result);

                                      hostUsage.FiveMin = int.Parse(Task.Run(async () => await agentToolType.GetLoadAverageAsync(host.IpAddr))?.Result);
                                      // The memory value is parsed as an integer and stored in the
                                      // same double field that Linux hosts fill.
                                      hostUsage.MemoryUsage = int.Parse(Task.Run(async () => await agentToolType.GetMemoryUtilizationAsync(host.IpAddr))?.Result);
                                      // The network reply is "rx;tx" and is taken as is, with no
                                      // subtraction of two samples as on Linux. Rx and Tx are read
                                      // in two separate agent calls.
                                      hostUsage.Rx = int.Parse(Task.Run(async () => await agentToolType.GetNetworkUtilizationAsync(host.IpAddr))?.Result.Split(';')[0]);
                                      hostUsage.Tx = int.Parse(Task.Run(async () => await agentToolType.GetNetworkUtilizationAsync(host.IpAddr))?.Result.Split(';')[1]);

                                      // The disk device name is fetched first because the
                                      // utilisation call takes it as input.
                                      var diskDevName = Task.Run(async () => await agentToolType.GetDiskDeviceNameAsync(host.IpAddr))?.Result;
                                      var diskUtilization = Task.Run(async () => await agentToolType.GetDiskUtilizationAsync(host.IpAddr, diskDevName))?.Result;
                                      // All four agent replies are fetched before any of them is
                                      // parsed, so a failure in a later call aborts before the
                                      // lists are filled.
                                      var diskUsage = Task.Run(async () => await agentToolType.GetDiskUsageAsync(host.IpAddr))?.Result;

                                      var cpuDetail = Task.Run(async () => await agentToolType.GetCpuDetailAsync(host.IpAddr))?.Result;

                                      // Same record format as the Linux disk utilisation, except
                                      // that read and write must be integers here.
                                      if (!string.IsNullOrEmpty(diskUtilization))
                                      {
                                          List<string> diskUtilizationList = diskUtilization.Split(',').ToList();

                                          if (diskUtilizationList.Count > 0)
                                          {
                                              foreach (string array in diskUtilizationList)
                                              {
                                                  var arry = new SystemDTO.HostDiskUtilization();
                                                  arry.DeviceName = array.Split(';')[0];
                                                  arry.Read = int.Parse(array.Split(';')[1]);
                                                  arry.Write = int.Parse(array.Split(';')[2]);
                                                  arry.BusyRate = double.Parse(array.Split(';')[3]);
                                                  arry.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);
                                                  hostDiskUtilizationList.Add(arry);
                                              }
                                          }
                                      }
                                      hostUsage.DiskUtilizationList = hostDiskUtilizationList;

                                      if (!string.IsNullOrEmpty(diskUsage))
                                      {
                                          List<string> hostDiskFreeArray = diskUsage.Split('\n').ToList();

                                          hostDiskFreeList.Clear();

                                          if (hostDiskFreeArray.Count > 0)
                                          {
                                              foreach (string array in hostDiskFreeArray)
                                              {
                                                  // Header detection uses "DeviceID" instead of
                                                  // "Filesystem". Data rows keep the
                                                  // "filesystem;usage;mount" order.
                                                  if (array.Contains("DeviceID") || string.IsNullOrEmpty(array))
                                                      continue;

                                                  var arry = new SystemDTO.HostDiskFree();
                                                  arry.FileSystem = array.Split(';')[0];
                                                  arry.Usage = array.Split(';')[1];
                                                  arry.Mounted = array.Split(';')[2];
                                                  hostDiskFreeList.Add(arry);
                                              }
                                          }
                                      }
                                      hostUsage.DiskFreeList = hostDiskFreeList;

                                      if (!string.IsNullOrEmpty(cpuDetail))
                                      {
                                          List<string> cpuComanndList = cpuDetail.Split('\n').ToList();

                                          hostProcessDetailList.Clear();

                                          if (cpuComanndList.Count > 0)
                                          {
                                              foreach (string cmdList in cpuComanndList)
                                              {
                                                  // "Name" marks the header here, so any row whose
                                                  // text contains "Name" is dropped as well.
                                                  if (cmdList.Contains("Name") || string.IsNullOrEmpty(cmdList))
                                                      continue;

                                                  var cmnd = new SystemDTO.HostProcessDetail();
                                                  cmnd.User = cmdList.Split(';')[0];
                                                  cmnd.Pid = cmdList.Split(';')[1];
                                                  cmnd.CpuUsage = cmdList.Split(';')[2];
                                                  cmnd.MemUsage = cmdList.Split(';')[3];
                                                  cmnd.Program = cmdList.Split(';')[4];
                                                  hostProcessDetailList.Add(cmnd);
                                              }
                                          }
                                      }
                                      hostUsage.hostProcessDetailList = hostProcessDetailList;
                                  }

                                  #endregion

                                  #region WAS Server

                                  // Only one service block runs per host. ServiceList is tested by
                                  // substring in the order apache, nginx, mysql, postgresql,
                                  // tibero, oracle, and the first match wins. A list naming both
                                  // "nginx" and "mysql" collects only nginx status.
                                  if (host.ServiceList.Contains("apache"))
                                  {
                                      if (host.Type == "Linux")
                                      {
                                          // On Linux the status is fetched through the SSH
                                          // handler, using the host's ServicePort.
                                          var apacheStatus = sshHandler.GetApacheStatus(host.ServicePort);

                                          // A reply without "ReqPerSec" counts as no status. The
                                          // error is logged and break leaves the host loop, so
                                          // this host gets no record and the project's remaining
                                          // hosts are skipped.
                                          if (!apacheStatus.Contains("ReqPerSec"))
                                          {
                                              _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                              break;
                                          }

                                          // The label and raw status text are wrapped in a Tuple
                                          // and serialised, giving indented JSON with Item1 and
                                          // Item2 properties, e.g. Item1 "[apache STATISTICS]".
                                          var statName = "[" + host.ServiceList + " STATISTICS]";
                                          var apache = new Tuple<string, string>(statName, apacheStatus);
                                          var apacheItem = JsonConvert.SerializeObject(apache, Newtonsoft.Json.Formatting.Indented);
                                          hostUsage.ServiceListStatus = apacheItem;
                                      }
                                      else if (host.Type == "Windows")
                                      {
                                          var apacheStatus = agentToolType.GetNginxStatus(host.IpAddr);

                                          // The same "ReqPerSec" check and break apply on the
                                          // Windows path.
                                          if (!apacheStatus.Contains("ReqPerSec"))
                                          {
                                              _logger.LogError("Apache 서버 현황 정보가 없습니다.");
                                              break;
                                          }

                                          var statName = "[" + host.ServiceList + " STATISTICS]";
                                          var apache = new Tuple<string, string>(statName, apacheStatus);
                                          var apacheItem = JsonConvert.SerializeObject(apache, Newtonsoft.Json.Formatting.Indented);
                                          hostUsage.ServiceListStatus = apacheItem;
                                      }
                                  }
                                  else if (host.ServiceList.Contains("nginx"))
                                  {
                                      if (host.Type == "Linux")
                                      {
                                          var nginxStatus = sshHandler.GetNginxStatus(host.ServicePort);

                                          // "Active connections" is the marker looked for in an
                                          // nginx reply. Without it, the same log-and-break
                                          // applies as for Apache.
                                          if (!nginxStatus.Contains("Active connections"))
                                          {
                                              _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                              break;
                                          }

                                          var statName = "[" + host.ServiceList + " STATISTICS]";
                                          var nginx = new Tuple<string, string>(statName, nginxStatus);
                                          var nginxItem = JsonConvert.SerializeObject(nginx, Newtonsoft.Json.Formatting.Indented);
                                          hostUsage.ServiceListStatus = nginxItem;
                                      }
                                      else if (host.Type == "Windows")
                                      {
                                          // The Windows path asks the agent for the status by IP
                                          // address, and no port is passed.
                                          var nginxStatus = agentToolType.GetNginxStatus(host.IpAddr);

                                          if (!nginxStatus.Contains("Active connections"))
                                          {
                                              _logger.LogError("Nginx 서버 현황 정보가 없습니다.");
                                              break;
                                          }

                                          var statName = "[" + host.ServiceList + " STATISTICS]";
                                          var nginx = new Tuple<string, string>(statName, nginxStatus);
                                          var nginxItem = JsonConvert.SerializeObject(nginx, Newtonsoft.Json.Formatting.Indented);
                                          hostUsage.ServiceListStatus = nginxItem;
                                      }
                                  }
                                  #endregion
                                  #region DB Server
                                  else if (host.ServiceList.Contains("mysql"))
                                  {
                                      // Port 3306 is fixed in this string, so neither host.Port
                                      // nor host.ServicePort affects MySQL connections.
                                      var connectString = $"server={host.IpAddr};port=3306;Charset=utf8;ssl-mode=Preferred;user={host.DbUserName};password={host.DbPassword}";

                                      // First snapshot of the cumulative global counters, taken on
                                      // its own connection that is disposed before the second
                                      // snapshot.
                                      using (MySqlDbConnectForQuartz dbConnector = new MySqlDbConnectForQuartz(connectString))
                                      {
                                          string mySqlVersion = Task.Run(async () => await dbConnector.GetMySqlVersionAsync())?.Result;
                                          var mySqlGlobalStatus = Task.Run(async () => await dbConnector.GetMySqlGlobalStatusAsync(mySqlVersion))?.Result;
                                          // Questions, Uptime and the buffer pool counters only
                                          // grow while the server runs, so only their differences
                                          // between the two snapshots mean anything.
                                          beforeQueryPerSecond = float.Parse(mySqlGlobalStatus.Question);
                                          maxConnection = int.Parse(mySqlGlobalStatus.MaxConnections);
                                          activeConnecion = int.Parse(mySqlGlobalStatus.ThreadsConnected);
                                          lockHolderCount = int.Parse(mySqlGlobalStatus.LockHolderCount);
                                          beforeUptime = int.Parse(mySqlGlobalStatus.UpTime);
                                          BeforeInnodb_buffer_pool_read_requests = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_read_requests);
                                          BeforeInnodb_buffer_pool_reads = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_reads);
                                      }

                                      // Proceed with QPS 
                                      System.Threading.Thread.Sleep(1);

                                      // Second snapshot. Connection counts and lock holders are
                                      // simply taken from this later one, while the rates come
                                      // from the difference between the snapshots.
                                      using (MySqlDbConnectForQuartz dbConnector = new MySqlDbConnectForQuartz(connectString))
                                      {
                                          var statName = "[" + host.ServiceList + " STATISTICS]";

                                          string mySqlVersion = Task.Run(async () => await dbConnector.GetMySqlVersionAsync())?.Result;
                                          var mySqlGlobalStatus = Task.Run(async () => await dbConnector.GetMySqlGlobalStatusAsync(mySqlVersion))?.Result;

                                          afterQueryPerSecond = float.Parse(mySqlGlobalStatus.Question);
                                          maxConnection = int.Parse(mySqlGlobalStatus.MaxConnections);
                                          activeConnecion = int.Parse(mySqlGlobalStatus.ThreadsConnected);
                                          lockHolderCount = int.Parse(mySqlGlobalStatus.LockHolderCount);
                                          afterUptime = int.Parse(mySqlGlobalStatus.UpTime);
                                          AfterInnodb_buffer_pool_read_requests = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_read_requests);
                                          AfterInnodb_buffer_pool_reads = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_reads);

                                          // The process list from this second connection becomes
                                          // the active-session payload.
                                          var processList = Task.Run(async () => await dbConnector.GetMySqlProcessListAsync(mySqlVersion))?.Result;

                                          // Only the System value of the first time-zone row is
                                          // used, and it picks the offset below.
                                          var timeZone = Task.Run(async () => await dbConnector.GetMySqlTimeZoneListAsync())?.Result[0].System;

                                          // startTime is 30 seconds before now, converted to UTC.
                                          DateTime currentDateTime = DateTime.Now;
                                          currentDateTime = currentDateTime.AddSeconds(-30);
                                          var startTime = currentDateTime.ToUniversalTime();

                                          currentDateTime = Convert.ToDateTime(DateTime.Now);
                                          var endTime = currentDateTime.ToUniversalTime();

                                          // Only endTime is shifted by the server's zone;
                                          // startTime stays in UTC. For "KST" at 05:00 UTC,
                                          // startTime is 04:59:30 and endTime 14:00:00. Any zone
                                          // name not listed leaves endTime in UTC.
                                          switch (timeZone)
                                          {
                                              case "CAT": // 리비아
                                                  endTime = endTime.AddHours(2);
                                                  break;
                                              case "EDT": // 미 동부지역 여름
                                                  endTime = endTime.AddHours(-4);
                                                  break;
                                              case "EST": // 미 동부지역 겨울
                                                  endTime = endTime.AddHours(-5);
                                                  break;
                                              case "PST": // 미 서부지역 겨울
                                                  endTime = endTime.AddHours(-8);
                                                  break;
                                              case "KST": // 한국
                                                  endTime = endTime.AddHours(9);
                                                  break;
                                          }

                                          // The window is passed as "yyyy-MM-dd HH:mm:ss" strings,
                                          // and the digest summary returned becomes the session
                                          // history below.
                                          var stmtHistoryByDigest = Task.Run(async () => await dbConnector.GetEventStatementSummaryByDigestAsync(mySqlVersion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", startTime), string.Format("{0:yyyy-MM-dd HH:mm:ss}", endTime)))?.Result;
                                          var stmtHistory = Task.Run(async () => await dbConnector.GetEventStatementsHistoryAsync())?.Result;

                                          SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                          // A zero uptime difference is replaced by 1 to avoid
                                          // dividing by zero. Questions going from 1000 to 1012
                                          // within the same second gives uptime 1 and 12 queries
                                          // per second. A negative result, when the counter
                                          // dropped between samples, is reported as 0.
                                          uptime = (afterUptime - beforeUptime) == 0 ? 1 : (afterUptime - beforeUptime);
                                          dbUsageSummary.QueryPerSecond = (afterQueryPerSecond - beforeQueryPerSecond) / uptime < 0 ? 0 : (afterQueryPerSecond - beforeQueryPerSecond) / uptime;
                                          dbUsageSummary.ActiveConnection = activeConnecion;
                                          dbUsageSummary.MaxConnection = maxConnection;
                                          dbUsageSummary.LockHolderCount = lockHolderCount;
                                          // The hit ratio is 100 minus the share of buffer pool
                                          // requests that needed a disk read. Reads going from 50
                                          // to 52 while requests go from 10000 to 10200 give 100 -
                                          // 100*2/200 = 99. When requests did not change, the
                                          // divider is 1.
                                          var divider = AfterInnodb_buffer_pool_read_requests - BeforeInnodb_buffer_pool_read_requests == 0 ? 1 : AfterInnodb_buffer_pool_read_requests - BeforeInnodb_buffer_pool_read_requests;
                                          hitRatio = (float)(100 - ((100 * (AfterInnodb_buffer_pool_reads - BeforeInnodb_buffer_pool_reads)) / (divider)));
                                          dbUsageSummary.CacheHitRatio = hitRatio;

                                          hostUsage.DbUsageSummary = dbUsageSummary;
                                          // Both session payloads are serialised to indented JSON
                                          // and passed through Util.EncodeMessageToBase64 before
                                          // being stored.
                                          hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(processList, Newtonsoft.Json.Formatting.Indented));
                                          hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(stmtHistoryByDigest, Newtonsoft.Json.Formatting.Indented));
                                      }
                                  }
                                  else if (host.ServiceList.Contains("postgresql"))
                                  {
                                      // The PostgreSQL connector takes the host fields one by one
                                      // and connects on host.Port. The pooled metrics arrive
                                      // ready-made, so no two-snapshot sampling is done.
                                      using (PgSqlDbConnectForQuartz dbConnector = new PgSqlDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))
                                      {
                                          var statName = "[" + host.ServiceList + " STATISTICS]";

                                          var metricStatus = Task.Run(async () => await dbConnector.GetPgSqlMetricAsync())?.Result;
                                          var StatActivityList = Task.Run(async () => await dbConnector.GetPgSqlStatActivityListAsync())?.Result;
                                          var StatStatementList = Task.Run(async () => await dbConnector.GetPgStatStatementHistoryAsync())?.Result;

                                          SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                          // Metric values arrive as strings and are parsed here. A
                                          // missing or non-numeric value throws and aborts the
                                          // run.
                                          maxConnection = int.Parse(metricStatus.MaxConnections);
                                          dbUsageSummary.QueryPerSecond = float.Parse(metricStatus.Throughput);
                                          dbUsageSummary.ActiveConnection = int.Parse(metricStatus.Connections);
                                          dbUsageSummary.MaxConnection = maxConnection;
                                          dbUsageSummary.CacheHitRatio = float.Parse(metricStatus.CacheHitRatio);
                                          dbUsageSummary.IndexHitRatio = float.Parse(metricStatus.IndexHitRatio);
                                          // LockHolderCount is filled from DeadLockCreationRate,
                                          // and the value must parse as an integer.
                                          dbUsageSummary.LockHolderCount = int.Parse(metricStatus.DeadLockCreationRate);

                                          hostUsage.DbUsageSummary = dbUsageSummary;
                                          hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatActivityList, Newtonsoft.Json.Formatting.Indented));
                                          hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatStatementList, Newtonsoft.Json.Formatting.Indented));
                                      }
                                  }
                                  else if (host.ServiceList.Contains("tibero"))
                                  {
                                      // Tibero follows the PostgreSQL pattern: one metrics call
                                      // plus active-session and history lists, all on one
                                      // connection.
                                      using (TiberoDbConnectForQuartz dbConnector = new TiberoDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))

                                      {
                                          var statName = "[" + host.ServiceList + " STATISTICS]";

                                          var metricStatus = Task.Run(async () => await dbConnector.GetTiberoMetricAsync())?.Result;
                                          var StatActivityList = Task.Run(async () => await dbConnector.GetTiberoActiveSessionListAsync())?.Result;
                                          var StatStatementList = Task.Run(async () => await dbConnector.GetTiberoActiveSessionHistoryAsync())?.Result;

                                          SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                          maxConnection = int.Parse(metricStatus.MaxConnections);
                                          dbUsageSummary.QueryPerSecond = float.Parse(metricStatus.Throughput);
                                          dbUsageSummary.ActiveConnection = int.Parse(metricStatus.Connections);
                                          dbUsageSummary.MaxConnection = maxConnection;
                                          dbUsageSummary.CacheHitRatio = float.Parse(metricStatus.CacheHitRatio);
                                          // Tibero fills libraryHitRatio from SQLLibraryCache in
                                          // place of the index hit ratio that PostgreSQL reports.
                                          dbUsageSummary.libraryHitRatio = float.Parse(metricStatus.SQLLibraryCache);
                                          dbUsageSummary.LockHolderCount = int.Parse(metricStatus.LockHolderCount);

                                          hostUsage.DbUsageSummary = dbUsageSummary;
                                          hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatActivityList, Newtonsoft.Json.Formatting.Indented));
                                          hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatStatementList, Newtonsoft.Json.Formatting.Indented));
                                      }
                                  }
                                  else if (host.ServiceList.Contains("oracle"))
                                  {
                                      // The Oracle connector is given host.ServicePort, whereas
                                      // the PostgreSQL and Tibero connectors are given host.Port.
                                      using (OracleDbConnectForQuartz dbConnector = new OracleDbConnectForQuartz(host.IpAddr, host.ServicePort, host.DbUserName, host.DbPassword, host.DbName))
                                      {

                                          var statName = "[" + host.ServiceList + " STATISTICS]";
                                          // These calls are synchronous methods run on the thread
                                          // pool and waited on, with no null-conditional before
                                          // .Result.
                                          var metricStatus = Task.Run(() => dbConnector.GetOracleMetric()).Result;
                                          var StatActivityList = Task.Run(() => dbConnector.GetOracleActiveSessionList()).Result;
                                          var StatStatementList = Task.Run(() => dbConnector.GetOracleActiveSessionHistory()).Result;

                                          SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                          // Besides the common figures, Oracle adds
                                          // SessionLogicalRead, Iops and BytesPerSecond.
                                          maxConnection = int.Parse(metricStatus.MaxConnections);
                                          dbUsageSummary.QueryPerSecond = float.Parse(metricStatus.Throughput);
                                          dbUsageSummary.ActiveConnection = int.Parse(metricStatus.Connections);
                                          dbUsageSummary.MaxConnection = maxConnection;
                                          dbUsageSummary.CacheHitRatio = float.Parse(metricStatus.CacheHitRatio);
                                          dbUsageSummary.SessionLogicalRead = float.Parse(metricStatus.SessionLogicalRead);
                                          dbUsageSummary.LockHolderCount = int.Parse(metricStatus.LockHolderCount);
                                          dbUsageSummary.Iops = float.Parse(metricStatus.Iops);
                                          dbUsageSummary.BytesPerSecond = float.Parse(metricStatus.BytesPerSecond);

                                          hostUsage.DbUsageSummary = dbUsageSummary;
                                          hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatActivityList, Formatting.Indented));
                                          hostUsage.ActiveSessionDetail.ActiveSessionHistory = JsonConvert.SerializeObject(StatStatementList, Newtonsoft.Json.Formatting.Indented);
                                      }
                                  }
                                  #endregion
                              }
                          }
                          #region SaaS Server
                          else if (host.Type == "RDS for MySQL")
                          {
                              // RDS for MySQL repeats the MySQL sampling of the host branch
                              // without any SSH or agent step, so the record carries only database
                              // figures besides its defaults.
                              var connectString = $"server={host.IpAddr};port=3306;Charset=utf8;ssl-mode=Preferred;user={host.DbUserName};password={host.DbPassword}";

                              using (MySqlDbConnectForQuartz dbConnector = new MySqlDbConnectForQuartz(connectString))
                              {
                                  // First snapshot, on a connection disposed before the second one
                                  // is opened.
                                  string mySqlVersion = Task.Run(async () => await dbConnector.GetMySqlVersionAsync())?.Result;
                                  var mySqlGlobalStatus = Task.Run(async () => await dbConnector.GetMySqlGlobalStatusAsync(mySqlVersion))?.Result;
                                  beforeQueryPerSecond = float.Parse(mySqlGlobalStatus.Question);
                                  maxConnection = int.Parse(mySqlGlobalStatus.MaxConnections);
                                  activeConnecion = int.Parse(mySqlGlobalStatus.ThreadsConnected);
                                  lockHolderCount = int.Parse(mySqlGlobalStatus.LockHolderCount);
                                  beforeUptime = int.Parse(mySqlGlobalStatus.UpTime);
                                  BeforeInnodb_buffer_pool_read_requests = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_read_requests);
                                  BeforeInnodb_buffer_pool_reads = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_reads);
                              }

                              // Proceed with QPS 
                              System.Threading.Thread.Sleep(1);

                              // Second snapshot. The rates and ratios below compare it with the
                              // first.
                              using (MySqlDbConnectForQuartz dbConnector = new MySqlDbConnectForQuartz(connectString))
                              {
                                  var statName = "[" + host.ServiceList + " STATISTICS]";

                                  string mySqlVersion = Task.Run(async () => await dbConnector.GetMySqlVersionAsync())?.Result;
                                  var mySqlGlobalStatus = Task.Run(async () => await dbConnector.GetMySqlGlobalStatusAsync(mySqlVersion))?.Result;

                                  afterQueryPerSecond = float.Parse(mySqlGlobalStatus.Question);
                                  maxConnection = int.Parse(mySqlGlobalStatus.MaxConnections);
                                  activeConnecion = int.Parse(mySqlGlobalStatus.ThreadsConnected);
                                  lockHolderCount = int.Parse(mySqlGlobalStatus.LockHolderCount);
                                  afterUptime = int.Parse(mySqlGlobalStatus.UpTime);
                                  AfterInnodb_buffer_pool_read_requests = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_read_requests);
                                  AfterInnodb_buffer_pool_reads = float.Parse(mySqlGlobalStatus.Innodb_buffer_pool_reads);

                                  var processList = Task.Run(async () => await dbConnector.GetMySqlProcessListAsync(mySqlVersion))?.Result;

                                  // As in the host branch, the first row's System value picks the
                                  // offset applied to endTime.
                                  var timeZone = Task.Run(async () => await dbConnector.GetMySqlTimeZoneListAsync())?.Result[0].System;

                                  DateTime currentDateTime = DateTime.Now;
                                  currentDateTime = currentDateTime.AddSeconds(-30);
                                  var startTime = currentDateTime.ToUniversalTime();

                                  currentDateTime = Convert.ToDateTime(DateTime.Now);
                                  var endTime = currentDateTime.ToUniversalTime();

                                  switch (timeZone)
                                  {
                                      case "CAT": // 리비아
                                          endTime = endTime.AddHours(2);
                                          break;
                                      case "EDT": // 미 동부지역 여름
                                          endTime = endTime.AddHours(-4);
                                          break;
                                      case "EST": // 미 동부지역 겨울
                                          endTime = endTime.AddHours(-5);
                                          break;
                                      case "PST": // 미 서부지역 겨울
                                          endTime = endTime.AddHours(-8);
                                          break;
                                      case "KST": // 한국
                                          endTime = endTime.AddHours(9);
                                          break;
                                  }

                                  var stmtHistoryByDigest = Task.Run(async () => await dbConnector.GetEventStatementSummaryByDigestAsync(mySqlVersion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", startTime), string.Format("{0:yyyy-MM-dd HH:mm:ss}", endTime)))?.Result;
                                  var stmtHistory = Task.Run(async () => await dbConnector.GetEventStatementsHistoryAsync())?.Result;

                                  SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                  // Same guard as in the host branch: a zero uptime difference
                                  // divides by 1, and a negative rate becomes 0.
                                  uptime = (afterUptime - beforeUptime) == 0 ? 1 : (afterUptime - beforeUptime);
                                  dbUsageSummary.QueryPerSecond = (afterQueryPerSecond - beforeQueryPerSecond) / uptime < 0 ? 0 : (afterQueryPerSecond - beforeQueryPerSecond) / uptime;
                                  dbUsageSummary.ActiveConnection = activeConnecion;
                                  dbUsageSummary.MaxConnection = maxConnection;
                                  // Same hit-ratio formula as in the host branch. Unchanged
                                  // request counts use a divider of 1.
                                  var divider = AfterInnodb_buffer_pool_read_requests - BeforeInnodb_buffer_pool_read_requests == 0 ? 1 : AfterInnodb_buffer_pool_read_requests - BeforeInnodb_buffer_pool_read_requests;
                                  hitRatio = (float)(100 - ((100 * (AfterInnodb_buffer_pool_reads - BeforeInnodb_buffer_pool_reads)) / (divider)));
                                  dbUsageSummary.CacheHitRatio = hitRatio;
                                  dbUsageSummary.LockHolderCount = lockHolderCount;

                                  hostUsage.DbUsageSummary = dbUsageSummary;
                                  hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(processList, Newtonsoft.Json.Formatting.Indented));
                                  hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(stmtHistoryByDigest, Newtonsoft.Json.Formatting.Indented));
                              }
                          }
                          else if (host.Type == "RDS for PostgreSQL")
                          {
                              // RDS for PostgreSQL reuses the PostgreSQL metric path with no OS
                              // metrics. ProjectName, IpAddr and the other identifying fields stay
                              // unset.
                              using (PgSqlDbConnectForQuartz dbConnector = new PgSqlDbConnectForQuartz(host.IpAddr, host.Port, host.DbUserName, host.DbPassword, host.DbName))
                              {
                                  var statName = "[" + host.ServiceList + " STATISTICS]";

                                  var metricStatus = Task.Run(async () => await dbConnector.GetPgSqlMetricAsync())?.Result;
                                  var StatActivityList = Task.Run(async () => await dbConnector.GetPgSqlStatActivityListAsync())?.Result;
                                  var StatStatementList = Task.Run(async () => await dbConnector.GetPgStatStatementHistoryAsync())?.Result;

                                  SystemDTO.DbUsageSummary dbUsageSummary = new SystemDTO.DbUsageSummary();
                                  maxConnection = int.Parse(metricStatus.MaxConnections);
                                  dbUsageSummary.QueryPerSecond = float.Parse(metricStatus.Throughput);
                                  dbUsageSummary.ActiveConnection = int.Parse(metricStatus.Connections);
                                  dbUsageSummary.MaxConnection = maxConnection;
                                  dbUsageSummary.CacheHitRatio = float.Parse(metricStatus.CacheHitRatio);
                                  dbUsageSummary.IndexHitRatio = float.Parse(metricStatus.IndexHitRatio);
                                  dbUsageSummary.LockHolderCount = int.Parse(metricStatus.DeadLockCreationRate);

                                  hostUsage.DbUsageSummary = dbUsageSummary;
                                  hostUsage.ActiveSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatActivityList, Newtonsoft.Json.Formatting.Indented));
                                  hostUsage.ActiveSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(StatStatementList, Newtonsoft.Json.Formatting.Indented));
                              }
                          }
                          #endregion
                          // Reached for every host that neither broke out of the loop nor threw,
                          // including hosts of unknown type, whose record then holds only
                          // defaults.
                          resultList.Add(hostUsage);
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              // Because + binds tighter than ??, the stack trace is logged only when there is no
              // inner exception. With the blocking .Result calls, the inner exception is usually
              // the real error behind an AggregateException.
              _logger.LogError($"GetRealTimeHostUsageDetail Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
              // throw; rethrows the same exception with its stack intact, so the caller receives
              // the exception instead of any result.
              throw;
          }

          // Reached only when every project and host either finished or was skipped, or a break
          // ended a project's host loop early.
          return resultList;
      }
    }
}
