/*
 * Reads Operational readiness test results from the APIRUN_OPERATIONAL_READINESS_TEST tables and
 * shapes them into dashboard chart and summary lists. Each of the five query methods follows the
 * same cache-aside path. It looks up a key built by CacheKey from the method name and its
 * arguments. On a miss it builds a SQL string, runs it through _dbContext.Dt, maps each DataRow
 * into a model and stores the list in _memoryCache for 30 seconds. String arguments are embedded
 * through EscapeSqlString and numeric ones are appended as text. Failures are logged and rethrown,
 * so nothing is cached for a failed call.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using static Backend.Helpers.Util;
using System;
using System.Data;
using System.Globalization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// 서비스테스트 (Operational readiness) 대시보드 차트(status) 조회 
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetOperationalReadinessTestDashboardChartByStatusAsync(string testType, decimal cycle)
        {
            // Returns, for one testType and cycle, each status with its share of all matching rows
            // as a whole percentage.
            _logger.LogInformation("GetOperationalReadinessTestDashboardChartByStatusAsync : Started");

            try
            {
                // The cache key combines the method name with testType and cycle, so each pair is
                // cached separately; a hit returns the stored list without touching the database.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetOperationalReadinessTestDashboardChartByStatusAsync", testType, cycle), out List<ServiceTestChart>? modelList);
                if (!isExist)
                {
                    // A fresh list replaces the null that TryGetValue leaves in modelList on a
                    // miss, so the method never returns null.
                    modelList = new List<ServiceTestChart>();
                    // Subquery A counts rows per status, and subquery B counts all rows for the
                    // same filter as a single row; the comma join pairs every status with that
                    // total. Example: 3 rows of one status out of 12 give ROUND(3 / 12 * 100, 0) =
                    // 25. When no rows match, A is empty and so is the result, even though B still
                    // yields a count of 0.
                    var statement =
      "SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt " +
          "FROM (SELECT  A.status AS status, COUNT(A.status) As cnt " +
              "FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
                  "WHERE 1 = 1 " +
                  "AND A.cycle = " + cycle + " " +
                  "AND A.testtype = '" + EscapeSqlString(testType) + "' " +
                  "GROUP BY A.status) A, " +
          "(SELECT  'ALL' AS status, COUNT(A.status) As cnt " +
              "FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
                  "WHERE 1 = 1 " +
                  "AND A.cycle = " + cycle + " " +
                  "AND A.testtype = '" + EscapeSqlString(testType) + "') B";

                    _logger.LogInformation("GetOperationalReadinessTestDashboardChartByStatusAsync statement : " + statement);

                    // The DataTable is disposed by the using block once its rows have been copied
                    // into models.
                    using (var dt = await _dbContext.Dt(statement))
                    {
                        // With zero rows modelList stays empty, and that empty list is still
                        // cached below.
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                var model = new ServiceTestChart();
                                // The status text goes into Priority because ServiceTestChart is
                                // also filled by the type and team charts, which put their group
                                // label in the same field.
                                model.Priority = row["status"].ToString()!;
                                // int.Parse succeeds because ROUND(..., 0) leaves no fractional
                                // digits; text with decimals would throw here and reach the catch
                                // block.
                                model.PassRate = int.Parse(row["cnt"].ToString()!);

                                modelList.Add(model);
                            }
                        }
                    }

                    // When the cache has a SizeLimit, it throws for entries without a size, so
                    // each entry declares 1024. With sliding and absolute expiry both at 30
                    // seconds, an entry lives at most 30 seconds from creation however often it is
                    // read.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                     .SetSize(1024)
                     .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                     .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    // The key must be built exactly as in the lookup above, otherwise every call
                    // would miss and query again.
                    _memoryCache.Set(CacheKey("GetOperationalReadinessTestDashboardChartByStatusAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetOperationalReadinessTestDashboardChartByStatusAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message when there is one, otherwise the outer
                // message with its stack trace; the bare throw keeps the original stack trace.
                _logger.LogError("GetOperationalReadinessTestDashboardChartByStatusAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 서비스테스트 (Operational readiness) 대시보드 차트(type) 조회 
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetOperationalReadinessTestDashboardChartByTypeAsync(string testType, decimal cycle)
        {
            // Returns a pass rate per test type for one testType and cycle.
            _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTypeAsync : Started");

            try
            {
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetOperationalReadinessTestDashboardChartByTypeAsync", testType, cycle), out List<ServiceTestChart>? modelList);
                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();
                    // The pass rate counts TestStatus.성공 rows against rows not marked
                    // TestStatus.제외. GREATEST(..., 1) keeps the divisor at least 1, so a type with
                    // only excluded rows yields 0 instead of dividing by zero. Example: 4 성공, 2 실패
                    // and 3 제외 give 4 / 6 * 100 = 66.67, rounded to 67. Rows whose status is NULL
                    // fall to ELSE 0 in both sums, because the comparison yields NULL.
                    var statement =
                        "SELECT " +
                            "A.type AS priority, " +
                            "IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate " +
                        "FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
                        "WHERE 1 = 1 " +
                          "AND A.cycle = " + cycle + " " +
                          "AND A.testtype = '" + EscapeSqlString(testType) + "' " +
                        "GROUP BY A.type";

                    _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTypeAsync statement : {message}", statement);

                    using (var dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                var model = new ServiceTestChart();
                                // The type value arrives under the alias priority, so it maps to
                                // Priority like the other chart methods.
                                model.Priority = row["priority"].ToString()!;
                                model.PassRate = int.Parse(row["passrate"].ToString()!);

                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                     .SetSize(1024)
                     .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                     .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetOperationalReadinessTestDashboardChartByTypeAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTypeAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestDashboardChartByTypeAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 서비스테스트 히스토리 요약 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<OperationalReadinessTestHistorySummary>> IDashboardRepository.GetOperationalReadinessTestHistorySummaryAsync(string testType, string cycle, string day)
        {
            // Returns daily totals and rates per type for one testType and cycle over the last day
            // days, plus one combined row per date.
            _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync : Started");

            try
            {
                // The key uses the raw cycle and day strings, so inputs such as "1" and "1.0" are
                // cached under separate keys even though they produce the same query.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetOperationalReadinessTestHistorySummaryAsync", testType, cycle, day), out List<OperationalReadinessTestHistorySummary>? modelList);
                if (!isExist)
                {
                    modelList = new List<OperationalReadinessTestHistorySummary>();

                    // Both strings must parse as invariant-culture numbers before they are written
                    // into the SQL. Otherwise the ArgumentException passes through the catch
                    // block, is logged and rethrown, and nothing is cached.
                    if (!decimal.TryParse(cycle, NumberStyles.Number, CultureInfo.InvariantCulture, out var cycleValue)
                        || !decimal.TryParse(day, NumberStyles.Number, CultureInfo.InvariantCulture, out var dayValue))
                    {
                        throw new ArgumentException("cycle and day must be numeric");
                    }

                    // Formatting back with the invariant culture keeps '.' as the decimal
                    // separator in the SQL text, whatever the server culture is.
                    var cycleText = cycleValue.ToString(CultureInfo.InvariantCulture);
                    // dayText becomes the INTERVAL count: day 7 keeps rows whose EXEC_DATE is
                    // later than exactly 7 days before the current time.
                    var dayText = dayValue.ToString(CultureInfo.InvariantCulture);

                    // The first branch groups by TYPE, TEST_TYPE, CYCLE and EXEC_DATE. The UNION
                    // ALL branch groups by EXEC_DATE alone and labels its rows '합계', giving a
                    // combined row per date. Rates divide by TOTAL minus EXCLUDE, at least 1: with
                    // TOTAL 20, EXCLUDE 4, PASS 10 and FAIL 2, EXECUTED_RATE is 12 / 16 * 100 = 75
                    // and PASS_RATE is 62.5, rounded to 63. Grouping uses the full EXEC_DATE while
                    // only its first 10 characters are shown, so values that differ after those
                    // characters stay separate rows.
                    var statement =
     "SELECT " +
    "    * " +
    "FROM " +
    "    (SELECT " +
    "        TYPE, " +
    "            TEST_TYPE, " +
    "            CYCLE, " +
    "            LEFT(EXEC_DATE, 10) AS EXEC_DATE, " +
    "            SUM(TOTAL) AS TOTAL, " +
    "            SUM(NORUN) AS NORUN, " +
    "            SUM(EXCLUDE) AS EXCLUDE, " +
    "            SUM(PASS) AS PASS, " +
    "            SUM(FAIL) AS FAIL, " +
    "            SUM(EXECUTED) AS EXECUTED, " +
    "            ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE, " +
    "            ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE " +
    "    FROM APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY " +
    "    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + dayText + " DAY) " +
    "    AND TEST_TYPE = '" + EscapeSqlString(testType) + "' " +
    "    AND CYCLE = " + cycleText + " " +
    "    GROUP BY TYPE , TEST_TYPE , CYCLE , EXEC_DATE " +
    " " +
    "    UNION ALL SELECT " +
    "        '합계', " +
    "            TEST_TYPE, " +
    "            CYCLE, " +
    "            LEFT(EXEC_DATE, 10) AS EXEC_DATE, " +
    "            SUM(TOTAL) AS TOTAL, " +
    "            SUM(NORUN) AS NORUN, " +
    "            SUM(EXCLUDE) AS EXCLUDE, " +
    "            SUM(PASS) AS PASS, " +
    "            SUM(FAIL) AS FAIL, " +
    "            SUM(EXECUTED) AS EXECUTED, " +
    "            ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE, " +
    "            ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE " +
    "    FROM APIRUN_OPERATIONAL_READINESS_TEST_SUMMARY " +
    "    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + dayText + " DAY) " +
    "    AND TEST_TYPE = '" + EscapeSqlString(testType) + "' " +
    "    AND CYCLE = " + cycleText + " " +
    "    GROUP BY EXEC_DATE) A ORDER BY A.TYPE , A.EXEC_DATE";


                    _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync statement : " + statement);

                    using (var dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Every column, including counts and rates, is copied as the text
                                // ToString gives for the field value, with no parsing or
                                // reformatting.
                                var model = new OperationalReadinessTestHistorySummary();
                                model.Type = row["TYPE"].ToString()!;
                                model.TestType = row["TEST_TYPE"].ToString()!;
                                model.Cycle = row["CYCLE"].ToString()!;
                                model.ExecDate = row["EXEC_DATE"].ToString()!;
                                model.Total = row["TOTAL"].ToString()!;
                                model.NoRun = row["NORUN"].ToString()!;
                                model.Exclude = row["EXCLUDE"].ToString()!;
                                model.Pass = row["PASS"].ToString()!;
                                model.Fail = row["FAIL"].ToString()!;
                                model.Executed = row["EXECUTED"].ToString()!;
                                model.Executed_Rate = row["EXECUTED_RATE"].ToString()!;
                                model.Pass_Rate = row["PASS_RATE"].ToString()!;

                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                     .SetSize(1024)
                     .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                     .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetOperationalReadinessTestHistorySummaryAsync", testType, cycle, day), modelList, cacheEntryOptions);

                    // This Ended message is logged only on a cache miss; a cache hit returns
                    // without it.
                    _logger.LogInformation("GetOperationalReadinessTestHistorySummaryAsync : Ended");
                }

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestHistorySummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// [OR TEST] Operational readiness 대시보드 요약(서비스그룹 별 항목별 통계) 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<OperationalReadinessTestDashBoardSummary>> IDashboardRepository.GetOperationalReadinessTestDashBoardSummaryByScenarioAsync(string testType, decimal cycle)
        {
            // Builds a table of scenario and case counts and rates per type and hostname for one
            // cycle, with subtotal and grand-total rows, cached per testType and cycle pair.
            _logger.LogInformation("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync : Started");
            try
            {

                bool isExist = _memoryCache.TryGetValue(CacheKey("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync", testType, cycle), out List<OperationalReadinessTestDashBoardSummary>? modelList);
                if (!isExist)
                {
                    modelList = new List<OperationalReadinessTestDashBoardSummary>();
                    // The inner union tags its rows. 'ALL' and 'C' each take one row per distinct
                    // type, hostname and testcase with its status, and 'S' takes one row per
                    // distinct type, hostname and testscenario with its ts_status. Because 'ALL'
                    // and 'C' come from the same select, TOTAL equals CASE_SUBTOTAL in every
                    // output row. Scenario rates divide by all 'S' rows, and case rates by 'C'
                    // rows not marked TestStatus.제외, each at least 1. Example: 10 cases with 2 제외,
                    // 5 성공 and 1 실패 give CASE_PASSRATE 5 / 8 * 100 = 62.5, rounded to 63, and
                    // CASE_EXECUTEDRATE 6 / 8 * 100 = 75.
                    var statement = "" +
    "SELECT " +
    "    COALESCE(TBL.type,'합계') AS TYPE," +
    "    COALESCE(TBL.hostname,'소계') AS HOSTNAME," +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS TOTAL, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN, " +
    " IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED," +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS, " +
    "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_PASSRATE," +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED, " +
    "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_EXECUTEDRATE," +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ELSE 0 END),0) AS CASE_NORUN, " +
     "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0) AS CASE_EXCLUDE, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) AS CASE_PASS, " +
    "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / greatest(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_PASSRATE, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + TestStatus.실패.ToString() + "' THEN 1 ELSE 0 END),0) AS CASE_FAIL, " +
    "    IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + TestStatus.성공.ToString() + "', '" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED, " +
    "    ifnull(round(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + TestStatus.성공.ToString() + "','" + TestStatus.실패.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_EXECUTEDRATE " +
    "FROM " +
    "  (" +
    "   SELECT 'ALL' gb," +
    "          A.type AS type," +
    "          A.hostname AS hostname," +
    "          A.status AS status " +
    "          FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
    "          WHERE testcase IS NOT NULL " +
    "          AND cycle = " + cycle + " " +
    "          GROUP by type, hostname, testcase" +
    "    UNION ALL " +
    "  SELECT 'S' gb," +
    "          A.type AS type," +
    "          A.hostname AS hostname," +
    "          A.ts_status AS status " +
    "          FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
    "          WHERE testscenario IS NOT NULL " +
    "          AND cycle = " + cycle + " " +
    "      GROUP BY type, hostname, testscenario" +
    "   UNION ALL  " +
    "   SELECT 'C' gb," +
    "          A.type AS type, " +
    "          A.hostname AS hostname," +
    "          A.status AS status " +
    "          FROM APIRUN_OPERATIONAL_READINESS_TEST A  " +
    "          WHERE testcase IS NOT NULL " +
    "          AND cycle = " + cycle + " " +
    "          GROUP BY type, hostname, testcase" +
    ") TBL GROUP BY TBL.type, TBL.hostname WITH ROLLUP";


                    _logger.LogInformation("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync statement : {statement}", statement);

                    using (var dt = await _dbContext.Dt(statement))
                    {
                        // The loop adds nothing when the query returns no rows, and the empty list
                        // is then cached like any other result.
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new OperationalReadinessTestDashBoardSummary();

                            // WITH ROLLUP adds one row per type with a NULL hostname, labelled
                            // '소계', and a final row with NULL type and hostname, labelled '합계' and
                            // '소계'. A type or hostname that is NULL in the data receives the same
                            // labels.
                            model.Type = row["TYPE"].ToString()!;
                            model.HostName = row["HOSTNAME"].ToString()!;
                            model.Total = row["TOTAL"].ToString()!;
                            model.Scenario_SubTotal = row["SCENARIO_SUBTOTAL"].ToString()!;
                            model.Scenario_NoRun = row["SCENARIO_NORUN"].ToString()!;
                            // SCENARIO_NOTCOMPLETED compares ts_status with the literal '수행중'
                            // rather than with a TestStatus member.
                            model.Scenario_NotCompleted = row["SCENARIO_NOTCOMPLETED"].ToString()!;
                            model.Scenario_Pass = row["SCENARIO_PASS"].ToString()!.ToString();
                            // Rate columns are already whole numbers from ROUND(..., 0);
                            // float.Parse and ToString("F2") turn 63 into "63.00", and both use
                            // the current culture's number format.
                            model.Scenario_PassRate = (float.Parse(row["SCENARIO_PASSRATE"].ToString()!).ToString("F2"));
                            model.Scenario_Fail = row["SCENARIO_FAIL"].ToString()!;
                            model.Scenario_Executed = row["SCENARIO_EXECUTED"].ToString()!;
                            model.Scenario_ExecutedRate = (float.Parse(row["SCENARIO_EXECUTEDRATE"].ToString()!).ToString("F2"));
                            model.Case_SubTotal = row["CASE_SUBTOTAL"].ToString()!;
                            model.Case_NoRun = row["CASE_NORUN"].ToString()!;
                            model.Case_Exclude = row["CASE_EXCLUDE"].ToString()!;
                            // CASE_PASS is a count but goes through the same F2 formatting, so 5
                            // becomes "5.00" while the other counts stay plain integers.
                            model.Case_Pass = (float.Parse(row["CASE_PASS"].ToString()!).ToString("F2"));
                            model.Case_PassRate = (float.Parse(row["CASE_PASSRATE"].ToString()!).ToString("F2"));
                            model.Case_Fail = row["CASE_FAIL"].ToString()!;
                            model.Case_Executed = row["CASE_EXECUTED"].ToString()!;
                            model.Case_ExecutedRate = (float.Parse(row["CASE_EXECUTEDRATE"].ToString()!).ToString("F2"));

                            modelList.Add(model);
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                     .SetSize(1024)
                     .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                     .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestDashBoardSummaryByScenarioAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// OR 테스트 대시보드 차트(Team) 조회 
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<List<ServiceTestChart>> GetOperationalReadinessTestDashboardChartByTeamAsync(string testType, decimal cycle)
        {
            // Returns a pass rate per biztype for one testType and cycle, using the same
            // success-over-non-excluded rule as the per-type chart. Unlike the explicit interface
            // members above, this method is public on the class itself.
            _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTeamAsync : Started");

            try
            {
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetOperationalReadinessTestDashboardChartByTeamAsync", testType, cycle), out List<ServiceTestChart>? modelList);
                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();
                    // GROUP BY gathers rows with a NULL biztype into one group, which IFNULL
                    // labels '미배정' instead of leaving its priority empty.
                    var statement =
                        "SELECT "+
                            "IFNULL(A.biztype,'미배정') AS priority, " +
                            "IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN A.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate " +
                        "FROM APIRUN_OPERATIONAL_READINESS_TEST A " +
                        "WHERE 1 = 1 " +
                          "AND A.cycle = " + cycle + " " +
                          "AND A.testtype = '" + EscapeSqlString(testType) + "' " +
                        "GROUP BY A.biztype";

                    _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTeamAsync statement : " + statement);

                    using (var dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                var model = new ServiceTestChart();
                                model.Priority = row["priority"].ToString()!;
                                model.PassRate = int.Parse(row["passrate"].ToString()!);

                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                     .SetSize(1024)
                     .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                     .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetOperationalReadinessTestDashboardChartByTeamAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetOperationalReadinessTestDashboardChartByTeamAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetOperationalReadinessTestDashboardChartByTeamAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal. Null becomes an empty string, each
        /// backslash is doubled for databases that treat backslash as an escape character inside
        /// strings, and each single quote is doubled so it stays inside the literal. Example: the
        /// text it's becomes it''s, and a single backslash becomes two.
        /// </summary>
        private static string EscapeSqlString(string? value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
