/*
 * Declares access to LoadRunner results: finding result file names for a stored run, reading
 * charts, transaction and server lists, and updating sub-test history. Most chart members take
 * only a granularity and sometimes a transaction name, so the test whose data they read is not
 * chosen through these parameters.
 */
using Backend.Models.DashboardDTO;
using Backend.Models.LoadRunnerDTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface ILoadRunnerService
    {
        Task<string> GetLoadRunnerHTMLFileNameAsync(string testId, string testCase, string testType, string execDate);
        List<TestResultTotalTps> GetTotalTpsChart(int granularity);
        List<TestResultTps> GetTpsChart(string transaction, int granularity);
        List<TestResultRt> GetRtChart(string transaction, int granularity);
        List<TestResultUser> GetUserChart(int granularity);
        List<string> GetTransactionListByMdb();
        List<string> GetServerList();
        /// <summary>
        /// Metrics arrive typed as floats and ints here, where the JMeter counterpart passes
        /// strings.
        /// </summary>
        Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, float actualTps, float actualRt, int executed, int passed, int failed, float executedRate);
        Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate);

        List<TestResultHps> GetHttpResponseCodeChart();
        List<TestResultHps> GetEpsChart(int granularity);

        List<TestResultHps> GetThroughputChart(int granularity);
        List<TestResultHps> GetHpsChart(int granularity);
        Task<string> GetLoadRunnerTestResultFileNameAsync(string testId, string testCase, string testType, string execDate);
        /// <summary>
        /// Despite the Async suffix, this member and the page breakdown member return lists
        /// directly rather than Tasks.
        /// </summary>
        List<TestResultErrorList> GetLoadRunnerErrorListAsync();
        List<PageBreakdownList> GetLoadRunnerPageBreakdownAsync(string testName);
        List<TestResultRt> GetRtDetailChart(string transaction);
    }
}
