/*
 * An ASP.NET Core API controller serving performance-test endpoints under a versioned route. It
 * covers test records and their related defects, workload settings and calculation, JMeter runtime
 * settings, web log upload and statistics, and attachments. Every action first rejects an empty
 * projectName and stores it in HttpContext.Items under "projectName" before calling ITestService
 * or IFileService. The create and update actions also store fullName the same way. Validation
 * failures are thrown as BadRequestException, except a null body in UpdatePerfTest, which returns
 * a plain 400. Paged endpoints run a page query and a separate count query, then combine them
 * through PaginationHelper using the request path and IUriService.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.TestDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    /// <summary>
    /// 테스트 Controller
    /// </summary>
    [Route("api/v{version:apiVersion}/perftest")]
    [ApiController]
    [ApiVersionAttribute("1.0")]
    public class TestController : ControllerBase
    {
        /// <summary>
        /// Test, defect, workload, JMeter and web log operations; every data call in this
        /// controller goes through it except the attachment ones.
        /// </summary>
        private readonly ITestService _testService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Handles attachment storage, listing, deletion and lookup, and writes uploaded files into
        /// subfolders named by its second argument.
        /// </summary>
        private readonly IFileService _fileService;
        /// <summary>
        /// Supplies WebRootPath, which the upload actions use to rebuild the on-disk location of
        /// files saved by _fileService.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Passed to PaginationHelper so paged responses can build page URIs from the request
        /// route.
        /// </summary>
        private readonly IUriService uriService;

        /// <summary>
        /// All five dependencies come from dependency injection; the controller keeps no other
        /// state, so each request works only through these services and HttpContext.
        /// </summary>
        public TestController(ITestService testService, IMapper mapper, IFileService fileService, IWebHostEnvironment webHostEnvironment, IUriService uriService)
        {
            _testService = testService;
            _mapper = mapper;
            _fileService = fileService;
            _webHostEnvironment = webHostEnvironment;
            this.uriService = uriService;
        }

        /// <summary>
        /// 테스트 리스트를 구해오는 메소드
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="paginationFilter"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        [SwaggerOperation(Summary = "테스트 리스트 조건별 조회(페이징)", Description = "업무구분/우선순위/화면ID/기능명/사용유무/SST_Only별 조회")]
        [HttpGet]
        public async Task<IActionResult> GetPerfTestByAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] TestSearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // The controller never reads this value back; it is set before any service call so it
            // sits in the request's item bag for the rest of that request.
            HttpContext.Items["projectName"] = projectName;
            var route = Request.Path.Value;
            // Rebuilds the filter from only the page number and size, so any other properties
            // bound from the query are dropped.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var modelList = await _testService.GetAllAsync(validFilter, searchCriteria);
            // The count uses the same search criteria but no paging, so it gives the total across
            // all pages rather than the size of modelList.
            var totalRecords = await _testService.GetCountAsync(searchCriteria);

            // The count arrives as a string and is parsed with int.Parse, so a non-numeric or
            // out-of-range value throws FormatException or OverflowException here instead of
            // producing a response.
            var pagedReponse = PaginationHelper.CreatePagedReponse<TestList>(modelList, validFilter, int.Parse(totalRecords), uriService, route);
            return Ok(pagedReponse);
        }

        /// <summary>
        /// 테스트 ID로 연관된 결함 리스트 조회를 처리합니다.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SwaggerOperation(Summary = "연관 결함 리스트 조회", Description = "연관 결함 리스트조회")]
        [HttpGet("defectlist/{id}")]
        public async Task<ActionResult> GetPerfTestRelatedDefectListById(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // The related defect list is returned unchanged, with no mapping or paging.
            var modelList = await _testService.GetRelatedDefectListByIdAsync(id);

            return Ok(modelList);
        }

        /// <summary>
        /// 테스트 ID로 연관된 결함을 체크한다.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SwaggerOperation(Summary = "결함 등록 여부 체크", Description = "결함 등록 여부 체크")]
        [HttpGet("defectCheck/{id}")]
        public async Task<ActionResult> GetPerfTestDefectCount(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // Returns the raw count from the service; callers decide whether a defect already
            // exists.
            var count = await _testService.GetPerfTestDefectCountAsync(id);

            return Ok(count);
        }

        /// <summary>
        /// ID별 테스트 정보를 조회합니다.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SwaggerOperation(Summary = "ID별 테스트 정보 조회", Description = "ID별 테스트 정보 조회")]
        [HttpGet("{id}")]
        public async Task<ActionResult> GetPerfTestById(string projectName, string id)
        {
            // Literal routes such as "dupcheck", "workloadsetting" and "testid" take precedence
            // over this "{id}" template in ASP.NET Core routing, so those paths never reach this
            // action.
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id.ToString()))
                throw new BadRequestException("결함 ID를 입력 한 후 다시 시도하시기 바랍니다.");

            var test = await _testService.GetByIdAsync(id);
            // The stored Test is mapped to EditTest, the same shape AddPerfTest and UpdatePerfTest
            // accept, so a client can edit the result and send it back.
            var model = _mapper.Map<EditTest>(test);

            return Ok(model);
        }


        /// <summary>
        /// 테스트케이스명 중복체크를 시도합니다.
        /// </summary>
        /// <param name="testcase"></param>
        /// <returns></returns>
        [SwaggerOperation(Summary = "테스트케이스명 중복체크", Description = "테스트케이스명 중복 체크")]
        [HttpGet("dupcheck")]
        public async Task<ActionResult> GetPerfTestCaseCount(string projectName, string testcase)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testcase))
                throw new BadRequestException("테스트케이스명을 입력 한 후 다시 시도하시기 바랍니다.");

            // The caller treats a count above zero as a duplicate test case name; this endpoint
            // only reports the number.
            var count = await _testService.GetTestCaseCountAsync(testcase);

            return Ok(count);
        }


        /// <summary>
        /// 테스트를 추가합니다.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SwaggerOperation(Summary = "테스트 생성", Description = "테스트 모델 정보를 기준으로 테스트 생성")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddPerfTest(string projectName, string fullName, [FromBody] EditTest model)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;
            // fullName is not validated and may be null when it is missing from the query.
            HttpContext.Items["fullName"] = fullName;

            if (model == null)
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // The request model is mapped to the Test entity before saving; the body carries no id
            // here.
            Test test = _mapper.Map<Test>(model);
            
            // The three leading arguments are fixed literals for every call from this endpoint, so
            // the body cannot change them.
            await _testService.AddAsync("0", "1", "DEFAULT", test);

            return NoContent();
        }

        /// <summary>
        /// 테스트 모델 정보를 기준으로 업데이트
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "테스트 정보 업데이트", Description = "테스트 모델 정보를 기준으로 업데이트")]
        public async Task<IActionResult> UpdatePerfTest(string projectName, string id, string fullName, [FromBody] EditTest model)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;
            HttpContext.Items["fullName"] = fullName;

            if (string.IsNullOrEmpty(id.ToString()))
                throw new BadRequestException("테스트ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // Unlike the other actions, a missing body gives an empty 400 response instead of a
            // thrown BadRequestException with a message.
            if (model == null)
                return BadRequest();

            Test test = _mapper.Map<Test>(model);
            // Set after mapping, so the route id always wins over anything the mapping wrote to
            // Id.
            test.Id = id;
            
            // The same id is also passed separately, together with the fixed "DEFAULT" literal.
            await _testService.UpdateAsync(id, "DEFAULT", test);

            return NoContent();
        }

        /// <summary>
        /// 테스트ID를 삭제합니다.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "테스트 정보 삭제", Description = "테스트 정보 삭제")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> DeletePerfTest(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("테스트ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // No existence check happens here; what a missing id does depends entirely on
            // DeleteAsync.
            await _testService.DeleteAsync(id);

            return NoContent();
        }

        /// <summary>
        /// 워크로드 정보를 조회합니다.
        /// </summary>
        /// <returns></returns>
        [HttpGet("workloadsetting")]
        [SwaggerOperation(Summary = "워크로드 정보 조회", Description = "워크로드 정보 조회")]
        public async Task<IActionResult> GetWorkload(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // Takes no arguments beyond the project stored in HttpContext.Items.
            return Ok(await _testService.GetWorkloadAsync());
        }


        /// <summary>
        /// Jmeter에러모드를 조회한다.
        /// </summary>
        /// <returns></returns>
        [HttpGet("errormode")]
        [SwaggerOperation(Summary = "JMeter 에러모드 조회", Description = "JMeter 에러모드 조회")]
        public async Task<IActionResult> GetErrorMode(string projectName, int id, string testcase)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // id is a non-nullable int, so it binds to 0 when absent from the query; neither id
            // nor testcase is checked. The service result is passed straight to Ok.
            return Ok(_testService.GetErrorMode(id, testcase));
        }

        /// <summary>
        /// 워크로드를 계산합니다.
        /// </summary>
        /// <returns></returns>
        [HttpGet("workload-calculation")]
        [SwaggerOperation(Summary = "워크로드 계산", Description = "개별 업무 워크로드 계산")]
        public async Task<IActionResult> CalculateWorkload(string projectName, string type, string asIsTph, string sstRate = "200", string ctRate = "100", string stRate = "200", string etRate = "100")
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // Only asIsTph is required. type is passed through even when empty.
            if (string.IsNullOrEmpty(asIsTph))
                throw new BadRequestException("ASIS TPS 입력 후 다시 시도하시기 바랍니다.");

            // The rates stay strings and are not parsed here. When omitted, sstRate and stRate
            // default to "200", and ctRate and etRate default to "100".
            return Ok(await _testService.CalculateWorkloadAsync(type, asIsTph, sstRate, ctRate, stRate, etRate));
        }


        /// <summary>
        /// 워크로드를 업데이트합니다.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("workload")]
        [SwaggerOperation(Summary = "워크로드 업데이트", Description = "워크로드 업데이트")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveWorkload(string projectName, [FromBody] WorkloadSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (model == null)
                throw new BadRequestException("워크로드 모델 정보 입력 후 다시 시도하시기 바랍니다.");

            // The whole WorkloadSetting body is handed to the service unchanged.
            await _testService.UpdateWorkloadAsync(model);

            return NoContent();
        }

        /// <summary>
        /// Jmeter JVM 설정을 업데이트합니다.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("jmetersetting")]
        [SwaggerOperation(Summary = "Jmeter 런타임 정보 저장", Description = "Jmeter 런타임 정보 저장")]
        [Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveRunTimeSetting(string projectName, [FromBody] JmeterRunTimeSetting model, string testId, string testcase)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (model == null)
                throw new BadRequestException("워크로드 모델 정보 입력 후 다시 시도하시기 바랍니다.");

            // testId and testcase come from the query string and are not validated, so they may be
            // null.
            await _testService.UpdateRunTimeSettingAsync(model, testId, testcase);

            return NoContent();
        }



        /// <summary>
        /// DisableRequestSizeLimit removes the server's request body size cap for this action, so
        /// large log files can be uploaded in one request.
        /// </summary>
        [HttpPost("weblog")]
        [DisableRequestSizeLimit]
        [SwaggerOperation(Summary = "웹로그 DB저장", Description = "웹로그 DB 저장")]
        public async Task<IActionResult> SaveWebLogtoDb(string projectName, IFormFile formFile, string logType, string ipAddr, string execTime, string application, string responseTime, string responseCode, string? searchFilter = null)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // The file must be non-empty, and execTime and application must be present. logType,
            // ipAddr, responseTime, responseCode and searchFilter may be empty or null.
            if (formFile == null || formFile.Length <= 0 || string.IsNullOrEmpty(execTime) || string.IsNullOrEmpty(application))
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            
            // 1. Save File
            await _fileService.SaveFileAsync(formFile, "weblog");
            // The path is rebuilt here rather than returned by SaveFileAsync, so it must agree
            // with where that call writes the "weblog" folder. For example, WebRootPath
            // "/app/wwwroot" and file "access.log" give
            // "/app/wwwroot/download/attachment/weblog/access.log".
            var fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "weblog", formFile.FileName);

            // 2. Update DB
            await _testService.UpdateWebLogtoDbAsync(fileName, logType, ipAddr, execTime, application, responseTime, responseCode, searchFilter);

            // The file is saved before the database update; if the update throws, the saved file
            // stays on disk.
            return NoContent();
        }

        /// <summary>
        /// 웹로그 통계 대쉬보드 요약 조회
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="peakDay"></param>
        /// <param name="peakHour"></param>
        /// <returns></returns>
        [HttpGet("weblog/summary")]
        [SwaggerOperation(Summary = "웹로그 통계 대쉬보드 요약 조회", Description = "성능테스트->웹로그 통계현황")]
        public async Task<IActionResult> GetWebLogSummary(string projectName, [FromQuery] PaginationFilter filter, string peakDay, string peakHour, string peakMin, string searchFilter, string detail = "N")
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            // Rebuilds the filter from page number and size only, the same way as
            // GetPerfTestByAll.
            var validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);

            // When no peak day is given, the service picks one from searchFilter. The derived
            // value is then used for both the page and the count, so the two stay consistent.
            if (string.IsNullOrEmpty(peakDay))
                peakDay = await _testService.GetPeakDayAsync(searchFilter);

            var model = await _testService.GetWebLogSummaryAsync(searchFilter, detail, validFilter, peakDay, peakHour, peakMin);
            // Here the count comes back already typed for PaginationHelper, so no parsing is
            // needed, unlike GetPerfTestByAll.
            var totalRecords = await _testService.GetWebLogSummaryCountAsync(searchFilter, detail, peakDay, peakHour, peakMin);

            var pagedReponse = PaginationHelper.CreatePagedReponse<WeblogSummary>(model, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }

        /// <summary>
        /// 웹로그 통계 대쉬보드 차트
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="peakDay"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [HttpGet("weblog/chart")]
        [SwaggerOperation(Summary = "웹로그 통계 대쉬보드 차트", Description = "성능테스트->현행시스템 분석 웹로그분석현황")]
        public async Task<IActionResult> GetWebLogChartAsync(string projectName, string peakDay, string peakHour, string peakMin, string systemName, string searchFilter, string type, string detail = "N", string queryParamDepth = "1")
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // Only projectName is checked. Every filter, including the defaults detail "N" and
            // queryParamDepth "1", is forwarded to the service as given.
            var model = await _testService.GetWebLogResultsAsync(peakDay, peakHour, peakMin, systemName, searchFilter, type, detail, queryParamDepth);

            return Ok(model);
        }

        /// <summary>
        /// 첨부파일 저장
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="id"></param>
        /// <param name="creator"></param>
        /// <param name="formFile"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string creator, IFormFile formFile, string fileName)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            // The id groups the attachment with its owner record; the file itself is required to
            // be non-empty on the next check.
            if (string.IsNullOrEmpty(id))
                throw new BadRequestException("결함ID 후 다시 시도하시기 바랍니다.");

            if (formFile == null || formFile.Length <= 0)
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");

            // The file is written under the "attachment" folder. The stored path is built from
            // formFile.FileName, while the separate fileName argument is passed on only as a value
            // to record.
            await _fileService.SaveFileAsync(formFile, "attachment");
            // For example, WebRootPath "/app/wwwroot" and upload "shot.png" give
            // "/app/wwwroot/download/attachment/attachment/shot.png".
            var realfilePath = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);

            // The fixed "1" literal is also used by the list and delete calls below, so these
            // endpoints all address the same attachment group.
            await _fileService.SaveAttachmentAsync(id, "1", creator, realfilePath, fileName);
            return NoContent();
        }

        /// <summary>
        /// 첨부파일 리스트 조회
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="id"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        [HttpGet("attachments")]
        [SwaggerOperation(Summary = "첨부 파일 리스트 조회", Description = "첨부 파일 조회")]
        public async Task<IActionResult> GetAttachementList(string projectName, string id, string fileType)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(fileType))
                throw new BadRequestException("프로젝트명,테스트ID, 파일 유형 정보를 입력 후 다시 시도하시기 바랍니다.");

            var modelList = new List<Models.Attachment>();
            // The empty list created above is replaced by the service result and serves only as a
            // placeholder value.
            modelList = await _fileService.GetAttachmentListAsync(id, "1", fileType);

            return Ok(modelList);
        }




        /// <summary>
        /// 첨부파일 DB 및 파일 리스트를 삭제합니다.
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        [HttpDelete("attachment/{testId}")]
        [SwaggerOperation(Summary = "첨부 파일 삭제", Description = "첨부 파일 삭제")]
        [Authorize(Roles = "관리자, 테스터, 개발자")]
        public async Task<IActionResult> DeleteAttachment(string projectName, string testId)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId.ToString()))
                throw new BadRequestException("테스트ID를 입력 후 다시 시도하시기 바랍니다.");

            // Deletes by test id together with the same "1" literal used when saving, so every
            // attachment saved for that test under this grouping is targeted.
            await _fileService.DeleteAttachmentAsync(testId, "1");

            return NoContent();
        }

        /// <summary>
        /// 첨부파일을 조회합니다.
        /// </summary>
        /// <param name="attachmentid"></param>
        /// <returns></returns>
        [HttpGet("attachment/{attachmentid}")]
        [SwaggerOperation(Summary = "첨부 파일 가져오기", Description = "첨부 파일 가져오기")]
        public async Task<IActionResult> GetBinaryFile(string projectName, string attachmentid)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(attachmentid.ToString()))
                throw new BadRequestException("첨부파일ID를 입력 후 다시 시도하시기 바랍니다.");

            // projectName must be a single file or folder name. For example, "projA" passes, while
            // "..", "a/b" and "x\\y" are rejected.
            if (!IsSinglePathSegment(projectName))
                throw new BadRequestException("프로젝트 정보를 확인 한 후 다시 시도하시기 바랍니다.");

            // The service returns a file system path for the attachment id; this action does not
            // check that the file exists before serving it.
            var filePath = await _fileService.GetBinaryFileAsync(attachmentid);

            // FileInfo resolves a relative path against the current directory, so fi.FullName is
            // absolute, which PhysicalFile requires. fi.Name becomes the download name.
            FileInfo fi = new FileInfo(filePath);
            var fileName = fi.Name;

            // The repository writes the file back to its stored FILE_NAME path; serve it from there.
            return PhysicalFile(fi.FullName, "image/png", fileName);
        }

        /// <summary>
        /// Returns true only when the value cannot name a parent directory or cross into another
        /// directory.
        /// </summary>
        private static bool IsSinglePathSegment(string value)
        {
            // Both separators are tested explicitly because Path.GetFileName treats only the
            // platform's separators as special; the final comparison rejects anything GetFileName
            // would shorten, such as a drive-qualified name on Windows.
            return value != "." && value != ".."
                && value.IndexOfAny(new[] { '/', '\\' }) < 0
                && value == Path.GetFileName(value);
        }

        /// <summary>
        /// 테스트케이스ID로 TestID를 조회합니다.
        /// </summary>
        /// <param name="testCase"></param>
        /// <returns></returns>
        [HttpGet("testid")]
        [SwaggerOperation(Summary = "테스트케이스ID로 TestId 조회", Description = "테스트케이스ID로 TestId 조회")]
        public async Task<IActionResult> GetIdByTestCase(string projectName, string testCase)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testCase))
                throw new BadRequestException("테스트케이스ID를 입력 한 후 다시 시도하시기 바랍니다.");

            // Resolves a test case name to its test id, which is what the id-based endpoints above
            // expect.
            var id = await _testService.GetIdByTestCaseAsync(testCase);
            return Ok(id);
        }

        /// <summary>
        /// 테스트ID로 RestBuilder 카운트를 조회합니다.
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        [HttpGet("rbcount")]
        [SwaggerOperation(Summary = "테스트ID로 RestBuilder 카운트 조회", Description = "테스트ID로 RestBuilder 카운트 조회")]
        public async Task<IActionResult> GetRestBuilderCountByTestId(string projectName, string testId)
        {
            if (string.IsNullOrEmpty(projectName))
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(testId))
                throw new BadRequestException("테스트케이스ID를 입력 후 다시 시도하시기 바랍니다.");

            // Returns the service count as-is; a test with no RestBuilder entries yields whatever
            // the service returns for none.
            var count = await _testService.GetCountByTestIdAsync(testId);
            return Ok(count);
        }
    }
}
