/*
 * Reads and maintains scenario-test records in the APIRUN_SCENARIO_TEST table, plus the tuning
 * rows and performance data linked to them. Each method builds a SQL string by concatenating
 * caller values that have passed through EscapeSqlValue, then runs it through _dbContext: Dt when
 * rows are needed, Count when a single integer is needed. Result rows are copied column by column,
 * by name, into DTOs. The class holds no state between calls beyond its injected services and one
 * static regex. The import method is the only one here that opens and closes the connection
 * itself. Every method logs a failure and then rethrows it.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.ServiceTestDTO;
using Backend.Models.SystemDTO;
using Backend.Models.TuningDTO;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text.RegularExpressions;
namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /// <summary>
        /// Receives the Started, Ended and full SQL statement messages written by each method, plus
        /// the error text produced in each catch block.
        /// </summary>
        private readonly ILogger<ScenarioTestRepository> _logger;
        /// <summary>
        /// Runs the SQL built here. Dt returns a DataTable, Count returns an int read from the
        /// query, and OpenConnection and CloseConnection bracket the import loop.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISystemRepository _systemRepository;
        /// <summary>
        /// Accepts a comma-separated list of column names, each optionally followed by ASC or DESC,
        /// in any letter case. A name starts with a letter or underscore and may contain letters,
        /// digits, underscores and dots. For example, "cycle DESC, A.testcase" matches. "cycle DESC
        /// LIMIT 1" does not, because only a comma or the end may follow a direction. "(cycle)"
        /// does not, because parentheses are outside the character set.
        /// </summary>
        private static readonly Regex OrderByPattern = new Regex(@"^\s*[A-Za-z_][A-Za-z0-9_.]*(\s+(ASC|DESC))?(\s*,\s*[A-Za-z_][A-Za-z0-9_.]*(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase);
        public ScenarioTestRepository(ILogger<ScenarioTestRepository> logger, IMySqldbConnect dbContext, IHttpContextAccessor httpContextAccessor, ISystemRepository systemRepository) =>
            (_logger, _dbContext, _httpContextAccessor, _systemRepository) = (logger, dbContext, httpContextAccessor, systemRepository);
        /// <summary>
        /// First doubles each backslash, then doubles each single quote, so a\b becomes a\\b and
        /// O'Brien becomes O''Brien. The null-conditional short-circuits the whole chain, so null
        /// returns null, which becomes an empty string when interpolated or concatenated into SQL.
        /// The % and _ characters are left unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value) =>
            value?.Replace("\\", "\\\\").Replace("'", "''");
        /// <summary>
        /// Returns true only for a non-empty string that matches OrderByPattern in full.
        /// GetAllAsync uses this to decide whether the caller's sort text goes into the ORDER BY
        /// clause.
        /// </summary>
        private static bool IsSafeOrderBy(string orderBy) =>
            !string.IsNullOrEmpty(orderBy) && OrderByPattern.IsMatch(orderBy);
        /// <summary>
        /// 시나리오 차수 삭제
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="cycle"></param>
        /// <returns></returns>
        public async Task<bool> DeleteCycleAsync(string testType, string cycle)
        {
            // Stays false unless DeleteScenarioTestCycle completes and returns true. An exception
            // skips the return entirely.
            bool ret = false;
            try
            {
                // Passes both arguments straight to DeleteScenarioTestCycle and returns its result
                // unchanged.
                ret = await DeleteScenarioTestCycle(testType, cycle);
            }
            catch (Exception e)
            {
                throw e;
            }
            return ret;
        }
        /// <summary>
        /// 시나리오테스트_상세정보 이력 조회
        /// </summary>
        /// <param name="testCase"></param>
        /// <returns></returns>
        public async Task<List<ScenarioTestCycleHistory>> GetScenarioTestCycleHistoryAsync(string testCase)
        {
            _logger.LogInformation("GetScenarioTestCycleHistoryAsync : Started");
            List<ScenarioTestCycleHistory> modelList = new List<ScenarioTestCycleHistory>();
            try
            {
                // Returns every row for this test case across all cycles. Because the filter fixes
                // testcase, the ORDER BY testcase, cycle effectively sorts by cycle.
                var statement =
            $" SELECT  SCENARIO_TEST_ID AS id, cycle, planneddate, execdate, tester, status, testresult FROM APIRUN_SCENARIO_TEST " +
            $" WHERE testcase = '{EscapeSqlValue(testCase)}' ORDER BY testcase, cycle";
                _logger.LogInformation("GetScenarioTestCycleHistoryAsync statement : " + statement);
                // The DataTable is returned without a using declaration here, unlike the other Dt
                // calls in this class.
                var dt = await _dbContext.Dt(statement);
                // If no rows match, the method returns an empty list rather than null.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var model = new ScenarioTestCycleHistory();
                        // A NULL database value is DBNull, whose ToString() is an empty string, so
                        // NULL columns map to "" rather than null. The same holds for every row
                        // mapping in this class.
                        model.Id = row["id"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.PlannedDate = row["planneddate"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Tester = row["tester"].ToString();
                        model.Status = row["status"].ToString();
                        model.TestResult = row["testresult"].ToString();
                        modelList.Add(model);
                    }
                }
                _logger.LogInformation("GetScenarioTestCycleHistoryAsync : Ended");
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when one exists; otherwise it logs the
                // outer message followed by its stack trace. The bare throw then rethrows with the
                // original stack trace kept. Every catch block below uses this same pattern.
                _logger.LogError("GetScenarioTestCycleHistoryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            return modelList;
        }
        /// <summary>
        /// 시나리오테스트_상세정보 건수 조회
        /// </summary>
        /// <param name="testCase"></param>
        /// <returns></returns>
        public async Task<int> GetTestCaseCountAsync(string testCase)
        {
            _logger.LogInformation("GetTestCaseCountAsync : Started");
            int ret = 0;
            try
            {
                // COUNT(testcase) counts the rows whose testcase equals the argument, across all
                // cycles and test types. It returns 0 when there are none.
                var statement =
                    $"SELECT COUNT(testcase) FROM APIRUN_SCENARIO_TEST " +
                    $"WHERE testcase = '{EscapeSqlValue(testCase)}'";
                _logger.LogInformation("GetTestCaseCountAsync statement : {statement}", statement);
                ret = await _dbContext.Count(statement);
                _logger.LogInformation("GetTestCaseCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestCaseCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return ret;
        }
        /// <summary>
        /// 시나리오테스트 차수 max값 조회
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<int> GetMaxCycleAsync(string testType)
        {
            _logger.LogInformation("GetMaxCycleAsync : Started");
            int ret = 0;
            try
            {
                // IFNULL turns the NULL that MAX yields on an empty match into 0. A test type with
                // no rows therefore returns 0 instead of failing the integer read done by Count.
                var statement = "SELECT IFNULL(MAX(cycle),0) FROM APIRUN_SCENARIO_TEST WHERE testtype = '" + EscapeSqlValue(testType) + "'";
                _logger.LogInformation("GetMaxCycleAsync statement : {statement}", statement);
                // Uses the same Count helper as the count queries to read the single scalar as an
                // int.
                ret = await _dbContext.Count(statement);
                _logger.LogInformation("GetMaxCycleAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMaxCycleAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return ret;
        }
        /// <summary>
        /// 시나리오_상세정보 단건 조회
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<EditScenarioTest> GetByIdAsync(string id)
        {
            _logger.LogInformation("GetByIdAsync : Started");
            // Created before the query runs, so an id with no matching row returns this blank
            // model, not null.
            EditScenarioTest model = new EditScenarioTest();
            try
            {
                var statement =
                    $"SELECT " +
                    $"A.SCENARIO_TEST_ID As id,A.type,A.biztype,A.bizdetail,A.testscenario,A.ts_description,A.scnid,A.scnname,A.testcase," +
                    $"A.description,A.priority,A.interfacetype,A.devicename,A.testtype,A.testtool,A.automation,A.planneddate,A.tester,A.teststep,A.testdata," +
                    $"A.expectedresult,A.cycle,A.status,A.execdate,A.testresult,A.history " +
                    $"FROM APIRUN_SCENARIO_TEST A " +
                    $" WHERE A.SCENARIO_TEST_ID = '{EscapeSqlValue(id)}'";
                _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
                // The using declaration disposes the DataTable when the method returns.
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    // The id is matched exactly, so normally at most one row comes back. If
                    // several did, each assignment would overwrite the last, and the final row
                    // would win.
                    foreach (DataRow row in dt.Rows)
                    {
                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.BizDetail = row["bizdetail"].ToString();
                        model.TestScenario = row["testscenario"].ToString();
                        model.Ts_Description = row["ts_description"].ToString();
                        model.ScnId = row["scnid"].ToString();
                        model.ScnName = row["scnname"].ToString();

                        model.Priority = row["priority"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.PlannedDate = row["planneddate"].ToString();
                        model.Tester = row["tester"].ToString();

                        model.TestCase = row["testcase"].ToString();
                        model.Description = row["description"].ToString();
                        model.Priority = row["priority"].ToString();
                        model.InterfaceType = row["interfacetype"].ToString();
                        // The devicename column feeds InterfaceName; the property and column names
                        // differ.
                        model.InterfaceName = row["devicename"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.TestTool = row["testtool"].ToString();
                        model.Automation = row["automation"].ToString();
                        model.PlannedDate = row["planneddate"].ToString();
                        model.Tester = row["tester"].ToString();
                        model.TestStep = row["teststep"].ToString();
                        model.TestData = row["testdata"].ToString();
                        model.ExpectedResult = row["expectedresult"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.Status = row["status"].ToString();
                        model.ExecDate = row["execdate"].ToString();

                        // The comparison is exact and case-sensitive. Only a TestTool of precisely
                        // "MANUAL" returns the stored text as-is. Every other value, including an
                        // empty tool, is passed through the Base64 decoder.
                        if(model.TestTool == "MANUAL")
                        {
                            model.TestResult = row["testresult"].ToString();
                        }
                        else
                        {
                            // Non-manual results are stored Base64-encoded and decoded here before
                            // being returned. GetScenarioTestHistorySummaryAsync decodes its
                            // result column the same way.
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                        }

                         model.History = row["history"].ToString();
                    }
                }
                _logger.LogInformation("GetByIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return model;
        }
        public async Task<bool> ImportDBToScenarioTestInfoAsync(DataTable dt)
        {
            _logger.LogInformation("ImportDBToScenarioTestInfoAsync : Started");
            // The connection is opened before the try block, so an error while opening propagates
            // without reaching the finally that closes it.
            await _dbContext.OpenConnection();
            try
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Rows whose 테스트케이스ID cell is empty or NULL are skipped silently. Any
                        // other row is read by these exact header names, and a missing column
                        // makes the indexer throw.
                        if (!string.IsNullOrEmpty(row["테스트케이스ID"].ToString()))
                        {
                            // The id is left empty and both status-like arguments are set to
                            // Util.TestStatus.미수행, so every imported case starts as not yet run.
                            // The three trailing arguments are empty strings.
                            ScenarioTest scenarioTest = new ScenarioTest(
                                                             string.Empty,
                                                             row["유형"].ToString(),
                                                             row["업무구분"].ToString(),
                                                             row["업무상세"].ToString(),
                                                             row["테스트시나리오ID"].ToString(),
                                                             row["테스트시나리오명"].ToString(),
                                                             row["화면ID"].ToString(),
                                                             row["화면명"].ToString(),
                                                             row["우선순위"].ToString(),
                                                             row["I/F대상"].ToString(),
                                                             row["I/F명"].ToString(),
                                                             row["테스트유형"].ToString(),
                                                             row["차수"].ToString(),
                                                             row["테스트케이스ID"].ToString(),
                                                             row["테스트케이스명"].ToString(),
                                                             row["테스트예정일"].ToString(),
                                                             row["테스터"].ToString(),
                                                             row["테스트스텝"].ToString(),
                                                             row["테스트데이터"].ToString(),
                                                             row["기대결과"].ToString(),
                                                             Util.TestStatus.미수행.ToString(),
                                                             Util.TestStatus.미수행.ToString(),
                                                             string.Empty,
                                                             string.Empty,
                                                             string.Empty
                                                         );

                            // Rows are added one at a time, in table order. An exception stops the
                            // loop at that row, is logged and rethrown, and rows added before it
                            // are not undone by this method.
                            await AddAsync(scenarioTest);
                        }
                    }
                    // Written only when the table had rows. An empty table logs Started but not
                    // Ended, and still returns true.
                    _logger.LogInformation("ImportDBToScenarioTestInfoAsync : Ended");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ImportDBToScenarioTestInfoAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the connection opened above is closed even
                // when an insert throws.
                await _dbContext.CloseConnection();
            }
            // True means only that no exception occurred. It also returns true when zero rows were
            // imported.
            return true;
        }
        /// <summary>
        /// 시나리오_상세정보 조회
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public async Task<List<ScenarioTestList>> GetAllAsync(PaginationFilter filter, ScenarioTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");
            List<ScenarioTestList> modelList = new List<ScenarioTestList>();
            var limit = filter.PageSize;
            // Converts a 1-based page number into a row offset. For example, PageNumber 3 with
            // PageSize 10 gives offset 20, so rows 21 to 30 are returned, and PageNumber 1 gives
            // offset 0.
            var offset = (filter.PageNumber - 1) * filter.PageSize;
            try
            {
                // WHERE 1=1 lets each optional filter below be appended uniformly as " AND ...".
                var statement =
                    $"SELECT R1.* FROM (SELECT " +
                    $"A.SCENARIO_TEST_ID As id,A.type,A.biztype,A.bizdetail,A.testtype,A.cycle,A.testscenario,A.ts_description,A.ts_status,A.scnid,A.scnname,A.testcase," +
                    $"A.description,A.tester,A.status,A.testtool,A.automation " +
                    $"FROM APIRUN_SCENARIO_TEST A " +
                    $" WHERE 1=1";

                // An empty Type, or the literal "All", adds no type filter. TestType below follows
                // the same rule.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += $" AND A.type = '{EscapeSqlValue(searchCriteria.Type)}'";

                // BizType and Tester are matched as substrings with LIKE '%...%'. Because % and _
                // are not escaped, they act as wildcards if the caller includes them.
                if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    statement += " AND A.biztype like '%" + EscapeSqlValue(searchCriteria.BizType) + "%'";
                if (!string.IsNullOrEmpty(searchCriteria.BizDetail))
                    statement += $" AND A.bizdetail = '{EscapeSqlValue(searchCriteria.BizDetail)}'";
                if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    statement += $" AND A.testscenario = '{EscapeSqlValue(searchCriteria.TestScenario)}'";
                if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    statement += $" AND A.testtype = '{EscapeSqlValue(searchCriteria.TestType)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Cycle))
                    statement += $" AND A.cycle = '{EscapeSqlValue(searchCriteria.Cycle)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Tester))
                    statement += " AND A.tester like '%" + EscapeSqlValue(searchCriteria.Tester) + "%'";
                // There are three status cases. A specific value gives an exact match. "All" adds
                // no condition, so rows with status 제외 are included. An empty Status excludes only
                // the 제외 rows.
                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement += $" AND A.status = '{EscapeSqlValue(searchCriteria.Status)}'";
                else if (string.IsNullOrEmpty(searchCriteria.Status))
                {
                    statement += " AND A.status <> '제외'";
                }
                // Caller sort text is used only when it passes IsSafeOrderBy, and a trailing comma
                // is appended so testcase stays as a tie-breaker. For example, "cycle DESC"
                // produces "ORDER BY cycle DESC , testcase", while an empty or non-matching value
                // produces "ORDER BY  testcase".
                var orderBy = IsSafeOrderBy(searchCriteria.OrderBy) ? searchCriteria.OrderBy + " ," : string.Empty;
                // The sorted query is wrapped as derived table R1, and LIMIT/OFFSET is applied to
                // that sorted set.
                statement += $" ORDER BY {orderBy} testcase) R1 LIMIT {limit.ToString()} OFFSET {offset.ToString()}";

                _logger.LogInformation("GetAllAsync statement : {statement}", statement);
                using var  dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var model = new ScenarioTestList();
                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.BizDetail = row["bizdetail"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.TestScenario = row["testscenario"].ToString();
                        model.Ts_Description = row["ts_description"].ToString();
                        model.Ts_Status = row["ts_status"].ToString();

                        model.ScnId = row["scnid"].ToString();
                        model.ScnName = row["scnname"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Description = row["description"].ToString();
                        model.Tester = row["tester"].ToString();
                        model.Status = row["status"].ToString();
                        model.TestTool = row["testtool"].ToString();
                        model.Automation = row["automation"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            _logger.LogInformation("GetAllAsync : Ended");
            return modelList;
        }

        /// <summary>
        /// 시나리오_상세정보 건수 조회
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public async Task<int> GetCountAsync(ScenarioTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetCountAsync : Started");
            int totalCnt = 0;
            try
            {
                // IFNULL keeps the result numeric. COUNT(*) already yields 0 when nothing matches.
                var statement = "SELECT IFNULL(COUNT(*),0) As count " +
                " FROM APIRUN_SCENARIO_TEST A WHERE 1= 1";
                // Builds the same conditions as GetAllAsync for Type, BizType, BizDetail,
                // TestScenario, TestType, Cycle, Tester and a specific Status. Here an empty
                // Status adds no status condition at all.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += $" AND A.type = '{EscapeSqlValue(searchCriteria.Type)}'";

                if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    statement += " AND A.biztype like '%" + EscapeSqlValue(searchCriteria.BizType) + "%'";
                if (!string.IsNullOrEmpty(searchCriteria.BizDetail))
                    statement += $" AND A.bizdetail = '{EscapeSqlValue(searchCriteria.BizDetail)}'";
                if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    statement += $" AND A.testscenario = '{EscapeSqlValue(searchCriteria.TestScenario)}'";
                if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    statement += $" AND A.testtype = '{EscapeSqlValue(searchCriteria.TestType)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Cycle))
                    statement += $" AND A.cycle = '{EscapeSqlValue(searchCriteria.Cycle)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Tester))
                    statement += " AND A.tester like '%" + EscapeSqlValue(searchCriteria.Tester) + "%'";
                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement += $" AND A.status = '{EscapeSqlValue(searchCriteria.Status)}'";
                _logger.LogInformation("GetCountAsync statement : {statement}", statement);
                // Count reads the single count column as an int. Pagination arguments are not
                // involved, so this is the total across all pages.
                totalCnt = await _dbContext.Count(statement);
                _logger.LogInformation("GetCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return totalCnt;
        }
        /// <summary>
        /// 시나리오테스트_상세정보 관련 튜닝 건수 조회
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<int> GetScenarioTestTuningCountAsync(string id)
        {
            _logger.LogInformation("GetScenarioTestTuningCountAsync : Started");
            int ret = 0;
            try
            {
                // Counts tuning records linked to this scenario test whose tuntype is 'Y'. These
                // are the same tuning rows, by this WHERE clause, that
                // GetRelatedTuningListByIdAsync lists.
                var statement =
                    $"SELECT COUNT(TUNING_ID) FROM APIRUN_TUNING " +
                    $"WHERE SCENARIO_TEST_ID = '{EscapeSqlValue(id)}'" +
                    $" AND tuntype = 'Y'";
                _logger.LogInformation("GetScenarioTestTuningCountAsync statement : {statement}", statement);
                ret = await _dbContext.Count(statement);
                _logger.LogInformation("GetScenarioTestTuningCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestTuningCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return ret;
        }
        /// <summary>
        /// 시나리오_상세정보 관련 튜닝이력 조회
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id)
        {
            _logger.LogInformation("GetRelatedTuningListByIdAsync : Started");
            List<RelatedTuningList> modelList = new List<RelatedTuningList>();
            try
            {
                // The inner join pulls type, biztype, testcase and cycle from the scenario test,
                // and the remaining columns from each tuning row. Only tuning rows with tuntype
                // 'Y' for this id are kept, newest UPDATED_DATE first.
                var statement =
                    $"SELECT    " +
                    $"B.TUNING_ID As id,A.type As type,A.biztype As biztype,A.testcase As testcase,B.severity As severity,B.deftype As deftype,B.testtype As testtype," +
                    $"A.cycle As cycle,B.status As status,B.reviewer As reviewer,B.reviewdate As reviewdate ,B.team As team,B.responsible As responsible,B.description As description,B.SCENARIO_TEST_ID AS SCENARIO_TEST_ID " +
                    $"FROM APIRUN_SCENARIO_TEST A " +
                    $" INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID " +
                    $" WHERE B.tuntype = 'Y' AND B.SCENARIO_TEST_ID = '{EscapeSqlValue(id)}'" +
                    $" ORDER BY  B.UPDATED_DATE DESC";
                _logger.LogInformation("GetRelatedTuningListByIdAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var model = new RelatedTuningList();
                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Severity = row["severity"].ToString();
                        // Maps the deftype column to the DefectTYpe property, spelled as it stands
                        // in the model.
                        model.DefectTYpe = row["deftype"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.Cycle = row["cycle"].ToString();
                        model.Status = row["status"].ToString();
                        model.Reviewer = row["reviewer"].ToString();
                        model.ReviewDate = row["reviewdate"].ToString();
                        model.Team = row["team"].ToString();
                        model.Responsible = row["responsible"].ToString();
                        model.Description = row["description"].ToString();
                        // FK_Id carries the tuning row's SCENARIO_TEST_ID, which by the WHERE
                        // clause always equals the id argument.
                        model.FK_Id = row["SCENARIO_TEST_ID"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRelatedTuningListByIdAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            _logger.LogInformation("GetRelatedTuningListByIdAsync : Ended");
            return modelList;
        }
        /// <summary>
        /// 시나리오_상세정보 실행결과 요약 조회
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<List<ScenarioTestHistory>> GetScenarioTestHistorySummaryAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetScenarioTestHistorySummaryAsync : Started");
            List<ScenarioTestHistory> list = new List<ScenarioTestHistory>();
            try
            {
                var limit = filter.PageSize;
                // Same 1-based paging as GetAllAsync. For example, PageNumber 2 with PageSize 5
                // skips 5 rows and returns the next 5.
                var offset = (filter.PageNumber - 1) * filter.PageSize;
                // Performance rows are linked to the scenario test by matching
                // APIRUN_PERF_DATA.svcid to the test's testcase. Rows with status INIT are
                // excluded, and the rest are sorted newest first inside R1 before paging.
                var statement =
                    $" SELECT * FROM( SELECT  B.type AS type, B.biztype AS biztype, B.tester AS tester, A.svcid AS step, A.execdate AS execdate, A.status AS status, A.avgtime AS avgtime, A.comment AS testresult" +
                    $" FROM APIRUN_PERF_DATA A " +
                    $"       INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase" +
                    $"       WHERE B.SCENARIO_TEST_ID = '{EscapeSqlValue(id)}'" +
                    $"       AND A.status <> 'INIT'" +
                    $"       ORDER BY A.execdate DESC) R1 LIMIT {limit.ToString()} OFFSET {offset.ToString()}";

                _logger.LogInformation("GetScenarioTestHistorySummaryAsync statement : " + statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var model = new ScenarioTestHistory();
                        model.Type = row["type"].ToString();
                        // Columns are relabelled for the history DTO: biztype goes to Team, tester
                        // to Developer, and svcid to Step.
                        model.Team = row["biztype"].ToString();
                        model.Developer = row["tester"].ToString();
                        model.Step = row["step"].ToString();
                        model.ExecDate = row["execdate"].ToString();
                        model.Status = row["status"].ToString();
                        model.AvgTime = row["avgtime"].ToString();
                        // The comment column is Base64-decoded for every row. There is no MANUAL
                        // check here, unlike in GetByIdAsync.
                        model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                        list.Add(model);
                    }
                }
                _logger.LogInformation("GetScenarioTestHistorySummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestHistorySummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            // Returns an empty list when the id has no linked non-INIT performance rows or the
            // page is past the end.
            return list;
        }
    }
}
