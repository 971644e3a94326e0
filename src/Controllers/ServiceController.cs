/*
 * Exposes versioned HTTP endpoints to list, look up, duplicate-check, create, update and delete
 * service records within a named project. Every action first requires a non-empty projectName,
 * which is bound from the query string because the route has no such segment, and stores it in
 * HttpContext.Items before calling IServiceService. Reads return DTOs, while writes map
 * EditService into the Service entity. Bad input is reported by throwing BadRequestException
 * rather than returning a result.
 */
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ServiceDTO = Backend.Models.ServiceDTO;

namespace Backend.Controllers
{
    [Route("api/v{version:apiVersion}/service")]
    [ApiController]
    [ApiVersion("1.0")]
    public class ServiceController : ControllerBase
    {
        /// <summary>
        /// Dependencies are injected through the constructor and kept for the controller's
        /// lifetime, which is a single request.
        /// </summary>
        private readonly IServiceService _serviceService;
        private readonly IMapper _mapper;
        private readonly IUriService uriService;

        public ServiceController(IServiceService serviceService, IMapper mapper, IUriService uriService)
        {
            _serviceService = serviceService;
            _mapper = mapper;
            this.uriService = uriService;
        }


        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "서비스 리스트 조건별 조회(페이징)", Description = "업무구분/우선순위/화면ID/서비스ID/설계자/개발자 조건별 조회")]
        [HttpGet()]
        public async Task<IActionResult> GetServiceAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] ServiceDTO.SearchCriteria searchCriteria)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The project name goes into the per-request Items dictionary before any service call,
            // so anything else handling this request can read it from there.
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            // A new filter is built from the bound page number and size, and this copy is used
            // both for the query and in the response.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            // The page is fetched with paging applied, but the count uses only the search
            // criteria. That makes totalRecords the size of the whole result set, for example 45
            // matches while a page holds 10.
            var modelList = await _serviceService.GetAllAsync(validFilter, searchCriteria);
            var totalRecords = await _serviceService.GetCountAsync(searchCriteria);
            // The request path is passed in with uriService so the paged response is tied to this
            // route.
            var pagedReponse = PaginationHelper.CreatePagedReponse<ServiceDTO.ServiceList>(modelList, validFilter, totalRecords, uriService, route);

            return Ok(pagedReponse);
        }


        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "ID별 서비스 정보 조회", Description = "ID별 서비스 정보 조회")]
        [HttpGet("{id}")]
        public async Task<ActionResult> GetServiceById(string projectName, string id)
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

            // The entity is mapped to EditService, and an empty SvcId on the mapped model is
            // treated as no match, giving a 404.
            var servcie = await _serviceService.GetByIdAsync(id);

            var model = _mapper.Map<ServiceDTO.EditService>(servcie);

            if (string.IsNullOrEmpty(model.SvcId))
            {
                return NotFound("검색 결과가 없습니다.");
            }

            return Ok(model);
        }


        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "서비스ID 중복체크", Description = "서비스ID 중복 체크")]
        [HttpGet("dupcheck")]
        public async Task<ActionResult> GetSvcIdCount(string projectName, string svcId)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(svcId))
            {
                throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The count is returned unchanged as the 200 body, so the client decides what a
            // nonzero value means.
            var count = await _serviceService.GetSvcIdCountAsync(svcId);
            return Ok(count);
        }


        [HttpPost]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "서비스 생성", Description = "서비스 모델 정보를 기준으로 서비스 생성")]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> AddService(string projectName, [FromBody] ServiceDTO.EditService model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            // A null body and an invalid ModelState are both reported as the same bad-request
            // message.
            if (model == null || !ModelState.IsValid)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var service = _mapper.Map<Service>(model);

            await _serviceService.AddAsync(service);

            // Success returns 204 with no body, so the client gets no created record or key back.
            return NoContent();
        }


        [HttpPut("{id}")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "서비스 정보 업데이트", Description = "서비스 모델 정보를 기준으로 업데이트")]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> SaveService(string projectName, string id, [FromBody] ServiceDTO.EditService model)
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

            // The model is checked before the id, so a request with both missing reports the model
            // error.
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var service = _mapper.Map<Service>(model);
            // The route id overwrites whatever Id the mapping produced, so the URL decides which
            // record is saved.
            service.Id = id;
            await _serviceService.SaveAsync(service);

            return NoContent();
        }


        [HttpDelete("{id}")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "서비스 정보 삭제", Description = "서비스 PK 기준 서비스 정보 삭제")]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "관리자, 테스터")]
        public async Task<IActionResult> DeleteService(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("서비스 ID를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // A 204 is returned once DeleteAsync completes without throwing.
            await _serviceService.DeleteAsync(id);

            return NoContent();
        }
    }
}
