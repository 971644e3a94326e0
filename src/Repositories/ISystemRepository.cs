/*
 * Declares the data-access contract for system administration and monitoring. It covers project
 * and schema lists, settings read and written as whole model objects, load generators and hosts
 * looked up by IP address, notices, alerts and usage summaries. Most members return a Task, but
 * several real-time reads are synchronous and take an explicit connection string, and these have
 * parameterless counterparts ending in All that return the same element type. Paged reads take a
 * PaginationFilter and pair with a separate count member, so a page and its total come from two
 * calls. Date ranges and periods are passed as strings, not DateTime values.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Helpers.Integration;
using Backend.Models;
using Backend.Models.SubTestDTO;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using Backend.Models.UserDTO;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Backend.Repositories
{
    public interface ISystemRepository
    {
        // 프로젝트 관리
        Task<bool> DeleteProjectAsync(string projectName);
        Task<List<string>> GetScehemaListAsync();
        /// <summary>
        /// The list is scoped by customer, the same argument GetActiveProjectListAsync takes.
        /// </summary>
        Task<List<string>> GetProjectAllListAsync(string customer);
        Task<ProjectSetting> GetProjectSettingAsync();
        Task<NotificationSetting> GetNotificationSettingAsync();
        Task<bool> UpdateNotificationSettingAsync(NotificationSetting model);
        Task<JiraSetting> GetJiraSettingAsync();
        Task<bool> UpdateJiraSettingAsync(JiraSetting model);
        Task<ToolSetting> GetToolSettingAsync();
        Task<bool> UpdateToolSettingAsync(ToolSetting model);
        /// <summary>
        /// Synchronous, and the only result is a bool, so the caller learns whether the login
        /// passed but gets no user object, unlike IUserRepository.AuthenticateAsync, which returns
        /// a User.
        /// </summary>
        bool AdminLogin(AuthenticateRequest model);
        bool UpdatePassword(string password);
        Task<bool> UpdateProjectSettingAsync(ProjectSetting model);
        Task<bool> UpdateEnvironmentAsync(EnvironmentInfo model);
        Task<EnvironmentInfo> GetEnvironmentAsync();
        /// <summary>
        /// Takes a single flag rather than a settings model and answers synchronously with a bool.
        /// </summary>
        bool UpdateDBMSSetting(bool bSQLiteEnabled);
        Task<bool> AddProjectAsync(string projectName);
        string GetProjectFolderPath();

        // AgentCtrl
        Task<List<LoadGenerator>> GetAgentListAsync();
        Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr);
        /// <summary>
        /// Returns an int where the other add and update members here return bool; lookup and
        /// removal both take the IP address, so callers find and remove a generator by its address.
        /// </summary>
        Task<int> AddLoadGeneratorAsync(LoadGenerator model);
        Task<bool> DeleteLoadGeneratorAsync(string ipAddr);

        // CommonAPI
        Task<List<string>> GetResponsibleTeamListAsync();
        Task<List<string>> GetTesterTeamListAsync();
        Task<List<string>> GetUserGroupListAsync(string groupName);
        Task<List<string>> GetTeamMemberListAsync(string team);
        Task<List<string>> GetTeamListAsync();
        Task<bool> RegisterLicenseAsync(CreateLicense model);
        Task<TestManagerLicense> GetLicenseInfoAsync();
        Task<bool> ActivateProjectAsync(string active);
        Task<List<string>> GetActiveProjectListAsync(string customer);
        Task<List<string>> GetCustomerListAsync();

        // Notice
        Task<List<Notice>> GetNoticeAsync(PaginationFilter validFilter);
        Task<int> GetNoticeCountAsync();
        Task<bool> SaveNoticeAsync(Notice notice);
        Task<bool> DeleteNoticeAsync(string id);

        // Collector
        ToolSetting GetToolSetting(string connectionString);

        // HostCtrl
        Task<List<Host>> GetHostListAsync(bool allEnabled);
        Task<Host> GetHostListByIpAddrAsync(string ipAddr);
        /// <summary>
        /// Register and update take the same pair: the Host plus a monitoring string passed beside
        /// it rather than inside it.
        /// </summary>
        Task<bool> RegisterHostAsync(Host host, string monitoring);
        Task<bool> UpdateHostAsync(Host host, string monitoring);
        Task<bool> DeleteHostAsync(string ipAddr);

        // Monitoring
        Task<List<AlertSetting>> GetAlertSettingAsync(bool hostListEnabled);
        /// <summary>
        /// Alert settings are read as a list of AlertSetting but saved from one hostList string, so
        /// the whole host selection travels in a single argument.
        /// </summary>
        Task<bool> SaveAlertSettingAsync(string hostList);
        /// <summary>
        /// Takes a connection string but no user name; GetAlertSummaryAll drops the connection
        /// string and adds userName, and GetAlertSummaryAsync takes the same three arguments as the
        /// All variant.
        /// </summary>
        List<AlertSummary> GetAlertSummary(string connectionString, string type, string period);
        List<AlertSummary> GetAlertSummaryAll(string type, string period, string userName);
        /// <summary>
        /// Returns one page of alerts; GetCountAsync receives only type, level, userName and
        /// period, so readType and orderBy are not among the arguments given for the total.
        /// </summary>
        Task<List<Alert>> GetAlertListAsync(PaginationFilter filter, string type, string level, string userName, string period, string readType, string orderBy);
        Task<int> GetCountAsync(string type, string level, string userName, string period);
        Task<bool> SaveAlertStatusAsync(string id);
        /// <summary>
        /// Creates an alert from five plain strings, while SaveAlertStatusAsync changes an existing
        /// one by id alone.
        /// </summary>
        Task<bool> SaveAlertAsync(string receiver, string alertLevel, string entityType, string entityKey, string status);
        Task<string> GetTodayNoticeCountAsync(string connectionString);
        
        // Monitoring Host
        Task<List<HostSetting>> GetHostSettingAsync(string ipAddr);

        Task<List<AlertSummary>> GetAlertSummaryAsync(string type, string period, string userName);
        /// <summary>
        /// These five per-service reads each take an IP address and return one string rather than a
        /// typed model, so any structure inside it is for the caller to interpret.
        /// </summary>
        Task<string> GetMySqlPidStatAsync(string ipAddr);
        Task<string> GetApacheMpmSettingAsync(string ipAddr);
        Task<string> GetNginxSettingAsync(string ipAddr);
        Task<string> GetMariaDBSettingAsync(string ipAddr);
        Task<string> GetMySqlSettingAsync(string ipAddr);

        List<HostUsage> GetRealTimeHostUsageDetail(string connectionString, string projectName);
        Task<List<WebUsageSummary>> GetWebUsageSummaryAsync(string startDate, string endDate);
        Task<List<DbUsageSummary>> GetDbUsageSummaryAsync(string startDate, string endDate);
        Task<List<HostUsageSummary>> GetHostUsageSummaryAsync(string startDate, string endDate);

        // Monitoring Host Chart
        Task<List<HostUsage>> GetHostUsageChartAsync(string startDate, string endDate, string hostName, string alias, string detailEnabled);

        // Monitoring RealTime
        List<HostUsageSummary> GetRealTimeHostUsageSummary(string connectionString, string projectName);
        List<DbUsageSummary> GetRealTimeDbUsageSummary(string connectionString, string projectName);
        List<WebUsageSummary> GetRealTimeWebUsageSummary(string connectionString, string projectName);

        /// <summary>
        /// Takes no project name, unlike the host, DB and web real-time reads; the dated variant
        /// filters by execDate, testName and testType instead.
        /// </summary>
        List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummary(string connectionString);
        Task<List<WhatApServerUsageSummary>> GetWhatApServerUsageSummaryAsync(string execDate, string testName, string testType);

        Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageSummaryAsync(string startDate, string endDate);
        /// <summary>
        /// Adds a projectCode to the date range taken by the summary above.
        /// </summary>
        Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageChartAsync(string projectCode, string startDate, string endDate);

        List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringList(string connectionString);

        // Monitoring All 
        List<HostUsageSummary> GetRealTimeHostUsageSummaryAll();
        List<DbUsageSummary> GetRealTimeDbUsageSummaryAll();
        List<WebUsageSummary> GetRealTimeWebUsageSummaryAll();
        List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummaryAll();
        List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringListAll();
        List<HostUsage> GetRealTimeHostUsageDetailAll();
        List<WhatApExceptionHistory> GetRealTimeWhatapExceptionListAll();
        /// <summary>
        /// The only asynchronous member in this group, taking a projectCode and date range like
        /// GetWhatApApmUsageChartAsync.
        /// </summary>
        Task<List<WhatApExceptionHistory>> GetWhatApExceptionListAsync(string projectCode, string startDate, string endDate);
    }
}
