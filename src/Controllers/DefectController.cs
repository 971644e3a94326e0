/*
 * Serves versioned HTTP endpoints for a project's defect records: paged and related-defect
 * listings, lookup by id, create and update, attachment upload, listing, deletion and download,
 * and defect counts and defect-number lookups. Every action first rejects a missing projectName
 * with BadRequestException and stores it in HttpContext.Items, and only then calls IDefectService.
 * Paged endpoints rebuild a PaginationFilter from the query, fetch one page and a separate total
 * count, and wrap both through PaginationHelper using the request path. Request bodies are mapped
 * to Defect with AutoMapper, and attachments are written through IFileService before their path is
 * recorded through IDefectService.
 */
using AutoMapper;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers;
using Backend.Models.DefectDTO;
using Backend.Models;
using Backend.Services;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    /// <summary>
    /// The {version:apiVersion} segment is matched against the 1.0 declared below; projectName is
    /// not in the template, so [ApiController] binds it and other simple parameters from the query
    /// string.
    /// </summary>
    [Route("api/v{version:apiVersion}/defect")]
    [ApiController]
    [ApiVersion("1.0")]
    public class DefectController : ControllerBase
    {
        private readonly IFileService _fileService;
        private readonly IDefectService _defectService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Handed to PaginationHelper by every paged action to build page links.
        /// </summary>
        private readonly IUriService uriService;
        private readonly IWebHostEnvironment _webHostEnvironment;

        /// <summary>
        /// All five dependencies come from dependency injection and are kept for the controller's
        /// lifetime, which is one request.
        /// </summary>
        public DefectController(IDefectService defectInfoService, IMapper mapper, IUriService uriService, IFileService fileService, IWebHostEnvironment webHostEnvironment)
        {
            _defectService = defectInfoService;
            _mapper = mapper;
            this.uriService = uriService;
            _fileService = fileService;
            _webHostEnvironment = webHostEnvironment;
        }

        [HttpGet]
        [SwaggerOperation(Summary = "결함 리스트 조건별 조회(페이징)", Description = "결함 리스트 조건별 조회")]
        public async Task<IActionResult> GetDefectAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] DefectSearchCriteria searchCriteria)
        {
            // Thrown rather than returned, so the response for a missing project name depends on
            // whatever handles BadRequestException; every action in this controller starts with
            // this same check.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // HttpContext.Items lives only for the current request, so the project name must be
            // set again on each call before any service work runs.
            HttpContext.Items["projectName"] = projectName;

            string? route = Request.Path.Value;

            // The page query and PaginationHelper both receive this rebuilt filter, so they agree
            // on page number and size.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // The page and the total come from two separate queries with the same criteria; with
            // 45 matches and a page size of 10, model holds up to 10 rows while totalRecords is
            // 45.
            var model = await _defectService.GetAllAsync(validFilter, searchCriteria);
            var totalRecords = await _defectService.GetCountAsync(searchCriteria);

            // The request path is the base for the page links in the wrapped response.
            var pagedReponse = PaginationHelper.CreatePagedReponse(model, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// Same flow as GetDefectAll, but both the page and the total come from the related-defect
        /// queries.
        /// </summary>
        [HttpGet("related-defect-list")]
        [SwaggerOperation(Summary = "연관 결함 리스트 조건별 조회(페이징)", Description = "연관 결함 리스트 조건별 조회")]
        public async Task<IActionResult> GetRelatedDefectList(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] DefectSearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            string? route = Request.Path.Value;

            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var model = await _defectService.GetRelatedDefectList(validFilter, searchCriteria);
            var totalRecords = await _defectService.GetRelatedDefectListCountAsync(searchCriteria);

            var pagedReponse = PaginationHelper.CreatePagedReponse(model, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }

        /// <summary>
        /// testType defaults to "단위부하" when omitted; openType is passed to the service as given.
        /// </summary>
        [HttpGet("{id}")]
        [SwaggerOperation(Summary = "결함 ID별 결함 정보 조회", Description = "결함 ID별 결함 정보 조회")]
        public async Task<IActionResult> GetDefectById(string projectName, string id, string openType, string testType = "단위부하")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Unlike the projectName check, an empty id returns a 400 result directly instead of
            // throwing.
            if (string.IsNullOrEmpty(id.ToString()))
            {
                return BadRequest(new { Message = "프로젝트명, id, testType 입력 후 다시 시도하시기 바랍니다." });
            }

            var model = await _defectService.GetByIdAsync(id, testType, openType);
            return Ok(model);
        }

        /// <summary>
        /// The caller must hold one of the listed roles; otherwise authorization rejects the
        /// request before this method runs.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Summary = "결함 생성", Description = "결함 생성")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddAync(string projectName, [FromBody] EditDefect model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Checked after projectName, so a missing project name is reported first even when the
            // body is also invalid.
            if (model == null || !this.ModelState.IsValid)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var defect = _mapper.Map<Defect>(model);

            await _defectService.AddAsync(defect);

            // Success returns 204 with no body, so the caller gets nothing back about the created
            // defect.
            return NoContent();
        }

        /// <summary>
        /// Requires the same roles as attachment upload and deletion, which adds 개발자 to the roles
        /// allowed to create.
        /// </summary>
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "결함 정보 저장", Description = "id : SINBLE_SCENARIO_TEST_ID/COMPOUND_TEST_ID/SCALABILITY_TEST_ID")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> SaveDefect(string projectName, string id, string testType, [FromBody] EditDefect model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // Only a null body is rejected here; unlike AddAync, ModelState is not consulted.
            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var defect = _mapper.Map<Defect>(model);

            // UpdateAsync receives only the mapped entity.
            await _defectService.UpdateAsync(defect);

            return NoContent();
        }

        /// <summary>
        /// formFile is bound from the multipart form, and the remaining simple parameters come from
        /// the query string.
        /// </summary>
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string creator, IFormFile formFile)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // A null file and a zero-byte upload are both rejected before anything is written.
            if (formFile == null || formFile.Length <= 0)
            {
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
            }

            // The file is saved before the record is written, so if SaveFileAsync throws, no
            // attachment row is created.
            await _fileService.SaveFileAsync(formFile, "attachment");

            // This path is built here rather than returned by SaveFileAsync, so it must match
            // where that method actually writes the file; it ends in the client-supplied file
            // name.
            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);

            // Links the stored path to defect id and the creator value from the query.
            await _defectService.SaveAttachmentAsync(id, creator, fileName);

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

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            string? route = Request.Path.Value;
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // The page and its total come from two queries on the same defect id.
            var model = await _defectService.GetAttachmentListAsync(validFilter, id);

            var totalRecords = await _defectService.GetAttachmentCountAsync(id);

            var pagedReponse = PaginationHelper.CreatePagedReponse(model, validFilter, totalRecords, uriService, route);

            // 404 only when PaginationHelper returns null; an empty page is still returned with
            // 200.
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

            // attachmentId comes from the route segment.
            if (string.IsNullOrEmpty(attachmentId.ToString()))
                throw new BadRequestException("첨부파일 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            await _defectService.DeleteAttachmentAsync(attachmentId);

            return NoContent();
        }

        /// <summary>
        /// No role is required to download, unlike upload and deletion.
        /// </summary>
        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentid.ToString()))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // The service returns the stored path; only its final file name is used below.
            var filePath = await _defectService.GetBinaryFileAsync(attachmentid);
            FileInfo fi = new FileInfo(filePath);
            var fileName = fi.Name;

            // The attachment root is normalized to an absolute path; a null WebRootPath falls back
            // to an empty string, which makes the root relative to the current directory.
            var attachmentRoot = Path.GetFullPath(Path.Combine(_webHostEnvironment.WebRootPath ?? string.Empty, "download", "attachment"));
            // projectName is joined in as a directory, and GetFullPath resolves any "." or ".."
            // segments before the prefix test below.
            var requestedPath = Path.GetFullPath(Path.Combine(attachmentRoot, projectName, fileName));
            // The resolved path must lie strictly inside the root, compared ordinally; with root
            // /app/wwwroot/download/attachment, projectName "demo" gives
            // /app/wwwroot/download/attachment/demo/x.png and passes, while "../x" resolves to
            // /app/wwwroot/download/x/x.png and fails. Appending the separator stops a sibling
            // such as attachment2 from matching by prefix.
            if (!requestedPath.StartsWith(attachmentRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new BadRequestException("프로젝트 정보가 올바르지 않습니다.");
            }

            // The "~/" virtual path is resolved against the web root, the content type is always
            // image/png, and fileName is offered to the client as the download name.
            return File("~/download/attachment/" + projectName + "/" + fileName, "image/png", fileName);
        }

        [HttpGet("defectcount")]
        [SwaggerOperation(Summary = "결함 건수 조회", Description = "결함 건수 조회")]
        public async Task<IActionResult> GetDefectCount(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // Any testType containing "부하", such as the default "단위부하" of GetDefectById, becomes
            // "성능테스트"; every other value becomes "운영준비테스트".
            testType = testType.Contains("부하") ? "성능테스트" : "운영준비테스트";
            var count = await _defectService.GetDefectCountAsync(id, testType);
            return Ok(count);
        }

        [HttpGet("newdefectid")]
        [SwaggerOperation(Summary = "신규 결함번호 조회", Description = "신규 결함번호 조회")]
        public async Task<IActionResult> GetNewDefectId(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // Same mapping as GetDefectCount, so both endpoints look up the same test category for
            // a given input.
            testType = testType.Contains("부하") ? "성능테스트" : "운영준비테스트";
            var result = await _defectService.GetNewDefectIdAsync(id, testType);
            return Ok(result);
        }

        [HttpGet("existingdefectid")]
        [SwaggerOperation(Summary = "기존 결함번호 조회", Description = "기존 결함번호 조회")]
        public async Task<IActionResult> GetExistingDefectId(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // Same mapping again, so the new and existing defect-number lookups use matching
            // categories.
            testType = testType.Contains("부하") ? "성능테스트" : "운영준비테스트";
            var result = await _defectService.GetExistingDefectIdAsync(id, testType);
            return Ok(result);
        }

        [SwaggerOperation(Summary = "테스트유형 구하기", Description = "테스트유형 구하기")]
        [HttpGet("test-type")]
        public async Task<ActionResult> GetTestType(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // No argument narrows the list here; the project name is available to later code only
            // through HttpContext.Items.
            List<string> TestTypeList = await _defectService.GetTestTypeAsync();

            return Ok(TestTypeList);
        }
    }
}
