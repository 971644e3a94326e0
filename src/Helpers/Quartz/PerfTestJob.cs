/*
 * Quartz job that runs performance scenarios through IQuartzService.RunScenario when the data
 * map's testTool is "JM". Any other tool value makes it skip the work and only return. Project
 * name, connection string, test type and agent list come from the job data map and are passed to
 * every scenario. DisallowConcurrentExecution stops Quartz from overlapping two firings of the
 * same job detail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using Backend.Services;
using NLog;
using Backend.Repositories;
using Backend.Models;
using System.Diagnostics;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class PerfTestJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public PerfTestJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string projectName = dataMap.GetString("projectName");
            string connectionString = dataMap.GetString("connectionString");
            string testTool = dataMap.GetString("testTool");
            string id = dataMap.GetString("id");
            string? testCase = dataMap.GetString("testCase");
            string testType = dataMap.GetString("testType");
            string agentList = dataMap.GetString("agentList");

            if (testTool == "JM")
            {
                _logger.Debug(string.Format("PerfTest Job Started Job Key : {0} executing at {1} with  testName : {2}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase));

                // A comma in id means several scenarios. With id "3,7" and testCase "a,b",
                // RunScenario is called for (3, a) and then for (7, b). testCase needs an entry
                // for every id position, or indexing it goes out of range.
                if (id.Contains(","))
                {
                    string[] empArr = id.Split(',');
                    string[] testCaseArr = testCase.Split(',');

                    for (int i = 0; i < empArr.Length; i++)
                    {
                        _quartzService.RunScenario(projectName, connectionString, empArr[i], testCaseArr[i], testType, agentList);
                    }
                }
                else
                {
                    _quartzService.RunScenario(projectName, connectionString, id, testCase, testType, agentList);
                }

                _logger.Debug(string.Format("PerfTest Job Ended Job Key : {0} executing at {1} with  testName : {2}", key.Name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase));
            }

            // Execute awaits nothing and hands Quartz an already completed task.
            return Task.FromResult(0);
        }
    }
}
