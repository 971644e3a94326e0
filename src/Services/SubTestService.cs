/*
 * Service layer for sub-tests (keyed by id or test id together with a testType) over
 * ISubTestRepository. It also covers load generator agents, test cycles, JMeter settings, run
 * history, test data and attachments. Apart from UpdateAsync and UpdateLoadGeneratorAsync, every
 * method forwards its arguments unchanged and returns the repository result. Those two load the
 * existing item first and throw NotFoundException when it is missing. Methods without async run
 * synchronously and return the repository value directly, even where the name ends in Async.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.SubTestDTO;
using Backend.Repositories;
using System;
using Backend.Helpers.Exceptions;

namespace Backend.Services;

public class SubTestService : ISubTestService
{
    /// <summary>
    /// The injected repository does all data work; this class keeps no other state.
    /// </summary>
    private readonly ISubTestRepository _subTestRepository;

    public SubTestService(ISubTestRepository subTestRepository)
    {
        _subTestRepository = subTestRepository;
    }

    /// <summary>
    /// Switches the active flag of the load generator named by tester to activeEnabled.
    /// </summary>
    public async Task<bool> ChangeActiveLoadGeneratorAsync(string tester, bool activeEnabled)
    {
        return await _subTestRepository.ChangeActiveLoadGeneratorAsync(tester, activeEnabled);
    }

    public async Task<int> GetCountAsync(string testType, SubTestSearchCriteria searchCriteria)
    {
        return await _subTestRepository.GetCountAsync(testType, searchCriteria);
    }

    public async Task<int> AddLoadGeneratorAsync(LoadGenerator lg)
    {
        return await _subTestRepository.AddLoadGeneratorAsync(lg);
    }

    /// <summary>
    /// idList is a single string passed as-is; any splitting into ids happens in the repository.
    /// </summary>
    public async Task<bool> CreateMergedTestScenarioAsync(string projectName, string testType, string idList)
    {
        return await _subTestRepository.CreateMergedTestScenarioAsync(projectName, testType, idList);
    }

    /// <summary>
    /// Cycles are kept per testType: add, delete and max-cycle all take the test type, and delete
    /// also takes the cycle as a string.
    /// </summary>
    public async Task<int> AddSubTestCycleAsync(string testType)
    {
        return await _subTestRepository.AddSubTestCycleAsync(testType);
    }

    public async Task<int> AddAsync(SubTest test, string loadRunnerId)
    {
        return await _subTestRepository.AddAsync(test, loadRunnerId);
    }

    /// <summary>
    /// Load generators are identified by IP address here, in GetAgentListByIpAddrAsync and in the
    /// update check below.
    /// </summary>
    public async Task<bool> DeleteLoadGeneratorAsync(string ipAddr)
    {
        return await _subTestRepository.DeleteLoadGeneratorAsync(ipAddr);
    }

    public async Task<bool> DeleteSubTestCycleAsync(string testType, string cycle)
    {
        return await _subTestRepository.DeleteSubTestCycleAsync(testType, cycle);
    }

    public async Task<int> GetSubTestMaxCycleAsync(string testType)
    {
        return await _subTestRepository.GetSubTestMaxCycleAsync(testType);
    }

    /// <summary>
    /// Synchronous despite the Async suffix. The IP address, user name and password go straight to
    /// the repository, which builds the AddLoadGenerator result.
    /// </summary>
    public AddLoadGenerator GetSystemInfoAsync(string ipAddr, string userName, string password)
    {
        return _subTestRepository.GetSystemInfoAsync(ipAddr, userName, password);
    }


    public async Task<List<SubTestList>> GetAllAsync(PaginationFilter validFilter, string testType, SubTestSearchCriteria searchCriteria)
    {
        return await _subTestRepository.GetAllAsync(validFilter, testType, searchCriteria);
    }

    public async Task<EditSubTest> GetByIdAsync(string id, string testType)
    {
        return await _subTestRepository.GetByIdAsync(id, testType);
    }

    /// <summary>
    /// Synchronous. It builds chart points from ramp-up, maximum user count and duration in the
    /// repository; rampUp and duration are strings whose format is decided there.
    /// </summary>
    public List<ChartData> GetTestScheduleChartAsync(string rampUp, double maxUser, string duration)
    {
        return _subTestRepository.GetTestScheduleChartAsync(rampUp, maxUser, duration);
    }

    public async Task<List<LoadGenerator>> GetAgentListAsync()
    {
        return await _subTestRepository.GetAgentListAsync();
    }

    public async Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr)
    {
        return await _subTestRepository.GetAgentListByIpAddrAsync(ipAddr);
    }

    /// <summary>
    /// Returns the booked agents as one string rather than a list.
    /// </summary>
    public async Task<string> GetBookedAgentListAsync()
    {
        return await _subTestRepository.GetBookedAgentListAsync();
    }

    public async Task<JmterRunTimeSetting> GetRunTimeSettingAsync()
    {
        return await _subTestRepository.GetRunTimeSettingAsync();
    }

    public async Task<List<SubTestHistory>> GetSubTestHistoryAsync(PaginationFilter validFilter, string testId, string testCase, string testType, string testTool)
    {
        return await _subTestRepository.GetSubTestHistoryAsync(validFilter, testId, testCase, testType, testTool);
    }

    public async Task<bool> GetTestConditionAsync(string testId, string testType)
    {
        return await _subTestRepository.GetTestConditionAsync(testId, testType);
    }

    /// <summary>
    /// Both test data calls are synchronous: one reads rows as string arrays from a file name, and
    /// the other lists data locations for a test id and test case.
    /// </summary>
    public List<string[]> GetTestDataAsync(string fileName)
    {
        return _subTestRepository.GetTestDataAsync(fileName);
    }

    public List<string> GetTestDataLocation(string testId, string testCase)
    {
        return _subTestRepository.GetTestDataLocation(testId, testCase);
    }

    /// <summary>
    /// Loads the agent by the incoming IpAddr; an empty IpAddr on the loaded model counts as not
    /// found, and then no update is made.
    /// </summary>
    public async Task<bool> UpdateLoadGeneratorAsync(LoadGenerator lg)
    {
        var model = await GetAgentListByIpAddrAsync(lg.IpAddr);
        if (string.IsNullOrEmpty(model.IpAddr))
        {
            throw new NotFoundException("업데이트 대상 항목이 없습니다.");
        }
        return await _subTestRepository.UpdateLoadGeneratorAsync(lg);
    }

    /// <summary>
    /// The existence check uses both id and testType, since sub-tests are looked up by the pair. An
    /// empty Id string stops the update with NotFoundException.
    /// </summary>
    public async Task<bool> UpdateAsync(string id, string testType, SubTest model)
    {
        var svc = await GetByIdAsync(id, testType);

        if (string.IsNullOrEmpty(svc.Id.ToString()))
        {
            throw new NotFoundException("업데이트 대상 항목이 없습니다.");
        }

        return await _subTestRepository.UpdateAsync(id, testType, model);
    }

    /// <summary>
    /// Takes the same four keys as GetSubTestHistoryAsync without paging, so it can supply that
    /// list's total.
    /// </summary>
    public async Task<int> GetSubTestHistoryCountAsync(string testId, string testCase, string testType, string testTool)
    {
        return await _subTestRepository.GetSubTestHistoryCountAsync(testId, testCase, testType, testTool);
    }

    /// <summary>
    /// The tuple holds three int-keyed string maps and a string list. GetJmeterSetting produces
    /// this shape, and both this call and ChangeJmeterSettingByAgentAsync consume it.
    /// </summary>
    public List<LoadProfile> GetLoadProfileAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple)
    {
        return _subTestRepository.GetLoadProfileAsync(tuple);
    }

    /// <summary>
    /// Passes the settings tuple together with the test keys, a full name, a started flag and a run
    /// id to the repository, which applies them per agent.
    /// </summary>
    public async Task<bool> ChangeJmeterSettingByAgentAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple, string testId, string testCase, string testType, string fullName, bool bStarted, string runId)
    {
        return await _subTestRepository.ChangeJmeterSettingByAgentAsync(tuple, testId, testCase, testType, fullName, bStarted, runId);
    }

    /// <summary>
    /// Synchronous. It reads the JMeter settings of one test case as the tuple shape described
    /// above.
    /// </summary>
    public Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> GetJmeterSetting(string testId, string testCase, string testType)
    {
        return _subTestRepository.GetJmeterSetting(testId, testCase, testType);
    }

    public async Task<bool> ChangeJmeterSettingAsync(JmeterSetting jmeterSetting)
    {
        return await _subTestRepository.ChangeJmeterSettingAsync(jmeterSetting);
    }

    public async Task<List<SubTestListForMerge>> GetAllForTestSuiteAsync()
    {
        return await _subTestRepository.GetAllForTestSuiteAsync();
    }

    /// <summary>
    /// The latest-history methods come in a plain form and a ForDiff form with identical arguments,
    /// both narrowed by execDate and scalingFactor strings.
    /// </summary>
    public async Task<List<SubTestHistory>> GetSubTestLastHistoryAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor)
    {
        return await _subTestRepository.GetSubTestLastHistoryAsync(testId, testCase, testType, testTool, execDate, scalingFactor);
    }

    /// <summary>
    /// Count, list and save of attachments are scoped by id plus testType. Binary fetch and delete
    /// below use only attachmentId.
    /// </summary>
    public async Task<int> GetAttachmentCountAsync(string id, string testType)
    {
        return await _subTestRepository.GetAttachmentCountAsync(id, testType);
    }

    public async Task<string> GetBinaryFileAsync(string attachmentId)
    {
        return await _subTestRepository.GetBinaryFileAsync(attachmentId);
    }

    public async Task<bool> DeleteAttachmentAsync(string attachmentId)
    {
        return await _subTestRepository.DeleteAttachmentAsync(attachmentId);
    }

    public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id, string testType)
    {
        return await _subTestRepository.GetAttachmentListAsync(filter, id, testType);
    }

    public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string fileName)
    {
        return await _subTestRepository.SaveAttachmentAsync(id, testType, creator, fileName);
    }

    public async Task<List<SubTestHistory>> GetSubTestLastHistoryForDiffAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor)
    {
        return await _subTestRepository.GetSubTestLastHistoryForDiffAsync(testId, testCase, testType, testTool, execDate, scalingFactor);
    }

    /// <summary>
    /// Unlike the paged GetSubTestHistoryAsync, this takes no filter and returns the history for
    /// comparison in one list.
    /// </summary>
    public async Task<List<SubTestHistory>> GetSubTestHistoryForDiffAsync(string testId, string testCase, string testType, string testTool)
    {
        return await _subTestRepository.GetSubTestHistoryForDiffAsync(testId, testCase, testType, testTool);
    }
}
