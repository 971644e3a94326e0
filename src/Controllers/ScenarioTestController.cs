/*
 * Serves the versioned HTTP API for scenario tests of a project: listing and looking up test
 * cases, their execution history, trend and ratio figures, attachments, test cycles,
 * Quartz-scheduled runs and on-demand Selenium or Appium runs. Each action first insists on a
 * non-empty projectName, and most then store it in HttpContext.Items before handing the rest of
 * the work to IScenarioTestService, IFileService or the Quartz scheduler. Paged lists pair a page
 * query with a separate count query under the same criteria and wrap both through
 * PaginationHelper. The scheduling endpoints share one job naming scheme in the "scenarioTest"
 * group, so a job created by the schedule call can only be found, stopped or deleted when the
 * later calls rebuild the same name.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using AutoMapper;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.TuningDTO;
using Backend.Models.ServiceTestDTO;
using Backend.Services;
using Swashbuckle.AspNetCore.Annotations;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Options;
using Quartz;
using System.Resources;

namespace Backend.Controllers
{
    /// <summary>
    /// The version segment is filled from ApiVersion, so paths look like
    /// api/v1.0/scenariotest/{id}; the literal routes such as "testable-lists" or "dupcheck" must
    /// stay distinct from the catch-all "{id}" route used by GetScenarioTestById.
    /// </summary>
    [Route("api/v{version:apiVersion}/scenariotest")]
    [ApiController]
    [ApiVersion("1.0")]
    public class ScenarioTestController : ControllerBase
    {
        private readonly IFileService _fileService;
        private readonly IScenarioTestService _scenarioTestService;
        private readonly ISystemService _systemService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only to build the page links inside paged responses, together with the current
        /// request path.
        /// </summary>
        private readonly IUriService uriService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Supplies the per-project connection string handed to scheduled jobs and the host that
        /// ExecuteSelenium probes before starting an automated run.
        /// </summary>
        private readonly IUserOption _uOptions;
        /// <summary>
        /// One scheduler instance shared by all requests; jobs stored in it outlive the request
        /// that created them and are looked up again by name and group.
        /// </summary>
        private readonly IScheduler _scheduler;

        /// <summary>
        /// All collaborators arrive through dependency injection; the controller keeps no other
        /// state between requests.
        /// </summary>
        public ScenarioTestController(IScenarioTestService scenarioTestService, IMapper mapper, IUriService uriService, IFileService fileService, IWebHostEnvironment webHostEnvironment, IUserOption uOptions, IScheduler scheduler, ISystemService systemService)
        {
            _scenarioTestService = scenarioTestService;
            _mapper = mapper;
            this.uriService = uriService;
            _fileService = fileService;
            _webHostEnvironment = webHostEnvironment;
            _uOptions = uOptions;
            _scheduler = scheduler;
            _systemService = systemService;
        }

        #region /*************************  SELECT  *****************************/

        /// <summary>
        /// Returns one page of run history for a favorite (test set) together with the total count,
        /// so the client can page through it.
        /// </summary>
        [HttpGet("favorite-history/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 이력 현황", Description = "테스트집합 이력 현황")]
        public async Task<IActionResult> GetFavoriteHistorySummary(string projectName, [FromQuery] PaginationFilter paginationFilter, string favoriteId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            // Set only after the project check passes and before any service call, so anything
            // that reads HttpContext.Items during this request sees the project being queried.
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            var route = Request.Path.Value;
            // A fresh filter built from just the page number and size; the same instance goes to
            // the data query and to the paged-response builder so both agree on the page shown.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var modelList = await _scenarioTestService.GetFavoriteHistorySummaryAsync(validFilter, favoriteId);
            // The total comes from a separate count query keyed by the same favoriteId; if it
            // differs from the page query's filter, the page links and total would not match the
            // rows.
            var totalRecords = await _scenarioTestService.GetFavoriteHistoryCountAsync(favoriteId);
            // Combines the rows, page settings, total and request path into the paged wrapper that
            // carries navigation links built by uriService.
            var pagedReponse = PaginationHelper.CreatePagedReponse<ScenarioTestHistory>(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// Trend data for one scenario test between startDate and endDate; the dates are passed on
        /// as raw strings without checks here, so empty or malformed dates are left for the service
        /// to deal with.
        /// </summary>
        [HttpGet("test-trend/{id}")]
        [SwaggerOperation(Summary = "시나리오테스트 트랜드 현황", Description = "시나리오테스트 트랜드 현황")]
        public async Task<IActionResult> GetScenarioTestHistoryTrend(string projectName, string id, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id)) throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            var model = await _scenarioTestService.GetTestHistoryTrendAsync(id, startDate, endDate);

            return Ok(model);
        }

        /// <summary>
        /// Same inputs as the trend endpoint, but asks the service for ratio figures over the
        /// period instead of a trend series.
        /// </summary>
        [HttpGet("test-ratio/{id}")]
        [SwaggerOperation(Summary = "시나리오테스트 트랜드비율 현황", Description = "시나리오테스트 트랜드비율 현황")]
        public async Task<IActionResult> GetScenarioTestHistoryRatio(string projectName, string id, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id)) throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            var model = await _scenarioTestService.GetTestHistoryRatioAsync(id, startDate, endDate);

            return Ok(model);
        }

        /// <summary>
        /// Favorite-level counterpart of the scenario trend endpoint, keyed by favoriteId instead
        /// of a single test id.
        /// </summary>
        [HttpGet("favorite-trend/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 트랜드 현황", Description = "테스트집합 트랜드 현황")]
        public async Task<IActionResult> GetFavoriteHistoryTrend(string projectName, string favoriteId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            var model = await _scenarioTestService.GetFavoriteHistoryTrendAsync(favoriteId, startDate, endDate);

            return Ok(model);
        }

        /// <summary>
        /// Favorite-level counterpart of the scenario ratio endpoint; dates again go to the service
        /// unchecked.
        /// </summary>
        [HttpGet("favorite-ratio/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 트랜드비율 현황", Description = "테스트집합 트랜드비율 현황")]
        public async Task<IActionResult> GetFavoriteHistoryRatio(string projectName, string favoriteId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            var model = await _scenarioTestService.GetFavoriteHistoryRatioAsync(favoriteId, startDate, endDate);

            return Ok(model);
        }

        /// <summary>
        /// Paged search over scenario tests where every criterion is bound from the query string
        /// into ScenarioTestSearchCriteria.
        /// </summary>
        [SwaggerOperation(Summary = "시나리오테스트 리스트 조건별 조회(페이징)", Description = "업무구분/우선순위/화면ID/서비스ID/설계자/개발자 조건별 조회")]
        [HttpGet]
        public async Task<IActionResult> GetScenarioTestAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] ScenarioTestSearchCriteria searchCritearia)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var scenarioTests = await _scenarioTestService.GetAllAsync(validFilter, searchCritearia);
            // The service's entities are turned into ScenarioTestList DTOs through AutoMapper
            // before paging, so the response shape depends on the mapping profile for these types.
            var model = _mapper.Map<List<ScenarioTestList>>(scenarioTests);
            // Counted with the same criteria as the page query so that the total reflects the
            // filtered set, not the whole table.
            var totalRecords = await _scenarioTestService.GetCountAsync(searchCritearia);
            var pagedReponse = PaginationHelper.CreatePagedReponse<ScenarioTestList>(model, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }


        /// <summary>
        /// Paged list of tests that can be run, filtered by the seven optional string filters, each
        /// passed through unchanged to both the page query and the count query.
        /// </summary>
        [SwaggerOperation(Summary = "시나리오테스트 가능 리스트 조회", Description = "테스트라이브러리에서 사용")]
        [HttpGet("testable-lists")]
        public async Task<IActionResult> GetServiceTestableList(string projectName, [FromQuery] PaginationFilter paginationFilter, string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var modelList = await _scenarioTestService.GetListForAllTestAsync(validFilter, type, bizType, tester, testScenario, testCase, automation);
            var totalRecords = await _scenarioTestService.GetListForAllTestCountAsync(type, bizType, tester, testScenario, testCase, automation);
            var pagedReponse = PaginationHelper.CreatePagedReponse<ScenarioTestList>(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// Unpaged overload of the previous action on its own route; it returns every match in one
        /// response instead of a page.
        /// </summary>
        [SwaggerOperation(Summary = "시나리오테스트 가능 리스트 조회", Description = "테스트집합에서 사용")]
        [HttpGet("testable-lists1")]
        public async Task<IActionResult> GetServiceTestableList(string projectName, string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            var modelList = await _scenarioTestService.GetListForAllTestAsync(type, bizType, tester, testScenario, testCase, automation);

            return Ok(modelList);
        }

        /// <summary>
        /// Defaults make a bare call ask for manual, non-automated scenarios across all testers,
        /// since tester stays null unless supplied.
        /// </summary>
        [SwaggerOperation(Summary = "테스터별 테스트시나리오리스트 조회", Description = "테스트집합 폴더 정보 제공")]
        [HttpGet("testscenariolist")]
        public async Task<ActionResult> GetScenarioListByTester(string projectName, string testTool = "MANUAL", string automation = "N", string? tester = null)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            var model = await _scenarioTestService.GetScenarioListByTesterAsync(tester, testTool, automation);
            return Ok(model);
        }

        /// <summary>
        /// Lists the tuning (defect) records linked to one scenario test, after both projectName
        /// and id are checked.
        /// </summary>
        [SwaggerOperation(Summary = "연관 결함 리스트 조회", Description = "연관 결함 리스트조회")]
        [HttpGet("tuninglist/{id}")]
        public async Task<ActionResult> GetScenarioTestRelatedTuningListById(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            var modelList = await _scenarioTestService.GetRelatedTuningListByIdAsync(id);
            return Ok(modelList);
        }

        /// <summary>
        /// Single scenario test by id; the service result is returned as is.
        /// </summary>
        [SwaggerOperation(Summary = "ID별 서비스 정보 조회", Description = "ID별 서비스 정보 조회")]
        [HttpGet("{id}")]
        public async Task<ActionResult> GetScenarioTestById(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            var model = await _scenarioTestService.GetByIdAsync(id);
            return Ok(model);
        }

        /// <summary>
        /// Returns how many test cases already use the given name, sent as a string; a result of
        /// "0" means the name is free.
        /// </summary>
        [SwaggerOperation(Summary = "테스트케이스 중복체크", Description = "테스트케이스 중복 체크")]
        [HttpGet("dupcheck")]
        public async Task<ActionResult> GetScenarioTestCaseCount(string projectName, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(testCase))
            {
                throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            var count = await _scenarioTestService.GetTestCaseCountAsync(testCase);

            return Ok(count.ToString());
        }

        /// <summary>
        /// Returns, as a string, the number of defects registered against the test id, so the
        /// client can tell whether any exist.
        /// </summary>
        [SwaggerOperation(Summary = "결함 등록 여부 체크", Description = "결함 등록 여부 체크")]
        [HttpGet("defectCheck")]
        public async Task<ActionResult> GetScenarioTestTuningCount(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format("ID를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            var count = await _scenarioTestService.GetScenarioTestTuningCountAsync(id);
            return Ok(count.ToString());
        }

        /// <summary>
        /// Returns the list of test types known for the project; only the project name is required.
        /// </summary>
        [SwaggerOperation(Summary = "테스트유형 구하기", Description = "테스트유형 구하기")]
        [HttpGet("test-type")]
        public async Task<ActionResult> GetScenarioTestType(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;

            var list = await _scenarioTestService.GetScenarioTestTypeAsync();

            return Ok(list);
        }

        /// <summary>
        /// testType is not checked here and is passed through even when null or empty.
        /// </summary>
        [SwaggerOperation(Summary = "최대 차수 구하기", Description = "최대 차수 구하기")]
        [HttpGet("maxcycle")]
        public async Task<ActionResult> GetMaxCycle(string projectName, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            var count = await _scenarioTestService.GetMaxCycleAsync(testType);

            return Ok(count);
        }

        #endregion
        #region /*************************  INSERT  *****************************/
        /// <summary>
        /// Creates a test case from the posted model; only users in one of the listed roles may
        /// call it, and the comma-separated Roles string is split into separate role names.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Summary = "시나리오테스트케이스 생성", Description = "시나리오테스트 모델 정보를 기준으로 테스트케이스 생성")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddScenarioTest(string projectName, string creator, [FromBody] EditScenarioTest model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            // Records the creator's name alongside the project in HttpContext.Items for the rest
            // of this request.
            HttpContext.Items["fullName"] = creator;
            // A null body or any model-binding validation error stops the request with a 400
            // before anything is mapped or saved.
            if (model == null || !ModelState.IsValid)
            {
                throw new BadRequestException(string.Format($"모델 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            else
            {
                // The edit DTO is mapped to the entity first; the creator is passed to AddAsync
                // separately, not through the model.
                var scenarioTest = _mapper.Map<ScenarioTest>(model);
                await _scenarioTestService.AddAsync(scenarioTest, creator);
                return NoContent();
            }
        }
        #endregion
        #region /*************************  UPDATE  *****************************/

        /// <summary>
        /// Updates a test case and, for Selenium tests, makes sure a script file exists for it and
        /// is recorded as an attachment.
        /// </summary>
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "시나리오테스트케이스 업데이트", Description = "시나리오테스트 모델 정보를 기준으로 업데이트")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveScenarioTest(string projectName, string id, string creator, [FromBody] EditScenarioTest model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            // Model problems are reported before an empty id, so a request with both problems gets
            // the model message.
            if (model == null || !ModelState.IsValid)
            {
                throw new BadRequestException(string.Format($"모델 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            else if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format($"ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            else
            {
                // From here on any exception becomes a 500 whose body starts with "Internal server
                // " followed by the exception message, instead of propagating.
                try
                {
                    var scenarioTest = _mapper.Map<ScenarioTest>(model);
                    await _scenarioTestService.SaveAsync(scenarioTest);

                    // The data save above finishes before any file work, so a failure while
                    // copying the template still leaves the updated record stored.
                    string folderPath = _systemService.GetProjectFolderPath();
                    string testName = id + "_" + model.TestCase;
                    // For example, id "15" and TestCase "LOGIN_01" give a script named
                    // 15_LOGIN_01.py under the project's UI automation design folder inside the
                    // project folder path.
                    string target = Path.Combine(folderPath, projectName, "200_설계", "230_시나리오설계", "UI자동화", testName + ".py");
                    // The template is copied only when the test uses SELENIUM and no script exists
                    // yet, so repeated saves never overwrite a script that was already edited.
                    if (model.TestTool == "SELENIUM" && !System.IO.File.Exists(target))
                    {
                        FileMgmt.CopySeleniumTemplate(projectName, folderPath, testName);
                        // The new script path is registered as an attachment of this test, passed
                        // twice as the last two arguments, under the creator given in the query.
                        await _fileService.SaveAttachmentAsync(id.ToString(), "2", creator, target, target);
                    }
                    return NoContent();
                }
                catch (Exception ex)
                {
                    // This turns errors into a 500 result returned by the action instead of
                    // letting them reach any exception handling further up the pipeline.
                    return StatusCode(StatusCodes.Status500InternalServerError, "Internal server " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes one test case by id, for the same roles as create and update.
        /// </summary>
        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "시나리오테스트케이스 삭제", Description = "시나리오테스트케이스 PK 기준 시나리오테스트케이스 삭제")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> DeleteScenarioTest(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id.ToString()))
            {
                throw new BadRequestException(string.Format($"ID를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            await _scenarioTestService.DeleteAsync(id);
            return NoContent();
        }

        #endregion
        #region /*************  CYCLE,HISTORY,TEST UPDATE  ****************/
        /// <summary>
        /// Adds a new test cycle for a test type; only the admin role may call it.
        /// </summary>
        [HttpPost("cycles")]
        [SwaggerOperation(Summary = "차수 추가", Description = "testType:단위테스트/결합테스트/통합테스트/인수테스트")]
        [Authorize(Roles = "관리자")]
        public async Task<IActionResult> AddScenarioTestCycle(string projectName, string testType)
        {
            // Unlike most actions, this returns a 400 with a Response wrapper directly instead of
            // throwing BadRequestException.
            if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(testType))
            {
                return BadRequest(new Response<string>($"프로젝트 정보,테스트 유형 입력 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(testType))
            {
                throw new BadRequestException(string.Format("테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            await _scenarioTestService.AddCycleAsync(testType);
            return NoContent();
        }

        /// <summary>
        /// Removes a cycle of a test type; cycle defaults to "2" and the check below refuses
        /// anything lower, so cycles below 2 cannot be removed this way.
        /// </summary>
        [HttpDelete("cycles")]
        [SwaggerOperation(Summary = "차수 삭제", Description = "testType:단위테스트/결합테스트/통합테스트/인수테스트, Cycle : 2이상")]
        [Authorize(Roles = "관리자")]
        public async Task<IActionResult> DeleteScenarioTestCycle(string projectName, string testType, string cycle = "2")
        {
            if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(testType))
            {
                throw new BadRequestException(string.Format("테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            } else if (int.Parse(cycle) < 2)
            {
                // Reached for values such as "1" or "0"; a cycle that is not a whole number never
                // gets here because int.Parse throws a FormatException first.
                throw new BadRequestException(string.Format("차수는 2보다 커야 합니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            await _scenarioTestService.DeleteCycleAsync(testType, cycle);
            return NoContent();
        }

        /// <summary>
        /// Lists the per-cycle history of one test case; testCase is checked before the project
        /// name is stored in HttpContext.Items.
        /// </summary>
        [HttpGet("cycle-history")]
        [SwaggerOperation(Summary = "시나리오테스트 차수 이력 현황", Description = "시나리오테스트 차수 이력 현황")]
        public async Task<IActionResult> GetSceanrioTestCycleHistory(string projectName, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            // Both checks run before any service call, so neither empty parameter reaches the
            // history query.
            if (string.IsNullOrEmpty(testCase)) throw new BadRequestException(string.Format("테스트케이스 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            HttpContext.Items["projectName"] = projectName;

            var model = await _scenarioTestService.GetScenarioTestCycleHistoryAsync(testCase);
            return Ok(model);

        }

        /// <summary>
        /// Paged run history for one scenario test, built the same way as the favorite history
        /// page.
        /// </summary>
        [HttpGet("test-history/{id}")]
        [SwaggerOperation(Summary = "시나리오테스트 이력 현황", Description = "시나리오테스트 이력 현황")]
        public async Task<IActionResult> GetSceanrioTestHistorySummary(string projectName, [FromQuery] PaginationFilter paginationFilter, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                // A missing id gets a 400 returned directly with a Response wrapper rather than a
                // thrown exception.
                return BadRequest(new Response<string>($"프로젝트명, 시나리오테스트ID 입력 후 다시 시도하시기 바랍니다."));
            }
            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var modelList = await _scenarioTestService.GetScenarioTestHistorySummaryAsync(validFilter, id);
            var totalRecords = await _scenarioTestService.GetScenarioTestHistoryCountAsync(id);
            var pagedReponse = PaginationHelper.CreatePagedReponse<ScenarioTestHistory>(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// Updates a test's status for the given test type; testType is passed on without a check.
        /// </summary>
        [HttpPut("teststatus")]
        [SwaggerOperation(Summary = "테스트상태 업데이트", Description = "결함 종료 후 테스트 상태 업데이트")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveScenarioTestStatus(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format($"ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            await _scenarioTestService.UpdateTestStatus(id, testType);
            return NoContent();
        }

        /// <summary>
        /// Sets the automation tool of a test; testTool is passed through unchecked, so any string
        /// reaches the service.
        /// </summary>
        [HttpPut("testtool")]
        [SwaggerOperation(Summary = "자동화 유형 업데이트", Description = "자동화 유형 : MANUAL/RESTBUILDER/UFT")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveAutomationType(string projectName, string id, string testTool)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException(string.Format($"ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            await _scenarioTestService.SaveAutomationTypeAsync(id, testTool);
            return NoContent();
        }

        #endregion

        #region /*************  ATTACHMENT    ****************/

        /// <summary>
        /// Stores an uploaded file and records it against the test id under the given creator.
        /// </summary>
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string creator, IFormFile formFile)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id)) throw new BadRequestException(string.Format($"ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            // A missing upload or one of zero bytes is refused before anything is written.
            if (formFile == null || formFile.Length <= 0)
            {
                throw new BadRequestException(string.Format($"파일이 없거나 사이즈가 0입니다."));
            }
            // The file is written first; if this throws, no attachment record is created.
            await _fileService.SaveFileAsync(formFile, "attachment");
            // The recorded path is built here from the web root, download/attachment and the
            // uploaded file name; it is not returned by SaveFileAsync.
            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", formFile.FileName);
            await _scenarioTestService.SaveAttachmentAsync(id, creator, fileName);
            return NoContent();
        }

        /// <summary>
        /// Paged attachment list for one test, counted with the same id as the page query.
        /// </summary>
        [HttpGet("attachments")]
        [SwaggerOperation(Summary = "첨부 파일 리스트 조회", Description = "첨부 파일 조회")]
        public async Task<IActionResult> GetAttachementList(string projectName, string id, [FromQuery] PaginationFilter paginationFilter)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(id)) throw new BadRequestException(string.Format($"ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var model = await _scenarioTestService.GetAttachmentListAsync(validFilter, id);
            var totalRecords = await _scenarioTestService.GetAttachmentCountAsync(id);
            var pagedReponse = PaginationHelper.CreatePagedReponse<Models.Attachment>(model, validFilter, totalRecords, uriService, route);
            // A null paged response is turned into 404; otherwise the page is returned with 200.
            return pagedReponse == null ? NotFound() : (IActionResult)Ok(pagedReponse);
        }

        /// <summary>
        /// Deletes one attachment record by its own id; the developer role is allowed here as well
        /// as admin and tester.
        /// </summary>
        [HttpDelete("attachment/{attachmentId}")]
        [SwaggerOperation(Summary = "첨부 파일 삭제", Description = "첨부 파일 삭제")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> DeleteAttachment(string projectName, string attachmentId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentId.ToString())) throw new BadRequestException(string.Format($"첨부파일 ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            await _scenarioTestService.DeleteAttachmentAsync(attachmentId);

            return NoContent();
        }

        /// <summary>
        /// Sends an attachment's file back as a download.
        /// </summary>
        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(attachmentid.ToString())) throw new BadRequestException(string.Format($"첨부파일 ID 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            // The service supplies the stored path of the attachment; only its file name part is
            // used below.
            var filePath = await _scenarioTestService.GetBinaryFileAsync(attachmentid);
            FileInfo fi = new FileInfo(filePath);
            // For example, a stored path ending in shot01.png leaves just "shot01.png".
            string fileName = fi.Name;
            // The "~/" path is resolved against the web root as
            // download/attachment/{projectName}/{fileName}, and the content type is always
            // image/png whatever the file actually holds.
            return File("~/download/attachment/" + projectName + "/" + fileName, "image/png", fileName);
        }

        #endregion

        #region /*************  SCHEDULER    ****************/

        /// <summary>
        /// Registers a Quartz job for a service or a favorite and schedules it either from a start
        /// time with optional repetition or from a cron expression; an already existing job with
        /// the same name leaves the scheduler unchanged.
        /// </summary>
        [HttpPut("schedule")]
        [SwaggerOperation(Summary = "테스트 스케쥴 예약", Description = "다중 테스트를 예약하기 위해서는 serviceId/svcId 리스트 제공, interval : 분단위, repeated : 반복횟수 -> 0일경우 무한반복")]
        public async Task<IActionResult> StartScenarioTestSchedule(string projectName, TestSchedule model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            if (model == null)
            {
                throw new BadRequestException(string.Format("스케쥴 관련 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            // Falls back to DateTime's default value when no start time is given; that value is
            // only used in the start-time branch below, which requires ScheduleStr to be present.
            DateTime schedule = string.IsNullOrEmpty(model.ScheduleStr) ? default : DateTime.Parse(model.ScheduleStr);
            // The connection string is resolved now and stored in the job data, so the job does
            // not depend on this request when it later fires.
            string connectionString = _uOptions.GetConnectionSettings(projectName);
            string testName = string.Empty;
            // Example: project "P", ServiceId "S1" and SvcId "C1" give "P_S1_C1", the same name
            // that the stop, delete and check endpoints build from projectName, id and testCase.
            if (string.IsNullOrEmpty(model.FavoriteId))
            {
                testName = projectName + "_" + model.ServiceId + "_" + model.SvcId;
            }
            else
            {
                testName = projectName + "_" + model.FavoriteId + "_" + model.FavoriteName;
            }

            // A job with this name already stored means the request falls through to 204 without
            // scheduling anything new.
            var SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "scenarioTest"));
            if (SvcTestJob == null)
            {
                // Exactly one of ScheduleStr and CronExpression must be set; when both or neither
                // are set, nothing is scheduled and the call still returns 204.
                if (!string.IsNullOrEmpty(model.ScheduleStr) && string.IsNullOrEmpty(model.CronExpression))
                {
                    // The job data always carries ServiceId and SvcId as id and testCase, together
                    // with fixed values for testTool, testType, buildNo and runMode, whichever
                    // name branch was chosen above.
                    IJobDetail job = JobBuilder.Create<ScenarioTestJob>()
                    .WithIdentity(testName, "scenarioTest")
                    .UsingJobData("projectName", projectName)
                    .UsingJobData("connectionString", connectionString)
                    .UsingJobData("testTool", "JM")
                    .UsingJobData("id", model.ServiceId)
                    .UsingJobData("testCase", model.SvcId)
                    .UsingJobData("testType", "2")
                    .UsingJobData("testEnv", model.TestEnv)
                    .UsingJobData("buildNo", string.Empty)
                    .UsingJobData("runMode", "2")
                    .Build();

                    ITrigger trigger;
                    // Interval is in minutes; a positive interval with Repeated "0" repeats
                    // forever; Interval or Repeated values that are not whole numbers make
                    // int.Parse throw.
                    if (int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) == 0)
                    {
                        trigger = TriggerBuilder.Create()
                       .WithIdentity(testName, "scenarioTest")
                       .StartAt(schedule)
                       .WithPriority(1)
                       .ForJob(testName, "scenarioTest")
                       .WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).RepeatForever())
                       .Build();
                    }
                    else if (int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) > 0)
                    {
                        // Quartz counts repeats after the first firing, so Interval "10" and
                        // Repeated "3" run at the start time and then three more times, ten
                        // minutes apart, four runs in all.
                        trigger = TriggerBuilder.Create()
                       .WithIdentity(testName, "scenarioTest")
                       .StartAt(schedule)
                       .WithPriority(1)
                       .ForJob(testName, "scenarioTest")
                       .WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).WithRepeatCount(int.Parse(model.Repeated)))
                       .Build();
                    }
                    else
                    {
                        // Reached when Interval is zero or negative, or Repeated is negative: the
                        // job fires once at the start time.
                        trigger = TriggerBuilder.Create()
                       .WithIdentity(testName, "scenarioTest")
                       .StartAt(schedule)
                       .WithPriority(1)
                       .ForJob(testName, "scenarioTest")
                       .Build();
                    }
                    // The job and its trigger are stored in one call, both under the same name and
                    // group.
                    await _scheduler.ScheduleJob(job, trigger);
                }
                else if (string.IsNullOrEmpty(model.ScheduleStr) && !string.IsNullOrEmpty(model.CronExpression))
                {
                    // Stored durably so the job stays in the scheduler even when no trigger points
                    // at it, for instance after StopScenarioTestSchedule removes the cron trigger.
                    IJobDetail job = JobBuilder.Create<ScenarioTestJob>()
                   .WithIdentity(testName, "scenarioTest")
                   .StoreDurably(true)
                   .UsingJobData("projectName", projectName)
                   .UsingJobData("connectionString", connectionString)
                   .UsingJobData("testTool", "JM")
                   .UsingJobData("id", model.ServiceId)
                   .UsingJobData("testCase", model.SvcId)
                   .UsingJobData("testType", "2")
                   .UsingJobData("testEnv", model.TestEnv)
                   .UsingJobData("buildNo", string.Empty)
                   .UsingJobData("runMode", "2")
                   .Build();

                    // The cron expression goes to Quartz unchanged; an invalid expression makes
                    // the trigger build throw, so nothing is scheduled.
                    ITrigger trigger = TriggerBuilder.Create()
                      .WithIdentity(testName, "scenarioTest")
                      .WithCronSchedule(model.CronExpression)
                      .ForJob(testName, "scenarioTest")
                      .Build();
                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            // Returns 204 in every path through this action, whether a job was added or not.
            return NoContent();
        }

        /// <summary>
        /// Deletes the whole job, and with it its triggers, using the same name scheme as
        /// scheduling; unlike most actions it does not store the project in HttpContext.Items.
        /// </summary>
        [HttpDelete("schedule/{id}")]
        [SwaggerOperation(Summary = "테스트 스케쥴 삭제", Description = "테스트 스케쥴 삭제")]
        public async Task<IActionResult> DeleteScenarioTestSchedule(string projectName, string id, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            // id and testCase must match the ServiceId and SvcId used when scheduling, otherwise
            // no job is found.
            string testName = projectName + "_" + id + "_" + testCase;
            var SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "scenarioTest"));
            if (SvcTestJob == null)
            {
                throw new BadRequestException(string.Format("현재 수행중인 Job이 없습니다.."));
            }
            // Reached only after the lookup above found the job, so a missing job gives a 400
            // rather than a silent 204.
            await _scheduler.DeleteJob(new JobKey(testName, "scenarioTest"));

            return NoContent();
        }

        /// <summary>
        /// Removes only the trigger that shares the job's name and leaves a durable job stored; the
        /// name is built from projectName, id and testCase.
        /// </summary>
        [HttpPost("schedule/{serviceId}")]
        [SwaggerOperation(Summary = "테스트 스케쥴 취소", Description = "테스트 스케쥴 휘소")]
        public async Task<IActionResult> StopScenarioTestSchedule(string projectName, string id, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            string testName = projectName + "_" + id + "_" + testCase;
            var SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "scenarioTest"));
            if (SvcTestJob == null)
            {
                throw new BadRequestException(string.Format("현재 수행중인 Job이 없습니다.."));
            }
            // Quartz's UnscheduleJob removes the trigger with this key; a job stored without
            // durability is removed along with its last trigger.
            await _scheduler?.UnscheduleJob(new TriggerKey(testName, "scenarioTest"));

            return NoContent();
        }

        /// <summary>
        /// Reports whether a scheduled job with the built name exists; the body carries the job
        /// detail or null.
        /// </summary>
        [HttpGet("job-check")]
        [SwaggerOperation(Summary = "JOB 체크", Description = "JOB 체크")]
        public async Task<IActionResult> GetJobCheckAsync(string projectName, string id, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;

            string testName = projectName + "_" + id + "_" + testCase;
            var result = await _scheduler.GetJobDetail(new JobKey(testName, "scenarioTest"));

            // When no job matches, result is null and the action still answers through Ok.
            return Ok(result);
        }
        #endregion

        #region /*************  AUTOMATION    ****************/
        /// <summary>
        /// Starts an automated UI run after checking that the required automation server accepts
        /// connections; defaults target the DEV environment, run mode "1" and the SELENIUM tool.
        /// </summary>
        [HttpPut("run-selenium")]
        [SwaggerOperation(Summary = "Selenium 테스트 수행", Description = "Selenium 테스트 수행")]
        public async Task<IActionResult> ExecuteSelenium(string projectName, string id, string testCase,
            string browser,
            string os,
            string? buildNo = null,
            string testEnv = "DEV",
            string runMode = "1",
            string? favoriteId = null,
            string testTool = "SELENIUM")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            // testEnv and runMode have defaults, so these checks fail only when a caller sends
            // them explicitly empty.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testEnv) || string.IsNullOrEmpty(runMode))
            {
                throw new BadRequestException(string.Format("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            // Only APPIUM and SELENIUM are probed; any other testTool skips the connection check
            // and goes straight to the run.
            if (testTool == "APPIUM")
            {
                if (!await Util.GetConnectionStatusAsync(_uOptions.AppiumServer, 4723, 1000))
                {
                    throw new BadRequestException(string.Format("Appium 서버를 수행한 후 다시 시도하시기 바랍니다."));
                }
            }
            else if (testTool == "SELENIUM")
            {
                // The Selenium check probes the same host taken from _uOptions.AppiumServer, but
                // on port 4444 instead of 4723; a failed probe stops the run with a 400.
                if (!await Util.GetConnectionStatusAsync(_uOptions.AppiumServer, 4444, 1000))
                {
                    throw new BadRequestException(string.Format("SELENIUM 서버를 수행한 후 다시 시도하시기 바랍니다."));
                }
            }
            // Local time as month, day, hour and minute, for example "03051407" for 5 March at
            // 14:07; it has no year or seconds, so runs started within the same minute get the
            // same value.
            string execDate = DateTime.Now.ToString("MMddHHmm");
            // The service result is returned as the response body unchanged.
            var result = await _scenarioTestService.ExecuteSeleniumAsync(id, testCase, browser, os, buildNo, testEnv, runMode, favoriteId, execDate);
            return Ok(result);
        }


        /// <summary>
        /// Returns a Selenium test script as text for the given test id and test case.
        /// </summary>
        [HttpGet("read-selenium")]
        [SwaggerOperation(Summary = "Selenium 테스트 스크립트 조회", Description = "Selenium 테스트 스크립트 조회")]
        public async Task<IActionResult> ReadSelenium(string projectName, string id, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;
            await _scenarioTestService.GetTestScriptDataAsync(id, "SELENIUM");

            // The content returned comes from the file service, located by id and testCase once
            // the service call above completes.
            string contents = _fileService.ConvertFileToStringList(id, testCase);
            return Ok(contents);
        }

        /// <summary>
        /// Looks up the HTML report file of one Selenium run identified by test id, test case and
        /// execution time.
        /// </summary>
        [HttpGet("htmlfile")]
        [SwaggerOperation(Summary = "Selenium 테스트 결과 HTML파일 조회", Description = "Selenium 테스트 결과 HTML파일 조회")]
        public async Task<IActionResult> GetTestResultHTMLFileName(string projectName, string id, string testCase, string? execTime)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException(string.Format("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            HttpContext.Items["projectName"] = projectName;

            string? htmlFileName= string.Empty;
            // execTime is declared nullable but is still required; any of the three being empty
            // ends in a 400.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(execTime))
            {
                throw new BadRequestException(string.Format("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다."));
            }
            htmlFileName =  await _scenarioTestService.GetSeleniumHTMLFileNameAsync(id,testCase,execTime);
            // An empty or null file name means no run matched the three values, and the caller
            // gets a 400 instead of an empty body.
            if (string.IsNullOrEmpty(htmlFileName))
            {
                throw new BadRequestException(string.Format("연계된 테스트 수행 정보가 없습니다."));
            }

         return Ok(htmlFileName);    
        
        }

        #endregion

    }
}
