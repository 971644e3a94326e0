/*
 * Declares the async data contract for operational readiness tests. It covers paged listing,
 * create, save and delete, cycles per test type, history, trend and ratio queries over string date
 * ranges, attachments, and bulk import from a DataTable. Each paged list takes a PaginationFilter
 * and has a matching count method that takes the same criteria without the filter. A caller uses
 * the count for page totals and the list for one page's rows.
 */
using System.Data;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.OperationalReadinessTestDTO;

namespace Backend.Repositories;

public interface IOperationalReadinessTestRepository
{
    Task<List<OperationalReadinessTest>> GetAllAsync(PaginationFilter filter, OperationalReadinessTestSearchCriteria searchCriteria);
    /// <summary>
    /// Unlike SaveAsync and DeleteAsync, which report a bool, an insert hands back a string value.
    /// </summary>
    Task<string> AddAsync(OperationalReadinessTest ort);
    Task<bool> SaveAsync(OperationalReadinessTest ort);
    Task<bool> DeleteAsync(string id);
    Task<int> GetCountAsync(OperationalReadinessTestSearchCriteria searchCriteria);
    Task<int> GetTestCaseCountAsync(string testCase);
    Task<EditOperationalReadinessTest> GetByIdAsync(string id);
    /// <summary>
    /// Rows arrive as a System.Data.DataTable, so the column layout expected is fixed by the
    /// implementation, not by this signature.
    /// </summary>
    Task<bool> ImportDBToOperationalReadinessTestInfoAsync(DataTable dt);
    Task<int> GetOperationalReadinessTestDefectCountAsync(string id);
    Task<int> GetMaxCycleAsync(string testType);
    Task<List<RelatedDefectList>> GetRelatedDefectListByIdAsync(string id);
    Task<List<OperationalReadinessTestHistory>> GetOperationalReadinessTestHistorySummaryAsync(PaginationFilter filter, string id);
    Task<int> GetOperationalReadinessTestHistoryCountAsync(string id);
    Task<List<OperationalReadinessTestTrend>> GetTestHistoryTrendAsync(string id, string startDate, string endDate);
    Task<bool> UpdateTestStatusAsync(string id, string testType);
    Task<bool> AddCycleAsync(string testType);
    Task<bool> DeleteCycleAsync(string testType, string cycle);
    Task<List<OperationalReadinessTestCycleHistory>> GetOperationalReadinessTestCycleHistoryAsync(string testCase);
    Task<List<string>> GetOperationalReadinessTestTypeAsync();
    Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
    /// <summary>
    /// This overload pages with a PaginationFilter and pairs with GetAttachmentCountAsync. The next
    /// overload filters by fileType and takes no paging.
    /// </summary>
    Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
    Task<List<Attachment>> GetAttachmentListAsync(string id, string fileType);
    Task<int> GetAttachmentCountAsync(string id);
    Task<bool> DeleteAttachmentAsync(string attachmentId);
    Task<string> GetBinaryFileAsync(string attachmentId);
    Task<List<OperationalReadinessTestList>> GetOperationalReadinessListByTesterAsync(string tester, string? testTool, string? automation);
    /// <summary>
    /// This paged overload and GetListForAllTestCountAsync take the same filters after type, and
    /// any of the nullable ones may be passed as null. The unpaged overload below takes the same
    /// filters and returns the full list.
    /// </summary>
    Task<List<OperationalReadinessTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation);
    Task<int> GetListForAllTestCountAsync(string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation);
    Task<List<OperationalReadinessTestList>> GetListForAllTestAsync(string type, string? hostName, string? tester, string? testScenario, string? testCase, string? automation);
    Task<List<OperationalReadinessTestTrend>> GetTestHistoryRatioAsync(string id, string startDate, string endDate);
    /// <summary>
    /// This is the second SaveAttachmentAsync overload; it adds realfilePath before fileName, and
    /// both path and name are plain strings.
    /// </summary>
    Task<bool> SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName);
    Task<bool> SaveOperationalReadinessTestStatusAsync(string id, string testStatus, string testResult, string automation);
}
