/*
 * Declares metric trend storage: a paged list with a parameterless total count, lookup and delete
 * by id, and AddAsync storing a summary JSON and JSON text under an id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Backend.Helpers.Filters;
using Backend.Models.MetricTrendDTO;

namespace Backend.Repositories
{
    public interface IMetricTrendAnalyzerRepository
    {
        Task<List<MetricTrendList>> GetAllAsync(PaginationFilter filter);
        Task<int> GetCountAsync();
        Task<MetricTrendResponse> GetByIdAsync(string id);
        Task<bool> DeleteAsync(string id);
        Task<bool> AddAsync(string id, string summaryJson, string jsonText);
    }
}
