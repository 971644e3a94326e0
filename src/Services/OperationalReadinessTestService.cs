/*
 * Exposes operational readiness test operations by handing each call straight to the injected
 * repository. These cover records, test cycles, attachments, linked defects, history and trend
 * data, and bulk import from a DataTable. Every member awaits the matching repository method with
 * the same arguments and returns its result unchanged. No member adds validation, transformation
 * or error handling, so null, empty or malformed arguments reach the repository exactly as given.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Repositories;
using Backend.Models.DefectDTO;
using Backend.Models.OperationalReadinessTestDTO;
namespace Backend.Services
{
    /// <summary>
    /// Every member is an explicit interface implementation, so a variable typed as this class must
    /// be cast to IOperationalReadinessTestService before its members can be called.
    /// </summary>
    public class OperationalReadinessTestService : IOperationalReadinessTestService
    {
        private readonly IOperationalReadinessTestRepository _operationalReadinessTestRepository;
        private readonly ILogger<OperationalReadinessTestService> _logger;
        /// <summary>
        /// The service keeps no state of its own beyond these two references, so nothing here
        /// depends on the order of calls.
        /// </summary>
        public OperationalReadinessTestService(IOperationalReadinessTestRepository operationalReadinessTestRepository, ILogger<OperationalReadinessTestService> logger)
        {
            _operationalReadinessTestRepository = operationalReadinessTestRepository;
            _logger = logger;
        }
        /// <summary>
        /// The string the repository returns for the new record is passed back as is; it is not
        /// inspected here.
        /// </summary>
        async Task<string> IOperationalReadinessTestService.AddAsync(OperationalReadinessTest ort)
        {
            return await _operationalReadinessTestRepository.AddAsync(ort);
        }
        /// <summary>
        /// Cycle operations are keyed by test type. AddCycleAsync and GetMaxCycleAsync take only
        /// the type, while DeleteCycleAsync also needs the cycle, passed as a string even though
        /// GetMaxCycleAsync reports cycles as int.
        /// </summary>
        async Task<bool> IOperationalReadinessTestService.AddCycleAsync(string testType)
        {
            return await _operationalReadinessTestRepository.AddCycleAsync(testType);
        }
        async Task<bool> IOperationalReadinessTestService.DeleteAsync(string id)
        {
            return await _operationalReadinessTestRepository.DeleteAsync(id);
        }
        async Task<bool> IOperationalReadinessTestService.DeleteAttachmentAsync(string attachmentId)
        {
            return await _operationalReadinessTestRepository.DeleteAttachmentAsync(attachmentId);
        }
        async Task<bool> IOperationalReadinessTestService.DeleteCycleAsync(string testType, string cycle)
        {
            return await _operationalReadinessTestRepository.DeleteCycleAsync(testType, cycle);
        }
        /// <summary>
        /// GetAllAsync pages with the filter, and GetCountAsync takes the same search criteria
        /// without one, so a caller can pair them to get the total behind a page.
        /// </summary>
        async Task<List<OperationalReadinessTest>> IOperationalReadinessTestService.GetAllAsync(PaginationFilter filter, OperationalReadinessTestSearchCriteria searchCriteria)
        {
            return await _operationalReadinessTestRepository.GetAllAsync(filter, searchCriteria);
        }
        async Task<int> IOperationalReadinessTestService.GetAttachmentCountAsync(string id)
        {
            return await _operationalReadinessTestRepository.GetAttachmentCountAsync(id);
        }
        /// <summary>
        /// Of the two overloads, this one pages the attachments of a record, and the next one
        /// selects them by file type with no paging.
        /// </summary>
        async Task<List<Attachment>> IOperationalReadinessTestService.GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            return await _operationalReadinessTestRepository.GetAttachmentListAsync(filter, id);
        }
        async Task<List<Attachment>> IOperationalReadinessTestService.GetAttachmentListAsync(string id, string fileType)
        {
            return await _operationalReadinessTestRepository.GetAttachmentListAsync(id, fileType);
        }
        /// <summary>
        /// Whatever string the repository returns for the attachment is passed through; no decoding
        /// happens here.
        /// </summary>
        async Task<string> IOperationalReadinessTestService.GetBinaryFileAsync(string attachmentId)
        {
            return await _operationalReadinessTestRepository.GetBinaryFileAsync(attachmentId);
        }
        /// <summary>
        /// This returns the EditOperationalReadinessTest type rather than the
        /// OperationalReadinessTest that AddAsync and SaveAsync accept.
        /// </summary>
        async Task<EditOperationalReadinessTest> IOperationalReadinessTestService.GetByIdAsync(string id)
        {
            return await _operationalReadinessTestRepository.GetByIdAsync(id);
        }
        async Task<int> IOperationalReadinessTestService.GetCountAsync(OperationalReadinessTestSearchCriteria searchCriteria)
        {
            return await _operationalReadinessTestRepository.GetCountAsync(searchCriteria);
        }
        /// <summary>
        /// The paged overload, the unpaged overload below and GetListForAllTestCountAsync all take
        /// the same six string filters in the same order. Passing identical values to each keeps
        /// page contents and totals consistent.
        /// </summary>
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestService.GetListForAllTestAsync(PaginationFilter filter, string type, string hostName, string tester, string testScenario, string testCase, string automation)
        {
            return await _operationalReadinessTestRepository.GetListForAllTestAsync(filter, type, hostName, tester, testScenario, testCase, automation);
        }
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestService.GetListForAllTestAsync(string type, string hostName, string tester, string testScenario, string testCase, string automation)
        {
            return await _operationalReadinessTestRepository.GetListForAllTestAsync(type, hostName, tester, testScenario, testCase, automation);
        }
        async Task<int> IOperationalReadinessTestService.GetListForAllTestCountAsync(string type, string hostName, string tester, string testScenario, string testCase, string automation)
        {
            return await _operationalReadinessTestRepository.GetListForAllTestCountAsync(type, hostName, tester, testScenario, testCase, automation);
        }
        async Task<int> IOperationalReadinessTestService.GetMaxCycleAsync(string testType)
        {
            return await _operationalReadinessTestRepository.GetMaxCycleAsync(testType);
        }
        /// <summary>
        /// The defect count here and GetRelatedDefectListByIdAsync below both take the record id.
        /// </summary>
        async Task<int> IOperationalReadinessTestService.GetOperationalReadinessTestDefectCountAsync(string id)
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessTestDefectCountAsync(id);
        }
        /// <summary>
        /// Cycle history is looked up by test case, not by record id.
        /// </summary>
        async Task<List<OperationalReadinessTestCycleHistory>> IOperationalReadinessTestService.GetOperationalReadinessTestCycleHistoryAsync(string testCase)
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessTestCycleHistoryAsync(testCase);
        }
        async Task<List<string>> IOperationalReadinessTestService.GetOperationalReadinessTestTypeAsync()
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessTestTypeAsync();
        }
        async Task<List<RelatedDefectList>> IOperationalReadinessTestService.GetRelatedDefectListByIdAsync(string id)
        {
            return await _operationalReadinessTestRepository.GetRelatedDefectListByIdAsync(id);
        }
        async Task<List<OperationalReadinessTestList>> IOperationalReadinessTestService.GetOperationalReadinessListByTesterAsync(string tester, string testTool, string automation)
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessListByTesterAsync(tester, testTool, automation);
        }
        /// <summary>
        /// The history count and the paged summary below share the record id, so together they
        /// support paging through the history.
        /// </summary>
        async Task<int> IOperationalReadinessTestService.GetOperationalReadinessTestHistoryCountAsync(string id)
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessTestHistoryCountAsync(id);
        }
        async Task<List<OperationalReadinessTestHistory>> IOperationalReadinessTestService.GetOperationalReadinessTestHistorySummaryAsync(PaginationFilter filter, string id)
        {
            return await _operationalReadinessTestRepository.GetOperationalReadinessTestHistorySummaryAsync(filter, id);
        }
        async Task<int> IOperationalReadinessTestService.GetTestCaseCountAsync(string testCase)
        {
            return await _operationalReadinessTestRepository.GetTestCaseCountAsync(testCase);
        }
        /// <summary>
        /// Date bounds stay as strings and are not parsed or checked here. Ratio and trend take
        /// identical arguments.
        /// </summary>
        async Task<List<OperationalReadinessTestTrend>> IOperationalReadinessTestService.GetTestHistoryRatioAsync(string id, string startDate, string endDate)
        {
            return await _operationalReadinessTestRepository.GetTestHistoryRatioAsync(id, startDate, endDate);
        }
        async Task<List<OperationalReadinessTestTrend>> IOperationalReadinessTestService.GetTestHistoryTrendAsync(string id, string startDate, string endDate)
        {
            return await _operationalReadinessTestRepository.GetTestHistoryTrendAsync(id, startDate, endDate);
        }
        /// <summary>
        /// The whole DataTable is handed over in one call, and the repository's bool outcome is
        /// returned.
        /// </summary>
        async Task<bool> IOperationalReadinessTestService.ImportDBToOperationalReadinessTestInfoAsync(System.Data.DataTable dt)
        {
            return await _operationalReadinessTestRepository.ImportDBToOperationalReadinessTestInfoAsync(dt);
        }
        async Task<bool> IOperationalReadinessTestService.SaveAsync(OperationalReadinessTest ort)
        {
            return await _operationalReadinessTestRepository.SaveAsync(ort);
        }
        /// <summary>
        /// The overload below adds realfilePath between creator and fileName. All arguments are
        /// strings, so swapping them still compiles; the order id, creator, [realfilePath,]
        /// fileName must be kept.
        /// </summary>
        async Task<bool> IOperationalReadinessTestService.SaveAttachmentAsync(string id, string creator, string fileName)
        {
            return await _operationalReadinessTestRepository.SaveAttachmentAsync(id, creator, fileName);
        }
        async Task<bool> IOperationalReadinessTestService.SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName)
        {
            return await _operationalReadinessTestRepository.SaveAttachmentAsync(id, creator, realfilePath, fileName);
        }
        /// <summary>
        /// Status, result and automation values are written for one record id, and all are passed
        /// as strings.
        /// </summary>
        async Task<bool> IOperationalReadinessTestService.SaveOperationalReadinessTestStatusAsync(string id, string testStatus, string testResult, string automation)
        {
            return await _operationalReadinessTestRepository.SaveOperationalReadinessTestStatusAsync(id, testStatus, testResult, automation);
        }
        /// <summary>
        /// Unlike SaveOperationalReadinessTestStatusAsync, this takes the test type alongside the
        /// id and no status values.
        /// </summary>
        async Task<bool> IOperationalReadinessTestService.UpdateTestStatusAsync(string id, string testType)
        {
            return await _operationalReadinessTestRepository.UpdateTestStatusAsync(id, testType);
        }
    }
}
