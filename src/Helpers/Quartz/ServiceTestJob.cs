/*
 * Quartz job that starts REST test runs for one or more services. Each id, or each entry of a
 * comma-separated id, is first looked up with GetRestBuilderListBySvc. ExecuteRestBuilderAsync is
 * started only when that lookup's Status is not 미수행. Each run gets the testCase entry at the same
 * position, plus the shared test type, environment, build number, run mode and favoriteId.
 * Execution tasks are discarded, so Execute returns while runs may still be going.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using Backend.Services;
using NLog;

namespace Backend.Helpers.Quartz
{
    [DisallowConcurrentExecution]
    public class ServiceTestJob : IJob
    {
        private static Logger? _logger = LogManager.GetCurrentClassLogger();
        private readonly IQuartzService _quartzService;

        public ServiceTestJob(IQuartzService quartzService)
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
            string favoriteId = dataMap.GetString("favoriteId");

            _logger.Debug(string.Format("ServiceTest Job Key : {0} Started at {1} with  testName : {2} , testType : {3}", key, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase, testType));

            // With id "4,9" and testCase "x,y", service 4 is checked and run with x, and service 9
            // with y. testCase needs an entry for every id position.
            if (id.Contains(","))
            {
                string[] empArr = id.Split(',');
                string[] testCaseArr = testCase.Split(',');
                for (int i = 0; i < empArr.Length; i++)
                {
                    var restBuilder = _quartzService.GetRestBuilderListBySvc(connectionString, empArr[i]);
                    // Reading Result blocks this job thread until the lookup task finishes. The
                    // status is compared by its text form against the enum member's name.
                    if (restBuilder != null && restBuilder.Result.Status.ToString() != Util.TestStatus.미수행.ToString())
                    {
                        // runMode must hold an integer string, because int.Parse throws on
                        // anything else before the run is started.
                        _ = _quartzService.ExecuteRestBuilderAsync(connectionString, empArr[i], testCaseArr[i], testType, testEnv, buildNo, int.Parse(runMode), favoriteId);
                    }
                }
            }
            else
            {
                var restBuilder = _quartzService.GetRestBuilderListBySvc(connectionString, id);
                if (restBuilder != null && restBuilder.Result.Status.ToString() != Util.TestStatus.미수행.ToString())
                {
                    _ = _quartzService.ExecuteRestBuilderAsync(connectionString, id, testCase, testType, testEnv, buildNo, int.Parse(runMode), favoriteId);
                }
            }

            _logger.Debug(string.Format("ServiceTest Job Key : {0} Ended at {1} with  testName : {2} , testType : {3}", key, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), id + "_" + testCase, testType));

            return Task.FromResult(0);
        }
    }
}
