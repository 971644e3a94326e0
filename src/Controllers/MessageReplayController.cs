/*
 * Exposes HTTP endpoints under the message replay route for searching, reading, updating and
 * deleting replayed messages, for reading one message's API spec piece by piece, for per-date
 * lookup lists of run IDs, IP addresses and testers, and for a JavaScriptResult used to edit one
 * message. Each action follows the same order: reject an empty projectName with
 * BadRequestException, put it into HttpContext.Items["projectName"], check the action's own
 * required inputs, then delegate to IMessageReplayService and wrap the result. The controller
 * keeps no state of its own beyond its three injected services.
 */
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.Common;
using Backend.Models.MessageReplayDTO;
using Backend.Models.RestBuilderDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/messagereplay")]
    public class MessageReplayController : ControllerBase
    {
        private readonly IMessageReplayService _messageReplayService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Passed only to PaginationHelper in the paged list action; no other action uses it.
        /// </summary>
        private readonly IUriService uriService;

        public MessageReplayController(IMessageReplayService messageReplayService, IMapper mapper, IUriService uriService)
        {
            _messageReplayService = messageReplayService;
            _mapper = mapper;
            this.uriService = uriService;
        }

        /// <summary>
        /// Paged search: the query string binds both a PaginationFilter and a
        /// MessageReplayTestSearchCriteria, and the criteria narrow both the page and the total
        /// count.
        /// </summary>
        [SwaggerOperation(Summary = "MessageReplay 조건별 조회(페이징)", Description = "RunId/IpAddr/Tester 조건별 조회")]
        [HttpGet]
        public async Task<IActionResult> GetMessageReplayListAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] MessageReplayTestSearchCriteria searchCriteria)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // Stored after the check and before any service call, so code that runs later in this
            // request can read the project name from Items; every action below repeats this step.
            HttpContext.Items["projectName"] = projectName;

            // Request.Path excludes the query string, so the pagination helper gets the bare route
            // as its base.
            var route = Request.Path.Value;
            // A fresh filter is built from only the page number and size, and this one object
            // drives both the page query and the paged response.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            var modelList = await _messageReplayService.GetAllAync(validFilter, searchCriteria);
            // The count takes the same criteria but no paging, so the response reports the size of
            // the whole filtered set, not of the current page.
            var totalRecords = await _messageReplayService.GetCountAsync(searchCriteria);

            var pagedReponse = PaginationHelper.CreatePagedReponse<MessageReplayList>(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }

        [SwaggerOperation(Summary = "ID별 MessageReplay 정보 조회", Description = "ID별 MessageReplay 정보 조회")]
        [HttpGet("{id}")]
        public async Task<ActionResult> GetMessageReplayById(string projectName, string id)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // The id check comes after the project name is stored; either missing value ends the
            // request with BadRequestException before the service is called.
            if (String.IsNullOrEmpty(id))
            {
                throw new BadRequestException("ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var model = await _messageReplayService.GetByIdAsync(id);
            return Ok(model);
        }

        [HttpGet("all")]
        [SwaggerOperation(Summary = "RunId별 테스트 대상 리스트 조회", Description = "RunId별 테스트 대상 리스트 조회")]
        public async Task<IActionResult> GetMessageReplayAll(string projectName, string runId)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(runId.ToString()))
            {
                throw new BadRequestException("RunID ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // This action and the data file list call the same service method with the same runId;
            // this one returns the first element of the returned tuple, the other returns the
            // second.
            var result = await _messageReplayService.GetMessageReplayAllAync(runId);

            return Ok(result.Item1);
        }

        [HttpGet("datafilelist")]
        [SwaggerOperation(Summary = "RunId별 테스트 대상  데이터파일리스트 조회", Description = "RunId별 테스트 대상 데이터파일리스트 조회")]
        public async Task<IActionResult> GetMessageReplayDataFileList(string projectName, string runId)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(runId.ToString()))
            {
                throw new BadRequestException("Run ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var result = await _messageReplayService.GetMessageReplayAllAync(runId);

            // Same call as the list above; only the tuple's second element is returned.
            return Ok(result.Item2);
        }

        [HttpGet("apispec/{id}")]
        [SwaggerOperation(Summary = "MessageReplay Api Spec 조회", Description = "Api Request Header/Query Param/PostData/Json/Binary 정보 제공")]
        public async Task<IActionResult> GetMessageReplayApiSpec(string projectName, string id, string dataType)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(id))
            {
                throw new BadRequestException("스텝 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // The message is loaded by id first, and its spec is derived from that loaded object
            // rather than from the id.
            var mr = await _messageReplayService.GetByIdAsync(id);

            // The call is not awaited, and its return value is used directly as the tuple whose
            // Item2 to Item7 are picked below.
            var apiSpec = _messageReplayService.GetApiSpecAsync(mr);

            // dataType is matched case-sensitively against six names, each mapping to one tuple
            // element, for example "requestJson" gives Item5; Item1 is never returned on its own.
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
                // Any other dataType, including a missing one, returns the whole tuple.
                return Ok(apiSpec);
            }

        }

        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "MessageReplay 전문 업데이트", Description = "MessageReplay 전문 업데이트")]
        public async Task<IActionResult> UpdateMessageReplay(string projectName, string id, [FromBody] EditRestBuilder model)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (model == null || String.IsNullOrEmpty(id))
            {
                throw new BadRequestException("모델 ID 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // AutoMapper turns the edit DTO into a RestBuilder, so the mapping profile decides
            // which fields reach the update.
            var rb = _mapper.Map<RestBuilder>(model);
            await _messageReplayService.UpdateAsync(id, rb);

            return NoContent();
        }

        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "MessageReplay 전문 삭제", Description = "MessageReplay 전문 삭제")]
        public async Task<IActionResult> DeleteMessageReplay(string projectName, string id)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // The lookup result is discarded; DeleteAsync runs only after this lookup has
            // completed without throwing.
            await _messageReplayService.GetByIdAsync(id);
            await _messageReplayService.DeleteAsync(id);

            return NoContent();
        }

        /// <summary>
        /// Only users in one of the two listed roles may call this; unlike the other actions it is
        /// synchronous and returns a JavaScriptResult instead of service data.
        /// </summary>
        [HttpGet("edit")]
        [SwaggerOperation(Summary = "RestBuilder 전문 편집", Description = "RestBuilder 전문 편집")]
        [Authorize(Roles = "관리자, 테스터")]
        public IActionResult EditRestBuilder(string projectName, string? id, string? testCase, string? testType)
        {

            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;


            // id and testCase are both required, while testType may stay null and is passed
            // through as is.
            if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(testCase))
            {
                throw new BadRequestException("ID,테스트케이스 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Items["email"/"password"] are set only in the login request; the signed-in user's name is its e-mail.
            return new JavaScriptResult(projectName, "messageReplay", "editMessage", User.Identity?.Name, HttpContext.Items["password"]?.ToString(), id, testCase, testType, string.Empty, string.Empty);
        }


        /// <summary>
        /// This and the next two actions share one shape: projectName and execDate are required,
        /// and execDate reaches the service as the raw string, with no parsing here.
        /// </summary>
        [SwaggerOperation(Summary = "수행일자별 RunID 목록 조회", Description = "수행일자별 RunID 목록 조회")]
        [HttpGet("runid")]
        public async Task<ActionResult> GetRunIdList(string projectName, string execDate)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("수행일자 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var model = await _messageReplayService.GetRunIdAsync(execDate);
            return Ok(model);
        }

        [SwaggerOperation(Summary = "수행일자별 IpAddr 목록 조회", Description = "수행일자별 IpAddr 목록 조회")]
        [HttpGet("ipaddr")]
        public async Task<ActionResult> GetIpAddrList(string projectName, string execDate)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("수행일자 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var model = await _messageReplayService.GetIpAddressAsync(execDate);
            return Ok(model);
        }

        [SwaggerOperation(Summary = "수행일자별 Tester 목록 조회", Description = "수행일자별 Tester 목록 조회")]
        [HttpGet("tester")]
        public async Task<ActionResult> GetTesterList(string projectName, string execDate)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (String.IsNullOrEmpty(execDate))
            {
                throw new BadRequestException("수행일자 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            var model = await _messageReplayService.GetTesterAsync(execDate);
            return Ok(model);
        }
    }
}
