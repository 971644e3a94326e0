/*
 * Declares the contract for test result data. Many methods take testId, testCase, testType and
 * execDate strings to read summaries, charts, transaction lists and error lists for one execution.
 * Update methods take a CSV DataTable, CPU usage periods or per-transaction figures. Every member
 * returns a Task except GetRealTimeAgentList, which takes a connection string and returns
 * LoadGenerator entries directly.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Backend.Models.DashboardDTO;
using Backend.Models.JmeterDTO;
using Backend.Models.SubTestDTO;

namespace Backend.Repositories
{
    public interface IJmeterRepository
    {
        Task<List<TestResultRt>> GetRtChartAsync(string testId, string testCase, string testType, string execDate, string transaction);
        Task<List<TestResultSummary>> GetTestResultSummaryAsync(string testId, string testCase, string testType, string execDate);
        /// <summary>
        /// scalingFactor is a string, as it is for GetTpsChartAsync below.
        /// </summary>
        Task<List<TestResultTotalTps>> GetTotalTpsChartAsync(string testId, string testCase, string testType, string execDate, string scalingFactor);
        Task<List<TestResultTps>> GetTpsChartAsync(string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor);
        Task<List<TestResultUser>> GetUserChartAsync(string testId, string testCase, string testType, string execDate);
        
        /// <summary>
        /// Results arrive as a DataTable plus run metadata, with startTime, duration and rampUp all
        /// passed as strings.
        /// </summary>
        Task<bool> UpdateTestResultAsync(DataTable dtExportCSV, string testId, string testCase, string testType, string startTime, string testResult, string duration, string rampUp);
        /// <summary>
        /// Takes only testCase, with no testId or testType.
        /// </summary>
        Task<bool> InitialzeJmeterTableAsync(string testCase);
        Task<string> GetJMeterHTMLFileNameAsync(string testId, string testCase, string testType, string execDate);
        Task<string> GetJMeterTestPeriodAsync(string testId, string testCase, string testType, string startTime, string fileName);
        /// <summary>
        /// Both CPU update methods take the same arguments, including a TestExecutionTime period of
        /// the type GetStartEndTimeforTestResultAsync returns.
        /// </summary>
        Task<bool> UpdateCpuUsageByInfluxDbAsync(string testId, string testType, TestExecutionTime testPeriod);
        Task<bool> UpdateCpuUsageAsync(string testId, string testType, TestExecutionTime testPeriod);
        Task<List<string>> GetTransactionListByCsvAsync(string fileName);
        /// <summary>
        /// Takes an IP address and credentials as plain strings and reports the outcome as a bool.
        /// </summary>
        Task<bool> StartJmeterServerAsync(string ipAddr, string userName, string password);
        Task<List<string>> GetTransactionListAsync(string testId, string testCase, string testType, string execDate);
        Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate);
        /// <summary>
        /// Every figure, counts and rates included, is passed as a string, unlike the float and int
        /// parameters of the ILoadRunnerRepository method of the same name.
        /// </summary>
        Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, string actualTps, string actualRt, string executed, string passed, string failed, string executedRate);
        Task<List<TestResultErrorList>> GetJMeterErrorListAsync(string testId, string testCase, string testType, string execDate);
        /// <summary>
        /// Returns the dashboard ServiceTestRTProgress type, while the percentile and histogram
        /// charts below return TestRTPercentile and TestRTHistogram.
        /// </summary>
        Task<List<ServiceTestRTProgress>> GetPerfProgressChartAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestRTPercentile>> GetPerfPercenttileChartAsync(string testId, string testCase, string testType, string execDate);
        Task<List<TestRTHistogram>> GetPerfHistogramChartAsync(string testId, string testCase, string testType, string execDate);
        List<LoadGenerator> GetRealTimeAgentList(string connectionString);
    }
}
