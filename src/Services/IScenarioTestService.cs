/*
 * Declares the asynchronous contract for scenario-test records: paged listing with matching
 * counts, lookup, add, save and delete by string id, cycle management scoped by a test type,
 * execution history with trend and ratio queries over string date ranges, attachments, and
 * Selenium runs. The history queries come in pairs, one keyed by the record id and one by a
 * favoriteId, with the same parameter shapes and return types.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;

namespace Backend.Services
{
    public interface IScenarioTestService
    {
        /// <summary>
        /// Paged listing; GetCountAsync takes the same ScenarioTestSearchCriteria without the
        /// PaginationFilter, so both calls need identical criteria for page totals to match.
        /// </summary>
        Task<List<ScenarioTestList>> GetAllAsync(PaginationFilter filter, ScenarioTestSearchCriteria searchCriteria);
        /// <summary>
        /// AddAsync takes a separate creator string, while SaveAsync receives only the
        /// ScenarioTest.
        /// </summary>
        Task<bool> AddAsync(ScenarioTest scenarioTest, string creator);
        Task<bool> SaveAsync(ScenarioTest scenarioTest);
        Task<bool> DeleteAsync(string id);
        Task<int> GetTestCaseCountAsync(string testCase);
        Task<EditScenarioTest> GetByIdAsync(string id);
        Task<int> GetCountAsync(ScenarioTestSearchCriteria searchCriteria);
        Task<int> GetScenarioTestTuningCountAsync(string id);
        /// <summary>
        /// GetMaxCycleAsync, AddCycleAsync and DeleteCycleAsync are all scoped by a testType
        /// string, and DeleteCycleAsync also takes the cycle as a string, not a number.
        /// </summary>
        Task<int> GetMaxCycleAsync(string testType);
        Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id);
        Task<List<ScenarioTestHistory>> GetScenarioTestHistorySummaryAsync(PaginationFilter filter, string id);
        Task<int> GetScenarioTestHistoryCountAsync(string id);
        /// <summary>
        /// Start and end dates are strings, so their format is fixed by the implementation rather
        /// than checked by the type system.
        /// </summary>
        Task<List<ScenarioTestTrend>> GetTestHistoryTrendAsync(string id, string startDate, string endDate);
        /// <summary>
        /// Returns Task&lt;bool&gt; like its neighbours despite lacking the Async suffix, so
        /// callers still await it.
        /// </summary>
        Task<bool> UpdateTestStatus(string id, string testType);
        Task<bool> AddCycleAsync(string testType);
        Task<bool> DeleteCycleAsync(string testType, string cycle);
        Task<List<ScenarioTestCycleHistory>> GetScenarioTestCycleHistoryAsync(string testCase);
        Task<List<string>> GetScenarioTestTypeAsync();
        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
        Task<int> GetAttachmentCountAsync(string id);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<List<ScenarioTestList>> GetScenarioListByTesterAsync(string tester, string testTool, string automation);
        Task<List<ScenarioTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId);
        Task<int> GetFavoriteHistoryCountAsync(string favoriteId);
        Task<List<ScenarioTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate);
        Task<bool> SaveAutomationTypeAsync(string id, string testTool);
        Task<List<ScenarioTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string bizType, string tester, string testScenario, string testCase, string automation);
        /// <summary>
        /// Overload without a PaginationFilter; its last parameter is named automation1, so callers
        /// passing named arguments must use that exact name. The count method below matches this
        /// parameter list.
        /// </summary>
        Task<List<ScenarioTestList>> GetListForAllTestAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation1);
        Task<int> GetListForAllTestCountAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation);
        /// <summary>
        /// Every argument, including execDate and favoriteId, is a string, and the result is a list
        /// of strings rather than a success flag.
        /// </summary>
        Task<List<string>> ExecuteSeleniumAsync(string id, string testCase, string browser, string os, string buildNo, string testEnv, string runMode, string favoriteId, string execDate);
        Task<List<ScenarioTestRatio>> GetTestHistoryRatioAsync(string id, string startDate, string endDate);
        Task<List<ScenarioTestRatio>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate);
        /// <summary>
        /// Returns a bare Task, so callers learn only completion or an exception, never a value.
        /// </summary>
        Task GetTestScriptDataAsync(string id, string testTool);
        Task<string> GetSeleniumHTMLFileNameAsync(string id, string testCase, string execTime);
    }
}
