/*
 * Service layer for service tests over IServiceTestRepository. It covers test records, run history
 * and trends, favorites, test cycles, job and build lookups, related tuning items and attachments.
 * Apart from SaveAsync, every method forwards its arguments unchanged and returns the repository
 * result. SaveAsync first loads the record and throws NotFoundException when its Id is empty. Some
 * members are explicit IServiceTestService implementations and can only be called through the
 * interface.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;
using Backend.Repositories;
using Backend.Helpers.Exceptions;

namespace Backend.Services;

public class ServiceTestService : IServiceTestService
{
    /// <summary>
    /// The injected repository does all data work; this class keeps no other state.
    /// </summary>
    private readonly IServiceTestRepository _serviceTestRepository;

    public ServiceTestService(IServiceTestRepository svcTestInfoRepository)
    {
        _serviceTestRepository = svcTestInfoRepository;
    }

    /// <summary>
    /// Paging comes from filter and narrowing from searchCriteria; GetCountAsync takes the same
    /// criteria to give the matching total.
    /// </summary>
    public async Task<List<ServiceTestList>> GetAllAsync(PaginationFilter filter, ServiceTestSearchCriteria searchCriteria)
    {
        return await _serviceTestRepository.GetAllAsync(filter, searchCriteria);
    }

    async Task<int> IServiceTestService.AddAsync(ServiceTest serviceTest)
    {
        return await _serviceTestRepository.AddAsync(serviceTest);
    }


    public async Task<EditServiceTest> GetByIdAsync(string id)
    {
        return await _serviceTestRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Loads by the id argument rather than by any id inside serviceTest, and passes that same id
    /// to the repository save.
    /// </summary>
    async Task<bool> IServiceTestService.SaveAsync(string id, ServiceTest serviceTest)
    {
        var service = await GetByIdAsync(id);

        // If the Id's string form is empty, the record counts as missing and the save is never
        // attempted.
        if (string.IsNullOrEmpty(service.Id.ToString()))
        {
            throw new NotFoundException("업데이트 대상 항목이 없습니다.");
        }

        return await _serviceTestRepository.SaveAsync(id, serviceTest);
    }


    /// <summary>
    /// This paged history list pairs with GetServiceTestHistoryCountAsync, which counts the same
    /// serviceId for paging totals.
    /// </summary>
    async Task<List<ServiceTestHistory>> IServiceTestService.GetServiceTestHistorySummaryAsync(PaginationFilter filter, string serviceId)
    {
        return await _serviceTestRepository.GetServiceTestHistorySummaryAsync(filter, serviceId);
    }

    /// <summary>
    /// Returns the repository task directly without awaiting it, so any exception surfaces when the
    /// caller awaits.
    /// </summary>
    public Task<int> GetServiceTestHistoryCountAsync(string serviceId)
    {
        return _serviceTestRepository.GetServiceTestHistoryCountAsync(serviceId);
    }

    /// <summary>
    /// The cycle methods only forward: GetMaxCycleAsync reads the highest cycle, AddCycleAsync adds
    /// one, and DeleteCycleAsync removes the cycle named by its string argument.
    /// </summary>
    public async Task<int> GetMaxCycleAsync()
    {
        return await _serviceTestRepository.GetMaxCycleAsync();
    }

    public async Task<bool> AddCycleAsync()
    {
        return await _serviceTestRepository.AddCycleAsync();
    }

    public async Task<bool> DeleteCycleAsync(string cycle)
    {
        return await _serviceTestRepository.DeleteCycleAsync(cycle);
    }

    public async Task<List<string>> GetJobIdListAsync()
    {
        return await _serviceTestRepository.GetJobIdListAsync();
    }

    /// <summary>
    /// Build numbers are looked up for one job id, as listed by GetJobIdListAsync.
    /// </summary>
    public async Task<List<string>> GetBuildNoListAsync(string jobid)
    {
        return await _serviceTestRepository.GetBuildNoListAsync(jobid);
    }

    public async Task<int> GetCountAsync(ServiceTestSearchCriteria searchCriteria)
    {
        return await _serviceTestRepository.GetCountAsync(searchCriteria);
    }

    public async Task<int> GetServiceTestTuningCountAsync(string id)
    {
        return await _serviceTestRepository.GetServiceTestTuningCountAsync(id);
    }

    public async Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id)
    {
        return await _serviceTestRepository.GetRelatedTuningListByIdAsync(id);
    }

    /// <summary>
    /// The date bounds are strings passed to the repository unchanged; their format is decided
    /// there.
    /// </summary>
    public async Task<List<ServiceTestTrend>> GetTestHistoryTrendAsync(string serviceId, string startDate, string endDate)
    {        
        return await _serviceTestRepository.GetTestHistoryTrendAsync(serviceId, startDate, endDate );
    }

    /// <summary>
    /// The paged overload; the overload below takes no filter, and GetListForAllTestCountAsync
    /// counts with the same four arguments.
    /// </summary>
    public async Task<List<ServiceTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string team, string developer, string svcId)
    {
        return await _serviceTestRepository.GetListForAllTestAsync(filter, type, team, developer, svcId);
    }

    public async Task<List<ServiceTestList>> GetListForAllTestAsync(string type, string team, string developer, string svcId)
    {
        return await _serviceTestRepository.GetListForAllTestAsync(type, team, developer, svcId);
    }

    /// <summary>
    /// Records the attachment under test id, creator and file name; the list and count methods use
    /// the test id, while delete and binary fetch use attachmentId.
    /// </summary>
    public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
    {
        return await _serviceTestRepository.SaveAttachmentAsync(id, creator, fileName);
    }

    public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id)
    {
        return await _serviceTestRepository.GetAttachmentListAsync(filter, id);
    }

    public async Task<bool> DeleteAttachmentAsync(string attachmentId)
    {
        return await _serviceTestRepository.DeleteAttachmentAsync(attachmentId);
    }

    public async Task<string> GetBinaryFileAsync(string attachmentId)
    {
        return await _serviceTestRepository.GetBinaryFileAsync(attachmentId);
    }

    public async Task<int> GetAttachmentCountAsync(string id)
    {
        return await _serviceTestRepository.GetAttachmentCountAsync(id);
    }

    public async Task<int> GetListForAllTestCountAsync(string type, string team, string developer, string svcId)
    {
        return await _serviceTestRepository.GetListForAllTestCountAsync(type, team, developer, svcId);
    }

    /// <summary>
    /// The favorite history methods mirror the service history ones, keyed by favoriteId instead of
    /// serviceId.
    /// </summary>
    public async Task<List<ServiceTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId)
    {
        return await _serviceTestRepository.GetFavoriteHistorySummaryAsync(filter, favoriteId);
    }

    public async Task<int> GetFavoriteHistoryCountAsync(string favoriteId)
    {
        return await _serviceTestRepository.GetFavoriteHistoryCountAsync(favoriteId);
    }

    public async Task<List<ServiceTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate)
    {
        return await _serviceTestRepository.GetFavoriteHistoryTrendAsync(favoriteId, startDate, endDate);
    }

    /// <summary>
    /// The ratio queries take the same arguments as the trend queries and also return
    /// ServiceTestTrend rows.
    /// </summary>
    public async Task<List<ServiceTestTrend>> GetTestHistoryRatioAsync(string serviceId, string startDate, string endDate)
    {
        return await _serviceTestRepository.GetTestHistoryRatioAsync(serviceId, startDate, endDate);
    }

    public async Task<List<ServiceTestTrend>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate)
    {
        return await _serviceTestRepository.GetFavoriteHistoryRatioAsync(favoriteId, startDate, endDate);
    }
}
