/*
 * Service layer for service records over IServiceRepository. Most methods forward their arguments
 * unchanged and return the repository result. Delete and save first load the record through
 * GetByIdAsync and throw NotFoundException when its Id turns into an empty string. Members written
 * as IServiceService.X are explicit implementations, callable only through the interface.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceDTO;
using Backend.Repositories;
using Backend.Helpers.Exceptions;

namespace Backend.Services;

public class ServiceService : IServiceService
{
    private readonly IServiceRepository _serviceRepository;
    /// <summary>
    /// The repository is injected and is the only state this class holds.
    /// </summary>
    public ServiceService(IServiceRepository svcInfoRepository)
    {
        _serviceRepository = svcInfoRepository;
    }
    public Task<int> GetCountAsync(SearchCriteria searchCriteria)
    {
        return _serviceRepository.GetCountAsync(searchCriteria);
    }

    public async Task<List<ServiceList>> GetAllAsync(PaginationFilter filter, SearchCriteria searchCriteria)
    {
        return await _serviceRepository.GetAllAsync(filter, searchCriteria);
    }

    /// <summary>
    /// Has two overloads; the second also passes a projectName through to the repository.
    /// </summary>
    async Task<int> IServiceService.AddAsync(Service service)
    {
        return await _serviceRepository.AddAsync(service);
    }

    async Task<int> IServiceService.AddAsync(string projectName, Service service)
    {
        return await _serviceRepository.AddAsync(projectName, service);
    }

    async Task<bool> IServiceService.DeleteAsync(string id)
    {
        var svc = await GetByIdAsync(id);

        // This existence check runs before any delete. An Id whose string form is empty counts as
        // "not found", and then the repository delete is never called.
        if (string.IsNullOrEmpty(svc.Id.ToString()))
        {
            throw new NotFoundException("삭제 대상 항목이 없습니다.");
        }

        return await _serviceRepository.DeleteAsync(id);
    }

    public async Task<EditService> GetByIdAsync(string id)
    {
        return await _serviceRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Also has two overloads, with and without projectName, both returning the repository's int
    /// result unchanged.
    /// </summary>
    async Task<int> IServiceService.GetBySvcIdAsync(string svcId)
    {
        return await _serviceRepository.GetBySvcIdAsync(svcId);
    }

    async Task<int> IServiceService.GetBySvcIdAsync(string projectName, string svcId)
    {
        return await _serviceRepository.GetBySvcIdAsync(projectName, svcId);
    }

    async Task<int> IServiceService.GetSvcIdCountAsync(string svcId)
    {
        return await _serviceRepository.GetSvcIdCountAsync(svcId);
    }

    async Task<bool> IServiceService.SaveAsync(Service service)
    {
        // Looks the record up by service.Id, the same id the repository save will use, so a
        // missing row stops the update with NotFoundException.
        var svc = await GetByIdAsync(service.Id);
        if (string.IsNullOrEmpty(svc.Id.ToString()))
        {
            throw new NotFoundException("업데이트 대상 항목이 없습니다.");
        }

        return await _serviceRepository.SaveAsync(service);
    }

}
