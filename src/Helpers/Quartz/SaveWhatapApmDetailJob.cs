/*
 * Quartz job that logs its start and passes the data map's connection string to
 * IQuartzService.SaveWhatApApmDetail. It then returns a completed task without awaiting anything.
 * It has no DisallowConcurrentExecution, so firings of the same job detail may overlap.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using Backend.Services;
using NLog;

namespace Backend.Helpers.Quartz
{
    public class SaveWhatapApmDetailJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public SaveWhatapApmDetailJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");
            
            _logger.Debug(string.Format("SaveWhatapApmDetailJob Started Job Key : {0} executing at {1}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));

            _quartzService.SaveWhatApApmDetail(connectionString);

            return Task.CompletedTask;
        }
    }
}
