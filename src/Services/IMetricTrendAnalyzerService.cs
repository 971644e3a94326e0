/*
 * Declares paged listing, counting, lookup and deletion of metric trend results, plus an analysis
 * call that takes no arguments and returns a MetricTrendResponse.
 */
using Backend.Helpers.Filters;
using Backend.Models.MetricTrendDTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IMetricTrendAnalyzerService
    {
        Task<List<MetricTrendList>> GetAllAsync(PaginationFilter filter);
        Task<int> GetCountAsync();
        Task<MetricTrendResponse> GetByIdAsync(string id);
        Task<bool> DeleteAsync(string id);
        Task<MetricTrendResponse> AnalyzeMetricTrendAsync();
    }
}
