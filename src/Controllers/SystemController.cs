using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Integration;
using Backend.Helpers.License;
using Backend.Helpers.Quartz;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.InfluxdDBDTO;
using Backend.Models.JiraDTO;
using Backend.Models.SubTestDTO;
using Backend.Models.SystemDTO;
using Backend.Models.UserDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using Quartz;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers
{
    /// <summary>
    /// Each action's template is appended to the versioned prefix. For example, `GetEnvironment`
    /// answers `GET api/v1/system/environment` for API version 1.0. No class-level authorization
    /// attribute is applied here. Only the three list actions carry `[AllowAnonymous]`, so whether
    /// the other actions need a signed-in caller depends on the application's global authorization
    /// setup.
    /// </summary>
    [Route("api/v{version:apiVersion}/system")]
    [ApiController]
    [ApiVersion("1.0")]
    public class SystemController : ControllerBase
    {
        /// <summary>
        /// Main collaborator. Project-list lookups, settings, hosts, alerts, notices and monitoring
        /// schedules all go through it. Most of its calls take their project from the
        /// `HttpContext.Items` entry written just before them.
        /// </summary>
        private readonly ISystemService _systemService;        
        private readonly ISubTestService _subTestService;
        private readonly IUserService _userService;
        private readonly ILogger<SystemController> _logger;
        private readonly ILicenseManager _licenseManager;        
        private readonly ITokenService _tokenService;
        /// <summary>
        /// Handed to `PaginationHelper` together with the request path to build the paging links of
        /// the notice and alert lists.
        /// </summary>
        private readonly IUriService uriService;
        private readonly IInfluxDBService _influxDBService;
        /// <summary>
        /// Supplies the per-project connection string and the mail sender settings that
        /// `StartDailyStatusReportSchedule` copies into the Quartz job data.
        /// </summary>
        private readonly IUserOption _uOptions;
        /// <summary>
        /// Quartz scheduler, used directly only for the daily report job. That job's job key and
        /// trigger key are both `projectName + "_SendDailyStatusReport"` in group "report".
        /// Monitoring jobs are scheduled and unscheduled through `_systemService` instead.
        /// </summary>
        private readonly IScheduler _scheduler;
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Read only by `CheckMonitoringTimer`, which reports its `IsTimerStarted` flag.
        /// </summary>
        private readonly TimerManager _timer;
        /// <summary>
        /// Used by `Connect` to store an uploaded SSH key file before the key's path is rebuilt and
        /// handed to the Linux connection.
        /// </summary>
        private readonly IFileService _fileService;
        /// <summary>
        /// Read only by `GetWhatApProjectInfo` under the key "WhatapProjectInfoList". Nothing in
        /// this controller writes that entry, so it must be filled elsewhere before that action
        /// returns data.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Receives every collaborator through dependency injection and only stores them. No null
        /// checks are made, so a missing registration surfaces when the container fails to create
        /// the controller, not inside an action.
        /// </summary>
        public SystemController(ISystemService sysInfoService, ISubTestService subTestInfoService, IUserService  userService, 
            ILogger<SystemController> logger, ILicenseManager licenseManager, ITokenService tokenService, IUriService uriService,
            IInfluxDBService influxDBService, IUserOption uOptions, IScheduler scheduler, IWebHostEnvironment webHostEnvironment,
            TimerManager timer, IFileService fileService, IMemoryCache memoryCache)
        {
            this._systemService = sysInfoService;
            this._subTestService = subTestInfoService;
            this._userService = userService;
            this._logger = logger;
            this._licenseManager = licenseManager;            
            this._tokenService = tokenService;
            this.uriService = uriService;
            this._influxDBService = influxDBService;
            this._uOptions = uOptions;
            this._scheduler = scheduler;
            this._webHostEnvironment = webHostEnvironment;
            this._timer = timer;  
            this._fileService = fileService;
            this._memoryCache = memoryCache;
        }

        #region 락1 - 슈퍼사용자/프로젝트 관리자 로그인 [POST] adminlogin
        /// <summary>
        /// 로그인 [POST] adminlogin 
        /// AdminLogin() : 슈퍼 사용자(admin) 또는 프로젝트 관리자 로그인, 프로젝트 관리자는 인증 후 JWT 토큰을 발행
        /// </summary>
        [HttpPost("adminlogin")]
        [SwaggerOperation(Summary = "관리자 로그인", Description = "관리자 로그인")]
        public async Task<IActionResult> AdminLogin([FromBody] AuthenticateRequest model)
        {
            // Refuses a caller whose request already carries an authenticated identity, so a
            // client holding a valid token cannot log in a second time through this endpoint.
            if (User.Identity.IsAuthenticated) {
                throw new BadRequestException("이미 로그인된 사용자입니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("로그인 정보 입력 후 다시 시도하시기 바랍니다.");
            }

            // After this check, an empty `ProjectName` implies that `Email` is exactly "admin" (a
            // case-sensitive comparison). The super-user branch below is therefore effectively the
            // empty-project case. An "admin" email that comes with a project name falls through to
            // ordinary project authentication like any other account.
            if (string.IsNullOrEmpty(model.ProjectName) && model.Email != "admin")
            {
                throw new BadRequestException("슈퍼 관리자 계정(admin)이 아닙니다.");
            }

            // Written before any project check, so the project-list lookup and `AuthenticateAsync`
            // below both run with the requested project in context. On the super-user path the
            // stored value is null or empty.
            HttpContext.Items["projectName"] = model.ProjectName;
            var auth = new AuthResponseDto();         

            // Super-user path: the response gets no JWT, refresh token, license data or IP
            // address, so `RunMode` and `RemainingDay` keep their defaults "0" and "-1". Any
            // credential check happens inside `_systemService.AdminLogin`. Nothing it returns is
            // inspected here, so only an exception from it stops this login.
            if (model.Email == "admin" && string.IsNullOrEmpty(model.ProjectName))
            {
                _systemService.AdminLogin(model);                
                auth.UserGroup = "관리자";
                auth.Email = "admin";
                auth.IsAuthSuccessful = true;

                _logger.LogInformation("슈퍼사용자가 로그인 하였습니다.");
                return Ok(auth);
            }

            // `string.Empty` requests the full project list rather than one customer's; every
            // membership check in this controller uses this same call. The comparison with `==` is
            // ordinal and case-sensitive, so "Demo" does not match a stored "demo".
            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == model.ProjectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }
            
            // `AuthenticateAsync` receives the whole request model, project name included. The
            // user it returns supplies the group check, the token claims and every identity field
            // of the response below.
            var user = await _userService.AuthenticateAsync(model);
            
            // Only users whose group is exactly 관리자 may log in here; any other group value raises
            // `UnAuthorizationException`. The test runs on whatever user object
            // `AuthenticateAsync` returned.
            if (user.UserGroup != "관리자")
            {
                throw new UnAuthorizationException("관리자 권한이 없습니다.");
            }

            // Token construction happens in a fixed order: signing credentials, then the user's
            // claims, then `GenerateTokenOptions` combining both.
            // `JwtSecurityTokenHandler.WriteToken` then serializes the result into the compact
            // header.payload.signature string.
            var signingCredentials = _tokenService.GetSigningCredentials();
            var claims = _tokenService.GetClaims(user);

            var tokenOptions = _tokenService.GenerateTokenOptions(signingCredentials, claims);
            var token = new JwtSecurityTokenHandler().WriteToken(tokenOptions);
            // License validation runs after the token string exists. If `ValidateAsync` throws,
            // the login aborts before anything is persisted, so the token and refresh token built
            // so far are simply discarded.
            var licenseInfo = await _licenseManager.ValidateAsync();

            auth.Id = user.Id;
            auth.ProjectName = model.ProjectName;
            auth.UserGroup = user.UserGroup;
            auth.Email = user.Email;
            auth.FullName = user.FullName;            
            auth.Token = token;
            auth.RefreshToken = _tokenService.GenerateRefreshToken();
            auth.IsAuthSuccessful = true;

            // The same refresh-token string goes to the client and onto the user entity. Its
            // expiry is seven days after the current local server time, stored as text in
            // yyyy-MM-dd HH:mm:ss form. `SaveTokenAsync` below persists both values together.
            user.RefreshToken = auth.RefreshToken;
            user.RefreshTokenExpiryTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(7));
            // `TimeSpan.Days` truncates toward zero. With 2 days 23 hours left the result is "2".
            // Twelve hours past expiry gives "0", and 36 hours past gives "-1". `DateTime.Now` is
            // used, so `ExpirationDate` is compared as local time.
            auth.RemainingDay = (licenseInfo.ExpirationDate - DateTime.Now).Days.ToString();
            auth.RunMode = licenseInfo.ProductType;
            // Address of the direct TCP peer. Behind a reverse proxy this is the proxy's address,
            // unless forwarded-header processing earlier in the pipeline has replaced it.
            auth.IpAddr = HttpContext.Connection.RemoteIpAddress.ToString();
            // Persisted last, after every step that can throw has finished. A failure in token
            // building or license validation therefore leaves the previously stored refresh token
            // unchanged.
            await _userService.SaveTokenAsync(user.Id, user);
            
            _logger.LogInformation("사용자(" + user.FullName + ")가 로그인 하였습니다.");            
            return Ok(auth);
        }
        #endregion

        #region 락2 - 테스트수행 프로젝트 계정 정보 중 슈퍼사용자 로그오프 [PUT] logoff
        /// <summary>
        /// 로그오프 [PUT] logoff
        /// AdminLogOff()
        /// </summary>
        [HttpPut("logoff")]
        [SwaggerOperation(Summary = "관리자 로그오프", Description = "관리자 로그오프")]
        public async Task<IActionResult> AdminLogOff([FromBody] AuthenticateRequest model)
        {
            // The project name is checked and written to Items before the email is checked. A
            // request that then fails on the email has still set the entry for the rest of its
            // lifetime.
            if (string.IsNullOrEmpty(model.ProjectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = model.ProjectName;

            if (string.IsNullOrEmpty(model.Email))
            {
                throw new BadRequestException("이메일주소 입력 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == model.ProjectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }
            // `LogOff` receives the whole request model. The entry is removed afterwards so later
            // code in the same request no longer sees the project. If `LogOff` throws, the removal
            // is skipped, but Items belongs to this request and is discarded with it.
            await _userService.LogOff(model);
            HttpContext.Items.Remove("projectName");
            _logger.LogInformation("사용자 " + model.Email + " 가 로그오프 하였습니다.");
            return Ok();
        }
        #endregion

        #region 락3 - 슈퍼사용자 패스워드 변경 [PUT] password
        /// <summary>
        /// 패스워드 변경 [PUT] password 
        /// UpdatePassword()
        /// </summary>
        [HttpPut("password")]
        [SwaggerOperation(Summary = "관리자 패스워드 변경", Description = "관리자 패스워드 변경")]
        public IActionResult UpdatePassword(string password)
        {
            // Only emptiness is checked. Any length or complexity rules would have to live in
            // `_systemService.UpdatePassword`. No project entry is written because the call takes
            // no project context from this action.
            if (string.IsNullOrEmpty(password))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            _systemService.UpdatePassword(password);
            return Ok();
        }
        #endregion

        #region 락4 - 환경 설정 조회 [GET] environment
        /// <summary>
        /// 환경 설정 조회 [GET] environment
        /// GetEnvironment()
        /// </summary>
        [HttpGet("environment")]
        [SwaggerOperation(Summary = "테스트 환경 설정 조회", Description = "테스트 환경 설정 조회")]
        public async Task<IActionResult> GetEnvironment(string projectName)
        {
            // This is the guard sequence most actions below repeat. An empty name gives
            // `BadRequestException`, and a name missing from the full project list gives
            // `NotFoundException`. Only after both checks pass is the name written to Items.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            // `GetEnvironmentAsync` takes no parameters, so the project it reads can only come
            // from this Items entry. Writing the entry after the membership check ensures an
            // unlisted name never reaches the service.
            HttpContext.Items["projectName"] = projectName;            
            var model = await _systemService.GetEnvironmentAsync();
            return Ok(model);
        }
        #endregion        

        #region 락5 - 환경 정보 저장 [PUT] environment
        /// <summary>
        /// 환경 설정 정보 업데이트 [PUT] environment
        /// UpdateEnvironment()
        /// </summary>
        [HttpPut("environment")]
        [SwaggerOperation(Summary = "테스트 환경 설정 업데이트", Description = "RestBuilder 관련 테스트 환경 업데이트")]
        public async Task<IActionResult> UpdateEnvironment(string projectName, EnvironmentInfo model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Null here means no body could be bound. Beyond this null check the model is passed
            // through unchanged, so per-field checks rely on `[ApiController]` model-state
            // validation and on the service.
            if (model  == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // Answers 200 with no body after the update. `UpdateToolSetting` and
            // `UpdateJiraSetting` answer 204 for the same kind of operation, so clients must
            // accept both codes.
            await _systemService.UpdateEnvironmentAsync(model);            
            return Ok();
        }
        #endregion

        #region 락6 - 도구 연계 설정 조회 [GET] test-tool
        /// <summary>
        /// 도구 연계 설정 조회 [GET] test-tool
        /// GetToolSetting()
        /// </summary>
        [HttpGet("test-tool")]
        [SwaggerOperation(Summary = "도구 연계 설정 조회", Description = "도구 연계 설정 조회")]
        public async Task<IActionResult> GetToolSetting(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // The `Monitoring` value of the returned `ToolSetting` ("SSH" or "Whatap") is what
            // `StartMonitoring`, `StopMonitoring` and `GetMonitoringJobStatus` branch on.
            var model = await _systemService.GetToolSettingAsync();
            return Ok(model);
        }
        #endregion

        #region 락7 - 도구 연계 설정 저장 [PUT] test-tool
        /// <summary>
        /// 도구 연계 설정 업데이트 [PUT] test-tool
        /// UpdateToolSetting()
        /// </summary>
        [HttpPut("test-tool")]
        [SwaggerOperation(Summary = "도구 연계 설정 업데이트", Description = "도구 연계 설정 업데이트")]
        public async Task<IActionResult> UpdateToolSetting(string projectName, ToolSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Saving a new `Monitoring` value does not touch any running monitoring job.
            // `StopMonitoring` reads the current setting to choose which job key to unschedule.
            // After a mode change it therefore targets the new mode's job name, not the job that
            // was started under the old mode.
            await _systemService.UpdateToolSettingAsync(model);
            return NoContent();
        }
        #endregion

        #region 락8 - 메일 알림 설정 조회 [GET] notification-setting
        /// <summary>
        /// 메일 알림 설정 조회 [GET] notification-setting
        /// GetNotificationSetting()
        /// </summary>
        [HttpGet("notification-setting")]
        [SwaggerOperation(Summary = "메일 알림 설정 조회", Description = "메일 알림 설정 조회")]
        public async Task<IActionResult> GetNotificationSetting(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            var model = await _systemService.GetNotificationSettingAsync();
            // An empty `SmtpServer` is treated as "no mail settings stored" and answered with 400
            // and a plain-text message rather than an empty settings object.
            if (string.IsNullOrEmpty(model.SmtpServer))
            {
                return BadRequest("검색 결과가 없습니다.");
            }

            return Ok(model);
        }
        #endregion

        #region 락9 - 메일 알림 설정 저장 [PUT] notification-setting
        /// <summary>
        /// 알림 설정 저장 [PUT] notification-setting
        /// UpdateNotificationSetting()
        /// </summary>
        [HttpPut("notification-setting")]
        [SwaggerOperation(Summary = "알림 설정 저장", Description = "알림 설정 저장")]
        public async Task<IActionResult> UpdateNotificationSetting(string projectName, [FromBody] NotificationSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Unlike most settings updates in this controller, the service's return value becomes
            // the 200 response body.
            return Ok(await _systemService.UpdateNotificationSettingAsync(model));
        }
        #endregion

        #region 락10 - JIRA 설정 조회 [GET] jira-setting
        /// <summary>
        /// JIRA 설정 조회 [GET] jira-setting
        /// GetJiraSetting()
        /// </summary>
        [HttpGet("jira-setting")]
        [SwaggerOperation(Summary = "JIRA 설정 조회", Description = "JIRA 설정 조회")]
        public async Task<IActionResult> GetJiraSetting(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            var model = await _systemService.GetJiraSettingAsync();
            // A null result means nothing is stored for this project. It is reported as 400, like
            // the empty case in `GetNotificationSetting`.
            if (model == null)
            {
                return BadRequest("검색 결과가 없습니다.");
            }

            return Ok(model);
        }
        #endregion

        #region 락11 - JIRA 설정 저장 [PUT] jira-setting
        /// <summary>
        /// JIRA 연계 설정 저장 [PUT] jira-setting
        /// UpdateJiraSetting()
        /// </summary>
        [HttpPut("jira-setting")]
        [SwaggerOperation(Summary = "JIRA 설정 저장", Description = "JIRA 설정 저장")]
        public async Task<IActionResult> UpdateJiraSetting(string projectName, [FromBody] JiraSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            await _systemService.UpdateJiraSettingAsync(model);
            return NoContent();
        }
        #endregion

        #region 락12 - JIRA 필드 정보 조회 [GET] jira-fieldinfo
        /// <summary>
        /// JIRA 필드 정보 조회 [GET] jira-fieldinfo
        /// GetJiraFieldInfo()
        /// </summary>
        [HttpGet("jira-fieldinfo")]
        [SwaggerOperation(Summary = "JIRA 설정 조회", Description = "JIRA 설정 조회")]
        public async Task<IActionResult> GetJiraFieldInfo(string projectName, string jiraServer, string jiraUserName, string jirePassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Server address and credentials come straight from the query string rather than from
            // the stored JIRA setting, so field information can be fetched for a server that has
            // not been saved yet. The project check only decides which project context is set.
            var result = await _systemService.GetJiraFieldInfoAsync(jiraServer, jiraUserName, jirePassword);
            return Ok(result);
        }
        #endregion

        #region 락13 - 고객명 리스트 [GET] customer-list
        /// <summary>
        /// 고객명 리스트 조회 [GET] customer-list
        /// GetCustomerList()
        /// </summary>
        [AllowAnonymous]
        [HttpGet("customer-list")]
        [SwaggerOperation(Summary = "고객 리스트 조회", Description = "고객 리스트 조회")]
        public async Task<IActionResult> GetCustomerList()
        {
            // The three anonymous list actions take no project name, so each writes the fixed
            // "systemdb" entry instead of a project before calling the service.
            HttpContext.Items["projectName"] = "systemdb";
            var projects = await _systemService.GetCustomerListAsync();
            return Ok(projects);
        }
        #endregion
        #region 락14 - 프로젝트 전체 리스트 [GET] project-list
        /// <summary>
        /// 프로젝트 조회 [GET] project-list
        /// GetProjectAllList()
        /// </summary>
        [AllowAnonymous]
        [HttpGet("project-list")]
        [SwaggerOperation(Summary = "프로젝트 전체 리스트 조회", Description = "프로젝트 전체 리스트 조회")]
        public async Task<IActionResult> GetProjectAllList(string customer)
        {
            HttpContext.Items["projectName"] = "systemdb";
            // The customer filter is passed through as received. Elsewhere in this controller the
            // same method is called with `string.Empty` whenever every project is needed for a
            // membership check.
            var projects = await _systemService.GetProjectAllListAsync(customer);
            return Ok(projects);
        }
        #endregion

        #region 락15 - 활성 프로젝트 리스트 [GET] active-projects
        /// <summary>
        /// 프로젝트 조회 [GET] active-projects
        /// GetActiveProjectList()
        /// </summary>
        [AllowAnonymous]
        [HttpGet("active-projects")]
        [SwaggerOperation(Summary = "활성 프로젝트 리스트 조회", Description = "활성 프로젝트 리스트 조회")]
        public async Task<IActionResult> GetActiveProjectList(string customer)
        {
            HttpContext.Items["projectName"] = "systemdb";
            // Same pattern as the full list, but through `GetActiveProjectListAsync`. Which
            // projects count as active is decided by the service, and `ActivateProject` is the
            // action that changes that state.
            var projects = await _systemService.GetActiveProjectListAsync(customer);
            return Ok(projects);
        }
        #endregion

        #region 락16 - 프로젝트 생성 [POST] project
        /// <summary>
        /// 프로젝트 생성 [POST] project
        /// </summary>
        [HttpPost("project")]
        [SwaggerOperation(Summary = "프로젝트 생성", Description = "프로젝트 생성")]
        public async Task<IActionResult> CreateProject(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Name rules: no underscore, no Hangul (compatibility jamo ㄱ-ㅎ or syllables 가-힣), and
            // no leading digit. "qa_team" and "1qa" are rejected, while "qa-team" and "qa2" pass.
            // Spaces and other punctuation are not checked here.
            if (projectName.Contains('_') || System.Text.RegularExpressions.Regex.IsMatch(projectName, @"[ㄱ-ㅎ가-힣]"))
            {
                throw new BadRequestException("프로젝트명에는 '_' , 한글을 사용할 수 없습니다.");
            }

            if (char.IsDigit(projectName[0]))
            {
                throw new BadRequestException("프로젝트명은 문자열로 시작되어야 합니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            // A duplicate name raises `NotFoundException`, the same exception type used for
            // unknown projects elsewhere. The message includes the rejected value so the client
            // can show it.
            if (projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("입력하신 스키마명" + projectName + "은 이미 존재합니다. 다른 이름으로 입력하시기 바랍니다.");
            }

            // No Items entry is written; `AddProjectAsync` receives the name as an argument
            // instead.
            await _systemService.AddProjectAsync(projectName);            
            return CreatedAtAction(nameof(projectName), new { projectName }, projectName);            
        }
        #endregion

        #region 락17 - Bucket 생성 [POST] bucket
        /// <summary>
        /// Bucket 생성 [POST] bucket
        /// </summary>
        [HttpPost("bucket")]
        [SwaggerOperation(Summary = "Bucket 생성", Description = "Bucket 생성")]
        public async Task<IActionResult> CreateBucket(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Bucket names follow different rules from project names: '-' is rejected here but
            // allowed by `CreateProject`, while Hangul is not rejected here. For example,
            // "qa-team" is a valid project name but is refused as a bucket name.
            if (projectName.Contains('_') || projectName.Contains('-'))
            {
                throw new BadRequestException("프로젝트명에는 '_' 또는 '-'을 사용할 수 없습니다.");
            }

            if (char.IsDigit(projectName[0]))
            {
                throw new BadRequestException("프로젝트명은 문자열로 시작되어야 합니다.");
            }

            // The name is not checked against the project list. `CreateBucketAsync` receives only
            // an organization id, so this Items entry is the only way the project name reaches the
            // bucket creation.
            HttpContext.Items["projectName"] = projectName;
            var orgList = await _influxDBService.GetOrgAsync();
            if (orgList != null)
            {
                // A bucket is requested for every organization whose name is exactly
                // "testmanager". If no organization matches, or `GetOrgAsync` returns null,
                // nothing is created and the action still answers 201.
                foreach (Models.InfluxdDBDTO.Org org in orgList.orgs)
                {
                    if (org.name == "testmanager")
                    {
                        await _influxDBService.CreateBucketAsync(org.id);
                    }
                }                
            }            
            return CreatedAtAction(nameof(projectName), new { projectName }, projectName);
        }
        #endregion

        #region 락19 - InfluxDB Bucket 리스트 조회 [GET] bucket
        /// <summary>
        /// InfluxDB Bucket 리스트 조회 [GET] bucket
        /// </summary>
        [HttpGet("bucket")]
        [SwaggerOperation(Summary = "Bucket 목록 조회", Description = "Bucket 목록 조회")]
        public async Task<IActionResult> GetBucketList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Buckets are listed from InfluxDB rather than the relational store. The project check
            // above only gates the request and sets the context for this query.
            var model = await _influxDBService.GetBucketAsync();            
            return Ok(model);
        }
        #endregion

        #region 락18 - 프로젝트 정보 조회 [GET] project
        /// <summary>
        /// 프로젝트 정보 조회 [GET] project
        /// GetProjectSetting()
        /// 프로젝트내의 Combo Box 항목
        /// </summary>
        [HttpGet("project")]
        [SwaggerOperation(Summary = "프로젝트 정보 조회", Description = "프로젝트 내 콤보항목 정보 조회")]
        public async Task<IActionResult> GetProjectSetting(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            var model = await _systemService.GetProjectSettingAsync();
            // A null result is answered with 400 and a message rather than 404. This matches how
            // the other settings reads in this controller report an empty result.
            if (model ==  null)
            {
                return BadRequest("검색 결과가 없습니다.");
            }
            return Ok(model);
        }
        #endregion

        #region 락20 - 프로젝트 정보 수정 [PUT] project
        /// <summary>
        /// 프로젝트 정보 수정 [PUT] project
        /// </summary>
        [HttpPut("project")]
        [SwaggerOperation(Summary = "프로젝트 정보 저장", Description = "프로젝트 내 콤보항목 정보 저장")]
        public async Task<IActionResult> UpdateProject(string projectName, ProjectSetting model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // The service's return value is sent as the 200 body, as in
            // `UpdateNotificationSetting`.
            return Ok(await _systemService.UpdateProjectSettingAsync(model));
        }
        #endregion

        #region 락21 - 프로젝트 정보 삭제 [DELETE] project
        /// <summary>
        /// 프로젝트 정보 삭제 [DELETE] project
        /// </summary>
        [HttpDelete("project")]
        [SwaggerOperation(Summary = "프로젝트 삭제", Description = "입력 항목 : 프로젝트명")]
        public async Task<IActionResult> DeleteProject(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            // This is the one project-scoped action that passes the name as an argument and writes
            // no Items entry. The membership check above ensures the name was listed when the
            // deletion started.
            return Ok(await _systemService.DeleteProjectAsync(projectName));                                    
        }
        #endregion

        #region 락22 - 라이센스 정보 조회 [GET] license
        /// <summary>
        /// 라이센스 정보 조회 [GET]
        /// GetLicenseInfo()
        /// </summary>
        [HttpGet("license")]
        [SwaggerOperation(Summary = "라이센스 정보 조회", Description = "라이센스 정보 조회")]
        public async Task<IActionResult> GetLicenseInfo(string projectName)
        {
            // The license actions check only that a name is present, not that it is a listed
            // project, before writing it to Items.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            var result = await _systemService.GetLicenseInfoAsync();
            return Ok(result);
        }
        #endregion

        #region 락23 - 라이센스 생성 [POST] license
        /// <summary>
        /// 라이센스 생성 [POST] license
        /// CreateLicense()
        /// </summary>
        [HttpPost("license")]
        [SwaggerOperation(Summary = "라이센스 키 생성", Description = "제품 라이센스 생성, issueType ")]
        public async Task<IActionResult> CreateLicense(string projectName, [FromBody] CreateLicense model, string issueType = "0")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("라이센스 생성 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // `issueType` defaults to "0" and is forwarded without checks; its meaning is defined
            // by `ILicenseManager.IssueAsync`.
            await _licenseManager.IssueAsync(model, issueType);            
            return NoContent();
        }
        #endregion

        #region 락24 - 라이센스 저장 [PUT] license
        /// <summary>
        /// 라이센스 저장 [PUT] license
        /// RegisterLicense()
        /// </summary>
        [HttpPut("license")]
        [SwaggerOperation(Summary = "라이센스 키 입력", Description = "제품 라이센스 입력")]
        public async Task<IActionResult> RegisterLicense(string projectName, [FromBody] CreateLicense model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // A missing body gets a 400 object with a `message` property instead of a thrown
            // `BadRequestException`. Its JSON shape can therefore differ from the other validation
            // failures in this controller.
            if (model == null)
            {
                return BadRequest(new { message = "공용키, 라이센스 정보를 입력 후 다시 시도하시기 바랍니다." });
            }

            HttpContext.Items["projectName"] = projectName;
            await _systemService.RegisterLicenseAsync(model);                
            return NoContent();
        }
        #endregion

        #region 락25 - 멀티 스키마 활성화 [PUT] project-activation
        /// <summary>
        /// 멀티 스키마 활성화 [PUT] project-activation
        /// ActivateProject()
        /// </summary>
        [HttpPut("project-activation")]
        [SwaggerOperation(Summary = "프로젝트 활성화/비활성화", Description = "프로젝트 활성화/비활성화")]
        public async Task<IActionResult> ActivateProject(string projectName, string active = "Y")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Only emptiness of `active` is checked; any value other than the default "Y" is
            // forwarded as-is, and the service decides what it means. The project name is not
            // compared with the full project list here.
            if (string.IsNullOrEmpty(active))
            {
                throw new BadRequestException("활성화/비활성화 값을 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            await _systemService.ActivateProjectAsync(active);
            return NoContent();                       
        }
        #endregion

        #region 락26 - 모니터링 대상 전체 서버 리스트 [GET] hosts-telegraf
        /// <summary> 
        /// 호스트 목록(Telegraf에 등록된 모든 서버) 조회 [GET] hosts-telegraf 
        /// GetHostListByTelegraf()
        /// </summary>
        [HttpGet("hosts-telegraf")]
        [SwaggerOperation(Summary = "모니터링 대상 전체 서버 리스트 조회", Description = "Telegraf에 등록된 전체 서버 리스트 조회")]
        public async Task<IActionResult> GetHostListByTelegraf(string projectName)
        {
            // No validation at all. A missing `projectName` stores null in Items, and the Telegraf
            // host query runs with that context.
            HttpContext.Items["projectName"] = projectName;
            var model = await _influxDBService.GetHostListAsync();
            return Ok(model);
        }
        #endregion

        #region 락 - SSH 연결하여 정보 가져오기 [POST] connect
        /// <summary>
        /// SSH 연결 [post] connect
        /// </summary>
        [HttpPost("connect")]
        [SwaggerOperation(Summary = "서버 연결 후 정보 조회", Description = "서버 연결 후 정보 조회")]
        public async Task<IActionResult> Connect(string projectName, string hostType, string ipAddr, string port, string userName, string password, string dbName, [FromBody] IFormFile? keyFile = null)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Starts as an empty `Host`. An unrecognised `hostType`, or a missing one, skips every
            // branch below, and this default object is returned with 200.
            Backend.Models.SystemDTO.Host host = new Backend.Models.SystemDTO.Host();            

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            
            string fileName = string.Empty;
            // The uploaded key is saved first, then its expected location is rebuilt here as
            // WebRootPath/download/attachment/projectName/file name. That path points at the saved
            // file only if `SaveFileAsync` writes to the same folder under the client-supplied
            // file name. Without a key file, `fileName` stays empty and is passed on as such.
            if (keyFile != null)
            {
                await _fileService.SaveFileAsync(keyFile, projectName);
                fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName, keyFile.FileName);
            }

            if (hostType == "Linux")
            {
                // SSH path: the service returns the populated `Host`, and only `Type`, `Port` and
                // `Alias` are set here. `Alias` is the first dot-separated label of `HostName`, so
                // "alpha.beta.gamma" gives "alpha", and a name without dots is used whole.
                host = _systemService.Connect(ipAddr, port, userName, password, fileName);
                host.Type = "Linux";
                host.Port = port;
                host.Alias = host.HostName.Split('.')[0];                
            }
            else if (hostType == "RDS for MySQL")
            {
                // The client-supplied port is used for the connection, but `ServicePort` is always
                // recorded as "3306". `HostName` is set to the IP because no host name is queried.
                // `OSVersion` holds the database server's version string, and `dbName` is only
                // recorded on the `Host`, not used in the connection.
                var connectionString = $"server={ipAddr};port={port};Charset=utf8;ssl-mode=DISABLED;user={userName};password={password}";
                // The connection wrapper is disposed when the block ends, right after the version
                // query. The returned `Host` keeps only copied values, never an open connection.
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    var version = await dc.GetMySqlVersionAsync();
                    host.Type = hostType;
                    host.IpAddr = ipAddr;
                    host.Port = port;
                    host.HostName = ipAddr;
                    host.UserName = userName;
                    host.DbUserName = userName;
                    host.Password = password;
                    host.DbPassword = password;
                    host.DbName = dbName;
                    host.OSVersion = version;
                    host.Active = "Y";
                    host.ServicePort = "3306";
                    host.ServiceList = "mysql";
                }
            }
            else if (hostType == "RDS for PostgreSQL")
            {
                // Same structure as the MySQL branch, with `ServicePort` "5432" and `ServiceList`
                // "postgresql". Here the helper receives the connection parts separately, `dbName`
                // included, rather than a prebuilt connection string.
                using (var dc = new PgSqlDbConnectForQuartz(ipAddr, port, userName, password, dbName))
                {
                    var version = await dc.GetPgSqlVersionAsync();
                    host.Type = hostType;
                    host.IpAddr = ipAddr;
                    host.Port = port;
                    host.HostName = ipAddr;
                    host.UserName = userName;
                    host.DbUserName = userName;
                    host.Password = password;
                    host.DbPassword = password;
                    host.DbName = dbName;
                    host.OSVersion = version;
                    host.Active = "Y";
                    host.ServicePort = "5432";
                    host.ServiceList = "postgresql";
                }
            }
            else if (hostType == "Windows")
            {                
                var windowsAgent = new WindowsAgent();
                // The first host-name call also serves as a reachability probe. An empty or null
                // answer means the agent on `ipAddr` gave nothing back, and the request fails with
                // `BizException` before any field is filled.
                var connectStatus = await windowsAgent.GetHostNameAsync(ipAddr);
                if (string.IsNullOrEmpty(connectStatus))
                {
                    throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");
                }

                host.Type = hostType;
                // Each property comes from its own awaited agent call, one after another. Counting
                // the probe, this path makes seven sequential round trips to the agent. `Alias`
                // uses the same first-label rule as the Linux branch.
                host.HostName = await windowsAgent.GetHostNameAsync(ipAddr);
                host.IpAddr = ipAddr;
                host.Alias = host.HostName.Split('.')[0];                
                host.OSVersion = await windowsAgent.GetOsVersionAsync(ipAddr);
                host.CpuNum = await windowsAgent.GetCpuInfoAsync(ipAddr);
                host.MemorySize = await windowsAgent.GetMemoryInfoAsync(ipAddr);
                host.DiskInfo = await windowsAgent.GetDiskDeviceNameAsync(ipAddr);
                host.NetworkInfo = await windowsAgent.GetNetworkDeviceNameAsync(ipAddr);                
                // Windows hosts are recorded with an empty service port and service list, unlike
                // the database branches, which fill both.
                host.ServicePort = string.Empty;
                host.ServiceList = string.Empty;
                host.Active = "Y";
            }
            return Ok(host);            
        }
        #endregion

        #region 락27 - 시스템 자원 사용현황 호스트 리스트 [GET] hosts
        /// <summary> 
        /// 호스트 조회 [GET] hosts 
        /// GetHostList() : 등록되어진 서버리스트를 조회
        /// </summary>
        [HttpGet("hosts")]
        [SwaggerOperation(Summary = "프로젝트별 대상 서버 리스트 조회", Description = "프로젝트에 배정된 대상 서버 리스트 조회")]
        public async Task<IActionResult> GetHostList(string projectName, bool allEnabled)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // `allEnabled` is forwarded unchanged. The monitoring actions further down call the
            // same method with `true` to learn whether any enabled host exists.
            var model = await _systemService.GetHostListAsync(allEnabled);
            return Ok(model);
        }
        #endregion

        #region 락32 - 프로젝트 호스트 상세 정보 조회 [GET] host
        /// <summary> 
        /// 호스트 조회 [GET] host 
        /// GetHostByIpAddr()
        /// </summary>
        [HttpGet("host")]
        [SwaggerOperation(Summary = "프로젝트별 대상 서버 정보 조회", Description = "프로젝트에 배정된 대상 서버 정보 조회")]
        public async Task<IActionResult> GetHostByIpAddr(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // `ipAddr` is not checked here; an empty or missing address goes to the service as-is.
            var model = await _systemService.GetHostListByIpAddrAsync(ipAddr);
            return Ok(model);
        }
        #endregion

        #region 락28 - 모니터하고자 하는 서버 리스트 추가 [POST] host
        /// <summary>
        /// 모니터하고자 하는 서버 추가 [POST] host 
        /// AddHost()
        /// </summary>
        [HttpPost("host")]
        [SwaggerOperation(Summary = "모니터링 대상 서버 추가", Description = "모니터링 서버 리스트에서 대상 선택 후 추가")]
        public async Task<IActionResult> AddHost(string projectName, Backend.Models.SystemDTO.Host model, string monitoring = "SSH")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // `monitoring` defaults to "SSH", the same literal that `ToolSetting.Monitoring` is
            // compared with in `StartMonitoring`; the other mode compared there is "Whatap".
            await _systemService.RegisterHostAsync(model, monitoring);            
            return NoContent();
        }
        #endregion        
        #region 락29 - 모니터하고자 하는 서버 리스트 수정 [PUT] host
        /// <summary>
        /// 모니터하고자 하는 서버 수정 [PUT] host 
        /// UpdateHost()
        /// </summary>
        [HttpPut("host")]
        [SwaggerOperation(Summary = "모니터링 대상 서버 저장", Description = "모니터링 서버 리스트 변경 시 사용")]
        public async Task<IActionResult> UpdateHost(string projectName, Backend.Models.SystemDTO.Host host, string monitoring = "SSH")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Updates use the same "SSH" default for `monitoring` as `AddHost`, so omitting it
            // switches nothing to Whatap.
            await _systemService.UpdateHostAsync(host, monitoring);
            return NoContent();
        }
        #endregion
        #region 락30 - 모니터하고자 하는 서버 리스트 삭제 [delete] host
        /// <summary>
        /// 모니터하고자 하는 서버 삭제 [delete] host 
        /// DeleteHost()
        /// </summary>
        [HttpDelete("host")]
        [SwaggerOperation(Summary = "모니터링 대상 서버 삭제", Description = "모니터링 서버 리스트 변경 시 사용")]
        public async Task<IActionResult> DeleteHost(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Hosts are removed by IP within the current project context; `ipAddr` itself is not
            // checked for emptiness.
            await _systemService.DeleteHostAsync(ipAddr);
            return NoContent();
        }
        #endregion

        #region 락23- 호스트 셋팅 정보 조회 [GET] host-setting
        /// <summary>
        /// 호스트 셋팅 조회 [GET] host-setting
        /// GetHostSetting()
        /// </summary>
        [HttpGet("host-setting")]
        [SwaggerOperation(Summary = "호스트 셋팅 조회", Description = "호스트 셋팅 조회")]
        public async Task<IActionResult> GetHostSetting(string projectName, string ipAddr)
        {
            // Only presence of the project name is checked, not membership in the project list,
            // before the host setting is read by IP.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            var model = await _systemService.GetHostSettingAsync(ipAddr);
            return Ok(model);
        }
        #endregion

        #region 락63 - 부하발생기 리스트 [GET] load-generators
        /// <summary>
        /// 부하발생기 리스트 조회 [GET] load-generators
        /// GetAgentList()
        /// </summary>
        [HttpGet("load-generators")]
        [SwaggerOperation(Summary = "부하발생기 리스트 조회", Description = "부하발생기 리스트 조회")]
        public async Task<IActionResult> GetAgentList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // Load-generator reads check only that a project name is present before writing it and
            // calling the service.
            HttpContext.Items["projectName"] = projectName; 
            var model = await _systemService.GetAgentListAsync();
            return Ok(model);
        }
        #endregion

        #region 락66 - 부하발생기 화면 보기 [GET] load-generator
        /// <summary>
        /// 부하발생기 재원보기 [GET] load-generator
        /// GetAgentListByIpAddr()
        /// </summary>
        [HttpGet("load-generator")]
        [SwaggerOperation(Summary = "부하발생기 현황 조회", Description = "부하발생기 현황 조회")]
        public async Task<IActionResult> GetAgentListByIpAddr(string ipAddr, string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // The context is written before `ipAddr` is validated, so a request rejected for a
            // missing IP still has the entry set.
            HttpContext.Items["projectName"] = projectName;            
            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var model = await _systemService.GetAgentListByIpAddrAsync(ipAddr);
            return Ok(model);
        }
        #endregion        

        #region [GET] system-info
        /// <summary>
        /// 부하발생기 정보 조회 [GET] system-info
        /// </summary>
        [HttpGet("system-info")]
        [SwaggerOperation(Summary = "부하발생기 시스템 정보 조회", Description = "부하발생기 시스템 정보 조회.127.0.0.1의 경우 userName/password 생략")]
        public IActionResult GetSystemInfo(string ipAddr, string userName, string password)
        {
            // Credentials are demanded only for a remote machine. An empty `ipAddr`, or one equal
            // to `Util.GetIP()`, passes without `userName` and `password`, while any other address
            // needs both. For example, the server's own IP with no credentials passes, but a
            // different address with a password and no user name is rejected. No project context
            // is written by this action.
            if (ipAddr != Util.GetIP() && !string.IsNullOrEmpty(ipAddr) && (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)))
            {
                throw new BadRequestException("시스템 접속 정보 입력 후 다시 시도하시기 바랍니다");
            }

            var model = _subTestService.GetSystemInfoAsync(ipAddr, userName, password);            
            return Ok(model);
        }
        #endregion

        #region 락67 - 부하발생기 추가 [POST] load-generator
        /// <summary>
        /// 부하발생기 추가 [POST] load-generator
        /// AddLoadGenerator()
        /// </summary>
        [HttpPost("load-generator")]
        [SwaggerOperation(Summary = "부하발생기 등록", Description = "부하 발생기 등록시 사용")]
        public async Task<IActionResult> AddLoadGenerator(string ipAddr, LoadGenerator model, string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // `ipAddr` is required here, but only the model is handed to `AddLoadGeneratorAsync`.
            if (model == null || string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(projectName))
            {
                return BadRequest(new { message = "프로젝트, IP주소, 부하발생기 모델 정보 입력 후 다시 시도하시기 바랍니다." });
            }

            // Any exception from the service is caught here. It becomes a 500 whose body is
            // "Internal server " followed by the exception message, so this action's failures are
            // formatted differently from the exceptions thrown elsewhere in the controller.
            try
            {
                // The id returned by the service is used only as the route value of the 201
                // response; the body echoes the submitted model.
                int maxId = await _systemService.AddLoadGeneratorAsync(model);
                return CreatedAtAction(nameof(model), new { maxId }, model);
            } 
            catch(Exception ex)
            {
                return StatusCode(500, "Internal server " + ex.Message);
            }
        }
        #endregion

        #region 락68 - 부하발생기 등록 취소 [DELETE] load-generator
        /// <summary>
        /// 부하발생기 등록 해제 [DELETE] load-generator
        /// DeleteLoadGenerator()
        /// </summary>
        [HttpDelete("load-generator")]
        [SwaggerOperation(Summary = "부하발생기 등록 해제", Description = "부하 발생기 등록 해제시 사용")]
        public async Task<IActionResult> DeleteLoadGenerator(string ipAddr, string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // As with the other load-generator actions, the context is set before the IP is
            // validated, and removal is keyed by IP alone.
            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("호스트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            await _systemService.DeleteLoadGeneratorAsync(ipAddr);
            return NoContent();
        }
        #endregion

        #region 락35 - 그룹별 사용자리스트 조회 [GET] usergroup
        /// <summary>
        /// 다수담당자들 리스트 조회 [GET] usergroup
        /// GetUserGroupList() : 등록되어진 그룹별 사용자리스트를 조회
        /// </summary>
        [HttpGet("usergroup")]
        [SwaggerOperation(Summary = "그룹별 사용자리스트 조회", Description = "그룹(튜너/개발자)별 사용자리스트 조회")]
        public async Task<IActionResult> GetUserGroupList(string projectName, string groupName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // `groupName` must be exactly one of five literals: 관리자, 테스터, 튜너, 개발자 or 뷰어. The
            // comparison is exact, so surrounding spaces make an otherwise valid name fail.
            if (string.IsNullOrEmpty(groupName) || (groupName != "관리자" && groupName != "테스터" && groupName != "튜너" && groupName != "개발자" && groupName != "뷰어"))
            {
                throw new BadRequestException("그룹명(관리자/테스터/튜너/개발자/뷰어)을 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            var userList = await _systemService.GetUserGroupListAsync(groupName);
            return Ok(userList);
        }
        #endregion

        #region 락56 - 팀별 사용자리스트 조회 [GET] team-member
        /// <summary>
        /// 다수담당자들 리스트 조회 [GET] team-member
        /// GetTeamMemberList() : 등록되어진 팀별 사용자리스트를 조회
        /// </summary>
        [HttpGet("team-member")]
        [SwaggerOperation(Summary = "팀별 사용자리스트 조회", Description = "팀별 사용자리스트 조회")]
        public async Task<IActionResult> GetTeamMemberList(string projectName, string team)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // `team` is checked only for emptiness. An unknown team name passes and is resolved,
            // possibly to an empty list, by the service.
            if (string.IsNullOrEmpty(team))
            {
                throw new BadRequestException("팀명을 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            var userList = await _systemService.GetTeamMemberListAsync(team);
            return Ok(userList);
        }
        #endregion

        #region 락36 - 조치팀 리스트 조회 [GET] responsible-team
        /// <summary>
        /// 조치팀 리스트 조회 [GET] responsible-team
        /// GetResponsibleTeamList()
        /// </summary>
        [HttpGet("responsible-team")]
        [SwaggerOperation(Summary = "조치팀리스트 조회", Description = "조치팀 리스트 조회")]
        public async Task<IActionResult> GetResponsibleTeamList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // No filter is passed; which teams count as responsible teams is decided entirely by
            // the service for the current project.
            var userList = await _systemService.GetResponsibleTeamListAsync();
            return Ok(userList);            
        }
        #endregion

        #region 락37 - 테스터팀 리스트 조회 [GET] test-team
        /// <summary>
        /// 테스터팀 리스트 리스트 조회 [GET] test-team
        /// GetTesterTeamList() : 1차적으로 고객사에서 사용하는 테스트 담당팀 리스트.
        /// </summary>
        [HttpGet("test-team")]
        [SwaggerOperation(Summary = "테스트팀 리스트 조회", Description = "고객사 테스트팀리스트 조회")]
        public async Task<IActionResult> GetTesterTeamList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            var userList = await _systemService.GetTesterTeamListAsync();
            return Ok(userList);            
        }
        #endregion

        #region 락55 - 전체 팀리스트 조회 [GET] team-list
        /// <summary>
        /// 팀 리스트 리스트 조회 [GET] team-list
        /// GetTeamList() : 1차적으로 고객사에서 사용하는 테스트 담당팀 리스트.
        /// </summary>
        [HttpGet("team-list")]
        [SwaggerOperation(Summary = "테스트팀 리스트 조회", Description = "고객사 테스트팀리스트 조회")]
        public async Task<IActionResult> GetTeamList(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // `GetTeamListAsync` and `GetTesterTeamListAsync` are separate service calls even
            // though their Swagger text is identical. What each returns is decided by the service.
            var userList = await _systemService.GetTeamListAsync();
            return Ok(userList);
        }
        #endregion

        #region 락53 - 공지사항 리스트 [GET] notice
        /// <summary>
        /// 공지사항 리스트 조회 [GET] notice
        /// GetNotice()
        /// </summary>
        [HttpGet("notice")]
        [SwaggerOperation(Summary = "공지사항 조회", Description = "공지사항 조회")]
        public async Task<IActionResult> GetNotice([FromQuery] PaginationFilter filter)
        {
            // Notices are not project-scoped here: no project name is taken and no Items entry is
            // written. The request path, without its query string, is the base for the paging
            // links.
            var route = Request.Path.Value;
            // Only `PageNumber` and `PageSize` are carried into the new filter, which is used for
            // both the query and the response metadata.
            PaginationFilter validFilter = new PaginationFilter(filter.PageNumber, filter.PageSize);            
            var modelList = await _systemService.GetNoticeAsync(validFilter);            
            // The total is a separate query, so a notice added or deleted between the two calls
            // makes the page and the total briefly disagree.
            var totalRecords = await _systemService.GetNoticeCountAsync();
            // Combines the page, the filter, the total count and `uriService` into the paged
            // response envelope with its navigation links.
            var pagedReponse = PaginationHelper.CreatePagedReponse<Backend.Models.Notice>(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }
        #endregion

        #region 락53-1 - 공지사항 추가 [POST] notice
        /// <summary>
        /// 공지사항 등록 [POST] notice
        /// SaveNotice()
        /// </summary>
        [HttpPost("notice")]
        [SwaggerOperation(Summary = "공지사항 등록", Description = "공지사항 등록")]
        public async Task<IActionResult> SaveNotice([FromBody]Backend.Models.Notice model)
        {            
            // The body is forwarded as bound, with no checks in this action; handling of a null or
            // incomplete notice is left to the service.
            await _systemService.SaveNoticeAsync(model);

            return NoContent();
        }
        #endregion

        #region 락53-2 - 공지사항 삭제 [DELETE] notice
        /// <summary>
        /// 공지사항 삭제 [DELETE] notice
        /// DeleteNotice()
        /// </summary>
        [HttpDelete("notice")]
        [SwaggerOperation(Summary = "공지사항 삭제", Description = "공지사항 삭제")]
        public async Task<IActionResult> DeleteNotice(string id)
        {            
            // `id` is a string passed through unchecked; the service decides what happens for an
            // empty or unknown id.
            await _systemService.DeleteNoticeAsync(id);

            return NoContent();
        }
        #endregion

        #region 락38 - 일일 배치 JOB 스케쥴 설정[PUT] schedule
        /// <summary>
        /// 일일 배치 JOB 스케쥴 설정 [PUT] schedule
        /// StartDailyStatusReportSchedule()
        /// interval : 분단위, repeated : 반복횟수 (0일 경우 무한반복)
        /// </summary>
        [HttpPut("schedule")]
        [SwaggerOperation(Summary = "테스트 결과 공유 스케쥴 예약", Description = "interval : 분단위, repeated : 반복횟수 -> 0일경우 무한반복")]
        public async Task<IActionResult> StartDailyStatusReportSchedule(string projectName, NotificationSchedule model)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            if (model == null)
            {
                throw new BadRequestException("모델 정보 입력 후 다시 시도하시기 바랍니다.");
            }

            // `MailTo` must be non-empty because the recipient lookup below derives every address
            // from it.
            if (string.IsNullOrEmpty(model.MailTo))
            {
                throw new BadRequestException("메일수신자 정보 입력 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            // Both the Quartz job key and the trigger key use this name in group "report", so each
            // project has at most one report job. `DeleteDailyStatusReportSchedule`,
            // `StopDailyStatusReportSchedule` and `GetJobCheckAsync` rebuild the same key from the
            // project name.
            var testName = projectName + "_SendDailyStatusReport";
            // An empty `ScheduleStr` means "now". Otherwise `DateTime.Parse` reads it with the
            // server's current culture and throws `FormatException` on text it cannot parse. The
            // value matters only to the simple-schedule branch, since the cron branch requires
            // `ScheduleStr` to be empty.
            DateTime schedule = string.IsNullOrEmpty(model.ScheduleStr) ? DateTime.Now : DateTime.Parse(model.ScheduleStr);
            // The connection string and mail sender settings are resolved now and copied into the
            // job data. The job therefore runs with these values even if the options change later,
            // and it never sees this request's `HttpContext`.
            string connectionString = _uOptions.GetConnectionSettings(projectName);
            string emailEnabled = _uOptions.EmailEnabled;            
            string emailFrom = _uOptions.EmailFrom;
            string emailPassword = _uOptions.EmailPassword;

            // `MailTo` is a comma-separated list of full names. Each name is split into its first
            // character and the remainder for the email lookup, so "ABC,DE" looks up ("A","BC")
            // then ("D","E"). A one-character name is looked up with an empty remainder. An empty
            // entry, such as the one after a trailing comma, makes `Substring(0, 1)` throw
            // `ArgumentOutOfRangeException`. Spaces after commas stay part of the name.
            string[] fullNameList = model.MailTo.Split(",");
            StringBuilder sb = new StringBuilder();
            foreach (var name in fullNameList)
            {
                var email = await _userService.GetEmailAsync(name.Substring(0, 1), name.Substring(1, (name.Length) - 1));
                // Any name without a matching email aborts the whole request before anything is
                // scheduled, so a partly valid list schedules nothing.
                if (string.IsNullOrEmpty(email))
                {
                    throw new BadRequestException(name + "은 등록된 계정이 아닙니다. 확인 후 다시 시도하시기 바랍니다.");
                }

                // Each address is followed by a comma, and the last one is dropped by
                // `TrimEnd(',')` when the job data is built. Addresses e1 and e2 accumulate as
                // "e1,e2," and are stored as "e1,e2".
                sb.Append(email);
                sb.Append(',');
            }
            
            // If a job already exists under this key, nothing changes and the action still returns
            // 204. To change a schedule, the existing job must first be removed with DELETE
            // schedule.
            var DailyStatusReport = await _scheduler.GetJobDetail(new JobKey(testName, "report"));
            if (DailyStatusReport == null)
            {
                // Exactly one of `ScheduleStr` and `CronExpression` selects the mode:
                // `ScheduleStr` alone gives a simple trigger, and `CronExpression` alone gives a
                // cron trigger. With both set, or both empty, neither branch runs and nothing is
                // scheduled, yet the action still answers 204.
                if (!string.IsNullOrEmpty(model.ScheduleStr) && string.IsNullOrEmpty(model.CronExpression))
                {
                    // This job is not stored durably. Under Quartz rules it is deleted together
                    // with its last trigger, whether that trigger completes its repeats or is
                    // unscheduled.
                    var job = JobBuilder.Create<SendDailyStatusReportJob>()
                    .WithIdentity(testName, "report")
                    .UsingJobData("connectionString", connectionString)
                    .UsingJobData("webRootPath", _webHostEnvironment.WebRootPath)
                    .UsingJobData("reportName", model.ReportName)
                    .UsingJobData("testType", model.TestType)
                    .UsingJobData("cycle", model.Cycle)
                    .UsingJobData("to", sb.ToString().TrimEnd(','))
                    .UsingJobData("emailEnabled", emailEnabled)                    
                    .UsingJobData("emailFrom", emailFrom)
                    .UsingJobData("emailPassword", emailPassword)
                    .Build();

                    // `Interval` and `Repeated` are parsed on every comparison below. Non-numeric
                    // text throws `FormatException` and null throws `ArgumentNullException`, after
                    // the recipients have been resolved but before anything is scheduled.
                    ITrigger trigger;
                    // A positive `Interval` with `Repeated` 0 repeats every `Interval` minutes
                    // without end. For example, `Interval` "60" fires at the start time and then
                    // hourly.
                    if (int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) == 0)
                    {
                        trigger = TriggerBuilder.Create()
                            .WithIdentity(testName, "report")
                            .StartAt(schedule)
                            .WithPriority(1)
                            .ForJob(testName, "report")
                            .WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).RepeatForever())
                            .Build();
                    }
                    else if (int.Parse(model.Interval) > 0 && int.Parse(model.Repeated) > 0)
                    {
                        // `WithRepeatCount` counts repeats after the first firing. `Interval` "30"
                        // with `Repeated` "3" fires four times: at the start time and then 30, 60
                        // and 90 minutes later.
                        trigger = TriggerBuilder.Create()
                            .WithIdentity(testName, "report")
                            .StartAt(schedule)
                            .WithPriority(1)
                            .ForJob(testName, "report")
                            .WithSimpleSchedule(x => x.WithIntervalInMinutes(int.Parse(model.Interval)).WithRepeatCount(int.Parse(model.Repeated)))
                            .Build();
                    }
                    else
                    {
                        // Reached when `Interval` is 0 or less, or when `Interval` is positive and
                        // `Repeated` negative. Either way the job fires once at the start time.
                        trigger = TriggerBuilder.Create()
                            .WithIdentity(testName, "report")
                            .StartAt(schedule)
                            .WithPriority(1)
                            .ForJob(testName, "report")
                            .Build();
                    }                    
                    // Job and trigger are registered in one call. If the start time is already in
                    // the past, Quartz's default misfire handling for simple triggers decides when
                    // it fires.
                    await _scheduler.ScheduleJob(job, trigger);
                }
                else if (string.IsNullOrEmpty(model.ScheduleStr) && !string.IsNullOrEmpty(model.CronExpression))
                {
                    // This job is stored durably, so it stays registered after its trigger is
                    // unscheduled; `GetJobCheckAsync` then still reports it until DELETE schedule
                    // removes it.
                    var job = JobBuilder.Create<SendDailyStatusReportJob>()
                        .WithIdentity(testName, "report")
                        .StoreDurably(true)
                        .UsingJobData("connectionString", connectionString)
                        .UsingJobData("webRootPath", _webHostEnvironment.WebRootPath)
                        .UsingJobData("reportName", model.ReportName)
                        .UsingJobData("testType", model.TestType)
                        .UsingJobData("cycle", model.Cycle)
                        .UsingJobData("to", sb.ToString().TrimEnd(','))
                        .UsingJobData("emailEnabled", emailEnabled)                        
                        .UsingJobData("emailFrom", emailFrom)
                        .UsingJobData("emailPassword", emailPassword)
                        .Build();

                    // `WithCronSchedule` parses the expression when the trigger is built and
                    // throws on invalid Quartz cron syntax. Quartz cron starts with a seconds
                    // field, so "0 0 9 * * ?" fires daily at 09:00:00 in the scheduler's time
                    // zone. No start time or priority is set on this trigger.
                    var trigger = TriggerBuilder.Create()
                        .WithIdentity(testName, "report")
                        .WithCronSchedule(model.CronExpression)
                        .ForJob(testName, "report")
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            return NoContent();
        }
        #endregion

        #region 락39 - 스케쥴 예약 삭제 [DELETE] schedule
        /// <summary>
        /// 스케쥴 예약 삭제 [DELETE] schedule 
        /// DeleteDailyStatusReportSchedule()
        /// </summary>
        [HttpDelete("schedule")]
        [SwaggerOperation(Summary = "테스트 결과 공유 스케쥴 예약 삭제", Description = "테스트 결과 공유 스케쥴 예약 삭제")]
        public async Task<IActionResult> DeleteDailyStatusReportSchedule(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            // No Items entry is written here. The Quartz key is built from the name alone, so the
            // scheduler lookup needs no project context.
            var testName = projectName + "_SendDailyStatusReport";            
            var DailyStatusReport = await _scheduler.GetJobDetail(new JobKey(testName, "report"));            
            if (DailyStatusReport == null)
            {
                throw new BadRequestException("현재 수행중인 Job이 없습니다.");
            }
            // `DeleteJob` removes the job and every trigger attached to it, which covers both the
            // simple and the cron variant.
            await _scheduler.DeleteJob(new JobKey(testName, "report"));
            return NoContent();
        }
        #endregion

        #region 락40 - 스케쥴 예약 취소 [POST] schedule 
        /// <summary>
        /// 스케쥴 예약 취소 [POST] schedule 
        /// StopDailyStatusReportSchedule()
        /// </summary>
        [HttpPost("schedule")]
        [SwaggerOperation(Summary = "테스트 결과 공유 스케쥴 예약 취소", Description = "테스트 결과 공유 스케쥴 예약 휘소")]
        public async Task<IActionResult> StopDailyStatusReportSchedule(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            var testName = projectName + "_SendDailyStatusReport";            
            var DailyStatusReport = await _scheduler.GetJobDetail(new JobKey(testName, "report"));            
            if (DailyStatusReport == null)
            {
                throw new BadRequestException("현재 수행중인 Job이 없습니다.");
            }

            // Only the trigger is removed. Quartz then also deletes the non-durable
            // simple-schedule job, so a later job check reports false. The durable cron job
            // survives and job check still reports true. Because `StartDailyStatusReportSchedule`
            // skips existing jobs, a stopped cron job cannot be re-armed without DELETE schedule.
            await _scheduler?.UnscheduleJob(new TriggerKey(testName, "report"));
            return NoContent();
        }
        #endregion

        #region 락41 - 결과 공유 스케쥴 Job 존재 여부 체크 [GET] job-check
        /// <summary>
        /// 결과 공유 스케쥴 Job 존재 여부 체크 [GET] job-check 
        /// GetJobCheckAsync()
        /// </summary>
        [HttpGet("job-check")]
        [SwaggerOperation(Summary ="JOB 체크", Description ="JOB 체크")]
        public async Task<IActionResult> GetJobCheckAsync(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            var testName = projectName + "_SendDailyStatusReport";
            var result = await _scheduler.GetJobDetail(new JobKey(testName, "report"));
            // Answers whether the job key exists, not whether any trigger for it is still active.
            return Ok(result != null);
        }
        #endregion

        #region 락42 - 시스템 자원 사용현황 보기 [GET] host-usage-summary
        /// <summary>
        /// 시스템 자원 사용현황 보기 [GET] host-usage-summary
        /// GetHostUsageSummary()
        /// </summary>
        [HttpGet("host-usage-summary")]
        [SwaggerOperation(Summary = "시스템자원사용률 요약 보기", Description = "시스템자원사용률 요약 보기")]
        public async Task<IActionResult> GetHostUsageSummary(string projectName, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("스키마명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }            

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Dates are checked only for presence and passed on as strings; their format is the
            // service's concern. Items is written before this check, so even a rejected request
            // has the entry set.
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                throw new BadRequestException("시작시간,종료시간을 입력 후 다시 시도하시기 바랍니다.");
            }

            var model = await _systemService.GetHostUsageSummaryAsync(startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락43 - WEB 현황 보기 [GET] web-usage-summary
        /// <summary>
        /// WEB 현황 보기 [GET] web-usage-summary
        /// GetWebUsageSummary()
        /// </summary>
        [HttpGet("web-usage-summary")]
        [SwaggerOperation(Summary = "WEB 현황 보기", Description = "WEB 현황 보기")]
        public async Task<IActionResult> GetWebUsageSummary(string projectName, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                throw new BadRequestException("시작시간,종료시간을 입력 후 다시 시도하시기 바랍니다.");
            }

            // Same date-range contract as the host usage summary; only the service method differs.
            var model = await _systemService.GetWebUsageSummaryAsync(startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락44 - DB 현황 보기 [GET] db-usage-summary
        /// <summary>
        /// DB 현황 보기 [GET] db-usage-summary
        /// GetDbUsageSummary()
        /// </summary>
        [HttpGet("db-usage-summary")]
        [SwaggerOperation(Summary = "DB 현황 보기", Description = "DB 현황 보기")]
        public async Task<IActionResult> GetDbUsageSummary(string projectName, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                throw new BadRequestException("시작시간,종료시간을 입력 후 다시 시도하시기 바랍니다.");
            }

            // Same date-range contract again, answered by the database usage service call.
            var model = await _systemService.GetDbUsageSummaryAsync(startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락45 - 시스템 현황 차트 보기 [GET] host-usage-chart
        /// <summary>
        /// 시스템 현황 차트 보기 [GET] host-usage-chart
        /// GetHostUsageChart()
        /// </summary>
        [HttpGet("host-usage-chart")]
        [SwaggerOperation(Summary = "시스템 현황 차트 보기", Description = "시스템 현황 차트 보기")]
        public async Task<IActionResult> GetHostUsageChart(string projectName, string startDate, string endDate, string hostName, string alias, string detailEnabled="N")
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                throw new BadRequestException("시작시간,종료시간을 입력 후 다시 시도하시기 바랍니다.");
            }

            // `hostName`, `alias` and `detailEnabled` (default "N") are forwarded without checks;
            // only the two dates are required.
            var model = await _systemService.GetHostUsageChartAsync(startDate, endDate, hostName, alias, detailEnabled);
            return Ok(model);
        }
        #endregion

        #region 락52 - Whatap SMS 차트 보기 [GET] whatap-server-usage-summary
        /// <summary>
        /// Whatap SMS 시스템 자원 사용현황 보기 [GET] whatap-server-usage-summary
        /// GetWhatApServerUsageSummary()
        /// </summary>
        [HttpGet("whatap-server-usage-summary")]
        [SwaggerOperation(Summary = "Whatap SMS 요약 보기", Description = "Whatap SMS 요약 보기")]
        public async Task<IActionResult> GetWhatApServerUsageSummary(string projectName, string execDate, string testName, string testType)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("스키마명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }           

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }            

            HttpContext.Items["projectName"] = projectName;
            // `execDate`, `testName` and `testType` are forwarded without checks, unlike the
            // date-range summaries above, which require both dates.
            var model = await _systemService.GetWhatApServerUsageSummaryAsync(execDate, testName, testType);
            return Ok(model);
        }
        #endregion

        #region 락52-2 - Whatap APM 차트 보기 [GET] whatap-apm-usage-summary
        /// <summary>
        /// Whatap APM 시스템 자원 사용현황 보기 [GET] whatap-apm-usage-summary
        /// GetWhatApApmUsageSummary()
        /// </summary>
        [HttpGet("whatap-apm-usage-summary")]
        [SwaggerOperation(Summary = "Whatap APM 요약 보기", Description = "Whatap APM 요약 보기")]
        public async Task<IActionResult> GetWhatApApmUsageSummary(string projectName, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("스키마명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // The start and end dates are passed through unchecked here, unlike the host, web and
            // database summaries, which reject missing dates.
            var model = await _systemService.GetWhatApApmUsageSummaryAsync(startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락52-3 - Whatap APM 차트 보기 [GET] whatap-apm-usage-chart
        /// <summary>
        /// Whatap APM 시스템 자원 사용현황 보기 [GET] whatap-apm-usage-chart
        /// GetWhatApApmUsageChart()
        /// </summary>
        [HttpGet("whatap-apm-usage-chart")]
        [SwaggerOperation(Summary = "Whatap APM 차트 보기", Description = "Whatap APM 차트 보기")]
        public async Task<IActionResult> GetWhatApApmUsageChart(string projectName, string projectCode, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("스키마명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
           
            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // `projectCode` is passed through unchecked together with the dates.
            var model = await _systemService.GetWhatApApmUsageChartAsync(projectCode, startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락52-4 - Whatap Exception List [GET] whatap-exception-list
        /// <summary>
        /// Whatap APM Exception List [GET] whatap-exception-list
        /// GetWhatApExceptionList()
        /// </summary>
        [HttpGet("whatap-exception-list")]
        [SwaggerOperation(Summary = "Whatap Exception List 보기", Description = "Whatap Exception List  보기")]
        public async Task<IActionResult> GetWhatApExceptionList(string projectName, string projectCode, string startDate, string endDate)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("스키마명 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            var projects = await _systemService.GetProjectAllListAsync(string.Empty);

            if (!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }

            HttpContext.Items["projectName"] = projectName;            
            // Same parameters as the APM chart, forwarded unchanged to the exception-list query.
            var model = await _systemService.GetWhatApExceptionListAsync(projectCode, startDate, endDate);
            return Ok(model);
        }
        #endregion

        #region 락54-2 - MySQL 버전 정보 가져오기 [GET] mysql-version
        /// <summary>
        /// MySQL 버전 정보 가져오기 [GET] mysql-version
        /// GetMySQLVersion()
        /// </summary>
        [HttpGet("mysql-version")]
        [SwaggerOperation(Summary = "MySQL 버전 정보 가져오기", Description = "MySQL 버전 정보 가져오기")]
        public async Task<IActionResult> GetMySQLVersion(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            // The MySQL diagnostic actions check only that a project name is present, not that it
            // is listed. They connect directly to the given server on fixed port 3306 instead of
            // using a stored host entry.
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }

            // The connection string is assembled from the query values, with `Charset=utf8` and
            // `ssl-mode=DISABLED` fixed for every call.
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";
            // The connection wrapper is disposed when the using block ends, after the awaited
            // query has completed and its result has been wrapped in `Ok`.
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                var version = await dc.GetMySqlVersionAsync();
                return Ok(version);
            }
        }
        #endregion
        #region 락54-3 - MySQL 실행계획 가져오기 [GET] mysql-exec-plan
        /// <summary>
        /// MySQL 실행계획 가져오기 [GET] mysql-exec-plan
        /// GetMySQLExecPlan()
        /// </summary>
        [HttpGet("mysql-exec-plan")]
        [SwaggerOperation(Summary = "MySQL 실행계획 가져오기", Description = "MySQL 실행계획 가져오기")]
        public async Task<IActionResult> GetMySQLExecPlan(string projectName, string ipAddr, string dbUserName, string dbPassword, string statement)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // The server version is fetched first and passed into the plan query, which takes
                // it as input. `statement` is forwarded as received.
                var version = await dc.GetMySqlVersionAsync();
                var execPlan = await dc.GetMySqlExecPlanAsync(version, statement);
                return Ok(execPlan);
            }
        }
        #endregion

        #region 락54-4 - MySQL Global Status 가져오기 [GET] mysql-global-status
        /// <summary>
        /// MySQL Global Status 가져오기 [GET] mysql-global-status
        /// GetMySQLGlobalStatus()
        /// </summary>
        [HttpGet("mysql-global-status")]
        [SwaggerOperation(Summary = "MySQL Global Status 가져오기", Description = "MySQL Global Status  가져오기")]
        public async Task<IActionResult> GetMySQLGlobalStatus(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }

            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // The version is read first and handed to the global-status query, as in the other
                // version-dependent MySQL actions.
                var version = await dc.GetMySqlVersionAsync();
                var execPlan = await dc.GetMySqlGlobalStatusAsync(version);
                return Ok(execPlan);
            }
        }
        #endregion

        #region 락54-5 - MySQL 프로세스리스트 가져오기 [GET] mysql-process-list
        /// <summary>
        /// MySQL 프로세스리스트 가져오기 [GET] mysql-process-list
        /// GetMySQLGetProcessList()
        /// </summary>
        [HttpGet("mysql-process-list")]
        [SwaggerOperation(Summary = "MySQL 프로세스리스트 가져오기", Description = "MySQL 프로세스리스트  가져오기")]
        public async Task<IActionResult> GetMySQLGetProcessList(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }            
            // Adds `Logging=True` and `allowPublicKeyRetrieval=true` to the base options. The
            // latter lets the connector request the server's RSA public key, which
            // `caching_sha2_password` authentication can need when SSL is disabled.
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword};Logging=True;allowPublicKeyRetrieval=true;";
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                var version = await dc.GetMySqlVersionAsync();
                var execPlan = await dc.GetMySqlProcessListAsync(version);
                return Ok(execPlan);
            }
        }
        #endregion

        #region 락54-11 - MySQL TopSQL 가져오기 [GET] mysql-top-sql
        /// <summary>
        /// MySQL TopSQL 가져오기 [GET] mysql-top-sql
        /// GetEventStatementSummaryByDigest()
        /// </summary>
        [HttpGet("mysql-top-sql")]
        [SwaggerOperation(Summary = "MySQL TopSQL 가져오기", Description = "MySQL TopSQL 가져오기")]
        public async Task<IActionResult> GetEventStatementSummaryByDigest(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }           
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword} ;Logging=True;allowPublicKeyRetrieval=true;";
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                var version = await dc.GetMySqlVersionAsync();
                // TopSQL covers the five minutes ending now, in local server time. At 14:05:00 the
                // window runs from 14:00:00 to 14:05:00, both formatted yyyy-MM-dd HH:mm:ss. A
                // database server whose clock or time zone differs sees a shifted window.
                var startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMinutes(-5));
                var endTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                var statementSummaryList = await dc.GetEventStatementSummaryByDigestAsync(version, startTime,endTime);
                return Ok(statementSummaryList);
            }
        }
        #endregion

        #region 락54-12 - MySQL Statement History [GET] mysql-statement-history
        /// <summary>
        /// MySQL Statement History 가져오기 [GET] mysql-statement-history
        /// GetEventStatementsHistory()
        /// </summary>
        [HttpGet("mysql-statement-history")]
        [SwaggerOperation(Summary = "MySQL Statement History 가져오기", Description = "MySQL Statement History 가져오기")]
        public async Task<IActionResult> GetEventStatementsHistory(string projectName, string ipAddr, string dbUserName, string dbPassword, string digest)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword};Logging=True;allowPublicKeyRetrieval=true;";
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Unlike the version-dependent actions above, no server version is read before
                // this query.
                var statementHistoryList = await dc.GetEventStatementsHistoryAsync();
                return Ok(statementHistoryList);
            }
        }
        #endregion

        #region 락54-13 - MySQL InnoDb LockWait 가져오기 [GET] mysql-innodb-lockwait
        /// <summary>
        /// MySQL InnoDb LockWait 가져오기 [GET] mysql-innodb-lockwait
        /// GetInnoDbLockWaits()
        /// </summary>
        [HttpGet("mysql-innodb-lockwait")]
        [SwaggerOperation(Summary = "MySQL InnoDb LockWait 가져오기", Description = "MySQL InnoDb LockWait 가져오기")]
        public async Task<IActionResult> GetInnoDbLockWaits(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword} ;Logging=True;allowPublicKeyRetrieval=true;";

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Lock-wait rows are read with a single query and no version lookup; the
                // connection closes when the block ends.
                var innoDbLockWaitsList = await dc.GetInnoDbLockWaitsAsync();
                return Ok(innoDbLockWaitsList);
            }
        }
        #endregion

        #region 락54-14 - MySQL Hot I/O 가져오기 [GET] mysql-hot-io
        /// <summary>
        /// MySQL Hot I/O 가져오기 [GET] mysql-hot-io
        /// GetMySQLHotIOList()
        /// </summary>
        [HttpGet("mysql-hot-io")]
        [SwaggerOperation(Summary = "MySQL Hot I/O 가져오기", Description = "MySQL Hot I/O 가져오기")]
        public async Task<IActionResult> GetMySQLHotIOList(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword};Logging=True;allowPublicKeyRetrieval=true;";

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {                
                // Hot I/O statistics use the same direct connection and fixed port as the other
                // MySQL diagnostics, with no version lookup.
                var hotIoList = await dc.GetHotIOStatistics();
                return Ok(hotIoList);
            }
        }
        #endregion

        #region 락54-15 - MySQL Wait Event 가져오기 [GET] mysql-wait-event
        /// <summary>
        /// MySQL Wait Event 가져오기 [GET] mysql-wait-event
        /// GetMySQLGlobalWaitEventStatistics()
        /// </summary>
        [HttpGet("mysql-wait-event")]
        [SwaggerOperation(Summary = "MySQL Wait Event List 가져오기", Description = "MySQL Wait Event List 가져오기")]
        public async Task<IActionResult> GetMySQLGlobalWaitEventStatistics(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword} ;Logging=True;allowPublicKeyRetrieval=true;";

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Global wait-event statistics are read in one call without a version lookup.
                var eventStatisticsList = await dc.GetGlobalWaitEventStatistics();
                return Ok(eventStatisticsList);
            }
        }
        #endregion

        #region 락54-16 - MySQL DB Usage 가져오기 [GET] mysql-db-usage
        /// <summary>
        /// MySQL DB Usage 가져오기 [GET] mysql-db-usage
        /// GetMySQLDBUsageStatisitcs()
        /// </summary>
        [HttpGet("mysql-db-usage")]
        [SwaggerOperation(Summary = "MySQL DB Usage Event List 가져오기", Description = "MySQL DB Usage List 가져오기")]
        public async Task<IActionResult> GetMySQLDBUsageStatisitcs(string projectName, string ipAddr, string dbUserName, string dbPassword)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(dbUserName) || string.IsNullOrEmpty(dbPassword))
            {
                throw new BadRequestException("IP주소, MySQL사용자명, MySQL 패스워드을 입력 후 다시 시도하시기 바랍니다.");
            }
            var connectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword};Logging=True;allowPublicKeyRetrieval=true;";

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Database usage statistics are read in one call; only the connection details come
                // from the request.
                var usageStatisticsList = await dc.GetDBUsageStatisitcs();
                return Ok(usageStatisticsList);
            }
        }
        #endregion

        #region 락54-17 - MySQL Pidstat 가져오기 [GET] mysql-pidstat
        /// <summary>
        /// MySQL PidStat 가져오기 [GET] mysql-pidstat
        /// GetMySQLPidStat()
        /// </summary>
        [HttpGet("mysql-pidstat")]
        [SwaggerOperation(Summary = "MySQL PidStat 가져오기", Description = "MySQL PidStat 가져오기")]
        public async Task<IActionResult> GetMySQLPidStat(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP주소를 입력 후 다시 시도하시기 바랍니다.");
            }
            // PidStat comes from the service by IP rather than from a direct database connection,
            // so no database credentials are needed.
            var pidStat = await _systemService.GetMySqlPidStatAsync(ipAddr);            
            return Ok(pidStat);
        }
        #endregion

        #region 락54-25 - Apache 환경 정보 가져오기 [GET] apache-setting
        /// <summary>
        /// Apache MPM Setting 정보 가져오기 [GET] apache-setting
        /// GetApacheMpmSetting()
        /// </summary>
        [HttpGet("apache-setting")]
        [SwaggerOperation(Summary = "Apache MPM Setting 정보 가져오기", Description = "MySQL MPM Setting 정보 가져오기")]
        public async Task<IActionResult> GetApacheMpmSetting(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP주소를 입력 후 다시 시도하시기 바랍니다.");
            }
            // Server settings are fetched by the service from the IP alone, here and in the Nginx,
            // MySQL and MariaDB setting actions below.
            var setting = await _systemService.GetApacheMpmSettingAsync(ipAddr);
            return Ok(setting);
        }
        #endregion

        #region 락54-26 - Nginx 환경 정보 가져오기 [GET] nginx-setting
        /// <summary>
        /// Nginx Setting 정보 가져오기 [GET] nginx-setting
        /// GetNginxSetting()
        /// </summary>
        [HttpGet("nginx-setting")]
        [SwaggerOperation(Summary = "Nginx Setting 정보 가져오기", Description = "Nginx Setting 정보 가져오기")]
        public async Task<IActionResult> GetNginxSetting(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }            
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP주소를 입력 후 다시 시도하시기 바랍니다.");
            }
            // Same IP-only contract as the Apache setting read.
            var setting = await _systemService.GetNginxSettingAsync(ipAddr);
            return Ok(setting);
        }
        #endregion

        #region 락54-18 - MySQL Setting 정보 가져오기 [GET] mysql-setting
        /// <summary>
        /// MySQL Setting 정보 가져오기 [GET] mysql-setting
        /// GetMySQLSetting()
        /// </summary>
        [HttpGet("mysql-setting")]
        [SwaggerOperation(Summary = "MySQL Setting 정보 가져오기", Description = "MySQL Setting 정보 가져오기")]
        public async Task<IActionResult> GetMySQLSetting(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP주소를 입력 후 다시 시도하시기 바랍니다.");
            }
            // Unlike the direct MySQL diagnostics above, this takes no database credentials; the
            // service reads the settings by IP.
            var setting = await _systemService.GetMySqlSettingAsync(ipAddr);
            return Ok(setting);
        }
        #endregion

        #region 락54-19 - MariaDB Setting 정보 가져오기 [GET] mariadb-setting
        /// <summary>
        /// MariaDB Setting 정보 가져오기 [GET] mariadb-setting
        /// GetMariaDBSetting()
        /// </summary>
        [HttpGet("mariadb-setting")]
        [SwaggerOperation(Summary = "MariaDB Setting 정보 가져오기", Description = "Nginx Setting 정보 가져오기")]
        public async Task<IActionResult> GetMariaDBSetting(string projectName, string ipAddr)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            if (string.IsNullOrEmpty(ipAddr))
            {
                throw new BadRequestException("IP주소를 입력 후 다시 시도하시기 바랍니다.");
            }
            // Same IP-only contract as the MySQL setting read.
            var setting = await _systemService.GetMariaDBSettingAsync(ipAddr);
            return Ok(setting);
        }
        #endregion

        #region 락59 - 알림 현황 조회 [GET] alert-summary
        /// <summary>
        /// 알림 현황 조회 [GET] alert-summary
        /// GetAlertSummary()
        /// </summary>
        [HttpGet("alert-summary")]
        [SwaggerOperation(Summary = "알림 현황 조회", Description = "알림 현황 조회")]
        public async Task<IActionResult> GetAlertSummary(string projectName, string type, string period, string userName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // `type`, `period` and `userName` are forwarded without checks; the project name is
            // the only required input.
            var model = await _systemService.GetAlertSummaryAsync(type, period, userName);
            return Ok(model);
        }
        #endregion

        #region 락60 - 알람 리스트 조건별 조회(페이징) [GET] alert-list
        /// <summary>
        /// 알람 리스트 조건별 조회(페이징) [GET] alert-list
        /// GetAlertAll()
        /// </summary>
        [HttpGet("alert-list")]
        [SwaggerOperation(Summary = "알람 리스트 조건별 조회(페이징)", Description = "type,level별 조회")]
        public async Task<IActionResult> GetAlertAll(string projectName, [FromQuery] PaginationFilter paginationFilter, string type, string level, string userName, string period, string readType, string orderBy)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // The request path without its query string becomes the base for the paging links.
            var route = Request.Path.Value;

            PaginationFilter validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

            // `readType` and `orderBy` affect only the page query. The total below is filtered by
            // `type`, `level`, `userName` and `period` alone, so it can count alerts of any read
            // state.
            var modelList = await _systemService.GetAlertListAsync(validFilter, type, level, userName, period, readType, orderBy);
            var totalRecords = await _systemService.GetCountAsync(type , level, userName, period);
            var pagedReponse = PaginationHelper.CreatePagedReponse<Backend.Models.SystemDTO.Alert>(modelList, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }
        #endregion

        #region 락61 - 알림 셋팅 정보 조회 [GET] alert-setting
        /// <summary>
        /// 알림 셋팅 정보 조회 [GET] alert-setting
        /// GetAlertSetting()
        /// </summary>
        [HttpGet("alert-setting")]
        [SwaggerOperation(Summary = "알림 셋팅 정보 조회", Description = "알림 셋팅 정보 조회")]
        public async Task<IActionResult> GetAlertSetting(string projectName, bool hostListEnabled)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // `hostListEnabled` is forwarded unchanged; what extra data it adds is decided by the
            // service.
            var model = await _systemService.GetAlertSettingAsync(hostListEnabled);
            return Ok(model);
        }
        #endregion

        #region 락62 - 알림 셋팅 정보 저장 [Put] alert-setting
        /// <summary>
        /// 알림 셋팅 정보 저장 [Put] alert-setting
        /// SaveAlertSetting()
        /// </summary>
        [HttpPut("alert-setting")]
        [SwaggerOperation(Summary = "알림 대상 서버 리스트 변경", Description = "알림 대상 서버 리스트 변경")]
        public async Task<IActionResult> SaveAlertSetting(string projectName, string hostList)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;
            // `hostList` is a single string forwarded without checks. Its format is whatever
            // `SaveAlertSettingAsync` expects.
            await _systemService.SaveAlertSettingAsync(hostList);
            return NoContent();
        }
        #endregion

        #region 락58 - 알림 상태 변경 [PUT] alert-status
        /// <summary>
        /// 알림 상태 변경 [PUT] alert-status
        /// SaveAlertStatus()
        /// </summary>
        [HttpPut("alert-status")]
        [SwaggerOperation(Summary = "알림 상태 변경", Description = "알림 상태 변경")]
        public async Task<IActionResult> SaveAlertStatus(string projectName, string id)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            // Changes the status of the alert with this `id`; neither the id nor the resulting
            // state is checked here.
            await _systemService.SaveAlertStatusAsync(id);
            return NoContent();
        }
        #endregion

        #region 락 - 서버 모니터링 프로그램이 수행 중인지를 체크 [GET] check-monitoring-timer
        /// <summary>
        /// 서버 모니터링 프로그램이 수행 중인지를 체크 [GET] check-monitoring-timer
        /// CheckMonitoringTimer()
        /// </summary>
        [HttpGet("check-monitoring-timer")]
        [SwaggerOperation(Summary = "서버 실시간 모니터링 시작 여부 체크", Description = "서버 실시간  시작 여부 체크")]
        public IActionResult CheckMonitoringTimer(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // Answers "True" or "False" as text from `bool.ToString`, not as a JSON boolean. The
            // flag belongs to the injected `TimerManager`, and its value does not depend on
            // `projectName`.
            return Ok(_timer.IsTimerStarted.ToString());
        }
        #endregion

        #region 락59-1 - 서버 모니터링 프로그램이 수행 [PUT] start-monitoring
        /// <summary>
        /// 서버 모니터링 프로그램 수행 [PUT] start-monitoring
        /// StartMonitoring()
        /// </summary>
        [HttpPut("start-monitoring")]
        [SwaggerOperation(Summary = "서버 모니터링 수행", Description = "서버 모니터링 수행")]
        public async Task<IActionResult> StartMonitoring(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;            

            List<Backend.Models.SystemDTO.Host> hostList = new List<Backend.Models.SystemDTO.Host>();
            // The tool setting and the enabled host list are both read for the current project.
            // SSH mode needs at least one enabled host, while Whatap mode schedules regardless of
            // hosts. Any other `Monitoring` value schedules nothing and still answers 200.
            var toolSetting = await _systemService.GetToolSettingAsync();
            hostList = await _systemService.GetHostListAsync(true);
            if (toolSetting.Monitoring == "SSH" && hostList.Count > 0)
            {                
                // `projectName` is passed explicitly here, in addition to being set in Items.
                await _systemService.ScheduleSaveHostUsageJob(projectName);                
            }
            else if(toolSetting.Monitoring == "Whatap")
            {
                await _systemService.ScheduleSaveApmDetailJob(projectName);                
            }

           return Ok();            
        }
        #endregion

        #region 락59-2 - 서버 모니터링 프로그램이 정지 [PUT] stop-monitoring
        /// <summary>
        /// 서버 모니터링 프로그램 정지 [PUT] stop-monitoring
        /// StopMonitoring()
        /// </summary>
        [HttpPut("stop-monitoring")]
        [SwaggerOperation(Summary = "서버 모니터링 중지", Description = "서버 모니터링 중지")]
        public async Task<IActionResult> StopMonitoring(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;            

            List<Backend.Models.SystemDTO.Host> hostList = new List<Backend.Models.SystemDTO.Host>();
            var toolSetting = await _systemService.GetToolSettingAsync();
            hostList = await _systemService.GetHostListAsync(true);
            // The branch follows the current tool setting, not the mode the job was started under.
            // In SSH mode with no enabled hosts, nothing is unscheduled.
            if (toolSetting.Monitoring == "SSH" && hostList.Count > 0)
            {
                // These key names must match the names under which the schedule calls in
                // `StartMonitoring` registered the jobs: `projectName + "_saveHostUsage"` in group
                // "monitor", and `projectName + "_saveApmDetail"` in group "whatap-monitoring".
                // `GetMonitoringJobStatus` reads the SSH key back.
                var testName = projectName + "_saveHostUsage";
                await _systemService.UnscheduleSaveHostUsageJob(testName, "monitor");
            }
            else if (toolSetting.Monitoring == "Whatap")
            {
                var testName = projectName + "_saveApmDetail";
                await _systemService.UnscheduleSaveApmDetailJob(testName, "whatap-monitoring");
            }
            return NoContent();
        }
        #endregion

        #region 락59-3 - 모니터링 Job 실행 여부 체크 [GET] check-monitoring-logging
        /// <summary>
        /// 모니터링 Job 실행 여부 체크 [GET] check-monitoring-logging
        /// GetMonitoringJobStatus()
        /// </summary>
        [HttpGet("check-monitoring-logging")]
        [SwaggerOperation(Summary = "모니터링 Job 실행 여부 체크", Description = "모니터링 Job 실행 여부 체크")]
        public async Task<IActionResult> GetMonitoringJobStatus(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
            }

            HttpContext.Items["projectName"] = projectName;
            // The result is "Y" only in SSH mode with at least one enabled host and the SSH job
            // reported running. Whatap mode always answers "N" because its job is not checked
            // here.
            string result = "N";
            var toolSetting = await _systemService.GetToolSettingAsync();
            var hostList = await _systemService.GetHostListAsync(true);    
            
            if (toolSetting.Monitoring == "SSH" && hostList.Count > 0)
            {                
                var testName = projectName + "_saveHostUsage";
                var jobStatus = await _systemService.GetJobStatusAsync(testName, "monitor");
                if (jobStatus == true)
                {
                    result = "Y";
                }                
            }

            return Ok(result);
        }
        #endregion

        #region 락64 - WHATAP 프로젝트 정보 조회 [GET] whatap-project-info
        /// <summary>
        /// WHATAP 프로젝트 정보 조회 [GET] whatap-project-info
        /// GetWhatApProjectInfo()
        /// </summary>
        [HttpGet("whatap-project-info")]
        [SwaggerOperation(Summary = "WHATAP 프로젝트 정보 조회", Description = "WHATAP 프로젝트 정보 조회")]
        public async Task<IActionResult> GetWhatApProjectInfo()
        {            
            // `TryGetValue` leaves `projectList` null when the key is missing or holds a different
            // type. ASP.NET Core then writes `Ok(null)` as 204 with no body by default.
            _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList? projectList);            
            return Ok(projectList);
        }
        #endregion
        /// <summary>
        /// Response body of `AdminLogin`. The super-user path fills only `UserGroup`, `Email` and
        /// `IsAuthSuccessful`. The project path fills every property except `ErrorMessage`, which
        /// nothing in this controller assigns.
        /// </summary>
        public class AuthResponseDto
        {
            public bool IsAuthSuccessful { get; set; }
            public string? ErrorMessage { get; set; }            
            public string? Id { get; set; }

            public string? ProjectName { get; set; }

            public string? FullName { get; set; }
            public string? Email { get; set; }
            public string? UserGroup { get; set; }

            /// <summary>
            /// Compact JWT string from `JwtSecurityTokenHandler`; null on the super-user path,
            /// which issues no token.
            /// </summary>
            public string? Token { get; set; }
            /// <summary>
            /// Same value that `AdminLogin` stores on the user with a seven-day expiry.
            /// </summary>
            public string? RefreshToken { get; set; }
            /// <summary>
            /// Remote address of the connection that performed the login.
            /// </summary>
            public string? IpAddr { get; set; }
            public string RunMode { get; set; } = "0"; // 0 : 정품(Default), 1 : 체험판
            /// <summary>
            /// Holds the `TimeSpan.Days` text computed in `AdminLogin`; the "-1" default remains on
            /// the super-user path.
            /// </summary>
            public string RemainingDay { get; set; } = "-1"; // 남은 기간       
        }
    }
}
