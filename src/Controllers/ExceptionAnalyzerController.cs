/*
 * Serves versioned endpoints for exception analysis and for stored exception guides: analyzing a
 * submitted exception, paged guide search, statistics, lookup by id, and deletion by id, by
 * exception type, by service name or by age in days. Each action rejects a missing projectName
 * with BadRequestException before entering its try block, so that exception is not turned into a
 * 500 here, and then stores the name in HttpContext.Items. Inside the try, work goes to
 * ExceptionAnalyzerService or MySQLSearchService; any exception is logged and returned as 500 with
 * its message, and not-found outcomes become 404 with an Error object.
 */
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models.DefectDTO;
using Backend.Models.ExceptionAnalyzerDTO;
using Backend.Services;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    /// <summary>
    /// The route carries the API version, and projectName binds from the query string because it is
    /// not in the template.
    /// </summary>
    [Route("api/v{version:apiVersion}/exception-analyzer")]
    [ApiController]
    [ApiVersion("1.0")]
    public class ExceptionAnalyzerController : ControllerBase
    {
        private readonly ILogger<ExceptionAnalyzerController> _logger;
        private readonly ExceptionAnalyzerService _analyzerService;
        private readonly MySQLSearchService _searchService;
        private readonly IUriService _uriService;

        /// <summary>
        /// The analyzer and search services are requested as concrete classes, so those classes
        /// themselves must be registered for dependency injection, as must every other parameter
        /// type listed here.
        /// </summary>
        public ExceptionAnalyzerController(
            ILogger<ExceptionAnalyzerController> logger,
            ExceptionAnalyzerService analyzerService,
            IUriService uriService,
            IFileService fileService,
            MySQLSearchService searchService,
            GitCodeRetrievalService gitService)
        {
            _logger = logger;
            _analyzerService = analyzerService;
            _searchService = searchService;
            _uriService= uriService;
        }

        [HttpPost("analyze")]
        public async Task<ActionResult<ExceptionAnalysisResult>> AnalyzeException(string projectName, [FromBody] ExceptionAnalysisRequest request)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            try
            {
                // The request body goes to the analyzer unchecked; a null or malformed request
                // surfaces only through the catch below.
                var result = await _analyzerService.AnalyzeExceptionAsync(request);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AnalyzeException");
                // Any failure, including one from the analyzer, becomes a 500 whose body exposes
                // only the exception message; the full exception is kept in the log.
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpGet("guides")]
        public async Task<ActionResult<List<ExceptionGuide>>> GetExceptionGuides(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] SearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                string? route = Request.Path.Value;
                // The filter is rebuilt from page number and size before the search, the same way
                // the defect endpoints rebuild it.
                var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                var modelList = await _searchService.GetAllExceptionGuidesAsync(validFilter, searchCriteria);

                // The count of items in the returned list is passed as the total record count, and
                // the request path is the base for page links.
                var pagedReponse = PaginationHelper.CreatePagedReponse(modelList, validFilter, modelList.Count, _uriService, route);

                return Ok(pagedReponse);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting guides");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpGet("statistics")]
        public async Task<ActionResult<ExceptionStatistics>> GetStatistics(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                // No criteria are passed; the project name reaches later code only through
                // HttpContext.Items.
                var stats = await _searchService.GetStatisticsAsync();
                return Ok(stats);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting statistics");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpGet("guides/{id}")]
        public async Task<ActionResult<ExceptionGuide>> GetExceptionGuide(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                var guide = await _searchService.GetExceptionGuideByIdAsync(id);
                // A null result from the search service becomes a 404 rather than a 200 with an
                // empty body.
                if (guide == null) return NotFound(new { Error = "Exception guide not found" });

                return Ok(guide);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error getting guide: {id}");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpDelete("guides/{id}")]
        public async Task<ActionResult> DeleteExceptionGuide(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                var deleted = await _searchService.DeleteExceptionGuideAsync(id);
                // The service reports whether anything was deleted; false becomes a 404.
                if (!deleted) return NotFound(new { Error = "Exception guide not found" });

                // The deleted id is echoed back so the caller can confirm which guide was removed.
                return Ok(new { Message = "Exception guide deleted successfully", Id = id });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting guide: {id}");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpDelete("guides/type/{exceptionType}")]
        public async Task<ActionResult> DeleteExceptionGuidesByType(string projectName, string exceptionType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                // Removes every guide of the given exception type at once; false, meaning nothing
                // matched, becomes a 404.
                var deleted = await _searchService.DeleteExceptionGuidesByTypeAsync(exceptionType);
                if (!deleted) return NotFound(new { Error = "No guides found for this exception type" });

                return Ok(new { Message = $"Deleted all guides for exception type: {exceptionType}" });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting guides by type: {exceptionType}");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpDelete("guides/service/{serviceName}")]
        public async Task<ActionResult> DeleteExceptionGuidesByService(string projectName, string serviceName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                // Removes every guide for the given service name; false becomes a 404, as with the
                // type-based delete.
                var deleted = await _searchService.DeleteExceptionGuidesByServiceAsync(serviceName);
                if (!deleted) return NotFound(new { Error = "No guides found for this service" });

                return Ok(new { Message = $"Deleted all guides for service: {serviceName}" });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting guides by service: {serviceName}");
                return StatusCode(500, new { Error = ex.Message });
            }
        }

        [HttpDelete("guides/cleanup/{daysOld}")]
        public async Task<ActionResult> DeleteOldExceptionGuides(string projectName, int daysOld)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            try
            {
                // Validated inside the try, so this 400 is returned directly; 0 or -3 are
                // rejected, 30 passes.
                if (daysOld < 1) return BadRequest(new { Error = "daysOld must be greater than 0" });

                var deletedCount = await _searchService.DeleteOldExceptionGuidesAsync(daysOld);

                // A count of zero is still a 200 success here, unlike the other deletes, which
                // return 404 when nothing matched.
                return Ok(new
                {
                    Message = $"Deleted {deletedCount} guides older than {daysOld} days",
                    DeletedCount = deletedCount,
                    DaysOld = daysOld
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting old guides");
                return StatusCode(500, new { Error = ex.Message });
            }
        }
    }
}
