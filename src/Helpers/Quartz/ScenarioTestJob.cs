using System;
using System.Threading.Tasks;
using Quartz;
using Backend.Services;
using NLog;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class ScenarioTestJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public ScenarioTestJob(IQuartzService quartzService)
        {
            _quartzService = quartzService;
        }

        public Task Execute(IJobExecutionContext context)
        {
            JobKey key = context.JobDetail.Key;
            JobDataMap dataMap = context.JobDetail.JobDataMap;

            string connectionString = dataMap.GetString("connectionString");
            string id = dataMap.GetString("id");
            string? testCase = dataMap.GetString("testCase");
            string testType = dataMap.GetString("testType");
            string testEnv = dataMap.GetString("testEnv");
            string buildNo = dataMap.GetString("buildNo");
            string runMode = dataMap.GetString("runMode");

            _logger.Debug(string.Format("ScenarioTest Job Key : {0} Started at {1} with  testName : {2} , testType : {3}", key, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase, testType));

            // A comma in id means several scenarios, paired by position with the comma-separated
            // testCase entries.
            if (id.Contains(","))
            {
                string[] empArr = id.Split(',');
                string[] testCaseArr = testCase.Split(',');
                for (int i = 0; i < empArr.Length; i++)
                {
                    // The lookup result is awaited through Result, which blocks this job thread
                    // until it finishes. The scenario's own steps are looked up (testType "2").
                    var restBuilder = _quartzService.GetRestBuilderList(connectionString, empArr[i], testType, false);
                    // Scenarios whose last step's status is 미수행 (or that have no step) are skipped; the rest are started.
                    if (restBuilder != null && (restBuilder.Result.LastOrDefault()?.Status ?? Util.TestStatus.미수행.ToString()) != Util.TestStatus.미수행.ToString())
                    {
                        // runMode must parse as an integer or int.Parse throws. The task is
                        // discarded, so the job ends without waiting for the test run. An empty
                        // string goes in the last argument.
                        _ = _quartzService.ExecuteRestBuilderAsync(connectionString, empArr[i], testCaseArr[i], testType, testEnv, buildNo, int.Parse(runMode), string.Empty);
                    }
                }
            }
            else
            {
                var restBuilder = _quartzService.GetRestBuilderList(connectionString, id, testType, false);
                if (restBuilder != null && (restBuilder.Result.LastOrDefault()?.Status ?? Util.TestStatus.미수행.ToString()) != Util.TestStatus.미수행.ToString())
                {
                    // Same rule as above for a single scenario id.
                    _ = _quartzService.ExecuteRestBuilderAsync(connectionString, id, testCase, testType, testEnv, buildNo, int.Parse(runMode), string.Empty);
                }
            }

            _logger.Debug(string.Format("ScenarioTest Job Key : {0} Ended at {1} with  testName : {2} , testType : {3}", key, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase, testType));

            return Task.FromResult(0);
        }
    }
}
