/*
 * Service layer for monitoring data that forwards every query to IMonitorRepository unchanged and
 * returns its summaries, detail rows, list rows and API names. Dates and service ids pass through
 * as strings, so their format and validation are handled by the repository.
 */
using Backend.Models.MonitoringDTO;
using Backend.Repositories;

namespace Backend.Services
{
    /// <summary>
    /// Each member is an explicit interface implementation, so it can be called only through an
    /// IMonitorService reference, not through a variable typed as MonitorService.
    /// </summary>
    public class MonitorService: IMonitorService
    {
        private readonly IMonitorRepository _monitorRepository;

        public MonitorService(IMonitorRepository monitorRepository)
        {
            _monitorRepository = monitorRepository;
        }

        async Task<MonitoringSummary?> IMonitorService.GetSummaryAsync(string startDate, string endDate)
        {
            return await _monitorRepository.GetSummaryAsync(startDate, endDate);
        }

        async Task<MonitoringSummary?> IMonitorService.GetSummaryByIdAsyn(string svcId, string execDate)
        {
            return await _monitorRepository.GetSummaryByIdAsyn(svcId, execDate);
        }

        /// <summary>
        /// Takes a single execDate, whereas GetDetailByIdAsync takes a start and an end date for
        /// the same service.
        /// </summary>
        async Task<List<MonitoringDetails>> IMonitorService.GetDayDetailByIdAsync(string svcId, string execDate)
        {
            return await _monitorRepository.GetDayDetailByIdAsync(svcId, execDate);
        }

        async Task<List<MonitoringDetails>> IMonitorService.GetDetailsAsync(string startDate, string endDate)
        {
            return await _monitorRepository.GetDetailsAsync(startDate, endDate);
        }

        async Task<List<MonitoringDetails>> IMonitorService.GetDetailByIdAsync(string svcId, string startDate, string endDate)
        {
            return await _monitorRepository.GetDetailByIdAsync(svcId, startDate, endDate);
        }

        async Task<List<MonitoringList>> IMonitorService.GetListAsync(string startDate, string endDate)
        {
            return await _monitorRepository.GetListAsync(startDate, endDate);
        }

        async Task<List<string>> IMonitorService.GetAPIListAsync(string execDate)
        {
            return await _monitorRepository.GetAPIListAsync(execDate);
        }
    }
}
