/*
 * Declares the query contract behind dashboard views. Every member is named Get and returns a Task
 * of a list of a dashboard DTO, except GetCountAsync, which returns an int. Methods group by their
 * filters: service tests by jobId and buildNo, performance charts by svcId and a date range, and
 * scenario and operational readiness tests by testType and a decimal cycle. Sst, tuning and test
 * summaries use a string cycle, and defect views use a type string or no argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Backend.Models.DashboardDTO;
using Backend.Helpers.Filters;

namespace Backend.Repositories
{
    public interface IDashboardRepository
    {       
        /// <summary>
        /// jobId and buildNo are strings here and in each Svc method below that takes them, so a
        /// build number travels as text.
        /// </summary>
        Task<List<ServicePerfDashBoardSummary>> GetSvcPerfDashBoardSummaryAsync(string jobId, string buildNo);

        /// <summary>
        /// priority is passed as a plain string rather than a typed enum value, so its accepted
        /// values are not enforced by the signature.
        /// </summary>
        Task<List<ServicePerfDashboardChart>> GetSvcPerfDashboardChartPriorityAsync(string jobId, string buildNo, string priority);

        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByPriorityAsync(string jobId, string buildNo);

        /// <summary>
        /// Start and end dates are strings, so their format is agreed between caller and
        /// implementation rather than checked by the type system.
        /// </summary>
        Task<List<ServiceTestRTProgress>> GetPerfProgressChartAsync(string svcId, string startDate, string endDate);

        /// <summary>
        /// Shares the svcId and date-range parameters of the progress and histogram charts, so a
        /// caller can request all three over the same window.
        /// </summary>
        Task<List<ServiceTestRTPercentile>> GetPerfPercenttileChartAsync(string svcId, string startDate, string endDate);
        Task<List<ServiceTestRTHistogram>> GetPerfHistogramChartAsync(string svcId, string startDate, string endDate);

        /// <summary>
        /// tester and criteria are free strings; the SubTest, SubTest tuning and tuning to-do lists
        /// below follow the same two-string pattern, the last two naming the first one responsible.
        /// </summary>
        Task<List<ServiceTestTodoList>> GetItemListAsync(string tester, string criteria);

        /// <summary>
        /// Scenario summaries and charts take testType, a bool planned and cycle as a decimal; the
        /// scenario history call further down takes cycle as a string instead.
        /// </summary>
        Task<List<ScenarioFunDashBoardSummary>> GetScenarioFunDashBoardSummaryByScenarioAsync(string testType, bool planned, decimal cycle);

        /// <summary>
        /// This is the only member taking a PaginationFilter; GetCountAsync takes the same day
        /// string and returns an int, so the two can be paired for page totals.
        /// </summary>
        Task<List<StatList>> GetSvcStatDashBoardSummaryAsync(PaginationFilter validFilter, string day);

        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithRatioAsync(string day);

        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTphAsync(string day);

        /// <summary>
        /// The parameter is named peakDay here, though like the two ApplicationRatio calls above it
        /// is a single day string.
        /// </summary>
        Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTpmAsync(string peakDay);

        Task<List<SubTestToDoList>> GetSubTestItemListAsync(string tester, string criteria);

        /// <summary>
        /// The Sst details, test summary and test details methods each take only a cycle string.
        /// </summary>
        Task<List<SstDashBoardSummary>> GetSstDetailsDashBoardSummaryAsync(string cycle);

        Task<List<TestDashboardSummary>> GetTestDashBoardSummaryAsync(string cycle);

        Task<List<DetailedDashBoardSummary>> GetTestDetailsDashBoardSummaryAsync(string cycle);

        Task<List<SubTestDashboardChart>> GetTestDashBoardChartAsync(string testType, string cycle);

        /// <summary>
        /// This is the only defect chart or board with an argument; GetDefectChartWithStatusAsync,
        /// WithDefectTypeAsync, WithSeverityAsync and WithResponsibleAsync are all parameterless.
        /// </summary>
        Task<List<DefectDashboard>> GetDefectDashBoardAsync(string type);

        Task<List<DefectToDoList>> GetSubTestTuningItemListAsync(string responsible, string criteria);

        /// <summary>
        /// Returns the same TuningChart type as GetTuningChartWithStatusAsync, so callers can
        /// handle defect and tuning status results alike.
        /// </summary>
        Task<List<TuningChart>> GetDefectChartWithStatusAsync();

        Task<List<TuningRatio>> GetDefectChartWithDefectTypeAsync();

        /// <summary>
        /// Six string filters combine testType and cycle with type, bizType, team and responsible.
        /// </summary>
        Task<List<TuningDashboard>> GetTuningDashBoardAsync(string testType, string cycle, string type, string bizType, string team, string responsible);

        Task<List<TuningToDoList>> GetTuningItemListAsync(string responsible, string criteria);

        Task<List<TuningChart>> GetTuningChartWithStatusAsync(string testType, string cycle);

        Task<List<TuningRatio>> GetTuningChartWithDefectTypeAsync(string testType, string cycle);

        Task<List<SeverityRatio>> GetTuningChartWithSeverityAsync(string testType, string cycle);

        Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByBizTypeAsync(string jobId, string buildNo);

        /// <summary>
        /// Returns ServiceFunDashBoardSummaryByBizType, the same row type as the biz-type summary
        /// above, so team grouping reuses that shape.
        /// </summary>
        Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByTeamAsync(string jobId, string buildNo);

        Task<List<ServiceFunDashBoardSummaryByPriority>> GetSvcFunDashBoardSummaryByPriorityAsync(string jobId, string buildNo);

        Task<List<ScenarioFunDashBoardSummaryByPriority>> GetScenarioFunDashBoardSummaryByPriorityAsync(string testType, bool planned, decimal cycle);

        /// <summary>
        /// Adds a day string to testType and cycle; GetDefectHistorySummaryAsync returns the same
        /// TuningHistorySummary type from a day alone.
        /// </summary>
        Task<List<TuningHistorySummary>> GetTuningHistorySummaryAsync(string testType, string cycle, string day);

        Task<int> GetCountAsync(string day);

        Task<List<SeverityRatio>> GetDefectChartWithSeverityAsync();

        /// <summary>
        /// TeamStatus is also the result type of GetDefectChartWithResponsibleAsync.
        /// </summary>
        Task<List<TeamStatus>> GetTuningChartWithTeamAsync(string testType, string cycle);

        /// <summary>
        /// ServiceTestChart is reused by service, scenario and operational readiness charts grouped
        /// by type, status, team or priority.
        /// </summary>
        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTypeAsync(string jobId, string buildNo);

        Task<List<TeamStatus>> GetDefectChartWithResponsibleAsync();

        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTeamAsync(string testType, bool planned, decimal cycle);

        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByStatusAsync(string testType, bool planned, decimal cycle);

        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTypeAsync(string testType, bool planned, decimal cycle);

        Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByPriorityAsync(string testType, bool planned, decimal cycle);

        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByStatusAsync(string jobId, string buildNo);

        Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTeamAsync(string jobId, string buildNo);

        Task<List<ScenarioFunDashBoardChart>> GetScenarioFunDashBoardChartAsync(string testType, bool planned, decimal cycle);
        Task<List<ScenarioTestHistorySummary>> GetScenarioTestHistorySummaryAsync(string testType, string cycle, string day);
        Task<List<ServiceTestHistorySummary>> GetServiceTestHistorySummaryAsync(string day);
        Task<List<TuningHistorySummary>> GetDefectHistorySummaryAsync(string day);
        /// <summary>
        /// The type is written as Models.TuningDTO.TuningList because that namespace is not among
        /// this file's using directives.
        /// </summary>
        Task<List<Models.TuningDTO.TuningList>> GetOverDuedListAsync(string testType, string cycle);
        /// <summary>
        /// Operational readiness calls take testType with a decimal cycle and no planned flag; only
        /// the history call takes cycle as a string.
        /// </summary>
        Task<List<OperationalReadinessTestDashBoardSummary>> GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(string testType, decimal cycle);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByStatusAsync(string testType, decimal cycle);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTypeAsync(string testType, decimal cycle);
        Task<List<OperationalReadinessTestHistorySummary>> GetOperationalReadinessTestHistorySummaryAsync(string testType, string cycle, string day);
        Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTeamAsync(string testType, decimal cycle);
    }
}
