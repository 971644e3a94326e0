/*
 * Declares the async data contract for scenario tests, in the same shape as the operational
 * readiness contract. It covers paged lists paired with counts, CRUD, cycles per test type,
 * history, trend and ratio queries, attachments and DataTable import. The favorite variants take a
 * favoriteId where the others take a test id, and otherwise match the id-based history, count,
 * trend and ratio methods. Dates are strings, so their format is left to the implementation.
 */
using System.Data;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;

namespace Backend.Repositories;

public interface IScenarioTestRepository
{
    Task<List<ScenarioTestList>> GetAllAsync(PaginationFilter filter, ScenarioTestSearchCriteria searchCriteria);
    Task<string> AddAsync(ScenarioTest scenarioTest);
    Task<bool> SaveAsync(ScenarioTest scenarioTest);
    Task<bool> DeleteAsync(string id);
    Task<int> GetCountAsync(ScenarioTestSearchCriteria searchCriteria);
    Task<int> GetTestCaseCountAsync(string testCase);
    Task<EditScenarioTest> GetByIdAsync(string id);
    /// <summary>
    /// Rows come in as a DataTable, so the expected columns are set by the implementation.
    /// </summary>
    Task<bool> ImportDBToScenarioTestInfoAsync(DataTable dt);
    Task<int> GetScenarioTestTuningCountAsync(string id);
    Task<int> GetMaxCycleAsync(string testType);
    Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id);
    Task<List<ScenarioTestHistory>> GetScenarioTestHistorySummaryAsync(PaginationFilter filter,
        string id);
    Task<int> GetScenarioTestHistoryCountAsync(string id);
    Task<List<ScenarioTestTrend>> GetTestHistoryTrendAsync(string id,
        string startDate, string endDate);
    /// <summary>
    /// Unlike its neighbours this member lacks the Async suffix, though it still returns a Task and
    /// must be awaited.
    /// </summary>
    Task<bool> UpdateTestStatus(string id, string testType);
    Task<bool> AddCycleAsync(string testType);
    Task<bool> DeleteCycleAsync(string testType, string cycle);
    Task<List<ScenarioTestCycleHistory>> GetScenarioTestCycleHistoryAsync(string testCase);
    Task<List<string>> GetScenarioTestTypeAsync();
    /// <summary>
    /// There are two SaveAttachmentAsync overloads: this one takes only fileName, and the one
    /// further down also takes realfilePath. Both return a bool.
    /// </summary>
    Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
    Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
    Task<List<Attachment>> GetAttachmentListAsync(string id, string fileType);
    Task<int> GetAttachmentCountAsync(string id);
    Task<bool> DeleteAttachmentAsync(string attachmentId);
    Task<string> GetBinaryFileAsync(string attachmentId);
    Task<List<ScenarioTestList>> GetScenarioListByTesterAsync(string tester, string? testTool, string? automation);
    Task<List<ScenarioTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate);
    Task<int> GetFavoriteHistoryCountAsync(string favoriteId);
    Task<List<ScenarioTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId);
    Task<bool> SaveAutomationTypeAsync(string id, string testTool);
    /// <summary>
    /// The paged overload, the count and the unpaged overload share the same filters. The count
    /// takes no PaginationFilter, so it gives the total used to work out pages.
    /// </summary>
    Task<List<ScenarioTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string? bizType, string? tester, string? testScenario, string? testCase, string? automation);
    Task<int> GetListForAllTestCountAsync(string type, string? bizType, string? tester, string? testScenario, string? testCase, string? automation);
    Task<List<ScenarioTestList>> GetListForAllTestAsync(string type, string? bizType, string? tester, string? testScenario, string? testCase, string? automation);
    Task<List<ScenarioTestRatio>> GetTestHistoryRatioAsync(string id, string startDate, string endDate);
    Task<List<ScenarioTestRatio>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate);
    Task<bool> SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName);
    /// <summary>
    /// The result is a single string for the given id, testCase and execTime; all three are
    /// strings, so their formats are set by the implementation.
    /// </summary>
    Task<string> GetSeleniumHTMLFileNameAsync(string id, string testCase, string execTime);
    Task<bool> SaveScenarioTestStatusAsync(string id, string testStatus, string testResult);
}
