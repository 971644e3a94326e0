/*
 * Declares read-only queries for monitoring data: lists, details and summaries over a string date
 * range, or for one svcId on a single execDate, plus the API names for an execDate.
 */
using Backend.Models.MonitoringDTO;

namespace Backend.Repositories;

public interface IMonitorRepository
{
    Task<List<MonitoringList>> GetListAsync(string startDate, string endDate);
    Task<List<MonitoringDetails>> GetDayDetailByIdAsync(string svcId, string execDate);
    Task<List<MonitoringDetails>> GetDetailsAsync(string startDate, string endDate);
    Task<MonitoringSummary> GetSummaryAsync(string startDate, string endDate);
    Task<MonitoringSummary> GetSummaryByIdAsyn(string svcId, string execDate);
    Task<List<string>> GetAPIListAsync(string execDate);
    Task<List<MonitoringDetails>> GetDetailByIdAsync(string svcId, string startDate, string endDate);
}
