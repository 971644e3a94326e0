/*
 * Exposes versioned HTTP endpoints for operational readiness test cases, their test cycles,
 * history, related defects and file attachments, passing each request on to
 * IOperationalReadinessTestService. Every action first checks projectName and stores it in
 * HttpContext.Items, so later code in the same request can read the project. List endpoints share
 * one pattern: they rebuild the PaginationFilter, fetch one page and a separate total count, then
 * wrap both with PaginationHelper using the request path and IUriService. Attachment upload saves
 * the file through IFileService, then records a path under the web root. Attachment download
 * rebuilds a virtual path from the stored file name.
 */
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.OperationalReadinessTestDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers;

/// <summary>
/// The version segment is filled from ApiVersion, so with 1.0 every action sits under
/// api/v1/operationalreadinesstest.
/// </summary>
[Route("api/v{version:apiVersion}/operationalreadinesstest")]
[ApiController]
[ApiVersion("1.0")]
public class OperationalReadinessTestController : ControllerBase
{
    /// <summary>
    /// These services are injected once per controller instance. uriService is used only by
    /// PaginationHelper for paged responses, and _webHostEnvironment only to read WebRootPath when
    /// an attachment path is built.
    /// </summary>
    private readonly IFileService _fileService;
    private readonly IOperationalReadinessTestService _operationalReadinessTestService;
    /// <summary>
    /// Converts between the edit and list DTOs and the OperationalReadinessTest entity. The mapping
    /// profiles themselves are configured elsewhere.
    /// </summary>
    private readonly IMapper _mapper;
    private readonly IUriService uriService;
    private readonly IWebHostEnvironment _webHostEnvironment;

    public OperationalReadinessTestController(IMapper mapper, IUriService uriService, IFileService fileService, IWebHostEnvironment webHostEnvironment, IOperationalReadinessTestService operationalReadinessTestService)
    {
        _mapper = mapper;
        this.uriService = uriService;
        _fileService = fileService;
        _webHostEnvironment = webHostEnvironment;
        _operationalReadinessTestService = operationalReadinessTestService;
    }

    /// <summary>
    /// Only id is in the route template, so projectName, startDate and endDate bind from the query
    /// string. The dates stay as raw strings and are not parsed here.
    /// </summary>
    [HttpGet("test-trend/{id}")]
    [SwaggerOperation(Summary = "운영준비테스트 트랜드 현황", Description = "운영준비테스트 트랜드 현황")]

    public async Task<IActionResult> GetOperationalReadinessTestHistoryTrend(string projectName, string id, string startDate
        , string endDate)
    {
        // Each action opens with this guard, and it throws before HttpContext.Items is written or
        // the service is called. A missing or empty projectName therefore never reaches the data
        // layer.
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // HttpContext.Items lives for this request only, so the value must be set again on every
        // call. It is set before any service call so that it is already there when the service
        // runs.
        HttpContext.Items["projectName"] = projectName;

        if (string.IsNullOrEmpty(id))
            throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
        // Any date format checks are left to the service. An empty startDate or endDate is passed
        // through as it is.
        var model = await _operationalReadinessTestService.GetTestHistoryTrendAsync(id, startDate, endDate);
        return Ok(model);
    }

    /// <summary>
    /// Same inputs and checks as the trend endpoint, but it asks the service for ratios instead of
    /// a trend series.
    /// </summary>
    [HttpGet("test-ratio/{id}")]
    [SwaggerOperation(Summary = "운영준비테스트 트랜드비율 현황", Description = "운영준비테스트 트랜드비율 현황")]

    public async Task<IActionResult> GetOperationalReadinessTestHistoryRatio(string projectName, string id, string startDate
        , string endDate)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;


        if (string.IsNullOrEmpty(id))
            throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
        var model = await _operationalReadinessTestService.GetTestHistoryRatioAsync(id, startDate, endDate);
        return Ok(model);
    }

    [SwaggerOperation(Summary = "운영준비테스트 리스트 조건별 조회(페이징)", Description = "업무구분/우선순위/화면ID/서비스ID/설계자/개발자 조건별 조회")]
    [HttpGet]
    public async Task<IActionResult> GetOperationalReadinessTestAll(string projectName
        , [FromQuery] PaginationFilter paginationFilter, [FromQuery] OperationalReadinessTestSearchCriteria searchCritearia)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        var route = Request.Path.Value;
        // The filter is rebuilt through its two-argument constructor, so whatever that constructor
        // does to page number and size applies before the values reach the service and the paging
        // helper.
        var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
        // The page query and the count query receive the same criteria. The count does not take
        // the filter, so it covers every match. For example, 45 matches with page size 10 give 10
        // rows here and totalRecords of 45.
        var scenarioTests = await _operationalReadinessTestService.GetAllAsync(validFilter, searchCritearia);
        var model = _mapper.Map<List<OperationalReadinessTestList>>(scenarioTests);
        int totalRecords = await _operationalReadinessTestService.GetCountAsync(searchCritearia);

        // The helper receives the mapped rows, the filter, the total and the request path, which
        // together are the inputs for a paged wrapper that uriService can attach page addresses
        // to.
        var pagedReponse = PaginationHelper.CreatePagedReponse<OperationalReadinessTestList>(model, validFilter, totalRecords, uriService, route);
        return Ok(pagedReponse);
    }

    [SwaggerOperation(Summary = "테스터별 테스트시나리오리스트 조회", Description = "테스트집합 폴더 정보 제공")]

    [HttpGet("testscenariolist")]
    public async Task<ActionResult> GetOperationalReadinessListByTester(string projectName
        , string? testTool = "MANUAL", string? automation = "N", string? tester = null)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        // The service takes tester first, then testTool, then automation, which is not the order
        // of this action's parameters.
        var model = await _operationalReadinessTestService.GetOperationalReadinessListByTesterAsync(tester, testTool, automation);
        return Ok(model);
    }

    [SwaggerOperation(Summary = "연관 결함 리스트 조회", Description = "연관 결함 리스트조회")]
    [HttpGet("tuninglist/{id}")]
    public async Task<ActionResult> GetOperationalReadinessTestRelatedDefectListById(string projectName, string id)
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
        var modelList = await _operationalReadinessTestService.GetRelatedDefectListByIdAsync(id);

        return Ok(modelList);
    }

    [SwaggerOperation(Summary = "ID별 서비스 정보 조회", Description = "ID별 서비스 정보 조회")]
    [HttpGet("{id}")]
    public async Task<ActionResult> GetOperationalReadinessTestById(string projectName, string id)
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

        var model = await _operationalReadinessTestService.GetByIdAsync(id);
        return Ok(model);
    }


    [SwaggerOperation(Summary = "테스트케이스 중복체크", Description = "테스트케이스 중복 체크")]
    [HttpGet("dupcheck")]
    public async Task<ActionResult> GetOperationalReadinessTestCaseCount(string projectName, string testCase)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        if (string.IsNullOrEmpty(testCase))
        {
            throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        // Counts how many stored cases already use this test case value, so a caller can check for
        // a duplicate before creating one.
        var count = await _operationalReadinessTestService.GetTestCaseCountAsync(testCase);

        // The count is turned into a string, so the body is text such as "0" or "3" rather than a
        // JSON number.
        return Ok(count.ToString());
    }

    [SwaggerOperation(Summary = "결함 등록 여부 체크", Description = "결함 등록 여부 체크")]
    [HttpGet("defectCheck")]
    public async Task<ActionResult> GetOperationalReadinessTestDefectCount(string projectName, string id)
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
        // Checks by test case id whether defects are registered against it. Like dupcheck, it
        // returns the count as text.
        var count = await _operationalReadinessTestService.GetOperationalReadinessTestDefectCountAsync(id);

        return Ok(count.ToString());
    }

    [SwaggerOperation(Summary = "테스트유형 구하기", Description = "테스트유형 구하기")]
    [HttpGet("test-type")]
    public async Task<ActionResult> GetOperationalReadinessTestType(string projectName)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        // Takes no argument besides the project already stored in HttpContext.Items.
        var list = await _operationalReadinessTestService.GetOperationalReadinessTestTypeAsync();

        return Ok(list);
    }

    [SwaggerOperation(Summary = "최대 차수 구하기", Description = "최대 차수 구하기")]
    [HttpGet("maxcycle")]
    public async Task<ActionResult> GetMaxCycle(string projectName, string testType)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        // testType is not checked here, so null or empty goes to the service unchanged.
        var count = await _operationalReadinessTestService.GetMaxCycleAsync(testType);

        return Ok(count);
    }

    [HttpPost]
    [SwaggerOperation( Summary = "운영준비테스트케이스 생성", Description = "운영준비테스트 모델 정보를 기준으로 테스트케이스 생성")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> AddOperationalReadinessTest(string projectName, [FromBody] EditOperationalReadinessTest model)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        // The null check covers a request with no body at all. ModelState also holds the binding
        // and validation errors for the DTO.
        if (model == null || !ModelState.IsValid)
        {
            throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        var ort = _mapper.Map<OperationalReadinessTest>(model);

        // Responds 204 with no body, so the caller does not receive the stored record back.
        await _operationalReadinessTestService.AddAsync(ort);

        return NoContent();
    }

    [HttpPut("{id}")]
    [SwaggerOperation(Summary = "운영준비테스트케이스 업데이트", Description = "운영준비테스트 모델 정보를 기준으로 업데이트")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> SaveOperationalReadinessTest(string projectName, string id, string creator, [FromBody] EditOperationalReadinessTest model)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        if (model == null || !ModelState.IsValid)
        {
            throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // The route id is only checked for emptiness. The entity passed to SaveAsync comes
        // entirely from mapping the body.
        if (string.IsNullOrEmpty(id))
        {
            throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // Within this action, any exception from mapping or SaveAsync becomes a 500 whose body
        // includes the exception message. The other actions let exceptions propagate.
        try
        {


            var scenarioTest = _mapper.Map<OperationalReadinessTest>(model);
            await _operationalReadinessTestService.SaveAsync(scenarioTest);

            return NoContent();
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server " + ex.Message);
        }
    }

    [HttpDelete("{id}")]
    [SwaggerOperation( Summary = "운영준비테스트케이스 삭제", Description = "운영준비테스트케이스 PK 기준 운영준비테스트케이스 삭제")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> DeleteOperationalReadinessTest(string projectName, string id)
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

        // Runs only for users in the roles named above, after projectName has been stored.
        await _operationalReadinessTestService.DeleteAsync(id);
        return NoContent();
    }

    [HttpPost("cycles")]
    [SwaggerOperation( Summary = "차수 추가", Description = "testType:단위테스트/결합테스트/통합테스트/인수테스트")]
    [Authorize(Roles = "관리자")]
    public async Task<IActionResult> AddOperationalReadinessTestCycle(string projectName, string testType)
    {
        // Unlike most guards here, this one returns a 400 directly with a Response<string> body
        // instead of throwing BadRequestException.
        if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(testType))
        {
            return BadRequest(new Response<string>("프로젝트 정보,테스트 유형 입력 후 다시 시도하시기 바랍니다."));
        }

        HttpContext.Items["projectName"] = projectName;

        if (string.IsNullOrEmpty(testType))
        {
            throw new BadRequestException("테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // Adds a new cycle for the given test type. Numbering of the new cycle is left to the
        // service.
        await _operationalReadinessTestService.AddCycleAsync(testType);
        return NoContent();
    }

    [HttpDelete("cycles")]
    [SwaggerOperation( Summary = "차수 삭제", Description = "testType:단위테스트/결합테스트/통합테스트/인수테스트, Cycle : 2이상")]
    [Authorize(Roles = "관리자")]
    public async Task<IActionResult> DeleteOperationalReadinessTestCycle(string projectName, string testType, string cycle = "2")
    {
        if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(testType))
        {
            throw new BadRequestException("테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // int.Parse is run on the raw text, so "1" is rejected by the check below while "2" and
        // above pass. A non-numeric value such as "x" makes int.Parse throw FormatException
        // instead of BadRequestException.
        if (int.Parse(cycle) < 2)
        {
            throw new BadRequestException("차수는 2보다 커야 합니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        await _operationalReadinessTestService.DeleteCycleAsync(testType, cycle);
        return NoContent();
    }


    [HttpGet("test-history/{id}")]
    [SwaggerOperation(Summary = "운영준비테스트 이력 현황", Description = "운영준비테스트 이력 현황")]

    public async Task<IActionResult> GetOperationalReadinessTestHistorySummary(string projectName, [FromQuery] PaginationFilter paginationFilter, string id)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // Here id is checked before projectName is stored, and a missing id gets a direct 400
        // response instead of a thrown exception.
        if (string.IsNullOrEmpty(id))
        {
            return BadRequest(new Response<string>("프로젝트명, 운영준비테스트ID 입력 후 다시 시도하시기 바랍니다."));
        }

        HttpContext.Items["projectName"] = projectName;

        var route = Request.Path.Value;
        var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
        // Follows the same paging pattern as the list endpoint: this call fetches the history page
        // for one id and the next one counts all history rows for it.
        var models = await _operationalReadinessTestService.GetOperationalReadinessTestHistorySummaryAsync(validFilter, id);
        int totalRecords = await _operationalReadinessTestService.GetOperationalReadinessTestHistoryCountAsync(id);

        var pagedReponse = PaginationHelper.CreatePagedReponse<OperationalReadinessTestHistory>(models, validFilter, totalRecords, uriService, route);
        return Ok(pagedReponse);
    }

    [HttpGet("cycle-history")]
    [SwaggerOperation(Summary = "운영준비테스트 차수 이력 현황", Description = "운영준비테스트 차수 이력 현황")]
    public async Task<IActionResult> GettOperationalReadinessTestCycleHistory(string projectName, string testCase)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // The test case value selects the cycle history. Its guard comes before projectName is
        // stored.
        if (string.IsNullOrEmpty(testCase))
            throw new BadRequestException("테스트케이스 정보를 입력 한 후 다시 시도하시기 바랍니다.");

        HttpContext.Items["projectName"] = projectName;

        var model = await _operationalReadinessTestService.GetOperationalReadinessTestCycleHistoryAsync(testCase);
        return Ok(model);
    }

    [HttpPut("teststatus")]
    [SwaggerOperation(Summary = "테스트상태 업데이트", Description = "결함 종료 후 테스트 상태 업데이트")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> SaveOperationalReadinessTestStatus(string projectName, string id, string testType)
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
        // testType is passed through unchecked, and the service decides the new status for the
        // given id.
        await _operationalReadinessTestService.UpdateTestStatusAsync(id, testType);

        return NoContent();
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

        if (string.IsNullOrEmpty(id))
            throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

        // A missing upload or a zero-byte file is rejected before anything is written.
        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
        }

        // The file is handed to IFileService with "attachment" as its target name. Where it lands
        // is decided by that service.
        await _fileService.SaveFileAsync(formFile, "attachment");

        // Path.GetFileName drops any directory part of the client's name, e.g. "docs/report.png"
        // becomes "report.png". IsPathSegment then rejects what remains if it is empty, a dot name
        // or still holds separators.
        var uploadFileName = Path.GetFileName(formFile.FileName);
        if (!IsPathSegment(uploadFileName))
        {
            throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
        }

        // The recorded path is built from the web root and the cleaned name, e.g.
        // <webroot>/download/attachment/report.png. This stored value is what GetBinaryFile later
        // reads back.
        var filePath = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", uploadFileName);
        await _operationalReadinessTestService.SaveAttachmentAsync(id, creator, filePath);

        return NoContent();
    }

    [HttpGet("attachments")]
    [SwaggerOperation(Summary = "첨부 파일 리스트 조회", Description = "첨부 파일 조회")]
    public async Task<IActionResult> GetAttachementList(string projectName, string id, [FromQuery] PaginationFilter paginationFilter)
    {
        if (string.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        if (string.IsNullOrEmpty(id))
            throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        var route = Request.Path.Value;
        var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
        var model = await _operationalReadinessTestService.GetAttachmentListAsync(validFilter, id);
        // The page of attachments and the full count for the id are fetched separately, as in the
        // other paged actions.
        int totalRecords = await _operationalReadinessTestService.GetAttachmentCountAsync(id);

        var pagedReponse = PaginationHelper.CreatePagedReponse<Attachment>(model, validFilter, totalRecords, uriService, route);
        // 404 is returned only if the helper produces null. An id with no attachments still gets
        // an Ok response.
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

        if (string.IsNullOrEmpty(attachmentId.ToString()))
            throw new BadRequestException("첨부파일 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

        await _operationalReadinessTestService.DeleteAttachmentAsync(attachmentId);
        return NoContent();
    }

    [HttpGet("attachment/{attachmentid}")]
    [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
    public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
    {
        // projectName is checked with IsPathSegment here because it goes straight into the file
        // path below, and a value such as ".." or "a/b" would otherwise change the folder that is
        // read.
        if (string.IsNullOrEmpty(projectName) || !IsPathSegment(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        HttpContext.Items["projectName"] = projectName;

        if (string.IsNullOrEmpty(attachmentid.ToString()))
            throw new BadRequestException("첨부파일 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");


        // The service returns the stored path for the attachment id.
        var filePath = await _operationalReadinessTestService.GetBinaryFileAsync(attachmentid);
        // FileInfo is used only to take the last path segment, e.g.
        // ".../download/attachment/report.png" gives "report.png".
        var fi = new FileInfo(filePath);

        var fileName = fi.Name;
        // The "~/" path is served from under the web root as
        // download/attachment/{projectName}/{fileName}. It is sent as image/png with fileName as
        // the download name.
        return File($"~/download/attachment/{projectName}/{fileName}", "image/png", fileName);
    }

    /// <summary>
    /// Returns true only for a single, non-empty file name that is not "." or "..". It rejects any
    /// character from Path.GetInvalidFileNameChars and both slash kinds. The explicit slash check
    /// keeps backslash out even on platforms whose invalid-character list omits it, so "a.png"
    /// passes while "../x" and "a\\b" fail.
    /// </summary>
    private static bool IsPathSegment(string name)
    {
        return !string.IsNullOrEmpty(name)
            && name != "." && name != ".."
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name.IndexOfAny(new[] { '/', '\\' }) < 0;
    }
}
