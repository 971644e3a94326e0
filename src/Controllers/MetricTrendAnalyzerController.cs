/*
 * Serves metric trend guides under the metric-trend-analyzer route: paged listing, detail,
 * deletion, two ways to trigger an analysis, and a health probe. Actions store projectName in
 * HttpContext.Items as given and then call IMetricTrendAnalyzerService. The upload endpoint first
 * saves its files through IFileService under "metric-trend" and then runs the same parameterless
 * analysis that the batch endpoint runs on its own.
 */
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models.MetricTrendDTO;
using Backend.Services;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/metric-trend-analyzer")]
    public class MetricTrendAnalyzerController : ControllerBase
    {
        private readonly ILogger<MetricTrendAnalyzerController> _logger;
        private readonly IMetricTrendAnalyzerService _metricTrendAnalyzerService;
        /// <summary>
        /// Nullable, and handed straight to PaginationHelper by the list action.
        /// </summary>
        private readonly IUriService? uriService;
        private readonly IFileService _fileService;

        public MetricTrendAnalyzerController(
            ILogger<MetricTrendAnalyzerController> logger,
            IUriService? uriService,
            IFileService fileService,
            IMetricTrendAnalyzerService metricTrendAnalyzerService)
        {
            _logger = logger;
            this.uriService = uriService;
            _fileService = fileService;
            _metricTrendAnalyzerService = metricTrendAnalyzerService;
        }

        [HttpGet]
        [SwaggerOperation(Summary = "메트릭 트랜드 가이드 목록 조회", Description = "메트릭 트랜드 가이드 목록 조회")]
        public async Task<IActionResult> GetMetricAnalyzerGuideList(string projectName, [FromQuery] PaginationFilter paginationFilter)
        {
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var modelList = await _metricTrendAnalyzerService.GetAllAsync(validFilter);
            // The count takes no filter, so it is the total across all guides, not the size of the
            // page.
            var totalRecords = await _metricTrendAnalyzerService.GetCountAsync();

            var pagedReponse = PaginationHelper.CreatePagedReponse<MetricTrendList>(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);

        }

        [HttpGet("{id}")]
        [SwaggerOperation(Summary = "메트릭 트랜드 가이드 상세 조회", Description = "메트릭 트랜드 가이드 상세 조회")]
        public async Task<IActionResult> GeMetricAnalyzerGuideDetail(string projectName, string id)
        {
            HttpContext.Items["projectName"] = projectName;

            var detail = await _metricTrendAnalyzerService.GetByIdAsync(id);

            // A missing guide becomes a 404 with a message body instead of an exception.
            if (detail == null)
            {
                return NotFound(new { message = "해당 ID의 가이드를 찾을 수 없습니다." });
            }

            return Ok(detail);
        }

        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "메트릭 트랜드 가이드 삭제", Description = "메트릭 트랜드 가이드 삭제")]
        public async Task<IActionResult> DeleteKnowledge(string projectName, string id)
        {
            HttpContext.Items["projectName"] = projectName;

            var result = await _metricTrendAnalyzerService.DeleteAsync(id);

            // DeleteAsync reports success as a bool; false covers both a missing id and a failed
            // delete and gives 404, while true gives 200 echoing the id.
            if (!result)
            {
                return NotFound(new { message = "해당 ID의 가이드를 찾을 수 없거나 삭제에 실패했습니다." });
            }

            return Ok(new { message = "가이드가 삭제되었습니다.", id = id });
        }

        [HttpPost("metric-trend")]
        [SwaggerOperation(Summary = "메트릭 트랜드 분석", Description = "메트릭 트랜드 분석")]
        public async Task<IActionResult> AnalyzeMetricTrend(string projectName, [FromForm] List<IFormFile> formFiles)
        {
            // An absent or empty upload is rejected with 400 before the project name is stored or
            // anything is saved.
            if (formFiles == null || formFiles.Count == 0) return BadRequest("파일이 없습니다.");
            HttpContext.Items["projectName"] = projectName;
            // The save is awaited before analysis starts; the analysis call takes no arguments, so
            // the uploaded files are not handed to it directly.
            await _fileService.SaveFileListAsync(formFiles, "metric-trend");

            var result = await _metricTrendAnalyzerService.AnalyzeMetricTrendAsync();

            return Ok(result);
        }

        [HttpPost("metric-trend-batch")]
        [SwaggerOperation(Summary = "메트릭 트랜드 분석", Description = "메트릭 트랜드 분석")]
        public async Task<IActionResult> AnalyzeMetricTrendWithoutFile(string projectName)
        {
            // Runs the same parameterless analysis as the upload endpoint, without saving any
            // files first.
            HttpContext.Items["projectName"] = projectName;

            var result = await _metricTrendAnalyzerService.AnalyzeMetricTrendAsync();

            return Ok(result);
        }


        [HttpGet("health")]
        public IActionResult HealthCheck()
        {
            // Calls no service; it reports only that the process answers, stamped with the current
            // UTC time.
            return Ok(new
            {
                status = "healthy",
                timestamp = DateTime.UtcNow
            });
        }


    }
}
