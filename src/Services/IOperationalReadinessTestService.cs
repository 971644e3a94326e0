/*
 * Declares management of operational readiness tests: paged search with a matching count, create,
 * save and delete of test records, and importing records from a DataTable. It also covers test
 * cycles per test type, run history and trends over a date range, related defects, and
 * attachments. Listing members that take a PaginationFilter are paired with count members that
 * take the same criteria, so a caller can page results and show a total.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Backend.Models;
using Backend.Models.OperationalReadinessTestDTO;
using Backend.Helpers.Filters;
using Backend.Models.DefectDTO;

namespace Backend.Services
{
    public interface IOperationalReadinessTestService
    {   
        Task<List<OperationalReadinessTest>> GetAllAsync(PaginationFilter filter, OperationalReadinessTestSearchCriteria searchCriteria);
        Task<string> AddAsync(OperationalReadinessTest ort);
        Task<bool> SaveAsync(OperationalReadinessTest ort);
        Task<bool> DeleteAsync(string id);
        Task<int> GetCountAsync(OperationalReadinessTestSearchCriteria searchCriteria);
        Task<int> GetTestCaseCountAsync(string testCase);
        
        Task<EditOperationalReadinessTest> GetByIdAsync(string id);
        /// <summary>
        /// Imports test records in bulk from a DataTable rather than one record at a time.
        /// </summary>
        Task<bool> ImportDBToOperationalReadinessTestInfoAsync(DataTable dt);
        Task<int> GetOperationalReadinessTestDefectCountAsync(string id);
        /// <summary>
        /// The largest cycle for a test type comes back as an int, while DeleteCycleAsync names a
        /// cycle as a string.
        /// </summary>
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
        /// Two overloads: one pages attachments with a PaginationFilter, the other filters by file
        /// type without paging.
        /// </summary>
        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
        Task<List<Attachment>> GetAttachmentListAsync(string id, string fileType);
        Task<int> GetAttachmentCountAsync(string id);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<List<OperationalReadinessTestList>> GetOperationalReadinessListByTesterAsync(string tester, string testTool, string automation);
        /// <summary>
        /// The paged and unpaged overloads take the same six filter strings, and so does the count
        /// member. A new filter has to be added to all three to keep the pages and the total
        /// consistent.
        /// </summary>
        Task<List<OperationalReadinessTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string hostName, string tester, string testScenario, string testCase, string automation);
        Task<int> GetListForAllTestCountAsync(string type, string hostName, string tester, string testScenario, string testCase, string automation);
        Task<List<OperationalReadinessTestList>> GetListForAllTestAsync(string type, string hostName, string tester, string testScenario, string testCase, string automation);
        Task<List<OperationalReadinessTestTrend>> GetTestHistoryRatioAsync(string id, string startDate, string endDate);
        /// <summary>
        /// Overload of SaveAttachmentAsync that also takes the stored file path alongside the file
        /// name.
        /// </summary>
        Task<bool> SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName);
        /// <summary>
        /// Sets status, result and automation for one test id in a single call.
        /// </summary>
        Task<bool> SaveOperationalReadinessTestStatusAsync(string id, string testStatus, string testResult, string automation);
    }
}
