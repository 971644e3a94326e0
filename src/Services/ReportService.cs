/*
 * Renders RDLC reports from MySQL data: GenerateReportAsync resolves the .rdlc file under the web
 * root's Reports folder, picks a branch by exact report name, awaits query helpers one after
 * another and binds the first table of each returned DataSet to a named ReportDataSource before
 * calling Render. Each helper builds SQL text, runs it through _dbContext.Dt and wraps the
 * DataTable in a new DataSet. Filter values are quoted into string literals through the shared
 * EscapeSql. The two response-time helpers first read thresholds from ISystemService alert
 * settings. Many helpers log and rethrow failures, while several performance helpers log and
 * return without rethrowing.
 */
using System.Data;
using Backend.Helpers;
using Backend.Models;
using Backend.Models.SystemDTO;
using Microsoft.Reporting.NETCore;
using ReportDTO = Backend.Models.ReportDTO;


namespace Backend.Services
{
    /// <summary>
    /// Holds only the four injected services in readonly fields and keeps no per-request state, so
    /// every GenerateReportAsync call creates its own LocalReport, file stream and DataSets.
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// Query runner: each helper passes a finished SQL string to Dt and awaits a DataTable,
        /// which becomes the single table of that helper's DataSet.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Receives the error text written by the helpers' catch blocks; no other code in the class
        /// writes to the log.
        /// </summary>
        private readonly ILogger<ReportService> _logger;
        /// <summary>
        /// Source of WebRootPath, the base folder under which the Reports directory holding the
        /// .rdlc definitions is resolved on every request.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Used only to fetch alert settings; the entry named RESPONSE_TIME supplies the warning
        /// and critical thresholds for the two response-time dashboards.
        /// </summary>
        private readonly ISystemService _systemService;

        /// <summary>
        /// The constructor.
        /// </summary>
        public ReportService(ILogger<ReportService> logger, IMySqldbConnect dbContext, IWebHostEnvironment webHostEnvironment, ISystemService systemService)
        {
            // The dependencies are stored as received without null checks, so a missing one
            // surfaces only when the method that uses it runs.
            this._logger = logger;
            this._dbContext = dbContext;
            this._webHostEnvironment = webHostEnvironment;
            this._systemService = systemService;
        }

        /// <summary>
        /// Generate report.
        /// </summary>
        /// <param name="searchCriteria">Report name, format and search conditions.</param>
        /// <returns>The rendered report.</returns>
        public async Task<byte[]> GenerateReportAsync(ReportDTO.SearchCriteria searchCriteria)
        {
            // For 테스트집합현황 the definition file 모니터링요약.rdlc is loaded instead; the branches below
            // still test the original ReportName, so this request reaches its own test-set branch
            // while sharing that file's layout.
            var reportName = searchCriteria.ReportName == "테스트집합현황" ? "모니터링요약" : searchCriteria.ReportName;
            // GetFullPath normalizes the folder so the prefix test below compares two absolute
            // paths written in the same form.
            string reportsFolder = Path.GetFullPath(Path.Combine(_webHostEnvironment.WebRootPath, "Reports"));
            // The report name is joined and normalized too, which resolves any . or .. segments; a
            // name such as ../x would land outside the Reports folder and be caught by the next
            // check.
            string rdlcFilePath = Path.GetFullPath(Path.Combine(reportsFolder, reportName + ".rdlc"));
            // Requiring the folder plus a trailing separator as the prefix stops sibling folders
            // from passing: a path inside a folder called ReportsOld starts with the text Reports
            // but not with Reports followed by the separator. The comparison is ordinal, so a
            // difference in letter case counts as a mismatch.
            if (!rdlcFilePath.StartsWith(reportsFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                // Thrown before any file is opened or any query runs, so a rejected name costs no
                // database work.
                throw new ArgumentException("Invalid report name.", nameof(searchCriteria));
            }
            // FileMode.Open requires the file to exist and throws otherwise; the using declaration
            // keeps the stream open until the method returns, which is after Render.
            using var fs = new FileStream(rdlcFilePath, FileMode.Open);
            // Registers the code-pages provider so legacy encodings such as windows-1252 can be
            // resolved on .NET Core, where they are not built in.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            System.Text.Encoding.GetEncoding("windows-1252");
            // A new LocalReport per call; data sources are added to it in the branch below and it
            // is rendered once at the end.
            var report = new LocalReport();
            // The definition is read from the stream here, so the dataset names it declares are
            // the ones every ReportDataSource name below has to match.
            report.LoadReportDefinition(fs);
            // Branches compare ReportName by exact ordinal equality; a name matching none of them
            // reaches Render with no data sources added. Each ReportDataSource name must equal a
            // dataset name in the loaded .rdlc, so renaming one side means renaming the other.
            if (searchCriteria.ReportName == "서비스테스트현황")
            {
                // The service-test summary uses four helpers that take no arguments, so its
                // content does not depend on Cycle, TestType or Period.
                using (DataSet ds = await GetSvcPerfDashboardSummary())
                {
                    // Each using block disposes its DataSet once the table has been handed to the
                    // ReportDataSource; the helpers run strictly one after another, each awaited
                    // before the next starts.
                    report.DataSources.Add(new ReportDataSource("svcPerfDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetSvcFunDashboardSummary())
                {
                    report.DataSources.Add(new ReportDataSource("svcFunDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetSvcDefectDashboardSummary())
                {
                    report.DataSources.Add(new ReportDataSource("svcDefectDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetSvcDefectType())
                {
                    report.DataSources.Add(new ReportDataSource("svcDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "서비스테스트대상목록")
            {
                using DataSet ds = await GetSvcTestList(searchCriteria.Cycle);

                // Only Cycle filters this list; an empty Cycle returns every service-test row.
                report.DataSources.Add(new ReportDataSource("svcTestResultSummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "서비스테스트결함목록")
            {
                using DataSet ds = await GetSvcTestDefectList(searchCriteria.Cycle);

                // Same cycle rule as the target list: an empty Cycle means tuning rows from all
                // cycles.
                report.DataSources.Add(new ReportDataSource("svcTestDefectListSummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "종합상황판")
            {
                // This dashboard uses the helper variants ending in 1, which roll up by type only,
                // while the team report further down uses the variants that also break rows down
                // by biztype.
                using (DataSet ds = await GetScenarioFun1DashBoardSummary1(searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned))
                {
                    report.DataSources.Add(new ReportDataSource("TestStatus", ds.Tables[0]));
                }
                // Planned is not passed here, so the defect counts do not depend on planned dates.
                using (DataSet ds = await GetScenarioDefectDashboardSummary1(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("DefectStatus", ds.Tables[0]));
                }
                // The testName parameter is TestType, a space, Cycle and the suffix 차; for
                // TestType X and Cycle 2 it reads X 2차.
                var testNameParameter = new ReportParameter("testName", searchCriteria.TestType + " " + searchCriteria.Cycle + "차");
                report.SetParameters(new[] { testNameParameter });
            }
            else if (searchCriteria.ReportName == "수행팀별시나리오테스트현황")
            {
                // The team view binds five sources; its functional and defect summaries break rows
                // down by type and biztype with subtotal rows.
                using (DataSet ds = await GetScenarioFun1DashBoardSummary(searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioFun1DashboardSummary", ds.Tables[0]));
                }
                // The performance summary takes Cycle and TestType but not Planned, and reads
                // alert thresholds before querying.
                using (DataSet ds = await GetScenarioPerfDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioPerfDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetScenarioDefectDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioDefectDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetScenarioDefectType(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioDefectType", ds.Tables[0]));
                }
                // Scenario counts per type and status feed scenarioType; of the scenario
                // dashboards, only this team view binds it.
                using (DataSet ds = await GetScenarioType(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "우선순위별시나리오테스트현황")
            {
                // The priority view swaps the first source for GetScenarioFunDashBoardSummary,
                // which splits counts by priority, and reuses the same perf, defect and
                // defect-type helpers as the team view.
                using (DataSet ds = await GetScenarioFunDashBoardSummary(searchCriteria.Cycle, searchCriteria.TestType, searchCriteria.Planned))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioFunDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetScenarioPerfDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioPerfDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetScenarioDefectDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioDefectDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetScenarioDefectType(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("scenarioDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "시나리오테스트대상목록")
            {
                using DataSet ds = await GetScenarioTestList(searchCriteria.Cycle, searchCriteria.TestType);

                // The scenario list selects every column, so the fields available to the report
                // follow the table's columns.
                report.DataSources.Add(new ReportDataSource("scenarioTestResultSummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "시나리오테스트결함목록")
            {
                using DataSet ds = await GetScenarioTestDefectList(searchCriteria.Cycle, searchCriteria.TestType);

                // Cycle and TestType each filter only when non-empty; with both empty every
                // flagged tuning row for scenario tests is listed.
                report.DataSources.Add(new ReportDataSource("scenarioTestDefectListSummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "시나리오테스트결함통계현황")
            {
                using DataSet ds = await GetScenarioTestDefectHistorySummary(searchCriteria.Cycle, searchCriteria.TestType);

                // Unlike the list helpers, the history summary always filters on both Cycle and
                // TestType, so empty values match only rows whose columns hold empty strings.
                report.DataSources.Add(new ReportDataSource("scenarioTestDefectHistorySummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "성능테스트현황")
            {
                // The overall performance dashboard: the defect list and chart further down
                // receive string.Empty as test type, which drops their testtype filter and covers
                // every performance test type.
                using (DataSet ds = await GetTestDashBoardSummary(searchCriteria.Cycle))
                {
                    report.DataSources.Add(new ReportDataSource("testDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetTestDetailsDashBoardSummary(searchCriteria.Cycle))
                {
                    report.DataSources.Add(new ReportDataSource("testDetailDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(string.Empty))
                {
                    report.DataSources.Add(new ReportDataSource("defectDashboard", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectChart(string.Empty))
                {
                    report.DataSources.Add(new ReportDataSource("testDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "단위부하현황")
            {
                // The three load reports 단위부하현황, 목표부하현황 and 과부하현황 follow one pattern: a
                // type-specific dashboard helper, then the result list, defect dashboard, defect
                // list and defect chart, all driven by TestType.
                using (DataSet ds = await GetSstDashBoardSummary(searchCriteria.Cycle))
                {
                    report.DataSources.Add(new ReportDataSource("sstDashboardSummary", ds.Tables[0]));
                }
                // TestType also picks the result table inside GetPerfTestList through Util, so it
                // must be a value those table-name helpers accept.
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("sstResultSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    // The defectDashboard source name is shared by all three load reports and the
                    // overall dashboard, but the overall dashboard binds a defect list to it while
                    // the load reports bind the defect summary.
                    report.DataSources.Add(new ReportDataSource("defectDashboard", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("sstDefectList", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectChart(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("sstDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "목표부하현황")
            {
                // Same five-source layout as 단위부하현황, with ct-prefixed source names and
                // GetCtDashBoardSummary supplying the first table.
                using (DataSet ds = await GetCtDashBoardSummary(searchCriteria.Cycle))
                {
                    report.DataSources.Add(new ReportDataSource("ctDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("ctResultSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("defectDashboard", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("ctDefectList", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectChart(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("ctDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "과부하현황")
            {
                // Same five-source layout again, with st-prefixed source names and
                // GetStDashBoardSummary supplying the first table.
                using (DataSet ds = await GetStDashBoardSummary(searchCriteria.Cycle))
                {
                    report.DataSources.Add(new ReportDataSource("stDashboardSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("stResultSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectDashboardSummary(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("defectDashboard", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("stDefectList", ds.Tables[0]));
                }
                using (DataSet ds = await GetDefectChart(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("stDefectType", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "성능테스트대상목록")
            {
                using DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType);
                // Bound under testListSummary; the table ends with the appended 합계 row whenever
                // any result rows exist.
                report.DataSources.Add(new ReportDataSource("testListSummary", ds.Tables[0]));
            }
            else if (searchCriteria.ReportName == "성능테스트결과목록")
            {
                // Three sources receive tables from three separate calls with identical arguments;
                // each call runs the query again and returns its own DataTable with its own 합계
                // row, so the definition sees the same rows under three names.
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("sstResultSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("ctResultSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestList(searchCriteria.Cycle, searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("stResultSummary", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "성능테스트결함목록")
            {
                // As with the result list, the three defect-list sources are filled by three
                // separate, identical queries.
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("sstDefectList", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("ctDefectList", ds.Tables[0]));
                }
                using (DataSet ds = await GetPerfTestDefectList(searchCriteria.TestType))
                {
                    report.DataSources.Add(new ReportDataSource("stDefectList", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "서비스모니터링요약")
            {
                // Summary monitoring passes Period with empty ExecDate and SvcId, which steers
                // each helper into its date-range branch.
                using (DataSet ds = await GetMonitoringSummary(searchCriteria.Period, string.Empty, string.Empty))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetMonitoringSummaryList(searchCriteria.Period, string.Empty, string.Empty))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryList", ds.Tables[0]));
                }
                using (DataSet ds = await GetMonitoringSummaryChart(searchCriteria.Period, string.Empty, string.Empty))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryChart", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "서비스모니터링상세")
            {
                // Detail monitoring passes an empty Period with ExecDate and SvcId. If either of
                // those is empty, the summary and list helpers fall back to the range filter,
                // whose bounds are then empty strings because no period was given.
                using (DataSet ds = await GetMonitoringSummary(string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetMonitoringSummaryList(string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryList", ds.Tables[0]));
                }
                using (DataSet ds = await GetMonitoringSummaryChart(string.Empty, searchCriteria.ExecDate, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryChart", ds.Tables[0]));
                }
            }
            else if (searchCriteria.ReportName == "테스트집합현황")
            {
                // Test-set monitoring filters by Period and a comma-separated SvcId list and
                // renders with the 모니터링요약 definition chosen at the top.
                using (DataSet ds = await GetTestSetMonitoringSummary(searchCriteria.Period, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummary", ds.Tables[0]));
                }
                using (DataSet ds = await GetTestSetMonitoringSummaryList(searchCriteria.Period, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryList", ds.Tables[0]));
                }
                using (DataSet ds = await GetTestSetMonitoringSummaryChart(searchCriteria.Period, searchCriteria.SvcId))
                {
                    report.DataSources.Add(new ReportDataSource("monitoringSummaryChart", ds.Tables[0]));
                }
            }

            // Render returns the whole output as one byte array in the requested format name, such
            // as PDF.
            return report.Render(searchCriteria.Format);
        }

        #region 서비스테스트 요약 조회

        /// <summary>
        /// GetSvcDefectType
        /// </summary>
        private async Task<DataSet> GetSvcDefectType()
        {
            DataSet ds = new DataSet();

            try
            {
                // Computes each defect type's share of all service-test tuning rows flagged
                // tuntype Y: subquery A counts per deftype, subquery B holds the one-row total,
                // and the comma join pairs every A row with it. With APP 3 and SQL 1 the total is
                // 4, giving ratios 75 and 25. If no rows qualify, A is empty and the result has no
                // rows.
                string statement = $@"SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio FROM(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID WHERE tuntype = 'Y'  AND testtype = '서비스테스트' GROUP BY deftype) A,(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID WHERE tuntype = 'Y'  AND testtype = '서비스테스트' ) B";
                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one; the stack trace is
                // appended only when there is no inner exception, because the conditional covers
                // the whole concatenation to its right.
                _logger.LogError("RetrieveSvcDefectDashboardSummary Error :" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // A bare throw rethrows the same exception with its stack, so the failure reaches
                // GenerateReportAsync, which has no handler, and the report request fails.
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetSvcDefectDashboardSummary
        /// </summary>
        private async Task<DataSet> GetSvcDefectDashboardSummary()
        {
            // This helper has no try/catch, so a query failure propagates to the caller without
            // being logged here.
            DataSet ds = new DataSet();
            // Counts tuning rows flagged tuntype Y per service type, by status and by defect type,
            // joining service to service test to tuning, so services with no tuning row do not
            // appear. WITH ROLLUP adds a grand-total row whose NULL type COALESCE turns into 합계.
            string statement = @" SELECT COALESCE(A.type,'합계') AS 'Type', COUNT(A.svcid) AS 'Cnt', IFNULL(SUM(CASE WHEN C.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum', IFNULL(SUM(CASE WHEN C.status = 'OPEN' THEN 1   ELSE 0  END),0) AS 'Open', IFNULL(SUM(CASE WHEN C.status = 'IN_PROGRESS' THEN 1   ELSE 0  END),0) AS 'In_Progress', IFNULL(SUM(CASE WHEN C.status = 'FIXED' THEN 1 ELSE 0  END),0) AS 'Fixed', IFNULL(SUM(CASE WHEN C.status = 'REOPEN' THEN 1 ELSE 0 END),0) AS 'Reopen', IFNULL(SUM(CASE WHEN C.status = 'CLOSED' THEN 1 ELSE 0 END),0) AS 'Closed', IFNULL(SUM(CASE WHEN C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) AS 'Closed1', IFNULL(SUM(CASE WHEN C.status = 'CLOSED' OR C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) AS 'ClosedSum', IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status = 'CLOSED' OR C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율', IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', IFNULL(SUM(CASE WHEN C.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'App', IFNULL(SUM(CASE WHEN C.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'Sql', IFNULL(SUM(CASE WHEN C.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'AppSql', IFNULL(SUM(CASE WHEN C.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'Tmf', IFNULL(SUM(CASE WHEN C.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'If'    FROM APIRUN_SERVICE A     INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID    INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID    WHERE C.tuntype = 'Y'    GROUP BY A.type WITH ROLLUP";

            using DataTable dt = await _dbContext.Dt(statement);

            ds.Tables.Add(dt);

            return ds;
        }
        /// <summary>
        /// GetSvcFunDashboardSummary
        /// </summary>
        private async Task<DataSet> GetSvcFunDashboardSummary()
        {
            DataSet ds = new DataSet();
            // Counts distinct service and test-status combinations per service type for priorities
            // 상, 중 and 하. The inner query groups by type, priority, svcid and status, so a service
            // whose tests share one status counts once and one with tests in two statuses counts
            // twice. Each 진척율 is passes over non-제외 rows times 100, rounded: 10 상 rows with 2 제외
            // and 6 성공 give 6/8*100 = 75. GREATEST keeps the divisor at least 1, so an empty
            // priority yields 0.
            string statement = $"SELECT COALESCE(func.type,'합계') AS Type, COUNT(func.svcid) AS Cnt, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ElSE 0 END),0) As MCP_PASS, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                        $"AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As MCP_FAIL, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                        $"AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As MCP_NOTCOMPLETED, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                        $"AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As MCP_NORUN, " +
                        $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                        $"GREATEST(SUM(CASE WHEN func.priority = '상' AND func.status <> '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As MCP_진척율, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '중' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As CP_PASS, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As CP_FAIL, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As CP_NOTCOMPLETED, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As CP_NORUN, " +
                        $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                        $"GREATEST(SUM(CASE WHEN func.priority = '중' AND func.status <> '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As CP_진척율, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL, " +
                        $"IFNULL(SUM(CASE WHEN func.priority = '하' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As ETC_PASS, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As ETC_FAIL, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As ETC_NOTCOMPLETED, " +
                        $"IFNULL(SUM(CASE " +
                        $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As ETC_NORUN, " +
                        $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' " +
                        $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                        $"GREATEST(SUM(CASE WHEN func.priority = '하' AND func.status <> '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As ETC_진척율 " +
                        $"FROM (" +
                        $"       SELECT    " +
                        $"           a.type AS type, " +
                        $"           a.priority AS priority, " +
                        $"           a.svcid AS svcid, " +
                        $"           b.status AS status " +
                        $"           FROM APIRUN_SERVICE a " +
                        $"           INNER JOIN APIRUN_SERVICE_TEST b ON a.SERVICE_ID = b.SERVICE_ID " +
                        $"           WHERE 1 = 1 " +
                        $"         GROUP BY a.type, a.priority,a.svcid, b.status " +
                        $"      ) func " +
                        $"   GROUP BY func.type WITH ROLLUP";
            using DataTable dt = await _dbContext.Dt(statement);

            ds.Tables.Add(dt);

            return ds;
        }
        /// <summary>
        /// GetSvcTestDefectList
        /// </summary>
        private async Task<DataSet> GetSvcTestDefectList(string cycle)
        {
            DataSet ds = new DataSet();
            // Lists tuning rows flagged tuntype Y with their service's fields. The tuning table is
            // joined on SERVICE_ID, the same key as the service-test join, so the cycle condition
            // appended below keeps tuning rows of services that have a test in that cycle.
            string statement = @"SELECT    C.TUNING_ID As id,A.type As type,A.bizType As bizType,A.bizdetail As bizdetail,A.svcid As svcid,A.svcname As svcname,C.testtype As testtype,A.priority As priority,C.deftype As deftype,C.reviewer As reviewer,LEFT(C.reviewdate,10) As reviewdate ,C.responsible As responsible,C.status As status FROM APIRUN_SERVICE A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID  INNER JOIN APIRUN_TUNING C ON A.SERVICE_ID = C.SERVICE_ID  WHERE C.tuntype = 'Y'";

            // cycle.ToString() runs before the emptiness test, so a null cycle throws
            // NullReferenceException; an empty one adds no condition. A non-empty value is escaped
            // before being quoted in.
            if (!string.IsNullOrEmpty(cycle.ToString())) statement += " AND B.cycle = '" + EscapeSql(cycle) + "'";

            // Appended after the optional condition so ORDER BY always comes last; most recently
            // updated rows come first.
            statement += " ORDER BY  C.UPDATED_DATE DESC";

            using DataTable dt = await _dbContext.Dt(statement);

            ds.Tables.Add(dt);

            return ds;
        }
        /// <summary>
        /// GetSvcTestList
        /// </summary>
        private async Task<DataSet> GetSvcTestList(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // The base query ends with WHERE 1=1 so the optional cycle condition can always be
                // appended with a leading AND.
                string statement = @"SELECT A.SERVICE_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.priority,A.automation,A.svcid,A.svcname,B.execdate,A.developer,B.status FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID WHERE 1=1";
                // Same null and empty rule for cycle as in the defect list: null throws at
                // ToString, empty means no filter.
                if (!string.IsNullOrEmpty(cycle.ToString())) statement += " AND B.cycle = '" + EscapeSql(cycle) + "'";
                // Sorted by SERVICE_ID, then svcid, so the rows of one service stay together.
                statement += " ORDER BY SERVICE_ID, svcid";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logged and rethrown; a failed list therefore stops the whole report rather than
                // rendering it empty.
                _logger.LogError("GetSvcTestList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        #endregion

        #region 시나리오테스트 요약 조회
        /// <summary>
        /// GetScenarioTestDefectHistorySummary
        /// </summary>
        private async Task<DataSet> GetScenarioTestDefectHistorySummary(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Builds a per-day defect history for the last 7 days before the database's NOW()
                // from APIRUN_TUNING_SUMMARY: the first branch sums counts per TYPE, CYCLE and
                // EXEC_DATE, the UNION ALL branch sums the same counts per EXEC_DATE under the
                // fixed label 합계, and the outer query sorts by type, then date. FIXED_RATE is
                // fixed plus closed over total: FIXED 2, CLOSED 3 and TOTAL 10 give 50, and
                // CLOSED_RATE is 30. GREATEST(SUM(TOTAL),1) keeps an all-zero day at 0.
                string statement = $"SELECT     " + Environment.NewLine +
                   $"*    " + Environment.NewLine +
                   $"FROM    " + Environment.NewLine +
                   $"    (SELECT     " + Environment.NewLine +
                   $"        TYPE,    " + Environment.NewLine +
                   $"            '전체' AS TEST_TYPE,    " + Environment.NewLine +
                   $"            CYCLE,    " + Environment.NewLine +
                   $"            LEFT(EXEC_DATE, 10) AS EXEC_DATE,    " + Environment.NewLine +
                   $"            SUM(TOTAL) AS TOTAL,    " + Environment.NewLine +
                   $"            SUM(NEW) AS NEW,    " + Environment.NewLine +
                   $"            SUM(REOPEN) AS REOPEN,    " + Environment.NewLine +
                   $"            SUM(OPEN) AS OPEN,    " + Environment.NewLine +
                   $"            SUM(IN_PROGRESS) AS IN_PROGRESS,    " + Environment.NewLine +
                   $"            SUM(FIXED) AS FIXED,    " + Environment.NewLine +
                   $"            SUM(CLOSED) AS CLOSED,    " + Environment.NewLine +
                   $"            ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,    " + Environment.NewLine +
                   $"            ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE    " + Environment.NewLine +
                   $"    FROM APIRUN_TUNING_SUMMARY    " + Environment.NewLine +
                   $"    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - 7 DAY)    " + Environment.NewLine +
                   $"    AND TEST_TYPE = '{EscapeSql(testType)}'    " + Environment.NewLine +
                   $"    AND CYCLE = '{EscapeSql(cycle)}'    " + Environment.NewLine +
                   $"    GROUP BY TYPE , CYCLE , EXEC_DATE " + Environment.NewLine +
                   $"     UNION ALL" + Environment.NewLine +
                   $"SELECT    " + Environment.NewLine +
                   $"        '합계',    " + Environment.NewLine +
                   $"            '전체' AS TEST_TYPE,    " + Environment.NewLine +
                   $"            CYCLE,    " + Environment.NewLine +
                   $"            LEFT(EXEC_DATE, 10) AS EXEC_DATE,    " + Environment.NewLine +
                   $"            SUM(TOTAL) AS TOTAL,    " + Environment.NewLine +
                   $"            SUM(NEW) AS NEW,    " + Environment.NewLine +
                   $"            SUM(REOPEN) AS REOPEN,    " + Environment.NewLine +
                   $"            SUM(OPEN) AS OPEN,    " + Environment.NewLine +
                   $"            SUM(IN_PROGRESS) AS IN_PROGRESS,    " + Environment.NewLine +
                   $"            SUM(FIXED) AS FIXED,    " + Environment.NewLine +
                   $"            SUM(CLOSED) AS CLOSED,    " + Environment.NewLine +
                   $"            ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,    " + Environment.NewLine +
                   $"            ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE    " + Environment.NewLine +
                   $"    FROM APIRUN_TUNING_SUMMARY    " + Environment.NewLine +
                   $"    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - 7 DAY)    " + Environment.NewLine +
                   $"    AND TEST_TYPE = '{EscapeSql(testType)}'    " + Environment.NewLine +
                   $"    AND CYCLE = '{EscapeSql(cycle)}'    " + Environment.NewLine +
                   $"    GROUP BY EXEC_DATE) A" + Environment.NewLine +
                   $"ORDER BY A.TYPE , A.EXEC_DATE";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestDefectHistorySummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioTestDefectList
        /// </summary>
        private async Task<DataSet> GetScenarioTestDefectList(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Lists tuning rows flagged tuntype Y joined to their scenario test by
                // SCENARIO_TEST_ID; the cycle condition applies to the scenario test A while the
                // test-type condition applies to the tuning row B.
                string statement = @"SELECT    B.TUNING_ID As id,A.type As type,A.bizType As bizType,A.bizdetail As bizdetail,A.testcase As testcase,A.description As tc_description,B.deftype As deftype,B.status As status,A.testtype As testtype,A.cycle As cycle,B.severity As severity,B.reviewer As reviewer,LEFT(B.reviewdate,10) As reviewdate ,B.description As description,B.team As team,B.responsible As responsible,B.comment As comment,B.updatetype As updatetype,B.closetype closetype FROM APIRUN_SCENARIO_TEST A INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID  WHERE B.tuntype = 'Y'";

                // A null cycle throws at ToString; an empty cycle skips the condition.
                if (!string.IsNullOrEmpty(cycle.ToString())) statement += " AND A.cycle = '" + EscapeSql(cycle) + "'";

                // The test type goes straight to IsNullOrEmpty, so null simply skips this
                // condition.
                if (!string.IsNullOrEmpty(testType)) statement += " AND B.testtype = '" + EscapeSql(testType) + "'";

                // Appended last so it follows both optional conditions; newest updates come first.
                statement += " ORDER BY  B.UPDATED_DATE DESC";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestDefectList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioTestList
        /// </summary>
        private async Task<DataSet> GetScenarioTestList(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Returns every column of APIRUN_SCENARIO_TEST, so adding or renaming a column
                // changes the fields the .rdlc receives.
                string statement = @"SELECT *  FROM APIRUN_SCENARIO_TEST A  WHERE 1=1";

                // Each condition is added only when its value is non-empty; with both empty the
                // whole table is returned.
                if (!string.IsNullOrEmpty(cycle.ToString())) statement += " AND A.cycle = '" + EscapeSql(cycle) + "'";

                if (!string.IsNullOrEmpty(testType)) statement += " AND A.testtype = '" + EscapeSql(testType) + "'";

                // Rows sort by SCENARIO_TEST_ID, then testcase.
                statement += " ORDER BY SCENARIO_TEST_ID, testcase";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioFunDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetScenarioFunDashBoardSummary(string cycle, string testType, bool planned)
        {
            DataSet ds = new DataSet();

            try
            {
                // Groups scenario test cases per type and priority into pass, fail, 제외 and 미수행
                // counts using ts_status, with a rollup row labelled 합계-유형. Status literals come
                // from Util.TestStatus member names through ToString, so renaming an enum member
                // changes the string matched in the database. 진척율 divides passes by rows not
                // marked 제외: 4 성공 among 5 non-excluded rows gives 80. Cycle and test type are
                // always applied, and the text stops inside the inner WHERE so the planned
                // condition can follow.
                string statement = $"SELECT COALESCE(func.type,'합계-유형') AS Type, COUNT(func.testcase) AS Cnt, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ElSE 0 END),0) As MCP_PASS, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                          $"AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As MCP_FAIL, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                          $"AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As MCP_NOTCOMPLETED, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '상' " +
                          $"AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As MCP_NORUN, " +
                          $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                          $"GREATEST(SUM(CASE WHEN func.priority = '상' AND func.status <> '{Util.TestStatus.제외.ToString()}'  THEN 1 ELSE 0 END),1)*100,0),0) As MCP_진척율, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '중' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As CP_PASS, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As CP_FAIL, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As CP_NOTCOMPLETED, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '중' AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As CP_NORUN, " +
                          $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                          $"GREATEST(SUM(CASE WHEN func.priority = '중' AND func.status <> '{Util.TestStatus.제외.ToString()}'  THEN 1 ELSE 0 END),1)*100,0),0) As CP_진척율, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL, " +
                          $"IFNULL(SUM(CASE WHEN func.priority = '하' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As ETC_PASS, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As ETC_FAIL, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As ETC_NOTCOMPLETED, " +
                          $"IFNULL(SUM(CASE " +
                          $" WHEN func.priority = '하' AND func.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As ETC_NORUN, " +
                          $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' " +
                          $"AND func.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / " +
                          $"GREATEST(SUM(CASE WHEN func.priority = '하' AND func.status <> '{Util.TestStatus.제외.ToString()}'  THEN 1 ELSE 0 END),1)*100,0),0) As ETC_진척율 " +
                          $"FROM (" +
                          $"       SELECT    " +
                          $"           A.type AS type, " +
                          $"           A.priority AS priority, " +
                          $"           A.testcase AS testcase, " +
                          $"           A.ts_status AS status " +
                          $"           FROM APIRUN_SCENARIO_TEST A " +
                          $"           WHERE 1 = 1 " +
                          $"            AND A.cycle = '{EscapeSql(cycle)}' " +
                          $"           AND A.testtype = '{EscapeSql(testType)}'";

                // With planned set, only cases whose planneddate is on or before today count.
                // Today is the server's local date as yyyy-MM-dd, a zero-padded form whose text
                // order matches date order.
                if (planned)
                {
                    statement += $" AND A.planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // Closes the derived table and adds the rollup grouping only after the optional
                // planned condition, so that condition stays inside the inner WHERE.
                statement += $"   ) func " +
                        $"   GROUP BY func.type WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFunDashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioType
        /// </summary>
        private async Task<DataSet> GetScenarioType(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Counts scenario test rows per type and status for one cycle and test type; both
                // conditions are always applied, so empty values match only empty columns.
                string statement = $@"SELECT  A.type AS type, A.status AS status, COUNT(*) AS cnt FROM APIRUN_SCENARIO_TEST A  WHERE 1 = 1 AND A.testtype = '{EscapeSql(testType)}' AND A.cycle = '{EscapeSql(cycle)}' GROUP BY A.type, A.status";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioType Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioDefectType
        /// </summary>
        private async Task<DataSet> GetScenarioDefectType(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Same ratio scheme as the service-test defect chart, limited to tuning rows whose
                // scenario test matches the cycle and test type; both subqueries carry the same
                // conditions, so each ratio is a share of the same filtered total.
                string statement = $@"SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio FROM(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE tuntype = 'Y' AND B.cycle = '{EscapeSql(cycle)}' AND B.testtype = '{EscapeSql(testType)}' GROUP BY deftype) A,(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE tuntype = 'Y' AND B.cycle = '{EscapeSql(cycle)}' AND B.testtype = '{EscapeSql(testType)}' ) B";
                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioDefectType Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioDefectDashboardSummary
        /// </summary>
        private async Task<DataSet> GetScenarioDefectDashboardSummary(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Counts flagged tuning rows per scenario type and biztype by status and defect
                // type; WITH ROLLUP adds a subtotal per type with biztype shown as 소계 and a grand
                // total with type 합계 and biztype 소계. Status literals come from Util.TuningStatus
                // member names. The cycle condition applies to the scenario test, the test-type
                // condition to the tuning row.
                string statement = $" SELECT COALESCE(A.type,'합계') AS 'Type', COALESCE(A.biztype,'소계') AS 'BizType', COUNT(A.testcase) AS 'Cnt', IFNULL(SUM(CASE WHEN B.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.등록됨.ToString()}' THEN 1   ELSE 0  END),0) AS 'New', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.재결함.ToString()}' THEN 1   ELSE 0  END),0) AS 'ReOpen', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치자지정.ToString()}' THEN 1   ELSE 0  END),0) AS 'Open', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치중.ToString()}' THEN 1   ELSE 0  END),0) AS 'In_Progress', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치완료.ToString()}' THEN 1 ELSE 0  END),0) AS 'Fixed', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.재결함.ToString()}' THEN 1 ELSE 0 END),0) AS 'Reopen', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Closed', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Closed1', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' OR B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'ClosedSum', IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' OR B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율', IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', IFNULL(SUM(CASE WHEN B.deftype = 'StoryBoard상이' THEN 1 ELSE 0 END),0) AS '화면구성', IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', IFNULL(SUM(CASE WHEN B.deftype = '개선사항' THEN 1 ELSE 0 END),0) AS '하'    FROM APIRUN_SCENARIO_TEST A     INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID    WHERE B.tuntype = 'Y'    AND A.cycle = '{EscapeSql(cycle)}'    AND B.testtype = '{EscapeSql(testType)}'" +
                    $"    GROUP BY A.type, A.biztype WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioDefectDashboardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioDefectDashboardSummary1
        /// </summary>
        private async Task<DataSet> GetScenarioDefectDashboardSummary1(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Same counts as the type-and-biztype summary but grouped by type only, so the
                // rollup adds just the 합계 row; the 종합상황판 report binds it as DefectStatus.
                string statement = $" SELECT COALESCE(A.type,'합계') AS 'Type', IFNULL(SUM(CASE WHEN B.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.등록됨.ToString()}' THEN 1   ELSE 0  END),0) AS 'New', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.재결함.ToString()}' THEN 1   ELSE 0  END),0) AS 'ReOpen', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치자지정.ToString()}' THEN 1   ELSE 0  END),0) AS 'Open', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치중.ToString()}' THEN 1   ELSE 0  END),0) AS 'In_Progress', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조치완료.ToString()}' THEN 1 ELSE 0  END),0) AS 'Fixed', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.재결함.ToString()}' THEN 1 ELSE 0 END),0) AS 'Reopen', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Closed', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Closed1', IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' OR B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'ClosedSum', IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '{Util.TuningStatus.확인완료.ToString()}' OR B.status = '{Util.TuningStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율', IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', IFNULL(SUM(CASE WHEN B.deftype = 'StoryBoard상이' THEN 1 ELSE 0 END),0) AS '화면구성', IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', IFNULL(SUM(CASE WHEN B.deftype = '개선사항' THEN 1 ELSE 0 END),0) AS '하'    FROM APIRUN_SCENARIO_TEST A     INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID    WHERE B.tuntype = 'Y'    AND A.cycle = '{EscapeSql(cycle)}'    AND B.testtype = '{EscapeSql(testType)}'" +
                    $"    GROUP BY A.type WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioDefectDashboardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioPerfDashboardSummary
        /// </summary>
        private async Task<DataSet> GetScenarioPerfDashboardSummary(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            // Thresholds are read before the try block, so a failure in GetAlertSettingAsync or in
            // int.Parse below propagates without this method's log entry.
            List<AlertSetting> alertList = await _systemService.GetAlertSettingAsync(false);
            // Both thresholds stay 0 when no RESPONSE_TIME setting exists. With both 0, every RT
            // above 0 falls in the above-critical bucket, and RT = 0 satisfies both the middle
            // bucket, 0 <= RT <= 0, and the no-run bucket.
            int rtWarning = 0, rtCritical = 0;
            // Count is read directly, so the settings call has to return a list, possibly empty;
            // an empty list just skips the loop.
            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    // If several settings carry this name, the last one in the list wins, since
                    // the loop does not stop at the first match.
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        // int.Parse throws FormatException on text that is not a whole number,
                        // which stops the report.
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                // Buckets each test case's response time RT by priority: above rtCritical,
                // rtWarning to rtCritical inclusive, above 0 and below rtWarning, or exactly 0.
                // With warning 3 and critical 8, RT 9 counts in _8, 5 in _3_8, 2 in _3 and 0 in
                // NORUN. 성공율 is the below-warning count over all cases of that priority: 6 of 8
                // gives 75. RT is the rounded average avgtime of APIRUN_PERF_DATA rows whose svcid
                // equals the testcase; cases without such rows drop out of the inner join.
                string statement = $"SELECT COALESCE(perf.type,'합계-유형') AS Type, COUNT(perf.testcase) AS Cnt, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' THEN 1 ElSE 0 END),0) AS MCP_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS MCP_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS MCP_3_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS MCP_3, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS MCP_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '상' THEN 1 ELSE 0 END),1)*100,0),0) AS MCP_성공율, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' THEN 1 ElSE 0 END),0) AS CP_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS CP_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS CP_3_8, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '중' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS CP_3, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '중' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS CP_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '중' AND " +
                $" perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '중' THEN 1 ELSE 0 END),1)*100,0),0) AS CP_성공율, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' THEN 1 ElSE 0 END),0) AS ETC_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS ETC_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS ETC_3_8, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '하' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS ETC_3, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '하' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS ETC_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '하' AND " +
                $" perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '하' THEN 1 ELSE 0 END),1)*100,0),0) AS ETC_성공율 " +
                $"FROM (" +
                $"       SELECT    " +
                $"           A.type AS type, " +
                $"           A.priority AS priority, " +
                $"           A.testcase AS testcase, " +
                $"           ROUND(AVG(B.avgtime),0) AS RT " +
                $"           FROM APIRUN_SCENARIO_TEST A " +
                $"           INNER JOIN APIRUN_PERF_DATA B ON A.TESTCASE = B.svcid " +
                $"           WHERE 1 = 1 " +
                $"            AND A.cycle = '{EscapeSql(cycle)}' " +
                $"           AND A.testtype = '{EscapeSql(testType)}'" +
                $"           GROUP BY A.type, A.priority, A.testcase " +
                $"      ) perf " +
                $"   GROUP BY perf.type WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioPerfDashboardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetScenarioFun1DashBoardSummary
        /// </summary>
        private async Task<DataSet> GetScenarioFun1DashBoardSummary(string cycle, string testType, bool planned)
        {
            DataSet ds = new DataSet();

            try
            {
                // Combines three tagged row sets: ALL holds one row per type, biztype and testcase
                // regardless of planned date, S one row per scenario using ts_status, and C one
                // row per test case using status. The outer query sums each tag per type and
                // biztype with 소계 subtotals and a 합계 total. CASE_수행율 leaves 제외 out of its divisor:
                // 10 C rows with 2 제외, 5 성공 and 1 실패 give 6/8*100 = 75, while CASE_성공율 is 5/10*100
                // = 50.
                string statement = $"SELECT COALESCE(TBL.type,'합계') AS Type, COALESCE(TBL.biztype,'소계') AS BizType, " +
                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS Total, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_성공율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}', '{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}','{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_수행율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_NORUN, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_NOTCOMPLETED, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_PASS, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_성공율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_FAIL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}', '{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}','{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_수행율 " +
                      $"FROM (" +
                      $"  SELECT 'ALL' gb, " +
                      $"          A.type AS type, " +
                      $"          A.biztype AS biztype, " +
                      $"          A.status AS status " +
                      $"          FROM APIRUN_SCENARIO_TEST A " +
                      $"          WHERE testcase IS NOT NULL " +
                      $"          AND cycle = '{EscapeSql(cycle)}' " +
                      $"          AND testtype = '{EscapeSql(testType)}' " +
                      $"          GROUP by type, biztype, testcase " +
                      $"   UNION ALL " +
                      $"  SELECT 'S' gb, " +
                      $"          A.type AS type, " +
                      $"          A.biztype AS biztype, " +
                      $"          A.ts_status AS status " +
                      $"          FROM APIRUN_SCENARIO_TEST A " +
                      $"          WHERE testscenario IS NOT NULL " +
                      $"          AND cycle = '{EscapeSql(cycle)}' " +
                      $"          AND testtype = '{EscapeSql(testType)}'";

                // planned narrows only the S and C parts; the ALL part keeps every test case, so
                // Total can exceed CASE_SUBTOTAL when some cases are planned after today.
                if (planned)
                {
                    // Inserted before the S part's GROUP BY, which the next append supplies; the
                    // condition has to land inside that part's WHERE for the SQL to stay valid.
                    statement += $" AND planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // Closes the S part and opens the C part, leaving its WHERE open for the same
                // optional planned condition.
                statement += $"          GROUP by type, biztype, testscenario " +
                    $"   UNION ALL " +
                    $"   SELECT 'C' gb, " +
                    $"           A.type AS type, " +
                    $"           A.biztype AS biztype, " +
                    $"           A.status AS status " +
                    $"           FROM APIRUN_SCENARIO_TEST A " +
                    $"            WHERE testcase IS NOT NULL " +
                    $"          AND cycle = '{EscapeSql(cycle)}' " +
                    $"          AND testtype = '{EscapeSql(testType)}'";
                // The same date condition again for the C part, since each UNION ALL branch has
                // its own WHERE.
                if (planned)
                {
                    statement += $" AND planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // Closes the C part, the derived table TBL and the rollup grouping; this append
                // has to come last.
                statement += $"           GROUP by type, biztype, testcase ) TBL GROUP BY TBL.type, TBL.biztype WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFun1DashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// Same tagged ALL, S and C union as GetScenarioFun1DashBoardSummary, but the outer
        /// grouping is by type only, so rows carry no BizType and the rollup adds only the 합계
        /// total; its S part groups by type and testscenario without biztype.
        /// </summary>
        private async Task<DataSet> GetScenarioFun1DashBoardSummary1(string cycle, string testType, bool planned)
        {
            DataSet ds = new DataSet();

            try
            {
                // The select list matches the biztype version minus the BizType column; the
                // SCENARIO and CASE rates follow the same divisor rules.
                string statement = $"SELECT COALESCE(TBL.type,'합계') AS Type, " +
                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS Total, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_성공율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}', '{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}','{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_수행율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_NORUN, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_NOTCOMPLETED, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_PASS, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_성공율, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_FAIL, " +
                      $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}', '{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED, " +
                      $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Util.TestStatus.성공.ToString()}','{Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '{Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_수행율 " +
                      $"FROM (" +
                      $"  SELECT 'ALL' gb, " +
                      $"          A.type AS type, " +
                      $"          A.biztype AS biztype, " +
                      $"          A.status AS status " +
                      $"          FROM APIRUN_SCENARIO_TEST A " +
                      $"          WHERE testcase IS NOT NULL " +
                      $"          AND cycle = '{EscapeSql(cycle)}' " +
                      $"          AND testtype = '{EscapeSql(testType)}' " +
                      $"          GROUP by type, biztype, testcase " +
                      $"   UNION ALL " +
                      $"  SELECT 'S' gb, " +
                      $"          A.type AS type, " +
                      $"          A.biztype AS biztype, " +
                      $"          A.ts_status AS status " +
                      $"          FROM APIRUN_SCENARIO_TEST A " +
                      $"          WHERE testscenario IS NOT NULL " +
                      $"          AND cycle = '{EscapeSql(cycle)}' " +
                      $"          AND testtype = '{EscapeSql(testType)}'";

                // Planned condition for the S part, placed before its GROUP BY.
                if (planned)
                {
                    statement += $" AND planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // The S part groups by type and testscenario, so a scenario spanning two biztypes
                // counts once here, where the biztype version counts it once per biztype.
                statement += $"          GROUP by type, testscenario " +
                    $"   UNION ALL " +
                    $"   SELECT 'C' gb, " +
                    $"           A.type AS type, " +
                    $"           A.biztype AS biztype, " +
                    $"           A.status AS status " +
                    $"           FROM APIRUN_SCENARIO_TEST A " +
                    $"            WHERE testcase IS NOT NULL " +
                    $"          AND cycle = '{EscapeSql(cycle)}' " +
                    $"          AND testtype = '{EscapeSql(testType)}'";
                // Planned condition for the C part, placed before its GROUP BY.
                if (planned)
                {
                    statement += $" AND planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // Final grouping by TBL.type only, with rollup, closes the statement.
                statement += $"           GROUP by type, biztype, testcase ) TBL GROUP BY TBL.type WITH ROLLUP";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFun1DashBoardSummary1 Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        #endregion

        #region 성능테스트 요약 조회
        /// <summary>
        /// GetTestListSummaryAsync
        /// </summary>
        private async Task<DataSet> GetTestListSummaryAsync()
        {
            DataSet ds = new DataSet();

            try
            {
                // Lists every APIRUN_TEST row with its targets and pacing settings for the three
                // load types, ordered by TEST_ID, asiscnt, then testcase, with no condition
                // applied.
                string statement = @"SELECT A.TEST_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.testcase,A.priority,A.usetype,A.leader,A.developer,A.designer,A.customer,A.comment,A.asiscnt,A.targetcnt,A.asisrate,A.targetrate,A.sstvuser,A.ssttargettps,A.ssttargetrt,A.sstpacingtime,A.ctvuser,A.cttargettps,A.cttargetrt,A.ctpacingtime,A.stvuser,A.sttargettps,A.sttargetrt,A.stpacingtime FROM APIRUN_TEST A  WHERE 1=1 ORDER BY TEST_ID, asiscnt, testcase";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so on failure the caller gets a
                // DataSet with no table.
                _logger.LogError("GetTestListSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }

        /// <summary>
        /// GetSubTestResultSummary
        /// </summary>
        /// <param name="testType">Performance test type.</param>
        /// <param name="cycle">Test cycle.</param>
        private async Task<DataSet> GetSubTestResultSummary(string testType, string cycle)
        {
            DataSet ds = new DataSet();
            // Util maps testType to the detail table and its key column; the query below places
            // both into the SQL as identifiers, unquoted.
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

            try
            {
                // Target columns are named by prefixing testType itself onto vuser, targettps and
                // targetrt, so testType must match the column prefixes of APIRUN_TEST; only cycle
                // goes through EscapeSql. Only tests with usetype Y appear.
                string statement = $@"SELECT B.{subTestPrimaryKey} As id ,A.type As type ,A.testcase As testcase ,B.transactionname As transactionname ,B.cycle As cycle ,B.planneddate As planneddate ,B.regressiontype As regressiontype ,A.{testType}vuser As targetuser ,A.{testType}targettps As targettps ,B.actualtps As actualtps ,B.tpsrate As tpsrate ,A.{testType}targetrt As targetrt ,B.actualrt As actualrt ,B.actual90pctrt As actual90pctrt ,B.rtrate As rtrate ,B.executed As executed ,B.passed As passed ,B.failed As failed ,B.executedrate As executedrate ,B.server1 As server1 ,B.server2 As server2 ,B.server3 As server3 ,B.server4 As server4 ,B.server5 As server5 ,B.server6 As server6 ,B.server7 As server7 ,B.server8 As server8 ,B.server9 As server9 ,B.server10 As server10 ,B.status As status ,B.comment As comment ,A.TEST_ID As TEST_ID FROM APIRUN_TEST A  INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID  WHERE A.usetype = 'Y' AND B.cycle = '{EscapeSql(cycle)}' ORDER BY B.{subTestPrimaryKey} , A.type, A.testcase ";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logged without rethrow; a failed query yields a DataSet with no table.
                _logger.LogError("GetSubTestResultSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetSvcPerfDashboardSummary
        /// </summary>
        private async Task<DataSet> GetSvcPerfDashboardSummary()
        {
            DataSet ds = new DataSet();
            // An empty table is added up front, so even if the query fails the returned DataSet
            // still has a Tables[0] for the caller to bind.
            DataTable dt = new DataTable();
            ds.Tables.Add(dt);

            // The threshold lookup happens outside the try, so its failures propagate even though
            // query failures below are only logged.
            List<AlertSetting> alertList = await _systemService.GetAlertSettingAsync(false);
            int rtWarning = 0, rtCritical = 0;
            // Count is read directly, so the settings call must return a list; an empty one leaves
            // both thresholds at 0.
            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    // As in the scenario version, the last RESPONSE_TIME entry wins and both
                    // thresholds stay 0 if none exists.
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                // Same bucket and rate scheme as the scenario response-time summary, but per
                // service: RT is the rounded average avgtime from APIRUN_PERF_DATA matched on
                // svcid, grouped by type, priority and svcid, with a rollup row labelled 합계. The
                // join to APIRUN_SERVICE_TEST adds no columns but keeps only services with at
                // least one test row.
                string statement = $"SELECT COALESCE(perf.type,'합계') AS Type, COUNT(perf.svcid) AS Cnt, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' THEN 1 ElSE 0 END),0) AS MCP_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS MCP_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS MCP_3_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS MCP_3, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS MCP_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '상' THEN 1 ELSE 0 END),1)*100,0),0) AS MCP_성공율, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' THEN 1 ElSE 0 END),0) AS CP_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS CP_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS CP_3_8, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '중' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS CP_3, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '중' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS CP_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '중' AND " +
                $" perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '중' THEN 1 ELSE 0 END),1)*100,0),0) AS CP_성공율, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' THEN 1 ElSE 0 END),0) AS ETC_TOTAL, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS ETC_8, " +
                $"IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS ETC_3_8, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '하' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS ETC_3, " +
                $"IFNULL(SUM(CASE " +
                $" WHEN perf.priority = '하' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS ETC_NORUN, " +
                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '하' AND " +
                $" perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '하' THEN 1 ELSE 0 END),1)*100,0),0) AS ETC_성공율 " +
                $"FROM (" +
                $"       SELECT    " +
                $"           a.type AS type, " +
                $"           a.priority AS priority, " +
                $"           a.svcid AS svcid, " +
                $"           ROUND(AVG(b.avgtime),0) AS RT " +
                $"           FROM APIRUN_SERVICE a " +
                $"           INNER JOIN APIRUN_PERF_DATA b ON a.svcid = b.svcid " +
                $"           INNER JOIN APIRUN_SERVICE_TEST c ON a.SERVICE_ID = c.SERVICE_ID " +
                $"           WHERE 1 = 1 " +
                $"           GROUP BY a.type, a.priority, a.svcid " +
                $"      ) perf " +
                $"   GROUP BY perf.type WITH ROLLUP";

                // The returned table replaces the local reference to the empty one created at the
                // start.
                dt = await _dbContext.Dt(statement);

                using (dt)
                {
                    // The empty table is removed before the query result is added, so the DataSet
                    // still holds exactly one table.
                    ds.Tables.Clear();
                    ds.Tables.Add(dt);
                }
            }
            catch (Exception ex)
            {
                // Logged but not rethrown; the returned DataSet then still contains the empty
                // table added at the start.
                _logger.LogError("GetSvcPerfDashboardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetSstDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetSstDashBoardSummary(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // Joins two rollups on type: A counts single-scenario results per test type for
                // the cycle, and B counts defects of the 단위부하 test type per type. WHERE A.type =
                // B.type keeps only types present on both sides, and both rollup rows carry the
                // label 합계, so the totals pair up. 성공율 rounds the ratio to 2 places before
                // multiplying by 100: 2 passed of 3 gives 0.67, shown as 67.
                string statement = $"SELECT * FROM " +
                    $" (SELECT COALESCE(B.type,'합계')  AS 'Type', " +
                    $"   IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total', " +
                    $"   IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'Passed', " +
                    $"   IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'Failed', " +
                    $"   IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'Norun', " +
                    $"   IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율'" +
                    $"   FROM APIRUN_SINGLE_SCENARIO_TEST  A " +
                    $"    INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                    $"    WHERE B.usetype = 'Y'" +
                    $"   AND A.cycle = '{EscapeSql(cycle)}' " +
                    $"    GROUP BY B.type WITH ROLLUP) A, " +
                    $"   (SELECT COALESCE(A.type,'합계')  AS 'Type', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'DefectSum', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'New', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status IN ('{Util.DefectStatus.조치자지정.ToString()}','{Util.TuningStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'Open', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'Under_Guide', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'In_Progress', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Fixed', " +
                    $"   IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'Closed', " +
                    $"   IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율' " +
                    $"   FROM APIRUN_TEST A " +
                    $"   INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                    $"   WHERE A.usetype = 'Y' " +
                    $"   GROUP BY A.type  WITH ROLLUP) B " +
                    $"   WHERE A.type = B.type";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logged without rethrowing, so a failure returns a DataSet with no table.
                _logger.LogError("GetsvcDashboardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetTestDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetTestDashBoardSummary(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // Three UNION ALL blocks, one per load type, each a one-row cross join of a
                // results subquery A and a defect subquery B with fixed type, scenario and case
                // labels. A counts statuses in that type's result table for tests with usetype and
                // automation Y, the second and third also needing SST_ONLY N; B counts defects of
                // the matching test type. Rates use ROUND(…,2)*100 with a divisor of at least 1,
                // so zero tests give passrate 0.
                string statement = $@"SELECT * FROM 
                                        (SELECT '성능테스트' AS 'type',
                                        'TS01_성능' AS 'testscenario', 
                                        'TC01_단위부하' AS 'testcase',
                                        IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS 'passrate'
                                        FROM APIRUN_SINGLE_SCENARIO_TEST A 
                                        INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                                        WHERE B.usetype = 'Y'
                                        AND B.automation = 'Y') A,
                                        (SELECT 
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'new',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status IN ('{Util.DefectStatus.조치자지정.ToString()}','{Util.DefectStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'open',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'underguide',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'inprogress',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'fixed',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'closed',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS 'defectrate'
                                        FROM APIRUN_TEST A 
                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID 
                                        WHERE A.usetype = 'Y'
                                        AND A.automation = 'Y') B
                                        UNION ALL
                                        SELECT  * FROM (SELECT '성능테스트' AS 'type',
                                        'TS01_성능' AS 'testscenario',
                                        'TC02_목표부하' AS 'testcase',
                                        IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS 'passrate'
                                        FROM APIRUN_COMPOUND_TEST A 
                                        INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                                        WHERE B.usetype = 'Y'
                                        AND B.SST_ONLY = 'N'
                                        AND B.automation = 'Y') A,
                                        (SELECT 
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'new',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status IN ('{Util.DefectStatus.조치자지정.ToString()}','{Util.DefectStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'open',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'underguide',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'inprogress',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'fixed',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'closed',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS 'defectrate'
                                        FROM APIRUN_TEST A 
                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                                        WHERE A.usetype = 'Y'
                                        AND A.SST_ONLY = 'N'
                                        AND A.automation = 'Y') B
                                        UNION ALL
                                        SELECT  * FROM
                                        (SELECT '성능테스트' AS 'type',
                                        'TS02_확장성' AS 'testscenario',
                                        'TC01_임계부하' AS 'testcase',
                                        IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS 'passrate'
                                        FROM APIRUN_SCALABILITY_TEST A 
                                        INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                                        WHERE B.usetype = 'Y'
                                        AND B.SST_ONLY = 'N'
                                        AND B.automation = 'Y') A,
                                        (SELECT 
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = 'NEW' THEN 1 ELSE 0 END),0) AS 'new',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status IN ('OPEN','REOPEN') THEN 1 ELSE 0 END),0) AS 'open',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = 'UNDER_GUIDE' THEN 1 ELSE 0 END),0) AS 'underguide',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = 'IN_PROGRESS' THEN 1 ELSE 0 END),0) AS 'inprogress',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = 'FIXED' THEN 1 ELSE 0 END),0) AS 'fixed',
                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) AS 'closed',
                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS 'defectrate'
                                        FROM APIRUN_TEST A 
                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                                        WHERE A.usetype = 'Y'
                                        AND A.SST_ONLY = 'N'
                                        AND A.automation = 'Y') B";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logged without rethrowing, so the caller receives a DataSet with no table.
                _logger.LogError("GetTestDashBoardSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetTestDetailsDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetTestDetailsDashBoardSummary(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // Three UNION ALL blocks for the target, overload and endurance detail tables,
                // each one aggregated row for the cycle from tests with usetype Y and SST_ONLY N.
                // Tps달성율 is actual over target TPS rounded to 2 places, then times 100: 450 of 500
                // gives 0.9, shown as 90. A UNION takes its column names from the first SELECT, so
                // the later blocks' alias totaltargetrt is still delivered as TargetRt.
                string statement = $@"SELECT 
                    * 
                    FROM
                        (SELECT 
                        '성능테스트' AS 'Type',
                        'TS01_성능' AS 'TestScenario', 
                        'TC02_목표부하' AS 'TestCase',
                        ROUND(IFNULL(SUM(cttargettps),0), 2) AS TargetTps,
                        ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                        IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(cttargettps), 1), 2) * 100,0) AS Tps달성율,
                        IFNULL(AVG(cttargetrt),0) AS TargetRt,
                        IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                        IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                        CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(cttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                        IFNULL(SUM(executed),0) AS Executed,
                        IFNULL(SUM(passed),0) AS Passed,
                        IFNULL(SUM(failed),0) AS Failed,
                        IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율
                        FROM  APIRUN_TEST A
                        INNER JOIN APIRUN_COMPOUND_TEST B ON A.TEST_ID = B.TEST_ID
                        WHERE A.usetype = 'Y' 
                        AND A.SST_ONLY = 'N'
                        AND B.cycle = '{EscapeSql(cycle)}' ) A
                        UNION ALL
                        SELECT 
                        * FROM
                        (SELECT 
                        '성능테스트' AS 'Type',
                        'TS02_확장성' AS 'TestScenario', 
                        'TC01_과부하' AS 'TestCase',
                        ROUND(IFNULL(SUM(sttargettps),0), 2) AS TargetTps,
                        ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                        IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(sttargettps), 1), 2) * 100,0) AS Tps달성율,
                        IFNULL(AVG(sttargetrt),0) AS totaltargetrt, 
                        IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                        IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                        CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(sttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                        IFNULL(SUM(executed),0) AS Executed,
                        IFNULL(SUM(passed),0) AS Passed,
                        IFNULL(SUM(failed),0) AS Failed,
                        IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율   
                        FROM  APIRUN_TEST A
                        INNER JOIN APIRUN_SCALABILITY_TEST B ON A.TEST_ID = B.TEST_ID
                        WHERE A.usetype = 'Y'
                        AND A.SST_ONLY = 'N'
                        AND B.cycle = '{EscapeSql(cycle)}' ) A
                        UNION ALL
                        SELECT 
                        * FROM
                        (SELECT 
                        '성능테스트' AS 'Type',
                        'TS03_안정성' AS 'TestScenario', 
                        'TC01_장시간부하' AS 'TestCase',
                        ROUND(IFNULL(SUM(ettargettps),0), 2) AS TargetTps,
                        ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                        IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(ettargettps), 1), 2) * 100,0) AS Tps달성율,
                        IFNULL(AVG(ettargetrt),0) AS totaltargetrt, 
                        IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                        IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                        CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(ettargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                        IFNULL(SUM(executed),0) AS Executed,
                        IFNULL(SUM(passed),0) AS Passed,
                        IFNULL(SUM(failed),0) AS Failed,
                        IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율   
                        FROM  APIRUN_TEST A
                        INNER JOIN APIRUN_ENDURANCE_TEST B ON A.TEST_ID = B.TEST_ID
                        WHERE A.usetype = 'Y'
                        AND A.SST_ONLY = 'N'
                        AND B.cycle = '{EscapeSql(cycle)}' ) A";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                // Logged without rethrowing, so the caller receives a DataSet with no table.
                _logger.LogError("GetTestDetailsDashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetDefectDashboardSummary
        /// </summary>
        private async Task<DataSet> GetDefectDashboardSummary(string cycle, string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Counts flagged defects on in-use tests per test type by status and defect type,
                // with a rollup row labelled 합계-유형. 해결율 is closed plus conditionally closed over
                // the group's row count, times 100, rounded: 3 of 10 gives 30. GREATEST keeps the
                // divisor at least 1.
                string statement = $@" SELECT COALESCE(a.type,'합계-유형') AS 'Type', COUNT(a.TEST_ID) AS 'Count', IFNULL(SUM(CASE WHEN c.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.조치자지정.ToString()}' THEN 1   ELSE 0  END),0) AS 'OPEN', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1  ELSE 0 END),0) AS 'UNDER_GUIDE', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.조치중.ToString()}' THEN 1   ELSE 0  END),0) AS 'IN_PROGRESS', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0  END),0) AS 'FIXED', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.재결함.ToString()}' THEN 1 ELSE 0 END),0) AS 'REOPEN', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'CLOSED', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'CLOSED1', IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.확인완료.ToString()}' OR c.status = '{Util.DefectStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'ClosedSum', IFNULL(ROUND(IFNULL(SUM(CASE WHEN c.status = '{Util.DefectStatus.확인완료.ToString()}' OR c.status = '{Util.DefectStatus.조건부확인완료.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS '해결율', IFNULL(SUM(CASE WHEN c.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', IFNULL(SUM(CASE WHEN c.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'APP', IFNULL(SUM(CASE WHEN c.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'SQL', IFNULL(SUM(CASE WHEN c.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'APPSQL', IFNULL(SUM(CASE WHEN c.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'TMF', IFNULL(SUM(CASE WHEN c.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'IF'    FROM APIRUN_TEST a     INNER JOIN APIRUN_DEFECT c ON a.TEST_ID = c.TEST_ID    WHERE c.tuntype = 'Y'    AND a.usetype = 'Y'";
                // An empty testType leaves out the test-type condition, so the counts cover every
                // load type.
                if (!string.IsNullOrEmpty(testType))
                {
                    statement += $@"   AND c.testtype = '{EscapeSql(testType)}'";
                }
                // Grouping is appended after the optional condition so the WHERE clause is
                // complete first.
                statement += $@"    GROUP BY a.type WITH ROLLUP";
                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestDetailsDashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            }

            return ds;
        }
        /// <summary>
        /// GetStDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetStDashBoardSummary(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // Same two-rollup join as the 단위부하 summary, but results come from
                // APIRUN_SCALABILITY_TEST and defects are those of the 과부하 test type; both sides
                // also require SST_ONLY N, and only types present on both sides are returned.
                string statement = $@"SELECT * FROM 
                                                        (SELECT COALESCE(B.type,'합계')  AS 'Type',
                                                        IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'Passed',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'Failed',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'Norun',
                                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율'
                                                        FROM APIRUN_SCALABILITY_TEST  A 
                                                        INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                                                        WHERE B.usetype = 'Y'
                                                        AND B.SST_ONLY = 'N'
                                                        AND A.cycle = '{EscapeSql(cycle)}' 
                                                        GROUP BY B.type WITH ROLLUP) A,
                                                       (SELECT COALESCE(A.type,'합계')  AS 'Type',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'DefectSum',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = '{Util.DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'New',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status IN ('{Util.DefectStatus.조치자지정.ToString()}','{Util.TuningStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'Open',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'Under_Guide',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = '{Util.DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'In_Progress',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Fixed',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'Closed',
                                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율'
                                                        FROM APIRUN_TEST A 
                                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID 
                                                        WHERE A.usetype = 'Y'
                                                        AND A.SST_ONLY = 'N'
                                                        GROUP BY A.type  WITH ROLLUP) B
                                                       WHERE A.type = B.type";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetStDashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // This summary rethrows after logging, so a failed query stops the report.
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetCtDashBoardSummary
        /// </summary>
        private async Task<DataSet> GetCtDashBoardSummary(string cycle)
        {
            DataSet ds = new DataSet();

            try
            {
                // Same two-rollup join for APIRUN_COMPOUND_TEST results and 목표부하 defects, with
                // SST_ONLY N required on both sides.
                string statement = $@"SELECT * FROM 
                                                        (SELECT COALESCE(B.type,'합계')  AS 'Type',
                                                        IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'Passed',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'Failed',
                                                        IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'Norun',
                                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{Util.TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율'
                                                        FROM APIRUN_COMPOUND_TEST  A 
                                                        INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                                                        WHERE B.usetype = 'Y'
                                                        AND B.SST_ONLY = 'N'
                                                        AND A.cycle = '{EscapeSql(cycle)}' 
                                                        GROUP BY B.type WITH ROLLUP) A,
                                                       (SELECT COALESCE(A.type,'합계')  AS 'Type',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'DefectSum',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'New',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status IN ('{Util.DefectStatus.조치자지정.ToString()}','{Util.TuningStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'Open',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'Under_Guide',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'In_Progress',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status = '{Util.DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'Fixed',
                                                        IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'Closed',
                                                        IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' and status in ('{Util.DefectStatus.확인완료.ToString()}','{Util.DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{Util.PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율'
                                                        FROM APIRUN_TEST A 
                                                        INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID 
                                                        WHERE A.usetype = 'Y'
                                                        AND A.SST_ONLY = 'N'
                                                        GROUP BY A.type  WITH ROLLUP) B
                                                       WHERE A.type = B.type";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCtDashBoardSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // Rethrown after logging, so a failed query stops the report.
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetPerfTestList
        /// </summary>
        private async Task<DataSet> GetPerfTestList()
        {
            DataSet ds = new DataSet();

            try
            {
                // Lists all APIRUN_TEST rows with their load targets; the column order here fixes
                // the order of values in the total row added below.
                string statement = $@"SELECT A.TEST_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.testcase,A.comment,A.priority,A.automation,A.asiscnt,A.targetcnt,A.ssttargettps,A.cttargettps,A.sttargettps FROM APIRUN_TEST A  WHERE 1=1 ORDER BY TEST_ID, asiscnt, testcase";

                using DataTable dt = await _dbContext.Dt(statement);

                // The total row is added only when there are rows, since MAX and SUM over an empty
                // table give DBNull, which Convert.ToInt32 cannot convert.
                if (dt.Rows.Count > 0)
                {
                    // DataTable.Compute evaluates an aggregate over all rows when the filter is
                    // empty; each result is an object that is DBNull if every value in the column
                    // is null.
                    object asis = dt.Compute("SUM(asiscnt)", string.Empty);
                    object target = dt.Compute("SUM(targetcnt)", string.Empty);
                    object ssttps = dt.Compute("SUM(ssttargettps)", string.Empty);
                    object cttps = dt.Compute("SUM(cttargettps)", string.Empty);
                    object sttps = dt.Compute("SUM(sttargettps)", string.Empty);
                    // The total row takes an id one above the largest TEST_ID, for example 42 when
                    // the largest is 41.
                    object no = dt.Compute("MAX(TEST_ID)", string.Empty);
                    // Values are positional and must follow the 15 selected columns: id, the 합계
                    // label as type, eight empty strings for bizType through automation, then the
                    // five sums.
                    dt.Rows.Add(Convert.ToInt32(no) + 1, "합계", "", "", "", "", "", "", "", "", asis, target, ssttps, cttps, sttps);
                }
                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // Rethrown, so a failure while computing the total row stops the report as well.
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetPerfTestList
        /// </summary>
        /// <param name="cycle">Test cycle.</param>
        /// <param name="testType">Performance test type.</param>
        private async Task<DataSet> GetPerfTestList(string cycle, string testType)
        {
            DataSet ds = new();

            // Util maps the test type to the detail table, its key column and the APIRUN_TEST
            // column prefix; all three are placed into the SQL unquoted.
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            try
            {
                // Joins in-use tests to the chosen detail table, reads targets from the prefixed
                // APIRUN_TEST columns and rounds tps달성율, 응답속도달성율 and 거래성공율 to whole numbers. Its
                // 19 columns, in this order, are what the total row below must match.
                string statement = $@"SELECT B.{subTestPrimaryKey} As id ,A.type As type ,A.testcase As testcase ,DATE_FORMAT(B.execdate,'%Y-%m-%d') As execdate ,B.status As status ,A.{subTestColumnName}vuser As targetuser ,A.{subTestColumnName}targettps As targettps ,B.actualtps As actualtps ,ROUND(B.tpsrate,0) As tps달성율 ,A.{subTestColumnName}targetrt As targetrt ,B.actualrt As actualrt ,B.actual90pctrt As actual90pctrt ,ROUND(B.rtrate,0) As 응답속도달성율 ,B.executed As executed ,B.passed As passed ,B.failed As failed ,ROUND(B.executedrate,0) As 거래성공율 ,A.TEST_ID As TEST_ID ,B.comment As description FROM APIRUN_TEST A  INNER JOIN {subTestTableName} B ON A.TEST_ID = B.TEST_ID  WHERE A.usetype = 'Y'";

                // Tests marked SST_ONLY are kept only for the 단위부하 type; every other type adds
                // SST_ONLY = 'N'.
                if (testType != Util.PerfTestType.단위부하.ToString())
                {
                    statement += $" AND A.SST_ONLY = 'N'";
                }

                // Automation Y and the cycle condition follow the optional SST_ONLY condition, and
                // ORDER BY by detail key is the final clause.
                statement += $@" AND A.automation = 'Y' AND B.cycle = '{EscapeSql(cycle)}' ORDER BY B.{subTestPrimaryKey} , A.type, A.testcase ";

                using DataTable dt = await _dbContext.Dt(statement);

                // The total row is computed only when rows exist, so Compute never runs on an
                // empty table.
                if (dt.Rows.Count > 0)
                {
                    // Users, TPS and counts are summed while the response-time columns are
                    // averaged, so the total row's RT figures are plain means across tests, not
                    // weighted by executions.
                    object user = dt.Compute("SUM(targetuser)", string.Empty);
                    object trgtps = dt.Compute("SUM(targettps)", string.Empty);
                    object acttps = dt.Compute("SUM(actualtps)", string.Empty);
                    object trgrt = dt.Compute("AVG(targetrt)", string.Empty);
                    object actrt = dt.Compute("AVG(actualrt)", string.Empty);
                    object act90 = dt.Compute("AVG(actual90pctrt)", string.Empty);
                    object exe = dt.Compute("SUM(executed)", string.Empty);
                    object pas = dt.Compute("SUM(passed)", string.Empty);
                    object fai = dt.Compute("SUM(failed)", string.Empty);
                    // MAX(id) + 1 gives the total row an id above every real row.
                    object no = dt.Compute("MAX(id)", string.Empty);

                    // rtRate is average target RT over average actual RT, times 100, with two
                    // decimals: target 2 and actual 4 give 50.00. A zero actual average gives 0
                    // instead of dividing. float.Parse needs each average to be a number; a DBNull
                    // result has empty text, which it rejects.
                    var rtRate = float.Parse(actrt.ToString()) == 0 ? "0" : (float.Parse(trgrt.ToString()) / float.Parse(actrt.ToString()) * 100).ToString("F2");
                    // executionRate is passed over executed, times 100, with no decimals: 190 of
                    // 200 gives 95. Zero executions give 0; otherwise Math.Max keeps the divisor
                    // at least 0.1.
                    var executionRate = float.Parse(exe.ToString()) == 0 ? "0" : (float.Parse(pas.ToString()) / Math.Max(float.Parse(exe.ToString()), 0.1) * 100).ToString("F0");

                    // Values must follow the 19 selected columns: id, 합계 as type, empty testcase,
                    // execdate and status, the sums and averages, the three rates, 0 for TEST_ID
                    // and an empty description. The TPS rate is actual over target TPS times 100
                    // with two decimals: 450 of 500 gives 90.00.
                    dt.Rows.Add(
                              Convert.ToInt32(no) + 1,
                              "합계",
                              string.Empty,
                              string.Empty,
                              string.Empty,
                              user,
                              float.Parse(trgtps.ToString()).ToString("F2"),
                              float.Parse(acttps.ToString()).ToString("F2"),
                              (float.Parse(acttps.ToString()) / float.Parse(trgtps.ToString()) * 100).ToString("F2"),
                              float.Parse(trgrt.ToString()).ToString("F2"),
                              float.Parse(actrt.ToString()).ToString("F2"),
                              float.Parse(act90.ToString()).ToString("F2"),
                              rtRate,
                              exe,
                              pas,
                              fai,
                              executionRate,
                              0,
                              string.Empty);
                }

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // Rethrown, so a Compute or parse failure in the total row also stops the report.
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetPerfTestDefectList
        /// </summary>
        private async Task<DataSet> GetPerfTestDefectList(string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Lists defects flagged tuntype Y with their test's fields; the optional test-type
                // condition is inserted before the ORDER BY.
                string statement = @"SELECT    C.DEFECT_ID,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.testcase As testcase,C.deftype As deftype,C.testtype As testtype,C.status As status,C.description As description,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.tuner As tuner,C.submittype As submittype,C.responsible As responsible,C.comment As comment,C.updatetype As updatetype,C.closetype As closetype,A.TEST_ID AS TEST_ID FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y'";

                // An empty testType returns defects of all test types, which the overall dashboard
                // uses by passing string.Empty.
                if (!string.IsNullOrEmpty(testType))
                {
                    statement += $" AND C.testtype = '{EscapeSql(testType)}'";
                }

                // Most recently updated defects come first.
                statement += " ORDER BY  C.UPDATED_DATE DESC";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestDefectList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetDefectChart
        /// </summary>
        /// <param name="testType">Performance test type; empty for all types.</param>
        private async Task<DataSet> GetDefectChart(string testType)
        {
            DataSet ds = new DataSet();

            try
            {
                // Defect-type shares built as in the other chart helpers: per-deftype counts
                // joined to a one-row total. The statement is assembled in pieces because the
                // optional condition has to appear inside both subqueries.
                string statement = $"SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio FROM" +
                    $"(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y'";

                // Condition for the per-type counts in subquery A.
                if (!string.IsNullOrEmpty(testType))
                {
                    statement += $" AND testtype = '{EscapeSql(testType)}'";
                }

                statement += $" GROUP BY deftype) A," +
                    $"(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y'";

                // The same condition for the total in subquery B, so each ratio is a share of the
                // same set of defects.
                if (!string.IsNullOrEmpty(testType))
                {
                    statement += $" AND testtype = '{EscapeSql(testType)}'";
                }

                // Closes subquery B; with no matching defects A is empty and the result has no
                // rows.
                statement += $" ) B";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDefectChart Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        #endregion

        #region 시스템 모니터링
        /// <summary>
        /// GetMonitoringSummary
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주, or empty for a single day.</param>
        /// <param name="execDate">Execution date.</param>
        /// <param name="svcId">Service id.</param>
        private async Task<DataSet> GetMonitoringSummary(string period, string execDate, string svcId)
        {
            DataSet ds = new();

            string startDate = string.Empty;
            string endDate = string.Empty;
            // Maps the period labels to negative day offsets; any other non-empty value goes
            // straight to double.Parse below, so a numeric string such as -3 also works and other
            // text throws FormatException.
            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    // 4주 maps to -27, so its window starts 27 days before now.
                    period = "-27";
                    break;
            }
            // An empty period leaves startDate and endDate empty, which matters only if the range
            // filter is chosen below.
            if (!string.IsNullOrEmpty(period))
            {
                // The window runs from the offset back from the server's local clock up to now,
                // both formatted as yyyy-MM-dd HH:mm:ss text for the BETWEEN comparison.
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            try
            {
                // Aggregates response time as average and maximum, availability and APDEX over the
                // chosen rows into a single row; IFNULL turns an empty selection into zeros rather
                // than NULLs.
                string statement = $@"SELECT ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A";
                // The range filter applies unless both execDate and svcId are given; with only one
                // of them the range filter still applies and the given value is ignored.
                if (string.IsNullOrEmpty(execDate) || string.IsNullOrEmpty(svcId))
                {
                    statement += $" WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}'";
                }
                else
                {
                    // The detail filter matches every EXEC_DATE that starts with execDate, so a
                    // date prefix selects a whole day, for one service.
                    statement += $" WHERE A.EXEC_DATE LIKE '{EscapeSql(execDate)}%' AND A.SVCID = '{EscapeSql(svcId)}'";
                }

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMonitoringSummary Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetMonitoringSummaryList
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주, or empty for a single day.</param>
        /// <param name="execDate">Execution date.</param>
        /// <param name="svcId">Service id.</param>
        private async Task<DataSet> GetMonitoringSummaryList(string period, string execDate, string svcId)
        {
            DataSet ds = new DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;
            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    period = "-27";
                    break;
            }
            if (!string.IsNullOrEmpty(period))
            {
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }
            try
            {
                // Same aggregates as the summary but one row per service, with the service's type
                // and business fields from APIRUN_SERVICE; monitor rows without a matching service
                // drop out of the inner join.
                string statement = $@"SELECT  B.type As type, B.biztype As biztype, B.bizdetail As bizdetail, B.svcid As svcid, B.svcname As svcname, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A INNER JOIN APIRUN_SERVICE B ON A.SERVICE_ID = B.SERVICE_ID";
                // Same branch rule as GetMonitoringSummary: both execDate and svcId are needed for
                // the detail filter.
                if (string.IsNullOrEmpty(execDate) || string.IsNullOrEmpty(svcId))
                {
                    statement += $" WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}'";
                }
                else
                {
                    // The detail filter compares EXEC_DATE for equality with execDate and
                    // restricts rows to the one service.
                    statement += $" WHERE A.EXEC_DATE = '{EscapeSql(execDate)}' AND A.SVCID = '{EscapeSql(svcId)}'";
                }
                // Grouping by all five service columns yields one row per service.
                statement += $" GROUP BY B.type, B.biztype, B.bizdetail, B.svcid, B.svcname";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMonitoringSummaryList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetMonitoringSummaryChart
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주, or empty for a single day.</param>
        /// <param name="execDate">Execution date.</param>
        /// <param name="svcId">Service id.</param>
        private async Task<DataSet> GetMonitoringSummaryChart(string period, string execDate, string svcId)
        {
            DataSet ds = new DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;
            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    period = "-27";
                    break;
            }
            if (!string.IsNullOrEmpty(period))
            {
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            try
            {
                string statement = string.Empty;
                // The chart branch is chosen by the mapped period alone: with a period it charts
                // each service per day, without one it charts a single service per hour.
                if (!string.IsNullOrEmpty(period))
                {
                    // SUBSTR(EXEC_DATE,6,5) takes month and day from a yyyy-MM-dd HH:mm:ss value,
                    // giving MM-dd labels, while grouping and sorting use the full date
                    // LEFT(…,10), oldest day first.
                    statement = $@"SELECT  A.SVCID As svcid, SUBSTR(A.EXEC_DATE,6,5) As execdate, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}' GROUP BY A.SVCID, LEFT(EXEC_DATE,10) ORDER BY LEFT(EXEC_DATE,10) ASC";
                }
                else
                {
                    // SUBSTR(EXEC_DATE,12,2) takes the two hour digits; grouping by the first 13
                    // characters, date plus hour, gives one point per hour of the chosen day in
                    // time order.
                    statement = $@"SELECT  A.SVCID As svcid, SUBSTR(A.EXEC_DATE,12,2) As execdate, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A WHERE A.EXEC_DATE LIKE '{EscapeSql(execDate)}%' AND A.SVCID = '{EscapeSql(svcId)}' GROUP BY LEFT(EXEC_DATE,13) ORDER BY LEFT(EXEC_DATE,13) ASC";
                }

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMonitoringSummaryChart Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetTestSetMonitoringSummary
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주.</param>
        /// <param name="svcId">Comma separated service ids.</param>
        private async Task<DataSet> GetTestSetMonitoringSummary(string period, string svcId)
        {
            DataSet ds = new DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;
            // Here the period switch runs only when a period is given; an empty period leaves both
            // bounds empty and the BETWEEN below then compares against empty strings.
            if (!string.IsNullOrEmpty(period))
            {
                switch (period)
                {
                    case "1주":
                        period = "-7";
                        break;
                    case "2주":
                        period = "-14";
                        break;
                    case "3주":
                        period = "-21";
                        break;
                    case "4주":
                        // 4주 again maps to 27 days back.
                        period = "-27";
                        break;
                }
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            System.Text.StringBuilder sb = new();
            // Each comma-separated id is escaped and wrapped in quotes for the IN list: a,b
            // becomes 'a','b' once the trailing comma is trimmed. A null svcId throws at Split; an
            // empty one yields the single value ''. Spaces after commas stay part of the id.
            foreach (string svc in svcId.Split(','))
            {
                sb.Append("'");
                sb.Append(EscapeSql(svc));
                sb.Append("',");
            }

            try
            {
                // Aggregates the same four figures as the single-service summary over all listed
                // services and the whole period window together, giving one row.
                string statement = $@"SELECT ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}' AND A.SVCID IN ({sb.ToString().TrimEnd(',')})";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestDefectList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetTestSetMonitoringSummaryChart
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주.</param>
        /// <param name="svcId">Comma separated service ids.</param>
        private async Task<DataSet> GetTestSetMonitoringSummaryChart(string period, string svcId)
        {
            DataSet ds = new DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;
            if (!string.IsNullOrEmpty(period))
            {
                switch (period)
                {
                    case "1주":
                        period = "-7";
                        break;
                    case "2주":
                        period = "-14";
                        break;
                    case "3주":
                        period = "-21";
                        break;
                    case "4주":
                        period = "-27";
                        break;
                }
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            System.Text.StringBuilder sb = new();
            // Same quoting of the id list as the test-set summary: escaped, quoted, comma-joined,
            // trailing comma trimmed.
            foreach (string svc in svcId.Split(','))
            {
                sb.Append("'");
                sb.Append(EscapeSql(svc));
                sb.Append("',");
            }

            try
            {
                string statement = string.Empty;
                // One row per service per day over the window, labelled with month and day, newest
                // day first.
                statement = $@"SELECT  SUBSTR(A.EXEC_DATE,6,5) As execdate, A.SVCID As svcid, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}' AND A.SVCID IN ({sb.ToString().TrimEnd(',')}) GROUP BY A.SVCID, LEFT(EXEC_DATE,10) ORDER BY LEFT(EXEC_DATE,10) DESC";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestDefectList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }
        /// <summary>
        /// GetTestSetMonitoringSummaryList
        /// </summary>
        /// <param name="period">Period such as 1주 to 4주.</param>
        /// <param name="svcId">Comma separated service ids.</param>
        private async Task<DataSet> GetTestSetMonitoringSummaryList(string period, string svcId)
        {
            DataSet ds = new DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;
            if (!string.IsNullOrEmpty(period))
            {
                switch (period)
                {
                    case "1주":
                        period = "-7";
                        break;
                    case "2주":
                        period = "-14";
                        break;
                    case "3주":
                        period = "-21";
                        break;
                    case "4주":
                        period = "-27";
                        break;
                }
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            System.Text.StringBuilder sb = new();
            // Same quoting of the id list as the other test-set helpers.
            foreach (string svc in svcId.Split(','))
            {
                sb.Append("'");
                sb.Append(EscapeSql(svc));
                sb.Append("',");
            }

            try
            {
                // One row per listed service with its APIRUN_SERVICE fields, averaged over the
                // period window; monitor rows without a matching service drop out.
                string statement = $@"SELECT  B.type As type, B.biztype As biztype, B.bizdetail As bizdetail, B.svcid As svcid, B.svcname As svcname, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex FROM APIRUN_MONITOR A INNER JOIN APIRUN_SERVICE B ON A.SERVICE_ID = B.SERVICE_ID WHERE A.EXEC_DATE BETWEEN '{startDate}' AND '{endDate}' AND A.SVCID IN ({sb.ToString().TrimEnd(',')}) GROUP BY B.type, B.biztype, B.bizdetail, B.svcid, B.svcname";

                using DataTable dt = await _dbContext.Dt(statement);

                ds.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfTestDefectList Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ds;
        }

        #endregion

        /// <summary>
        /// Escapes a value for use inside a quoted SQL literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each backslash, then each single quote, so the value can sit inside a MySQL
            // single-quoted literal: a'b\c becomes a''b\\c. A null value returns null through the
            // null-conditional chain, and interpolating null into a string gives empty text.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
