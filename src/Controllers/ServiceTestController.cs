/*
 * Exposes service-test REST endpoints that each require a projectName query value, put it in
 * HttpContext.Items, and then either forward the call to IServiceTestService or work with the
 * Quartz scheduler. The history, list and attachment reads are paged: each runs a page query and a
 * separate count query, and PaginationHelper joins the two with the request path and IUriService.
 * The schedule endpoints name every Quartz job and its trigger with the same key in the
 * "serviceTest" group, so creating, unscheduling, deleting and checking a job all depend on
 * rebuilding that same name from the request. Attachments are written through IFileService, their
 * paths are recorded by the service layer, and they are served back from a folder under the web
 * root.
 */
using AutoMapper;
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Quartz;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Quartz;
using Quartz.Impl.Matchers;
using Swashbuckle.AspNetCore.Annotations;
using System.IO;

namespace Backend.Controllers
{
    /// <summary>
    /// Routed under api/v{version}/servicetest for API version 1.0; because of ApiController,
    /// simple parameters that are not in a route template, projectName included, bind from the
    /// query string.
    /// </summary>
    [ApiController]
    [Route("api/v{version:apiVersion}/servicetest")]
    [ApiVersion("1.0")]
    public class ServiceTestController : ControllerBase
    {
        private readonly IFileService _fileService;
        private readonly IServiceTestService _serviceTestService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the per-project connection string that is copied into each scheduled job's
        /// data, so a job can run without this controller.
        /// </summary>
        private readonly IUserOption _uOptions;
        /// <summary>
        /// The shared Quartz scheduler; jobs created here stay in it after the request ends and are
        /// found again only by their JobKey.
        /// </summary>
        private readonly IScheduler _scheduler;
        /// <summary>
        /// Passed to PaginationHelper so paged responses can carry page links built from the
        /// request route.
        /// </summary>
        private readonly IUriService uriService;
        /// <summary>
        /// Gives the web root that attachment paths are built from when saving and when serving.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        public ServiceTestController(IServiceTestService serviceTestService, IMapper mapper, IUserOption uOptions, IScheduler scheduler, IUriService uriService, IWebHostEnvironment webHostEnvironment, IFileService fileService)
        {
            _serviceTestService = serviceTestService;
            _mapper = mapper;
            _uOptions = uOptions;
            _scheduler = scheduler;
            this.uriService = uriService;
            _webHostEnvironment = webHostEnvironment;
            _fileService = fileService;
        }
        [HttpGet("test-history/{serviceId}")]
        [SwaggerOperation(Summary = "서비스테스트 이력 현황", Description = "서비스테스트 이력 현황")]
        public async Task<IActionResult> GetServiceTestHistorySummary(string projectName, [FromQuery] PaginationFilter paginationFilter, string serviceId)
        {
            // A null or empty projectName ends the request with BadRequestException before
            // anything else runs; most actions below begin with this same guard.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // Stores the project in the request's Items dictionary, where any other code handling
            // this same request can read it; it is set before the service call so that call runs
            // with it already in place.
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(serviceId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var route = Request.Path.Value;
            // Rebuilds the filter through its constructor instead of passing the bound object on,
            // so whatever that constructor applies to page number and size holds both for the
            // query and for the paging links.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var modelList = await _serviceTestService.GetServiceTestHistorySummaryAsync(validFilter, serviceId);
            // The count takes only the service id and not the filter, so it is the total across
            // all pages; for example 45 records with page size 10 give five pages while modelList
            // holds at most ten.
            var totalRecords = await _serviceTestService.GetServiceTestHistoryCountAsync(serviceId);
            // Combines the page of rows, the filter, the grand total, the URI service and the
            // current path into one paged response object.
            var pagedReponse = PaginationHelper.CreatePagedReponse(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }
        [HttpGet("favorite-history/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 이력 현황", Description = "테스트집합 이력 현황")]
        public async Task<IActionResult> GetFavoriteHistorySummary(string projectName, [FromQuery] PaginationFilter paginationFilter, string favoriteId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // Same two-query paging as the service history, keyed by the favorite id instead of
            // the service id.
            var modelList = await _serviceTestService.GetFavoriteHistorySummaryAsync(validFilter, favoriteId);
            var totalRecords = await _serviceTestService.GetFavoriteHistoryCountAsync(favoriteId);
            var pagedReponse = PaginationHelper.CreatePagedReponse(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }
        [HttpGet("test-trend/{serviceId}")]
        [SwaggerOperation(Summary = "서비스테스트 트랜드 현황", Description = "서비스테스트 트랜드 현황")]
        public async Task<IActionResult> GetServiceTestHistoryTrend(string projectName, string serviceId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(serviceId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // startDate and endDate reach the service as raw strings with no parsing or range
            // check here, so an empty or badly formatted value is left for the service to deal
            // with.
            var model = await _serviceTestService.GetTestHistoryTrendAsync(serviceId, startDate, endDate);
            return Ok(model);
        }
        [HttpGet("test-ratio/{serviceId}")]
        [SwaggerOperation(Summary = "서비스테스트 트랜드 비율 현황", Description = "서비스테스트 트랜드 비율 현황")]
        public async Task<IActionResult> GetServiceTestHistoryRatio(string projectName, string serviceId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(serviceId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // Same inputs as the trend endpoint, but the service returns a ratio breakdown instead
            // of a series.
            var model = await _serviceTestService.GetTestHistoryRatioAsync(serviceId, startDate, endDate);
            return Ok(model);
        }
        [HttpGet("favorite-trend/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 트랜드 현황", Description = "테스트집합 트랜드 현황")]
        public async Task<IActionResult> GetFavoriteHistoryTrend(string projectName, string favoriteId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // Favorite counterpart of the trend query, with the dates again passed through
            // unparsed.
            var model = await _serviceTestService.GetFavoriteHistoryTrendAsync(favoriteId, startDate, endDate);
            return Ok(model);
        }
        [HttpGet("favorite-ratio/{favoriteId}")]
        [SwaggerOperation(Summary = "테스트집합 트랜드비율 현황", Description = "테스트집합 트랜드비율 현황")]
        public async Task<IActionResult> GetFavoriteHistoryRatio(string projectName, string favoriteId, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(favoriteId.ToString())) throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var model = await _serviceTestService.GetFavoriteHistoryRatioAsync(favoriteId, startDate, endDate);
            return Ok(model);
        }
        [HttpGet]
        [SwaggerOperation(Summary = "서비스테스트 현황 조회(페이징)", Description = "서비스테스트 현황 조회 ")]
        public async Task<IActionResult> GetServiceTestAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] ServiceTestSearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // searchCriteria is handed to both the page query and the count query, so the total
            // counts only the rows that match the same filter.
            var modelList = await _serviceTestService.GetAllAsync(validFilter, searchCriteria);
            var totalRecords = await _serviceTestService.GetCountAsync(searchCriteria);
            var pagedReponse = PaginationHelper.CreatePagedReponse(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }
        [HttpGet("testable-lists")]
        [SwaggerOperation(Summary = "서비스테스트 가능 리스트 조회", Description = "테스트라이브러리에서 사용")]
        public async Task<IActionResult> GetServiceTestableList(string projectName, [FromQuery] PaginationFilter paginationFilter, string type, string team, string developer, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // type, team, developer and svcId are all optional strings that go unchanged to both
            // the page query and the count query.
            var modelList = await _serviceTestService.GetListForAllTestAsync(validFilter, type, team, developer, svcId);
            var totalRecords = await _serviceTestService.GetListForAllTestCountAsync(type, team, developer, svcId);
            var pagedReponse = PaginationHelper.CreatePagedReponse(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }
        [HttpGet("testable-lists1")]
        [SwaggerOperation(Summary = "서비스테스트 가능 리스트 조회", Description = "테스트집합에서 사용")]
        public async Task<IActionResult> GetServiceTestableList(string projectName, string type, string team, string developer, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // The unpaged overload on "testable-lists1" calls a service overload without a filter
            // and returns the whole list, where "testable-lists" returns one page of it.
            var modelList = await _serviceTestService.GetListForAllTestAsync(type, team, developer, svcId);
            return Ok(modelList);
        }
        [SwaggerOperation(Summary = "연관 결함 리스트 조회", Description = "연관 결함 리스트조회")]
        [HttpGet("tuninglist/{id}")]
        public async Task<ActionResult> GetServiceTestRelatedTuningListById(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Returns the related tuning entries for one service test, in whatever shape the
            // service gives.
            var modelList = await _serviceTestService.GetRelatedTuningListByIdAsync(id);
            return Ok(modelList);
        }
        [HttpGet("{id}")]
        [SwaggerOperation(Summary = "ID별 서비스테스트 정보 조회", Description = "서비스테스트ID별 서비스테스트 정보 조회")]
        public async Task<IActionResult> GetServiceTestById(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Unlike the other id checks, this one returns a 400 with a Response wrapper instead
            // of throwing BadRequestException.
            if (string.IsNullOrEmpty(id.ToString()))
            {
                return BadRequest(new Response<string>("프로젝트명, Id 입력 후 다시 시도하시기 바랍니다."));
            }

            EditServiceTest model = await _serviceTestService.GetByIdAsync(id);

            return Ok(model);
        }
        [HttpPost]
        [SwaggerOperation(Summary = "서비스테스트 생성", Description = "회귀테스트 추가일 경우에만 사용")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddServiceTest(string projectName, [FromBody] AddServiceTest model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // A null body or any model-binding validation error is rejected before mapping.
            if (model == null || !ModelState.IsValid)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // AutoMapper turns the incoming DTO into the ServiceTest entity that the service
            // stores; the request ends with 204 and no body.
            ServiceTest svcTest = _mapper.Map<ServiceTest>(model);

            await _serviceTestService.AddAsync(svcTest);

            return NoContent();
        }
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "서비스 테스트 업데이트", Description = "서비스 테스트 업데이트")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveServiceTest(string projectName, string id, [FromBody] EditServiceTest model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id.ToString()))
            {
                throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // A missing body yields a plain 400 with no message, unlike the id check above.
            if (model == null)
            {
                return BadRequest();
            }

            ServiceTest serviceTest = _mapper.Map<ServiceTest>(model);
            // Overwrites whatever id the mapping produced with the route id, so the route decides
            // which record is saved even if the body names another.
            serviceTest.Id = id;
            await _serviceTestService.SaveAsync(id, serviceTest);

            return NoContent();
        }
        [HttpPut("schedule")]
        [SwaggerOperation(Summary = "테스트 스케쥴 예약", Description = "다중 테스트를 예약하기 위해서는 serviceId/svcId 리스트 제공, interval : 분단위, repeated : 반복횟수 -> 0일경우 무한반복")]
        public async Task<IActionResult> StartServiceTestSchedule(string projectName, TestSchedule model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                return BadRequest(new Response<string>("스케쥴 관련 정보 입력 후 다시 시도하시기 바랍니다."));
            }

            HttpContext.Items["projectName"] = projectName;

            // An empty ScheduleStr becomes DateTime.MinValue, but that value is only a
            // placeholder: the one-time/interval branch runs only when ScheduleStr is set. A
            // non-empty string that DateTime.Parse cannot read throws FormatException before any
            // job is built.
            DateTime schedule = string.IsNullOrEmpty(model.ScheduleStr) ? DateTime.MinValue : DateTime.Parse(model.ScheduleStr);

            // Read here and stored in the job data, so the job has the project's connection string
            // when it fires later.
            string connectionString = _uOptions.GetConnectionSettings(projectName);

            string testName = string.Empty;
            // The job name identifies the schedule: "P_S1_C1" for project P, ServiceId S1 and
            // SvcId C1, or project, FavoriteId and FavoriteName when a favorite is given. The
            // delete, stop and check endpoints rebuild only the service form, so a favorite job is
            // reached there by sending its favorite id and name as serviceId and svcId.
            if ((string.IsNullOrEmpty(model.FavoriteId)))
            {
                testName = projectName + "_" + model.ServiceId + "_" + model.SvcId;
            }
            else
            {
                testName = projectName + "_" + model.FavoriteId + "_" + model.FavoriteName;
            }
            // Looks up an existing job under the same key in the "serviceTest" group.
            IJobDetail SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "serviceTest"));

            // If a job with this name already exists, nothing is changed and the request still
            // returns 204, so a second schedule request for the same test is ignored without an
            // error.
            if (SvcTestJob == null)
            {
                // Exactly one of ScheduleStr and CronExpression has to be set. With both set or
                // both empty, neither branch runs and no job is created, yet the response is still
                // 204.
                if (!string.IsNullOrEmpty(model.ScheduleStr) && string.IsNullOrEmpty(model.CronExpression))
                {
                    // The job data carries everything ServiceTestJob reads when it fires;
                    // "testTool", "testType", "buildNo" and "runMode" are fixed values, and only
                    // the ids, environment and favorite come from the request.
                    IJobDetail job = JobBuilder.Create<ServiceTestJob>()
                        .WithIdentity(testName, "serviceTest")
                        .UsingJobData("projectName", projectName)
                        .UsingJobData("connectionString", connectionString)
                        .UsingJobData("testTool", "JM")
                        .UsingJobData("id", model.ServiceId)
                        .UsingJobData("testCase", model.SvcId)
                        .UsingJobData("testType", "0")
                        .UsingJobData("testEnv", model.TestEnv)
                        .UsingJobData("buildNo", string.Empty)
                        .UsingJobData("runMode", "2")
                        .UsingJobData("favoriteId", model.FavoriteId)
                        .Build();

                    // Interval and Repeated are parsed here, and a null or non-numeric value
                    // throws. Interval 10 with Repeated 0 fires every 10 minutes forever. Interval
                    // 10 with Repeated 3 fires once and then repeats three more times, four runs
                    // in all, because a Quartz repeat count does not include the first firing.
                    // Interval 0 or less, or a negative Repeated, gives a single run at the
                    // scheduled time. Priority 1 is below Quartz's default of 5, so these triggers
                    // go after default-priority ones that are due at the same moment.
                    var trigger = (int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) == 0) ? TriggerBuilder.Create().WithIdentity(testName, "serviceTest").StartAt(schedule).WithPriority(1).ForJob(testName, "serviceTest").WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).RepeatForever()).Build() :
                        ((int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) > 0) ? TriggerBuilder.Create().WithIdentity(testName, "serviceTest").StartAt(schedule).WithPriority(1).ForJob(testName, "serviceTest").WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).WithRepeatCount(int.Parse(model.Repeated))).Build() :
                        TriggerBuilder.Create().WithIdentity(testName, "serviceTest").StartAt(schedule).WithPriority(1).ForJob(testName, "serviceTest").Build());


                    // Stores the job and its trigger together; the trigger shares the job's name,
                    // and that shared name is what the stop endpoint uses as its TriggerKey.
                    await _scheduler.ScheduleJob(job, trigger);
                }
                else if (string.IsNullOrEmpty(model.ScheduleStr) && !string.IsNullOrEmpty(model.CronExpression))
                {
                    // Cron branch. The job is stored durably, so it stays in the scheduler even
                    // while no trigger points at it, whereas a non-durable job from the branch
                    // above is removed by Quartz once its last trigger is gone.
                    IJobDetail job = JobBuilder.Create<ServiceTestJob>()
                        .WithIdentity(testName, "serviceTest")
                        .StoreDurably(true)
                        .UsingJobData("projectName", projectName)
                        .UsingJobData("connectionString", connectionString)
                        .UsingJobData("testTool", "JM")
                        .UsingJobData("id", model.ServiceId)
                        .UsingJobData("testCase", model.SvcId)
                        .UsingJobData("testType", "0")
                        .UsingJobData("testEnv", model.TestEnv)
                        .UsingJobData("buildNo", string.Empty)
                        .UsingJobData("runMode", "2")
                        .UsingJobData("favoriteId", model.FavoriteId)
                        .Build();

                    // The cron expression is parsed when the trigger is built, so an invalid
                    // expression throws before anything is scheduled; no start time is set, so the
                    // first firing is the next time that matches the expression.
                    var trigger = TriggerBuilder.Create()
                        .WithIdentity(testName, "serviceTest")
                        .WithCronSchedule(model.CronExpression)
                        .ForJob(testName, "serviceTest")
                        .Build();
                    await _scheduler.ScheduleJob(job, trigger);

                }
            }

            // 204 is returned whether a job was created, already existed, or was skipped because
            // the inputs matched neither branch.
            return NoContent();
        }
        [HttpDelete("schedule/{serviceId}")]
        [SwaggerOperation(Summary = "테스트 스케쥴 삭제", Description = "테스트 스케쥴 삭제")]
        public async Task<IActionResult> DeleteServiceTestSchedule(string projectName, string serviceId, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // Rebuilds the job name in its service form from project, serviceId and svcId; it has
            // to match the name used when scheduling exactly, or the lookup finds nothing.
            string testName = projectName + "_" + serviceId + "_" + svcId;
            IJobDetail SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "serviceTest"));

            if (SvcTestJob == null)
            {
                throw new BadRequestException("현재 수행중인 Job이 없습니다");
            }

            // Deleting the job removes its triggers as well, so future runs stop and the job key
            // is free for a new schedule.
            await _scheduler.DeleteJob(new JobKey(testName, "serviceTest"));

            return NoContent();
        }
        [HttpPost("schedule/{serviceId}")]
        [SwaggerOperation(Summary = "테스트 스케쥴 취소", Description = "테스트 스케쥴 휘소")]
        public async Task<IActionResult> StopServiceTestSchedule(string projectName, string serviceId, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // Rebuilds the same job name the schedule endpoint used, so the trigger key below
            // points at the trigger created with it.
            string testName = projectName + "_" + serviceId + "_" + svcId;
            IJobDetail SvcTestJob = await _scheduler.GetJobDetail(new JobKey(testName, "serviceTest"));

            if (SvcTestJob == null)
            {
                throw new BadRequestException("현재 수행중인 Job이 없습니다");
            }

            // Only the trigger with the job's own name is removed. A durable cron job stays stored
            // and keeps blocking a new schedule under the same name until it is deleted, while
            // Quartz removes a non-durable job together with its last trigger.
            await _scheduler?.UnscheduleJob(new TriggerKey(testName, "serviceTest"));

            return NoContent();
        }
        [HttpGet("cycle")]
        [SwaggerOperation(Summary = "최종 차수 정보 조회", Description = "서비스테스트 최종 차수 정보 조회")]
        public async Task<IActionResult> GetServiceTestMaxCycle(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // Returns the service's latest cycle for the project.
            return Ok(await _serviceTestService.GetMaxCycleAsync());
        }
        [HttpPost("cycle")]
        [SwaggerOperation(Summary = "차수 추가", Description = "차수 추가")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> CreateServiceTestCycleAsync(string projectName)
        {
            // Always answers 400 with a fixed message, with no check of projectName and no service
            // call.
            return BadRequest(new Response<string>("현재 버전에서는 차수 관리 기능이 제공되지 않습니다."));
        }
        [HttpDelete("cycle")]
        [SwaggerOperation(Summary = "차수 삭제", Description = "testType :sst/ct/st, Cycle : 2이상")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> DeleteServiceTestAsync(string projectName, string cycle)
        {
            // Like cycle creation, this always returns 400; cycle is never read.
            return BadRequest(new Response<string>("현재 버전에서는 차수 관리 기능이 제공되지 않습니다."));
        }
        [HttpGet("job-list")]
        [SwaggerOperation(Summary = "JOB ID 리스트 조회", Description = "JOB ID 리스트 조회")]
        public async Task<IActionResult> GetJobIdListAsync(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // Returns the job id list for the project from the service layer, not from the Quartz
            // scheduler.
            return Ok(await _serviceTestService.GetJobIdListAsync());
        }
        [HttpGet("job-check")]
        [SwaggerOperation(Summary = "JOB 체크", Description = "JOB 체크")]
        public async Task<IActionResult> GetJobCheckAsync(string projectName, string serviceId, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Builds the same service-form key as the schedule endpoints; a missing job produces
            // an OK result with a null value instead of an error.
            string testName = projectName + "_" + serviceId + "_" + svcId;
            IJobDetail result = await _scheduler.GetJobDetail(new JobKey(testName, "serviceTest"));

            // System.Text.Json cannot write a System.Type, so the job type goes out by its name.
            return Ok(result == null ? null : new { result.Key, result.Description, JobType = result.JobType.FullName, result.JobDataMap, result.Durable, result.PersistJobDataAfterExecution, result.ConcurrentExecutionDisallowed, result.RequestsRecovery });
        }
        [HttpGet("buildno")]
        [SwaggerOperation(Summary = "빌드 번호 리스트 조회", Description = "빌드 번호 리스트 조회")]
        public async Task<IActionResult> GetBuildNoListAsync(string projectName, string jobid)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // jobid goes to the service without a check, so an empty value is left for the service
            // to deal with.
            return Ok(await _serviceTestService.GetBuildNoListAsync(jobid));
        }
        [SwaggerOperation(Summary = "결함 등록 여부 체크", Description = "결함 등록 여부 체크")]
        [HttpGet("defectCheck/{id}")]
        public async Task<ActionResult> GetServiceTestTuningCount(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Returns the number of tuning records tied to this service test, which callers can
            // use to tell whether a defect has been registered.
            var count = await _serviceTestService.GetServiceTestTuningCountAsync(id);
            return Ok(count);
        }
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string creator, IFormFile formFile)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            // A missing upload or one of zero bytes is rejected before anything is written to
            // disk.
            if (formFile == null || formFile.Length <= 0)
            {
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
            }
            // The file service stores the upload under the "attachment" category before the
            // database record is written, so if the later call fails the file is left on disk with
            // no record.
            await _fileService.SaveFileAsync(formFile, "attachment");
            // The recorded path is built here rather than returned by SaveFileAsync, so it points
            // at the file only if that service writes to web-root/download/attachment under the
            // uploaded file name.
            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", formFile.FileName);
            await _serviceTestService.SaveAttachmentAsync(id, creator, fileName);
            return NoContent();
        }

        [HttpGet("attachments")]
        [SwaggerOperation(Summary = "첨부 파일 리스트 조회", Description = "첨부 파일 조회")]
        public async Task<IActionResult> GetAttachementList(string projectName, [FromQuery] PaginationFilter paginationFilter, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // Page query and count query for one service test's attachments, combined the same way
            // as the history lists.
            var model = await _serviceTestService.GetAttachmentListAsync(validFilter, id);
            var totalRecords = await _serviceTestService.GetAttachmentCountAsync(id);
            var pagedReponse = PaginationHelper.CreatePagedReponse(model, validFilter, totalRecords, uriService, route);

            // The NotFound branch applies only if the helper returns null; an empty page still
            // comes back as 200.
            return pagedReponse == null ? NotFound() : Ok(pagedReponse);
        }

        [HttpDelete("attachment/{attachmentId}")]
        [SwaggerOperation(Summary = "첨부 파일 삭제", Description = "첨부 파일 삭제")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> DeleteAttachment(string projectName, string attachmentId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentId.ToString())) throw new BadRequestException("첨부파일ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // Only the attachment id is passed; what happens to the stored file is left to the
            // service.
            await _serviceTestService.DeleteAttachmentAsync(attachmentId);
            return NoContent();

        }

        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentid.ToString())) throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // The service returns the stored path for the attachment; from here on only its final
            // file name is used.
            string filePath = await _serviceTestService.GetBinaryFileAsync(attachmentid);
            // FileInfo.Name drops every directory part of the stored path, so any folders in that
            // path play no part in which file is served.
            FileInfo fi = new FileInfo(filePath);
            string fileName = fi.Name;

            // Resolves the attachment root to an absolute, normalized path; if WebRootPath is
            // null, the root is resolved against the current directory.
            string attachmentRoot = Path.GetFullPath(Path.Combine(_webHostEnvironment.WebRootPath ?? string.Empty, "download", "attachment"));
            // GetFullPath folds any "." and ".." segments, so a projectName such as "../x"
            // resolves to its real location before the check below.
            string requestedPath = Path.GetFullPath(Path.Combine(attachmentRoot, projectName, fileName));
            // Appends a separator when it is missing, so a sibling folder such as
            // ".../attachment2" cannot pass the prefix test by sharing the root's leading
            // characters.
            string rootWithSeparator = Path.EndsInDirectorySeparator(attachmentRoot) ? attachmentRoot : attachmentRoot + Path.DirectorySeparatorChar;
            // For a root of /app/wwwroot/download/attachment, project P and file a.png, the
            // resolved path /app/wwwroot/download/attachment/P/a.png starts with the root and
            // passes; a path that climbs out of the root fails and ends the request with 400. The
            // comparison ignores case.
            if (!requestedPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Serves the file by its virtual path under the web root, with the content type fixed
            // to image/png whatever the file is, and the file name as the download name.
            return File(@"~/download/attachment/" + projectName + "/" + fileName, "image/png", fileName);
        }
    }
}
