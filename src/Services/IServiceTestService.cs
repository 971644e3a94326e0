/*
 * Declares the asynchronous contract for service-test records: lookup, add and save by string id,
 * paged listing with counts, history summaries and trends keyed by serviceId or favoriteId, cycle
 * management, job and build number lookups, related tuning lists, and attachments. Unlike the
 * scenario-test contract, its cycle methods take no test type, and SaveAsync receives the id
 * separately from the ServiceTest.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;

namespace Backend.Services
{
    public interface IServiceTestService
    {
        Task<EditServiceTest> GetByIdAsync(string id);
        Task<int> AddAsync(ServiceTest serviceTest);
        Task<bool> SaveAsync(string id, ServiceTest serviceTest);       
        Task<List<ServiceTestList>> GetAllAsync(PaginationFilter filter, ServiceTestSearchCriteria searchCriteria);
        Task<List<ServiceTestHistory>> GetServiceTestHistorySummaryAsync(PaginationFilter filter, string serviceId);
        Task<int> GetServiceTestHistoryCountAsync(string serviceId);
        /// <summary>
        /// GetMaxCycleAsync, AddCycleAsync and DeleteCycleAsync take no test type, so they act on a
        /// single set of cycles.
        /// </summary>
        Task<int> GetMaxCycleAsync();
        Task<bool> AddCycleAsync();
        Task<bool> DeleteCycleAsync(string cycle);
        Task<List<string>> GetJobIdListAsync();
        /// <summary>
        /// Takes a jobid string of the same type as the entries returned by GetJobIdListAsync.
        /// </summary>
        Task<List<string>> GetBuildNoListAsync(string jobid);
        Task<int> GetCountAsync(ServiceTestSearchCriteria searchCriteria);
        Task<int> GetServiceTestTuningCountAsync(string id);
        Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id);
        Task<List<ServiceTestTrend>> GetTestHistoryTrendAsync(string serviceId, string startDate, string endDate);
        /// <summary>
        /// Paged overload; the overload below drops the PaginationFilter, and
        /// GetListForAllTestCountAsync takes that same four-string parameter list.
        /// </summary>
        Task<List<ServiceTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string team, string developer, string svcId);
        Task<List<ServiceTestList>> GetListForAllTestAsync(string type, string team, string developer, string svcId);
        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
        Task<int> GetAttachmentCountAsync(string id);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<int> GetListForAllTestCountAsync(string type, string team, string developer, string svcId);
        Task<List<ServiceTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId);
        Task<int> GetFavoriteHistoryCountAsync(string favoriteId);
        Task<List<ServiceTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate);
        /// <summary>
        /// The ratio queries return List&lt;ServiceTestTrend&gt;, the same element type as the
        /// trend queries, rather than a separate ratio type.
        /// </summary>
        Task<List<ServiceTestTrend>> GetTestHistoryRatioAsync(string serviceId, string startDate, string endDate);
        Task<List<ServiceTestTrend>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate);
       
    }
}
