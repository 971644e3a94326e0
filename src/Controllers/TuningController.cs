/*
 * Exposes versioned HTTP endpoints for a project's tuning records and their file attachments, each
 * a thin step between the request and ITuningService or IFileService. Every action first requires
 * a non-empty projectName and writes it into HttpContext.Items, then checks its own identifiers
 * and calls the service. List endpoints page their results through PaginationHelper using the
 * request path and IUriService. Write endpoints return 204 with no body. The download checks both
 * the project name and the stored file name before building a path under the web root.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Backend.Services;
using Backend.Models.TuningDTO;
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers.Filters;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Wrappers;
using System.IO;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    /// <summary>
    /// The version segment is filled from ApiVersion, so with version 1.0 the base path reads
    /// api/v1.0/tuning; projectName is not part of the route and binds from the query string.
    /// </summary>
    [Route("api/v{version:apiVersion}/tuning")]
    [ApiController]
    [ApiVersion("1.0")]
    public class TuningController : ControllerBase
    {
        private readonly IFileService _fileService;
        private readonly ITuningService _tuningService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Passed into PaginationHelper so the paged responses can carry page links built from the
        /// request route.
        /// </summary>
        private readonly IUriService uriService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        public TuningController(ITuningService TuningService, IMapper mapper, IUriService uriService, IFileService fileService, IWebHostEnvironment webHostEnvironment)
        {
            _tuningService = TuningService;
            _mapper = mapper;
            this.uriService = uriService;
            _fileService = fileService;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Paging and filtering are split: the filter object fixes the page, while searchCriteria
        /// is passed both to the page query and to the count query, so the total matches the
        /// filtered rows.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Summary = "결함 리스트 조건별 조회(페이징)", Description = "결함 리스트 조건별 조회")]
        public async Task<IActionResult> GetTuningAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] DefectSearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            // The project name goes into the per-request item bag before any service call, so
            // anything later in the same request that reads this key sees it.
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            // The filter is rebuilt from only page number and size, so whatever the
            // PaginationFilter constructor applies to those two values takes effect here.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var Tuning = await _tuningService.GetAllAsync(validFilter, searchCriteria);
            var totalRecords = await _tuningService.GetCountAsync(searchCriteria);
            var pagedReponse = PaginationHelper.CreatePagedReponse<TuningList>(Tuning, validFilter, totalRecords, uriService, route);
            // A null result from the helper is turned into 404; otherwise the paged wrapper is
            // returned with 200.
            return pagedReponse == null ? NotFound() : Ok(pagedReponse);
        }

        /// <summary>
        /// openType is passed through to the service unchanged; the Swagger text lists open and add
        /// as its values.
        /// </summary>
        [HttpGet("{id}")]
        [SwaggerOperation(Summary = "ID별 결함 정보 조회", Description = "openType : open(열기), add(추가)")]
        public async Task<IActionResult> GetTuningById(string projectName, string id, string testType, string openType)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            // Unlike most actions here, an empty id returns a 400 result wrapped in
            // ResponseContext rather than throwing BadRequestException.
            if (string.IsNullOrEmpty(id)) return BadRequest(new ResponseContext<string>("ID 정보 입력 후 다시 시도하시기 바랍니다."));
            var Tuning = await _tuningService.GetByIdAsync(id, testType, openType);
            return Ok(Tuning);
        }

        /// <summary>
        /// ASP.NET Core splits the Roles string on commas and trims each name, so holding any one
        /// of the listed roles is enough.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Summary = "결함 생성", Description = "결함 생성")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddTuning(string projectName, [FromBody] EditTuning model)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            // A null body and a failed model validation both end in the same BadRequestException.
            if (model == null || !ModelState.IsValid) {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // The edit DTO is mapped to the domain model through AutoMapper, and only the mapped
            // object reaches the service.
            var Tuning = _mapper.Map<Models.Tuning>(model);
            await _tuningService.AddAsync(Tuning);
            return NoContent();
        }

        /// <summary>
        /// The route id and testType are bound but not passed on; the service receives only the
        /// mapped model.
        /// </summary>
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "결함 정보 저장", Description = "결함 정보 저장")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> SaveTuning(string projectName, string id, string testType, [FromBody] EditTuning model)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id.ToString())) throw new BadRequestException("결함ID를 입력 한 후 다시 시도하시기 바랍니다.");
            if (model == null || !ModelState.IsValid) {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var Tuning = _mapper.Map<Models.Tuning>(model);
            await _tuningService.SaveAsync(Tuning);
            return NoContent();
        }

        /// <summary>
        /// Saving an attachment takes two steps: the upload is first written through the file
        /// service, then a record tying the tuning id and creator to the built path is stored.
        /// </summary>
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string creator, IFormFile formFile)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            // A missing upload and a zero-byte upload are rejected alike, so the file service
            // never receives an empty file.
            if (formFile == null || formFile.Length <= 0) {
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
            }
            await _fileService.SaveFileAsync(formFile, "attachment");
            // The stored path is composed from the web root, fixed folder names and the
            // client-supplied file name, e.g. wwwroot/download/attachment/attachment/a.png for an
            // upload named a.png.
            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);
            await _tuningService.SaveAttachmentAsync(id, creator, fileName);
            return NoContent();
        }

        /// <summary>
        /// Paged the same way as the tuning list, with both the page and the total scoped to the
        /// one tuning id.
        /// </summary>
        [HttpGet("attachments")]
        [SwaggerOperation(Summary = "첨부 파일 리스트 조회", Description = "첨부 파일 조회")]
        public async Task<IActionResult> GetAttachementList(string projectName, [FromQuery] PaginationFilter paginationFilter, string id)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            var route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var Tuning = await _tuningService.GetAttachmentListAsync(id, validFilter);
            var totalRecords = await _tuningService.GetAttachmentCountAsync(id);
            var pagedReponse = PaginationHelper.CreatePagedReponse<Models.Attachment>(Tuning, validFilter, totalRecords, uriService, route);
            return pagedReponse == null ? NotFound() : Ok(pagedReponse);
        }

        /// <summary>
        /// Only the attachment id reaches the service; the project name is only validated and
        /// stored for the request.
        /// </summary>
        [HttpDelete("attachment/{attachmentId}")]
        [SwaggerOperation(Summary = "첨부 파일 삭제", Description = "첨부 파일 삭제")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> DeleteAttachment(string projectName, string attachmentId)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentId.ToString())) throw new BadRequestException("첨부파일 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            await _tuningService.DeleteAttachmentAsync(attachmentId);
            return NoContent();
        }

        /// <summary>
        /// The returned file is located by combining the project name with the file name taken from
        /// the service's stored path, so both must be single path segments.
        /// </summary>
        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentid.ToString())) throw new BadRequestException("첨부파일 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            // projectName becomes a folder in the download path, so a value such as a/b or .. is
            // refused here before any lookup.
            if (!IsSinglePathSegment(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var filePath = await _tuningService.GetBinaryFileAsync(attachmentid);
            // FileInfo.Name keeps only the last segment of the stored path, so
            // C:/x/download/attachment/p/a.png yields a.png.
            FileInfo fi = new FileInfo(filePath);
            var fileName = fi.Name;
            if (!IsSinglePathSegment(fileName)) {
                throw new BadRequestException("첨부파일 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // A path starting with ~ is resolved against the web root by the framework's virtual
            // file result; the content type is always image/png, and passing fileName makes the
            // response a download under that name.
            return File("~/download/attachment/" + projectName + "/" + fileName, "image/png", fileName);
        }

        /// <summary>
        /// Returns whatever count the service computes for the id and test type, as-is in a 200
        /// response.
        /// </summary>
        [HttpGet("tuningcount")]
        [SwaggerOperation(Summary = "결함 건수 조회", Description = "결함 건수 조회")]
        public async Task<IActionResult> GetTuningCount(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            var count = await _tuningService.GetTuningCountAsync(id, testType);
            return Ok(count);
        }

        /// <summary>
        /// Returns the service result directly; how the new number is derived from id and testType
        /// is left to the service.
        /// </summary>
        [HttpGet("newtuningid")]
        [SwaggerOperation(Summary = "신규 결함번호 조회", Description = "신규 결함번호 조회")]
        public async Task<IActionResult> GetNewTuningId (string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            var result = await _tuningService.GetNewTuningIdAsync(id, testType);
            return Ok(result);
        }

        /// <summary>
        /// Same shape as the new-number endpoint, but asks the service for an existing number
        /// instead.
        /// </summary>
        [HttpGet("existingtuningid")]
        [SwaggerOperation(Summary = "기존 결함번호 조회", Description = "기존 결함번호 조회")]
        public async Task<IActionResult> GetExistingTuningId (string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            var result = await _tuningService.GetExistingTuningIdAsync(id, testType);
            return Ok(result);
        }

        /// <summary>
        /// The project name is the only input and is only checked and stored; the service call
        /// takes no arguments.
        /// </summary>
        [SwaggerOperation(Summary = "테스트유형 구하기", Description = "테스트유형 구하기")]
        [HttpGet("test-type")]
        public async Task<ActionResult> GetTestType(string projectName)
        {
            if (string.IsNullOrEmpty(projectName)) {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            
            HttpContext.Items["projectName"] = projectName;


            var result = await _tuningService.GetTestTypeAsync();
            return Ok(result);
        }

        /// <summary>
        /// Returns true only for a non-empty name with no forward or back slash that is not . or
        /// ..; a.png passes, while ../a.png, sub\a.png and .. all fail.
        /// </summary>
        private static bool IsSinglePathSegment(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(new[] { '/', '\\' }) < 0
                && name != "."
                && name != "..";
        }
    }
}
