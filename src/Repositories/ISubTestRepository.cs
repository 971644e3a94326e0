/*
 * Declares the data contract for sub-tests keyed by testType. It covers cycles, paged listing and
 * history with counts, merging into a scenario, load generator agents and reservations, JMeter and
 * run-time settings, test data, schedule charts and attachments. Async and synchronous members are
 * mixed. GetSystemInfoAsync, GetTestScheduleChartAsync, GetTestDataAsync and GetLoadProfileAsync
 * return plain values despite their suffix and cannot be awaited.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.SubTestDTO;

namespace Backend.Repositories;

public interface ISubTestRepository
{
    Task<int> AddSubTestCycleAsync(string testType);
    Task<bool> DeleteSubTestCycleAsync(string testType, string cycle);
    Task<List<SubTestList>> GetAllAsync(PaginationFilter validFilter, string testType,
        SubTestSearchCriteria searchCriteria);
    Task<EditSubTest> GetByIdAsync(string id, string testType);
    Task<int> AddAsync(SubTest model, string loadRunnerId);
    Task<int> AddLoadGeneratorAsync(LoadGenerator lg);
    Task<bool> GetTestConditionAsync(string testId, string testType);
    /// <summary>
    /// idList is one string, not a collection, so the way ids are separated is fixed by the
    /// implementation.
    /// </summary>
    Task<bool> CreateMergedTestScenarioAsync(string projectName, string testType, string idList);
    Task<int> GetCountAsync(string testType, SubTestSearchCriteria searchCriteria);
    Task<List<SubTestHistory>> GetSubTestHistoryAsync(PaginationFilter validFilter, string testId,
        string testCase, string testType, string testTool);
    Task<int> GetSubTestHistoryCountAsync(string testId, string testCase, string testType, string testTool);
    Task<List<LoadGenerator>> GetAgentListAsync();
    /// <summary>
    /// userName and password are passed as plain strings, and the AddLoadGenerator result comes
    /// back synchronously.
    /// </summary>
    AddLoadGenerator GetSystemInfoAsync(string ipAddr, string userName, string password);
    Task<bool> DeleteLoadGeneratorAsync(string ipAddr);
    Task<bool> UpdateLoadGeneratorAsync(LoadGenerator lg);
    Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr);
    Task<JmterRunTimeSetting> GetRunTimeSettingAsync();
    Task<int> GetSubTestMaxCycleAsync(string testType);
    /// <summary>
    /// maxUser is a double while rampUp and duration are strings; the chart points come back
    /// synchronously.
    /// </summary>
    List<ChartData> GetTestScheduleChartAsync(string rampUp, double maxUser, string duration);
    Task<string> GetBookedAgentListAsync();
    Task<bool> UpdateAsync(string id, string testType, SubTest model);
    Task<bool> ChangeActiveLoadGeneratorAsync(string tester, bool activeEnabled);
    List<string> GetTestDataLocation(string testId, string testCase);
    /// <summary>
    /// Each row comes back as a string array, so callers read columns by position.
    /// </summary>
    List<string[]> GetTestDataAsync(string fileName);
    Task<List<SubTestListForMerge>> GetAllForMergeAsync(string testType);
    List<LoadProfile> GetLoadProfileAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>,
        Dictionary<int, string>, List<string>> tuple);
    Task<int> GetReservedLoadGeneratorCountAsync(string tester);
    /// <summary>
    /// The result is a tuple of three int-keyed string dictionaries and a string list.
    /// GetLoadProfileAsync and ChangeJmeterSettingByAgentAsync take this same tuple shape, so the
    /// result can be passed straight in.
    /// </summary>
    Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>>
        GetJmeterSetting(string testId, string testCase, string testType);
    /// <summary>
    /// After the tuple come the test keys, fullName, a bStarted flag and runId, all positional, so
    /// their order must match.
    /// </summary>
    Task<bool> ChangeJmeterSettingByAgentAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>,
        Dictionary<int, string>, List<string>> tuple, string testId, string testCase, string testType, string fullName, bool bStarted, string runId);
    Task<bool> ChangeJmeterSettingAsync(JmeterSetting jmeterSetting);
    Task<List<SubTestListForMerge>> GetAllForTestSuiteAsync();
    /// <summary>
    /// This member and the ForDiff variants below take testId, testCase, testType and testTool as
    /// strings and return the same SubTestHistory list. The last-history pair also takes execDate
    /// and scalingFactor.
    /// </summary>
    Task<List<SubTestHistory>> GetSubTestLastHistoryAsync(string testId, string testCase,
        string testType, string testTool, string execDate, string scalingFactor);
    Task<int> GetAttachmentCountAsync(string id, string testType);
    Task<string> GetBinaryFileAsync(string attachmentId);
    Task<bool> DeleteAttachmentAsync(string attachmentId);
    /// <summary>
    /// Attachments here are scoped by both id and testType, matching GetAttachmentCountAsync.
    /// </summary>
    Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id, string testType);

    Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string fileName);
    Task<List<SubTestHistory>> GetSubTestLastHistoryForDiffAsync(string testId, string testCase,
        string testType, string testTool, string execDate, string scalingFactor);

    Task<List<SubTestHistory>> GetSubTestHistoryForDiffAsync(string testId, string testCase, string testType, string testTool);
}
