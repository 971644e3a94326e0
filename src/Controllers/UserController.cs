/*
 * Handles the user API under api/v{version}/user: login, logoff, token refresh, user
 * create/read/update/delete, name and email lookups, password checks and per-tester favorites.
 * Most actions follow the same steps. They validate the inputs, confirm the project name appears
 * in the list from the system service, and store the name in HttpContext.Items["projectName"]
 * before calling the user service. Login issues a signed JWT and a refresh token, then saves the
 * refresh token and its expiry on the user record. Refresh reads that stored pair back, checks it,
 * and replaces the refresh token.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Asp.Versioning;
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.License;
using Backend.Helpers.Wrappers;
using Backend.Models;
using Backend.Models.UserDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Standard.Licensing;
using Swashbuckle.AspNetCore.Annotations;

namespace Backend.Controllers;
/// <summary>
/// The version comes from the route. Simple action parameters such as projectName and id that are
/// not in a route template are bound from the query string.
/// </summary>
[Route("api/v{version:apiVersion}/user")]
[ApiController]
[ApiVersion("1.0")]
public class UserController : ControllerBase
{

    private readonly IUserService _userService;
    private readonly ISystemService _systemService;
    private readonly IMapper _mapper;
    private readonly ILogger<UserController> _logger;
    /// <summary>
    /// Its validation result feeds the trial remaining-days count and the run mode in the login
    /// response.
    /// </summary>
    private readonly ILicenseManager _licenseValidation;
    /// <summary>
    /// Counts concurrent logins. Authenticate calls LogIn on it and logs the current value.
    /// </summary>
    private readonly IConcurrentUserCalculation _concurrentUserCalculation;
    private readonly IUriService uriService;
    private readonly ITokenService _tokenService;
    /// <summary>
    /// All collaborators come from dependency injection and are only stored here. Every action
    /// works through these fields.
    /// </summary>
    public UserController(IUserService userService, IMapper mapper, ILogger<UserController> logger, ISystemService sysInfoService, ILicenseManager licenseValidation, IConcurrentUserCalculation concurrentUserCalculation, IUriService uriService, ITokenService tokenService)
    {
        _userService = userService;
        _mapper = mapper;
        _logger = logger;
        _systemService = sysInfoService;
        _licenseValidation = licenseValidation;
        _concurrentUserCalculation = concurrentUserCalculation;
        this.uriService = uriService;
        _tokenService = tokenService;
    }

    /// <summary>
    /// Anonymous so that callers without a token can log in.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("authenticate")]
    [SwaggerOperation(Summary = "사용자 로그인(인증 포함)", Description = "사용자 로그인(인증 포함)")]
    public async Task<IActionResult> Authenticate([FromBody] AuthenticateRequest model)
    {
        // A request that already carries a valid identity is rejected, so an existing session
        // cannot log in again.
        if (User.Identity.IsAuthenticated) {
            throw new BadRequestException("이미 로그인된 사용자입니다.");
        }

        if (model == null || !ModelState.IsValid) 
        {
            throw new BadRequestException("로그인 정보 입력 후 다시 시도하시기 바랍니다.");
        }

        var auth = new AuthResponseDto();
        // The project list here is filtered by the request's Customer, while every other action
        // passes an empty string.
        var projects = await _systemService.GetProjectAllListAsync(model.Customer);
        // The match uses string ==, which is ordinal and case-sensitive, so "Demo" does not match
        // "demo".
        if(!projects.Exists(x => x == model.ProjectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        // The project name is stored before the license and user calls that follow, so anything
        // reading this request item during them sees it.
        HttpContext.Items["projectName"] = model.ProjectName;
        var licenseInfo = await _licenseValidation.ValidateAsync();
        // If authentication fails inside the service, the method ends here, so no project folder
        // is created and no token is issued.
        var user = await _userService.AuthenticateAsync(model);
        var rootFolder = _systemService.GetProjectFolderPath();
        var toolSetting = await _systemService.GetToolSettingAsync();
        // The project folder is created on first login when it does not exist yet. The tool
        // setting decides which language argument is passed. A TestTool value other than the two
        // checked ones creates no folder.
        if(!Directory.Exists(Path.Combine(rootFolder, model.ProjectName)))
        {
            if(toolSetting.TestTool == "JM")
            {
                FileMgmt.CreateProjectFolder(rootFolder, model.ProjectName, "KOR");
            } else if(toolSetting.TestTool == "LR")
            {
                FileMgmt.CreateProjectFolder(rootFolder, model.ProjectName, "ENG");
            }
        }

        HttpContext.Items["fullName"] = user.FullName;
        HttpContext.Items["email"] = model.Email;
        HttpContext.Items["password"] = model.Password;
        // User가 정상 존재하는 경우 User Claims 생성
        if(_tokenService.GetClaims(user).Count > 0)
        {
            // 동시 사용자 추가
            _concurrentUserCalculation.LogIn();
            _logger.LogInformation($"현재 접속 사용자수 : {_concurrentUserCalculation.GetCurrentValue()}");
        }

        var signingCredentials = _tokenService.GetSigningCredentials();
        var claims = _tokenService.GetClaims(user);
        var tokenOptions = _tokenService.GenerateTokenOptions(signingCredentials, claims);
        // Serializes the token options into the compact JWT string returned to the client.
        var token = new JwtSecurityTokenHandler().WriteToken(tokenOptions);

        auth.ProjectName = model.ProjectName;
        auth.Id = user.Id;
        auth.UserGroup = user.UserGroup;
        auth.Email = user.Email;
        auth.FullName = user.FullName;
        auth.IpAddr = HttpContext.Connection.RemoteIpAddress.ToString();
        auth.Token = token;
        // A fresh refresh token is generated on every login and overwrites any previous one once
        // saved below.
        auth.RefreshToken = _tokenService.GenerateRefreshToken();
        auth.IsAuthSuccessful = true;
        user.RefreshToken = auth.RefreshToken;
        // Expiry is local time plus seven days, stored as a "yyyy-MM-dd HH:mm:ss" string. For
        // example, a login at 09:00 gives an expiry at 09:00 seven days later, which Refresh
        // parses back with Convert.ToDateTime.
        user.RefreshTokenExpiryTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(7));
        // Only trial licenses get a day count. Other license types keep the default "-1".
        if (licenseInfo.LicenseType == LicenseType.Trial)
        {
            // TimeSpan.Days truncates, so 2.5 days left gives "2" and 0.9 days gives "0". An
            // expired license also gives "0" rather than a negative number.
            auth.RemainingDay = (licenseInfo.ExpirationDate - DateTime.Now).Days > 0 ? (licenseInfo.ExpirationDate - DateTime.Now).Days.ToString() : "0";
        }
        auth.RunMode = licenseInfo.ProductType;
        auth.IpAddr = HttpContext.Connection.RemoteIpAddress.ToString();

        // Persists the new refresh token and its expiry. Refresh compares against these stored
        // values.
        await _userService.SaveTokenAsync(user.Id, user);

        _logger.LogInformation("사용자(" + user.FullName + ")가 로그인 하였습니다.");
        return Ok(auth);
    }

    [HttpPut("logoff")]
    [SwaggerOperation(Summary = "사용자 로그오프", Description = "사용자 로그오프")]
    public async Task<IActionResult> LogOff([FromBody] AuthenticateRequest model)
    {
        // Only ProjectName and Email are required here. Password is not checked for logoff.
        if(string.IsNullOrEmpty(model.ProjectName)) throw new BadRequestException("프로젝트명 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(model.Email)) throw new BadRequestException("이메일 정보를 입력 한 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == model.ProjectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = model.ProjectName;
        // The project item is set just before this call. The removals after it only affect the
        // rest of this request, because HttpContext.Items is per request.
        await _userService.LogOff(model);
        HttpContext.Items.Remove("projectName");
        HttpContext.Items.Remove("fullName");
        HttpContext.Items.Remove("email");
        HttpContext.Items.Remove("password");

        _logger.LogInformation("사용자 " + model.Email + " 가 로그오프 하였습니다.");
        return Ok();
    }

    [HttpPost("refresh-token")]
    [SwaggerOperation(Summary = "토큰 갱신", Description = "토큰 갱신")]
    public async Task<ActionResult> Refresh(string projectName, [FromBody]RefreshTokenDto tokenDto)
    {
        // A missing body gets a 400 with the same error shape as a failed refresh.
        if(tokenDto is null)
        {
            return BadRequest(new AuthResponseDto() { IsAuthSuccessful = false, ErrorMessage = "Invalid client request" });
        }
        HttpContext.Items["projectName"] = projectName;
        try
        {
            // Takes the principal from the presented access token. Its Name is used as the email
            // to look up the user.
            var principal = _tokenService.GetPrincipalFromExpiredToken(tokenDto.Token);
            var username = principal.Identity.Name;
            var user = await _userService.GetByEmailAsync(username); // retrieve the refresh token from a data store
            // The refresh succeeds only if the user exists, the stored refresh token equals the
            // one sent, and the stored expiry is still in the future.
            if (user == null || 
                user.RefreshToken != tokenDto.RefreshToken || 
                Convert.ToDateTime(user.RefreshTokenExpiryTime) <= DateTime.Now)
                return BadRequest(new AuthResponseDto() { IsAuthSuccessful = false, ErrorMessage = "Invalid client request" });

            var signingCredentials = _tokenService.GetSigningCredentials();
            var claims = _tokenService.GetClaims(user);
            var tokenOptions = _tokenService.GenerateTokenOptions(signingCredentials, claims);
            var token = new JwtSecurityTokenHandler().WriteToken(tokenOptions);
            // The refresh token is replaced, but RefreshTokenExpiryTime is left unchanged. The
            // seven-day window set at login therefore still applies after any number of refreshes.
            user.RefreshToken = _tokenService.GenerateRefreshToken();
            await _userService.SaveTokenAsync(user.Id, user);

            return Ok(new AuthResponseDto()
            {
                Token = token,
                RefreshToken = user.RefreshToken,
                IsAuthSuccessful = true
            });
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }
    }

    [HttpPost("register")]
    [SwaggerOperation(Summary = "사용자 등록", Description = "사용자 등록")]
    public async Task<IActionResult> AddUser(string projectName, [FromBody] AddUser model)
    {
        // ModelState reflects the data annotations on AddUser. Any validation error rejects the
        // request before the project lookup.
        if (model == null || !ModelState.IsValid)
        {   
            throw new BadRequestException("모델 정보 입력 후 다시 시도하시기 바랍니다.");
        }

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        var user = _mapper.Map<User>(model);
        // AddAsync returns the new user's id. It is copied into the model so the response body
        // shows it.
        var maxId = await _userService.AddAsync(user);
        //Json 결과 확인을 위해 ID를 저장함
        model.Id = maxId.ToString();
        // Answers 201 with the id in the route values and the submitted model as the body.
        return CreatedAtAction(nameof(model), new { Id = maxId }, model);
    }

    [HttpGet]
    [SwaggerOperation(Summary = "사용자 리스트 조회", Description = "사용자 리스트 조회")]
    public async Task<IActionResult> GetUserAll(string projectName, [FromQuery] PaginationFilter paginationFilter, [FromQuery] UserSearchCriteria searchCritearia)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트명 입력 후 다시 시도하시기 바랍니다.");
        // This try also surrounds the project check, so a missing project reaches the catch and
        // returns 500 instead of a not-found error.
        try
        {
            var projects = await _systemService.GetProjectAllListAsync(String.Empty);
            if(!projects.Exists(x => x == projectName))
            {
                throw new NotFoundException("프로젝트 정보가 없습니다.");
            }
            HttpContext.Items["projectName"] = projectName;

            var route = Request.Path.Value;
            // Builds a fresh filter from the query's page number and size, and uses it for both
            // the query and the paged response.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var users = await _userService.GetAllAsync(validFilter, searchCritearia);
            // The total is counted with the same search criteria as the page query, so the page
            // links match the filtered result.
            var totalRecords = await _userService.CountAsync(searchCritearia);
            // The request path is passed along so the paged response can build page links from it.
            var pagedReponse = PaginationHelper.CreatePagedReponse<User>(users, validFilter, totalRecords, uriService, route);
            return Ok(pagedReponse);
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }
    }

    [HttpGet("teamlist")]
    [SwaggerOperation(Summary = "사용자 리스트 조회", Description = "사용자 리스트 조회")]
    public async Task<IActionResult> GetUsers(string projectName, string team)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트명 입력 후 다시 시도하시기 바랍니다.");
        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        // The team value is passed through without checks, so a null or empty team goes to the
        // service as given.
        var users = await _userService.GetUsersAsync
        (team);
        return Ok(users);
    }

    [HttpGet("{id}")]
    [SwaggerOperation(Summary = "ID별 사용자 조회", Description = "ID별 사용자 조회")]
    public async Task<IActionResult> GetUserById(string projectName, string id)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트명 입력 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(id)) throw new BadRequestException("ID 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        var model = await _userService.GetByIdAsync(id);
        var user = _mapper.Map<EditUser>(model);
        // user가 정상이면 email 정보가 있어야 함
        if(string.IsNullOrEmpty(user.Email)) {
            return BadRequest("해당 사용자가 없습니다.");
        }
        return Ok(user);
    }

    [HttpPut("{id}")]
    [SwaggerOperation(Summary = "사용자 정보 저장", Description = "사용자 정보 저장")]
    public async Task<IActionResult> SaveUser(string projectName, string id, [FromBody] EditUser model)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트명 입력 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(id)) throw new BadRequestException("ID 입력 후 다시 시도하시기 바랍니다.");
        if(model == null || !ModelState.IsValid) throw new BadRequestException("모델 정보 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        var user = _mapper.Map<User>(model);
        // The id from the route overrides any id in the body before saving.
        user.Id = id;
        await _userService.SaveAsync(id, user);
        return NoContent();
    }

    [HttpDelete("{id}")]
    [SwaggerOperation(Summary = "사용자 정보 삭제", Description = "사용자 정보 삭제")]
    public async Task<IActionResult> DeleteUser(string projectName, string id)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(id)) throw new BadRequestException("ID정보 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        var user = await _userService.GetByIdAsync(id);
        // The user is looked up first. A null result or an empty Id returns 400 and nothing is
        // deleted.
        if(user == null || string.IsNullOrEmpty(user.Id)) {
            return BadRequest("ID정보 확인 후 다시 시도하시기 바랍니다.");
        }
        await _userService.DeleteAsync(id);
        return NoContent();
    }

    [HttpGet("email")]
    [SwaggerOperation(Summary = "사용자 이메일 조회", Description = "사용자 이메일 조회")]
    public async Task<IActionResult> GetEmail(string projectName, string lastName, string firstName)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(lastName) || string.IsNullOrEmpty(firstName)) throw new BadRequestException("성, 이름 정보를 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        var eMail = await _userService.GetEmailAsync(lastName, firstName);
        // An empty or null email from the lookup is reported as a 400.
        if(string.IsNullOrEmpty(eMail)) {
            return BadRequest("성, 이름 정보를 확인 한 후 다시 시도하시기 바랍니다.");
        }
        return Ok(eMail);
    }

    [HttpGet("id")]
    [SwaggerOperation(Summary = "사용자 ID 조회", Description = "사용자 ID 조회")]
    public async Task<IActionResult> GetIdByFullName(string projectName, string lastName, string firstName)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(lastName) || string.IsNullOrEmpty(firstName)) throw new BadRequestException("성, 이름 정보를 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        var id = await _userService.GetIdByFullNameAsync(lastName, firstName);
        // Same rule as the email lookup: an empty id result returns 400.
        if(string.IsNullOrEmpty(id)) {
            return BadRequest("성, 이름 정보를 입력 후 다시 시도하시기 바랍니다.");
        }
        return Ok(id);
    }

    [HttpGet("emailcheck")]
    [SwaggerOperation(Summary = "사용자 이메일 중복 여부 조회", Description = "사용자 이메일 중복 여부 조회")]
    public async Task<IActionResult> CheckEmail(string projectName, string eMail)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(eMail)) throw new BadRequestException("이메일 정보 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        // Returns the service's count as is, so the caller decides whether a value above zero
        // means the address is taken.
        var count = await _userService.CheckEmailAsync(eMail);
        return Ok(count);
    }

    [HttpPut("passwordchange")]
    [SwaggerOperation(Summary = "패스워드 변경", Description = "사용자 이메일 기반 패스워드 변경")]
    public async Task<IActionResult> ChangePasswordByEmail(string projectName, string eMail, string newPassword)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(eMail) || string.IsNullOrEmpty(newPassword)) throw new BadRequestException("이메일 정보, 신규 패스워드 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        // The status from the service is returned with 200 whatever its value.
        var status = await _userService.UpdatePasswordByEmailAsync(eMail, newPassword);
        return Ok(status);
    }

    [HttpGet("passwordcheck")]
    [SwaggerOperation(Summary = "패스워드 정상 여부 조회", Description = "패스워드 변경 시 기존 패스워드 정상 여부 조회")]
    public async Task<IActionResult> CheckPassword(string projectName, string eMail, string oldPassword)
    {
        if(string.IsNullOrEmpty(projectName)) throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(eMail)) throw new BadRequestException("이메일 정보 입력 후 다시 시도하시기 바랍니다.");
        if(string.IsNullOrEmpty(oldPassword)) throw new BadRequestException("기존 패스워드 정보 입력 후 다시 시도하시기 바랍니다.");

        var projects = await _systemService.GetProjectAllListAsync(String.Empty);
        if(!projects.Exists(x => x == projectName))
        {
            throw new NotFoundException("프로젝트 정보가 없습니다.");
        }
        HttpContext.Items["projectName"] = projectName;
        // Returns the service's result for the email and old password pair with 200. The caller
        // reads the result to learn whether the password matched.
        var status = await _userService.CheckPasswordAsync(eMail, oldPassword);
        return Ok(status);
    }

    [HttpGet("favorite")]
    [SwaggerOperation(Summary = "테스터별 즐겨찾기 조회", Description = "reference: serviceTest/scenarioTest/perfTest")]
    public async Task<IActionResult> GetFavorite(string projectName, string reference, string tester)
    {
        // The favorite endpoints only require a non-empty project name. Unlike the user endpoints,
        // they do not check it against the project list.
        if(String.IsNullOrEmpty(projectName)){
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");   
        }
        HttpContext.Items["projectName"] = projectName;
        // Reference and tester are passed through unchecked. The endpoint description lists
        // serviceTest, scenarioTest and perfTest as reference values.
        var modelList = await _userService.GetFavoriteAsync(reference, tester);
        return Ok(modelList);
    }

    [HttpPost("favorite")]
    [SwaggerOperation(Summary = "테스터별 즐겨찾기 생성", Description = "테스터별 즐겨찾기 생성")]
    public async Task<IActionResult> AddFavorite(string projectName, [FromBody] Favorite model)
    {
        if(String.IsNullOrEmpty(projectName)){
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");   
        }
        HttpContext.Items["projectName"] = projectName;
        // As with AddUser, the returned id is written into the model so the 201 body carries it.
        var maxId = await _userService.AddFavoriteAsync(model);
        //Json 결과 확인을 위해 ID를 저장함
        model.Id = maxId.ToString();
        return CreatedAtAction(nameof(model), new { Id = maxId }, model);
    }

    [HttpPut("favorite")]
    [SwaggerOperation(Summary = "테스터별 즐겨찾기 저장", Description = "테스터별 즐겨찾기 저장")]
    public async Task<IActionResult> SaveFavorite(string projectName, [FromBody] Favorite model)
    {
        if(String.IsNullOrEmpty(projectName)){
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");   
        }
        HttpContext.Items["projectName"] = projectName;
        // The whole body is handed to the service. The id the service acts on comes from the
        // model.
        await _userService.SaveFavoriteAsync(model);
        return NoContent();
    }

    [HttpDelete("favorite")]
    [SwaggerOperation(Summary = "테스터별 즐겨찾기 삭제", Description = "테스터별 즐겨찾기 삭제")]
    public async Task<IActionResult> DeleteFavorite(string projectName, string id)
    {
        if(String.IsNullOrEmpty(projectName)){
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");   
        }
        HttpContext.Items["projectName"] = projectName;
        // The id is not checked for empty before the delete call.
        await _userService.DeleteFavoriteAsync(id);
        return NoContent();
    }

    /// <summary>
    /// Body for refresh-token: the access token that was issued plus the refresh token returned
    /// with it.
    /// </summary>
    public class RefreshTokenDto
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Response shape for both login and refresh. Refresh fills only Token, RefreshToken and
    /// IsAuthSuccessful, or ErrorMessage on failure.
    /// </summary>
    public class AuthResponseDto
    {
        public bool IsAuthSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string Id { get; set; }
        public string ProjectName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string UserGroup { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public string IpAddr { get; set; }
        /// <summary>
        /// Stays "0" when the response is built outside login, such as on refresh.
        /// </summary>
        public string RunMode { get; set; } = "0";
        /// <summary>
        /// "-1" marks a non-trial license, or a response built outside login, where no day count
        /// applies.
        /// </summary>
        public string RemainingDay { get; set; } = "-1";
    }
}
