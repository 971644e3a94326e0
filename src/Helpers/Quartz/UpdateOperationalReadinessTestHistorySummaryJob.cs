/*
 * Quartz job that fetches the connectionString entry from its job data and passes it to
 * IQuartzService.UpdateOperationalReadinessTestSummaryAsync after logging the start.
 */
using Backend.Services;
using NLog;
using Quartz;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Quartz never executes this job concurrently for the same job key, so a later trigger waits
    /// until the running update returns.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdateOperationalReadinessTestHistorySummaryJob : IJob
    {
        private readonly IQuartzService _quartzService;
        public UpdateOperationalReadinessTestHistorySummaryJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }
        
        /// <summary>
        /// The connection string comes from the job data under connectionString and goes straight
        /// to the summary update, after a debug log line naming the job key.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;

            var jobDataMap = context.JobDetail.JobDataMap;
            string connectionString = jobDataMap.GetString("connectionString");
            
            _logger.Debug("UpdateOperationalReadinessTestHistorySummaryJob Started Job Key : " + key.Name + " executing at " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            
            _quartzService.UpdateOperationalReadinessTestSummaryAsync(connectionString);

            // The completed task is returned once the service call has come back.
            return Task.FromResult(0);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
