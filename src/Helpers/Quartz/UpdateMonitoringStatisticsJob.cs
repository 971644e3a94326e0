/*
 * Quartz job that reads a connection string from its job data, logs a debug line with the job key
 * and local time, and calls IQuartzService.UpdateMonitoringStatistics with it.
 */
using Backend.Services;
using NLog;
using Quartz;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// With DisallowConcurrentExecution, a run of this job key starts only after the previous run
    /// has finished.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdateMonitoringStatisticsJob : IJob
    {
        private readonly IQuartzService _quartzService;
        /// <summary>
        /// The parameter name differs, but it is simply the IQuartzService the job calls.
        /// </summary>
        public UpdateMonitoringStatisticsJob(IQuartzService restBuilderInfoForQuartzService)
        {
            _quartzService = restBuilderInfoForQuartzService;
        }
        
        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;

            var jobDataMap = context.JobDetail.JobDataMap;
            // The connection string arrives through the job's data map under connectionString.
            string connectionString = jobDataMap.GetString("connectionString");
            
            _logger.Debug("UpdateMonitoringStatisticsJob Started Job Key : " + key.Name + " executing at " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

            _quartzService.UpdateMonitoringStatistics(connectionString);
            
            return Task.FromResult(0);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
