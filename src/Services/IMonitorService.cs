/*
 * Declares monitoring queries that return summaries, lists and details, either over a start and
 * end date range or for one service id. A service id query may also be narrowed to a single
 * execution date.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Backend.Models.MonitoringDTO;

namespace Backend.Services
{
    public interface IMonitorService
    {
        Task<MonitoringSummary> GetSummaryAsync(string startDate, string endDate);
        Task<MonitoringSummary> GetSummaryByIdAsyn(string svcId, string execDate);
        Task<List<MonitoringList>> GetListAsync(string startDate, string endDate);
        Task<List<MonitoringDetails>> GetDetailsAsync(string startDate, string endDate);
        Task<List<MonitoringDetails>> GetDetailByIdAsync(string svcId, string startDate, string endDate);
        Task<List<MonitoringDetails>> GetDayDetailByIdAsync(string svcId, string execDate);
        Task<List<string>> GetAPIListAsync(string execDate);
    }
}
