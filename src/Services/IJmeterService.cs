/*
 * Declares the JMeter test workflow: launching and stopping runs, copying test data to agents,
 * turning a log file into a DataTable and storing it as a test result, and reading stored results
 * back as summaries, charts and error lists. Most stored-result queries are keyed by test id, test
 * case, test type and execution date. A second group reads live figures for a run from a
 * connection string, a run id and a sampler type. This group returns models from the InfluxDB DTO
 * namespace.
 */
using Backend.Models;
using Backend.Models.DashboardDTO;
using Backend.Models.InfluxdDBDTO;
using Backend.Models.JmeterDTO;
using Backend.Models.SubTestDTO;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IJmeterService
    {
        /// <summary>
        /// Builds a DataTable from a log file path. UpdateTestResultAsync takes the same DataTable
        /// type as its first argument.
        /// </summary>
        DataTable ExportCSV(string logfile);
        Task<bool> LaunchJMeterAsync();
        bool OpenScenario(string testId, string testCase, string testType);
        /// <summary>
        /// Run settings such as the agent list, ramp-up and duration are passed as strings, and the
        /// outcome comes back as a string rather than a bool.
        /// </summary>
        Task<string> RunScenarioAsync(string testId, string testCase, string testType, string startTime, string agentList, string rampUp, string duration);
        Task<bool> UpdateTestResultAsync(DataTable dtExportCSV, string testId, string testCase, string testType, string startTime, string testResult, string duration, string rampUp);
        Task<string> GetJMeterTestPeriodAsync(string testId, string testCase, string testType, string startTime, string fileName);
        Task<string> GetJMeterHTMLFileNameAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestResultUser>> GetUserChartAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestResultSummary>> GetTestResultSummaryAsync(string testId, string testCase, string testType, string execDate);
        /// <summary>
        /// Throughput charts take a scalingFactor string, which the response-time and user charts
        /// do not.
        /// </summary>
        Task<List<TestResultTotalTps>> GetTotalTpsChartAsync(string testId, string testCase, string testType, string execDate, string scalingFactor);
        Task<List<TestResultTps>> GetTpsChartAsync(string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor);
        Task<List<TestResultRt>> GetRtChartAsync(string testId, string testCase, string testType, string execDate, string transaction);
        Task<bool> StopTestScenarioAsync();
        /// <summary>
        /// Agents are passed as one string rather than as a list.
        /// </summary>
        bool CopyJMeterDataToAgent(string testName, string testType, string agents);
        Task<List<string>> GetTransactionListByCsvAsync(string fileName);
        /// <summary>
        /// Takes a host address with a user name and password on each call.
        /// </summary>
        Task<bool> StartJmeterServerAsync(string ipAddr, string userName, string password);
        /// <summary>
        /// Transactions can be listed from a JMX test plan synchronously, from a CSV file, or from
        /// a stored run by execution date.
        /// </summary>
        List<string> GetTransactionListByJmx(string testId, string testCase, string testType);
        Task<List<string>> GetTransactionListAsync(string testId, string testCase, string testType, string execDate);
        Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate);
        /// <summary>
        /// Every figure, counts and rates included, is passed as a string, unlike the LoadRunner
        /// counterpart, which takes floats and ints.
        /// </summary>
        Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, string actualTps, string actualRt, string executed, string passed, string failed, string executedRate);
        Task<List<TestResultErrorList>> GetJMeterErrorListAsync(string testId, string testCase, string testType, string execDate);
        Task<List<ServiceTestRTProgress>> GetPerfProgressChartAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestRTPercentile>> GetPerfPercenttileChartAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestRTHistogram>> GetPerfHistogramChartAsync(string testId, string testCase, string testType, string execDate);
        RealTimeSummary GetRealTimeSummary(string connectionString, string runId, string samplerType);
        List<RealTimeChartData> GetRealTimeTotalTpsTrend(string connectionString, string runId, string samplerType);
        List<RealTimeChartData> GetRealTimeTpsTrend(string connectionString, string runId, string samplerType, List<string> transactionList);
        List<RealTimeChartData> GetRealTimeRtTrend(string connectionString, string runId, string samplerType, List<string> transactionList);
        List<RealTimeChartData> GetRealTimeUserTrend(string connectionString, string runId);
        List<RealTimeErrorList> GetRealTimeJmeterErrorList(string connectionString, string runId, string samplerType);
        List<RealTimeResponseCodeList> GetRealTimeResponseCodeList(string connectionString, string runId, string samplerType);
        /// <summary>
        /// Takes a project name instead of a run id and sampler type.
        /// </summary>
        List<LoadGenerator> GetRealTimeAgentList(string connectionString, string projectName);
    }
}
