/*
 * Declares the system-wide contract: admin login and password, project, notification, Jira, tool,
 * environment, license and DBMS settings, users, teams and customers, notices, monitored hosts and
 * their settings, alerts, scheduled host-usage and APM jobs, and real-time and date-ranged usage
 * summaries for hosts, databases, web servers and WhatAp. Many queries come in three forms: a
 * synchronous one taking an explicit connectionString, a synchronous All variant without it, and
 * an async one. Load-generator agent members repeat the signatures found in ISubTestService.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.JiraDTO;
using Backend.Models.SubTestDTO;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using Backend.Models.UserDTO;

namespace Backend.Services
{
    public interface ISystemService
    {
        /// <summary>
        /// Synchronous, returning only a bool for the given AuthenticateRequest.
        /// </summary>
        bool AdminLogin(AuthenticateRequest model);
        Task<bool> UpdateNotificationSettingAsync(NotificationSetting model);
        Task<List<string>> GetProjectAllListAsync(string customer);
        Task<ProjectSetting> GetProjectSettingAsync();
        Task<bool> DeleteProjectAsync(string projectName);
        Task<NotificationSetting> GetNotificationSettingAsync();
        Task<JiraSetting> GetJiraSettingAsync();
        Task<bool> UpdateJiraSettingAsync(JiraSetting model);
        Task<ToolSetting> GetToolSettingAsync();
        /// <summary>
        /// Synchronous counterpart of GetToolSettingAsync that reads from an explicitly passed
        /// connectionString.
        /// </summary>
        ToolSetting GetToolSetting(string connectionString);
        Task<bool> UpdateToolSettingAsync(ToolSetting model);
        Task<bool> UpdateProjectSettingAsync(ProjectSetting model);
        bool UpdatePassword(string password);
        Task<bool> UpdateEnvironmentAsync(EnvironmentInfo model);
        Task<EnvironmentInfo> GetEnvironmentAsync();
        /// <summary>
        /// Takes one sqliteEnabled flag and returns a bool synchronously.
        /// </summary>
        bool UpdateDBMSSetting(bool sqliteEnabled);
        Task<bool> AddProjectAsync(string projectName);
        string GetProjectFolderPath();
        Task<TestManagerLicense> GetLicenseInfoAsync();
        Task<bool> RegisterLicenseAsync(CreateLicense model);
        /// <summary>
        /// These four load-generator members have the same signatures as in ISubTestService.
        /// </summary>
        Task<List<LoadGenerator>> GetAgentListAsync();
        Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr);
        Task<int> AddLoadGeneratorAsync(LoadGenerator model);
        Task<bool> DeleteLoadGeneratorAsync(string ipAddr);
        Task<List<string>> GetResponsibleTeamListAsync();
        Task<List<string>> GetTesterTeamListAsync();
        Task<List<string>> GetUserGroupListAsync(string groupName);
        Task<List<string>> GetTeamMemberListAsync(string team);
        Task<List<string>> GetTeamListAsync();
        Task<bool> ActivateProjectAsync(string active);
        Task<List<string>> GetActiveProjectListAsync(string customer);
        Task<List<string>> GetCustomerListAsync();
        /// <summary>
        /// The third parameter is spelled jirePassword; callers passing named arguments must use
        /// that spelling.
        /// </summary>
        Task<List<FieldDetail>> GetJiraFieldInfoAsync(string jiraServer, string jiraUserName, string jirePassword);
        Task<List<Notice>> GetNoticeAsync(PaginationFilter validFilter);
        Task<int> GetNoticeCountAsync();
        Task<bool> SaveNoticeAsync(Notice notice);
        Task<bool> DeleteNoticeAsync(string id);
        /// <summary>
        /// The allEnabled flag selects between result sets of the same Host list type.
        /// </summary>
        Task<List<Host>> GetHostListAsync(bool allEnabled);
        Task<Host> GetHostListByIpAddrAsync(string ipAddr);
        Task<bool> RegisterHostAsync(Host host, string monitoring);
        Task<bool> UpdateHostAsync(Host host, string monitoring);
        Task<bool> DeleteHostAsync(string ipAddr);
        /// <summary>
        /// Scheduling takes a projectName, while UnscheduleSaveHostUsageJob and GetJobStatusAsync
        /// identify a job by testName and key; the APM job methods follow the same split.
        /// </summary>
        Task ScheduleSaveHostUsageJob(string projectName);
        Task UnscheduleSaveHostUsageJob(string testName, string key);
        Task<List<AlertSetting>> GetAlertSettingAsync(bool hostListEnabled);
        Task<bool> SaveAlertSettingAsync(string hostList);
        /// <summary>
        /// Three forms of the alert summary: explicit connectionString, an All variant taking
        /// userName, and an async variant with the same parameters as the All one.
        /// </summary>
        List<AlertSummary> GetAlertSummary(string connectionString, string type, string period);
        List<AlertSummary> GetAlertSummaryAll(string type, string period, string userName);
        Task<List<AlertSummary>> GetAlertSummaryAsync(string type, string period, string userName);
        /// <summary>
        /// GetCountAsync takes type, level, userName and period but not readType or orderBy, so
        /// those two affect only this listing.
        /// </summary>
        Task<List<Alert>> GetAlertListAsync(PaginationFilter filter, string type, string level, string userName, string period, string readType, string orderBy);
        Task<int> GetCountAsync(string type, string level, string userName, string period);
        Task<bool> SaveAlertStatusAsync(string id);
        Task<bool> SaveAlertAsync(string receiver, string alertLevel, string entityType, string entityKey, string status);
        /// <summary>
        /// Returns the count as a string, read from the given connectionString.
        /// </summary>
        string GetTodayNoticeCount(string connectionString);
        Task<bool> GetJobStatusAsync(string testName, string key);
        /// <summary>
        /// Synchronous: takes address, port, credentials and a keyFile, and returns a Host
        /// directly.
        /// </summary>
        Host Connect(string ipAddr, string port, string userName, string password, string keyFile);
        Task<List<HostSetting>> GetHostSettingAsync(string ipAddr);
        Task<string> GetMySqlPidStatAsync(string ipAddr);
        Task<string> GetApacheMpmSettingAsync(string ipAddr);
        Task<string> GetNginxSettingAsync(string ipAddr);
        Task<string> GetMariaDBSettingAsync(string ipAddr);
        Task<string> GetMySqlSettingAsync(string ipAddr);
        /// <summary>
        /// The real-time usage queries pair a connectionString-and-projectName form with a
        /// parameterless All form; the WhatAp server variant takes only a connectionString.
        /// </summary>
        List<HostUsage> GetRealTimeHostUsageDetail(string connectionString, string projectName);
        List<HostUsage> GetRealTimeHostUsageDetailAll();
        Task<List<WebUsageSummary>> GetWebUsageSummaryAsync(string startDate, string endDate);
        Task<List<DbUsageSummary>> GetDbUsageSummaryAsync(string startDate, string endDate);
        Task<List<HostUsageSummary>> GetHostUsageSummaryAsync(string startDate, string endDate);
        Task<List<HostUsage>> GetHostUsageChartAsync(string startDate, string endDate, string hostName, string alias, string detailEnabled);
        List<HostUsageSummary> GetRealTimeHostUsageSummaryAll();
        List<DbUsageSummary> GetRealTimeDbUsageSummaryAll();
        List<WebUsageSummary> GetRealTimeWebUsageSummaryAll();
        List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummaryAll();
        List<HostUsageSummary> GetRealTimeHostUsageSummary(string connectionString, string projectName);
        List<DbUsageSummary> GetRealTimeDbUsageSummary(string connectionString, string projectName);
        List<WebUsageSummary> GetRealTimeWebUsageSummary(string connectionString, string projectName);
        List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummary(string connectionString);
        /// <summary>
        /// Unlike the date-ranged summaries, this one is keyed by execDate, testName and testType.
        /// </summary>
        Task<List<WhatApServerUsageSummary>> GetWhatApServerUsageSummaryAsync(string execDate, string testName, string testType);
        Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageSummaryAsync(string startDate, string endDate);
        Task ScheduleSaveApmDetailJob(string projectName);
        Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageChartAsync(string projectCode, string startDate, string endDate);
        List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringList(string connectionString);
        List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringListAll();
        Task UnscheduleSaveApmDetailJob(string testName, string key);
        /// <summary>
        /// The qualified name resolves to Backend.Helpers.Integration, which is not imported here.
        /// </summary>
        List<Helpers.Integration.WhatApExceptionHistory> GetRealTimeWhatapExceptionListAll();
        Task<List<Helpers.Integration.WhatApExceptionHistory>> GetWhatApExceptionListAsync(string projectCode, string startDate, string endDate);
    }
}
