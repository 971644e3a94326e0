using Backend.Models.DashboardDTO;
using Backend.Models.TuningDTO;
using Backend.Repositories;

namespace Backend.Services
{
    /// <summary>
    /// Provides services for managing dashboard-related operations, including retrieving detailed dashboard summaries and
    /// service performance data.
    /// </summary>
    /// <remarks>The DashboardService class acts as a service layer between the application and the underlying
    /// dashboard repository, encapsulating business logic and data access for dashboard features. It is typically used
    /// to fetch dashboard data such as test red items and performance metrics based on job and build identifiers. All
    /// methods are asynchronous and suitable for use in responsive applications requiring non-blocking data
    /// retrieval.</remarks>
    public class DashboardService : IDashboardService
    {
        /// <summary>
        /// This is the only dependency, and every method below is one awaited call on it. This
        /// class adds no caching, validation or mapping, so results, empty lists and exceptions all
        /// come straight from the repository.
        /// </summary>
        private readonly IDashboardRepository _dashboardRepository;

        /// <summary>
        /// Initializes a new instance of the DashboardService class using the specified dashboard repository.
        /// </summary>
        /// <param name="dashboardRepository">The dashboard repository used to access and manage dashboard data. Cannot be null.</param>
        public DashboardService(IDashboardRepository dashboardRepository)
        {
            // Stored without a null check, so a null repository is not detected here and fails
            // only when a method first uses it.
            _dashboardRepository = dashboardRepository;
        }

        /// <summary>
        /// Retrieves a list of Service performance dashboard summaries based on the specified job and build identifiers.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job for which to retrieve dashboard summaries. Cannot be null or empty.</param>
        /// <param name="buildNo">The build number associated with the specified job. Cannot be null or empty.</param>
        /// <returns>A list of ServicePerfDashBoardSummary objects containing dashboard summary information for the specified job
        /// and build. Returns an empty list if no matching summaries are found.</returns>
        async Task<List<ServicePerfDashBoardSummary>> IDashboardService.GetSvcPerfDashBoardSummaryAsync(string jobId, string buildNo)
        {
            // Explicit interface implementation: it can be called only through an
            // IDashboardService reference, not through a variable typed as DashboardService, and
            // its name and signature must stay in step with the interface. Because the method is
            // async, any exception from the repository call reaches the caller as a faulted task
            // rather than being thrown from this call. This holds even if the exception is thrown
            // before the repository returns a task.
            return await _dashboardRepository.GetSvcPerfDashBoardSummaryAsync(jobId, buildNo);
        }

        /// <summary>
        /// Retrieves a list of service test chart data filtered by the specified job ID and build number.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job for which to retrieve service test chart data. Cannot be null or empty.</param>
        /// <param name="buildNo">The build number associated with the job. Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of ServiceTestChart objects matching the specified job ID and build number. The list is empty if no data is found.</returns>
        async Task<List<ServiceTestChart>> IDashboardService.GetSvcFunDashboardChartByPriorityAsync(string jobId, string buildNo)
        {
            // Also an explicit interface member. jobId and buildNo are both strings, so a swapped
            // pair compiles and simply queries a different build.
            return await _dashboardRepository.GetSvcFunDashboardChartByPriorityAsync(jobId, buildNo);
        }

        /// <summary>
        /// Asynchronously retrieves performance dashboard chart data for the specified job, build number, and priority.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job for which to retrieve performance chart data. Cannot be null or empty.</param>
        /// <param name="buildNo">The build number associated with the job. Cannot be null or empty.</param>
        /// <param name="priority">The priority level used to filter dashboard chart data. Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of ServicePerfDashboardChart objects matching the specified criteria.</returns>
        async Task<List<ServicePerfDashboardChart>> IDashboardService.GetSvcPerfDashboardChartPriorityAsync(string jobId, string buildNo, string priority)
        {
            // priority is forwarded as an opaque string and only the repository interprets it. The
            // scenario priority methods group by priority without taking one.
            return await _dashboardRepository.GetSvcPerfDashboardChartPriorityAsync(jobId, buildNo, priority);
        }

        /// <summary>
        /// Asynchronously retrieves real-time performance progress chart data for the specified service and date range.
        /// </summary>
        /// <param name="svcId">The unique identifier of the service for which to retrieve performance data. Cannot be null or empty.</param>
        /// <param name="startDate">The start date of the performance data range, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <param name="endDate">The end date of the performance data range, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of ServiceTestRTProgress objects, each representing a data point for real-time performance progress within the specified date range.</returns>
        async Task<List<ServiceTestRTProgress>> IDashboardService.GetPerfProgressChartAsync(string svcId, string startDate, string endDate)
        {
            // The date bounds stay strings and are not parsed here, so a malformed or reversed
            // range reaches the repository unchanged. Whether endDate is inclusive is decided
            // there.
            return await _dashboardRepository.GetPerfProgressChartAsync(svcId, startDate, endDate);
        }

        /// <summary>
        /// Asynchronously retrieves percentile chart data for service test performance within the specified date range.
        /// </summary>
        /// <param name="svcId">The unique identifier of the service for which to retrieve performance data. Cannot be null or empty.</param>
        /// <param name="startDate">The start date of the reporting period, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <param name="endDate">The end date of the reporting period, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of ServiceTestRTPercentile objects representing percentile performance metrics for the specified service and date range.</returns>
        async Task<List<ServiceTestRTPercentile>> IDashboardService.GetPerfPercenttileChartAsync(string svcId, string startDate, string endDate)
        {
            // Takes the same string date range as the progress chart. The member name must match
            // the interface exactly as spelled, so renaming it means renaming the interface member
            // as well.
            return await _dashboardRepository.GetPerfPercenttileChartAsync(svcId, startDate, endDate);
        }

        /// <summary>
        /// Retrieves histogram chart data for service performance test between the specified dates.
        /// </summary>
        /// <param name="svcId">The unique identifier of the service for which to retrieve histogram data. Cannot be null or empty.</param>
        /// <param name="startDate">The start date of the reporting period, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <param name="endDate">The end date of the reporting period, in ISO 8601 format (yyyy-MM-dd). Cannot be null or empty.</param>
        /// <returns>A list of ServiceTestRTHistogram objects containing aggregated histogram performance dashboard data for the specified service and date range. The list is empty if no data is available.</returns>
        async Task<List<ServiceTestRTHistogram>> IDashboardService.GetPerfHistogramChartAsync(string svcId, string startDate, string endDate)
        {
            // Explicit interface member, so code that resolves the concrete DashboardService type
            // cannot call it without casting to IDashboardService.
            return await _dashboardRepository.GetPerfHistogramChartAsync(svcId, startDate, endDate);
        }

        /// <summary>
        /// Retrieves a list of 'Red' test items for the specified tester and criteria.
        /// </summary>
        /// <param name="tester">The name of the tester whose red test items are to be retrieved. Cannot be null or empty.</param>
        /// <param name="criteria">The filter or search criteria to apply when getting request service items. Cannot be null or empty.</param>
        /// <returns>A list of ServiceTestTodoList objects representing the red test items that match the specified tester and
        /// criteria. The list is empty if no matching items are found.</returns>
        public async Task<List<ServiceTestTodoList>> GetItemListAsync(string tester, string criteria)
        {
            // Public rather than explicit, unlike the performance methods above, so it is callable
            // on the concrete type too. tester and criteria pass through untouched, and any
            // trimming or case handling is left to the repository.
            return await _dashboardRepository.GetItemListAsync(tester, criteria);
        }

        /// <summary>
        /// Retrieves a summary of functional dashboard test results for test scenarios filtered by test type, planning status, and cycle.
        /// </summary>
        /// <param name="testType">The type of test to filter scenario results by (such as "FCT" or "SIT"). Cannot be null or empty.</param>
        /// <param name="planned">true to include only planned test scenarios in the summary; false to include only unplanned or executed test scenarios.</param>
        /// <param name="cycle">The test cycle identifier to filter the summary results.</param>
        /// <returns>A list of ScenarioFunDashBoardSummary objects containing summary information for each test scenario that matches the specified criteria. The list is empty if no results are found.</returns>
        public async Task<List<ScenarioFunDashBoardSummary>> GetScenarioFunDashBoardSummaryByScenarioAsync(string testType, bool planned, decimal cycle)
        {
            // Here cycle is a decimal, so a value such as 2.5 is forwarded exactly, with no binary
            // rounding. The tuning, history and SST methods take the cycle as a string instead,
            // and nothing here converts between the two forms.
            return await _dashboardRepository.GetScenarioFunDashBoardSummaryByScenarioAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves a summary of scenario dashboard functions filtered by priority, type, planning status, and cycle.
        /// </summary>
        /// <param name="testType">The type of test to include in the summary. For example, "Functional" or "Performance".</param>
        /// <param name="planned">A value indicating whether to include only planned scenarios. Specify <c>true</c> to include planned scenarios; otherwise, <c>false</c> to include unplanned scenarios.</param>
        /// <param name="cycle">The test cycle identifier used to filter the scenarios.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of <see cref="ScenarioFunDashBoardSummaryByPriority"/> objects summarizing scenario dashboard functions filtered by priority, type, planning status, and cycle criteria.</returns>
        public async Task<List<ScenarioFunDashBoardSummaryByPriority>> GetScenarioFunDashBoardSummaryByPriorityAsync(string testType, bool planned, decimal cycle)
        {
            // planned is a plain bool, so one call covers either the planned or the unplanned set.
            // A combined figure cannot be requested through this signature in a single call.
            return await _dashboardRepository.GetScenarioFunDashBoardSummaryByPriorityAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves a summary of service statistics for the specified pagination filter and day.
        /// </summary>
        /// <param name="validFilter">The pagination filter used to control which service statistics are returned. Cannot be null.</param>
        /// <param name="day">The day for which to retrieve service statistics, typically in a recognized date format (e.g., yyyy-MM-dd). Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of StatList objects summarizing service statistics for the specified parameters. The list is empty if no statistics are available.</returns>
        public async Task<List<StatList>> GetSvcStatDashBoardSummaryAsync(Helpers.Filters.PaginationFilter validFilter, string day)
        {
            // Paging is not applied here. The filter goes to the repository as given, so page
            // number and page size limits are handled there.
            return await _dashboardRepository.GetSvcStatDashBoardSummaryAsync(validFilter, day);
        }

        /// <summary>
        /// Asynchronously retrieves application response ratio statistics for the specified day.
        /// </summary>
        /// <param name="day">The day for which to retrieve application ratio data, formatted as specified by the service. Cannot be null or empty.</param>
        /// <returns>A list of ApplicationRatio objects containing response ratio statistics for the specified day. The list is empty if no data is available.</returns>
        public async Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithRatioAsync(string day)
        {
            // The response-ratio, TPH and TPM charts share the same argument and the same
            // ApplicationRatio element type. Calling the wrong one of the three therefore still
            // compiles and returns a different measure.
            return await _dashboardRepository.GetSvcStatDashBoardChartWithRatioAsync(day);
        }

        /// <summary>
        /// Retrieves application throughput per hour (TPH) ratio data for the specified day.
        /// </summary>
        /// <param name="day">The day for which to retrieve application ratio data, typically in yyyy-MM-dd format. Cannot be null or empty.</param>
        /// <returns>A list of ApplicationRatio objects containing TPH ratio information for the specified day. The list is empty if no data is available.</returns>
        public async Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTphAsync(string day)
        {
            return await _dashboardRepository.GetSvcStatDashBoardChartWithTphAsync(day);
        }

        /// <summary>
        /// Retrieves application transaction per minute (TPM) ratio data for the service statistics dashboard on the
        /// specified day.
        /// </summary>
        /// <param name="day">The day for which to retrieve application TPM statistics.</param>
        /// <returns>A list of ApplicationRatio objects containing TPM ratio information for the specified day. The list is empty
        /// if no data is available.</returns>
        public async Task<List<ApplicationRatio>> GetSvcStatDashBoardChartWithTpmAsync(string day)
        {
            // Unlike its two sibling chart methods, day is not documented with a format. It is
            // forwarded unparsed either way.
            return await _dashboardRepository.GetSvcStatDashBoardChartWithTpmAsync(day);
        }

        /// <summary>
        /// Retrieves a summary of SST (System Service Test) dashboard details for the specified cycle.
        /// </summary>
        /// <param name="cycle">The test cycle identifier used to filter the SST dashboard summary. Cannot be null or empty.</param>
        /// <returns>A list of SstDashBoardSummary objects containing summary information for the specified cycle. The list is empty if no matching data is found.</returns>
        public async Task<List<SstDashBoardSummary>> GetSstDetailsDashBoardSummaryAsync(string cycle)
        {
            // cycle is a string here, while the scenario and readiness methods take a decimal. A
            // caller holding a decimal must format it before calling.
            return await _dashboardRepository.GetSstDetailsDashBoardSummaryAsync(cycle);
        }

        /// <summary>
        /// Retrieves a list of sub-test items that are assigned to the specified tester and meet the given criteria.
        /// </summary>
        /// <param name="tester">The name of the tester for whom to retrieve sub-test items. Cannot be null or empty.</param>
        /// <param name="criteria">The criteria used to filter the sub-test items. Cannot be null or empty.</param>
        /// <returns>A list of SubTestToDoList objects representing the sub-test items assigned to the specified tester that match the given criteria. The list is empty if no matching items are found.</returns>
        public async Task<List<SubTestToDoList>> GetSubTestItemListAsync(string tester, string criteria)
        {
            return await _dashboardRepository.GetSubTestItemListAsync(tester, criteria);
        }

        /// <summary>
        /// Retrieves dashboard chart data for the specified test type and cycle.
        /// </summary>
        /// <param name="testType">The type of test for which to retrieve dashboard chart data. This parameter cannot be null or empty.</param>
        /// <param name="cycle">The test cycle identifier used to filter the dashboard chart data. Cannot be null or empty.</param>
        /// <returns>A list of SubTestDashboardChart objects containing the dashboard chart data for the specified test type and
        /// cycle. The list is empty if no data is available.</returns>
        public async Task<List<SubTestDashboardChart>> GetTestDashBoardChartAsync(string testType, string cycle)
        {
            return await _dashboardRepository.GetTestDashBoardChartAsync(testType, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves a summary of test dashboard data for the specified cycle.
        /// </summary>
        /// <param name="cycle">The reporting cycle for which to retrieve test dashboard data. Must be a valid, non-empty string representing
        /// the desired period (such as a report ID, date, or identifier).</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a list of TestDashboardSummary
        /// objects summarizing test data for the specified cycle. The list is empty if no data is available.</returns>
        public async Task<List<TestDashboardSummary>> GetTestDashBoardSummaryAsync(string cycle)
        {
            return await _dashboardRepository.GetTestDashBoardSummaryAsync(cycle);
        }

        /// <summary>
        /// Retrieves a list of test information for the specified test cycle.
        /// </summary>
        /// <param name="cycle">The identifier of the test cycle for which to retrieve test information. Cannot be null or empty.</param>
        /// <returns>A list of DetailedDashBoardSummary objects containing test information for the specified cycle. The list is empty if no tests are found for the given cycle.</returns>
        public async Task<List<DetailedDashBoardSummary>> GetTestDetailsDashBoardSummaryAsync(string cycle)
        {
            return await _dashboardRepository.GetTestDetailsDashBoardSummaryAsync(cycle);
        }

        /// <summary>
        /// Asynchronously retrieves a list of subtest tuning items that match the specified criteria.
        /// </summary>
        /// <param name="responsible">The name or identifier of the person responsible for the subtest tuning items to retrieve. Cannot be null or empty.</param>
        /// <param name="criteria">The search criteria used to filter subtest tuning items. Only items that match this criteria will be included in the result. Cannot be null or empty.</param>
        /// <returns>A list of DefectToDoList objects representing the subtest tuning items assigned to the specified person and matching the given criteria. The list is empty if no matching items are found.</returns>
        public async Task<List<DefectToDoList>> GetSubTestTuningItemListAsync(string responsible, string criteria)
        {
            return await _dashboardRepository.GetSubTestTuningItemListAsync(responsible, criteria);
        }

        /// <summary>
        /// Asynchronously retrieves defect dashboard data for the specified type.
        /// </summary>
        /// <param name="type">The type of defect dashboard to retrieve. Cannot be null or empty.</param>
        /// <returns>A list of <see cref="DefectDashboard"/> objects representing the defect dashboard data for the specified type. The list is empty if no data is available.</returns>
        async Task<List<DefectDashboard>> IDashboardService.GetDefectDashBoardAsync(string type)
        {
            // Explicit interface member. type is forwarded as a string, and only the repository
            // maps it to a dashboard variant.
            return await _dashboardRepository.GetDefectDashBoardAsync(type);
        }

        /// <summary>
        /// Retrieves a chart of defect statuses from the dashboard repository.
        /// </summary>
        /// <returns>A list of TuningChart objects containing defect status information.</returns>
        public async Task<List<TuningChart>> GetDefectChartWithStatusAsync()
        {
            // No filter parameters: the defect charts cover everything the repository returns,
            // whereas the matching tuning charts are narrowed by test type and cycle.
            return await _dashboardRepository.GetDefectChartWithStatusAsync();
        }

        /// <summary>
        /// Retrieves a chart of defect types and their corresponding tuning from the dashboard repository.
        /// </summary>
        /// <returns>A list of TuningRatio objects representing the chart of defect types.</returns>
        public async Task<List<TuningRatio>> GetDefectChartWithDefectTypeAsync()
        {
            // Same unfiltered scope as the status chart above, so the two defect charts describe
            // the same population.
            return await _dashboardRepository.GetDefectChartWithDefectTypeAsync();
        }

        /// <summary>
        /// Asynchronously retrieves tuning dashboard data based on the specified filter criteria.
        /// </summary>
        /// <param name="testType">The type of test for which to retrieve tuning data. This parameter cannot be null or empty.</param>
        /// <param name="cycle">The test cycle identifier used to filter the dashboard results. This parameter cannot be null or empty.</param>
        /// <param name="type">The tuning data type to include in the dashboard results. This parameter cannot be null or empty.</param>
        /// <param name="bizType">The business type associated with the tuning data. This parameter cannot be null or empty.</param>
        /// <param name="team">The team for which to filter the tuning dashboard data. This parameter cannot be null or empty.</param>
        /// <param name="responsible">The person responsible for the tuning tasks. This parameter cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of TuningDashboard objects matching the specified criteria.</returns>
        async Task<List<TuningDashboard>> IDashboardService.GetTuningDashBoardAsync(string testType, string cycle, string type, string bizType, string team, string responsible)
        {
            // All six parameters are strings in a fixed order, so swapping team and responsible,
            // or type and bizType, still compiles and filters on the wrong value. This is also an
            // explicit interface member, reachable only through IDashboardService.
            return await _dashboardRepository.GetTuningDashBoardAsync(testType, cycle, type, bizType, team, responsible);
        }

        /// <summary>
        /// Retrieves a list of tuning items that match the specified responsible person and criteria.
        /// </summary>
        /// <param name="responsible">The name or identifier of the user responsible for the tuning items. Cannot be null or empty.</param>
        /// <param name="criteria">The criteria used to filter the tuning items. Cannot be null or empty.</param>
        /// <returns>A list of TuningToDoList objects representing the tuning items assigned to the specified responsible person and
        /// matching the given criteria. The list is empty if no matching items are found.</returns>
        public async Task<List<TuningToDoList>> GetTuningItemListAsync(string responsible, string criteria)
        {
            return await _dashboardRepository.GetTuningItemListAsync(responsible, criteria);
        }

        /// <summary>
        /// Retrieves a list of tuning chart data with test cycles.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A List of TuningChart objects.</returns>
        public async Task<List<TuningChart>> GetTuningChartWithStatusAsync(string testType, string cycle)
        {
            // The tuning chart family takes test type and cycle as strings, in this order.
            // Swapping them compiles because both are strings.
            return await _dashboardRepository.GetTuningChartWithStatusAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves a chart of tuning types from the repository.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A Task whose result is a List of TuningRatio objects representing the tuning types.</returns>
        public async Task<List<TuningRatio>> GetTuningChartWithDefectTypeAsync(string testType, string cycle)
        {
            return await _dashboardRepository.GetTuningChartWithDefectTypeAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves the BizType summary based on the specified parameters.
        /// </summary>
        /// <param name="jobId">The job ID.</param>
        /// <param name="buildNo">The build number.</param>
        /// <returns>A list of service function dashboard summaries with BizType.</returns>
        public async Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByBizTypeAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashBoardSummaryByBizTypeAsync(jobId, buildNo);
        }

        /// <summary>
        /// Retrieves a summary of tuning history for a given test type, test cycle, and day.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <param name="day">The day of the tuning summary with date only.</param>
        /// <returns>A list of TuningHistorySummary objects containing the tuning history summary.</returns>
        public async Task<List<TuningHistorySummary>> GetTuningHistorySummaryAsync(string testType, string cycle, string day)
        {
            return await _dashboardRepository.GetTuningHistorySummaryAsync(testType, cycle, day);
        }

        /// <summary>
        /// Asynchronously retrieves the count of items based on the specified day.
        /// </summary>
        /// <param name="day">The day to use for filtering the count.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the count of items.</returns>
        public async Task<int> GetCountAsync(string day)
        {
            // The result is an int, so "no data" cannot be signalled by null. A day with no
            // matching items yields whatever count the repository reports, normally zero.
            return await _dashboardRepository.GetCountAsync(day);
        }

        /// <summary>
        /// Retrieves a chart of tuning severity records from the repository.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains the chart of severity records.</returns>
        public async Task<List<SeverityRatio>> GetTuningChartWithSeverityAsync(string testType, string cycle)
        {
            return await _dashboardRepository.GetTuningChartWithSeverityAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves a chart of defect severity records from the repository.
        /// </summary>
        /// <returns>A Task of type List of severity records representing the defect chart.</returns>
        public async Task<List<SeverityRatio>> GetDefectChartWithSeverityAsync()
        {
            // Returns the same SeverityRatio element type as the tuning severity chart, so a
            // change to that type affects both charts.
            return await _dashboardRepository.GetDefectChartWithSeverityAsync();
        }

        /// <summary>
        /// Retrieves a chart of tuning records grouped by team from the repository.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The testing cycle.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains the list of TeamStatus objects representing the tuning chart.</returns>
        public async Task<List<TeamStatus>> GetTuningChartWithTeamAsync(string testType, string cycle)
        {
            return await _dashboardRepository.GetTuningChartWithTeamAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves a chart of defects grouped by responsible person from the repository.
        /// </summary>
        /// <returns>A Task containing a list of TeamStatus objects representing the DefectChartWithResponsible.</returns>
        public async Task<List<TeamStatus>> GetDefectChartWithResponsibleAsync()
        {
            // Returns TeamStatus like the tuning team chart, but with no filter.
            return await _dashboardRepository.GetDefectChartWithResponsibleAsync();
        }

        /// <summary>
        /// Retrieves the service function dashboard chart asynchronously based on the specified job ID and build number by type.
        /// </summary>
        /// <param name="jobId">The job ID.</param>
        /// <param name="buildNo">The build number.</param>
        /// <returns>A Task containing a List of ServiceTestChart representing the service function dashboard chart.</returns>
        public async Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTypeAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashboardChartByTypeAsync(jobId, buildNo);
        }

        /// <summary>
        /// Retrieves a service function dashboard chart based on the provided job ID and build number by team.
        /// </summary>
        /// <param name="jobId">The job ID.</param>
        /// <param name="buildNo">The build number.</param>
        /// <returns>A Task that returns a List of ServiceTestChart representing the service function dashboard chart.</returns>
        public async Task<List<ServiceTestChart>> GetSvcFunDashboardChartByTeamAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashboardChartByTeamAsync(jobId, buildNo);
        }

        /// <summary>
        /// Retrieves a list of scenario functional dashboard charts grouped by team.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="planned">The planned scenario.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A Task containing a List of ServiceTestChart objects.</returns>
        public async Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTeamAsync(string testType, bool planned, decimal cycle)
        {
            // The scenario chart variants by team, status, type and priority all take the same
            // (testType, planned, decimal cycle) triple and return ServiceTestChart. Only the
            // repository query differs, so mixing them up is not caught by the compiler.
            return await _dashboardRepository.GetScenarioFunDashboardChartByTeamAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves the scenario functional dashboard chart grouped by status for the given test type and cycle.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="planned">Whether the test is planned or not.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains a list of ServiceTestChart objects representing the scenario functional dashboard chart grouped by status.</returns>
        public async Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByStatusAsync(string testType, bool planned, decimal cycle)
        {
            return await _dashboardRepository.GetScenarioFunDashboardChartByStatusAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves the scenario functional dashboard chart grouped by type for the given test type, planned status, and cycle.
        /// </summary>
        /// <param name="testType">The test type.</param>
        /// <param name="planned">Whether the scenario is planned or not.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A Task containing a list of ServiceTestChart objects.</returns>
        public async Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByTypeAsync(string testType, bool planned, decimal cycle)
        {
            return await _dashboardRepository.GetScenarioFunDashboardChartByTypeAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves the scenario functional dashboard chart grouped by priority for the given test type, planned status, and cycle.
        /// </summary>
        /// <param name="testType">The test type.</param>
        /// <param name="planned">Whether the test scenario is planned or not.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>An asynchronous task that returns a list of ServiceTestChart objects representing the service test chart grouped by priority for the specified criteria.</returns>
        public async Task<List<ServiceTestChart>> GetScenarioFunDashboardChartByPriorityAsync(string testType, bool planned, decimal cycle)
        {
            return await _dashboardRepository.GetScenarioFunDashboardChartByPriorityAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Retrieves the service function dashboard chart by status asynchronously.
        /// </summary>
        /// <param name="jobId">The ID of the job.</param>
        /// <param name="buildNo">The build number.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains a list of ServiceTestChart objects representing the service function dashboard chart by status.</returns>
        public async Task<List<ServiceTestChart>> GetSvcFunDashboardChartByStatusAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashboardChartByStatusAsync(jobId, buildNo);
        }

        /// <summary>
        /// Asynchronously retrieves the scenario functional dashboard chart.
        /// </summary>
        /// <param name="testType">The test type.</param>
        /// <param name="planned">Whether the test is planned or not.</param>
        /// <param name="cycle">The test cycle.</param>
        /// <returns>A list of ScenarioFunDashBoardChart objects.</returns>
        public async Task<List<ScenarioFunDashBoardChart>> GetScenarioFunDashBoardChartAsync(string testType, bool planned, decimal cycle)
        {
            return await _dashboardRepository.GetScenarioFunDashBoardChartAsync(testType, planned, cycle);
        }

        /// <summary>
        /// Asynchronously retrieves the service function dashboard summary by team within a service test dashboard.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job for which the dashboard summary is required.</param>
        /// <param name="buildNo">The build number associated with the job.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains a list of ServiceFunDashBoardSummaryByBizType objects representing the service function dashboard summary by team.</returns>
        public async Task<List<ServiceFunDashBoardSummaryByBizType>> GetSvcFunDashBoardSummaryByTeamAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashBoardSummaryByTeamAsync(jobId, buildNo);
        }

        /// <summary>
        /// Asynchronously retrieves the service function dashboard summary by priority.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job.</param>
        /// <param name="buildNo">The number of the build.</param>
        /// <returns>A Task that returns a List of ServiceFunDashBoardSummaryByPriority objects.</returns>
        public async Task<List<ServiceFunDashBoardSummaryByPriority>> GetSvcFunDashBoardSummaryByPriorityAsync(string jobId, string buildNo)
        {
            return await _dashboardRepository.GetSvcFunDashBoardSummaryByPriorityAsync(jobId, buildNo);
        }

        /// <summary>
        /// Retrieves a summary of scenario test history for a given test type, cycle, and day.
        /// </summary>
        /// <param name="testType">The test type.</param>
        /// <param name="cycle">The testing cycle.</param>
        /// <param name="day">The day of the test.</param>
        /// <returns>A Task containing a list of ScenarioTestHistorySummary objects representing the scenario test history summary.</returns>
        public async Task<List<ScenarioTestHistorySummary>> GetScenarioTestHistorySummaryAsync(string testType, string cycle, string day)
        {
            return await _dashboardRepository.GetScenarioTestHistorySummaryAsync(testType, cycle, day);
        }

        /// <summary>
        /// Retrieves the service test history summary for a specific day asynchronously.
        /// </summary>
        /// <param name="day">The day to retrieve the summary for.</param>
        /// <returns>A Task representing the asynchronous operation. The task result contains a list of ServiceTestHistorySummary objects.</returns>
        public async Task<List<ServiceTestHistorySummary>> GetServiceTestHistorySummaryAsync(string day)
        {
            return await _dashboardRepository.GetServiceTestHistorySummaryAsync(day);
        }

        /// <summary>
        /// Retrieves the defect history summary asynchronously.
        /// </summary>
        /// <param name="day">The day to retrieve the defect history for.</param>
        /// <returns>An asynchronous task that returns a list of TuningHistorySummary objects.</returns>
        public async Task<List<TuningHistorySummary>> GetDefectHistorySummaryAsync(string day)
        {
            // Uses the same TuningHistorySummary element type as the tuning history summary. A
            // change to that type changes both results.
            return await _dashboardRepository.GetDefectHistorySummaryAsync(day);
        }

        /// <summary>
        /// Retrieves the list of over-dued tunings asynchronously.
        /// </summary>
        /// <param name="testType">Type of the test.</param>
        /// <param name="cycle">The cycle.</param>
        /// <returns>The list of over-dued tunings.</returns>
        public async Task<List<TuningList>> GetOverDuedListAsync(string testType, string cycle)
        {
            // testType and cycle are both strings here, so their order is not checked by the
            // compiler.
            return await _dashboardRepository.GetOverDuedListAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves the operational readiness test dashboard chart by status asynchronously.
        /// </summary>
        /// <param name="testType">Type of the test.</param>
        /// <param name="cycle">Test cycle.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the dashboard chart data.</returns>
        public async Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByStatusAsync(string testType, decimal cycle)
        {
            // The readiness chart and summary methods take cycle as a decimal and have no planned
            // flag, unlike the scenario methods.
            return await _dashboardRepository.GetOperationalReadinessTestDashboardChartByStatusAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves the operational readiness test dashboard chart by type.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The cycle of the test.</param>
        /// <returns>The operational readiness test dashboard chart by type.</returns>
        public async Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTypeAsync(string testType, decimal cycle)
        {
            return await _dashboardRepository.GetOperationalReadinessTestDashboardChartByTypeAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves the operational readiness test history summary.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The cycle of the test.</param>
        /// <param name="day">The day of the test.</param>
        /// <returns>A list of OperationalReadinessTestHistorySummary objects representing the test history summary.</returns>
        public async Task<List<OperationalReadinessTestHistorySummary>> GetOperationalReadinessTestHistorySummaryAsync(string testType, string cycle, string day)
        {
            // Unlike the other readiness methods, the history summary takes cycle and day as
            // strings.
            return await _dashboardRepository.GetOperationalReadinessTestHistorySummaryAsync(testType, cycle, day);
        }

        /// <summary>
        /// Retrieves the operational readiness test dashboard summary by scenario asynchronously.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The cycle.</param>
        /// <returns>A list of OperationalReadinessTestDashBoardSummary objects.</returns>
        public async Task<List<OperationalReadinessTestDashBoardSummary>> GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(string testType, decimal cycle)
        {
            return await _dashboardRepository.GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(testType, cycle);
        }

        /// <summary>
        /// Retrieves the operational readiness test dashboard chart by team.
        /// </summary>
        /// <param name="testType">The type of test.</param>
        /// <param name="cycle">The cycle.</param>
        /// <returns>An asynchronous operation that returns a list of ServiceTestChart objects representing the operational readiness test dashboard chart by team.</returns>
        public async Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTeamAsync(string testType, decimal cycle)
        {
            return await _dashboardRepository.GetOperationalReadinessTestDashboardChartByTeamAsync(testType, cycle);
        }
    }
}
