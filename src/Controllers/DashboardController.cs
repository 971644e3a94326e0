/*
 * Serves the dashboard data for service, scenario, functional-defect, performance and
 * operational-readiness tests as GET endpoints, each one a thin pass-through to IDashboardService.
 * Every action first requires a non-empty projectName and throws BadRequestException if it is
 * missing. It then stores the name in HttpContext.Items under "projectName" before calling the
 * service, so the value is in place for anything that reads that key during the call; the project
 * is never passed as an argument. Some actions add checks (priority, day, svcId, testType, cycle)
 * or fill defaults (a date window, a cycle of "1", a day of "7") before delegating. Defect-status
 * answers 404 when the service yields null. Stat-summary wraps one page of rows in a paged
 * response built with IUriService.
 */
using AutoMapper;
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Wrappers;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Services;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Backend.Helpers.Exceptions;
using Backend.Models.DashboardDTO;
using Backend.Models.TuningDTO;
using Backend.Models.ServiceDTO;

namespace Backend.Controllers
{
    /// <summary>
    /// Every action's path is api/v{version}/dashboard/ plus its own template, and 1.0 is the only
    /// version declared here. A call to the perf summary therefore looks like
    /// /api/v1.0/dashboard/servicetest/perf-summary.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/dashboard")]
    public class DashboardController : ControllerBase
    {
        /// <summary>
        /// The only data source for the controller. Every action makes exactly one call on it,
        /// except stat-summary, which makes two.
        /// </summary>
        private readonly IDashboardService _dashboardService;
        /// <summary>
        /// Only stat-summary uses this, handing it to PaginationHelper together with the request
        /// path when it builds the paged response.
        /// </summary>
        private readonly IUriService uriService;

        /// <summary>
        /// Both dependencies come from the container. The controller keeps no other state, so
        /// nothing carries over from one request to the next.
        /// </summary>
        public DashboardController(IDashboardService dashboardService, IUriService uriService)
        {
            _dashboardService = dashboardService;
            this.uriService = uriService;
        }

        [HttpGet("servicetest/todolist-testitem")]
        [SwaggerOperation(Summary = "기능테스트 To-Do List", Description = "기능테스트 실패/미수행 현황")]
        public async Task<IActionResult> GetItemList(string projectName, string tester)
        {
            // The project check always comes first. Throwing here ends the action before
            // HttpContext.Items is touched, so a request without a project never reaches the
            // service.
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            // This must stay ahead of the service call, because the project travels only through
            // this request-scoped item and not as a parameter.
            HttpContext.Items["projectName"] = projectName;
            // tester is passed on without a check, together with the fixed "today" literal that
            // the perf-test to-do list also sends.
            var model = await _dashboardService.GetItemListAsync(tester, "today");
            return Ok(model);
        }

        [HttpGet("servicetest/perf-summary")]
        [SwaggerOperation(Summary = "서비스테스트 성능 대쉬보드 요약 현황 조회", Description = "서비스테스트-> 대쉬보드 서비스성능대쉬보드 리스트 \r\n")]
        public async Task<IActionResult> GetsvcPerfDashBoardSummary(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // jobId and buildno are not validated, so null or empty values reach the service
            // unchanged.
            var dashboard = await _dashboardService.GetSvcPerfDashBoardSummaryAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/perf-chart")]
        [SwaggerOperation(Summary = "서비스테스트 성능 대쉬보드 차트 조회", Description = "서비스테스트-> 대쉬보드 서비스성능대쉬보드 차트 \r\n")]
        public async Task<IActionResult> GetSvcPerfDashboardChartByPriority(string projectName, string jobId, string buildno, string priority)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // The priority check runs after the item is stored, so a missing priority still leaves
            // "projectName" set for the rest of the request. The throw keeps the service from
            // being called.
            if (string.IsNullOrEmpty(priority)) throw new BadRequestException("우선순위 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // This is the only servicetest chart call that takes a third filter besides the job
            // and build.
            var dashboard = await _dashboardService.GetSvcPerfDashboardChartPriorityAsync(jobId, buildno, priority);
            return Ok(dashboard);
        }


        [HttpGet("servicetest/progress-biztype")]
        [SwaggerOperation(Summary = "서비스테스트 시스템구분 기준 대쉬보드 요약 조회", Description = "업무구분")]
        public async Task<IActionResult> GetSvcFunDashBoardSummaryByType(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // The progress-biztype route maps to the business-type summary, keyed by the same
            // unchecked job/build pair as the other servicetest summaries.
            var dashboard = await _dashboardService.GetSvcFunDashBoardSummaryByBizTypeAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/progress-priority")]
        [SwaggerOperation(Summary = "서비스테스트 업무구분 기준 대쉬보드 요약 조회", Description = "업무구분")]
        public async Task<IActionResult> GetSvcFunDashBoardSummaryByPriority(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same job/build inputs as the business-type summary, but the service groups by
            // priority.
            var dashboard = await _dashboardService.GetSvcFunDashBoardSummaryByPriorityAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/progress-team")]
        [SwaggerOperation(Summary = "서비스테스트 팀 기준 대쉬보드 요약 조회", Description = "업무구분")]
        public async Task<IActionResult> GetSvcFunDashBoardSummaryByTeam(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same job/build inputs, with the service grouping by team.
            var dashboard = await _dashboardService.GetSvcFunDashBoardSummaryByTeamAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/priority-chart")]
        [SwaggerOperation(Summary = "서비스테스트 우선순위별 차트 조회", Description = "서비스테스트 우선순위별 차트 조회")]
        public async Task<IActionResult> GetSvcFunDashboardpChartByPriority(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // The chart counterpart of the priority summary, taking the same two unchecked values.
            var dashboard = await _dashboardService.GetSvcFunDashboardChartByPriorityAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/type-chart")]
        [SwaggerOperation(Summary = "서비스테스트 시스템구분별차트 조회", Description = "서비스테스트 시스템구분별차트 조회")]
        public async Task<IActionResult> GetSvcFunDashboardpChartByType(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Chart by type, with jobId and buildno passed through as received.
            var dashboard = await _dashboardService.GetSvcFunDashboardChartByTypeAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/status-chart")]
        [SwaggerOperation(Summary = "서비스테스트 수행상태비율차트 조회", Description = "서비스테스트 수행상태비율차트 조회")]
        public async Task<IActionResult> GetSvcFunDashboardpChartByStatus(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Chart of status ratios for one job and build.
            var dashboard = await _dashboardService.GetSvcFunDashboardChartByStatusAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/team-chart")]
        [SwaggerOperation(Summary = "서비스테스트 팀별차트 조회", Description = "서비스테스트 팀별차트 조회")]
        public async Task<IActionResult> GetSvcFunDashboardpChartByTeam(string projectName, string jobId, string buildno)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Chart by team for one job and build.
            var dashboard = await _dashboardService.GetSvcFunDashboardChartByTeamAsync(jobId, buildno);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/progress-scenario")]
        [SwaggerOperation(Summary = "시나리오테스트 시나리오기준 대쉬보드 요약 조회", Description = "시나리오-케이스 기준")]
        public async Task<IActionResult> GetScenarioFunDashBoardSummaryByScenario(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // testType, planned and cycle go straight to the service. planned and cycle are value
            // types, so each always carries some value; nothing here checks their range.
            var dashboard = await _dashboardService.GetScenarioFunDashBoardSummaryByScenarioAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/progress-priority")]
        [SwaggerOperation(Summary = "시나리오테스트 우선순위기준 대쉬보드 요약 조회", Description = "시나리오-케이스 기준")]
        public async Task<IActionResult> GetScenarioFunDashBoardSummaryByPriority(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same three scenario filters as the scenario summary, in the same order.
            var dashboard = await _dashboardService.GetScenarioFunDashBoardSummaryByPriorityAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/priority-chart")]
        [SwaggerOperation(Summary = "시나리오테스트 우선순위별 차트 조회", Description = "시나리오테스트 우선순위별 차트 조회")]
        public async Task<IActionResult> GetScenarioFunDashboardpChartByPriority(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Priority chart for the scenario test, filtered by testType, planned and cycle.
            var dashboard = await _dashboardService.GetScenarioFunDashboardChartByPriorityAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/type-chart")]
        [SwaggerOperation(Summary = "시나리오테스트 시스템구분별차트 조회", Description = "시나리오테스트 시스템구분별차트 조회")]
        public async Task<IActionResult> GetSceanrioFunDashboardpChartByType(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Type chart over the same three filters.
            var dashboard = await _dashboardService.GetScenarioFunDashboardChartByTypeAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/status-chart")]
        [SwaggerOperation(Summary = "시나리오테스트 수행상태비율차트 조회", Description = "시나리오테스트 수행상태비율차트 조회")]
        public async Task<IActionResult> GetScenarioFunDashboardpChartByStatus(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Status-ratio chart over the same three filters.
            var dashboard = await _dashboardService.GetScenarioFunDashboardChartByStatusAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/team-chart")]
        [SwaggerOperation(Summary = "시나리오테스트 팀별차트 조회", Description = "시나리오테스트 팀별차트 조회")]
        public async Task<IActionResult> GetScenarioFunDashboardpChartByTeam(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Team chart over the same three filters.
            var dashboard = await _dashboardService.GetScenarioFunDashboardChartByTeamAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("scenariotest/type-list")]
        [SwaggerOperation(Summary = "시나리오테스트 구분별테스트현황 조회", Description = "시나리오테스트 구분별테스트현황 조회")]
        public async Task<IActionResult> GetScenarioFunDashboardChart(string projectName, string testType, bool planned, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Backs the type-list route with the same scenario filters, returning the service
            // result unchanged.
            var dashboard = await _dashboardService.GetScenarioFunDashBoardChartAsync(testType, planned, cycle);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/stat-summary")]
        [SwaggerOperation(Summary = "서비스테스트 통계 대쉬보드 요약 조회", Description = "서비스테스트->대쉬보드 서비스통계현황")]
        public async Task<IActionResult> GetSvcStatDashBoardSummary(string projectName, string day, [FromQuery] PaginationFilter filter)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // day is required here because both the page query and the total count below depend on
            // it.
            if (string.IsNullOrEmpty(day)) { throw new BadRequestException("수행일자 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            // Only the path is kept, without the query string. The paged response builds its page
            // links from this path.
            var route = Request.Path.Value;
            // The filter is rebuilt through its two-argument constructor instead of passing the
            // bound instance on, so whatever that constructor enforces applies.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // Fetches only the rows of the requested page for this day.
            var modelList = await _dashboardService.GetSvcStatDashBoardSummaryAsync(validFilter, day);
            // The total depends only on day, not on the page, so every page of the same day
            // reports the same total.
            var totalRecords = await _dashboardService.GetCountAsync(day);

            // Combines the page rows, the filter, the total and the link builder into the response
            // envelope, typed to StatList rows.
            var pagedReponse = PaginationHelper.CreatePagedReponse<StatList>(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }

        [HttpGet("servicetest/stat-appratio")]
        [SwaggerOperation(Summary = "서비스테스트 통계 대쉬보드 어플리케이션 비율 차트", Description = "서비스테스트->대쉬보드 서비스통계현황")]
        public async Task<IActionResult> GetSvcStatDashBoardChartWithRatio(string projectName, string day)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // day is required for the ratio chart, with a message about the measurement date.
            if (string.IsNullOrEmpty(day)) { throw new BadRequestException("측정일자 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            // The day string is passed as received; its format is not checked here.
            var dashboard = await _dashboardService.GetSvcStatDashBoardChartWithRatioAsync(day);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/stat-tph")]
        [SwaggerOperation(Summary = "서비스테스트 통계 대쉬보드 TPH 차트", Description = "서비스테스트->대쉬보드 서비스통계현황")]
        public async Task<IActionResult> GetSvcStatDashBoardChartWithTph(string projectName, string day)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // Same day requirement as the ratio chart.
            if (string.IsNullOrEmpty(day)) { throw new BadRequestException("측정일자 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            // TPH chart data for the given day.
            var dashboard = await _dashboardService.GetSvcStatDashBoardChartWithTphAsync(day);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/stat-tpm")]
        [SwaggerOperation(Summary = "서비스테스트 통계 대쉬보드 TPM 차트", Description = "서비스테스트->대쉬보드 서비스통계현황")]
        public async Task<IActionResult> GetSvcStatChartWithTpm(string projectName, string day)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Unlike the ratio and TPH charts, this action does not check day, so a null or empty
            // value reaches the service.
            var dashboard = await _dashboardService.GetSvcStatDashBoardChartWithTpmAsync(day);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/rt-trend/{svcId}")]
        [SwaggerOperation(Summary = "서비스 응답시간 추이 현황", Description = "시작일자/종료일자 미입력시 최근 일주일 자동 선택")]
        public async Task<IActionResult> GetPerfProgressChart(string projectName, string svcId, string? startDate, string? endDate)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // svcId comes from the route segment. The check still rejects an empty value before
            // the date handling below.
            if (string.IsNullOrEmpty(svcId)) throw new BadRequestException("서비스ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            // The dates are both-or-nothing. If either one is missing, both are replaced, so a
            // startDate sent without an endDate is discarded.
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                // The window runs from seven days before server-local now to one day after it. A
                // call at 14:30 spans from D-7 14:30:00 to D+1 14:30:00, eight days, written as
                // yyyy-MM-dd HH:mm:ss strings.
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(7 * -1));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(1));
            }
            // The dates go on as strings, either as the caller sent them or as filled in above.
            var dashboard = await _dashboardService.GetPerfProgressChartAsync(svcId, startDate, endDate);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/rt-pct/{svcId}")]
        [SwaggerOperation(Summary = "서비스 백분위수 현황", Description = "시작일자/종료일자 미입력시 최근 일주일 자동 선택")]
        public async Task<IActionResult> GetPerfPercenttileChart(string projectName, string svcId, string? startDate, string? endDate)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(svcId)) throw new BadRequestException("서비스ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            // Same both-or-nothing rule as rt-trend: one missing date replaces both.
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                // Same eight-day window around the current server time as rt-trend.
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(7 * -1));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(1));
            }
            // Percentile data for the service over the chosen window.
            var dashboard = await _dashboardService.GetPerfPercenttileChartAsync(svcId, startDate, endDate);
            return Ok(dashboard);
        }

        [HttpGet("servicetest/rt-histogram/{svcId}")]
        [SwaggerOperation(Summary = "서비스 히스토그램 현황", Description = "시작일자/종료일자 미입력시 최근 일주일 자동 선택")]
        public async Task<IActionResult> GetPerfHistogramChart(string projectName, string svcId, string? startDate, string? endDate)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(svcId)) throw new BadRequestException("서비스ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            // Same date defaulting as the other two rt-* actions.
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(7 * -1));
                // End is one day past now, so records stamped later today still fall inside the
                // window.
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(1));
            }
            // Histogram data for the service over the chosen window.
            var dashboard = await _dashboardService.GetPerfHistogramChartAsync(svcId, startDate, endDate);
            return Ok(dashboard);
        }

        [HttpGet("functest/todolist-defect")]
        [SwaggerOperation(Summary = "기능테스트 결함 To-Do List", Description = "기능테스트 결함 조치 현황")]
        public async Task<IActionResult> GetTuningItemList(string projectName, string? responsible)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // "<" keeps the items whose review date is at most three days ahead (or past). The
            // perf-test tuning to-do list sends the same value. responsible may be null.
            var model = await _dashboardService.GetTuningItemListAsync(responsible, "<");
            return Ok(model);
        }

        [HttpGet("functest/defect-summary")]
        [SwaggerOperation(Summary = "결함 대쉬보드 현황 조회", Description = "testType:서비스/단위/결함/통합/인수, type:업무기준/심각도기준/조치팀기준/조치자기준")]
        public async Task<IActionResult> GetTuningDashBoard(string projectName, string testType, string? cycle, string? type, string? bizType, string? team, string? responsible)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // testType is not checked here. All six filters are passed in declaration order, and
            // any that are null stay null.
            var dashboard = await _dashboardService.GetTuningDashBoardAsync(testType, cycle, type, bizType, team, responsible);
            return Ok(dashboard);
        }

        [HttpGet("functest/defect-status")]
        [SwaggerOperation(Summary = "결함 대쉬보드 조치현황 차트 ", Description = "결함 대쉬보드 조치현황 차트")]
        public async Task<IActionResult> GetTuningChartWithStatus(string projectName, string testType, string? cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Status chart for the test type and optional cycle.
            var dashboard = await _dashboardService.GetTuningChartWithStatusAsync(testType, cycle);

            // This is the only action that turns a null result into 404. The others hand the
            // service result to Ok unchanged.
            return dashboard == null ? NotFound() : Ok(dashboard);
        }

        [HttpGet("functest/defect-defecttype")]
        [SwaggerOperation(Summary = "결함 대쉬보드 결함유형비율 차트 ", Description = "결함 대쉬보드 결함우형비율 차트")]
        public async Task<IActionResult> GetTuningChartWithdDefectType(string projectName, string testType, string? cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Defect-type ratio chart, filtered by the same testType and optional cycle as the
            // status chart.
            var dashboard = await _dashboardService.GetTuningChartWithDefectTypeAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("functest/defect-severity")]
        [SwaggerOperation(Summary = "결함 대쉬보드 심각도비율 차트", Description = "결함 대쉬보드 심각도비율 차트")]
        public async Task<IActionResult> GetTuningChartWithSeverity(string projectName, string testType, string? cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Severity chart over the same two filters.
            var dashboard = await _dashboardService.GetTuningChartWithSeverityAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("functest/defect-team")]
        [SwaggerOperation(Summary = "결함 대쉬보드 팀별현황 차트", Description = "결함 대쉬보드 팀별현황 차트")]
        public async Task<IActionResult> GetTuningChartWithTeam(string projectName, string testType, string? cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Team chart over the same two filters.
            var dashboard = await _dashboardService.GetTuningChartWithTeamAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("functest/defect-history-summary")]
        [SwaggerOperation(Summary = "결함 통계 현황 조회", Description = "testType:서비스/단위/결함/통합/인수")]
        public async Task<IActionResult> GetTuningHistorySummary(string projectName, string testType, string? cycle, string? day)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // cycle and day may both be null and are passed along as they are.
            var dashboard = await _dashboardService.GetTuningHistorySummaryAsync(testType, cycle, day);
            return Ok(dashboard);
        }

        [HttpGet("perftest/todolist-testitem")]
        [SwaggerOperation(Summary = "성능테스트 To-Do List", Description = "성능테스트 실패/미수행 현황")]
        public async Task<IActionResult> GetSubTestItemList(string projectName, string? tester)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // tester is optional here and goes on with the same "today" literal that the
            // service-test to-do list uses.
            var model = await _dashboardService.GetSubTestItemListAsync(tester, "today");
            return Ok(model);
        }

        [HttpGet("perftest/sst-summary")]
        [SwaggerOperation(Summary = "단위부하테스트 성능 대쉬보드 요약 현황 조회", Description = "성능테스트-> 대쉬보드 단위부하 리스트")]
        public async Task<IActionResult> GetSstDetailsDashBoardSummary(string projectName, string cycle = "1")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // cycle must parse as an integer of at least 1. "0" or "-2" is rejected with
            // BadRequestException, "3" passes, and omitting the parameter gives "1". Text that is
            // not an integer makes int.Parse throw FormatException before the comparison.
            if (string.IsNullOrEmpty(cycle.ToString()) || int.Parse(cycle) < 1) { throw new BadRequestException("차수 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            // The service still receives cycle as the original string, not the parsed number.
            var dashboard = await _dashboardService.GetSstDetailsDashBoardSummaryAsync(cycle);
            return Ok(dashboard);
        }

        [HttpGet("perftest/ctst-summary")]
        [SwaggerOperation(Summary = "목표/과부하테스트 성능 대쉬보드 요약 현황 조회", Description = "성능테스트-> 대쉬보드 통합/과부하 리스트")]
        public async Task<IActionResult> GetTestDashBoardSummary(string projectName, string cycle = "1")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same cycle rule as the sst summary: an integer of at least 1, defaulting to "1".
            if (string.IsNullOrEmpty(cycle.ToString()) || int.Parse(cycle) < 1) { throw new BadRequestException("차수 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            var dashboard = await _dashboardService.GetTestDashBoardSummaryAsync(cycle);
            return Ok(dashboard);
        }

        [HttpGet("perftest/ctst-detail")]
        [SwaggerOperation(Summary = "목표/과부하테스트 성능 대쉬보드 상세 현황 조회", Description = "성능테스트-> 대쉬보드 통합/과부하 리스트")]
        public async Task<IActionResult> GetTestDashBoardDetail(string projectName, string cycle = "1")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same cycle rule. The detail route calls the service's details method.
            if (string.IsNullOrEmpty(cycle.ToString()) || int.Parse(cycle) < 1) { throw new BadRequestException("차수 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            var dashboard = await _dashboardService.GetTestDetailsDashBoardSummaryAsync(cycle);
            return Ok(dashboard);
        }

        [HttpGet("perftest/ctst-chart")]
        [SwaggerOperation(Summary = "목표/과부하테스트 기능 대쉬보드 차트 조회", Description = "성능테스트-> 대쉬보드 통합/과부하 차트 testType :sst/ct/st")]
        public async Task<IActionResult> GetTestDashBoardChart(string projectName, string testType, string cycle = "1")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Only cycle is checked. testType is forwarded unchecked.
            if (string.IsNullOrEmpty(cycle.ToString()) || int.Parse(cycle) < 1) { throw new BadRequestException("차수 정보를 입력 한 후 다시 시도하시기 바랍니다."); }

            // testType comes first, then the validated cycle string.
            var dashboard = await _dashboardService.GetTestDashBoardChartAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("perftest/todolist-tuningitem")]
        [SwaggerOperation(Summary = "서브테스트 결함 To-Do List", Description = "서브테스트 결함 조치 현황")]
        public async Task<IActionResult> GetSubTestTuningItemList(string projectName, string? responsible)
        {

            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Same "<" literal as the functional defect to-do list.
            var model = await _dashboardService.GetSubTestTuningItemListAsync(responsible, "<");
            return Ok(model);
        }

        [HttpGet("perftest/tuning-summary")]
        [SwaggerOperation(Summary = "결함 대쉬보드 현황 조회", Description = "type:업무기준/심각도기준/조치자기준")]
        public async Task<IActionResult> GetDefectDashBoard(string projectName, string type)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // type is forwarded without a check and selects nothing in this controller.
            var dashboard = await _dashboardService.GetDefectDashBoardAsync(type);
            return Ok(dashboard);
        }

        [HttpGet("perftest/tuning-status")]
        [SwaggerOperation(Summary = "결함 대쉬보드 조치현황 차트 ", Description = "결함 대쉬보드 조치현황 차트")]
        public async Task<IActionResult> GetDefectChartWithStatus(string projectName)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // This chart and the other three tuning charts below take no filter beyond the project
            // set in HttpContext.Items.
            var dashboard = await _dashboardService.GetDefectChartWithStatusAsync();
            return Ok(dashboard);
        }

        [HttpGet("perftest/tuning-defecttype")]
        [SwaggerOperation(Summary = "결함 대쉬보드 결함유형별비율 차트 ", Description = "결함 대쉬보드 결함유형별비율 차트")]
        public async Task<IActionResult> GetDefectChartWithDefectType(string projectName)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Defect-type ratio chart with no filter beyond the project.
            var dashboard = await _dashboardService.GetDefectChartWithDefectTypeAsync();
            return Ok(dashboard);
        }

        [HttpGet("perftest/tuning-severity")]
        [SwaggerOperation(Summary = "결함 대쉬보드 심각도비율 차트 ", Description = "결함 대쉬보드 심각도비율 차트")]
        public async Task<IActionResult> GetDefectChartWithSeverity(string projectName)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Severity chart with no filter beyond the project.
            var dashboard = await _dashboardService.GetDefectChartWithSeverityAsync();
            return Ok(dashboard);
        }

        [HttpGet("perftest/tuning-responsible")]
        [SwaggerOperation(Summary = "결함 대쉬보드 팀별현황 차트 ", Description = "결함 대쉬보드 팀별현황 차트")]
        public async Task<IActionResult> GetDefectChartWithResponsible(string projectName)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Chart by responsible person with no filter beyond the project.
            var dashboard = await _dashboardService.GetDefectChartWithResponsibleAsync();
            return Ok(dashboard);
        }

        [HttpGet("perftest/tuning-history-summary")]
        [SwaggerOperation(Summary = "결함 통계 현황 조회", Description = "testType:서비스/단위/결함/통합/인수")]
        public async Task<IActionResult> GetDefectHistorySummary(string projectName, string day = "7")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // If the query omits day, the string "7" is sent to the service.
            var dashboard = await _dashboardService.GetDefectHistorySummaryAsync(day);
            return Ok(dashboard);
        }

        #region MSA 대시보드

        [HttpGet("functest/scenariotest-history-summary")]
        [SwaggerOperation(Summary = "시나리오테스트 수행 통계 현황 조회", Description = "testType:서비스/단위/결함/통합/인수")]
        public async Task<IActionResult> GetScenarioTestHistorySummary(string projectName, string testType, string cycle, string day = "7")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // testType and cycle are not checked here. day defaults to "7" like the other history
            // summaries.
            var dashboard = await _dashboardService.GetScenarioTestHistorySummaryAsync(testType, cycle, day);
            return Ok(dashboard);
        }

        [HttpGet("functest/servicetest-history-summary")]
        [SwaggerOperation(Summary = "서비스테스트 수행 통계 현황 조회", Description = "서비스테스트 수행 통계 현황 조회")]
        public async Task<IActionResult> GetServiceTestHistorySummary(string projectName, string day = "7")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // Only day is forwarded, defaulting to "7".
            var dashboard = await _dashboardService.GetServiceTestHistorySummaryAsync(day);
            return Ok(dashboard);
        }

        [HttpGet("overduedlist")]
        [SwaggerOperation(Summary = "지연리스트 조회", Description = "지연리스트 조회")]
        public async Task<IActionResult> GetOverduedList(string projectName, string? testType, string? cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // Both testType and cycle are required even though they are declared nullable. Either
            // one missing produces the same cycle-information message.
            if (string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(cycle)) throw new BadRequestException("차수 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            // Once past the check, both values are non-empty strings.
            var result = await _dashboardService.GetOverDuedListAsync(testType, cycle);
            return Ok(result);
        }

        #endregion

        #region 통합테스트 대시보드

        [HttpGet("operationalreadinesstest/type-chart")]
        [SwaggerOperation(Summary = "운영준비테스트 시스템구분별차트 조회", Description = "운영준비테스트 시스템구분별차트 조회")]
        public async Task<IActionResult> GetOperationalReadinessTestDashboardpChartByType(string projectName, string testType, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // cycle is a decimal here, not a string as in the history summary, and is forwarded
            // with testType unchecked.
            var dashboard = await _dashboardService.GetOperationalReadinessTestDashboardChartByTypeAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("operationalreadinesstest/status-chart")]
        [SwaggerOperation(Summary = "운영준비테스트 수행상태비율차트 조회", Description = "운영준비테스트 수행상태비율차트 조회")]
        public async Task<IActionResult> GetOperationalReadinessTestDashboardpChartByStatus(string projectName, string testType, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Status-ratio chart over the same testType and decimal cycle.
            var dashboard = await _dashboardService.GetOperationalReadinessTestDashboardChartByStatusAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("operationalreadinesstest/team-chart")]
        [SwaggerOperation(Summary = "시나리오테스트 팀별차트 조회", Description = "시나리오테스트 팀별차트 조회")]
        public async Task<IActionResult> GetOperationalReadinessTestDashboardpChartByTeam(string projectName, string testType, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Team chart over the same testType and decimal cycle.
            var dashboard = await _dashboardService.GetOperationalReadinessTestDashboardChartByTeamAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("operationalreadinesstest/progress-scenario")]
        [SwaggerOperation(Summary = "운영준비테스트 시나리오기준 대쉬보드 요약 조회", Description = "시나리오-케이스 기준")]
        public async Task<IActionResult> GetOperationalReadinessTestDashBoardSummaryByScenario(string projectName, string testType, decimal cycle)
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;

            // Scenario-based summary over the same two filters.
            var dashboard = await _dashboardService.GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(testType, cycle);
            return Ok(dashboard);
        }

        [HttpGet("perftest/operationalreadinesstest-history-summary")]
        [SwaggerOperation(Summary = "운영준비테스트 수행 통계 현황 조회", Description = "testType:서비스/단위/결함/통합/인수")]
        public async Task<IActionResult> GetOperationalReadinessTestHistorySummary(string projectName, string testType, string cycle, string day = "7")
        {
            if (string.IsNullOrEmpty(projectName)) { throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다."); }
            HttpContext.Items["projectName"] = projectName;
            // Takes a string cycle and a day that defaults to "7", in the same argument order as
            // the scenario-test history summary.
            var dashboard = await _dashboardService.GetOperationalReadinessTestHistorySummaryAsync(testType, cycle, day);
            return Ok(dashboard);
        }

        #endregion
    }

}
