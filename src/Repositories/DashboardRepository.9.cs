/*
 * Builds read-only dashboard figures from test-run, tuning and summary tables: status and team
 * charts for service function tests, dated history summaries for scenario tests, service tests and
 * defects, and a list of overdue tuning items. Each method assembles a MySQL-style SQL string,
 * splicing caller values in through ToSqlLiteral or ToSqlNumber, logs it, and runs it through
 * _dbContext.Dt. Each row of the returned DataTable is then copied into a DTO list by column
 * alias. The two test history summaries first look in _memoryCache under a key built from the
 * method name and its arguments, and query only on a miss. Every method logs start and end, logs
 * the error text, and rethrows on failure.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using Backend.Models.ServiceDTO;
using Backend.Models.TuningDTO;
using Microsoft.Extensions.Caching.Memory;
using System.Data;
using System.Globalization;
using static Backend.Helpers.Util;

namespace Backend.Repositories
{
    /// <summary>
    /// DashboardRepository
    /// </summary>
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// SQL 문자열 값 이스케이프
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToSqlLiteral(string value)
        {
            // Doubles each backslash and each single quote so the value can sit inside a quoted
            // SQL literal, e.g. O'Brien becomes O''Brien and a\b becomes a\\b. Backslashes are
            // handled first; reversing the two Replace calls would double the backslashes added
            // for quotes too. A null value becomes an empty string, so the caller's quotes still
            // enclose a valid literal.
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// SQL 숫자 값 변환
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToSqlNumber(string value)
        {
            // Only text int.TryParse accepts reaches the SQL, written back with the invariant
            // culture so no locale adds group separators. For example "7" gives "7", " 7 " gives
            // "7", while null, "", "abc" or a value beyond int range all give "0".
            return int.TryParse(value, out int number) ? number.ToString(CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>
        /// serivce function test 차트(상태별)
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="buildNo"></param>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetSvcFunDashboardChartByStatusAsync(string jobId, string buildNo)
        {
            _logger.LogInformation("GetSvcFunDashboardChartByStatusAsync : Started");

            List<ServiceTestChart> modelList = new List<ServiceTestChart>();

            try
            {
                // The outer query cross joins per-status counts (A) with one grand total (B) and
                // returns each status's share as a whole percentage. For example, 3 tests in one
                // status out of 8 gives ROUND(3/8*100, 0) = 38. The 'ALL' label in B is never
                // selected; it only supplies the denominator. If nothing matches, A has no groups
                // and the list comes back empty. String.Format gets no arguments here, but it
                // still parses the text, so any { or } added to these statements would be read as
                // a format item.
                string statement = String.Format(@"SELECT A.priority, ROUND(A.cnt / B.cnt * 100,0) As cnt FROM (
SELECT  B.status AS priority, COUNT(status) As cnt FROM APIRUN_SERVICE A 
 INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID 
 WHERE 1 = 1");

                // A null or empty jobId or buildNo leaves that filter out, which widens the counts
                // to all jobs or builds.
                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += @"           AND B.jobid = '" + ToSqlLiteral(jobId) + @"'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += @"           AND B.buildno = '" + ToSqlLiteral(buildNo) + @"'";
                }

                // The same filters must be appended to the total subquery as to the grouped one.
                // Otherwise the percentages would be taken over a different set of rows and would
                // no longer add up to about 100.
                statement += @" AND B.cycle = 1 GROUP BY B.status) A, (SELECT  'ALL' AS priority, COUNT(status) As cnt FROM APIRUN_SERVICE A 
 INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID 
 WHERE 1 = 1";

                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += @"           AND B.jobid = '" + ToSqlLiteral(jobId) + @"'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += @"           AND B.buildno = '" + ToSqlLiteral(buildNo) + @"'";
                }

                statement += @" AND B.cycle = 1) B";

                _logger.LogInformation("GetSvcFunDashboardChartByStatusAsync statement : " + statement);

                // The DataTable is disposed when the using block ends, after all rows have been
                // copied into the models.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow? row in dt.Rows)
                        {
                            ServiceTestChart? model = new ServiceTestChart();

                            model.Priority = row["priority"].ToString();
                            // int.Parse throws if the driver renders the rounded value with a
                            // decimal part or as NULL. The catch below logs that failure and
                            // rethrows it, so the caller gets no partial list.
                            model.PassRate = int.Parse(row["cnt"].ToString());

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetSvcFunDashboardChartByStatusAsync : Ended");
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is logged when one exists; otherwise the
                // outer message and its stack trace are logged. The bare throw keeps the original
                // stack for the caller.
                _logger.LogError("GetSvcFunDashboardChartByStatusAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// service function test 차트(팀별)
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="buildNo"></param>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetSvcFunDashboardChartByTeamAsync(string jobId, string buildNo)
        {
            _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync : Started");

            List<ServiceTestChart> modelList = new List<ServiceTestChart>();

            try
            {
                // Each team's pass rate is the number of tests with status 성공 divided by the
                // number of tests whose status is not 제외, times 100 and rounded. GREATEST(...,1)
                // avoids division by zero. For example, a team with 4 passes, 1 other result and 1
                // excluded gets 4/5*100 = 80. A team whose tests are all excluded gets 0/1 = 0.
                // Rows with a NULL team are grouped and labelled '미배정'. The outer IFNULL turns a
                // NULL result into 0 so int.Parse below gets a number.
                string statement = String.Format(@"SELECT  IFNULL(A.team,'미배정') AS priority, IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + TestStatus.성공.ToString() + @"' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN B.status <> '" + TestStatus.제외.ToString() + @"' THEN 1 ELSE 0 END),1)*100,0),0) As passrate FROM APIRUN_SERVICE A 
 INNER JOIN APIRUN_SERVICE_TEST B on A.SERVICE_ID = B.SERVICE_ID 
 WHERE 1 = 1 AND B.cycle = 1");

                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += @"           AND B.jobid = '" + ToSqlLiteral(jobId) + @"'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += @"           AND B.buildno = '" + ToSqlLiteral(buildNo) + @"'";
                }

                statement += @" GROUP BY A.team";

                _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow? row in dt.Rows)
                        {
                            ServiceTestChart? model = new ServiceTestChart();

                            model.Priority = row["priority"].ToString();
                            // The passrate column is copied into PassRate, and the team label goes
                            // into Priority, so the same ServiceTestChart DTO serves both charts.
                            model.PassRate = int.Parse(row["passrate"].ToString());

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcFunDashboardChartByTeamAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// scenario test history summary(테스트유형, 수행차수별)
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="cycle"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        async Task<List<ScenarioTestHistorySummary>> IDashboardRepository.GetScenarioTestHistorySummaryAsync(string testType, string cycle, string day)
        {
            _logger.LogInformation("GetScenarioTestHistorySummaryAsync : Started");

            try
            {
                List<ScenarioTestHistorySummary> modelList = new List<ScenarioTestHistorySummary>();

                // On a hit, the cached list instance itself is returned, so every caller within
                // the expiry window shares one object. A caller that changes it changes what the
                // others see. The key combines the method name with testType, cycle and day, so
                // each argument combination is cached separately.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetScenarioTestHistorySummaryAsync", testType, cycle, day), out modelList);

                if (!isExist)
                {
                    // TryGetValue sets modelList to null on a miss, so a new list is needed before
                    // rows are added.
                    modelList = new List<ScenarioTestHistorySummary>();

                    // The first branch returns one row per TYPE and date. The UNION ALL branch
                    // sums over all types for each date and labels the result '합계'. Rates divide
                    // by TOTAL minus EXCLUDE, with a floor of 1. For example, total 10, excluded
                    // 2, pass 5 and fail 1 give an executed rate of 6/8*100 = 75 and a pass rate
                    // of 5/8*100 rounded to 63. The window is EXEC_DATE after NOW() minus day
                    // days: day "7" covers the last week, and a non-numeric day becomes 0, which
                    // keeps only rows dated after the current moment. Both branches repeat the
                    // same filters so the totals cover the same rows.
                    string statement = String.Format(@"SELECT
    *
FROM
    (SELECT 
        TYPE,
            TEST_TYPE,
            CYCLE,
            LEFT(EXEC_DATE, 10) AS EXEC_DATE,
            SUM(TOTAL) AS TOTAL,
            SUM(NORUN) AS NORUN,
            SUM(EXCLUDE) AS EXCLUDE,
            SUM(PASS) AS PASS,
            SUM(FAIL) AS FAIL,
            SUM(EXECUTED) AS EXECUTED,
            ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE,
            ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE
    FROM APIRUN_SCENARIO_TEST_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    AND TEST_TYPE = '" + ToSqlLiteral(testType) + @"'
    AND CYCLE = " + ToSqlNumber(cycle) + @"
    GROUP BY TYPE , TEST_TYPE , CYCLE , EXEC_DATE 
    UNION ALL SELECT 
    '합계',
        TEST_TYPE,
        CYCLE,
        LEFT(EXEC_DATE, 10) AS EXEC_DATE,
        SUM(TOTAL) AS TOTAL,
        SUM(NORUN) AS NORUN,
        SUM(EXCLUDE) AS EXCLUDE,
        SUM(PASS) AS PASS,
        SUM(FAIL) AS FAIL,
        SUM(EXECUTED) AS EXECUTED,
        ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE,
        ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE
    FROM APIRUN_SCENARIO_TEST_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    AND TEST_TYPE = '" + ToSqlLiteral(testType) + @"'
    AND CYCLE = " + ToSqlNumber(cycle) + @"
    GROUP BY EXEC_DATE) A
ORDER BY A.TYPE , A.EXEC_DATE");

                    _logger.LogInformation("GetScenarioTestHistorySummaryAsync statement : " + statement);

                    using (var dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow? row in dt.Rows)
                            {
                                ScenarioTestHistorySummary? model = new ScenarioTestHistorySummary();

                                model.Type = row["TYPE"].ToString(); 
                                model.TestType = row["TEST_TYPE"].ToString(); 
                                model.Cycle = row["CYCLE"].ToString(); 
                                model.ExecDate = row["EXEC_DATE"].ToString(); 
                                // Each SUM and ROUND column must come back as whole-number text
                                // for int.Parse. A NULL sum or a fractional rendering would throw
                                // and go to the catch block.
                                model.Total = int.Parse(row["TOTAL"].ToString());
                                model.NoRun = int.Parse(row["NORUN"].ToString());
                                model.Exclude = int.Parse(row["EXCLUDE"].ToString());
                                model.Pass = int.Parse(row["PASS"].ToString());
                                model.Fail = int.Parse(row["FAIL"].ToString());
                                model.Executed = int.Parse(row["EXECUTED"].ToString());
                                model.Executed_Rate = int.Parse(row["EXECUTED_RATE"].ToString());
                                model.Pass_Rate = int.Parse(row["PASS_RATE"].ToString());

                                modelList.Add(model);
                            }
                        }
                    }

                    // The entry lives for at most 30 seconds. With equal sliding and absolute
                    // windows, the sliding window never shortens it below that. Size 1024 is
                    // charged against the cache's SizeLimit when one is configured; a sized cache
                    // rejects entries that carry no size.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    // Save data in cache.
                    _memoryCache.Set(CacheKey("GetScenarioTestHistorySummaryAsync", testType, cycle, day), modelList, cacheEntryOptions);

                    _logger.LogInformation("GetScenarioTestHistorySummaryAsync : Ended");
                }

                // The returned list is either the cached instance or the one just built and
                // stored. The Ended log line is written only on a cache miss.
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestHistorySummaryAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }

        /// <summary>
        /// service test history summary(유형, 수행일자별)
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        async Task<List<ServiceTestHistorySummary>> IDashboardRepository.GetServiceTestHistorySummaryAsync(string day)
        {
            _logger.LogInformation("GetServiceTestHistorySummaryAsync : Started");

            try
            {
                List<ServiceTestHistorySummary> modelList = new List<ServiceTestHistorySummary>();

                // The key depends only on day, so every caller asking for the same day span shares
                // one cached list.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetServiceTestHistorySummaryAsync", day), out modelList);

                if (!isExist)
                {
                    modelList = new List<ServiceTestHistorySummary>();

                    // Same layout and rate formulas as the scenario summary, but without test type
                    // or cycle columns or filters. Per-TYPE rows are followed in the union by
                    // '合계'-style totals labelled '합계' for each date, and the set is ordered by
                    // TYPE and then date.
                    string statement = String.Format(@"SELECT
    *
FROM
    (SELECT 
        TYPE,
            LEFT(EXEC_DATE, 10) AS EXEC_DATE,
            SUM(TOTAL) AS TOTAL,
            SUM(NORUN) AS NORUN,
            SUM(EXCLUDE) AS EXCLUDE,
            SUM(PASS) AS PASS,
            SUM(FAIL) AS FAIL,
            SUM(EXECUTED) AS EXECUTED,
            ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE,
            ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE
    FROM APIRUN_SERVICE_TEST_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    GROUP BY TYPE , EXEC_DATE 
    UNION ALL SELECT 
    '합계',
        LEFT(EXEC_DATE, 10) AS EXEC_DATE,
        SUM(TOTAL) AS TOTAL,
        SUM(NORUN) AS NORUN,
        SUM(EXCLUDE) AS EXCLUDE,
        SUM(PASS) AS PASS,
        SUM(FAIL) AS FAIL,
        SUM(EXECUTED) AS EXECUTED,
        ROUND((SUM(PASS) + SUM(FAIL)) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS EXECUTED_RATE,
        ROUND(SUM(PASS) / GREATEST(SUM(TOTAL) - SUM(EXCLUDE), 1) * 100, 0) AS PASS_RATE
    FROM APIRUN_SERVICE_TEST_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    GROUP BY EXEC_DATE) A
ORDER BY A.TYPE , A.EXEC_DATE");

                    _logger.LogInformation("GetServiceTestHistorySummaryAsync statement : " + statement);

                    // The DataTable is read only on a cache miss; a hit skips the query entirely.
                    using (var dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow? row in dt.Rows)
                            {
                                ServiceTestHistorySummary? model = new ServiceTestHistorySummary();

                                model.Type = row["TYPE"].ToString();
                                model.ExecDate = row["EXEC_DATE"].ToString();
                                model.Total = int.Parse(row["TOTAL"].ToString());
                                model.NoRun = int.Parse(row["NORUN"].ToString());
                                model.Exclude = int.Parse(row["EXCLUDE"].ToString());
                                model.Pass = int.Parse(row["PASS"].ToString());
                                model.Fail = int.Parse(row["FAIL"].ToString());
                                model.Executed = int.Parse(row["EXECUTED"].ToString());
                                model.Executed_Rate = int.Parse(row["EXECUTED_RATE"].ToString());
                                model.Pass_Rate = int.Parse(row["PASS_RATE"].ToString());

                                modelList.Add(model);
                            }
                        }
                    }
                }

                // Unlike the scenario summary, the entry is written again on every call, cache
                // hits included. Each call therefore replaces the entry and restarts its 30-second
                // absolute window. It drops out early if it is not read within 3 seconds.
                var cacheEntryOptions = new MemoryCacheEntryOptions()
                    .SetSize(1024)
                    .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                // Save data in cache.
                _memoryCache.Set(CacheKey("GetServiceTestHistorySummaryAsync", day), modelList, cacheEntryOptions);

                _logger.LogInformation("GetServiceTestHistorySummaryAsync : Ended");

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetServiceTestHistorySummaryAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }
        }

        /// <summary>
        /// defect history summary(문제유형, 테스트유형, 수행차수별)
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public async Task<List<TuningHistorySummary>> GetDefectHistorySummaryAsync(string day)
        {
            _logger.LogInformation("GetDefectHistorySummaryAsync : Started");

            List<TuningHistorySummary> modelList = new List<TuningHistorySummary>();

            try
            {
                // The fixed rate counts both fixed and closed defects over the total; the closed
                // rate counts closed defects only. Both use a divisor with a floor of 1. For
                // example, total 20, fixed 5 and closed 10 give 15/20*100 = 75 and 10/20*100 = 50.
                // Rows are grouped by TYPE, TEST_TYPE and CYCLE. The '합계' branch sums each date
                // across all of them, so its TEST_TYPE and CYCLE values come from the grouped rows
                // and are not a grouping key. This method has no caching, so every call queries
                // the database.
                string statement = String.Format(@"SELECT
    *
FROM
    (SELECT 
        TYPE,
            TEST_TYPE,
            CYCLE,
            LEFT(EXEC_DATE, 10) AS EXEC_DATE,
            SUM(TOTAL) AS TOTAL,
            SUM(NEW) AS NEW,
            SUM(REOPEN) AS REOPEN,
            SUM(OPEN) AS OPEN,
            SUM(IN_PROGRESS) AS IN_PROGRESS,
            SUM(FIXED) AS FIXED,
            SUM(CLOSED) AS CLOSED,
            ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,
            ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE
    FROM APIRUN_DEFECT_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    GROUP BY TYPE , TEST_TYPE , CYCLE , EXEC_DATE 
    UNION ALL SELECT 
    '합계',
        TEST_TYPE,
        CYCLE,
        LEFT(EXEC_DATE, 10) AS EXEC_DATE,
        SUM(TOTAL) AS TOTAL,
        SUM(NEW) AS NEW,
        SUM(REOPEN) AS REOPEN,
        SUM(OPEN) AS OPEN,
        SUM(IN_PROGRESS) AS IN_PROGRESS,
        SUM(FIXED) AS FIXED,
        SUM(CLOSED) AS CLOSED,
        ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,
        ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE
    FROM APIRUN_DEFECT_SUMMARY
    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - " + ToSqlNumber(day) + @" DAY)
    GROUP BY EXEC_DATE) A
ORDER BY A.TYPE , A.EXEC_DATE");

                _logger.LogInformation("GetDefectHistorySummaryAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow? row in dt.Rows)
                        {
                            TuningHistorySummary? model = new TuningHistorySummary();

                            model.Type = row["TYPE"].ToString();
                            model.TestType = row["TEST_TYPE"].ToString();
                            model.Cycle = row["CYCLE"].ToString();
                            model.ExecDate = row["EXEC_DATE"].ToString();
                            model.Total = int.Parse(row["TOTAL"].ToString());
                            model.New = int.Parse(row["NEW"].ToString());
                            model.Reopen = int.Parse(row["REOPEN"].ToString());
                            model.Open = int.Parse(row["OPEN"].ToString());
                            model.In_Progress = int.Parse(row["IN_PROGRESS"].ToString());
                            model.Fixed = int.Parse(row["FIXED"].ToString());
                            model.Closed = int.Parse(row["CLOSED"].ToString());
                            // FIXED_RATE and CLOSED_RATE are already whole percentages from
                            // ROUND(...,0). They are parsed as-is, not recomputed from the counts.
                            model.FixedRate = int.Parse(row["FIXED_RATE"].ToString());
                            model.Closed = int.Parse(row["CLOSED"].ToString());
                            model.ClosedRate = int.Parse(row["CLOSED_RATE"].ToString());

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetDefectHistorySummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDefectHistorySummaryAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }

            return modelList;

        }

        /// <summary>
        /// 지연 결함 리스트
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="cycle"></param>
        /// <returns></returns>
        public async Task<List<TuningList>> GetOverDuedListAsync(string testType, string cycle)
        {
            _logger.LogInformation("GetOverDuedListAsync : Started");

            List<TuningList> modelList = new List<TuningList>();

            string statement = string.Empty;

            try
            {
                // Only the exact string "서비스테스트" selects the service query, and that query ignores
                // cycle. Any other testType, including null, uses the scenario query filtered by
                // cycle.
                if (testType == "서비스테스트")
                {
                    // Service tuning items are reached through the service test row. Here '조치중' is
                    // checked on the test's status (B), and the tuning row is C. overdued is the
                    // number of whole days from the planned end date to today; the date formatting
                    // drops any time part. For example, a planned end two days ago gives 2 and is
                    // kept, while one due today gives 0 and is left out.
                    statement = String.Format(@"SELECT C.TUNING_ID As id,A.type As type,A.biztype As biztype,A.bizdetail As ts_description,A.svcid As testcase,A.svcname As tc_description,C.severity As severity,C.testtype As testtype,B.cycle As cycle,C.deftype As deftype,C.status As status,C.reviewer As reviewer,LEFT(C.reviewdate,10) As reviewdate ,LEFT(C.plannedenddate,10) As plannedenddate ,DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(C.plannedenddate)), '%Y-%m-%d')) AS overdued,C.team As team,C.responsible As responsible,C.description As description,C.SERVICE_TEST_ID AS test_id FROM APIRUN_SERVICE A 
 INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID
 INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID 
 WHERE C.tuntype = 'Y' AND DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(C.plannedenddate)), '%Y-%m-%d')) > 0 AND B.status = '조치중'");
                }
                else
                {
                    // In the scenario query the tuning row is B, so '조치중' is checked on the tuning
                    // status itself and cycle is taken from the scenario test. Both queries use
                    // the same column aliases, so one mapping loop reads either result.
                    statement = String.Format(@"SELECT B.TUNING_ID As id,A.type As type,A.biztype As biztype,A.ts_description As ts_description,A.testcase As testcase,A.description As tc_description,B.severity As severity,B.testtype As testtype,A.cycle As cycle,B.deftype As deftype,B.status As status,B.reviewer As reviewer,LEFT(B.reviewdate,10) As reviewdate ,LEFT(B.plannedenddate,10) As plannedenddate ,DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(B.plannedenddate)), '%Y-%m-%d')) AS overdued,B.team As team,B.responsible As responsible,B.description As description,B.SCENARIO_TEST_ID AS test_id FROM APIRUN_SCENARIO_TEST A 
 INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID 
 WHERE B.tuntype = 'Y' AND DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(B.plannedenddate)), '%Y-%m-%d')) > 0 AND B.status = '조치중' AND A.cycle = " + ToSqlNumber(cycle));
                }

                _logger.LogInformation("GetOverDuedListAsync statement : " + statement);

                // If no item matches, the DataTable has no rows and an empty list is returned, not
                // null.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow? row in dt.Rows)
                        {
                            TuningList? model = new TuningList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.Ts_Description = row["ts_description"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Tc_Description = row["tc_description"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"]?.ToString();
                            model.DefectType = row["deftype"].ToString();
                            model.Status = row["status"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.PlannedEndDate = row["plannedenddate"].ToString();
                            model.Team = row["team"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Description = row["description"].ToString();
                            model.Test_Id = row["test_id"].ToString();
                            // OverDued is kept as the day-count text the database returned; it is
                            // not parsed to a number.
                            model.OverDued = row["overdued"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetOverDuedListAsync : Ended");
            }
            catch (Exception ex)
            {
                // The statement variable is declared outside try but is not written to this log.
                // Only the exception text is recorded before rethrowing.
                _logger.LogError("GetOverDuedListAsync Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                throw;
            }

            return modelList;
        }
    }
}
