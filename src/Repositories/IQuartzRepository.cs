/*
 * Declares the database work done outside a request: summary refreshes, JMeter result and CPU
 * usage capture, agent and host usage upkeep, alerts, and REST builder test runs with URL and
 * post-data substitution. Most members take an explicit connectionString instead of a configured
 * connection, so one implementation can target a different database on each call. GetDataFile and
 * the two Change methods take none and work on values passed in.
 */
using System.Data;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using QueryString = Backend.Models.SystemDTO.QueryString;
using static Backend.Repositories.IQuartzRepository;

namespace Backend.Repositories;

public interface IQuartzRepository
{
    Task<bool> UpdateDefectSummaryAsync(string connectionString);
    Task<bool> UpdateTestResult(string connectionString, string projectName, DataTable dtExportCSV,
        string testId, string testCase, string testType, string startTime, string testResult);
    Task<bool> InitialzeJmeterTable(string connectionString, string testName);
    Task<string> GetJMeterTestPeriod(string connectionString, string projectName, string testId,
        string testCase, string testType, string fileName);
    Task<bool> SaveCpuUsage(string projectName, string connectionString, string testCase, string testType,
        string testPeriod);
    Task<string> GetProjectFolderPath(string connectionString);
    Task<string> GetSysmonList(string projectName, string connectionString);
    Task<ToolSetting> GetToolSetting(string connectionString);
    Task<bool> ReleaseAgent(string connectionString);
    Task<bool> SaveAttachment(string connectionString, string id, string creator, string realfilePath,
        string fileName);
    Task<bool> UpdateAgentCpuUsage(string connectionString);
    /// <summary>
    /// Every host, credential and service setting is a separate string, so argument order must
    /// match exactly; two swapped adjacent strings still compile.
    /// </summary>
    Task<bool> SaveHostUsageAsync(string connectionString, string webRootPath, string startDate, string endDate,
        string hostType, string ipAddr, string port, string alias, string userName, string password,
        string dbUserName, string dbPassword, string dbName, string keyFile, string servicePort, string serviceList);
    Task<bool> SendAlertAsync(string connectionString);
    Task<RestBuilder> GetRestBuilderListBySvc(string connectionString, string id);
    Task<EnvironmentInfo> GetEnvironmentInfoAsync(string connectionString);
    /// <summary>
    /// This member is synchronous and takes no connection string.
    /// </summary>
    List<DataTable> GetDataFile(List<RestBuilder> rbList, string step);
    Task<List<RestBuilder>> GetRestBuilderList(string connectionString, string id, string testType, bool initEnabled);
    /// <summary>
    /// overallElapsedTime is a float, while build number, status and favoriteId are all strings.
    /// </summary>
    Task<bool> SaveTestResultAsync(string connectionString, string id, string testType, string buildno, float overallElapsedTime,
        string testResult, string overallStatus, string favoriteId);
    Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string connectionString, string id, string testType);
    Task<bool> UpdateMonitoringStatistics(string connectionString);
    /// <summary>
    /// Despite the Async suffix, these two members return a plain string, not a Task, and cannot be
    /// awaited.
    /// </summary>
    string ChangePostDataWithParamAsync(RestBuilder rb, List<ResponseVariable> varList, string paramDataList, int seq);
    string ChangeUrlWithQueryParamAsync(string url, List<QueryString> queryStrings, string paramDataList, int seq, List<ResponseVariable> varList);
    Task<bool> UpdateAsync(string connectionString, string id, RestBuilder rb);
    Task<string> SetRealUrlWithEnvironmentAsync(string connectionString, RestBuilder rb, string testEnv);
    Task<bool> UpdateScenarioTestSummaryAsync(string connectionString);
    Task<bool> UpdateServiceTestSummaryAsync(string connectionString);
    Task<bool> UpdateTuningSummaryAsync(string connectionString);
    Task<bool> UpdateOperationalReadinessTestSummaryAsync(string connectionString);
    Task<bool> SaveWhatApApmDetailAsync(string connectionString);
}
