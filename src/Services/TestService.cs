using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.TestDTO;
using Backend.Repositories;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using static Backend.Helpers.Util;

namespace Backend.Services;

/// <summary>
/// Performance test cases over the test repository, plus the JMeter script (.jmx) work that the
/// run-time setting, error mode and script download need.
/// </summary>
public class TestService : ITestService
{
    private readonly ITestRepository _testRepository;
    private readonly ISystemRepository _systemRepository;
    private readonly IFileRepository _fileRepository;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly ILogger<TestService> _logger;

    public TestService(ITestRepository testRepository, ISystemRepository systemRepository, IFileRepository fileRepository,
        IHttpContextAccessor httpContextAccessor, IWebHostEnvironment webHostEnvironment, ILogger<TestService> logger)
    {
        _testRepository = testRepository;
        _systemRepository = systemRepository;
        _fileRepository = fileRepository;
        _httpContextAccessor = httpContextAccessor;
        _webHostEnvironment = webHostEnvironment;
        _logger = logger;
    }

    public async Task<List<TestList>> GetAllAsync(PaginationFilter validFilter, TestSearchCriteria searchCriteria)
    {
        return await _testRepository.GetAllAsync(validFilter, searchCriteria);
    }

    public async Task<EditTest> GetByIdAsync(string id)
    {
        return await _testRepository.GetByIdAsync(id);
    }

    public async Task<string> GetTestCaseCountAsync(string testCase)
    {
        return await _testRepository.GetTestCaseCountAsync(testCase);
    }

    /// <summary>
    /// Returns the new TEST_ID. The service, test type and environment the caller names are used
    /// by its later ConvertToJmeterAsync call, not by the insert.
    /// </summary>
    public async Task<string> AddAsync(string serviceId, string testType, string testEnv, Test test)
    {
        return await _testRepository.AddAsync(test);
    }

    public async Task<bool> UpdateAsync(string id, string testEnv, Test test)
    {
        return await _testRepository.UpdateAsync(id, test);
    }

    public async Task<bool> DeleteAsync(string id)
    {
        return await _testRepository.DeleteAsync(id);
    }

    public async Task<Workload> CalculateWorkloadAsync(string type, string asIsTph, string sstRate, string ctRate, string stRate, string etRate)
    {
        return await _testRepository.CalculateWorkloadAsync(type, asIsTph, sstRate, ctRate, stRate, etRate);
    }

    public async Task<bool> UpdateWorkloadAsync(WorkloadSetting model)
    {
        return await _testRepository.UpdateWorkloadAsync(model);
    }

    public async Task<WorkloadSetting> GetWorkloadAsync()
    {
        return await _testRepository.GetWorkloadAsync();
    }

    public async Task<bool> UpdateWebLogtoDbAsync(string fileName, string logType, string ip, string execTime, string app, string responseTime, string responseCode, string filter)
    {
        return await _testRepository.UpdateWebLogtoDbAsync(fileName, logType, ip, execTime, app, responseTime, responseCode, filter);
    }

    public async Task<List<WeblogSummary>> GetWebLogSummaryAsync(string searchFilter, string detail, PaginationFilter validFilter, string peakDay, string peakHour, string peakMin)
    {
        return await _testRepository.GetWebLogSummaryAsync(searchFilter, detail, validFilter, peakDay, peakHour, peakMin);
    }

    /// <summary>
    /// Reads ThreadGroup.on_sample_error from the test's 단위부하 script
    /// ({root}/{project}/200_설계/230_시나리오설계/단위부하/{testId}_{testCase}.jmx), e.g. "continue".
    /// Returns an empty string when the script has no such line.
    /// </summary>
    public string GetErrorMode(int testId, string testCase)
    {
        string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
        string rootFolder = _systemRepository.GetProjectFolderPath();
        string testFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", PerfTestType.단위부하.ToString(), testId + "_" + testCase + ".jmx");

        if (!File.Exists(testFile))
        {
            throw new NotFoundException("Jmeter 스크립트 파일이 없습니다.");
        }

        string line = FileMgmt.GetTextInFile(testFile, "ThreadGroup.on_sample_error");
        return string.IsNullOrEmpty(line) ? string.Empty : line.Split('>')[1].Split('<')[0];
    }

    /// <summary>
    /// Stores ramp-up, step count and duration, then writes the run-time values into the test's
    /// 단위부하 script, as SubTestRepository.ChangeJmeterSettingAsync does.
    /// </summary>
    public async Task<bool> UpdateRunTimeSettingAsync(JmeterRunTimeSetting model, string testId, string testCase)
    {
        await _testRepository.UpdateRunTimeSettingAsync(model);

        string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
        string rootFolder = _systemRepository.GetProjectFolderPath();
        var ti = await _systemRepository.GetToolSettingAsync();

        return FileMgmt.UpdateScenario(projectName, _webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, testId + "_" + testCase, PerfTestType.단위부하.ToString(), model.ErrorMode,
            model.SstVuser, model.RampUp, model.StepCount, model.Duration, model.SstPacingTime, "S", string.Empty);
    }

    public async Task<string> GetIdByTestCaseAsync(string testCase)
    {
        return await _testRepository.GetIdByTestCaseAsync(testCase);
    }

    public async Task<string> GetCountAsync(TestSearchCriteria searchCriteria)
    {
        return await _testRepository.GetCountAsync(searchCriteria);
    }

    public async Task<List<RelatedDefectList>> GetRelatedDefectListByIdAsync(string id)
    {
        return await _testRepository.GetRelatedDefectListByIdAsync(id);
    }

    public async Task<int> GetWebLogSummaryCountAsync(string searchFilter, string detail, string peakDay, string peakHour, string peakMin)
    {
        return await _testRepository.GetWebLogSummaryCountAsync(searchFilter, detail, peakDay, peakHour, peakMin);
    }

    /// <summary>
    /// Writes the test's stored JMeter scripts (.jmx) and data files (.csv) from APIRUN_ATTACHMENT
    /// back to their paths on disk.
    /// </summary>
    public async Task GetTestScriptDataAsync(string testId)
    {
        try
        {
            var scriptList = await _fileRepository.GetAttachmentListAsync(testId, "1", "jmx");
            if (scriptList.Count == 0)
            {
                throw new NotFoundException("Jmeter 스크립트 파일이 없습니다.");
            }

            foreach (var script in scriptList)
            {
                await _fileRepository.GetBinaryFileAsync(script.Id);
            }

            var csvList = await _fileRepository.GetAttachmentListAsync(testId, "1", "csv");
            foreach (var csv in csvList)
            {
                await _fileRepository.GetBinaryFileAsync(csv.Id);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetTestScriptDataAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
    }

    public async Task<string> GetCountByTestIdAsync(string testId)
    {
        return await _testRepository.GetCountByTestIdAsync(testId);
    }

    public async Task<string> GetPerfTestDefectCountAsync(string id)
    {
        return await _testRepository.GetPerfTestDefectCountAsync(id);
    }

    public async Task<string> GetPeakDayAsync(string searchFilter)
    {
        return await _testRepository.GetPeakDayAsync(searchFilter);
    }

    /// <summary>
    /// Rebuilds APIRUN_PEAK_HOUR for the system's peak hour, then returns: top-ten service ratio,
    /// requests per minute, requests per hour of the day, concurrent users per 10 minutes and
    /// response-code ratio.
    /// </summary>
    public async Task<Tuple<List<ApplicationRatio>, List<ApplicationRatio>, List<HourStatistics>, List<ApplicationRatio>, List<ApplicationRatio>>> GetWebLogResultsAsync(string peakDay, string peakHour, string peakMin, string systemName, string searchFilter, string type, string detail, string queryParamDepth)
    {
        await _testRepository.DropTableAsync();
        await _testRepository.CreateTempTableAsync(systemName, peakDay, peakHour);

        var ratioList = await _testRepository.GetChartWithRatioAsync(searchFilter, type, peakDay, peakHour, peakMin);
        var tpmList = await _testRepository.GetChartWithTpmAsync(searchFilter, type, detail, queryParamDepth);
        var hourList = await _testRepository.GetHourStatisticsAsync(peakDay, systemName, searchFilter, type);
        var userList = await _testRepository.GetChartWithUserAsync(systemName, peakDay, peakHour);
        var responseCodeList = await _testRepository.GetChartWithResponseCodeAsync();

        return new Tuple<List<ApplicationRatio>, List<ApplicationRatio>, List<HourStatistics>, List<ApplicationRatio>, List<ApplicationRatio>>(ratioList, tpmList, hourList, userList, responseCodeList);
    }
}
