/*
 * Serves monitoring data under the monitor route: period summaries, per-API lists and details, and
 * single-day views, all read from IMonitorService. Each action rejects an empty projectName with
 * BadRequestException and stores it in HttpContext.Items["projectName"] before calling the
 * service. Period actions take startDate and endDate as strings and fall back to the last seven
 * days when either is missing. Single-day actions take execDate instead; the API list passes it on
 * unchecked, while the other two require it.
 */
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.MonitoringDTO;
using Backend.Services;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/monitor")]
    public class MonitorController : ControllerBase
    {
        /// <summary>
        /// The only dependency; each action ends in one call to it and returns the result with 200.
        /// </summary>
        private readonly IMonitorService _monitorService;

        public MonitorController(IMonitorService monitorService)
        {
            _monitorService = monitorService;
        }

        [SwaggerOperation(Summary = "기간별 모니터링 현황 요약 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("summary")]
        public async Task<ActionResult> GetSummary(string projectName, string startDate, string endDate)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // If either bound is missing, both are replaced, so a lone startDate is discarded; the
            // default runs from now minus 7 days to now in server local time and carries a time
            // part ("yyyy-MM-dd HH:mm:ss"), unlike the date-only format the Swagger text names.
            if (String.IsNullOrEmpty(startDate) || String.IsNullOrEmpty(endDate))
            {
                startDate = $"{DateTime.Now.AddDays(-7):yyyy-MM-dd HH:mm:ss}";
                endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            }

            var item = await _monitorService.GetSummaryAsync(startDate, endDate);

            return Ok(item);

        }

        [SwaggerOperation(Summary = "모니터링 대상 API 리스트조회", Description = "모니터링 상세 현황 콤보리스트 용도, date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("api-list")]
        public async Task<ActionResult> GetAPIList(string projectName, string execDate)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;


            // execDate is not checked here and may reach the service null or empty.
            var item = await _monitorService.GetAPIListAsync(execDate);

            return Ok(item);
        }

        [SwaggerOperation(Summary = "기간별 모니터링 API별 현황 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("list-period")]
        public async Task<ActionResult> GetList(string projectName, string startDate, string endDate)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Same seven-day fallback as the summary: one missing bound resets both.
            if (String.IsNullOrEmpty(startDate) || String.IsNullOrEmpty(endDate))
            {
                startDate = $"{DateTime.Now.AddDays(-7):yyyy-MM-dd HH:mm:ss}";
                endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            }

            var item = await _monitorService.GetListAsync(startDate, endDate);

            return Ok(item);
        }

        [SwaggerOperation(Summary = "기간별 상세 현황 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("detail-period")]
        public async Task<ActionResult> GetDetail(string projectName, string startDate, string endDate)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Same seven-day fallback; the detail rows for every API in the range come back
            // together.
            if (String.IsNullOrEmpty(startDate) || String.IsNullOrEmpty(endDate))
            {
                startDate = $"{DateTime.Now.AddDays(-7):yyyy-MM-dd HH:mm:ss}";
                endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            }

            var item = await _monitorService.GetDetailsAsync(startDate, endDate);

            return Ok(item);
        }

        [SwaggerOperation(Summary = "기간별 모니터링 API별 상세 현황 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("detail-period/{svcid}")]
        public async Task<ActionResult> GetDetailById(string projectName, string svcid, string startDate, string endDate)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Same seven-day fallback, applied after the project check and before svcid is used.
            if (String.IsNullOrEmpty(startDate) || String.IsNullOrEmpty(endDate))
            {
                startDate = $"{DateTime.Now.AddDays(-7):yyyy-MM-dd HH:mm:ss}";
                endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            }

            // svcid comes from the route segment, so it has a value whenever this action matches.
            var item = await _monitorService.GetDetailByIdAsync(svcid, startDate, endDate);

            return Ok(item);
        }

        [SwaggerOperation(Summary = "API별 모니터링 현황 요약 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("summary/{svcId}")]
        public async Task<ActionResult> GetSummaryById(string projectName, string svcId, string execDate)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Both the service id and the date are required; unlike the period actions, no default
            // date is supplied.
            if (String.IsNullOrEmpty(svcId) || String.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("서비스ID,기준일자 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var item = await _monitorService.GetSummaryByIdAsyn(svcId, execDate);

            return Ok(item);
        }

        [SwaggerOperation(Summary = "특정 일자별 모니터링 API별 상세 현황 현황 조회", Description = "date 포맷: 'yyyy-MM-dd'")]
        [HttpGet("detail-day/{svcId}")]
        public async Task<ActionResult> GetDayDetailById(string projectName, string svcId, string execDate)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Only execDate is checked; svcId is a route segment and must be present for the route
            // to match.
            if (String.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("수행일자 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var item = await _monitorService.GetDayDetailByIdAsync(svcId, execDate);

            return Ok(item);
        }
    }

}
