/*
 * Declares the async data contract for service tests. It covers paged lists paired with counts,
 * add and save, cycles, job and build number lookups, related tunings, attachments, and history,
 * trend and ratio queries by service id or favoriteId.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;

namespace Backend.Repositories;

public interface IServiceTestRepository
{
    Task<int> AddAsync(ServiceTest serviceTest);
    Task<List<ServiceTestList>> GetAllAsync(PaginationFilter filter, ServiceTestSearchCriteria searchCriteria);
    Task<EditServiceTest> GetByIdAsync(string id);
    /// <summary>
    /// Here the id is passed apart from the ServiceTest model, and AddAsync returns an int rather
    /// than a string.
    /// </summary>
    Task<bool> SaveAsync(string id, ServiceTest serviceTest);
    Task<List<ServiceTestHistory>> GetServiceTestHistorySummaryAsync(PaginationFilter filter,
        string id);
    Task<int> GetServiceTestHistoryCountAsync(string serviceId);
    /// <summary>
    /// The cycle methods here take no testType, unlike the scenario and readiness contracts, so
    /// cycles are not split by type through this contract.
    /// </summary>
    Task<string> GetPeakDayAsync();
    Task<int> GetMaxCycleAsync();
    Task<bool> AddCycleAsync();
    Task<bool> DeleteCycleAsync(string cycle);
    Task<List<string>> GetJobIdListAsync();
    /// <summary>
    /// jobid is a string, the same element type that GetJobIdListAsync returns, so its results can
    /// be passed in here.
    /// </summary>
    Task<List<string>> GetBuildNoListAsync(string jobid);
    Task<int> GetCountAsync(ServiceTestSearchCriteria searchCriteria);
    Task<int> GetServiceTestTuningCountAsync(string id);
    Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id);
    Task<List<ServiceTestTrend>> GetTestHistoryTrendAsync(string serviceId, string startDate, string endDate);
    /// <summary>
    /// The paged list, the unpaged list and GetListForAllTestCountAsync share the type, team,
    /// developer and svcId filters, and any nullable one may be null.
    /// </summary>
    Task<List<ServiceTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string? team, string? developer, string? svcId);
    Task<List<ServiceTestList>> GetListForAllTestAsync(string type, string? team, string? developer, string? svcId);
    Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
    Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
    Task<int> GetAttachmentCountAsync(string id);
    Task<bool> DeleteAttachmentAsync(string attachmentId);
    Task<string> GetBinaryFileAsync(string attachmentId);
    Task<int> GetListForAllTestCountAsync(string type, string? team, string? developer, string? svcId);
    Task<List<ServiceTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId);
    Task<int> GetFavoriteHistoryCountAsync(string favoriteId);
    Task<List<ServiceTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate);
    Task<List<ServiceTestTrend>> GetTestHistoryRatioAsync(string serviceId, string startDate, string endDate);
    Task<List<ServiceTestTrend>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate);
}
