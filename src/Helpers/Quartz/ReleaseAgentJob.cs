/*
 * Quartz job that passes the data map's connection string to IQuartzRepository.ReleaseAgent, but
 * only when testTool is "JM". Any other tool value leaves it doing nothing beyond returning.
 * DisallowConcurrentExecution keeps two firings of the same job detail from overlapping.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using Backend.Repositories;
using NLog;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class ReleaseAgentJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzRepository _quartzRepository;
        
        public ReleaseAgentJob(IQuartzRepository quartzRepository)
        {
            _quartzRepository = quartzRepository;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");
            string testTool = dataMap.GetString("testTool");

            if (testTool == "JM")
            {
                _logger.Debug(string.Format("ReleaseAgentJob Started Job Key : {0} executing at {1}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));
                _quartzRepository.ReleaseAgent(connectionString);
            }

            // Execute awaits nothing and returns a task that has already completed.
            return Task.FromResult(0);
        }
    }
}
