/*
 * Declares work for scheduled jobs: refreshing summary tables, running JMeter scenarios and
 * recording their results, sampling agent and host usage, sending alerts and daily reports,
 * generating reports and executing saved REST requests. Every member except ExportCSV and
 * SendDailyStatusReportAsync takes a connection string as an argument.
 */
using System.Data;
using System.Threading.Tasks;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using System.Collections.Generic;
using System;
using Backend.Models.ReportDTO;
using System.Threading;

namespace Backend.Services
{
    public interface IQuartzService
    {
        Task<bool> UpdateDefectSummaryAsync(string connectionString);
        DataTable ExportCSV(string logfile);
        /// <summary>
        /// Takes the identifying fields of a run together with its result and HTML report path.
        /// </summary>
        Task<bool> JMeterProcess_Exited(string connectionString, string projectName, string testId, string testCase, string testType, string startTime, string testResult, string htmlPath);
        Task<string> GetJMeterTestPeriod(string connectionString, string projectName, string testId, string testCase, string testType, string fileName);
        /// <summary>
        /// Unlike the JMeter service's RunScenarioAsync, this takes no start time, ramp-up or
        /// duration.
        /// </summary>
        Task<string> RunScenario(string projectName, string connectionString, string testId, string testCase, string testType, string agentList);
        Task<bool> UpdateAgentCpuUsage(string connectionString);
        /// <summary>
        /// Host credentials, database credentials, a key file and the service list all arrive as
        /// separate strings on each call.
        /// </summary>
        Task<bool> SaveHostUsageAsync(string connectionString, string webRootPath, string startDate, string endDate, string hostType, string host, string port, string alias, string userName, string password, string dbUserName, string dbPassword, string dbName, string keyFile, string servicePort, string serviceList);
        Task<bool> SendAlertAsync(string connectionString);
        Task<byte[]> GenerateReportAsync(string connectionString, string webRootPath, SearchCriteria searchCriteria);
        /// <summary>
        /// Sender settings, including whether email is enabled, are passed per call as strings.
        /// </summary>
        Task SendDailyStatusReportAsync(string emailEnabled, string emailFrom, string emailPassword, string to, string subject, string html, string attachment = null,  CancellationToken ct = default);
        Task<RestBuilder> GetRestBuilderListBySvc(string connectionString, string id);
        Task<List<RestBuilder>> GetRestBuilderList(string connectionString, string id, string testType, bool initEnabled);
        /// <summary>
        /// Returns one tuple per executed request, each holding two header lists, a string, a
        /// ResponseSummary, another string and the response variables.
        /// </summary>
        Task<List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>> ExecuteRestBuilderAsync(string connectionString, string id, string testCase, string testType, string testEnv, string buildNo, int runMode, string favoriteId);
        Task<bool> UpdateMonitoringStatistics(string connectionString);
        Task<bool> UpdateScenarioTestSummaryAsync(string connectionString);
        Task<bool> UpdateServiceTestSummaryAsync(string connectionString);
        Task<bool> UpdateTuningSummaryAsync(string connectionString);
        Task<bool> UpdateOperationalReadinessTestSummaryAsync(string connectionString);
        Task<bool> SaveWhatApApmDetail(string connectionString);
    }
}
