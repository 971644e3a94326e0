/*
 * Serves the sub-test HTTP API of a load-testing backend. It lists and edits sub-tests, merges
 * scenarios, starts and stops JMeter runs, schedules runs with Quartz, manages load generators,
 * reads result charts and handles attachments. Nearly every action first requires projectName and
 * stores it in HttpContext.Items, then checks its own inputs and hands off to one of the injected
 * services. Result endpoints read the configured tool setting and route to the LoadRunner service
 * when it is "LR" and to the JMeter service otherwise. StopTestScenario undoes what
 * RunTestScenario and GetRealTimeMonitoring set up: it reverts the JMeter settings, frees the
 * tester's agents and stops the shared timer.
 */
using System.Text;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Quartz;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.DashboardDTO;
using Backend.Models.JmeterDTO;
using Backend.Models.LoadRunnerDTO;
using Backend.Models.SubTestDTO;
using Backend.Models.SystemDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Quartz;
using Swashbuckle.AspNetCore.Annotations;
using Asp.Versioning;
using Host = Backend.Models.SystemDTO.Host;

namespace Backend.Controllers
{
    /// <summary>
    /// The route carries the API version, so with ApiVersion 1.0 every action lives under
    /// api/v1/subtest. ApiController turns on attribute-routing checks and automatic model-state
    /// validation for bound parameters.
    /// </summary>
    [Route("api/v{version:apiVersion}/subtest")]
    [ApiController]
    [ApiVersion("1.0")]
    public class SubTestController : ControllerBase
    {
        /// <summary>
        /// Owns sub-test data, agent (load generator) state, JMeter setting changes, history and
        /// attachments; most actions end in a call on this service.
        /// </summary>
        private readonly ISubTestService _subTestService;
        /// <summary>
        /// Runs and stops JMeter scenarios and reads JMeter result data, both stored results and
        /// the live figures pushed by GetRealTimeMonitoring.
        /// </summary>
        private readonly IJmeterService _jmeterService;
        /// <summary>
        /// Reads LoadRunner results; its chart getters take no file argument, and the actions put
        /// the result file name into HttpContext.Items just before calling them.
        /// </summary>
        private readonly ILoadRunnerService _loadRunnerService;
        /// <summary>
        /// Gives the tool setting (TestTool and Monitoring) that picks the LR or JMeter branch, and
        /// schedules or unschedules host and APM monitoring jobs.
        /// </summary>
        private readonly ISystemService _systemService;
        private readonly ITestService _testService;
        private readonly IMapper _mapper;
        private readonly IUserOption _uOptions;
        /// <summary>
        /// Quartz scheduler used by StartTestSchedule and StopTestSchedule; jobs and triggers are
        /// keyed by projectName_testId_testCase in the "perfTest" group.
        /// </summary>
        private readonly IScheduler _scheduler;
        private readonly IUriService uriService;
        /// <summary>
        /// SignalR hub context; GetRealTimeMonitoring broadcasts live results through it to every
        /// connected client.
        /// </summary>
        private readonly IHubContext<JmeterChartHub> _hub;
        /// <summary>
        /// Timer state shared by the monitoring, run and stop endpoints: GetRealTimeMonitoring
        /// prepares it only when IsTimerStarted is false, and StopTestScenario stops it.
        /// </summary>
        private readonly TimerManager _timer;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IFileService _fileService;

        /// <summary>
        /// All collaborators arrive through dependency injection and are only stored here; the
        /// constructor has no other logic.
        /// </summary>
        public SubTestController(ISubTestService subTestService
                    , IMapper mapper
                    , IJmeterService jmeterService
                    , ISystemService systemService
                    , IUserOption uOptions
                    , IScheduler scheduler
                    , IUriService uriService
                    , IHubContext<JmeterChartHub> hub
                    , TimerManager timer
                    , ITestService testService
                    , ILoadRunnerService loadRunerService
                    , IWebHostEnvironment webHostEnvironment
                    , IFileService fileService)
        {
            _subTestService = subTestService;
            _jmeterService = jmeterService;
            _mapper = mapper;
            _systemService = systemService;
            _uOptions = uOptions;
            _scheduler = scheduler;
            this.uriService = uriService;
            _hub = hub;
            _timer = timer;
            _testService = testService;
            _loadRunnerService = loadRunerService;
            _webHostEnvironment = webHostEnvironment;
            _fileService = fileService;
        }

        /// <summary>
        /// Returns one page of sub-tests of a given test type, plus the total count needed for
        /// paging links.
        /// </summary>
        [SwaggerOperation(
                    Summary = "서브테스트 리스트 조건별 조회(페이징)",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하 , Cycle : 1이상")]
        [HttpGet()]
        public async Task<IActionResult> GetSubTestByAll(string projectName, string testType, [FromQuery] PaginationFilter paginationFilter, [FromQuery] SubTestSearchCriteria searchCriteria)
        {

            // Every action repeats this guard; a missing project name throws BadRequestException
            // before any service is touched.
            if(string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // HttpContext.Items lives only for the current request, so the project name set here
            // is visible to code that runs later in the same request and never leaks into another.
            HttpContext.Items["projectName"] = projectName;

            // Only the four known test type values pass; any other string, including a different
            // spelling or an empty value, throws.
            if (string.IsNullOrEmpty(testType) 
                || (testType != "단위부하" && testType != "목표부하" 
                && testType != "과부하"  && testType != "장시간부하" ))
            {
                throw new BadRequestException("테스트 유형정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The request path is passed to the pagination helper so the page links it builds
            // point back to this same route.
            var route = Request.Path.Value;

            // A new filter holding just the page number and size is what both the page query and
            // the paged response use.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // The page and the total count come from two separate queries with the same testType
            // and criteria; the count feeds the paging metadata, so both must filter the same way.
            var model = await _subTestService.GetAllAsync(validFilter, testType, searchCriteria);

            var totalRecords = await _subTestService.GetCountAsync(testType, searchCriteria);
            var pagedReponse = PaginationHelper.CreatePagedReponse<SubTestList>(model, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// SubTest ID별 서브테스트 정보
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "SubTestId별 서브테스트 정보 조회",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("{id}")]
        public async Task<ActionResult> GetSubTestById(string projectName, string id, string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            // A bad test type or an empty id both give the same test-type error message.
            if (string.IsNullOrEmpty(testType)
                || (testType != "단위부하" && testType != "목표부하"
                && testType != "과부하" && testType != "장시간부하")
                || string.IsNullOrEmpty(id.ToString()))
            {
                throw new BadRequestException("테스트 유형정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var model = await _subTestService.GetByIdAsync(id, testType);

            return Ok(model);
        }

        [Route("testsuite")]
        [HttpGet]
        [SwaggerOperation(
            Summary = "테스트집합 조회",
            Description = "테스트집합 조회")
        ]
        public async Task<IActionResult> GetSubTestForTestSuite(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

          

            var result = await _subTestService.GetAllForTestSuiteAsync();

            return Ok(result);
        }

        /// <summary>
        /// 서브 테스트 업데이트
        /// </summary>
        /// <param name="id"></param>
        /// <param name="testType"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "서브 테스트 업데이트",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpPut("{id}")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> UpdateSubTest(string projectName, string id, string testType, [FromBody] EditSubTest model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(testType)
                || (testType != "단위부하" && testType != "목표부하"
                && testType != "과부하" && testType != "장시간부하")  )
            {
                throw new BadRequestException("테스트 유형정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
                
            // The body DTO is mapped to the SubTest entity, and the route id then overwrites
            // whatever Id the mapping produced, so the body cannot redirect the update to another
            // record.
            var subTest = _mapper.Map<SubTest>(model);

            subTest.Id = id;

            await _subTestService.UpdateAsync(id, testType, subTest);

            // Success returns 204 with no body.
            return NoContent();
        }

        [HttpPost("mergedtestscenarios")]
        [SwaggerOperation(
                   Summary = "테스트 시나리오 병합",
                   Description = "통합/과부하 시나리오용 jmx 병합 testtype : 목표부하/과부하/장시간부하")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> CreateMergedTestScenario(string projectName, string testType, string idList)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testType)
                || (testType != "목표부하" && testType != "과부하" && testType != "장시간부하"))
            {
                throw new BadRequestException("테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            try
            {
                // idList is forwarded as given, without splitting or checking.
                await _subTestService.CreateMergedTestScenarioAsync(projectName, testType, idList);

                return NoContent();
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal server error: " + ex.Message);
            }

        }

        /// <summary>
        /// 테스트 수행 (JMeter만)
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="fullName"></param>
        /// <param name="rampUp"></param>
        /// <param name="duration"></param>
        /// <returns></returns>

        [SwaggerOperation(
                    Summary = "테스트 수행",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpPut("teststart")]
        public async Task<IActionResult> RunTestScenario(string projectName, string testId, string testCase, string testType, string fullName, string rampUp, string duration)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            // rampUp and duration are not checked here; they go to RunScenarioAsync as given.
            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
                || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(fullName) )
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var testResult = string.Empty;

            // Starts as a tuple of empty collections so the finally block can test setting.Item1
            // even when the method fails before GetJmeterSetting runs; an empty first dictionary
            // makes finally skip the settings revert.
            var setting = new Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>>(new Dictionary<int, string>(), new Dictionary<int, string>(), new Dictionary<int, string>(), new List<string>());

            // Default instances here and on the next line are also read by finally; because
            // hostList starts empty, the SSH unschedule step is skipped when failure comes before
            // the host list is loaded.
            var ti = new ToolSetting();

            var hostList = new List<Host>();

            try
            {
                var bReserved = false;
                var sb = new StringBuilder();

                List<LoadGenerator> agentList = await _subTestService.GetAgentListAsync();

                // Returning from inside try still runs finally, so even this early refusal marks
                // the tester's agents inactive.
                if (agentList.Count == 0)
                {
                    return BadRequest(new Response<string>("부하 발생기를 추가한 후 다시 시도하시기 바랍니다."));                    
                }

                // Collects the IP of every agent that is both reserved ("예약중") and reserved by
                // this tester. For agents A and B it builds "A,B,", and TrimEnd on the next step
                // leaves "A,B".
                foreach (var agent in agentList)
                {
                    if (agent.Tester == fullName && agent.Status == "예약중")
                    {
                        sb.Append(agent.IpAddr);
                        sb.Append(",");
                        bReserved = true;
                    }
                }

                var agents = sb.ToString().TrimEnd(',');

                // Agents exist but none is reserved by this tester, so the run is refused.
                if (!bReserved)
                {
                    return BadRequest(new Response<string>("부하 발생기 예약 후 다시 시도하시기 바랍니다."));   
                }

                //HOST 정보 조회
                ti = await _systemService.GetToolSettingAsync();

                //시스템 모니터 시작
                hostList = await _systemService.GetHostListAsync(true);
                // SSH monitoring starts only if there are hosts to watch; Whatap schedules an APM
                // detail job; any other Monitoring value starts nothing.
                if (ti.Monitoring == "SSH" && hostList.Count > 0)
                {
                    await _systemService.ScheduleSaveHostUsageJob(projectName);
                }
                else if (ti.Monitoring == "Whatap")
                {
                    await _systemService.ScheduleSaveApmDetailJob(projectName);
                }

                // "단위부하" runs each listed id in turn; the other types run once for the whole
                // comma-separated id list.
                if(testType == "단위부하")
                {
                    // testId and testCase are parallel comma lists paired by position: testId
                    // "12,13" with testCase "2,3" runs 12 with case 2, then 13 with case 3. A
                    // testCase list shorter than testId throws IndexOutOfRangeException, which the
                    // general catch turns into a 500.
                    foreach (var (value, index) in testId.Split(',').Select((value, index) => (value, index)))
                    {
                        //성능 목표가 있는지 여부를 확인
                        if (!(await _subTestService.GetTestConditionAsync(value, testType)))
                        {
                            // Stops at the first id with no performance goal; ids earlier in the
                            // list have already been run by then.
                            return BadRequest("성능 목표를 수립한 후 다시 시도하시기 바랍니다.");
                        }

                        // setting holds only the latest id's JMeter settings, and that last value
                        // is what finally reverts.
                        setting = _subTestService.GetJmeterSetting(value, testCase.Split(',')[index], testType);

                        // Seconds are cut off below: "yyyy-MM-dd HH:mm:ss" minus its last three
                        // characters leaves "yyyy-MM-dd HH:mm", so the run id has minute
                        // precision.
                        var startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                        // For project P, id 12 and case 2 the run id is "P-12_2-yyyy-MM-dd HH:mm".
                        var runId = projectName + "-" + value + "_" + testCase.ToString().Split(',')[index] + "-" + startTime.Substring(0, startTime.Length - 3);

                        // Agents are switched to active once, on the first id only; later ids
                        // reuse them.
                        if (index == 0) //Cycle별 set
                            await _subTestService.ChangeActiveLoadGeneratorAsync(fullName, true);

                        // The true flag applies the settings for this run and tags them with
                        // runId; finally calls the same method with false and an empty run id to
                        // undo it.
                        await _subTestService.ChangeJmeterSettingByAgentAsync(setting, value, testCase.ToString().Split(',')[index], testType, fullName, true, runId);

                        // Each iteration overwrites testResult, so only the last id's result is
                        // returned to the caller.
                        testResult = await _jmeterService.RunScenarioAsync(value, testCase.ToString().Split(',')[index], testType, startTime, agents, rampUp, duration);
                    }
                }
                else //목표부하/과부하/장시간부하
                { 
                    //성능 목표가 있는지 여부를 확인
                    if (!(await _subTestService.GetTestConditionAsync(testId, testType)))
                    {
                        return BadRequest("성능 목표를 수립한 후 다시 시도하시기 바랍니다.");
                    }

                    // Combined runs pass the whole id and case lists to the service in one call.
                    setting = _subTestService.GetJmeterSetting(testId, testCase, testType);

                    var startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    // Combined runs put the project and test type in the run id instead of an id,
                    // for example "P-P_목표부하-yyyy-MM-dd HH:mm" for project P.
                    var runId = projectName + "-" + projectName + "_" + testType + "-" + startTime.Substring(0, startTime.Length - 3);

                    await _subTestService.ChangeActiveLoadGeneratorAsync(fullName, true);

                    await _subTestService.ChangeJmeterSettingByAgentAsync(setting, testId, testCase, testType, fullName, true, runId);

                    testResult = await _jmeterService.RunScenarioAsync(testId, testCase, testType, startTime, agents, rampUp, duration);
                }
              

                return Ok(testResult);
            }
            catch (BizException ex)
            {
                // Business failures reach the client as 400 with their message; everything else
                // becomes 500 in the next handler.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal server error: " + ex.Message);
            }
            finally
            {                
                //CLI 테스트 수행시 성능목표를 다시 삭제
                if (setting.Item1?.Count > 0)
                {
                    // Reverts the JMeter settings only when some were loaded; the full comma lists
                    // are passed, not the single id of the last loop pass.
                    await _subTestService.ChangeJmeterSettingByAgentAsync(setting, testId, testCase, testType, fullName, false, string.Empty);
                }

                // Always runs, so the tester's agents leave the active state on success, refusal
                // and failure alike.
                await _subTestService.ChangeActiveLoadGeneratorAsync(fullName, false);

                // Only the SSH host-usage job is unscheduled here, using the key projectName +
                // "_saveHostUsage" in the "monitor" group.
                if (ti.Monitoring == "SSH" && hostList.Count > 0)
                {
                    await _systemService.UnscheduleSaveHostUsageJob(projectName + "_saveHostUsage", "monitor");
                }
            }
        }

        /// <summary>
        /// 테스트 중단
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 중지",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpPut("teststop")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> StopTestScenario(string projectName, string testId, string testCase, string testType, string fullName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testId.ToString()) || string.IsNullOrEmpty(testCase)
                || string.IsNullOrEmpty(testType)
                || (testType != "단위부하" && testType != "목표부하"
                && testType != "과부하" && testType != "장시간부하"))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The scenario is stopped first; then the settings for these ids are reverted, the
            // tester's agents deactivated and the live broadcast timer stopped.
            await _jmeterService.StopTestScenarioAsync();

            var setting = _subTestService.GetJmeterSetting(testId, testCase, testType);
            await _subTestService.ChangeJmeterSettingByAgentAsync(setting, testId, testCase, testType, fullName, false, string.Empty);

            await _subTestService.ChangeActiveLoadGeneratorAsync(fullName, false);

            _timer.Stop();

            return NoContent();
        }

        /// <summary>
        /// 테스트 결과 HTML파일 조회
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과 HTML파일 조회",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("htmlfile")]
        public async Task<IActionResult> GetTestResultHTMLFileName(string projectName, string testId, string testCase, string testType, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            var htmlFileName = string.Empty;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
              || string.IsNullOrEmpty(testType)
              || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                htmlFileName = await _loadRunnerService.GetLoadRunnerHTMLFileNameAsync(testId, testCase, testType, execDate);
            }
            else
            { 
                htmlFileName = await _jmeterService.GetJMeterHTMLFileNameAsync(testId, testCase, testType, execDate);
            }
           

            // An empty name means no recorded execution matches these keys, reported as 404.
            if(string.IsNullOrEmpty(htmlFileName))
            {
                return NotFound("연계된 테스트 수행 정보가 없습니다.");    
            }

            return Ok(htmlFileName);

        }


        /// <summary>
        /// 테스트 실시간 모니터링
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="transaction"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 실시간 모니터링",
                    Description = "runId : testID_testCase")]
        [HttpGet("monitoring")]
        public IActionResult GetRealTimeMonitoring(string projectName, string runId, string transaction, string duration)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (string.IsNullOrEmpty(transaction))
            {
                throw new BadRequestException("트랜잭션 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var transactionList = new List<string>();

            // "a,b" becomes ["a","b"]; a single name without commas becomes a one-item list.
            if (transaction.Contains(","))
            {
                transactionList = transaction.Split(',').ToList();
            }
            else
            {
                transactionList.Add(transaction);
            }


            // Only the first call while the timer is stopped prepares it; later calls with another
            // runId or transaction list leave the running timer unchanged until StopTestScenario
            // stops it.
            if (!_timer.IsTimerStarted)
            {
                // duration must be an integer string; int.Parse throws on anything else, including
                // null.
                _timer.Maxtime = Int32.Parse(duration);

                // Both sampler-based queries read the "transaction" source keyed by runId alone,
                // which also covers unit-load runs.
                var samplerType = "transaction"; //단위부하를 고려 sampler(sub_test_id_runid) -> transaction(runid) 테이블 변경

                var connectionString = _uOptions.GetConnectionSettings(projectName);

                // The lambda captures connectionString, runId and transactionList, and each tick
                // re-runs all nine queries and sends them in this fixed order under
                // "RealTimeMonitoring"; clients read the arguments by position, so reordering them
                // changes what each chart receives.
                _timer.PrepareTimer(
                    () => _hub.Clients.All.SendAsync(
                            "RealTimeMonitoring"
                            , _jmeterService.GetRealTimeSummary(connectionString, runId, samplerType)
                            , _jmeterService.GetRealTimeJmeterErrorList(connectionString, runId, samplerType)
                            , _jmeterService.GetRealTimeResponseCodeList(connectionString, runId, samplerType)
                            , _jmeterService.GetRealTimeTotalTpsTrend(connectionString, runId, samplerType)
                            , _jmeterService.GetRealTimeTpsTrend(connectionString, runId, samplerType, transactionList)
                            , _jmeterService.GetRealTimeRtTrend(connectionString, runId, samplerType, transactionList)
                            , _jmeterService.GetRealTimeUserTrend(connectionString, runId)
                            , _systemService.GetRealTimeHostUsageSummary(connectionString, projectName)
                            , _systemService.GetRealTimeDbUsageSummary(connectionString, projectName)
                        )
                );
            }


            return NoContent();

        }

        /// <summary>
        /// 테스트 결과 Transaction 리스트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과내 트랜잭션리스트 보기",
                    Description = "테스트 결과내 트랜잭션리스트 보기")]
        [HttpGet("testresult-transactionlist")]
        public async Task<IActionResult> GetTestResultTransactionList(string projectName, string testId, string testCase, string testType, string execDate, int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
                || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();


            if (ti.TestTool == "LR")
            {
                // The LoadRunner getter below receives no file name, so the name is placed in
                // Items before it is called.
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var transactionList = _loadRunnerService.GetTransactionListByMdb();

                return Ok(transactionList);
            }
            else if (ti.TestTool == "JM")
            {
                var transactionList = await _jmeterService.GetTransactionListAsync(testId, testCase, testType, execDate);

                return Ok(transactionList);
            }
            else
            {
                return NoContent();
            }
        }

        /// <summary>
        /// 테스트 결과(Total Tps) 보기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Total TPS) 보기",
                    Description = "테스트 결과(Total TPS) 보기")]
        [HttpGet("testresult-totaltps")]
        public async Task<IActionResult> GetTestResultTotalTps(string projectName, string testId, string testCase, string testType, string execDate
                                        , string scalingFactor = "1", int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var totalTps = _loadRunnerService.GetTotalTpsChart(granularity);

                return Ok(totalTps);
            }
            else if (ti.TestTool == "JM")
            {
                var totalTps = await _jmeterService.GetTotalTpsChartAsync(testId, testCase, testType, execDate, scalingFactor);

                return Ok(totalTps);
            }
            else
            {
                return NoContent();
            }
        }

        /// <summary>
        /// 테스트 결과(Tps) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Tps) 보기",
                    Description = "테스트 결과(Tps) 보기")]
        [HttpGet("testresult-tps")]
        public async Task<IActionResult> GetTestResultTps(string projectName, string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor = "1", int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }


            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var tps = _loadRunnerService.GetTpsChart(transaction, granularity);

                return Ok(tps);
            }
            else if (ti.TestTool == "JM")
            {
                var tps = await _jmeterService.GetTpsChartAsync(testId, testCase, testType, execDate, transaction, scalingFactor);

                return Ok(tps);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(응답시간) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(응답시간) 보기",
                    Description = "테스트 결과(응답시간) 보기")]
        [HttpGet("testresult-rt")]
        public async Task<IActionResult> GetTestResultRt(string projectName, string testId, string testCase, string testType, string execDate, string? transaction = null, int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);


                var rt = _loadRunnerService.GetRtChart(transaction, granularity);

                return Ok(rt);
            }
            else if (ti.TestTool == "JM")
            {
                var rt = await _jmeterService.GetRtChartAsync(testId, testCase, testType, execDate, transaction);

                return Ok(rt);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(응답시간 상세) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(응답시간상세) 보기",
                    Description = "테스트 결과(응답시간상세) 보기")]
        [HttpGet("testresult-rt-detail")]
        public async Task<IActionResult> GetTestResultRtDetail(string projectName, string testId, string testCase, string testType, string execDate, string transaction = null, int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var rt = _loadRunnerService.GetRtDetailChart(transaction);

                return Ok(rt);
            }
            else if (ti.TestTool == "JM")
            {
                var rt = await _jmeterService.GetRtChartAsync(testId, testCase, testType, execDate, transaction);

                return Ok(rt);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(사용자) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(사용자) 보기",
                    Description = "테스트 결과(사용자) 보기")]
        [HttpGet("testresult-user")]
        public async Task<IActionResult> GetTestResultUser(string projectName, string testId, string testCase, string testType, string execDate,int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var user = _loadRunnerService.GetUserChart(granularity);

                return Ok(user);
            }
            else if (ti.TestTool == "JM")
            {
                var user = await _jmeterService.GetUserChartAsync(testId, testCase, testType, execDate);

                return Ok(user);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(에러현황) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(에러현황) 보기",
                    Description = "테스트 결과(에러현황) 보기")]
        [HttpGet("testresult-errorlist")]
        public async Task<IActionResult> GetTestResultErrorList(string projectName, string testId, string testCase, string testType, string execDate, int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var errorList = _loadRunnerService.GetLoadRunnerErrorListAsync(); ;

                return Ok(errorList);
            }
            else if (ti.TestTool == "JM")
            {
                var errorList = await _jmeterService.GetJMeterErrorListAsync(testId, testCase, testType, execDate);

                return Ok(errorList);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(페이지상세분석) 보기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(페이지상세분석) 보기",
                    Description = "테스트 결과(페이지상세분석) 보기")]
        [HttpGet("testresult-pagebreakdownlist")]
        public async Task<IActionResult> GetTestResultPageBreakdownList(string projectName, string testId, string testCase, string testType, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                // The breakdown is keyed by id and case joined with an underscore, for example
                // "12_2".
                var pageBreakdownList = _loadRunnerService.GetLoadRunnerPageBreakdownAsync(testId + "_" + testCase);

                return Ok(pageBreakdownList);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(hps) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Hps) 보기",
                    Description = "테스트 결과(Hps) 보기")]
        [HttpGet("testresult-hps")]
        public async Task<IActionResult> GetTestResultHps(string projectName, string testId, string testCase, string testType, string execDate, string scalingFactor = "1", int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var hps = _loadRunnerService.GetHpsChart(granularity);

                return Ok(hps);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(Throughput) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Throughput) 보기",
                    Description = "테스트 결과(Throughput) 보기")]
        [HttpGet("testresult-throughput")]
        public async Task<IActionResult> GetTestResultThroughput(string projectName, string testId, string testCase, string testType, string execDate, string scalingFactor = "1", int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var throughput = _loadRunnerService.GetThroughputChart(granularity);

                return Ok(throughput);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(Eps) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Eps) 보기",
                    Description = "테스트 결과(Eps) 보기")]
        [HttpGet("testresult-eps")]
        public async Task<IActionResult> GetTestResultEps(string projectName, string testId, string testCase, string testType, string execDate, string scalingFactor = "1", int granularity = 60)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var eps = _loadRunnerService.GetEpsChart(granularity);

                return Ok(eps);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 결과(HttpResponseCode) 보기
        /// </summary>
        /// <param name="TestId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 결과(Http Response Code) 보기",
                    Description = "테스트 결과(Http Response Code) 보기")]
        [HttpGet("testresult-responsecode")]
        public async Task<IActionResult> GetTestResultHttpResponseCode(string projectName, string testId, string testCase, string testType, string execDate, string scalingFactor = "1")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
               || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            //HOST 정보 조회
            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            {
                HttpContext.Items["mdbFileName"] = await _loadRunnerService.GetLoadRunnerTestResultFileNameAsync(testId, testCase, testType, execDate);

                var responseCode = _loadRunnerService.GetHttpResponseCodeChart();

                return Ok(responseCode);
            }
            else
            {
                return Ok();
            }


        }

        /// <summary>
        /// 테스트 이력 현황
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="testId"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 이력 현황",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("history")]
        public async Task<IActionResult> GetSubTestHistory([FromQuery] PaginationFilter filter, string projectName, string testId, string testCase, string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var route = Request.Path.Value;

            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            var ti = await _systemService.GetToolSettingAsync();

            var model = await _subTestService.GetSubTestHistoryAsync(validFilter, testId, testCase, testType, ti.TestTool);

            var totalRecords = await _subTestService.GetSubTestHistoryCountAsync(testId, testCase, testType, ti.TestTool);
            var pagedReponse = PaginationHelper.CreatePagedReponse<SubTestHistory>(model, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// 테스트 이력 현황
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 이력 현황",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("history-for-diff")]
        public async Task<IActionResult> GetSubTestHistoryForDiff(string projectName, string testId, string testCase, string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testType))
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var ti = await _systemService.GetToolSettingAsync();

            var result = await _subTestService.GetSubTestHistoryForDiffAsync(testId, testCase, testType, ti.TestTool);

            return Ok(result);
        }


        /// <summary>
        /// 테스트 최종 이력 현황
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="execDate"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 최종 이력 현황",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("last-history")]
        public async Task<IActionResult> GetSubTestLastHistory(string projectName, string testId, string testCase, string execDate, string scalingFactor = "1", string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var ti = await _systemService.GetToolSettingAsync();

            var result = await _subTestService.GetSubTestLastHistoryAsync(testId, testCase, testType, ti.TestTool, execDate, scalingFactor);

            return Ok(result);
        }

        /// <summary>
        /// 테스트 비교를 위한 최종 이력 현황
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="execDate"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [SwaggerOperation(
                    Summary = "테스트 최종 이력 현황",
                    Description = "testType :단위부하/목표부하/과부하/장시간부하")]
        [HttpGet("last-history-for-diff")]
        public async Task<IActionResult> GetSubTestLastHistoryForDiff(string projectName, string testId, string testCase, string execDate, string scalingFactor = "1", string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var ti = await _systemService.GetToolSettingAsync();

            var result = await _subTestService.GetSubTestLastHistoryForDiffAsync(testId, testCase, testType, ti.TestTool, execDate, scalingFactor);

            return Ok(result);
        }



        /// <summary>
        /// 테스트 스케쥴 예약
        /// </summary>
        /// <param name="testId"></param> //다중이면 12,13,14
        /// <param name="testCase"></param> //다중이면 2,2,2
        /// <param name="scheduleStr"></param> //yyyy-mm-dd HH:mm:ss
        /// <param name="agentList"></param> //127.0.0.1,127.0.0.2
        /// <param name="interval"></param>
        /// <param name="repeated"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [SwaggerOperation(
            Summary = "테스트 스케쥴 예약",
            Description = "다중 테스트를 예약하기 위해서는 testId/testCase 리스트 제공, interval : 분단위, repeated : 반복횟수 -> 0일경우 무한반복, testType : 단위부하/목표부하/과부하")]
        [Authorize(Roles = "관리자, 테스터")]
        [HttpPut("schedule")]
        public async Task<IActionResult> StartTestSchedule(string projectName, string testId, string testCase
                            , string scheduleStr, string agentList
                            , string interval, string repeated, string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(agentList))
            {
                throw new BadRequestException("부하 발생기를 추가한 후 다시 시도하시기 바랍니다.");
            }

            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase)
                || string.IsNullOrEmpty(testType) || (testType != "단위부하" && testType != "목표부하" && testType != "과부하")
                || string.IsNullOrEmpty(scheduleStr) || string.IsNullOrEmpty(interval) || string.IsNullOrEmpty(repeated))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            
            // Parsed with the server's current culture; a string it cannot read throws
            // FormatException.
            var schedule = DateTime.Parse(scheduleStr);

            // The reservation check runs only for multi-agent lists, and one reserved agent among
            // them is enough; a single agent skips the check.
            if (agentList.Contains(","))
            {
                bool bReserved = false;
                foreach (var item in agentList.Split(','))
                {
                    LoadGenerator agent = await _subTestService.GetAgentListByIpAddrAsync(item);

                    if (agent.Status == "예약중")
                    {
                        bReserved = true;
                    }
                }

                if (!bReserved)
                {
                    return BadRequest(new Response<string>("부하 발생기를 예약한 후 다시 시도하시기 바랍니다."));
                }
            }

            var connectionString = _uOptions.GetConnectionSettings(projectName);

            // Job and trigger share this key, for example "P_12,13_2,2" for project P with ids
            // 12,13 and cases 2,2; StopTestSchedule rebuilds the same key to cancel it.
            var testName = projectName + "_" + testId + "_" + testCase;

            IJobDetail PerfTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "perfTest"));

            // If a job with this key already exists nothing new is scheduled, and the call still
            // returns 200.
            if (PerfTestJob == null)
            {
                // The job carries everything it needs in its JobDataMap, including the connection
                // string and a fixed "JM" tool, so it can run without an HTTP request.
                var job = JobBuilder.Create<PerfTestJob>().WithIdentity(testName, "perfTest")
                                .UsingJobData("projectName", projectName)
                                .UsingJobData("connectionString", connectionString)
                                .UsingJobData("testTool", "JM")
                                .UsingJobData("id", testId)
                                .UsingJobData("testCase", testCase)
                                .UsingJobData("testType", testType)
                                .UsingJobData("agentList", agentList)
                                .Build();

                ITrigger trigger;

                //interval 단위 분
                if (Int32.Parse(interval) > 0 && Int32.Parse(repeated) == 0)
                {
                    trigger = TriggerBuilder.Create()
                                .WithIdentity(testName, "perfTest")
                                .StartAt(schedule)
                                .WithPriority(1)
                                .ForJob(testName, "perfTest")
                                .WithSimpleSchedule(x => x
                                    .WithIntervalInMinutes(Int32.Parse(interval))
                                    .RepeatForever())
                                .Build();
                }
                else if (Int32.Parse(interval) > 0 && Int32.Parse(repeated) > 0)
                {
                    trigger = TriggerBuilder.Create()
                                .WithIdentity(testName, "perfTest")
                                .StartAt(schedule)
                                .WithPriority(1)
                                .ForJob(testName, "perfTest")
                                .WithSimpleSchedule(x => x
                                    .WithIntervalInMinutes(Int32.Parse(interval))
                                    .WithRepeatCount(Int32.Parse(repeated)))
                                .Build();
                }
                else
                {
                    trigger = TriggerBuilder.Create()
                            .WithIdentity(testName, "perfTest")
                            .StartAt(schedule)
                            .WithPriority(1)
                            .ForJob(testName, "perfTest")
                            .Build();
                }

                await _scheduler.ScheduleJob(job, trigger);
            }

            return Ok();
        }

        [SwaggerOperation(
            Summary = "테스트 스케쥴 취소",
            Description = "테스트 스케쥴 취소")]
        [Authorize(Roles = "관리자, 테스터")]
        [HttpDelete("schedule")]
        public async Task<IActionResult> StopTestSchedule(string projectName, string testId, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var testName = projectName + "_" + testId + "_" + testCase;

            IJobDetail PerfTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "perfTest"));

            if (PerfTestJob != null)
            {
                await _scheduler?.UnscheduleJob(new TriggerKey(testName, "perfTest"));
            }

            return NoContent();
        }

        #region 부하 발생기 설정

        /// <summary>
        /// 부하발생기 리스트 조회
        /// </summary>
        /// <returns></returns>
        [SwaggerOperation(
            Summary = "부하발생기 리스트 조회",
            Description = "부하발생기 리스트 조회")
        ]
        [HttpGet("loadgenerators")]
        public async Task<IActionResult> GetAgentList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = await _subTestService.GetAgentListAsync();

            return Ok(result);
        }

        [HttpGet("loadgenerators/{ipaddr}")]
        [SwaggerOperation(
            Summary = "부하발생기 현황 조회",
            Description = "부하발생기 현황 조회")
        ]
        public async Task<IActionResult> GetAgentListByIpAddr(string projectName, string ipaddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = await _subTestService.GetAgentListByIpAddrAsync(ipaddr);

            return Ok(result);
        }

        /// <summary>
        /// 부하발생기 시스템 정보 조회
        /// </summary>
        /// <returns></returns>

        [HttpGet("system-info")]
        [SwaggerOperation(
            Summary = "부하발생기 시스템 정보 조회",
            Description = "부하발생기 시스템 정보 조회.127.0.0.1의 경우 userName/password 생략")
        ]
        public IActionResult GetSubTestSystemInfo(string projectName, string ipAddr, string userName, string password)
        {

            if(string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(ipAddr) ||
                (ipAddr != Util.GetIP() && (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))))
                throw new BadRequestException("시스템 접속 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var result = _subTestService.GetSystemInfoAsync(ipAddr, userName, password);

            return Ok(result);
        }

        [HttpPut("loadgenerators/{ipaddr}")]
        [SwaggerOperation(
            Summary = "부하발생기 상태 변경",
            Description = "부하 발생기 예약/예약 취소 시 사용")
        ]
        [Authorize(Roles = "관리자")]
        public async Task<IActionResult> SaveLoadGenerator(string projectName, string ipaddr, [FromBody] LoadGenerator lg)
        {

            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (lg == null)
            {
                throw new BadRequestException("부하발생기 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            await _subTestService.UpdateLoadGeneratorAsync(lg);

            return NoContent();
        }

        #endregion

        /// <summary>
        /// 부하 테스트 차트 작성
        /// </summary>
        /// <param name="rampUp"></param>
        /// <param name="maxUser"></param>
        /// <param name="duration">초단위로 숫자 지정</param>
        /// <returns>[[X, Y]]</returns>
        /// 

        [HttpGet("testschedule")]
        [SwaggerOperation(
            Summary = "테스트 스케쥴 차트 작성",
            Description = "초단위로 숫자 지정")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public IActionResult GetTestScheduleChart(string projectName, string rampUp, double maxUser, string duration)
        {

            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(rampUp.ToString()) || string.IsNullOrEmpty(maxUser.ToString())
                || string.IsNullOrEmpty(duration.ToString()))
                throw new BadRequestException("부하 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var result = _subTestService.GetTestScheduleChartAsync(rampUp, maxUser, duration);

            return Ok(result);
        }

        /// <summary>
        /// 최종 차수 정보
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        /// 

        [HttpGet("cycle")]
        [SwaggerOperation(
            Summary = "최종 차수 정보 조회",
            Description = "성능테스트 최종 차수 정보 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetSubTestMaxCycle(string projectName, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = await _subTestService.GetSubTestMaxCycleAsync(testType);

            return Ok(result);
        }


        /// <summary>
        /// 부하발생기 사용중/대기중 여부
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="activeEnabled"></param>
        /// <returns></returns>
        [HttpPut("loadgenerators/status")]
        [SwaggerOperation(
            Summary = "부하발생기 사용중/대기중 변경",
            Description = "성능테스트 시작 시 상태 변경(사용중)/ 종료 시 상태 변경(대기중)")
        ]
        [Authorize(Roles = "관리자, 테스터")]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> ChangeActiveLoadGenerator(string projectName, string tester, bool activeEnabled)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(tester) || string.IsNullOrEmpty(activeEnabled.ToString()))
            {
                throw new BadRequestException("테스터, 사용여부 정보 입력 후 다시 시도하시기 바랍니다.");
            }

            var result = await _subTestService.ChangeActiveLoadGeneratorAsync(tester, activeEnabled);

            return Ok(result);
        }


        /// <summary>
        /// 테스트 데이터 파일 리스트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <returns></returns>

        [HttpGet("transactions")]
        [SwaggerOperation(
            Summary = "테스트데이터 파일 리스트 조회",
            Description = "테스트데이터 파일 리스트 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public IActionResult GetTestDataLocation(string projectName, string testId, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            // Because the input check sits inside the try, a missing id or case is caught by the
            // general handler and answered as 500 with the message.
            try
            {
                if (string.IsNullOrEmpty(testId.ToString()) || string.IsNullOrEmpty(testCase))
                    throw new BadRequestException("테스트 정보 입력 후 다시 시도하시기 바랍니다.");

                var result = _subTestService.GetTestDataLocation(testId, testCase);

                return Ok(result);
            }
            catch (Exception e)
            {
                return StatusCode(500, "Internal server error: " + e.Message);
            }
        }

        /// <summary>
        /// JMX파일 기반 트랜잭션 리스트
        /// </summary>
        /// <returns></returns>
        /// 

        [HttpGet("transactionlist-jmx")]
        [SwaggerOperation(
            Summary = "JMX 스크립트 내 트랜잭션 리스트 조회",
            Description = "JMX 스크립트 내 트랜잭션 리스트 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public IActionResult GetTransactionListByJmx(string projectName, string testId, string testCase, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }


            if(string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
            {
                throw new BadRequestException("테스트 정보 입력 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = _jmeterService.GetTransactionListByJmx(testId, testCase, testType);

            return Ok(result);
        }

        /// <summary>
        /// CSV파일 기반 트랜잭션 리스트
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// 

        [HttpGet("transactionlist-csv")]
        [SwaggerOperation(
            Summary = "테스트 결과 내 트랜잭션 리스트 조회",
            Description = "테스트 결과 내 트랜잭션 리스트 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetTransactionListByCsv(string projectName, string fileName)
        {

            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(fileName))
                throw new BadRequestException("테스트 결과 파일명을 입력 한 후 다시 시도하시기 바랍니다.");

            var transactionList = await _jmeterService.GetTransactionListByCsvAsync(fileName);

            return Ok(transactionList);
        }

        /// <summary>
        /// 테스트 데이터 조회
        /// </summary>
        /// <returns></returns>
        /// 

        [HttpGet("testdatas")]
        [SwaggerOperation(
            Summary = "테스트 데이터 내용 조회",
            Description = "테스트 데이터 내용 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public IActionResult GetTestData(string projectName, string fileName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(fileName.ToString()))
                throw new BadRequestException("테스트 결과 파일명을 입력 한 후 다시 시도하시기 바랍니다.");

            var result = _subTestService.GetTestDataAsync(fileName);

            return Ok(result);
        }

        /// <summary>
        /// Jmeter 서버 시작
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>

        [HttpPut("jmeterserver")]
        [SwaggerOperation(
            Summary = "Jmeter 서버 프로세스 시작",
            Description = "Jmeter 서버 프로세스 시작")
        ]
        [Authorize(Roles = "관리자, 테스터")]
        [ProducesResponseType(typeof(object), 200)]
        public IActionResult StartJmeterServer(string projectName, string ipAddr, string userName, string password)
        {

            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(ipAddr) ||
                (ipAddr != Util.GetIP() && (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))))
                throw new BadRequestException("시스템 접속 정보를 입력 한 후 다시 시도하시기 바랍니다.");


            var result = _jmeterService.StartJmeterServerAsync(ipAddr, userName, password);

            return Ok(result);
        }

        /// <summary>
        /// 부하 모델
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        /// 

        [HttpGet("loadprofile")]
        [SwaggerOperation(
            Summary = "부하 모델 조회",
            Description = "JMX 파일 기반 부하 모델 조회. DB에서 최신 JMX/CSV파일 가져오기 포함")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetLoadProfileAsync(string projectName, string testId, string testCase, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            } 
            
            if(string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            //DB에서 가져오기
            await _testService.GetTestScriptDataAsync(testId);

            var setting = _subTestService.GetJmeterSetting(testId, testCase, testType);

            var result = _subTestService.GetLoadProfileAsync(setting);

            return Ok(result);
        }


        /// <summary>
        /// Jmeter 부팅 설정 정보(csv/xml)
        /// </summary>
        /// <returns></returns>
        /// 

        [HttpGet("runtime-setting")]
        [SwaggerOperation(
            Summary = "런타임 환경 설정 조회",
            Description = "런타임 환경 설정 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetRunTimeSetting(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var model = await _subTestService.GetRunTimeSettingAsync();

            return Ok(model);
        }

        /// <summary>
        /// 테스트 시간(시작시간/종료시간) 조회
        /// </summary>
        /// <param name="execDate"></param>
        /// <returns></returns>
        [HttpGet("execution-time")]
        [SwaggerOperation(
            Summary = "테스트 시간(시작시간/종료시간) 조회",
            Description = "테스트 시간(시작시간/종료시간) 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetStartEndTimeforTestResult(string projectName, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "LR")
            { 
                var result = await _loadRunnerService.GetStartEndTimeforTestResultAsync(execDate);

                return Ok(result);
            }
            else
            {
                var result = await _jmeterService.GetStartEndTimeforTestResultAsync(execDate);

                return Ok(result);
            }


            
        }

        /// <summary>
        /// Jmeter셋팅 값 변경
        /// </summary>
        /// <param name="jmeterSetting"></param>
        /// <returns></returns>
        /// 

        [HttpPut("jmeter-setting")]
        [SwaggerOperation(
            Summary = "Jmeter셋팅 값 변경",
            Description = "Jmeter셋팅 값 변경")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> SaveJmeterSetting(string projectName, [FromQuery] JmeterSetting jmeterSetting)
        {   
            
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = await _subTestService.ChangeJmeterSettingAsync(jmeterSetting);

            return Ok(result);
        }

        #region 테스트 결과

        /// <summary>
        /// 테스트 결과
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testType"></param>
        /// <param name="transactionName"></param>
        /// <param name="actualTps"></param>
        /// <param name="actualRt"></param>
        /// <param name="execDate"></param>
        /// <param name="executed"></param>
        /// <param name="passed"></param>
        /// <param name="failed"></param>
        /// <param name="executedRate"></param>
        /// <returns></returns>
        /// 

        [HttpPut("test-result")]
        [SwaggerOperation(
            Summary = "테스트이력으로부터 테스트 결과 적용 ",
            Description = "테스트이력으로부터 테스트 결과 적용 ")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> UpdateSubTestInfoWithTestResultHistory(string projectName, string testId, string testType
            , string transactionName
            , string execDate, string actualTps, string actualRt
            , string executed, string passed, string failed, string executedRate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var result = await _jmeterService.UpdateSubTestInfoWithTestResultHistoryAsync(testId, testType
            , transactionName
            , execDate, actualTps, actualRt
            , executed, passed, failed, executedRate);

            return Ok(result);
        }

        /// <summary>
        /// 응답시간 추이 현황
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        /// 

        [HttpGet("rt-trend")]
        [SwaggerOperation(
            Summary = "응답시간 추이 현황",
            Description = "응답시간 추이 현황")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetPerfProgressChart(string projectName, string testId, string testCase, string testType, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var perf = await _jmeterService.GetPerfProgressChartAsync(testId, testCase, testType, execDate);

            return Ok(perf);
        }


        /// <summary>
        /// 응답시간 백분위수
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        /// 

        [HttpGet("rt-pct")]
        [SwaggerOperation(
            Summary = "응답시간 백분위수 현황",
            Description = "응답시간 백분위수 현황")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetPerfPercentTileChart(string projectName, string testId, string testCase, string testType, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var perf = await _jmeterService.GetPerfPercenttileChartAsync(testId, testCase, testType, execDate);

            return Ok(perf);
        }

        /// <summary>
        /// 응답시간 히스토그램
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        /// 

        [HttpGet("rt-histogram")]
        [SwaggerOperation(
            Summary = "응답시간 히스토그램 현황",
            Description = "응답시간 히스토그램 현황")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetPerfHistogramChart(string projectName, string testId, string testCase, string testType, string execDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            var perf = await _jmeterService.GetPerfHistogramChartAsync(testId, testCase, testType, execDate);

            return Ok(perf);
        }

        #endregion

        #region 별도 기능

        [HttpPost("attachment")]
        [SwaggerOperation(
                Summary = "첨부 파일 저장",
                Description = "첨부 파일 저장")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string testType, string creator, IFormFile formFile)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함ID을 입력 한 후 다시 시도하시기 바랍니다.");

            // A missing upload and an empty upload are refused alike.
            if (formFile == null || formFile.Length <= 0)
            {
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
            }

            // The file is written first, and the record below stores a path made from the web
            // root, "download", "attachment", "attachment" and the client's file name.
            await _fileService.SaveFileAsync(formFile, "attachment");

            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);

            await _subTestService.SaveAttachmentAsync(id, testType, creator, fileName);

            return NoContent();
        }

        /// <summary>
        /// 항목별 첨부 파일
        /// </summary>
        /// <param name="paginationFilter"></param>
        /// <param name="id"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        [HttpGet("attachments")]
        [SwaggerOperation(
                Summary = "첨부 파일 리스트 조회",
                Description = "첨부 파일 조회")
        ]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetAttachementList(string projectName, [FromQuery] PaginationFilter paginationFilter, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;


            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var route = Request.Path.Value;

            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var model = await _subTestService.GetAttachmentListAsync(validFilter, id, testType);

            var totalRecords = await _subTestService.GetAttachmentCountAsync(id, testType);

            var pagedReponse = PaginationHelper.CreatePagedReponse(model, validFilter, totalRecords, uriService, route);

            // A null paged response is answered as 404, otherwise the page is returned.
            return pagedReponse == null ? NotFound() : Ok(pagedReponse);
        }

        /// <summary>
        /// 첨부 파일 삭제
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        [HttpDelete("attachment/{attachmentId}")]
        [SwaggerOperation(
               Summary = "첨부 파일 삭제",
               Description = "첨부 파일 삭제")
        ]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> DeleteAttachment(string projectName, string attachmentId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;



            if (string.IsNullOrEmpty(attachmentId.ToString()))
                throw new BadRequestException("결함ID를 입력 한 후 다시 시도하시기 바랍니다.");

            await _subTestService.DeleteAttachmentAsync(attachmentId);

            return NoContent();
        }

        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(
            Summary = "첨부 파일 가져오기",
            Description = "첨부 파일 가져오기"
            )]
        [ProducesResponseType(typeof(object), 200)]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;



            if (string.IsNullOrEmpty(attachmentid.ToString())) throw new BadRequestException("결함ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var filePath = await _subTestService.GetBinaryFileAsync(attachmentid);

            FileInfo fi = new FileInfo(filePath);

            string fileName = fi.Name;

            // A path starting with "~/" is resolved against the web root, so the file is read from
            // download/attachment/{projectName}/{fileName} and sent as image/png under its own
            // name.
            return File("~/download/attachment/"+ projectName +"/" + fileName, "image/png", fileName) ;
        }
        #endregion



    }






}
