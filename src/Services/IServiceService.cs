/*
 * Declares async lookup, add, save and delete for Service records keyed by string ids; AddAsync
 * and GetBySvcIdAsync each have an overload that also takes a projectName string.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ServiceDTO;

namespace Backend.Services
{
    public interface IServiceService
    {
        Task<List<ServiceList>> GetAllAsync(PaginationFilter filter, SearchCriteria searchCriteria);
        Task<EditService> GetByIdAsync(string id);
        Task<int> AddAsync(Service service);
        Task<int> AddAsync(string projectName, Service service);
        Task<bool> SaveAsync(Service service);
        Task<bool> DeleteAsync(string id);
        Task<int> GetBySvcIdAsync(string svcId);
        Task<int> GetBySvcIdAsync(string projectName, string svcId);
        Task<int> GetSvcIdCountAsync(string svcId);
        /// <summary>
        /// Takes the same SearchCriteria as GetAllAsync, without paging.
        /// </summary>
        Task<int> GetCountAsync(SearchCriteria searchCriteria);
    }
}
