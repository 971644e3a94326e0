/*
 * Declares the contract for test records keyed by string ids, together with workload calculation,
 * web-log loading and analysis, JMeter run-time settings and related defects. Several counts come
 * back as strings rather than ints, and paged web-log summaries pair with a count method that
 * takes the same filters minus the PaginationFilter.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.TestDTO;
using Backend.Models.DefectDTO;

namespace Backend.Services
{
    public interface ITestService
    {
        Task<List<TestList>> GetAllAsync(PaginationFilter validFilter, TestSearchCriteria searchCriteria);
        Task<EditTest> GetByIdAsync(string id);
        /// <summary>
        /// Returns the count as a string; GetCountAsync, GetCountByTestIdAsync and
        /// GetPerfTestDefectCountAsync do the same, unlike the int counts in the other services.
        /// </summary>
        Task<string> GetTestCaseCountAsync(string testCase);
        /// <summary>
        /// AddAsync returns a string and takes serviceId, testType and testEnv alongside the Test,
        /// while UpdateAsync takes only id and testEnv.
        /// </summary>
        Task<string> AddAsync(string serviceId, string testType, string testEnv, Test test);
        Task<bool> UpdateAsync(string id, string testEnv, Test test);
        Task<bool> DeleteAsync(string id);
        /// <summary>
        /// Every rate, including asIsTph, arrives as a string, so parsing happens inside the
        /// implementation.
        /// </summary>
        Task<Workload> CalculateWorkloadAsync(string type, string asIsTph, string sstRate, string ctRate, string stRate, string etRate);
        Task<bool> UpdateWorkloadAsync(WorkloadSetting model);
        Task<WorkloadSetting> GetWorkloadAsync();
        Task<bool> UpdateWebLogtoDbAsync(string fileName, string logType, string ip, string execTime, string app, string responseTime, string responseCode, string filter);
        Task<List<WeblogSummary>> GetWebLogSummaryAsync(string searchFilter, string detail, PaginationFilter validFilter, string peakDay, string peakHour, string peakMin);
        /// <summary>
        /// Synchronous, and takes testId as an int where the other members use strings.
        /// </summary>
        string GetErrorMode(int testId, string testCase);
        Task<bool> UpdateRunTimeSettingAsync(JmeterRunTimeSetting model, string testId, string testCase);
        Task<string> GetIdByTestCaseAsync(string testCase);
        Task<string> GetCountAsync(TestSearchCriteria searchCriteria);
        Task<List<RelatedDefectList>> GetRelatedDefectListByIdAsync(string id);
        Task<int> GetWebLogSummaryCountAsync(string searchFilter, string detail, string peakDay, string peakHour, string peakMin);
        Task GetTestScriptDataAsync(string testId);
        Task<string> GetCountByTestIdAsync(string testId);
        Task<string> GetPerfTestDefectCountAsync(string id);
        Task<string> GetPeakDayAsync(string searchFilter);
        /// <summary>
        /// Returns five lists by position: items one, two, four and five are ApplicationRatio lists
        /// and item three holds HourStatistics, so callers must pick the right Item number.
        /// </summary>
        Task<Tuple<List<ApplicationRatio>, List<ApplicationRatio>, List<HourStatistics>, List<ApplicationRatio>, List<ApplicationRatio>>> GetWebLogResultsAsync(string peakDay, string peakHour, string peakMin, string systemName, string searchFilter, string type, string detail, string queryParamDepth);
    }
}
