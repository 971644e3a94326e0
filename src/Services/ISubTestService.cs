/*
 * Declares the contract for sub-tests, which are mostly scoped by a testType string, together with
 * load-generator agents and JMeter settings. Listing, history and attachment queries mirror the
 * other test services but add testType, testCase and testTool parameters. JMeter configuration
 * flows as a tuple of three int-keyed string dictionaries plus a string list: GetJmeterSetting
 * produces it, and GetLoadProfileAsync and ChangeJmeterSettingByAgentAsync consume it. Several
 * members named with Async return plain values, so they finish before returning.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.SubTestDTO;

namespace Backend.Services
{
    public interface ISubTestService
    {
        Task<List<SubTestList>> GetAllAsync(PaginationFilter validFilter, string testType, SubTestSearchCriteria searchCriteria);
        Task<EditSubTest> GetByIdAsync(string id, string testType);
        Task<int> AddSubTestCycleAsync(string testType);
        Task<bool> DeleteSubTestCycleAsync(string testType, string cycle);
        /// <summary>
        /// Returns an int and takes a loadRunnerId string beside the SubTest, whereas UpdateAsync
        /// takes the id and testType and returns a bool.
        /// </summary>
        Task<int> AddAsync(SubTest test, string loadRunnerId);
        Task<bool> GetTestConditionAsync(string testId, string testType);
        Task<List<SubTestHistory>> GetSubTestHistoryAsync(PaginationFilter validFilter, string testId, string testCase, string testType, string testTool);
        Task<int> GetSubTestHistoryCountAsync(string testId, string testCase, string testType, string testTool);
        Task<List<LoadGenerator>> GetAgentListAsync();
        /// <summary>
        /// Takes an IP address, user name and password, and returns AddLoadGenerator directly
        /// rather than a Task.
        /// </summary>
        AddLoadGenerator GetSystemInfoAsync(string ipAddr, string userName, string password);
        Task<LoadGenerator> GetAgentListByIpAddrAsync(string ipAddr);
        Task<bool> UpdateLoadGeneratorAsync(LoadGenerator lg);
        Task<bool> DeleteLoadGeneratorAsync(string ipAddr);
        /// <summary>
        /// The sub-tests to merge arrive as a single idList string rather than a collection.
        /// </summary>
        Task<bool> CreateMergedTestScenarioAsync(string projectName, string testType, string idList);
        Task<JmterRunTimeSetting> GetRunTimeSettingAsync();
        Task<int> AddLoadGeneratorAsync(LoadGenerator lg);
        Task<string> GetBookedAgentListAsync();
        Task<int> GetSubTestMaxCycleAsync(string testType);
        Task<bool> UpdateAsync(string id, string testType, SubTest model);
        Task<bool> ChangeActiveLoadGeneratorAsync(string tester, bool activeEnabled);
        /// <summary>
        /// Synchronous: returns the list of strings directly.
        /// </summary>
        List<string> GetTestDataLocation(string testId, string testCase);
        Task<int> GetCountAsync(string testType, SubTestSearchCriteria searchCriteria);
        /// <summary>
        /// Returns a list of string arrays directly, not a Task, despite the Async suffix.
        /// </summary>
        List<string[]> GetTestDataAsync(string fileName);
        /// <summary>
        /// rampUp and duration are strings while maxUser is a double, so only the user count is
        /// numeric at the interface.
        /// </summary>
        List<ChartData> GetTestScheduleChartAsync(string rampUp, double maxUser, string duration);
        /// <summary>
        /// Consumes the same tuple shape that GetJmeterSetting returns, so the result of one can be
        /// passed straight to the other.
        /// </summary>
        List<LoadProfile> GetLoadProfileAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple);
        Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> GetJmeterSetting(string testId, string testCase, string testType);
        /// <summary>
        /// Takes the settings tuple plus the test identifiers, a fullName, a bStarted flag and a
        /// runId.
        /// </summary>
        Task<bool> ChangeJmeterSettingByAgentAsync(Tuple<Dictionary<int, string>, Dictionary<int, string>, Dictionary<int, string>, List<string>> tuple, string testId, string testCase, string testType, string fullName, bool bStarted, string runId);
        Task<bool> ChangeJmeterSettingAsync(JmeterSetting jmeterSetting);
        Task<List<SubTestListForMerge>> GetAllForTestSuiteAsync();
        /// <summary>
        /// The execDate and scalingFactor strings narrow the query beyond the identifiers used by
        /// GetSubTestHistoryAsync; the ForDiff variants keep the same parameter lists.
        /// </summary>
        Task<List<SubTestHistory>> GetSubTestLastHistoryAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor);
        Task<int> GetAttachmentCountAsync(string id, string testType);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id, string testType);
        Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string fileName);
        Task<List<SubTestHistory>> GetSubTestLastHistoryForDiffAsync(string testId, string testCase, string testType, string testTool, string execDate, string scalingFactor);
        Task<List<SubTestHistory>> GetSubTestHistoryForDiffAsync(string testId, string testCase, string testType, string testTool);
    }
}
