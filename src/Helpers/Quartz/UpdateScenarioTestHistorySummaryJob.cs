/*
 * Quartz job that logs its start and calls IQuartzService.UpdateScenarioTestSummaryAsync with the
 * connection string stored in its job data.
 */
using Backend.Services;
using NLog;
using Quartz;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Runs of this job key are serialized by Quartz; another trigger cannot start it while one
    /// execution is in progress.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdateScenarioTestHistorySummaryJob : IJob
    {
        private readonly IQuartzService _quartzService; 
        public UpdateScenarioTestHistorySummaryJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }
        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;

            var jobDataMap = context.JobDetail.JobDataMap;
            // The connectionString entry must be placed in the job data map when the job is
            // registered.
            string connectionString = jobDataMap.GetString("connectionString");
            
            _logger.Debug("UpdateScenarioTestHistorySummaryJob Started Job Key : " + key.Name + " executing at " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            
            _quartzService.UpdateScenarioTestSummaryAsync(connectionString);

            // A finished task is returned after the service call returns.
            return Task.FromResult(0);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
