/*
 * Application service that sits between callers and ISystemRepository: most members forward the
 * repository's result unchanged, while a few inspect it first and turn a false or missing result
 * into a BadRequestException or BizException. Beyond these pass-throughs it drives the shared
 * Quartz scheduler, registering per-project repeating jobs and later removing or checking them by
 * job name and group. For one of these jobs, every enabled host's connection details are flattened
 * into comma-separated job data, with key file paths resolved under the web root. It also opens
 * SSH and Jira sessions directly, to probe a host or to read Jira field metadata. Failures in
 * scheduler and SSH work are logged and then rethrown unchanged.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Models;
using Backend.Repositories;
using Quartz;
using JiraDTO = Backend.Models.JiraDTO;
using SubTestDTO = Backend.Models.SubTestDTO;
using SystemDTO = Backend.Models.SystemDTO;
using UserDTO = Backend.Models.UserDTO;

namespace Backend.Services
{
    /// <summary>
    /// Holds no mutable state of its own. Whether a job already exists in the scheduler is what
    /// decides whether a Schedule* call does anything.
    /// </summary>
    public class SystemService : ISystemService
    {
        /// <summary>
        /// Most methods return this repository's result as is. Agent lookup, load generator add and
        /// delete, and admin login check the result before returning.
        /// </summary>
        private readonly ISystemRepository _systemRepository;
        /// <summary>
        /// Jobs are keyed by name and group. Schedule* methods create a job only when GetJobDetail
        /// finds none under that key, so calling them twice for the same project leaves a single
        /// job.
        /// </summary>
        private readonly Quartz.IScheduler _scheduler;
        /// <summary>
        /// Maps a project name to the connection string that is handed to scheduled jobs.
        /// </summary>
        private readonly IUserOption _uOptions;
        private readonly Microsoft.Extensions.Logging.ILogger<SystemService> _logger;
        /// <summary>
        /// WebRootPath is used to build key file paths and is also passed to the host usage job as
        /// data.
        /// </summary>
        private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _webHostEnvironment;

        public SystemService(
            ISystemRepository sysInfoRepository
                , Quartz.IScheduler scheduler
                , IUserOption uOptions
                , Microsoft.Extensions.Logging.ILogger<SystemService> logger
                , Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment)
        {
            _systemRepository = sysInfoRepository;
            _scheduler = scheduler;
            _uOptions = uOptions;
            _logger = logger;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Members written as ISystemService.X are explicit interface implementations. They can be
        /// called only through an ISystemService reference, not on a variable typed SystemService.
        /// </summary>
        async Task<bool> ISystemService.DeleteProjectAsync(string projectName)
        {
            return await _systemRepository.DeleteProjectAsync(projectName);
        }

        async Task<List<string>> ISystemService.GetProjectAllListAsync(string customer)
        {
            // A null or empty customer returns the schema list instead of a customer-filtered
            // project list. For example, "" goes to GetScehemaListAsync, while "A" goes to
            // GetProjectAllListAsync("A").
            if(string.IsNullOrEmpty(customer))
            {
                var project = await _systemRepository.GetScehemaListAsync();
                return project;
            }
            else
            {
                var project = await _systemRepository.GetProjectAllListAsync(customer);
                return project;
            }
        }

        async Task<SystemDTO.ProjectSetting> ISystemService.GetProjectSettingAsync()
        {
            return await _systemRepository.GetProjectSettingAsync();
        }

        async Task<SystemDTO.NotificationSetting> ISystemService.GetNotificationSettingAsync()
        {
            return await _systemRepository.GetNotificationSettingAsync();
        }

        async Task<bool> ISystemService.UpdateNotificationSettingAsync(SystemDTO.NotificationSetting model)
        {
            return await _systemRepository.UpdateNotificationSettingAsync(model);
        }

        bool ISystemService.AdminLogin(UserDTO.AuthenticateRequest model)
        {
            var result = _systemRepository.AdminLogin(model);
            // The repository's false becomes a BadRequestException saying the email or password is
            // wrong, so a normal return from this method is always true.
            if(!result)
            {
                throw new BadRequestException("Email 또는 패스워드가 올바르지 않습니다.");
            }

            return result;
        }

        async Task<SystemDTO.JiraSetting> ISystemService.GetJiraSettingAsync()
        {
            return await _systemRepository.GetJiraSettingAsync();
        }

        async Task<bool> ISystemService.UpdateJiraSettingAsync(SystemDTO.JiraSetting model)
        {
            return await _systemRepository.UpdateJiraSettingAsync(model);
        }

        async Task<SystemDTO.ToolSetting> ISystemService.GetToolSettingAsync()
        {
            return await _systemRepository.GetToolSettingAsync();
        }

        async Task<bool> ISystemService.UpdateToolSettingAsync(SystemDTO.ToolSetting model)
        {
            return await _systemRepository.UpdateToolSettingAsync(model);
        }

        async Task<bool> ISystemService.UpdateProjectSettingAsync(SystemDTO.ProjectSetting model)
        {
            return await _systemRepository.UpdateProjectSettingAsync(model);
        }

        bool ISystemService.UpdatePassword(string password)
        {
            return _systemRepository.UpdatePassword(password);
        }

        async Task<bool> ISystemService.UpdateEnvironmentAsync(SystemDTO.EnvironmentInfo model)
        {
            return await _systemRepository.UpdateEnvironmentAsync(model);
        }

        async Task<SystemDTO.EnvironmentInfo> ISystemService.GetEnvironmentAsync()
        {
            return await _systemRepository.GetEnvironmentAsync();
        }

        bool ISystemService.UpdateDBMSSetting(bool sqliteEnabled)
        {
            return _systemRepository.UpdateDBMSSetting(sqliteEnabled);
        }


        /// <summary>
        /// From here on members are public, so they can be called directly on SystemService as well
        /// as through the interface.
        /// </summary>
        public async Task<bool> AddProjectAsync(string projectName)
        {
            return await _systemRepository.AddProjectAsync(projectName);
        }

        public string GetProjectFolderPath()
        {
            return _systemRepository.GetProjectFolderPath();
        }

        public async Task<TestManagerLicense> GetLicenseInfoAsync()
        {
            return await _systemRepository.GetLicenseInfoAsync();
        }

        public async Task<bool> RegisterLicenseAsync(CreateLicense model)
        {
            return await _systemRepository.RegisterLicenseAsync(model);
        }

        public async Task<List<SubTestDTO.LoadGenerator>> GetAgentListAsync()
        {
            return await _systemRepository.GetAgentListAsync();
        }

        public async Task<SubTestDTO.LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr)
        {
            var agent = await _systemRepository.GetAgentListByIpAddrAsync(ipAddr);
            // A null agent is reported as a BadRequestException (no target agent). Otherwise the
            // repository object is returned as is, whatever its IpAddr holds.
            if (agent == null)
            {
                throw new BadRequestException("대상 에이전트가 없습니다.");
            }
            return agent;
        }

        /// <summary>
        /// Registers a load generator after two checks; either check fails with a
        /// BadRequestException before anything is written.
        /// </summary>
        public async Task<int> AddLoadGeneratorAsync(SubTestDTO.LoadGenerator model)
        {
            // The lookup goes through GetAgentListByIpAddrAsync, so a null from the repository
            // surfaces as that method's exception. A returned agent with a non-empty IpAddr counts
            // as already registered.
            var result = await GetAgentListByIpAddrAsync(model.IpAddr);
            if (!string.IsNullOrEmpty(result.IpAddr))
            {
                throw new BadRequestException("부하발생기가 이미 등록되어 있습니다.");
            }

            var agents = await GetAgentListAsync();
            // Util.GetIP supplies this machine's address, which is compared against every agent
            // already stored.
            var controlllerIP = Util.GetIP();
            if(agents.Count > 0)
            {
                foreach(var agent in agents)
                {
                    if(agent.IpAddr == controlllerIP)
                    {
                        throw new BadRequestException("부하발생기를 두대 이상 사용할 경우 Controller는 제외되어야 합니다.");
                    }
                }
            }
            
            // Returns the repository's int result unchanged.
            return await _systemRepository.AddLoadGeneratorAsync(model);
        }

        public async Task<bool> DeleteLoadGeneratorAsync(string ipAddr)
        {
            var result = await GetAgentListByIpAddrAsync(ipAddr);
            // Uses the same null handling as the add path. An agent returned with an empty IpAddr
            // is treated as not found, and only a non-empty one reaches the delete.
            if (string.IsNullOrEmpty(result.IpAddr))
            {
                throw new BadRequestException("검색 결과가 없습니다.");
            }

            return await _systemRepository.DeleteLoadGeneratorAsync(ipAddr);
        }

        public async Task<List<string>> GetTeamMemberListAsync(string team)
        {
            return await _systemRepository.GetTeamMemberListAsync(team);
        }

        public async Task<List<string>> GetResponsibleTeamListAsync()
        {
            return await _systemRepository.GetResponsibleTeamListAsync();
        }

        public async Task<List<string>> GetTesterTeamListAsync()
        {
            return await _systemRepository.GetTesterTeamListAsync();
        }

        public async Task<List<string>> GetUserGroupListAsync(string groupName)
        {
            return await _systemRepository.GetUserGroupListAsync(groupName);
        }

        public async Task<List<string>> GetTeamListAsync()
        {
            return await _systemRepository.GetTeamListAsync();
        }

        public async Task<bool> ActivateProjectAsync(string active)
        {
            return await _systemRepository.ActivateProjectAsync(active);
        }

        public async Task<List<string>> GetActiveProjectListAsync(string customer)
        {
            return await _systemRepository.GetActiveProjectListAsync(customer);
        }

        public async Task<List<string>> GetCustomerListAsync()
        {
            return await _systemRepository.GetCustomerListAsync();
        }

        public async Task<List<JiraDTO.FieldDetail>> GetJiraFieldInfoAsync(string jiraServer, string jiraUserName, string jirePassword)
        {
            // Opens a fresh Jira session on each call. The using block disposes it on both the
            // success path and the throwing path.
            using (Jira jira = new())
            {
                var loginResult = await jira.LoginAsync(jiraServer, jiraUserName, jirePassword);
                // A failed login is raised as a BizException rather than returned as an empty
                // field list.
                if (!loginResult)
                {
                    throw new BizException("Jira 로그인이 실패하였습니다. 관리자에게 문의하시기 바랍니다.");
                }

                return await jira.GetFieldASync();
            }
        }

        /// <summary>
        /// Returns one page as shaped by the PaginationFilter. GetNoticeCountAsync below takes no
        /// filter and supplies the count separately.
        /// </summary>
        public async Task<List<Notice>> GetNoticeAsync(Helpers.Filters.PaginationFilter validFilter)
        {
            return await _systemRepository.GetNoticeAsync(validFilter);
        }

        public async Task<int> GetNoticeCountAsync()
        {
            return await _systemRepository.GetNoticeCountAsync();
        }

        public async Task<bool> SaveNoticeAsync(Notice notice)
        {
            return await _systemRepository.SaveNoticeAsync(notice);
        }

        public async Task<bool> DeleteNoticeAsync(string id)
        {
            return await _systemRepository.DeleteNoticeAsync(id);
        }

        public SystemDTO.ToolSetting GetToolSetting(string connectionString)
        {
            return _systemRepository.GetToolSetting(connectionString);
        }

        /// <summary>
        /// Returns the repository task directly instead of awaiting it, so no async state machine
        /// is added here. GetHostListByIpAddrAsync below does the same.
        /// </summary>
        public Task<List<SystemDTO.Host>> GetHostListAsync(bool allEnabled)
        {
            return _systemRepository.GetHostListAsync(allEnabled);
        }

        public Task<SystemDTO.Host> GetHostListByIpAddrAsync(string ipAddr)
        {
            return _systemRepository.GetHostListByIpAddrAsync(ipAddr);
        }

        public async Task<bool> RegisterHostAsync(SystemDTO.Host host, string monitoring)
        {
            return await _systemRepository.RegisterHostAsync(host, monitoring);
        }

        public async Task<bool> UpdateHostAsync(SystemDTO.Host host, string monitoring)
        {
            return await _systemRepository.UpdateHostAsync(host, monitoring);
        }

        public async Task<bool> DeleteHostAsync(string ipAddr)
        {
            return await _systemRepository.DeleteHostAsync(ipAddr);
        }

        /// <summary>
        /// Creates one repeating job per project. If a job named {projectName}_saveHostUsage
        /// already exists in group monitor, nothing changes, and the existing job keeps the host
        /// data it was originally built with.
        /// </summary>
        public async Task ScheduleSaveHostUsageJob(string projectName)
        {
            try
            {
                // Resolved before the existence check, so it runs even when no job ends up being
                // created.
                var connectionString = _uOptions.GetConnectionSettings(projectName);

                // One builder per job data field. Each host appends one value plus a comma to
                // every builder, so the nth entry in each list belongs to the nth host.
                System.Text.StringBuilder sbHostType = new();
                System.Text.StringBuilder sbIpAddr = new();
                System.Text.StringBuilder sbPort = new();
                System.Text.StringBuilder sbAlias = new();
                System.Text.StringBuilder sbUserName = new();
                System.Text.StringBuilder sbPassword = new();
                System.Text.StringBuilder sbDbUserName = new();
                System.Text.StringBuilder sbDbPassword = new();
                System.Text.StringBuilder sbDbName = new();
                System.Text.StringBuilder sbKeyFile = new();
                System.Text.StringBuilder sbServicePort = new();
                System.Text.StringBuilder sbServiceList = new();

                var monitorJob = await _scheduler.GetJobDetail(new Quartz.JobKey($"{projectName}_saveHostUsage", $"monitor"));

                if (monitorJob == null)
                {
                    // Passes allEnabled true to the repository's host query. An empty result still
                    // schedules a job, with all host fields as empty strings.
                    var hostList = await GetHostListAsync(true);
                    if (hostList.Count > 0)
                    {
                        foreach (var host in hostList)
                        {
                            sbHostType.Append(host.Type);
                            sbHostType.Append(",");
                            sbIpAddr.Append(host.IpAddr);
                            sbIpAddr.Append(",");
                            sbPort.Append(host.Port);
                            sbPort.Append(",");
                            sbAlias.Append(host.Alias);
                            sbAlias.Append(",");
                            sbUserName.Append(host.UserName);
                            sbUserName.Append(",");
                            sbPassword.Append(host.Password);
                            sbPassword.Append(",");
                            // An empty DB user, DB password, DB name, key file, service port or
                            // service list is written as N/A so the slot is not blank. For
                            // example, hosts with DbName db1 and with no DbName give dbName
                            // "db1,N/A". Type, address, port, alias, user name and password are
                            // appended as they are.
                            var dbUserName = string.IsNullOrEmpty(host.DbUserName) ? "N/A" : host.DbUserName;
                            sbDbUserName.Append(dbUserName);
                            sbDbUserName.Append(",");
                            var dbPassword = string.IsNullOrEmpty(host.DbPassword) ? "N/A" : host.DbPassword;
                            sbDbPassword.Append(dbPassword);
                            sbDbPassword.Append(",");
                            var dbName = string.IsNullOrEmpty(host.DbName) ? "N/A" : host.DbName;
                            sbDbName.Append(dbName);
                            sbDbName.Append(",");
                            var fileName = host.KeyFile;
                            // Only paths containing a backslash are cut to their last segment, so
                            // C:\keys\web01.ppk becomes web01.ppk. Any other value passes through
                            // whole.
                            if (!string.IsNullOrEmpty(fileName) && fileName.Contains("\\"))
                            {
                                var fileNameArr = fileName.Split('\\');
                                fileName = fileNameArr[fileNameArr.Length-1];
                            }
                            // The key is expected under the web root's download/ppk folder, for
                            // example WebRootPath/download/ppk/web01.ppk. The emptiness test reads
                            // host.KeyFile, so an empty original gives N/A.
                            var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                            _logger.LogInformation($"fileName : {fileName}, _webHostEnvironment.WebRootPath : {_webHostEnvironment.WebRootPath}, keyFile: {keyFile}");
                            sbKeyFile.Append(keyFile);
                            sbKeyFile.Append(",");
                            var portList = string.IsNullOrEmpty(host.ServicePort) ? "N/A" : host.ServicePort;
                            sbServicePort.Append(portList);
                            sbServicePort.Append(',');
                            var serviceList = string.IsNullOrEmpty(host.ServiceList) ? "N/A" : host.ServiceList;
                            sbServiceList.Append(serviceList);
                            sbServiceList.Append(',');
                        }
                    }
                    var job = Quartz.JobBuilder.Create<Helpers.Quartz.SaveHostUsageJob>()
                                .WithIdentity($"{projectName}_saveHostUsage", $"monitor")
                                .UsingJobData("connectionString", connectionString)
                                .UsingJobData("hostType", sbHostType.ToString().TrimEnd(','))
                                .UsingJobData("ipAddr", sbIpAddr.ToString().TrimEnd(','))
                                .UsingJobData("port", sbPort.ToString().TrimEnd(','))
                                .UsingJobData("alias", sbAlias.ToString().TrimEnd(','))
                                .UsingJobData("userName", sbUserName.ToString().TrimEnd(','))
                                .UsingJobData("password", sbPassword.ToString().TrimEnd(','))
                                .UsingJobData("dbUserName", sbDbUserName.ToString().TrimEnd(','))
                                .UsingJobData("dbPassword", sbDbPassword.ToString().TrimEnd(','))
                                .UsingJobData("dbName", sbDbName.ToString().TrimEnd(','))
                                .UsingJobData("keyFile", sbKeyFile.ToString().TrimEnd(','))
                                .UsingJobData("servicePort", sbServicePort.ToString().TrimEnd(','))
                                .UsingJobData("serviceList", sbServiceList.ToString().TrimEnd(','))
                                .UsingJobData("webRootPath", _webHostEnvironment.WebRootPath)
                                .UsingJobData("startDate", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now))
                                .Build();

                    // [SEQ] Quartz.Net Start When
                    var trigger = Quartz.TriggerBuilder.Create()
                        .WithIdentity($"{projectName}_saveHostUsage", $"monitor")
                        .WithSimpleSchedule(x => x
                            .WithIntervalInSeconds(15)
                            .RepeatForever())
                        .WithPriority(1)
                        .Build();

                    // With no StartAt, the trigger fires at once and then every 15 seconds with no
                    // end, until it is unscheduled. The trigger's name and group match the job's,
                    // so the Unschedule methods find both with the same pair.
                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception e)
            {
                // Logs the inner exception's message when there is one, otherwise the outer
                // message plus its stack. throw; then rethrows the original exception with its
                // stack intact. The other catch blocks in this class follow the same pattern.
                _logger.LogError("ScheduleSaveHostUsageJob Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// Removes a trigger by name and group; nothing happens unless a job exists under the same
        /// pair. To stop the job created above, pass {projectName}_saveHostUsage and monitor.
        /// </summary>
        public async Task UnscheduleSaveHostUsageJob(string testName, string key)
        {
            try
            {
                var monitorJob = await _scheduler.GetJobDetail(new Quartz.JobKey(testName, key));
                if (monitorJob != null)
                {
                    // Quartz deletes a non-durable job once its last trigger is unscheduled. The
                    // jobs built in this class are not marked durable, so afterwards GetJobDetail
                    // returns null and the matching Schedule* method can create the job again.
                    await _scheduler.UnscheduleJob(new Quartz.TriggerKey(testName, key));
                }
            }
            catch (Exception e)
            {
                _logger.LogError("UnscheduleSaveHostUsageJob Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
        }

        /// <summary>
        /// Same steps as UnscheduleSaveHostUsageJob. The job created by ScheduleSaveApmDetailJob is
        /// named {projectName}_saveApmDetail in group whatap-monitoring.
        /// </summary>
        public async Task UnscheduleSaveApmDetailJob(string testName, string key)
        {
            try
            {
                var monitorJob = await _scheduler.GetJobDetail(new Quartz.JobKey(testName, key));
                if (monitorJob != null)
                {
                    await _scheduler.UnscheduleJob(new Quartz.TriggerKey(testName, key));
                }
            }
            catch (Exception e)
            {
                _logger.LogError("UnscheduleSaveHostUsageJob Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
        }

        public async Task<bool> GetJobStatusAsync(string testName, string key)
        {
            bool result = false;

            try
            {
                var monitorJob = await _scheduler.GetJobDetail(new Quartz.JobKey(testName, key));
                // True means only that a job detail exists under that name and group. Trigger
                // state, such as paused or finished, is not checked.
                if (monitorJob != null)
                {
                    return (result = true);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("GetJobStatusAsync Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
            return result;
        }

        public async Task<List<SystemDTO.AlertSetting>> GetAlertSettingAsync(bool hostListEnabled)
        {
            return await _systemRepository.GetAlertSettingAsync(hostListEnabled);
        }

        public async Task<bool> SaveAlertSettingAsync(string hostList)
        {
            return await _systemRepository.SaveAlertSettingAsync(hostList);
        }

        public List<SystemDTO.AlertSummary> GetAlertSummaryAll(string type, string period, string userName)
        {
            return _systemRepository.GetAlertSummaryAll(type, period, userName);
        }

        /// <summary>
        /// Every filter value goes to the repository without checks here. Paging comes from the
        /// PaginationFilter, and GetCountAsync below takes the same type, level, user name and
        /// period but no paging.
        /// </summary>
        public async Task<List<SystemDTO.Alert>> GetAlertListAsync(Helpers.Filters.PaginationFilter filter, string type, string level, string userName, string period, string readType, string orderBy)
        {
            return await _systemRepository.GetAlertListAsync(filter, type, level, userName, period, readType, orderBy);
        }

        public async Task<int> GetCountAsync(string type, string level, string userName, string period)
        {
            return await _systemRepository.GetCountAsync(type, level, userName, period);
        }

        public async Task<bool> SaveAlertStatusAsync(string id)
        {
            return await _systemRepository.SaveAlertStatusAsync(id);
        }

        public async Task<bool> SaveAlertAsync(string receiver, string alertLevel, string entityType, string entityKey, string status)
        {
            return await _systemRepository.SaveAlertAsync(receiver, alertLevel, entityType, entityKey, status);
        }

        public string GetTodayNoticeCount(string connectionString)
        {
            // A synchronous wrapper. Task.Run moves the repository call to the thread pool, so its
            // await does not resume on the caller's context, and .Result blocks until it finishes.
            // A failure arrives wrapped in an AggregateException.
            return Task.Run(async () =>  await _systemRepository.GetTodayNoticeCountAsync(connectionString)).Result;
        }

        /// <summary>
        /// Probes a host over SSH and returns a filled Host without saving it. Registering the host
        /// is left to the caller, for example through RegisterHostAsync.
        /// </summary>
        public SystemDTO.Host Connect(string ipAddr, string port, string userName, string password, string keyFile)
        {
            SystemDTO.Host result = new();
            try
            {
                using (SshHandler ssh = new())
                {
                    // If the connect or any probe throws, the using block still disposes the
                    // handler, and the error is logged and rethrown. A partly filled Host is
                    // therefore never returned.
                    ssh.Connect(ipAddr, port, userName, password, keyFile);
                    result.HostName = ssh.GetHostName();
                    result.IpAddr = ipAddr;
                    result.UserName = userName;
                    // The password and key file path are copied into the result exactly as they
                    // were passed in.
                    result.Password = password;
                    result.KeyFile = keyFile;
                    result.OSVersion = ssh.GetOsVersion();
                    result.CpuNum = ssh.GetCpuInfo();
                    result.MemorySize = ssh.GetMemoryInfo();
                    result.DiskInfo = ssh.GetDiskDeviceName();
                    result.NetworkInfo = ssh.GetNetworkDeviceName();
                    // Service port and service list start as empty strings and Active is set to Y.
                    // The returned host is therefore marked enabled, with no service ports or
                    // services recorded.
                    result.ServicePort = string.Empty;
                    result.ServiceList = string.Empty;
                    result.Active = "Y";
                    ssh.Close();
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Connect Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
            return result;
        }

        public async Task<List<SystemDTO.HostSetting>> GetHostSettingAsync(string ipAddr)
        {
            return await _systemRepository.GetHostSettingAsync(ipAddr);
        }

        public Task<List<SystemDTO.AlertSummary>> GetAlertSummaryAsync(string type, string period, string userName)
        {
            return _systemRepository.GetAlertSummaryAsync(type, period, userName);
        }

        public async Task<string> GetMySqlPidStatAsync(string ipAddr)
        {
            return await _systemRepository.GetMySqlPidStatAsync(ipAddr);
        }

        public async Task<string> GetApacheMpmSettingAsync(string ipAddr)
        {
            return await _systemRepository.GetApacheMpmSettingAsync(ipAddr);
        }

        public async Task<string> GetNginxSettingAsync(string ipAddr)
        {
            return await _systemRepository.GetNginxSettingAsync(ipAddr);
        }

        public async Task<string> GetMariaDBSettingAsync(string ipAddr)
        {
            return await _systemRepository.GetMariaDBSettingAsync(ipAddr);
        }

        public async Task<string> GetMySqlSettingAsync(string ipAddr)
        {
            return await _systemRepository.GetMySqlSettingAsync(ipAddr);
        }

        /// <summary>
        /// Takes the connection string and project name from the caller, unlike the date-range
        /// usage queries that follow.
        /// </summary>
        public List<SystemDTO.HostUsage> GetRealTimeHostUsageDetail(string connectionString, string projectName)
        {
            return _systemRepository.GetRealTimeHostUsageDetail(connectionString, projectName);
        }

        public async Task<List<SystemDTO.WebUsageSummary>> GetWebUsageSummaryAsync(string startDate, string endDate)
        {
            return await _systemRepository.GetWebUsageSummaryAsync(startDate, endDate);
        }

        public async Task<List<SystemDTO.DbUsageSummary>> GetDbUsageSummaryAsync(string startDate, string endDate)
        {
            return await _systemRepository.GetDbUsageSummaryAsync(startDate, endDate);
        }

        public async Task<List<SystemDTO.HostUsageSummary>> GetHostUsageSummaryAsync(string startDate, string endDate)
        {
            return await _systemRepository.GetHostUsageSummaryAsync(startDate, endDate);
        }

        public async Task<List<SystemDTO.HostUsage>> GetHostUsageChartAsync(string startDate, string endDate, string hostName, string alias, string detailEnabled)
        {
            return await _systemRepository.GetHostUsageChartAsync(startDate, endDate, hostName, alias, detailEnabled);
        }

        public List<SystemDTO.HostUsageSummary> GetRealTimeHostUsageSummary(string connectionString, string projectName)
        {
            return _systemRepository.GetRealTimeHostUsageSummary(connectionString, projectName);
        }

        public List<SystemDTO.DbUsageSummary> GetRealTimeDbUsageSummary(string connectionString, string projectName)
        {
            return _systemRepository.GetRealTimeDbUsageSummary(connectionString, projectName);
        }

        public List<SystemDTO.WebUsageSummary> GetRealTimeWebUsageSummary(string connectionString, string projectName)
        {
            return _systemRepository.GetRealTimeWebUsageSummary(connectionString, projectName);
        }

        public List<SystemDTO.WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummary(string connectionString)
        {
            return _systemRepository.GetRealTimeWhatApServerUsageSummary(connectionString);
        }

        public async Task<List<SystemDTO.WhatApServerUsageSummary>> GetWhatApServerUsageSummaryAsync(string execDate, string testName, string testType)
        {
            return await _systemRepository.GetWhatApServerUsageSummaryAsync(execDate, testName, testType);
        }

        public Task<List<SystemDTO.WhatApApmUsageSummary>> GetWhatApApmUsageSummaryAsync(string startDate, string endDate)
        {
            return _systemRepository.GetWhatApApmUsageSummaryAsync(startDate, endDate);
        }

        /// <summary>
        /// Follows the same pattern as ScheduleSaveHostUsageJob, but the job needs only the
        /// connection string. Job and trigger share the name {projectName}_saveApmDetail in group
        /// whatap-monitoring, and the trigger repeats every 15 seconds without end.
        /// </summary>
        public async Task ScheduleSaveApmDetailJob(string projectName)
        {
            try
            {
                var connectionString = _uOptions.GetConnectionSettings(projectName);

                // If a job already exists under this key, the call does nothing, so repeated calls
                // for one project leave a single job.
                var monitorJob = await _scheduler.GetJobDetail(new Quartz.JobKey($"{projectName}_saveApmDetail", $"whatap-monitoring"));

                if (monitorJob == null)
                {
                    // [SEQ] job & job parameters definition first
                    var job = Quartz.JobBuilder.Create<Helpers.Quartz.SaveWhatapApmDetailJob>()
                                .WithIdentity($"{projectName}_saveApmDetail", $"whatap-monitoring")
                                .UsingJobData("connectionString", connectionString)
                                .Build();

                    // [SEQ] Quartz.Net Start When
                    var trigger = Quartz.TriggerBuilder.Create()
                        .WithIdentity($"{projectName}_saveApmDetail", $"whatap-monitoring")
                        .WithSimpleSchedule(x => x
                            .WithIntervalInSeconds(15)
                            .RepeatForever())
                        .WithPriority(1)
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("ScheduleSaveApmDetailJob Error : " + (e.InnerException?.Message ?? (e.Message + "\r\n" + e.StackTrace)));
                throw;
            }
        }

        public async Task<List<SystemDTO.WhatApApmUsageSummary>> GetWhatApApmUsageChartAsync(string projectCode, string startDate, string endDate)
        {
            return await _systemRepository.GetWhatApApmUsageChartAsync(projectCode, startDate, endDate);
        }

        public async Task<List<Helpers.Integration.WhatApExceptionHistory>> GetWhatApExceptionListAsync(string projectCode, string startDate, string endDate)
        {
            return await _systemRepository.GetWhatApExceptionListAsync(projectCode, startDate, endDate);
        }

        public List<SystemDTO.WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringList(string connectionString)
        {
            return _systemRepository.GetRealTimeWhatapApmMonitoringList(connectionString);
        }

        /// <summary>
        /// The *All realtime reads take no project name or connection string, unlike the
        /// per-project realtime reads above. What data they cover is decided entirely in the
        /// repository.
        /// </summary>
        public List<SystemDTO.HostUsageSummary> GetRealTimeHostUsageSummaryAll()
        {
            return _systemRepository.GetRealTimeHostUsageSummaryAll();
        }

        public List<SystemDTO.DbUsageSummary> GetRealTimeDbUsageSummaryAll()
        {
            return _systemRepository.GetRealTimeDbUsageSummaryAll();
        }

        public List<SystemDTO.WebUsageSummary> GetRealTimeWebUsageSummaryAll()
        {
            return _systemRepository.GetRealTimeWebUsageSummaryAll();
        }

        public List<SystemDTO.WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummaryAll()
        {
            return _systemRepository.GetRealTimeWhatApServerUsageSummaryAll();
        }

        public List<SystemDTO.WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringListAll()
        {
            return _systemRepository.GetRealTimeWhatapApmMonitoringListAll();
        }

        public List<Helpers.Integration.WhatApExceptionHistory> GetRealTimeWhatapExceptionListAll()
        {
            return _systemRepository.GetRealTimeWhatapExceptionListAll();
        }

        public List<SystemDTO.HostUsage> GetRealTimeHostUsageDetailAll()
        {
            return _systemRepository.GetRealTimeHostUsageDetailAll();
        }

        /// <summary>
        /// A synchronous alert summary keyed by an explicit connection string. GetAlertSummaryAsync
        /// and GetAlertSummaryAll above take a user name instead.
        /// </summary>
        public List<SystemDTO.AlertSummary> GetAlertSummary(string connectionString, string type, string period)
        {
            return _systemRepository.GetAlertSummary(connectionString, type, period);
        }
    }
}
