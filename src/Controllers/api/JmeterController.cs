/*
 * Serves the api/jmeter HTTP endpoints that feed a load-test run's charts, summaries, error lists,
 * agent status, report file path and measurement times, plus one POST that starts the load-tool
 * server on a host. Each GET action hands its query arguments to IJmeterRepository, copies the
 * returned DTOs field by field into the matching view-model types and wraps the list with
 * JsonResult. Most actions run the repository call inside Task.Run and block on its Result there.
 * The rtChart, tpsChart, totalTpsChart and transactionlist actions skip the repository and return
 * an empty list when testType matches the Baseline, Baseline2 or 장시간부하 group.
 */
using Backend.Helpers;
using Backend.Helpers.HttpBase;
using Backend.Repositories;
using SubTestViewModels = Backend.Models.SubTestDTO;
using JmeterViewModels = Backend.Models.JmeterDTO;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using System.Threading.Channels;
using static Backend.Helpers.Util;

namespace Backend.Controllers.api
{
    /// <summary>
    /// Every action route is relative to api/jmeter, so GetRtChartAsync answers GET
    /// api/jmeter/rtChart; under [ApiController] its simple string parameters are bound from the
    /// query string.
    /// </summary>
    [Route("api/jmeter")]
    [ApiController]
    public class JmeterController : BaseController
    {

        /// <summary>
        /// All data access and SQL live behind this repository; the controller only reshapes its
        /// results into view models.
        /// </summary>
        private readonly IJmeterRepository _jmeterRepository;
        private readonly ILogger<JmeterController> _logger;
        /// <summary>
        /// Read only to get the DefaultConnection string, which the agent-list action passes down
        /// so the repository can open its own connection.
        /// </summary>
        private readonly IConfiguration _configuration;

        public JmeterController(IJmeterRepository jmeterRepository, ILogger<JmeterController> logger, IConfiguration configuration)
        {

            _jmeterRepository = jmeterRepository;
            _logger = logger;
            _configuration = configuration;
        }

        [HttpGet]
        [Route("rtChart")]
        public async Task<ActionResult> GetRtChartAsync(string testId, string testCase, string testType, string execDate, string transaction)
        {

            // The repository task is waited on with .Result inside a thread-pool task, so a
            // repository exception reaches this await wrapped in an AggregateException rather than
            // as its original type.
            return await Task.Run(() =>
            {
                List<JmeterViewModels.TestResultRt> viewModelList = new List<JmeterViewModels.TestResultRt>();

                // The exclusion is a substring test on the comma-joined names, not an equality
                // test: any testType found inside that text, including the empty string, skips the
                // query and yields an empty list, and a null testType makes Contains throw
                // ArgumentNullException.
                var lastName = string.Concat(PerfTestType.Baseline, "," , PerfTestType.Baseline2, ",", PerfTestType.장시간부하);
                if (!lastName.Contains(testType))
                {
                    // Each row is one transaction's average response time for one HH:mm minute
                    // bucket, already filtered to responseCode 200 by the repository.
                    viewModelList = _jmeterRepository.GetRtChartAsync(testId, testCase, testType, execDate, transaction).Result.Select(x => new JmeterViewModels.TestResultRt
                    {
                        Event_Name = x.Event_Name,
                        ResponseTime = x.ResponseTime,
                        ExecDate = x.ExecDate
                    }).ToList();
                }
                // On the excluded test types the freshly created empty list is serialized, so the
                // client gets [] rather than an error.
                return JsonResult(viewModelList);
            }); 
        }

        [HttpGet]
        [Route("tpsChart")]
        public async Task<ActionResult> GetTpsChartAsync(string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor)
        {

            return await Task.Run(() =>
            {
                // Same exclusion rule as the response-time chart; scalingFactor only changes the
                // divisor the repository applies to each minute's sample count.
                List<JmeterViewModels.TestResultTps > viewModelList = new List<JmeterViewModels.TestResultTps>();
                var lastName = string.Concat(PerfTestType.Baseline, "," ,PerfTestType.Baseline2, ",", PerfTestType.장시간부하);
                if (!lastName.Contains(testType))
                {
                    // Rows come back per transaction label and minute, with Tps = samples in the
                    // minute / (60 × scalingFactor).
                    viewModelList = _jmeterRepository.GetTpsChartAsync(testId, testCase, testType, execDate, transaction, scalingFactor).Result.Select(x => new JmeterViewModels.TestResultTps()
                    {
                        Event_Name = x.Event_Name,
                        Tps = x.Tps,
                        ExecDate = x.ExecDate
                    }).ToList();
                }
                return JsonResult(viewModelList);
            });
        }

        [HttpGet]
        [Route("totalTpsChart")]
        public async Task<ActionResult> GetTotalTpsChartAsync(string testId, string testCase, string testType, string execDate, string scalingFactor)
        {

            return await Task.Run(() =>
            {
                // Unlike tpsChart there is no transaction filter: every label's samples in a
                // minute are counted together.
                List<JmeterViewModels.TestResultTotalTps> viewModelList = new List<JmeterViewModels.TestResultTotalTps>();
                var lastName = string.Concat(PerfTestType.Baseline, ",", PerfTestType.Baseline2, ",", PerfTestType.장시간부하);
                if (!lastName.Contains(testType))
                {
                    viewModelList = _jmeterRepository.GetTotalTpsChartAsync(testId, testCase, testType, execDate, scalingFactor).Result.Select(x => new JmeterViewModels.TestResultTotalTps
                    {
                        TotalTps = x.TotalTps,
                        ExecDate = x.ExecDate
                    }).ToList();
                }
                return JsonResult(viewModelList);
            }); 
        }

        [HttpGet]
        [Route("transactionlist")]
        public async Task<ActionResult> GetTransactionListAsync(string testId, string testCase, string testType, string execDate)
        {

            return await Task.Run(() =>
            {
                List<string> viewModelList = new List<string>();
                var lastName = string.Concat(PerfTestType.Baseline, ",", PerfTestType.Baseline2, ",", PerfTestType.장시간부하);
                if (!lastName.Contains(testType))
                {
                        // The repository returns plain label strings, so no mapping step is needed
                        // here.
                        viewModelList = _jmeterRepository.GetTransactionListAsync(testId, testCase, testType, execDate).Result;
                }
                return JsonResult(viewModelList);
            });
        }

        [HttpGet]
        [Route("userChart")]
        public async Task<ActionResult> GetUserChartAsync(string testId, string testCase, string testType, string execDate)
        {

            return await Task.Run(() =>
            {
                List<JmeterViewModels.TestResultUser> viewModelList = new List<JmeterViewModels.TestResultUser>();
                // This action has no test-type exclusion, so Baseline-group runs still reach the
                // repository.
                viewModelList = _jmeterRepository.GetUserChartAsync(testId, testCase, testType, execDate).Result.Select(x => new JmeterViewModels.TestResultUser()
                {
                    Agent = x.Agent,
                    RunningVusers = x.RunningVusers,
                    ExecDate = x.ExecDate
                }).ToList(); 
                return JsonResult(viewModelList);
            });
        }

        [HttpGet]
        [Route("testsummary")]
        public async Task<ActionResult> GetTestResultSummaryAsync(string testId, string testCase, string testType, string execDate)
        {

            return await Task.Run(() =>
            {
                List<JmeterViewModels.TestResultSummary> viewModelList = new List<JmeterViewModels.TestResultSummary>();
                // Every numeric field arrives as text, one summary row per HH:mm bucket of the
                // run.
                viewModelList = _jmeterRepository.GetTestResultSummaryAsync(testId, testCase, testType, execDate).Result.Select(x => new JmeterViewModels.TestResultSummary()
                {
                    Label = x.Label,
                    Executed = x.Executed,
                    Passed = x.Passed,
                    Failed = x.Failed,
                    Average = x.Average,
                    Min = x.Min,
                    Max = x.Max,
                    Tps = x.Tps,
                    User = x.User,
                    ExecDate = x.ExecDate
                }).ToList(); 
                return JsonResult(viewModelList);
            }); 
        }

        [HttpPost]
        [Route("startAgentServer")]
        [RequestFilter]
        public async Task<ActionResult> StartJmeterServerAsync([FromBody] JmeterViewModels.StartAgentSerever toolServerInfo)
        {
            try
            {
                // The repository returns true only when the launched command wrote something to
                // standard output; it also returns false without launching anything when the
                // configured tool is not the one it handles.
                var isCompleted = await _jmeterRepository.StartJmeterServerAsync(toolServerInfo.IpAddr, toolServerInfo.UserName, toolServerInfo.Password);
                _logger.LogInformation("Jmeter 서버를 성공적으로 구동하였습니다.");
                return JsonResult(isCompleted);
            }
            catch (Exception)
            {
                // throw; rethrows with the original stack, so the failure reaches the framework's
                // normal exception handling.
                throw;
            }
        }

        [HttpGet]
        [Route("realtime/agentlist")]
        public async Task<ActionResult> GetRealTimeAgentListAsync()
        {
            // The connection string is read per request; the repository opens a separate
            // connection with it instead of using its shared database context.
            var connectionString = _configuration.GetConnectionString("DefaultConnection");
            return await Task.Run(() =>
            {
                // GetRealTimeAgentList is synchronous, so it runs on the thread pool to keep the
                // request thread free.
                var viewModelList = _jmeterRepository.GetRealTimeAgentList(connectionString).Select(x => new SubTestViewModels.LoadGenerator()
                {
                    HostName = x.HostName,
                    IpAddr = x.IpAddr,
                    OS = x.OS,
                    CpuNum = x.CpuNum,
                    MemorySize = x.MemorySize,
                    CpuUsage = x.CpuUsage,
                    MemoryUsage = x.MemoryUsage,
                    ProjectName = x.ProjectName,
                    Tester = x.Tester,
                    Status = x.Status,
                    StartTime = x.StartTime,
                    EndTime = x.EndTime
                }).ToList();
                return JsonResult(viewModelList);
            }); 
        }

        [HttpGet]
        [Route("errorlist")]
        public async Task<ActionResult> GetJMeterErrorListAsync(string testId, string testCase, string testType, string execDate)
        {

            return await Task.Run(() =>
            {
                List<JmeterViewModels.TestResultErrorList> viewModelList = new List<JmeterViewModels.TestResultErrorList>();
                // One row per label, response code and message with how often that combination
                // occurred among non-200 responses.
                viewModelList = _jmeterRepository.GetJMeterErrorListAsync(testId, testCase, testType, execDate).Result.Select(x => new JmeterViewModels.TestResultErrorList()
                {
                    Application = x.Application,
                    ResponseCode = x.ResponseCode,
                    ResponseMessage = x.ResponseMessage,
                    Count = x.Count,
                }).ToList(); 
                return JsonResult(viewModelList);
            }); 
        }

        [HttpGet]
        [Route("progress/download")]
        public async Task<ActionResult> GetJMeterHTMLFileNameAsync(string testId, string testCase, string testType, string execDate)
        { 
            // The value is a filesystem path to the report's index.html, or an empty string when
            // testId is empty; it is returned with status 200 either way.
            var stringResult = await _jmeterRepository.GetJMeterHTMLFileNameAsync(testId, testCase, testType, execDate);
            return new ObjectResult(stringResult) { StatusCode = 200 };
        }

        [HttpGet]
        [Route("duration")]
        public async Task<ActionResult> GetTestDurationAsync(string testId, string testCase, string testType, string execDate)
        {
            try
            {
                // The repository reads the start time from the summary rows for execDate and adds
                // the workload's ramp-up, delay and measurement seconds to derive the other two
                // times.
                var executionTime = await _jmeterRepository.GetStartEndTimeforTestResultAsync(execDate);
                var list = new JmeterViewModels.TestExecutionTime();

                list.StartTime = executionTime.StartTime;
                list.RampUpTime = executionTime.RampUpTime;
                list.EndTime = executionTime.EndTime;

                var isMissing = executionTime.StartTime == null;
                if (isMissing) isMissing = executionTime.StartTime.Length == 0;
                if (isMissing) isMissing = executionTime.StartTime.Trim() == string.Empty;
                if(isMissing) throw new Exception("시작시간이 System_Log에 기록되지 않았습니다.");

                isMissing = executionTime.RampUpTime == null;
                if (isMissing) isMissing = executionTime.RampUpTime.Length == 0;
                if (isMissing) isMissing = executionTime.RampUpTime.Trim() == string.Empty;
                if (isMissing) throw new Exception("증가시간이 System_Log에 기록되지 않았습니다.");

                isMissing = executionTime.EndTime == null;
                if (isMissing) isMissing = executionTime.EndTime.Length == 0;
                if (isMissing) isMissing = executionTime.EndTime.Trim() == string.Empty;
                if (isMissing) throw new Exception("종료시간이 System_Log에 기록되지 않았습니다.");
                return JsonResult(list);

            }
            catch (Exception ex)
            {
                // After logging, throw; passes the same exception on to the framework unchanged.
                _logger.LogError("GetTestDurationAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
    }
}
