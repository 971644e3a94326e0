/*
 * Quartz job that passes the connection string stored in its job data to
 * IQuartzService.UpdateDefectSummaryAsync, logging the start at debug level first.
 */
using Backend.Services;
using NLog;
using Quartz;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Overlapping runs of this job key are prevented, so two defect summary updates from this job
    /// never execute together.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdateDefectHistorySummaryJob : IJob
    {
        private readonly IQuartzService _quartzService; 
        public UpdateDefectHistorySummaryJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }
        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;

            var jobDataMap = context.JobDetail.JobDataMap;
            // The connection string must be stored in the job data map under connectionString when
            // the job is scheduled.
            string connectionString = jobDataMap.GetString("connectionString");
            
            _logger.Debug("UpdateDefectgHistorySummaryJob Started Job Key : " + key.Name + " executing at " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            
            _quartzService.UpdateDefectSummaryAsync(connectionString);

            // Returns a completed task right after the service call; the integer result is not
            // used.
            return Task.FromResult(0);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
