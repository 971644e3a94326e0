/*
 * Declares the contract for reading results. The chart, list and breakdown methods are synchronous
 * and take no test identifiers, most of them only an int granularity and some a transaction or
 * test name. The two file-name lookups, the start and end time lookup and the history update
 * return Tasks, and the file-name lookups are keyed by test id, case, type and exec date.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Backend.Models.LoadRunnerDTO;

namespace Backend.Repositories
{
    public interface ILoadRunnerRepository
    {
        Task<string> GetLoadRunnerHTMLFileNameAsync(string testId, string testCase, string testType, string execDate);
        
        List<TestResultTotalTps> GetTotalTpsChart(int granularity);
        List<TestResultTps> GetTpsChart(string transaction, int granularity);
        List<TestResultRt> GetRtChart(string transaction, int granularity);

        List<TestResultUser> GetUserChart(int granularity);       

        List<string> GetTransactionListByMdb();

        List<string> GetServerList();

        /// <summary>
        /// Figures are typed here as float and int, unlike the string parameters of the
        /// IJmeterRepository method of the same name.
        /// </summary>
        Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, float actualTps, float actualRt, int executed, int passed, int failed, float executedRate);

        Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate);

        /// <summary>
        /// Takes no granularity, unlike the Eps, throughput and Hps charts below.
        /// </summary>
        List<TestResultHps> GetHttpResponseCodeChart();
        List<TestResultHps> GetEpsChart(int granularity);
        List<TestResultHps> GetThroughputChart(int granularity);
        List<TestResultHps> GetHpsChart(int granularity);
        Task<string> GetLoadRunnerTestResultFileNameAsync(string testId, string testCase, string testType, string execDate);
        /// <summary>
        /// Despite the Async suffix this returns a List directly rather than a Task, so it is
        /// called without await; the same holds for GetLoadRunnerPageBreakdownAsync.
        /// </summary>
        List<TestResultErrorList> GetLoadRunnerErrorListAsync();
        List<PageBreakdownList> GetLoadRunnerPageBreakdownAsync(string testName);

        List<TestResultRt> GetRtDetailChart(string transaction);
    }
}
