/*
 * Exposes utility HTTP endpoints under one versioned route: spreadsheet, JSON, Python, JMX and CSV
 * uploads that are checked and then handed to the file service, template and script downloads,
 * chat message storage, email sending, report generation, two AI question endpoints and a
 * recording web proxy. Most actions first require a non-empty projectName, reject the request with
 * BadRequestException otherwise, and store the name in HttpContext.Items before doing anything
 * else. The controller keeps no state of its own between requests; all of that lives in the
 * injected services. The proxy actions depend on call order: webproxy-start has to run before
 * webproxy-stop, and webproxy-stop then turns every file in _proxyPath into a test message.
 */
#nullable disable
using Asp.Versioning;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Models.UserDTO;
using Backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.SemanticKernel;
using OllamaSharp;
using OllamaSharp.Models.Chat;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.IO;
using System.Linq;
using static Backend.Helpers.Util;
using MessageReplayDTO = Backend.Models.MessageReplayDTO;
using ReportDTO = Backend.Models.ReportDTO;

namespace Backend.Controllers;

/// <summary>
/// The {version:apiVersion} segment is matched against the single ApiVersion 1.0 declared below, so
/// every action in this class shares the api/v…/util prefix.
/// </summary>
[Route("api/v{version:apiVersion}/util")]
[ApiController]
[ApiVersion("1.0")]
public class UtilsController : ControllerBase
{
    private readonly ILogger<UtilsController> _logger;
    private readonly IFileService _fileService;
    private readonly IAutoRestService _autorestService;
    private readonly IUserService _userService;
    private readonly IReportService _reportService;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly IEmailService _emailService;
    private readonly IWebProxyManager _webProxyManager;
    /// <summary>
    /// Supplies ProxyPort as a string; the proxy start and port-status actions parse it with
    /// decimal.Parse, so it must hold digits only.
    /// </summary>
    private readonly IUserOption _uOptions;
    private readonly GeminiSettings _geminiSetting;
    private readonly OllamaApiClient _ollamaClient;
    /// <summary>
    /// Model name assigned to the Ollama client on every getanswer1 call; it is fixed once, in the
    /// constructor.
    /// </summary>
    private readonly string _chatModel;
    private readonly Mscc.GenerativeAI.Web.IGenerativeModelService _generativeModelService;

    /// <summary>
    /// Folder of proxy log files that StopWebProxy reads after stopping the proxy; each file there
    /// becomes one test message.
    /// </summary>
    public const string _proxyPath = @"C:\temp\logs\proxylogs";
    public UtilsController(IFileService fileService
                        , IAutoRestService autorestService
                        , IWebHostEnvironment webHostEnvironment
                        , IUserService userService
                        , IEmailService emailService
                        , IReportService reportService
                        , IConfiguration configuration
                        , IWebProxyManager webProxyManager = null
                        , IUserOption uOptions = null
                        , IOptions<GeminiSettings> geminiSetting = null
                        , ILogger<UtilsController> logger = null
                        , OllamaApiClient ollamaClient = null
                        , Mscc.GenerativeAI.Web.IGenerativeModelService generativeModelService = null)
    {
        _fileService = fileService;
        _autorestService = autorestService;
        _webHostEnvironment = webHostEnvironment;
        _userService = userService;
        _emailService = emailService;
        _reportService = reportService;
        _webProxyManager = webProxyManager;
        _uOptions = uOptions;
        _geminiSetting = geminiSetting.Value;
        _logger = logger;
        _ollamaClient = ollamaClient;
        // Reads the model id from the "Ollama:ModelId" configuration key and falls back to
        // "llama3.1:latest" when the key is missing or null.
        _chatModel = configuration["Ollama:ModelId"] ?? "llama3.1:latest";
        _generativeModelService = generativeModelService;        
    }

    [AllowAnonymous]
    [HttpPost("autorest")]
    [SwaggerOperation(Summary = "AutoRest 수행", Description = "Swagger에서 생성한 파일 사용, version은 2 또는 3")]
    [Authorize(Roles = "관리자")]
    public async Task<IActionResult> RunAutoRest(string projectName
                                                , IFormFile formFile, int version = 3)
    {
        // Same guard as in the other project-scoped actions: an empty or null projectName stops
        // the request before any file is read or saved.
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        // Puts the project name into the per-request item bag, so other code running for this same
        // request can read which project it targets.
        HttpContext.Items["projectName"] = projectName;

        // Only 2 and 3 pass; for example version=1 or version=4 fails the second test and is
        // rejected.
        if (String.IsNullOrEmpty(version.ToString()) || (version != 2 && version != 3))
        {
            throw new BadRequestException("version 정보(2/3)를 입력 후 다시 시도하시기 바랍니다.");
        }

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 없거나 사이즈가 0입니다.");
        }
        else
        {
            // This is a substring test on the whole name, not an extension test: "spec.json" and
            // "spec.yaml" pass, and so does any name that merely contains one of those strings,
            // while "spec.yml" is rejected.
            if (!formFile.FileName.Contains(".json") && !formFile.FileName.Contains(".yaml"))
            {
                throw new BadRequestException("파일 확장자가 json/yaml이 아닙니다.");
            }
        }

        // The file is saved first, under the "autorest" folder name; the next line rebuilds its
        // expected full path from that same folder name below WebRootPath/download/attachment.
        await _fileService.SaveFileAsync(formFile, "autorest");
        string fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "autorest", formFile.FileName);
        // AutoRest receives the full disk path built above, not the uploaded stream, so it runs
        // only after the save has finished.
        await _autorestService.RunAutoRestAsync(projectName, fileName, version);
        return NoContent();
    }

    [HttpPost("upload/apm")]
    [SwaggerOperation(Summary = "APM 관리목록 템플릿 업로드", Description = "filterList : 업로드 제외대상 리스트")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> UploadApmDataTemplate(string projectName
                                                        , IFormFile formFile, string filter)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        // The extension comparison ignores case, so "list.XLSX" is accepted and "list.xls" or
        // "list.csv" is rejected.
        if (!Path.GetExtension(formFile.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("엑셀 파일(.xlsx)이 아닙니다.");
        }

        // The whole upload is buffered in memory, the buffer is passed to the service, and it is
        // disposed when the service call returns; filter is passed through as given, including
        // null.
        using (var stream = new MemoryStream())
        {
            await formFile.CopyToAsync(stream);
            await _fileService.UploadApmDataTemplateAsync(stream, filter);
        }
        return NoContent();
    }

    [HttpGet("download/apm")]
    [SwaggerOperation(Summary = "APM 관리목록 템플릿 다운로드", Description = "")]
    public IActionResult DownloadApmFile(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // A "~/" path is resolved against the web root, so the template has to sit under
        // wwwroot/template/apm; the last argument is the file name the browser is offered.
        return File("~/template/apm/APM데이터_템플릿.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "APM데이터_템플릿.xlsx");
    }

    [HttpPost("upload/scenariotest")]
    [SwaggerOperation(Summary = "시나리오테스트 관리목록 템플릿 업로드", Description = "")]
    public async Task<IActionResult> UploadScenarioTestCaseTemplate(string projectName, IFormFile formFile)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }
        if (!Path.GetExtension(formFile.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("엑셀 파일(.xlsx)이 아닙니다.");
        }
        // Same in-memory buffering as the APM upload, but no exclusion filter is passed to this
        // service method.
        using (var stream = new MemoryStream())
        {
            await formFile.CopyToAsync(stream);
            await _fileService.UploadScenarioTestCaseTemplateAsync(stream);
        }
        return NoContent();
    }

    [HttpGet("download/scenariotest")]
    [SwaggerOperation(Summary = "시나리오테스트 관리목록 템플릿 다운로드", Description = "")]
    public IActionResult DownloadScenarioTestCaseTemplate(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // Served from wwwroot/template/scenariotest with the Excel OpenXML content type.
        return File("~/template/scenariotest/시나리오테스트대상목록_템플릿.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "시나리오테스트대상목록_템플릿.xlsx");
    }

    [HttpPost("upload/perftest")]
    [Authorize(Roles = "관리자, 테스터")]
    [SwaggerOperation(Summary = "성능테스트케이스관리목록 템플릿 업로드", Description = "")]
    public async Task<IActionResult> UploadPerformanceTestCaseTemplate(string projectName, IFormFile formFile)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }
        if (!Path.GetExtension(formFile.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("엑셀 파일(.xlsx)이 아닙니다.");
        }
        using (var stream = new MemoryStream())
        {
            await formFile.CopyToAsync(stream);
            await _fileService.UploadPerformanceTestCaseTemplateAsync(stream);
        }
        return NoContent();
    }

    [HttpGet("download/perftest")]
    [SwaggerOperation(Summary = "성능테스트케이스관리목록 템플릿 다운로드", Description = "")]
    public IActionResult DownloadPerformanceTestCaseTemplate(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The performance test template is served from the generic wwwroot/template/test folder.
        return File("~/template/test/테스트대상목록_템플릿.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "테스트대상목록_템플릿.xlsx");
    }

    [HttpPost("upload/service")]
    [Authorize(Roles = "관리자, 테스터")]
    [SwaggerOperation(Summary = "API관리목록 템플릿 업로드", Description = "")]
    public async Task<IActionResult> UploadApiMgmtTemplate(
     string projectName, IFormFile formFile)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        if (!Path.GetExtension(formFile.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("엑셀 파일(.xlsx)이 아닙니다.");
        }

        // This is the only upload action that catches its own errors. Any exception thrown while
        // copying or importing turns into a 500 response carrying the exception message, instead
        // of propagating to the rest of the pipeline.
        try
        {
            using (var stream = new MemoryStream())
            {
                await formFile.CopyToAsync(stream);
                await _fileService.UploadApiMgmtTemplateAsync(stream);
            }
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }

        return NoContent();
    }
    
    [HttpGet("download/service")]
    [SwaggerOperation(Summary = "서비스 관리목록 템플릿 다운로드", Description = "")]
    public IActionResult DownloadServiceMgmtTemplate(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The service list template is served from wwwroot/template/service.
        return File("~/template/service/서비스관리목록_템플릿.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "서비스관리목록_템플릿.xlsx");
    }

    [HttpPost("upload/user")]
    [Authorize(Roles = "관리자, 테스터")]
    [SwaggerOperation(Summary = "사용자 관리목록 템플릿 업로드", Description = "")]
    public async Task<IActionResult> UploadUserMgmtTemplate(
     string projectName, IFormFile formFile)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        if (!Path.GetExtension(formFile.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("엑셀 파일(.xlsx)이 아닙니다.");
        }

        // The user list spreadsheet is buffered in memory and imported by the user-template
        // service method.
        using (var stream = new MemoryStream())
        {
            await formFile.CopyToAsync(stream);
            await _fileService.UploadUserMgmtTemplateAsync(stream);
        }
        return NoContent();
    }

    [HttpGet("download/user")]
    [SwaggerOperation(Summary = "사용자 관리목록 템플릿 다운로드", Description = "")]
    public IActionResult DownloadUserMgmtTemplate(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The user list template is served from wwwroot/template/user.
        return File("~/template/user/사용자목록_템플릿.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "사용자목록_템플릿.xlsx");
    }

    [HttpGet("chat")]
    [SwaggerOperation(Summary = "쳇팅 메시지 불러오기", Description = "쳇팅 메시지 불러오기")]
    public async Task<IActionResult> GetConversation(string projectName, string currentUserId, string contactId)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // Only contactId is required here; currentUserId is passed to the service even when it is
        // empty.
        if (String.IsNullOrEmpty(contactId))
        {
            throw new BadRequestException("사용자 아이디 입력 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // Whatever the service returns for the pair of users is sent back unchanged with status
        // 200.
        var message = await _userService.GetConverationAsync(currentUserId, contactId);

        return Ok(message);
    }

    [HttpPost("chat")]
    [SwaggerOperation(Summary = "챗팅 메시지 저장", Description = "챗팅 메지지 저장")]
    public async Task<IActionResult> SaveMessage(string projectName, [FromBody] ChatMessage message)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // A missing or unbindable body leaves message null, and the request is rejected before the
        // service is called.
        if (message == null)
        {
            throw new BadRequestException("챗팅 정보 입력 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        await _userService.SaveMessageAsync(message);

        return NoContent();
    }

    [HttpDelete("chat/{id}")]
    [SwaggerOperation(Summary = "챗팅 메시지 삭제", Description = "챗팅 메지지 삭제")]
    public async Task<IActionResult> DeleteMessage(string projectName, string id)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        if (String.IsNullOrEmpty(id))
        {
            throw new BadRequestException("메시지ID 정보 입력 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // Deletes a single message by its id; projectName is validated but not passed to the
        // service.
        await _userService.DeleteMessageAsync(id);

        return NoContent();
    }


    [HttpDelete("chat")]
    [SwaggerOperation(Summary = "챗팅 전체 메시지 삭제", Description = "챗팅 전체 메지지 삭제")]
    public async Task<IActionResult> DeleteMessageAll(string projectName, string currrentUserId, string contactId)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // Both participants are required because the service deletes the whole conversation
        // between the two of them.
        if (String.IsNullOrEmpty(currrentUserId) || String.IsNullOrEmpty(contactId))
        {
            throw new BadRequestException("보내는사람ID, 받는사람ID 정보 입력 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        await _userService.DeleteMessageAllAsync(currrentUserId, contactId);

        return NoContent();
    }

    [HttpPut("send-email")]
    [SwaggerOperation(Summary = "이메일 보내기", Description = "이메일 보내기")]
    public async Task<IActionResult> SendEmail(string projectName, string to, string subject, string html, IFormFile? formFile = null)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }

        if (String.IsNullOrEmpty(to) || String.IsNullOrEmpty(subject) || String.IsNullOrEmpty(html))
        {
            throw new BadRequestException("이메일 수신자/제목/내용을 입력한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The attachment is optional. When it is present it is saved under the "attachment" folder
        // and its full path is passed to the email service. When it is absent, fileName stays
        // null.
        if (formFile != null)
        {
            await _fileService.SaveFileAsync(formFile, "attachment");
        }

        string? fileName = null;
        if (formFile != null)
        {
            fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);
        }

        await _emailService.SendEmailAsync(to, subject, html, fileName);

        return NoContent();
    }


    [HttpPut("send-admin-email")]
    [SwaggerOperation(Summary = "관리자 이메일 정보 보내기", Description = "관리자 이메일 정보 보내기")]
    public async Task<IActionResult> SendAdminEmail(string to, string subject, string html, IFormFile? formFile = null)
    {
        // Unlike SendEmail, this action takes no projectName and so never sets HttpContext.Items.
        if (String.IsNullOrEmpty(to) || String.IsNullOrEmpty(subject) || String.IsNullOrEmpty(html))
        {
            throw new BadRequestException("이메일 수신자/제목/내용/사용자명/패스워드를 입력한 후 다시 시도하시기 바랍니다.");
        }

        if (formFile != null)
        {
            await _fileService.SaveFileAsync(formFile, "attachment");
        }

        string? fileName = null;
        if (formFile != null)
        {
            fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "attachment", formFile.FileName);
        }

        await _emailService.SendAdminEmailAsync(to, subject, html, fileName);

        return NoContent();
    }

    [HttpPut("upload/postman")]
    [SwaggerOperation(Summary = "POSTMAN JSON 파일 업로드", Description = "")]
    public async Task<IActionResult> UploadPostManJsonFile(string projectName, IFormFile formFile)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        // Only a .json extension is accepted here, in any letter case.
        if (!Path.GetExtension(formFile.FileName).Equals(".json", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("JSON 파일(.json)이 아닙니다.");
        }

        // Saved under the "postman" folder; the import below reads the file back from the rebuilt
        // full path, together with the project name.
        await _fileService.SaveFileAsync(formFile, "postman");
        string fileName = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", "postman", formFile.FileName);
        await _fileService.UploadPostManJsonFileAsync(projectName, fileName);

        return NoContent();
    }

    [HttpPost("upload/pythonfile")]
    [SwaggerOperation(Summary = "Selenium 테스트 스크립트 업로드", Description = "Selenium에서 작성된 python 스크립트 업로드")]
    public async Task<IActionResult> SaveSeleniumPythonFile(string projectName, IFormFile formFile, string id, string testCase, string tester)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        // The name must equal id_testCase.py exactly, using case-sensitive string equality. For
        // example, id T01 and testCase Login require "T01_Login.py", so "t01_login.py" fails even
        // though its extension passes the case-insensitive check.
        if (!Path.GetExtension(formFile.FileName).Equals(".py", StringComparison.OrdinalIgnoreCase)
            || formFile.FileName != $"{id}_{testCase}.py")
        {
            throw new BadRequestException($"적합한 Selenium Python 파일({id}_{testCase}.py)이 아닙니다.");
        }

        if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(testCase))
        {
            throw new BadRequestException("테스트ID, 기능명 입력 후 다시 시도하시기 바랍니다.");
        }

        // Reads the file to its end and accepts it if any line contains the selenium webdriver
        // import; a file without that line is rejected.
        using (StreamReader reader = new StreamReader(formFile.OpenReadStream()))
        {
            bool valid = false;
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains("from selenium import webdriver"))
                {
                    valid = true;
                }
            }
            if (!valid)
            {
                throw new BadRequestException("Selenium 스크립트에 오류가 있습니다. 확인바랍니다.");
            }
        }

        // Stores the validated script under the given test id and test case, recording who
        // uploaded it.
        await _fileService.SaveFileToProjectAsync(formFile, id, testCase, tester);
        return NoContent();
    }


    [HttpPut("upload/jmxfile")]
    [SwaggerOperation(Summary = "Jmeter 테스트 스크립트 업로드", Description = "Jmeter에서 작성된 jmx 스크립트 업로드")]
    public async Task<IActionResult> SaveJmeterJmxFile(string projectName, IFormFile formFile, string testId, string testCase, string tester)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (formFile == null || formFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        // Same exact-name rule as the Python upload: testId T01 and testCase Login require
        // "T01_Login.jmx".
        if (!Path.GetExtension(formFile.FileName).Equals(".jmx", StringComparison.OrdinalIgnoreCase)
            || formFile.FileName != $"{testId}_{testCase}.jmx")
        {
            throw new BadRequestException($"적합한 jmeter JMX 파일({testId}_{testCase}.jmx)이 아닙니다.");
        }

        if (String.IsNullOrEmpty(testId) || String.IsNullOrEmpty(testCase))
        {
            throw new BadRequestException("테스트ID, 기능명 입력 후 다시 시도하시기 바랍니다.");
        }

        using (StreamReader reader = new StreamReader(formFile.OpenReadStream()))
        {
            // Set when at least one line names an HTTP sampler and also contains the test case
            // name, for example a line holding both "HttpTestSampleGui" and "Login".
            bool tranexist = false;
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains("HttpTestSampleGui") && line.Contains(testCase))
                {
                    tranexist = true;
                }
            }
            if (!tranexist)
            {
                throw new BadRequestException($"트랜잭션명이 잘못되었습니다. 수정 후 다시 시도하시기 바랍니다.");
            }
        }
        // The JMX file is saved only after its sampler check has passed.
        await _fileService.SaveFileToProjectAsync(formFile, testId, testCase, tester);
        return NoContent();
    }

    [HttpGet("download/loadrunner-script")]
    [SwaggerOperation(Summary = "loadrunner 테스트 스크립트 다운로드", Description = "테스트 스크립트 템플릿 다운 후 Vgen에서 편집")]
    public async Task<IActionResult> DownloadLrScriptFile(string projectName, string id, string testCase)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The path starts at the filesystem root, so GetFullPath resolves it against the root of
        // the current drive, not against the web root; the folder name is id_testCase, for example
        // T01_Login.
        string physicalPath = Path.GetFullPath($"/testmanager/project/{projectName}/200_DESIGN/220_SCRIPT-DESIGN/{id}_{testCase}");
        if (!Directory.Exists(physicalPath))
        {
            throw new FileNotFoundException($"테스트 스크립트가 없습니다.");
        }

        // The archive is written next to the script folder, for example .../T01_Login.zip beside
        // .../T01_Login.
        string zipFile = $"{physicalPath}.zip";

        // Any archive left from an earlier request is removed first, so the zip built next
        // reflects the folder's current contents.
        if (System.IO.File.Exists(zipFile))
        {
            System.IO.File.Delete(zipFile);
        }

        ZipDirectory(physicalPath, zipFile);

        // The browser receives the archive as id_testCase.zip, whatever the path on disk.
        var archiveName = $"{id}_{testCase}.zip";
        return PhysicalFile(zipFile, "application/zip", archiveName);

    }

    [HttpGet("download/jmeter-script")]
    [SwaggerOperation(Summary = "Jmeter 테스트 스크립트 다운로드", Description = "테스트 스크립트 템플릿 다운 후 Jmeter에서 편집")]
    public async Task<IActionResult> DownloadJmeterScriptFile(string projectName, string id, string testCase)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // The middle folder name comes from the enum member's name through ToString, so renaming
        // that member changes the path searched.
        string physicalPath = Path.GetFullPath($"/testmanager/project/{projectName}/200_설계/230_시나리오설계/{PerfTestType.단위부하.ToString()}/{id}_{testCase}.jmx");

        var archiveName = $"{id}_{testCase}.jmx";
        // The .jmx file is streamed from disk as a generic binary download.
        return PhysicalFile(physicalPath, "application/octet-stream", archiveName);
    }

    [HttpPut("upload/jmeter-datafile")]
    [SwaggerOperation(Summary = "Jmeter 테스트 데이터 업로드", Description = "Jmeter 데이터 파일 수정 후 업로드")]
    [Authorize(Roles = "관리자, 테스터")]
    public async Task<IActionResult> SaveJmeterCsvFile(string projectName, IFormFile csvFile, string testCase)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (csvFile == null || csvFile.Length <= 0)
        {
            throw new BadRequestException("파일이 비어있습니다.");
        }

        if (!Path.GetExtension(csvFile.FileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
        {
            throw new BadRequestException("적합한 데이터 파일(.csv)이 아닙니다.");
        }
        // The test case is the only identifier passed along; projectName is validated here but not
        // given to the service.
        if (String.IsNullOrEmpty(testCase))
        {
            throw new BadRequestException("테스트케이스 입력 후 다시 시도하시기 바랍니다.");
        }

        await _fileService.SaveCsvFileToProjectAsync(csvFile, testCase);
        return NoContent();
    }

    [HttpGet("report")]
    [SwaggerOperation(Summary = "리포트 출력", Description = "format : HTML4.0/HTML5/MHTML/PDF/IMAGE/EXCEL/EXCELOPENXML/WORD/WORDOPENXML/CSV/XML , reportName : 서비스테스트현황/서비스테스트대상목록/서비스테스트결함목록/종합상황판/수행팀별시나리오테스트현황/우선순위별시나리오테스트현황/시나리오테스트대상목록/시나리오테스트결함목록/성능테스트현황/단위부하현황/목표부하현황/과부하현황/모니터링요약/모니터링상세/테스트집합현황")]
    public async Task<IActionResult> GetReportAsync(string projectName, [FromQuery] ReportDTO.SearchCriteria searchCriteria)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // searchCriteria is bound from the query string; Format and ReportName must both be
        // present before the report is generated.
        if (String.IsNullOrEmpty(searchCriteria.Format) || String.IsNullOrEmpty(searchCriteria.ReportName))
        {
            throw new BadRequestException("포맷 유형과 리포트명을 입력 한 후 다시 시도하시기 바랍니다.");
        }

        // The service result is used as a byte array; it is written to disk and then returned as
        // the response body.
        var stream = await _reportService.GenerateReportAsync(searchCriteria);
        string ext = string.Empty;
        // Maps the requested format to a file extension. A format not listed here, such as IMAGE,
        // leaves ext empty, so the saved file and the download name have no extension.
        if (searchCriteria.Format == "PDF")
        {
            ext = ".pdf";
        }
        else if (searchCriteria.Format == "CSV")
        {
            ext = ".csv";
        }
        else if (searchCriteria.Format == "XML")
        {
            ext = ".xml";
        }
        else if (searchCriteria.Format == "HTML4.0" || searchCriteria.Format == "HTML5")
        {
            ext = ".html";
        }
        else if (searchCriteria.Format == "MHTML")
        {
            ext = ".mhtml";
        }
        else if (searchCriteria.Format == "EXCEL" || searchCriteria.Format == "EXCELOPENXML")
        {
            // Both Excel formats are given .xls and both Word formats .doc, whatever content the
            // service produced.
            ext = ".xls";
        }
        else if (searchCriteria.Format == "WORD" || searchCriteria.Format == "WORDOPENXML")
        {
            ext = ".doc";
        }

        string path = Path.Combine(_webHostEnvironment.WebRootPath, "download", "report", searchCriteria.ReportName);
        // This local named Directory hides the System.IO.Directory class for the rest of this
        // method.
        DirectoryInfo Directory = new DirectoryInfo(path);
        if (!Directory.Exists)
        {
            Directory.Create();
        }
        // A copy is kept at wwwroot/download/report/{ReportName}/{ReportName}{ext}; WriteAllBytes
        // replaces any earlier file of the same name.
        var filePath = Path.GetFullPath($"{path}/{searchCriteria.ReportName}{ext}");
        System.IO.File.WriteAllBytes(filePath, stream);

        // The same bytes that were written to disk are returned as the download.
        return File(stream, "application/octet-stream", searchCriteria.ReportName + ext);
    }

    [HttpGet("getanswer")]
    [SwaggerOperation(Summary = "AI Agent에게 질문하기", Description = "Semantic Kernel with Gemmini2.5")]
    public async Task<IActionResult> GetAiAgentResult(string prompt)
    {
        //초기화
        var model = _generativeModelService.CreateInstance();
        // A single prompt is sent to a fresh model instance with no conversation history, and only
        // the text of the reply is returned, after the "Assistant > " prefix.
        var result = await model.GenerateContent(prompt);        
        return Ok("Assistant > " + result.Text);
    }

    [HttpGet("getanswer1")]
    [SwaggerOperation(Summary = "AI Agent에게 질문하기", Description = "Microsoft.Extension.AI with llama3.1")]
    public async Task<IActionResult> GetAiAgentResult1(string message)
    {
        // The model is set on the injected client on every call, before the connectivity and model
        // checks.
        _ollamaClient.SelectedModel = _chatModel;
        // Stops early with BizException when the Ollama server does not answer, so no chat is
        // attempted.
        bool connected = await _ollamaClient.IsRunningAsync();
        if (!connected)
        {
            Console.WriteLine("Ollama 현재 서비스 중인지 확인 하시기 바랍니다.");
            throw new BizException("Ollama 현재 서비스 중인지 확인 하시기 바랍니다.");
        }

        // Only checks that at least one local model exists, not that the configured model is among
        // them.
        var models = await _ollamaClient.ListLocalModelsAsync();
        if (!models.Any())
        {
            Console.WriteLine("Your Ollama instance does not provide any models :([/]");
            throw new BizException("Your Ollama instance does not provide any models :([/]");
        }

        // A new Chat is created for each request, so earlier questions are never part of the
        // context.
        var chat = new Chat(_ollamaClient);

        var responseBuilder = new System.Text.StringBuilder();

        // Streamed tokens are appended in arrival order; the reply is returned only after the
        // stream has finished.
        await foreach (var answerToken in chat.SendAsync(message))
        {
            responseBuilder.Append(answerToken);
        }

        Console.WriteLine("Assistant > " + responseBuilder.ToString());
        return Ok("Assistant > " + responseBuilder.ToString());
    }

    [HttpPut("webproxy-start")]
    [SwaggerOperation(Summary = "WebProxy 시작", Description = "WebProxy 시작")]
    [Authorize(Roles = "관리자, 테스터")]
    public IActionResult StartWebProxy(string projectName, string testCase, string tester, MessageReplayDTO.RecordingFilter filter)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        if (String.IsNullOrEmpty(testCase) || String.IsNullOrEmpty(tester))
        {
            // Unlike the projectName check, a missing test case or tester returns a BadRequest
            // result wrapped in BasicDTO instead of throwing.
            return BadRequest(new BasicDTO<string>("테스트케이스명, 테스터명을 입력한 후 다시 시도하시기 바랍니다."));
        }

        // Refuses to start when the configured port is not free. A non-numeric ProxyPort makes
        // decimal.Parse throw FormatException.
        if (!Util.IsTcpPortAvailable(decimal.Parse(_uOptions.ProxyPort)))
        {
            return BadRequest("현재 다른 사용자가 프록시 포트를 사용하고 있습니다.");
        }

        // Starts recording on the configured port; the filter and test case are handed to the
        // manager for this session.
        _webProxyManager.StartProxyServer(_uOptions.ProxyPort, filter, testCase);
        return NoContent();
    }

    [HttpPut("webproxy-stop")]
    [SwaggerOperation(Summary = "WebProxy 종료", Description = "WebProxy 종료")]
    [Authorize(Roles = "관리자, 테스터")]
    public IActionResult StopWebProxy(string projectName, string testCase)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // Stopping is refused unless the manager reports that a proxy is currently running.
        if (!_webProxyManager.ProxyEnabled)
        {
            throw new BadRequestException("프록시 서비스가 시작되지 않았습니다.");
        }
        _webProxyManager.StopProxyServer();

        // Lists the log files after the proxy has stopped and sorts them by full path string. Each
        // file's position in that order becomes its index: 0, 1, 2 and so on.
        var files = Directory.GetFiles(_proxyPath).OrderBy(f => f);
        int index = 0;
        // Every message from this run shares one run name: the test case, a dash and the local
        // time as yyyyMMddHHmmss, for example Login- followed by 14 digits.
        var executeCommand = testCase + "-" + $"{DateTime.Now:yyyyMMddHHmmss}";

        foreach (var file in files)
        {
            //file은 전체경로가 포함
            _webProxyManager.CreateTestMessage(file,
                index.ToString(),
                executeCommand,
                testCase);
            // The index is the position in the sorted list, so an index is not kept across
            // separate stop calls.
            index++;
        }
        return NoContent();
    }

    [HttpGet("webproxy-status")]
    [SwaggerOperation(Summary = "WebProxy상태 조회", Description = "WebProxy 상태 조회")]
    [Authorize(Roles = "관리자, 테스터")]
    public IActionResult CheckWebProxyStatus(string projectName)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // Returns only the manager's running flag as a boolean.
        return Ok(_webProxyManager.ProxyEnabled);
    }

    [HttpGet("port-status")]
    [SwaggerOperation(Summary = "특정 Port 상태 조회", Description = "특정 Port 상태 조회")]
    public IActionResult ChecPortStatus(string projectName, string? portNum = null)
    {
        if (String.IsNullOrEmpty(projectName))
        {
            throw new BadRequestException("프로젝트 정보를 입력 한 후 다시 시도하시기 바랍니다.");
        }
        HttpContext.Items["projectName"] = projectName;

        // With no portNum given, the configured proxy port is checked; either way the value must
        // parse as a number.
        portNum = String.IsNullOrEmpty(portNum) ? _uOptions.ProxyPort : portNum;
        return Ok(Util.IsTcpPortAvailable(decimal.Parse(portNum)));
    }

}
