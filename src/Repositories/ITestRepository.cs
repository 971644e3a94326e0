/*
 * Declares the asynchronous data-access contract for tests, workload scenarios and web-log
 * analysis. AddAsync returns the new test's id as a string, and that id is then used to read,
 * update or delete the test. Paged listing pairs GetAllAsync with GetCountAsync under the same
 * TestSearchCriteria. The web-log members share a searchFilter and string peak day, hour and
 * minute values, and GetPeakDayAsync returns a string of the same kind taken by the peakDay
 * parameters. Most counts come back as strings, though GetWebLogSummaryCountAsync returns an int.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Helpers.Integration;
using Backend.Models;
using Backend.Models.TestDTO;
using System.Data;
using System.Threading.Tasks;
using DefectDTO = Backend.Models.DefectDTO;
using SubTestDTO = Backend.Models.SubTestDTO;

namespace Backend.Repositories
{
    public interface ITestRepository
    {
        // 테스트 관리
        Task<string> AddAsync(Test test);
        Task<List<TestList>> GetAllAsync(PaginationFilter validFilter, TestSearchCriteria searchCriteria);
        Task<string> GetCountAsync(TestSearchCriteria searchCriteria);
        Task<string> GetTestCaseCountAsync(string testCase);
        Task<bool> DeleteAsync(string id);
        Task<EditTest> GetByIdAsync(string id);
        Task<bool> UpdateAsync(string id, Test test);
        /// <summary>
        /// Takes a whole DataTable at once and reports the outcome as a single bool, so the result
        /// cannot show how many rows were taken in.
        /// </summary>
        Task<bool> ImportDBToTestAsync(DataTable dt);     //엑셀파일 Import

        // 시나리오 관리
        Task<Workload> CalculateWorkloadAsync(string type, string asIsTph, string sstRate, string ctRate, string stRate, string etRate);
        Task<bool> UpdateWorkloadAsync(WorkloadSetting model);
        Task<WorkloadSetting> GetWorkloadAsync();
        /// <summary>
        /// Returns a float built from three string arguments.
        /// </summary>
        Task<float> GetPacingTimeAsync(string testCase, string testType, string vUser);
        /// <summary>
        /// Takes one log record field by field as strings, together with the source fileName and
        /// logType.
        /// </summary>
        Task<bool> UpdateWebLogtoDbAsync(string fileName, string logType, string ip, string execTime, string app, string responseTime, string responseCode, string filter);
        Task<string> GetPeakDayAsync(string searchFilter);
        /// <summary>
        /// Paged like the test list; GetWebLogSummaryCountAsync takes the same arguments except
        /// validFilter.
        /// </summary>
        Task<List<WeblogSummary>> GetWebLogSummaryAsync(string searchFilter, string detail, PaginationFilter validFilter, string peakDay, string peakHour, string peakMin);
        Task<List<ApplicationRatio>> GetChartWithTphAsync(string searchFilter, string peakDay, string peakHour, string peakMin);
        Task<List<ApplicationRatio>> GetChartWithRatioAsync(string searchFilter, string type, string peakDay, string peakHour, string peakMin);
        /// <summary>
        /// Unlike the other chart reads it takes no peak values, using detail and queryParamDepth
        /// instead.
        /// </summary>
        Task<List<ApplicationRatio>> GetChartWithTpmAsync(string searchFilter, string type, string detail, string queryParamDepth);
        Task<List<ApplicationRatio>> GetChartWithUserAsync(string systemName, string peakDay, string peakHour);
        Task<List<ApplicationRatio>> GetChartWithResponseCodeAsync();
        Task<string> GetIdByTestCaseAsync(string testCase);
        Task<List<DefectDTO.RelatedDefectList>> GetRelatedDefectListByIdAsync(string id);
        Task<int> GetWebLogSummaryCountAsync(string searchFilter, string detail, string peakDay, string peakHour, string peakMin);
        Task<string> GetCountByTestIdAsync(string testId);
        Task<string> GetPerfTestDefectCountAsync(string id);
        Task<List<HourStatistics>> GetHourStatisticsAsync(string day, string systemName, string searchFilter, string type);
        /// <summary>
        /// Takes systemName, peakDay and peakHour, the same three values as GetChartWithUserAsync.
        /// </summary>
        Task CreateTempTableAsync(string systemName, string peakDay, string peakHour);
        Task<bool> UpdateRunTimeSettingAsync(JmeterRunTimeSetting model);
        Task DropTableAsync();
    }
}
