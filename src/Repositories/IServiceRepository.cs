/*
 * Declares the data contract for services: get, add, save and delete, paged listing with a
 * matching count, and svcId lookups. Add and svcId lookup also have overloads scoped by
 * projectName.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceDTO;

namespace Backend.Repositories;

public interface IServiceRepository
{
    Task<EditService> GetByIdAsync(string id);
    Task<int> AddAsync(Service service);
    Task<int> AddAsync(string projectName, Service service);
    Task<bool> DeleteAsync(string id);
    Task<int> GetBySvcIdAsync(string svcId);
    Task<int> GetBySvcIdAsync(string projectName, string svcId);
    Task<int> GetCountAsync(SearchCriteria searchCriteria);
    Task<bool> SaveAsync(Service service);
    Task<List<ServiceList>> GetAllAsync(PaginationFilter filter, SearchCriteria searchCriteria);
    Task<int> GetSvcIdCountAsync(string svcId);
}
