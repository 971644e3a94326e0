/*
 * Exposes versioned HTTP endpoints for stored request definitions (RestBuilder records) and their
 * runtime settings, parameters, test data and attachments, and for running them or turning them
 * into test scripts. Every action first requires projectName and stores it in HttpContext.Items,
 * then checks its own inputs and hands the work to IRestBuilderService. ITestService,
 * IServiceService and IFileService come in only for script conversion and attachment saving.
 * Several actions call GetRunTimeSettingAsync first so that its InitYN flag can pick the
 * initEnabled argument of GetRestBuilderAllAsync. Most input failures surface as thrown
 * BadRequestException or NotFoundException, while a few actions return BadRequest or a 500 result
 * directly.
 */
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Models.Common;
using Backend.Models.RestBuilderDTO;
using Backend.Models.ServiceDTO;
using Backend.Models.TestDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Backend.Controllers
{
    /// <summary>
    /// The version segment must name a version this controller declares, which is only 1.0 here, so
    /// a path such as api/v1.0/restbuilder reaches these actions.
    /// </summary>
    [Route("api/v{version:apiVersion}/restbuilder")]
    [ApiController]
    [ApiVersion("1.0")]
    public class RestBuilderController : ControllerBase
    {
        /// <summary>
        /// Builder reads, writes and runs all go through this service. The mapper is used by
        /// create, update and conversion, the test and service services only by conversion, and the
        /// file service and host environment only by the attachment upload.
        /// </summary>
        private readonly IRestBuilderService _restBuilderService;
        private readonly IMapper _mapper;
        private readonly ITestService _testService;
        private readonly IServiceService _serviceService;
        private readonly IFileService _fileService;
        private readonly IWebHostEnvironment _webHostEnvironment;

        /// <summary>
        /// Keeps the injected services as given; the controller holds no other state, so each
        /// request works only through these services and its own HttpContext.
        /// </summary>
        public RestBuilderController(IRestBuilderService restBuilderService, IMapper mapper, ITestService testService, IServiceService serviceService, IFileService fileService, IWebHostEnvironment webHostEnvironment)
        {
            _restBuilderService = restBuilderService;
            _mapper = mapper;
            _testService = testService;
            _serviceService = serviceService;
            _fileService = fileService;
            _webHostEnvironment = webHostEnvironment;
        }

        /* 스텝명 중복체크*/
        [HttpGet]
        [Route("dupcheck")]
        [SwaggerOperation(Summary = "스텝명 중복체크", Description = "스텝명 중복체크")]
        public async Task<ActionResult> GetStepDuplicateCheck(string projectName, string step)
        {
            // Every action opens with this check. A missing or empty project name throws
            // BadRequestException. Otherwise the name goes into HttpContext.Items before any
            // service call, so it is already set for the rest of the request.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            if (string.IsNullOrEmpty(step))
            {
                throw new BadRequestException("스텝 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Only the step name is passed; the project name is not an argument, and the Items
            // entry set above is the only place it is recorded for this request. The service's
            // result is returned unchanged with 200.
            var count = await _restBuilderService.GetStepDuplicateCheckAsync(step);

            return Ok(count);
        }

        /* 스텝 갯수 확인*/
        [HttpGet("stepcount")]
        [SwaggerOperation(Summary = "스텝 갯수 확인", Description = "스텝명으로 스텝 갯수 확인")]
        public async Task<ActionResult> GetStepCount(string projectName, string step)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            if (string.IsNullOrEmpty(step))
            {
                throw new BadRequestException("스텝 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Same validation as the duplicate check; only the service method differs, and its
            // result is returned as-is.
            var count = await _restBuilderService.GetStepCountAsync(step);
            return Ok(count);
        }

        /* ID별 RestBuilder 리스트*/
        [HttpGet]
        [SwaggerOperation(Summary = "id별 RestBuilder 리스트 조회", Description = "testType(0 :서비스테스트, 1: 성능테스트, 2: 시나리오테스트), initEnbled(True:공통선처리적용, false:공통선처리미적용)")]
        public async Task<IActionResult> GetRestBuilderAll(string projectName, string id, string testType = "0")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // testType defaults to "0" when the query omits it, so this fails on a missing id or
            // on an explicitly empty testType such as testType= with no value.
            if (string.IsNullOrEmpty(id.ToString()) || string.IsNullOrEmpty(testType.ToString()))
            {
                throw new BadRequestException("ID,테스트 유형 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var runTimeSetting = await _restBuilderService.GetRunTimeSettingAsync(id, testType);
            // Only the exact string "Y" turns the common pre-processing flag on; "N", "y", an
            // empty string or any other value gives false.
            bool initEnabled = runTimeSetting.InitYN == "Y" ? true : false;

            var result = await _restBuilderService.GetRestBuilderAllAsync(id, testType, initEnabled);
            // GetRestBuilderAllAsync returns a tuple. This endpoint returns Item1, and the
            // datafilelist endpoint makes the same call and returns Item2, so both read one query
            // result.
            return Ok(result.Item1);
        }

        /* 서비스별 RestBuilder 데이터파일리스트*/
        [HttpGet]
        [Route("datafilelist")]
        [SwaggerOperation(Summary = "서비스관련 RestBuilder 데이터파일리스트 조회", Description = "testType(0 :서비스테스트, 1: 성능테스트, 2: 시나리오테스트), initEnbled(True:공통선처리적용, false:공통선처리미적용)")]
        public async Task<IActionResult> GetRestBuilderDataFileList(string projectName, string id, string testType = "0")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            if (string.IsNullOrEmpty(id.ToString()) || string.IsNullOrEmpty(testType.ToString()))
            {
                throw new BadRequestException("스텝 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var runTimeSetting = await _restBuilderService.GetRunTimeSettingAsync(id, testType);
            bool initEnabled = runTimeSetting.InitYN == "Y" ? true : false;

            var result = await _restBuilderService.GetRestBuilderAllAsync(id, testType, initEnabled);

            // Identical lookup to GetRestBuilderAll, including the InitYN-driven flag; only Item2
            // is sent back, and Item1 is dropped.
            return Ok(result.Item2);
        }

        /* RestBuilder API SPEC 조회*/
        [HttpGet]
        [Route("apispec/{id}")]
        [SwaggerOperation(Summary = "RestBuilder Api Spec 조회", Description = "Api Request Header/Query Param/PostData/Json/Binary 정보 제공")]
        public async Task<IActionResult> GetRestBuilderApiSpec(string projectName, string id, string dataType = null)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("스텝 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            RestBuilder rb = await _restBuilderService.GetByIdAsync(id);
            // The call is not awaited; its return value is used directly as a tuple whose Item2 to
            // Item7 are picked below by dataType.
            var apiSpec = _restBuilderService.GetApiSpecAsync(rb);
            // Key to item: requestHeader returns Item2, requestQueryParam Item3, responsePostBody
            // Item4, requestJson Item5, requestBinary Item6, variableDetail Item7. A null or
            // unmatched dataType returns the whole tuple, which is the only way Item1 is returned.
            // Matching is exact and case-sensitive.
            if (dataType == "requestHeader")
            {
                return Ok(apiSpec.Item2);
            }
            else if (dataType == "requestQueryParam")
            {
                return Ok(apiSpec.Item3);
            }
            else if (dataType == "responsePostBody")
            {
                return Ok(apiSpec.Item4);
            }
            else if (dataType == "requestJson")
            {
                return Ok(apiSpec.Item5);
            }
            else if (dataType == "requestBinary")
            {
                return Ok(apiSpec.Item6);
            }
            else if (dataType == "variableDetail")
            {
                return Ok(apiSpec.Item7);
            }
            else
            {
                return Ok(apiSpec);
            }
        }

        /* RestBuilder 전문 생성*/
        [HttpPost]
        [SwaggerOperation(Summary = "RestBuilder 전문 생성", Description = "RestBuilder 전문 생성")]
        public async Task<IActionResult> AddRestBuilder(string projectName, [FromBody] EditRestBuilder model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // A request with no body gives a null model and is rejected before any mapping.
            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The mapping profile decides which EditRestBuilder fields reach the entity. The
            // response is 204 with no body, so the caller gets no id back for the new record.
            RestBuilder restbuilder = _mapper.Map<RestBuilder>(model);
            await _restBuilderService.AddAsync(restbuilder);

            return NoContent();
        }

        /* RestBuilder 전문 수정*/
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "RestBuilder 전문 업데이트", Description = "RestBuilder 전문 업데이트")]
        public async Task<IActionResult> UpdateRestBuilder(string projectName, string id, [FromBody] EditRestBuilder model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // Both the route id and the body are required; one message covers either being
            // missing.
            if (model == null || string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            RestBuilder rb = _mapper.Map<RestBuilder>(model);
            // The id goes to the service separately from the mapped entity, so the route value
            // names the record to update, whatever the body holds.
            await _restBuilderService.UpdateAsync(id, rb);

            return NoContent();
        }

        /* RestBuilder 전문 삭제*/
        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "RestBuilder 전문 삭제", Description = "RestBuilder 전문 삭제")]
        public async Task<IActionResult> DeleteRestBuilder(string projectName, string step, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // Unlike most actions here, a missing step returns BadRequest with a message object
            // instead of throwing. The id from the route is not checked and is passed on as it is.
            if (string.IsNullOrEmpty(step))
            {
                return BadRequest(new { message = "프로젝트명, step 정보 입력 후 다시 시도하시기 바랍니다." });
            }

            // Any exception from the delete is caught and turned into a 500 whose text carries the
            // exception message, so failures here do not propagate out of this action.
            try
            {
                await _restBuilderService.DeleteAsync(step, id);
                return NoContent();
            }
            catch (Exception ex)
            {
                // Handle any errors that occurred during the delete operation and return an appropriate error response.
                return StatusCode(500, $"Internal server error: {ex.Message}");
            }
        }

        #region 테스트 실행
        /* RestBuilder 전문 편집 : 결과조회에서 호출시 로그인 정보 필요 */
        [Authorize(Roles = "관리자, 테스터")]
        [HttpGet]
        [Route("edit")]
        [SwaggerOperation(Summary = "RestBuilder 전문 편집", Description = "RestBuilder 전문 편집")]
        public IActionResult EditRestBuilder(string projectName, string id, string testCase, string testType)
        {
            // The only action with an Authorize attribute, so a signed-in user in one of the
            // listed roles is needed before this body runs. It makes no service call and only
            // validates and builds the result.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // testType is not checked here and is passed through even when null.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(testCase))
            {
                throw new BadRequestException("테스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Items["email"/"password"] are set only in the login request; the signed-in user's name is its e-mail.
            return new JavaScriptResult(projectName, "restBuilder", "editMessage", User.Identity?.Name, HttpContext.Items["password"]?.ToString(), id, testCase, testType, string.Empty, string.Empty);
        }

        /* 파라미터 리스트 조회*/
        [HttpGet("parameter")]
        [SwaggerOperation(Summary = "파라미터 리스트 조회", Description = "파라미터 리스트 조회")]
        public async Task<IActionResult> GetRestBuilderParameterList(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }
            // testType is not validated; whatever value arrives, null included, is handed to the
            // service.
            if (string.IsNullOrEmpty(id)) throw new BadRequestException("Id 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            var paramList = await _restBuilderService.GetParameterListAsync(id, testType);
            return Ok(paramList);
        }

        /* 테스트 데이터 위치 조회*/
        [HttpGet("testdata")]
        [SwaggerOperation(Summary = "테스트 데이터 위치 조회", Description = "테스트 데이터 위치 조회")]
        public async Task<IActionResult> GetRestBuilderTestDataLocation(string projectName, string id, string testType, string parameter)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            if (string.IsNullOrEmpty(id)) throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");

            // The service's string is returned unchanged with 200.
            string fileName = await _restBuilderService.GetTestDataLocationAsync(id, testType, parameter);
            return Ok(fileName);
        }

        /* 첨부 파일 저장*/
        [HttpPost("attachment")]
        [SwaggerOperation(Summary = "첨부 파일 저장", Description = "첨부 파일 저장")]
        public async Task<IActionResult> SaveAttachment(string projectName, string id, string testType, string creator, IFormFile formFile, string fileName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // creator, testType and fileName are not checked; only id and the uploaded file are
            // required.
            if (string.IsNullOrEmpty(id)) throw new BadRequestException("ID 정보를 확인한 후 다시 시도하시기 바랍니다.");

            // An empty upload (Length 0) is rejected just like a missing one.
            if (formFile == null || formFile.Length <= 0)
            {
                throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
            }

            // Full form of the target directory, used as the allowed prefix in the check below.
            string attachmentDir = Path.GetFullPath(Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment"));
            string realfilePath = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", formFile.FileName);
            string fullFilePath = Path.GetFullPath(realfilePath);
            // The resolved file path must lie inside the attachment directory. The separator is
            // appended so that a sibling folder such as attachment2 does not pass the prefix test.
            // Example: if the directory resolves to /w/download/attachment and FileName is
            // ../x.txt, the full path becomes /w/download/x.txt, which lacks the
            // /w/download/attachment/ prefix and is rejected.
            if (!fullFilePath.StartsWith(attachmentDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new BadRequestException("파일명이 올바르지 않습니다.");
            }

            // The file is written before the record is stored, so if SaveAttachmentAsync throws,
            // the written file remains. The record receives realfilePath, the combined but not
            // normalized path, together with the separate fileName argument, not
            // formFile.FileName.
            await _fileService.SaveFileAsync(formFile, "attachment");
            await _restBuilderService.SaveAttachmentAsync(id, testType, creator, realfilePath, fileName);

            return NoContent();
        }

        /* 테스트 환경 설정 조회*/
        [HttpGet("runtime-setting/{id}")]
        [SwaggerOperation(Summary = "런타임 환경 설정 조회", Description = "런타임 환경 설정 조회")]
        public async Task<IActionResult> GetRunTimeSetting(string projectName, string id, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // Neither id nor testType is checked; the setting found for them is returned
            // unchanged, or whatever the service returns when none exists.
            var model = await _restBuilderService.GetRunTimeSettingAsync(id, testType);
           
            return Ok(model);
        }

        /*런타임 환경 설정 업데이트*/
        [HttpPut("runtime-setting")]
        [SwaggerOperation(Summary = "런타임 환경 설정 업데이트", Description = "RestBuilder 관련 런타임 환경 업데이트")]
        public async Task<IActionResult> SaveRunTimeSetting(string projectName, string id, string testType, [FromBody] ServiceTestRunTimeSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // id and body are both required. The body is saved through the service as sent,
            // without mapping.
            if (string.IsNullOrEmpty(id)) throw new BadRequestException("ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            await _restBuilderService.SaveRunTimeSettingAsync(id, testType, model);

            return NoContent();
        }

        /* 테스트 시나리오 수행(복수개의 테스트 수행을 위해서는 id/testCase 리스트 제공(구분자:','))*/
        [HttpPost("runall")]
        [SwaggerOperation(Summary = "RestBuilder 테스트 시나리오 수행", Description = "복수개의 테스트 수행을 위해서는 id/testCase 리스트 제공(구분자: ',')")]
        public async Task<IActionResult> ExecuteRestBuilder(string projectName, string id, string testcase, string testType, string tester, string dataType, string buildNo = null, string testEnv = "DEV", int runMode = 1, string favoriteId = null)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
            }

            // id, testcase, testType and testEnv must be non-empty. testEnv defaults to "DEV" and
            // runMode to 1 when omitted.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(testcase) || string.IsNullOrEmpty(testType) || string.IsNullOrEmpty(testEnv) || string.IsNullOrEmpty(runMode.ToString()))
            {
                return BadRequest(new { message = "테스트 대상 정보와 테스트환경, 수행모드 정보를 입력 한 후 다시 시도하시기 바랍니다." });
            }

            List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>> resultList = new List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>();
            // Taken once per request, so every execution in a batch shares the same stamp. The
            // MMddHHmm format has eight digits, with no year or seconds, so two requests in the
            // same minute get the same value.
            string execDate = DateTime.Now.ToString("MMddHHmm");
            // The batch path is taken only when both id and testcase contain a comma. If only one
            // of them does, the whole string goes to the single path below.
            if (id.Contains(",") && testcase.Contains(","))
            {
                // The loop stops before the last split entry. Example: id "10,11," splits to "10",
                // "11", "" (length 3), so i runs 0 and 1 and the empty trailing item is never
                // executed.
                for (int i = 0; i < id.Split(',').Length - 1; i++)
                {
                    // Entries are paired by position, so testcase must split into at least as many
                    // entries as the loop visits; otherwise indexing throws
                    // IndexOutOfRangeException.
                    resultList.AddRange(await _restBuilderService.ExecuteAsync(id.Split(',')[i], testcase.Split(',')[i], testType, tester, testEnv, buildNo, runMode, favoriteId, execDate));
                }
                // In batch mode dataType is ignored and every result tuple from every pair is
                // returned in one flat list.
                return Ok(resultList);
            }
            else
            {
                // On the single path the builder list is loaded first, only to confirm the id has
                // entries before anything runs.
                var runTimeSetting = await _restBuilderService.GetRunTimeSettingAsync(id, testType);
                bool initEnabled = runTimeSetting.InitYN == "Y" ? true : false;

                var model = await _restBuilderService.GetRestBuilderAllAsync(id, testType, initEnabled);
                // An empty Item1 means there is nothing to execute, so the request ends with
                // NotFoundException and ExecuteAsync is never called.
                if (model.Item1.Count == 0)
                {
                    throw new NotFoundException("해당정보를 찾을 수 없습니다.");
                }
                resultList = await _restBuilderService.ExecuteAsync(id, testcase, testType, tester, testEnv, buildNo, runMode, favoriteId, execDate);
                // The result tuples are split into six parallel lists; index k in each list
                // belongs to the k-th execution result.
                var requestHeaderList = new List<List<ResponseHeader>>();
                var responseHeaderList = new List<List<ResponseHeader>>();
                var testResultList = new List<string>();
                var resSummaryList = new List<ResponseSummary>();
                var requestBodyList = new List<string>();
                var resVariableList = new List<List<ResponseVariable>>();
                foreach (var result in resultList)
                {
                    requestHeaderList.Add(result.Item1);
                    responseHeaderList.Add(result.Item2);
                    testResultList.Add(result.Item3);
                    resSummaryList.Add(result.Item4);
                    requestBodyList.Add(result.Item5);
                    resVariableList.Add(result.Item6);
                }
                // dataType picks one of the lists: requestHeader (Item1), responseHeader (Item2),
                // testResult (Item3), responseSummary (Item4), requestBody (Item5), resVariable
                // (Item6). A null or unknown value returns the full tuple list.
                if (dataType == "requestHeader")
                {
                    return Ok(requestHeaderList);
                }
                else if (dataType == "responseHeader")
                {
                    return Ok(responseHeaderList);
                }
                else if (dataType == "testResult")
                {
                    return Ok(testResultList);
                }
                else if (dataType == "responseSummary")
                {
                    return Ok(resSummaryList);
                }
                else if (dataType == "requestBody")
                {
                    return Ok(requestBodyList);
                }
                else if (dataType == "resVariable")
                {
                    return Ok(resVariableList);
                }
                else
                {
                    return Ok(resultList);
                }
            }
        }

        /* 스크립트 전환*/
        [HttpPost("conversion")]
        [SwaggerOperation(Summary = "RestBuilder 테스트 스크립트 전환", Description = "testEnv : DEFAULT/DEV/STG/PRD")]
        public async Task<IActionResult> ExportTestScript(string projectName, string fullName, string id, string testType, string sstVuser, string sstTps, string sstPacingTime, string testEnv = "DEFAULT")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            else
            {
                HttpContext.Items["projectName"] = projectName;
                // fullName is stored too, but only when projectName is present, because it sits in
                // the same else branch.
                HttpContext.Items["fullName"] = fullName;
            }

            // Only testEnv, sstTps and sstPacingTime are required; sstVuser and id are not checked
            // here. Both numeric inputs must also parse later, or int.Parse or float.Parse throws
            // FormatException.
            if (string.IsNullOrEmpty(testEnv) || string.IsNullOrEmpty(sstTps.ToString()) || string.IsNullOrEmpty(sstPacingTime.ToString()))
            {
                return BadRequest(new { message = "테스트 환경, 성능 목표수치를 입력 후 다시 시도하시기 바랍니다." });
            }

            // testType "0" starts from a service record, "1" from an existing test record, and any
            // other value ends at the 204 below.
            if (testType == "0")
            {
                EditService model = await _serviceService.GetByIdAsync(id);
                if (model == null)
                {
                    throw new NotFoundException("해당정보를 찾을 수 없습니다.");
                }
                else
                {
                    // Only an exact "N" blocks conversion; any other Automation value, null
                    // included, lets it continue.
                    if (model.Automation == "N")
                    {
                        throw new BadRequestException("대상 서비스는 아직 테스트 자동화가 완료되지 않았습니다.");
                    }
                    else
                    {
                        WorkloadSetting orgWm = await _testService.GetWorkloadAsync();
                        // The stored workload setting has its per-hour baseline replaced by the
                        // requested per-second target times 3600 before the calculation. Example:
                        // sstTps "5" gives AsIsTph "18000".
                        orgWm.AsIsTph = (float.Parse(sstTps) * 3600).ToString();
                        // The recalculated workload supplies the target count, rates and the CT
                        // and ST figures copied into the test below. The fourth argument is always
                        // the literal "100" here.
                        Workload updatedWm = await _testService.CalculateWorkloadAsync(model.Type, orgWm.AsIsTph, orgWm.SstRate, "100", orgWm.StRate, orgWm.EtRate);

                        // A new test record is built from the service record, with SstOnly and
                        // Automation fixed to "Y".
                        Test test = new Test();
                        test.Type = model.Type;
                        test.BizType = model.BizType;
                        test.BizDetail = model.BizDetail;
                        test.ScnId = model.ScnId;
                        test.ScnName = model.ScnName;
                        test.TestCase = model.SvcId;
                        test.Comment = model.SvcName;
                        test.Priority = model.Priority;
                        test.UseType = "Y";
                        test.Team = model.Team;
                        test.Developer = model.Developer;
                        test.SstOnly = "Y";
                        test.Automation = "Y";

                        // Here sstTps goes through int.Parse, so a fractional value such as "2.5"
                        // passes the float.Parse above but throws FormatException at this line.
                        test.AsIsCnt = ((int.Parse(sstTps) * 3600)).ToString();
                        test.TargetCnt = updatedWm.EachTargetTph;
                        // The calculated rates are scaled by 100 and kept as strings, so "0.25"
                        // becomes "25".
                        test.AsIsRate = (float.Parse(updatedWm.AsIsRate) * 100).ToString();
                        test.TargetRate = (float.Parse(updatedWm.TargetRate) * 100).ToString();
                        test.SstVuser = sstVuser;
                        test.SstTargetTps = sstTps;
                        test.SstTargetRt = orgWm.TargetRt;
                        test.SstPacingTime = sstPacingTime;
                        test.CtVuser = updatedWm.CtVuser;
                        test.CtTargetTps = updatedWm.CtTargetTps;
                        test.CtTargetRt = orgWm.TargetRt;
                        test.CtPacingTime = updatedWm.StPacingTime;
                        test.StVuser = updatedWm.StVuser;
                        test.StTargetTps = updatedWm.StTargetTps;
                        test.StTargetRt = orgWm.TargetRt;
                        test.StPacingTime = updatedWm.StPacingTime;
                        // The lookup key is the service id copied into TestCase. A returned "0"
                        // takes the create path; any other value is treated as the existing test's
                        // id.
                        string testId = await _testService.GetIdByTestCaseAsync(test.TestCase);
                        if (testId == "0")
                        {
                            // The new test's id from AddAsync is linked to the builder through
                            // UpdateTestAsync before conversion, so the conversion runs with that
                            // id.
                            string maxId = await _testService.AddAsync(id, testType, testEnv, test);
                            await _restBuilderService.UpdateTestAsync(id, maxId);
                            // Pacing time arrives in seconds and is passed in milliseconds: "3"
                            // becomes "3000".
                            var result = await _restBuilderService.ConvertToJmeterAsync(id, maxId, test.TestCase, testType, sstVuser, (int.Parse(sstPacingTime) * 1000).ToString(), testEnv);
                            return Ok(result);
                        }
                        else
                        {
                            // Update path: the existing id is written onto the built record, saved
                            // for the given environment, and then linked to the builder the same
                            // way as on the create path.
                            test.Id = testId.ToString();
                            await _testService.UpdateAsync(testId.ToString(), testEnv, test);
                            await _restBuilderService.UpdateTestAsync(id, test.Id);
                            var result = await _restBuilderService.ConvertToJmeterAsync(id, test.Id, test.TestCase, testType, sstVuser, (int.Parse(sstPacingTime) * 1000).ToString(), testEnv);
                            return Ok(result);
                        }
                    }
                }
            }
            else if (testType == "1")
            {
                // For this type the request id is the test record's own id; it is used for the
                // lookup, the update and both id arguments of the conversion.
                EditTest model = await _testService.GetByIdAsync(id);
                if (model == null)
                {
                    throw new NotFoundException("해당정보를 찾을 수 없습니다.");
                }
                else
                {
                    if (model.Automation == "N")
                    {
                        throw new BadRequestException("대상 테스트케이스는 아직 테스트 자동화가 완료되지 않았습니다.");
                    }
                    else
                    {
                        WorkloadSetting orgWm = await _testService.GetWorkloadAsync();
                        orgWm.AsIsTph = (float.Parse(sstTps) * 3600).ToString();
                        Workload updatedWm = await _testService.CalculateWorkloadAsync(model.Type, orgWm.AsIsTph, orgWm.SstRate, "100", orgWm.StRate, orgWm.EtRate);

                        // The same derived figures as in the service branch are written onto the
                        // loaded test model, with sstTps again needing to parse as an integer.
                        model.AsIsCnt = (int.Parse(sstTps) * 3600).ToString();
                        model.TargetCnt = updatedWm.EachTargetTph;
                        model.AsIsRate = (float.Parse(updatedWm.AsIsRate) * 100).ToString();
                        model.TargetRate = (float.Parse(updatedWm.TargetRate) * 100).ToString();
                        model.SstVuser = sstVuser;
                        model.SstTargetTps = sstTps;
                        model.SstTargetRt = orgWm.TargetRt;
                        model.SstPacingTime = sstPacingTime;
                        model.CtVuser = updatedWm.CtVuser;
                        model.CtTargetTps = updatedWm.CtTargetTps;
                        model.CtTargetRt = orgWm.TargetRt;
                        model.CtPacingTime = updatedWm.StPacingTime;
                        model.StVuser = updatedWm.StVuser;
                        model.StTargetTps = updatedWm.StTargetTps;
                        model.StTargetRt = orgWm.TargetRt;
                        model.StPacingTime = updatedWm.StPacingTime;

                        // The edited model is mapped to a Test, saved under the same id for the
                        // requested environment, and then converted with pacing converted to
                        // milliseconds.
                        var test = _mapper.Map<Test>(model);
                        await _testService.UpdateAsync(id, testEnv, test);
                        var result = await _restBuilderService.ConvertToJmeterAsync(id, id, test.TestCase, testType, sstVuser, (int.Parse(sstPacingTime) * 1000).ToString(), testEnv);
                        return Ok(result);
                    }
                }
            }
            else
            {
                // Any other testType, including "2" and null, returns 204 without reading or
                // writing anything.
                return NoContent();
            }
        }
        #endregion
    }
}
