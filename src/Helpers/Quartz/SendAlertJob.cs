/*
 * Quartz job that starts IQuartzService.SendAlertAsync on a thread-pool task for the stored
 * connection string and returns at once. The task is not awaited, so DisallowConcurrentExecution
 * only keeps Execute itself from overlapping. An alert send can still be running when the next
 * firing starts.
 */
using System;
using Quartz;
using Backend.Services;
using NLog;
using System.Threading.Tasks;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class SendAlertJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public SendAlertJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");

            _logger.Debug(string.Format("SendAlertJob Started Job Key : {0} executing at {1}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));

            _ = Task.Run(async () => await _quartzService.SendAlertAsync(connectionString));

            return Task.FromResult(0);
        }
    }
}
