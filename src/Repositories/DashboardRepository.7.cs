/*
 * Builds SQL text with MySQL-style functions for dashboard data: tuning to-do items, tuning counts
 * by status and by defect type, scenario test summaries by priority, daily tuning history, and
 * request or service counts from performance data. Each query runs through _dbContext.Dt, and the
 * returned DataTable rows are mapped into DTO lists or a single count. Caller values are placed
 * into the SQL text after passing through SqlText for quoted strings or SqlNumber for numeric
 * literals. The chart, summary and history methods first look in _memoryCache under a key built by
 * CacheKey from the method name and its arguments, and query and store only when that key is
 * absent. GetCountAsync finds the busiest hour of a day first and then uses it as a text-prefix
 * filter in a second query.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// Doubles every backslash and every single quote so the value can sit inside a
        /// single-quoted SQL literal; for example O'B\x becomes O''B\\x. A null input returns null,
        /// which string concatenation then treats as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Number, so a leading sign,
        /// surrounding whitespace, a thousands separator and a '.' decimal point are accepted;
        /// "1,234.5" becomes 1234.5. Null, empty or non-numeric text becomes the SQL keyword NULL,
        /// and an equality against NULL in SQL matches no rows, so the filter returns nothing
        /// instead of failing.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)
                ? number.ToString(CultureInfo.InvariantCulture)
                : "NULL";
        }

        /// <summary>
        /// Returns tuning rows with tuntype 'Y' and updatetype 'N' that belong to the given
        /// responsible person, split by how far the review date lies from now. The result is not
        /// cached, so every call reaches the database.
        /// </summary>
        async Task<List<TuningToDoList>> IDashboardRepository.GetTuningItemListAsync(string responsible, string criteria)
        {
            _logger.LogInformation("To-Do-List RetrieveSvcTestTuningItemList : Started");

            List<TuningToDoList> modelList = new List<TuningToDoList>();
            string searchcriteria = string.Empty;

            // Only the exact text "<" selects the "<=" comparison; any other value, null included,
            // selects ">=". DATEDIFF(reviewdate, now) counts whole days from now to the review
            // date, so with "<" a review due in 2 days gives 2 <= 3 and is included, and one due
            // in 5 days is left out.
            searchcriteria = criteria == "<" ? "<=" : ">=";

            string statement = string.Empty;

            try
            {
                // The inner query aliases each column to the exact names read from the rows below,
                // and the outer SELECT * keeps those names unchanged. The current time is
                // formatted from the server's local clock.
                statement = "SELECT * FROM (" +
                    "SELECT          B.testtype As testtype " +
                    "       ,B.TUNING_ID As id " +
                    "       ,A.type As type " +
                    "       ,A.svcid As svcid " +
                    "       ,B.deftype As deftype " +
                    "       ,B.reviewer As reviewer " +
                    "       ,B.reviewdate As reviewdate  " +
                    "       ,B.responsible As responsible " +
                    "       ,B.status As status " +
                    "       FROM APIRUN_SERVICE A  " +
                    "       INNER JOIN APIRUN_SERVICE_TEST C ON A.SERVICE_ID = C.SERVICE_ID " +
                    "       INNER JOIN APIRUN_TUNING B ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID " +
                    "       WHERE B.tuntype = 'Y' " +
                    "       AND  DATEDIFF(B.reviewdate ,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "') " + searchcriteria + " 3 " +
                    "       AND B.responsible = '" + SqlText(responsible) + "' AND B.updatetype = 'N' " +
                    "       ORDER BY  A.SERVICE_ID ASC" +
                    ") tuninfo";

                _logger.LogInformation("To-Do-List RetrieveSvcTestTuningItemList statement :" + statement);

                // The DataTable is disposed when the using block ends, so all values are copied
                // into models inside it.
                using (DataTable dt =  await _dbContext.Dt(statement))
                {
                    // When no row matches, the method returns an empty list, never null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TuningToDoList model = new TuningToDoList();
                            // A database NULL arrives as DBNull, whose ToString gives empty text,
                            // so a missing column value becomes "" in the model.
                            model.TestType = row["testtype"].ToString(); 
                            model.Tuning_Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.SvcId = row["svcid"].ToString();
                            model.DefType = row["deftype"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Status = row["status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("To-Do-List RetrieveSvcTestTuningItemList : Ended");
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the log holds only the inner exception's
                // message when there is one, and the outer message plus its stack trace otherwise.
                _logger.LogError("To-Do-List RetrieveSvcTestTuningItemList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the failure after it is logged.
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts tuning rows with tuntype 'Y' for one test type and cycle, grouped and ordered by
        /// status. The exact text "서비스테스트" reaches the tuning rows through the service and
        /// service-test tables; any other test type reaches them through the scenario-test table.
        /// </summary>
        async Task<List<TuningChart>> IDashboardRepository.GetTuningChartWithStatusAsync(string testType, string cycle)
        {
            string statement = string.Empty;

            try
            {
                // The key holds the raw argument text, so "3" and "3.0" are cached as separate
                // entries even though both filter on the same cycle.
                string cacheKey = CacheKey("GetTuningChartWithStatusAsync_" + testType + "_" + cycle);
                // The generic TryGetValue returns true only when the stored object is a
                // List<TuningChart>. A hit hands back the very list held in the cache, so changing
                // it would change what later callers receive until the entry expires.
                bool isExist = _memoryCache.TryGetValue(cacheKey, out List<TuningChart> modelList);

                if (!isExist)
                {
                    modelList = new List<TuningChart>();

                    // The comparison is exact and ordinal; any other spelling of the test type
                    // falls through to the scenario branch.
                    if (testType == "서비스테스트")
                    {
                        // This branch filters tuning.testtype and service-test cycle; testType
                        // here always equals the literal checked above.
                        statement = "SELECT " + 
                            "  C.status As status, " + 
                            "  COUNT(0) As cnt " +
                            "  FROM APIRUN_SERVICE A " + 
                            "  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID " +
                            "INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID " +
                            "WHERE C.tuntype = 'Y' " +
                            " AND C.testtype = '"+ SqlText(testType) + "' " +
                            "AND B.cycle = " + SqlNumber(cycle) + 
                            " GROUP BY C.status " +
                            " ORDER BY C.status";
                    }
                    else
                    {
                        // In the scenario branch the cycle filter is on the scenario-test table
                        // rather than a service-test table.
                        statement = "SELECT " +
                            "  B.status AS status, " +
                            "  COUNT(0) AS cnt " +
                            "  FROM APIRUN_SCENARIO_TEST A " +
                            "  INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID " +
                            "WHERE B.tuntype = 'Y' " +
                            "  AND A.cycle = " + SqlNumber(cycle) + 
                            "  AND B.testtype = '" + SqlText(testType) + "' " +
                            "GROUP BY B.status " +
                            " ORDER BY B.status";
                    }

                    _logger.LogInformation("GetTuningChartWithStatusAsync statement : " + statement);

                    using (DataTable dt =  await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                TuningChart model = new TuningChart();
                                model.Status = row["status"].ToString();
                                // COUNT never returns NULL, so this parse succeeds for every
                                // grouped row.
                                model.Cnt = int.Parse(row["cnt"].ToString());

                                modelList.Add(model);
                            }
                        }
                    }

                    // SetSize(1024) counts against the cache's SizeLimit when one is set. A
                    // 3-second sliding window together with a 30-second absolute limit means an
                    // entry read every second still expires at 30 seconds, while one left unread
                    // for 3 seconds is dropped sooner.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(cacheKey, modelList, cacheEntryOptions);
                }

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningChartWithStatusAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// Counts tuning rows with tuntype 'Y' for one test type and cycle, grouped by defect type.
        /// It uses the same "서비스테스트" branch choice and caching as the status chart, but in the
        /// service branch the tuning table joins APIRUN_SERVICE_TEST directly, with no
        /// APIRUN_SERVICE join.
        /// </summary>
        async Task<List<TuningRatio>> IDashboardRepository.GetTuningChartWithDefectTypeAsync(string testType, string cycle)
        {
            string statement = string.Empty;

            try
            {
                // Uses a different method-name prefix from the status chart, so the two charts
                // never share a cache entry even with the same arguments.
                string cacheKey = CacheKey("GetTuningChartWithDefectTypeAsync_" + testType + "_" + cycle);
                bool isExist = _memoryCache.TryGetValue(cacheKey, out List<TuningRatio> modelList);

                if (!isExist)
                {
                    modelList = new List<TuningRatio>();

                    if (testType == "서비스테스트")
                    {
                        // The aliases are quoted, but the result columns are still named deftype
                        // and cnt, which the mapping below reads.
                        statement = "SELECT " +
             "  A.deftype AS 'deftype', COUNT(0) AS 'cnt' " + 
             "FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID "+
             "WHERE A.tuntype = 'Y' AND A.testtype = '" + SqlText(testType) + "' AND B.cycle = " + SqlNumber(cycle) + 
             " GROUP BY A.deftype";
                    }
                    else
                    {
                        statement = "SELECT " +
                            "  A.deftype AS 'deftype', COUNT(0) AS 'cnt' " + 
                            "FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID " + 
                            "WHERE A.tuntype = 'Y' AND A.testtype = '" + SqlText(testType) + "' AND B.cycle = " + SqlNumber(cycle) +
                            " GROUP BY A.deftype";
                    }

                    _logger.LogInformation("GetTuningChartWithDefectTypeAsync statement1 : " + statement);

                    using (DataTable dt =  await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                TuningRatio model = new TuningRatio();
                                // Rows with a NULL defect type form their own group and arrive
                                // here as an empty DefType.
                                model.DefType = row["deftype"].ToString();
                                model.Cnt = int.Parse(row["cnt"].ToString());

                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(cacheKey, modelList, cacheEntryOptions);
                }

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningChartWithDefectTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// Summarises scenario tests of one test type and cycle by type and priority ('상', '중',
        /// '하'), counting totals, status counts and a pass ratio for each priority. When planned is
        /// true, only tests whose planned date has already come are counted. Results are cached for
        /// up to 30 seconds.
        /// </summary>
        async Task<List<ScenarioFunDashBoardSummaryByPriority>> IDashboardRepository.GetScenarioFunDashBoardSummaryByPriorityAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation("GetScenarioFunDashBoardSummaryByPriorityAsync : Started");

            try
            {
                // cycle is formatted with the invariant culture, so the key is the same on every
                // server culture; planned adds "True" or "False" to the key.
                string cacheKey = CacheKey("GetScenarioFunDashBoardSummaryByPriorityAsync_" + testType + "_" + planned + "_" + cycle.ToString(CultureInfo.InvariantCulture));
                bool isExist = _memoryCache.TryGetValue(cacheKey, out List<ScenarioFunDashBoardSummaryByPriority> modelList);
                if (!isExist)
                {
                    modelList = new List<ScenarioFunDashBoardSummaryByPriority>();
                    // WITH ROLLUP adds a subtotal row for each type, where priority is NULL and
                    // COALESCE shows '소계', and one grand-total row, where type is also NULL and
                    // shows '합계'. Each ratio is pass / max(non-excluded count, 1) * 100, rounded
                    // to an integer. For example, 10 '상' tests with 6 성공 and 2 제외 give 6 / 8 * 100
                    // = 75. When every test is excluded the divisor becomes 1 and the ratio is 0
                    // rather than a division by zero.
                    string statement =
                                        "SELECT COALESCE(func.type,'합계') AS TYPE, COALESCE(func.priority,'소계') AS BIZTYPE, COUNT(func.testcase) AS TOTAL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_PASS, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '" + Util.TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_FAIL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '" + Util.TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_EXCLUDE, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '" + Util.TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_NORUN, " +
                                        "IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '상' AND funC.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As MCP_RATIO, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '중' AND funC.status = '" + Util.TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As CP_PASS, " +
                                        "IFNULL(SUM(CASE  WHEN func.priority = '중' AND funC.status = '" + Util.TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As CP_FAIL, " +
                                        "IFNULL(SUM(CASE  WHEN func.priority = '중' AND funC.status = '" + Util.TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As CP_EXCLUDE, " +
                                        "IFNULL(SUM(CASE  WHEN func.priority = '중' AND funC.status = '" + Util.TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As CP_NORUN, " +
                                        "IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' AND funC.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '중' AND funC.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As CP_RATIO, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '" + Util.TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As ETC_PASS, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '" + Util.TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_FAIL, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '" + Util.TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_EXCLUDE, " +
                                        "IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '" + Util.TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_NORUN, " +
                                        "IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '하' AND funC.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As ETC_RATIO " +
                                        "FROM (" +
                                        "      SELECT " +
                                        "           A.type AS type, " +
                                        "          A.biztype AS biztype, " +
                                        "          A.priority AS priority, " +
                                        "          A.testcase AS testcase, " +
                                        "          A.status AS status " +
                                        "          FROM APIRUN_SCENARIO_TEST A " +
                                        "          WHERE 1 = 1 " +
                                        "           AND A.cycle = " + cycle.ToString() +
                                        "          AND A.testtype = '" + SqlText(testType) + "'";

                    // planneddate is compared as text against today's yyyy-MM-dd, so the check
                    // works only if stored dates use the same sortable form.
                    if (planned)
                    {
                        statement += " AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }

                    // Closes the derived table that every aggregate reads from; the optional date
                    // filter must be appended before this point.
                    statement +=
                        "   ) func " +
                        "  GROUP BY func.type, func.priority WITH ROLLUP";

                    _logger.LogInformation("GetScenarioFunDashBoardSummaryByPriorityAsync : Ended");

                    using (DataTable dt =  await _dbContext.Dt(statement))
                    {
                        // With no Count check, an empty result simply gives an empty list.
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioFunDashBoardSummaryByPriority model = new ScenarioFunDashBoardSummaryByPriority();
                            model.Type = row["TYPE"].ToString();
                            model.BizType = row["BIZTYPE"].ToString();
                            model.Count = row["TOTAL"].ToString();
                            model.McpTotal = row["MCP_TOTAL"].ToString();
                            model.McpPass = row["MCP_PASS"].ToString();
                            model.McpFail = row["MCP_FAIL"].ToString();
                            model.McpExclude = row["MCP_EXCLUDE"].ToString();
                            model.McpNoRun = row["MCP_NORUN"].ToString();
                            // The ratio has already been rounded in SQL, so formatting with "F2"
                            // only adds two decimals; 75 becomes "75.00". float.Parse and the
                            // formatting both follow the current culture.
                            model.McpRatio = float.Parse(row["MCP_RATIO"].ToString()).ToString("F2");
                            model.CpTotal = row["CP_TOTAL"].ToString();
                            model.CpPass = row["CP_PASS"].ToString();
                            model.CpFail = row["CP_FAIL"].ToString();
                            model.CpExclude = row["CP_EXCLUDE"].ToString();
                            model.CpNoRun = row["CP_NORUN"].ToString();
                            model.CpRatio = float.Parse(row["CP_RATIO"].ToString()).ToString("F2");
                            model.EtcTotal = row["ETC_TOTAL"].ToString();
                            model.EtcPass = row["ETC_PASS"].ToString();
                            model.EtcFail = row["ETC_FAIL"].ToString();
                            model.EtcExclude = row["ETC_EXCLUDE"].ToString();
                            model.EtcNoRun = row["ETC_NORUN"].ToString();
                            model.EtcRatio = float.Parse(row["ETC_RATIO"].ToString()).ToString("F2");

                            modelList.Add(model);
                        }
                    }

                    // Sliding and absolute windows are both 30 seconds, so the absolute limit is
                    // the one that decides expiry.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(cacheKey, modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetScenarioFunDashBoardSummaryByPriorityAsync : Ended");

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFunDashBoardSummaryByPriorityAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Returns per-day tuning history from the summary table for one test type and cycle,
        /// covering the last day days. Each TYPE gets its own daily rows, and a UNION ALL adds one
        /// '합계' row per date that sums every type. Results are cached for up to 30 seconds.
        /// </summary>
        async Task<List<TuningHistorySummary>> IDashboardRepository.GetTuningHistorySummaryAsync(string testType, string cycle, string day)
        {
            _logger.LogInformation("GetTuningHistorySummaryAsync : Started");

            try
            {
                string cacheKey = CacheKey("GetTuningHistorySummaryAsync_" + testType + "_" + cycle + "_" + day);
                bool isExist = _memoryCache.TryGetValue(cacheKey, out List<TuningHistorySummary> modelList);
                if (!isExist)
                {
                    modelList = new List<TuningHistorySummary>();
                    // FIXED_RATE counts fixed plus closed against the total, and CLOSED_RATE
                    // counts closed alone. With total 20, fixed 5 and closed 10, these are
                    // (5+10)/20*100 = 75 and 10/20*100 = 50. GREATEST(..., 1) keeps a zero total
                    // from dividing by zero. Groups are formed on the full EXEC_DATE while only
                    // its first ten characters are returned, so different EXEC_DATE values on the
                    // same day appear as separate rows carrying the same date.
                    string statement = "SELECT  " +
                        "  * " +
                        "FROM " +
                        "    (SELECT " +
                        "        TYPE, " +
                        "           TEST_TYPE, " +
                        "           CYCLE, " +
                        "           LEFT(EXEC_DATE, 10) AS EXEC_DATE, " +
                        "           SUM(TOTAL) AS TOTAL, " +
                        "           SUM(NEW) AS NEW, " +
                        "           SUM(REOPEN) AS REOPEN, " +
                        "           SUM(OPEN) AS OPEN, " +
                        "           SUM(IN_PROGRESS) AS IN_PROGRESS, " +
                        "           SUM(FIXED) AS FIXED, " +
                        "           SUM(CLOSED) AS CLOSED, " +
                        "           ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE, " +
                        "           ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE " +
                        "   FROM APIRUN_TUNING_SUMMARY " +
                        "   WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + SqlNumber(day) + " DAY) " +
                        "   AND TEST_TYPE = '" + SqlText(testType) + "' " +
                        "   AND CYCLE = " + SqlNumber(cycle) +
                        "   GROUP BY TYPE , TEST_TYPE , CYCLE , EXEC_DATE " +
                        "    UNION ALL SELECT " +
                        "       '합계', " +
                        "           TEST_TYPE, " +
                        "           CYCLE, " +
                        "           LEFT(EXEC_DATE, 10) AS EXEC_DATE, " +
                        "           SUM(TOTAL) AS TOTAL, " +
                        "           SUM(NEW) AS NEW, " +
                        "           SUM(REOPEN) AS REOPEN, " +
                        "           SUM(OPEN) AS OPEN, " +
                        "           SUM(IN_PROGRESS) AS IN_PROGRESS, " +
                        "           SUM(FIXED) AS FIXED, " +
                        "           SUM(CLOSED) AS CLOSED, " +
                        "           ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE, " +
                        "           ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE " +
                        "   FROM APIRUN_TUNING_SUMMARY " +
                        "   WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + SqlNumber(day) + " DAY) " +
                        "   AND TEST_TYPE = '" + SqlText(testType) + "' " +
                        "   AND CYCLE = " + SqlNumber(cycle) +
                        "   GROUP BY EXEC_DATE) A " +
                        "ORDER BY A.TYPE , A.EXEC_DATE";

                    _logger.LogInformation("GetTuningHistorySummaryAsync statement : " + statement);

                    using (DataTable dt =  await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                TuningHistorySummary model = new TuningHistorySummary();
                                model.Type = row["TYPE"].ToString();
                                model.TestType = row["TEST_TYPE"].ToString();
                                model.Cycle = row["CYCLE"].ToString();
                                model.ExecDate = row["EXEC_DATE"].ToString();
                                // Each sum is parsed as an int; a NULL sum would arrive as empty
                                // text, int.Parse would throw, and the catch below would log and
                                // rethrow.
                                model.Total = int.Parse(row["TOTAL"].ToString());
                                model.New = int.Parse(row["NEW"].ToString());
                                model.Reopen = int.Parse(row["REOPEN"].ToString());
                                model.Open = int.Parse(row["OPEN"].ToString());
                                model.In_Progress = int.Parse(row["IN_PROGRESS"].ToString());
                                model.Fixed = int.Parse(row["FIXED"].ToString());
                                model.Closed = int.Parse(row["CLOSED"].ToString());
                                model.FixedRate = int.Parse(row["FIXED_RATE"].ToString());
                                model.Closed = int.Parse(row["CLOSED"].ToString());
                                model.ClosedRate = int.Parse(row["CLOSED_RATE"].ToString());

                                modelList.Add(model);
                            }
                        }
                    }

                    // Same 30-second lifetime as the priority summary; repeated calls within that
                    // time return the cached history list.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(cacheKey, modelList, cacheEntryOptions);
                }
                _logger.LogInformation("GetTuningHistorySummaryAsync : Ended");

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningHistorySummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// Sums the cnt column of APM and AT performance rows whose execdate text starts with "day
        /// peakHour". TrimEnd drops the trailing space when peakHour is empty, so the prefix
        /// becomes the day alone and the sum covers the whole day.
        /// </summary>
        private async Task<int> RetrieveTotalRequest(string day, string peakHour)
        {
            int totalRequest = 0;
            try
            {
                string statement = "SELECT IFNULL(SUM(cnt),0) As count FROM APIRUN_PERF_DATA " +
                    " WHERE sourcetype IN ('APM','AT') AND execdate like '" + SqlText((day + " " + peakHour).TrimEnd()) + "%'";
                _logger.LogInformation("RetrieveTotalCount statement : " + statement);

                using (DataTable dt =  await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // IFNULL turns an empty match into 0, so the single aggregate row always
                        // parses.
                        totalRequest = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RetrieveTotalCount Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return totalRequest;
        }
        /// <summary>
        /// Returns how many distinct services appear in the performance data for the busiest hour
        /// of the given day. The first query picks that hour, and the second counts distinct svcid
        /// values within it. This count is not cached.
        /// </summary>
        async Task<int> IDashboardRepository.GetCountAsync(string day)
        {
            _logger.LogInformation("GetCountAsync : Started");
            int count = 0;
            try
            {
                string peakHour = string.Empty;
                // SUBSTR(execdate,12,2) takes characters 12 and 13, which in "yyyy-MM-dd HH..."
                // text are the hour. Ordering by the summed count and keeping one row selects the
                // peak hour; for example, sums of 40 at "09" and 90 at "14" give "14".
                string statement = "SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA" +
                    " WHERE sourcetype IN ('APM','AT') AND execdate like '" + SqlText(day) + "%' GROUP BY SUBSTR(execdate,12,2) ORDER BY SUM(cnt) DESC LIMIT 1";

                _logger.LogInformation("GetCountAsync Peak Hour statement : " + statement);

                using (DataTable dt =  await _dbContext.Dt(statement))
                {
                    // LIMIT 1 yields at most one row. When the day has no data the loop never
                    // runs, peakHour stays empty, and the second query falls back to the whole-day
                    // prefix, which then also counts 0.
                    foreach (DataRow row in dt.Rows)
                    {
                        peakHour = row["hour"].ToString();
                    }
                }

                // Counts the services (the rows the summary pages over) in the peak hour by matching
                // the "day HH" prefix of execdate, so day must be in the same yyyy-MM-dd form as the stored text.
                statement = "SELECT COUNT(DISTINCT svcid) As count FROM APIRUN_PERF_DATA " +
                    " WHERE sourcetype IN ('APM','AT') AND execdate like '" + SqlText((day + " " + peakHour).TrimEnd()) + "%'";
                _logger.LogInformation("CountAsync statement : " + statement);

                using (DataTable dt =  await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT always returns one row, so this sets count even when no service
                        // matches.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }

                _logger.LogInformation("GetCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }
    }
}
