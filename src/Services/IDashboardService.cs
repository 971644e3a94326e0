/*
 * Declares the asynchronous read contract behind the dashboards: summaries, charts, to-do lists
 * and histories for service, scenario, operational readiness, tuning and defect data. Every member
 * returns a Task of a list, except GetCountAsync, which returns an int. Most reads are scoped by
 * one argument family: a jobId and buildNo pair, an svcId with a date range, a testType with a
 * cycle, a day, or a person with a criteria string. The cycle is a decimal in the scenario and
 * operational readiness summaries and charts but a string in the history reads and elsewhere, so
 * callers convert it to match each member.
 */
using Backend.Models.DashboardDTO;
using Backend.Models.TuningDTO;
using System.Threading.Tasks;
using Backend.Helpers.Filters;

namespace Backend.Services
{
    public interface IDashboardService
    {
        // 서비스 성능 테스트 대시보드
        Task<List<ServicePerfDashBoardSummary>> GetSvcPerfDashBoardSummaryAsync(string jobId, string buildNo);
        Task<List<ServicePerfDashboardChart>> GetSvcPerfDashboardChartPriorityAsync(string jobId, string buildNo, string priority);

        // 대시보드
        Task<List<ScenarioFunDashBoardSummary>> GetScenarioFunDashBoardSummaryByScenarioAsync(string testType, bool planned, decimal cycle);
        Task<List<ScenarioFunDashBoardSummaryByPriority>> GetScenarioFunDashBoardSummaryByPriorityAsync(string testType, bool planned, decimal cycle);
        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByPriorityAsync(string jobId, string buildNo);
        /// <summary>
        /// The three response-time reads share svcId and a string date range, so one selection can
        /// drive all three charts.
        /// </summary>
        Task<List<ServiceTestRTProgress>> GetPerfProgressChartAsync(string svcId, string startDate, string endDate);        // 응답시간 추이
        Task<List<ServiceTestRTPercentile>> GetPerfPercenttileChartAsync(string svcId, string startDate, string endDate);    // 응답시간 분포
        Task<List<ServiceTestRTHistogram>> GetPerfHistogramChartAsync(string svcId, string startDate, string endDate);        // 응답시간 분포

        // 서비스 성능 테스트 to-do List
        Task<List<ServiceTestTodoList>> GetItemListAsync(string tester, string criteria);

        // 서비스 통계 대시보드
        Task<List<StatList>> GetSvcStatDashBoardSummaryAsync(PaginationFilter validFilter, string day);
        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithRatioAsync(string day);
        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTphAsync(string day);
        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTpmAsync(string day);

        
        // 시나리오 성능 테스트 to-do List
        Task<List<SubTestToDoList>> GetSubTestItemListAsync(string tester, string criteria);

        // 성능테스트(SST)
        Task<List<SstDashBoardSummary>> GetSstDetailsDashBoardSummaryAsync(string cycle);

        // 성능테스트
        Task<List<TestDashboardSummary>> GetTestDashBoardSummaryAsync(string cycle);
        Task<List<DetailedDashBoardSummary>> GetTestDetailsDashBoardSummaryAsync(string cycle);
        Task<List<SubTestDashboardChart>> GetTestDashBoardChartAsync(string testType, string cycle);

        // 튜닝요청
        Task<List<TuningDashboard>> GetTuningDashBoardAsync(string testType, string cycle, string type, string bizType, string team, string responsible);

        // 튜닝요청 상황
        Task<List<TuningToDoList>> GetTuningItemListAsync(string responsible, string criteria);
        /// <summary>
        /// Tuning chart reads take testType and cycle, while the defect charts below take no
        /// arguments and GetDefectDashBoardAsync takes only a type.
        /// </summary>
        Task<List<TuningChart>> GetTuningChartWithStatusAsync(string testType, string cycle);
        Task<List<TuningRatio>> GetTuningChartWithDefectTypeAsync(string testType, string cycle);
        Task<List<SeverityRatio>> GetTuningChartWithSeverityAsync(string testType, string cycle);
        Task<List<TeamStatus>> GetTuningChartWithTeamAsync(string testType, string cycle);

        // 결함관리
        Task<List<DefectDashboard>> GetDefectDashBoardAsync(string type);
        Task<List<DefectToDoList>> GetSubTestTuningItemListAsync(string responsible, string criteria);
        Task<List<TuningChart>> GetDefectChartWithStatusAsync();
        Task<List<TuningRatio>> GetDefectChartWithDefectTypeAsync();
        Task<List<TeamStatus>> GetDefectChartWithResponsibleAsync();

        // 서비스 기능 테스트 대시보드
        Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByBizTypeAsync(string jobId, string buildNo);
        Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByTeamAsync(string jobId, string buildNo);
        Task<List<ServiceFunDashBoardSummaryByPriority>> GetSvcFunDashBoardSummaryByPriorityAsync(string jobId, string buildNo);

        // 튜닝 히스토리
        Task<List<TuningHistorySummary>> GetTuningHistorySummaryAsync(string testType, string cycle, string day);
        Task<int> GetCountAsync(string day);
        Task<List<SeverityRatio>> GetDefectChartWithSeverityAsync();

        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTypeAsync(string jobId, string buildNo);
        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTeamAsync(string jobId, string buildNo);
        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTeamAsync(string testType, bool planned, decimal cycle);
        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByStatusAsync(string testType, bool planned, decimal cycle);
        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTypeAsync(string testType, bool planned, decimal cycle);
        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByPriorityAsync(string testType, bool planned, decimal cycle);
        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByStatusAsync(string jobId, string buildNo);
        Task<List<ScenarioFunDashBoardChart>> GetScenarioFunDashBoardChartAsync(string testType, bool planned, decimal cycle);
        Task<List<ScenarioTestHistorySummary>> GetScenarioTestHistorySummaryAsync(string testType, string cycle, string day);
        Task<List<ServiceTestHistorySummary>> GetServiceTestHistorySummaryAsync(string day);
        Task<List<TuningHistorySummary>> GetDefectHistorySummaryAsync(string day);

        /// <summary>
        /// Returns the same TuningList element type as ITuningRepository.GetAllAsync, written with
        /// its full namespace.
        /// </summary>
        Task<List<Models.TuningDTO.TuningList>> GetOverDuedListAsync(string testType, string cycle);



        /// <summary>
        /// Operational readiness reads take testType and a decimal cycle but no planned flag,
        /// unlike the scenario function reads.
        /// </summary>
        Task<List<OperationalReadinessTestDashBoardSummary>> GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(string testType, decimal cycle);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByStatusAsync(string testType, decimal cycle);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTypeAsync(string testType, decimal cycle);
        Task<List<OperationalReadinessTestHistorySummary>> GetOperationalReadinessTestHistorySummaryAsync(string testType, string cycle, string day);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTeamAsync(string testType, decimal cycle);
    }
}
