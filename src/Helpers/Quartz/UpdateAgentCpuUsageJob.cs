/*
 * Quartz job that reads a connection string from its own job data, logs the start at debug level,
 * and hands the string to IQuartzService.UpdateAgentCpuUsage.
 */
using Backend.Services;
using NLog;
using Quartz;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Quartz will not run two instances of this job with the same job key at once; a trigger that
    /// fires during a run is held back.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdateAgentCpuUsageJob : IJob
    {
        private readonly IQuartzService _quartzService;
        public UpdateAgentCpuUsageJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }
        
        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;

            var jobDataMap = context.JobDetail.JobDataMap;
            // The value is read under the key connectionString, so scheduling code must put it
            // into this job's data map.
            string connectionString = jobDataMap.GetString("connectionString");
            
            _logger.Debug("UpdateAgentCpuUsageJob Job Started Job Key : " + key.Name + " executing at " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            
            _quartzService.UpdateAgentCpuUsage(connectionString);

            // Execute finishes once the service call returns, and the completed task's 0 result
            // plays no part.
            return Task.FromResult(0);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
