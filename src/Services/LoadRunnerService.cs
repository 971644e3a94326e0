using Backend.Models.LoadRunnerDTO;
using Backend.Repositories;

namespace Backend.Services
{
    /// <summary>
    /// LoadRunner 서비스
    /// </summary>
    public class LoadRunnerService : ILoadRunnerService
    {
        /// <summary>
        /// Every method in this service forwards to this repository unchanged, so any validation,
        /// caching or empty-result behaviour comes from the repository implementation.
        /// </summary>
        private readonly ILoadRunnerRepository _loadRunnerRepository;

        /// <summary>
        /// The repository is supplied by dependency injection, and the constructor does not check
        /// it for null.
        /// </summary>
        public LoadRunnerService(ILoadRunnerRepository loadRunnerRepository)
        {
            _loadRunnerRepository = loadRunnerRepository;
        }

        /// <summary>
        /// LoadRunnerHTML 파일정보 조회
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetLoadRunnerHTMLFileNameAsync(string testId, string testCase, string testType, string execDate)
        {
            // The four keys are passed through untouched, so the repository decides how an unknown
            // test or an empty string is answered.
            return await _loadRunnerRepository.GetLoadRunnerHTMLFileNameAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// LoadRunner 전체 Tps 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultTotalTps> GetTotalTpsChart(int granularity)
        {
            // Granularity is passed through as given; this layer applies no range check and no
            // default for zero or negative values.
            return _loadRunnerRepository.GetTotalTpsChart(granularity);
        }

        /// <summary>
        /// LoadRunner Tps 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultTps> GetTpsChart(string transaction, int granularity)
        {
            // The transaction name and granularity go to the repository as is, so its matching
            // rules (case, empty name) decide which rows are returned.
            return _loadRunnerRepository.GetTpsChart(transaction, granularity);
        }

        /// <summary>
        /// LoadRunner RT 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultRt> GetRtChart(string transaction, int granularity)
        {
            return _loadRunnerRepository.GetRtChart(transaction, granularity);
        }

        /// <summary>
        /// LoadRunner User 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultUser> GetUserChart(int granularity)
        {
            return _loadRunnerRepository.GetUserChart(granularity);
        }

        /// <summary>
        /// LoadRunner 트렌젝션(컨트롤러) 목록 조회
        /// </summary>
        /// <returns></returns>
        public List<string> GetTransactionListByMdb()
        {
            // The transaction list comes from the repository with no deduplication or sorting
            // here.
            return _loadRunnerRepository.GetTransactionListByMdb();
        }

        /// <summary>
        /// LoadRunner 서버 리스트 조회
        /// </summary>
        /// <returns></returns>
        public List<string> GetServerList()
        {
            return _loadRunnerRepository.GetServerList();
        }

        /// <summary>
        ///  LoadRunner 세부 테스트 결과 히스토리 업데이트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testType"></param>
        /// <param name="transactionName"></param>
        /// <param name="execDate"></param>
        /// <param name="actualTps"></param>
        /// <param name="actualRt"></param>
        /// <param name="executed"></param>
        /// <param name="passed"></param>
        /// <param name="failed"></param>
        /// <param name="executedRate"></param>
        /// <returns></returns>
        public Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, float actualTps, float actualRt, int executed, int passed, int failed, float executedRate)
        {
            // All ten values are forwarded in the same order as the parameters; any reordering on
            // either side must be kept in step, because several share the float or int type and a
            // swap would still compile.
            return _loadRunnerRepository.UpdateSubTestInfoWithTestResultHistoryAsync(testId, testType, transactionName, execDate, actualTps, actualRt, executed, passed, failed, executedRate);
        }

        /// <summary>
        /// LoadRunner 처리정보 시작/종료 시간 조회
        /// </summary>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate)
        {
            // The returned task is passed back directly without await, so a repository exception
            // appears when the caller awaits it, not inside this method.
            return _loadRunnerRepository.GetStartEndTimeforTestResultAsync(execDate);
        }

        /// <summary>
        /// LoadRunner 에러 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultHps> GetHttpResponseCodeChart()
        {
            return _loadRunnerRepository.GetHttpResponseCodeChart();
        }

        /// <summary>
        /// LoadRunner EPS 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultHps> GetEpsChart(int granularity)
        {
            return _loadRunnerRepository.GetEpsChart(granularity);
        }

        /// <summary>
        /// LoadRunner Throughput 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultHps> GetThroughputChart(int granularity)
        {
            return _loadRunnerRepository.GetThroughputChart(granularity);
        }

        /// <summary>
        /// LoadRunner Hits per Second 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultHps> GetHpsChart(int granularity)
        {
            return _loadRunnerRepository.GetHpsChart(granularity);
        }

        /// <summary>
        /// LoadRunner Test Result 파일정보 조회
        /// </summary>
        /// <returns></returns>
        public Task<string> GetLoadRunnerTestResultFileNameAsync(string testId, string testCase, string testType, string execDate)
        {
            return _loadRunnerRepository.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// LoadRunner Error List 조회
        /// </summary>
        /// <returns></returns>
        public List<TestResultErrorList> GetLoadRunnerErrorListAsync()
        {
            // This method is synchronous despite its Async suffix; it returns the repository list
            // directly.
            return _loadRunnerRepository.GetLoadRunnerErrorListAsync();
        }

        /// <summary>
        ///  LoadRunner Page Breakdown List 조회
        /// </summary>
        /// <returns></returns>
        public List<PageBreakdownList> GetLoadRunnerPageBreakdownAsync(string testName)
        {
            // Only the test name filters the breakdown; no execution date is passed at this layer.
            return _loadRunnerRepository.GetLoadRunnerPageBreakdownAsync(testName);
        }

        /// <summary>
        /// LoadRunner RT 차트
        /// </summary>
        /// <returns></returns>
        public List<TestResultRt> GetRtDetailChart(string transaction)
        {
            return _loadRunnerRepository.GetRtDetailChart(transaction);
        }
    }
}
