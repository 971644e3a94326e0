/*
 * Builds the dashboard data by composing SQL text, running it through `_dbContext.Dt`, and copying
 * each returned `DataRow` into a DTO list. Text arguments are embedded as quoted literals after
 * passing through `EscapeSqlLiteral`. Numeric ones, the page size and offset, and request totals
 * are interpolated directly. Only the scenario chart is cached, for 30 seconds, in `_memoryCache`.
 * The peak-hour methods run in two steps: they first find the busiest hour of the given day, then
 * run a second query narrowed to that hour or day. Two of them also divide by the total from
 * `RetrieveTotalRequest`. Every method logs a failure with the same inner-exception-or-stack-trace
 * message and rethrows it unchanged.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models.DashboardDTO;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.UserDTO;
using Backend.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using static Backend.Helpers.Util;

namespace Backend.Repositories;
public partial class DashboardRepository : IDashboardRepository
{
    /// <summary>
    /// Doubles each backslash and each single quote so the value can sit inside a single-quoted SQL
    /// literal; for example O'Neil becomes O''Neil and a\b becomes a\\b. Neither replacement
    /// creates characters the other one targets, so their order does not change the result. A null
    /// input yields null; the `!` only silences the nullable warning.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("'", "''")!;
    }

    /// <summary>
    /// Returns per-type scenario test counts and rates for one cycle and test type, followed by a
    /// grand-total row produced by ROLLUP. Results are served from the memory cache when a matching
    /// entry exists.
    /// </summary>
    async Task<List<ScenarioFunDashBoardChart>> IDashboardRepository.GetScenarioFunDashBoardChartAsync(string testType, bool planned, decimal cycle)
    {
        _logger.LogInformation("GetScenarioFunDashBoardChartAsync : Started");
        try
        {
            // The key combines the method name with all three arguments, so each
            // testType/planned/cycle combination is cached separately. On a hit the cached list
            // object itself is returned and no SQL runs.
            bool isExist = _memoryCache.TryGetValue(CacheKey("GetScenarioFunDashBoardChartAsync", testType, planned, cycle), out List<ScenarioFunDashBoardChart>? modelList);

            if (!isExist)
            {
                modelList = new List<ScenarioFunDashBoardChart>();

                // TOTAL counts only rows with a non-null status. PASSRATE is PASS /
                // GREATEST(TOTAL, 1) * 100 rounded to a whole number, so 7 passes out of 9 gives
                // 77.78, which rounds to 78. GREATEST keeps an empty group from dividing by zero:
                // 0 / 1 gives 0. EXECUTED counts the pass and fail statuses together, and
                // EXECUTEDRATE applies the same formula to it. cycle is a decimal and goes in
                // unquoted; testType is escaped and quoted.
                string statement = $"SELECT COALESCE(A.type,'합계') AS TYPE, " +
                                    $"IFNULL(SUM(CASE WHEN A.status IS NOT NULL THEN 1 ELSE 0 END),0) AS TOTAL, " +
                                    $"IFNULL(SUM(CASE WHEN A.status = '{TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS NORUN, " +
                                    $"IFNULL(SUM(CASE WHEN A.status = '{TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0) AS EXCLUDE, " +
                                    $"IFNULL(SUM(CASE WHEN A.status = '{TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS PASS, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '{TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN A.status IS NOT NULL  THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS PASSRATE, " +
                                    $"IFNULL(SUM(CASE WHEN A.status = '{TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS FAIL, " +
                                    $"IFNULL(SUM(CASE WHEN A.status IN ('{TestStatus.성공.ToString()}', '{TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS EXECUTED, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status IN ('{TestStatus.성공.ToString()}','{TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / greatest(IFNULL(SUM(CASE WHEN status IS NOT NULL THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTEDRATE " +
                                    $"  FROM APIRUN_SCENARIO_TEST A " +
                                    $"  WHERE testcase IS NOT NULL " +
                                    $"  AND cycle = {cycle}" +
                                    $"  AND testtype = '{EscapeSqlLiteral(testType)}'";

                // With planned set, only scenarios whose planned date is on or before today's
                // server-local date, formatted yyyy-MM-dd, are counted.
                if (planned)
                {
                    statement = $"{statement} AND planneddate <= '{string.Format("{0:yyyy-MM-dd}", DateTime.Now)}'";
                }

                // WITH ROLLUP appends one extra row whose type is NULL and whose sums cover all
                // groups. The COALESCE in the SELECT relabels that row '합계', so it arrives as the
                // last row of the table.
                statement = $"{statement} GROUP by type WITH ROLLUP";

                _logger.LogInformation($"GetScenarioFunDashBoardChartAsync statement : {statement}");

                // Each row, including the rollup total, becomes one list entry in the order the
                // database returns them.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ScenarioFunDashBoardChart model = new ScenarioFunDashBoardChart();

                        model.Type = row["TYPE"].ToString()!;
                        model.Total = row["TOTAL"].ToString()!;
                        model.NoRun = row["NORUN"].ToString();
                        model.Exclude = row["EXCLUDE"].ToString();
                        model.Pass = row["PASS"].ToString()!.ToString();
                        // The rate comes back already rounded to a whole number; parsing it as a
                        // float and formatting with F2 turns 78 into "78.00". float.Parse follows
                        // the current culture's number format.
                        model.PassRate = float.Parse(row["PASSRATE"].ToString()!).ToString("F2");
                        model.Fail = row["FAIL"].ToString()!;
                        model.Executed = row["EXECUTED"].ToString()!;
                        model.ExecutedRate = float.Parse(row["EXECUTEDRATE"].ToString()!).ToString("F2");

                        modelList.Add(model);
                    }
                }

                // Size 1024 counts against the cache's size limit if one is configured. Because
                // the absolute expiration equals the sliding one, an entry lives at most 30
                // seconds from insertion, however often it is read.
                var cacheEntryOptions = new MemoryCacheEntryOptions().SetSize(1024)
                                          .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                                          .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                _memoryCache.Set(CacheKey("GetScenarioFunDashBoardChartAsync", testType, planned, cycle), modelList, cacheEntryOptions);
            }

            _logger.LogInformation("GetScenarioFunDashBoardChartAsync : Ended");
            return modelList;

        }
        catch (Exception ex)
        {
            // Logs only the inner exception's message when there is one, otherwise the outer
            // message plus its stack trace. The bare throw then rethrows the original exception
            // with its stack intact.
            _logger.LogError("GetScenarioFunDashBoardChartAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }
    }

    /// <summary>
    /// Finds the calendar day with the largest summed cnt across APM and AT performance rows,
    /// returned as the first ten characters of CREATED_DATE. Returns an empty string when the table
    /// has no such rows.
    /// </summary>
    public async Task<string> GetPeakDayAsync()
    {
        _logger.LogInformation("GetSvcFunDashBoardSummary : Started");

        var peakDay = string.Empty;

        try
        {
            // SUBSTR(...,1,10) takes the yyyy-MM-dd part of the timestamp text, so all rows from
            // one day fall in one group. LIMIT 1 keeps only the top day; on a tie, the database
            // picks which one.
            string statement = $"SELECT SUBSTR(CREATED_DATE,1,10) As peakday, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM', 'AT') GROUP BY SUBSTR(CREATED_DATE,1,10) ORDER BY SUM(cnt) DESC LIMIT 1";

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // With LIMIT 1 this loop runs at most once.
                        peakDay = row["peakday"].ToString()!;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetPeakDay Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return peakDay;
    }

    /// <summary>
    /// Returns one page of per-service statistics for the busiest hour of the given day. A summary
    /// row for that hour is appended after the page whenever the page is not empty.
    /// </summary>
    async Task<List<StatList>> IDashboardRepository.GetSvcStatDashBoardSummaryAsync(PaginationFilter validFilter, string day)
    {
        _logger.LogInformation("GetSvcStatDashBoardSummaryAsync : Started");

        List<StatList> modelList = new List<StatList>();

        int limit = validFilter.PageSize;
        // PageNumber is 1-based: page 3 with PageSize 10 gives offset 20, so rows 21 to 30 are
        // returned, and page 1 gives offset 0.
        int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;

        try
        {
            string peakHour = string.Empty;

            // SUBSTR(execdate,12,2) reads characters 12 and 13, the HH of a "yyyy-MM-dd HH..."
            // timestamp. The LIKE with a trailing % matches every row whose execdate starts with
            // the given day, and the highest hourly total wins.
            string statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(day)}%' GROUP BY SUBSTR(execdate,12,2) ORDER BY SUM(cnt) DESC LIMIT 1";

            _logger.LogInformation($"GetSvcStatDashBoardSummaryAsync Peak Hour statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                foreach (DataRow row in dt.Rows)
                {
                    // If the day has no rows, peakHour stays empty.
                    peakHour = row["hour"].ToString()!;
                }
            }

            // This total is the divisor for every rate column below.
            int _totalRequest = await RetrieveTotalRequest(day, peakHour);

            // The prefix is day, a space, then the peak hour. For hour "14" that gives "day 14%",
            // which matches only that hour. TrimEnd drops the trailing space when peakHour is
            // empty, so the filter falls back to the whole day. rate is the service's share of the
            // total as a whole percent: 250 out of 1000 gives 25. The inner query sorts by count
            // so that LIMIT/OFFSET page through services from busiest to least busy.
            statement = $"SELECT R1.* FROM(SELECT svcid, SUM(cnt) As cnt, " +
                        $" ROUND(SUM(cnt)/{_totalRequest.ToString()}*100,0) As rate, " +
                        $" ROUND(AVG(avgtime),0) As avgtime, " +
                        $" MAX(maxtime) As maxtime, " +
                        $" ROUND(AVG(sqlnum),0) As sqlnum, " +
                        $" ROUND(AVG(sqltime),0) As sqltime, " +
                        $" ROUND(AVG(fetchtime),0) As fetchtime, " +
                        $" ROUND(AVG(exttime),0) As exttime, " +
                        $" ROUND(AVG(cputime),0) As cputime " +
                        $" FROM APIRUN_PERF_DATA " +
                        $" WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral((day + " " + peakHour).TrimEnd())}%' GROUP BY svcid ORDER BY cnt desc) R1 LIMIT {limit.ToString()} OFFSET {offset.ToString()}";

            _logger.LogInformation($"GetSvcStatDashBoardSummaryAsync Peak Data statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        StatList model = new StatList();
                        model.SvcId = row["svcid"].ToString()!;
                        model.Cnt = row["cnt"].ToString()!;
                        model.Ratio = row["rate"].ToString()!;
                        model.AvgTime = row["avgtime"].ToString()!;
                        model.MaxTime = row["maxtime"].ToString()!;
                        model.SqlNum = row["sqlnum"].ToString()!;
                        model.SqlTime = row["sqltime"].ToString()!;
                        model.FetchTime = row["fetchtime"].ToString()!;
                        model.ExtTime = row["exttime"].ToString()!;
                        model.CpuTime = row["cputime"].ToString()!;

                        modelList.Add(model);
                    }

                    // The summary is labelled '합계' and covers every service in the peak hour, not
                    // only those on the current page. Its averages are taken over all raw rows
                    // rather than over the per-service averages, and maxtime is the overall
                    // maximum.
                    statement = $"SELECT '합계' As svcid, SUM(cnt) As cnt, " +
                        $" ROUND(SUM(cnt)/{_totalRequest.ToString()}*100,0) As rate, " +
                        $" ROUND(AVG(avgtime),0) As avgtime, " +
                        $" MAX(maxtime) As maxtime, " +
                        $" ROUND(AVG(sqlnum),0) As sqlnum, " +
                        $" ROUND(AVG(sqltime),0) As sqltime, " +
                        $" ROUND(AVG(fetchtime),0) As fetchtime, " +
                        $" ROUND(AVG(exttime),0) As exttime, " +
                        $" ROUND(AVG(cputime),0) As cputime " +
                        $" FROM APIRUN_PERF_DATA " +
                        $" WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral((day + " " + peakHour).TrimEnd())}%'";

                    _logger.LogInformation($"GetSvcStatDashBoardSummaryAsync Peak Data Summary statement : {statement}");

                    // Appended last, so the total row always follows the page rows.
                    using (DataTable dt1 = await _dbContext.Dt(statement))
                    {

                        if (dt1.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt1.Rows)
                            {
                                StatList model = new StatList();
                                model.SvcId = row["svcid"].ToString()!;
                                model.Cnt = row["cnt"].ToString()!;
                                model.Ratio = row["rate"].ToString()!;
                                model.AvgTime = row["avgtime"].ToString()!;
                                model.MaxTime = row["maxtime"].ToString()!;
                                model.SqlNum = row["sqlnum"].ToString()!;
                                model.SqlTime = row["sqltime"].ToString()!;
                                model.FetchTime = row["fetchtime"].ToString()!;
                                model.ExtTime = row["exttime"].ToString()!;
                                model.CpuTime = row["cputime"].ToString()!;

                                modelList.Add(model);
                            }
                        }
                    }
                }
            }

            // By now statement holds the summary query when the page had rows, and the page query
            // otherwise.
            _logger.LogInformation($"GetSvcStatDashBoardSummaryAsync statement : {statement}");

        }
        catch (Exception ex)
        {
            _logger.LogError("GetSvcStatDashBoardSummaryAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return modelList;
    }

    /// <summary>
    /// Returns each service's percentage share of requests in the busiest hour of the given day.
    /// The percentage is stored in Cnt, and the list is sorted from largest count down.
    /// </summary>
    async Task<List<ApplicationRatio>> IDashboardRepository.GetSvcStatDashBoardChartWithRatioAsync(string day)
    {
        _logger.LogInformation("GetSvcStatDashBoardChartWithRatioAsync : Started");

        List<ApplicationRatio> modelList = new List<ApplicationRatio>();

        try
        {
            string peakHour = string.Empty;

            string statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(day)}%' GROUP BY SUBSTR(execdate,12,2) ORDER BY SUM(cnt) DESC LIMIT 1";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithRatioAsync Peak Hour statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                foreach (DataRow row in dt.Rows)
                {
                    peakHour = row["hour"].ToString()!;
                }
            }

            // Used as the denominator of rate, as in the paged summary.
            int _totalRequest = await RetrieveTotalRequest(day, peakHour);

            // Same hour-prefix filter as the paged summary, but not paged, so every service in the
            // peak hour is returned.
            statement = $"SELECT a.svcid As svcid, SUM(a.cnt) As count, ROUND(SUM(cnt)/{_totalRequest.ToString()}*100,0) As rate FROM APIRUN_PERF_DATA a WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral((day + " " + peakHour).TrimEnd())}%' GROUP BY a.svcid ORDER BY count DESC";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithRatioAsync Peak Hour Application Ratio statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ApplicationRatio model = new ApplicationRatio();
                        model.SvcId = row["svcid"].ToString()!;
                        // Cnt receives the rounded percentage from the rate column, not the
                        // request count.
                        model.Cnt = int.Parse(row["rate"].ToString()!);

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation($"GetSvcStatDashBoardChartWithRatioAsync ApplicationRate statement : {statement}");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetSvcStatDashBoardChartWithRatioAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return modelList;
    }

    /// <summary>
    /// Returns total request counts per hour for the whole given day. SvcId carries the
    /// two-character hour and Cnt carries the hour's sum.
    /// </summary>
    async Task<List<ApplicationRatio>> IDashboardRepository.GetSvcStatDashBoardChartWithTphAsync(string day)
    {
        _logger.LogInformation("GetSvcStatDashBoardChartWithTphAsync : Started");

        List<ApplicationRatio> modelList = new List<ApplicationRatio>();

        try
        {
            string peakHour = string.Empty;

            string statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(day)}%' GROUP BY SUBSTR(execdate,12,2) ORDER BY SUM(cnt) DESC LIMIT 1";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTphAsync Peak Hour statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                foreach (DataRow row in dt.Rows)
                {
                    peakHour = row["hour"].ToString()!;
                }
            }

            // This query filters only by day and groups by hour with no ORDER BY, so row order is
            // whatever the database returns.
            statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(day)}%' GROUP BY SUBSTR(execdate,12,2)";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTphAsync Peak Hour TPH : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ApplicationRatio model = new ApplicationRatio();
                        // The hour text, for example "09", goes into SvcId so the chart can use it
                        // as the label.
                        model.SvcId = row["hour"].ToString()!;
                        model.Cnt = int.Parse(row["count"].ToString()!);

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTphAsync TPH statement : {statement}");

        }
        catch (Exception ex)
        {
            _logger.LogError("GetSvcStatDashBoardChartWithTphAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return modelList;
    }

    /// <summary>
    /// Returns per-minute request totals within the busiest hour of peakDay. SvcId carries "HH:mm"
    /// and Cnt carries the minute's sum.
    /// </summary>
    async Task<List<ApplicationRatio>> IDashboardRepository.GetSvcStatDashBoardChartWithTpmAsync(string peakDay)
    {
        _logger.LogInformation("GetSvcStatDashBoardChartWithTpmAsync : Started");

        List<ApplicationRatio> modelList = new List<ApplicationRatio>();

        try
        {
            string peakHour = string.Empty;

            string statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(peakDay)}%' GROUP BY SUBSTR(execdate,12,2) ORDER BY SUM(cnt) DESC LIMIT 1";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTpmAsync Peak Hour statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                foreach (DataRow row in dt.Rows)
                {
                    peakHour = row["hour"].ToString()!;
                }
            }

            // SUBSTR(execdate,12,5) reads "HH:mm". The pattern "peakDay HH:%" restricts rows to
            // the peak hour, so at most 60 minute groups are returned.
            statement = $"SELECT SUBSTR(execdate,12,5) As min, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype IN ('APM','AT') AND execdate like '{EscapeSqlLiteral(peakDay)} {EscapeSqlLiteral(peakHour)}:%' GROUP BY SUBSTR(execdate,12,5)";

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTpmAsync Peak Minute TPM : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ApplicationRatio model = new ApplicationRatio();
                        model.SvcId = row["min"].ToString()!;
                        model.Cnt = int.Parse(row["count"].ToString()!);

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation($"GetSvcStatDashBoardChartWithTpmAsync TPM statement : {statement}");

        }
        catch (Exception ex)
        {
            _logger.LogError("GetSvcStatDashBoardChartWithTpmAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return modelList;
    }

    /// <summary>
    /// Builds a to-do list of single-scenario tests that have not passed, choosing them by planned
    /// date relative to the current moment. The testtype column is a constant taken from a
    /// `PerfTestType` member, not read from the tables.
    /// </summary>
    async Task<List<SubTestToDoList>> IDashboardRepository.GetSubTestItemListAsync(string tester, string criteria)
    {
        _logger.LogInformation("To-Do-List GetSubTestItemListAsync : Started");

        string searchcriteria = string.Empty;

        List<SubTestToDoList> modelList = new List<SubTestToDoList>();
        // Any value other than "today", including null, selects planned dates on or after now
        // instead.
        if (criteria == "today") // 오늘이하 인것만 todo-list에 표시 
            searchcriteria = "<=";
        else
            searchcriteria = ">=";

        string statement = string.Empty;


        try
        {
            // The cutoff is the server's local time to the second. status <> 'PASSED' also drops
            // rows whose status is NULL, because a comparison with NULL is never true in SQL.
            // Results are ordered by TEST_ID ascending.
            statement = $"SELECT * FROM(SELECT " +
                $"'{PerfTestType.단위부하.ToString()}' As testtype " +
                $"       ,A.TEST_ID As id " +
                $"       ,A.type As type " +
                $"       ,A.testcase As testcase " +
                $"       ,B.transactionname As transactionname " +
                $"       ,B.cycle As cycle " +
                $"       ,B.planneddate As planneddate " +
                $"       ,B.regressiontype As regressiontype " +
                $"       ,B.status As status " +
                $"       ,B.comment As comment " +
                $"        FROM APIRUN_TEST A " +
                $"        INNER JOIN APIRUN_SINGLE_SCENARIO_TEST B ON A.TEST_ID = B.TEST_ID " +
                $"        WHERE 1=1 " +
                $"        AND B.planneddate {searchcriteria} '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)}'" +
                $"        AND B.status <> 'PASSED'" +
                $"        ORDER BY  A.TEST_ID ASC) sst";

            _logger.LogInformation("To-Do-List GetSubTestItemListAsync  statement :" + statement);

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        SubTestToDoList model = new SubTestToDoList();

                        model.TestType = row["testtype"].ToString()!;
                        model.TestInfo_Id = row["id"].ToString()!;
                        model.Type = row["type"].ToString()!;
                        model.TestCase = row["testcase"].ToString()!;
                        model.TransactionName = row["transactionname"].ToString()!;
                        model.Cycle = row["cycle"].ToString()!;
                        model.PlannedDate = row["planneddate"].ToString()!;
                        model.RegressionType = row["regressiontype"].ToString()!;
                        model.Status = row["status"].ToString()!;

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation("To-Do-List GetSubTestItemListAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("Util To-Do-List GetSubTestItemListAsync  Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

            throw;
        }

        return modelList;
    }

    /// <summary>
    /// Returns one row per single-scenario test in the given cycle whose test has usetype 'Y'. It
    /// carries TPS, response-time and execution figures, with rates computed in SQL.
    /// </summary>
    async Task<List<SstDashBoardSummary>> IDashboardRepository.GetSstDetailsDashBoardSummaryAsync(string cycle)
    {
        _logger.LogInformation("GetSstDetailsDashBoardSummaryAsync : Started");

        List<SstDashBoardSummary> modelList = new List<SstDashBoardSummary>();

        try
        {
            // tpsrate is actual / GREATEST(target, 1) * 100 to two places, so a target of 50 and
            // an actual of 40 give 80.00. Targets below 1 are divided as 1. rtrate divides target
            // by actual, so responding faster than the target scores above 100: target 2 and
            // actual 1.6 give 125.00. The CASE returns 0 when actualrt is 0. executionrate is
            // passed / GREATEST(executed, 1) * 100, so 9 of 12 gives 75.00.
            string statement = $"SELECT " +
                                "        type, " +
                                "        biztype, " +
                                "        testcase, " +
                                "        status, " +
                                "        ROUND(IFNULL(ssttargettps, 0), 2) AS totaltargettps, " +
                                "        ROUND(IFNULL(actualtps, 0), 2) AS totalactualtps, " +
                                "        IFNULL(ROUND(IFNULL(actualtps, 0) / GREATEST(ssttargettps, 1) * 100, 2), 0) AS tpsrate, " +
                                "        IFNULL(ssttargetrt, 0) AS averagetargetrt, " +
                                "        IFNULL(ROUND(actualrt, 2), 0) AS averageactualrt, " +
                                "        IFNULL(ROUND(actual90pctrt, 2), 0) AS averageactual90pct, " +
                                "        CASE WHEN actualrt = 0 then 0 else IFNULL(ROUND(IFNULL(ssttargetrt, 0) / actualrt * 100, 2), 0) end AS rtrate, " +
                                "        IFNULL(executed, 0) AS executed, " +
                                "        IFNULL(passed, 0) AS passed, " +
                                "        IFNULL(failed, 0) AS failed, " +
                                "        IFNULL(ROUND(IFNULL(passed, 0) / GREATEST(executed, 1) * 100, 2), 0) AS executionrate " +
                                "    FROM APIRUN_TEST A " +
                                "    INNER JOIN APIRUN_SINGLE_SCENARIO_TEST B ON A.TEST_ID = B.TEST_ID " +
                                $"    WHERE A.usetype = 'Y' " +
                                $"     AND B.cycle = '{EscapeSqlLiteral(cycle)}'";

            _logger.LogInformation($"GetSstDetailsDashBoardSummaryAsync statement : {statement}");

            using (DataTable dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        SstDashBoardSummary model = new SstDashBoardSummary();


                        // Every column is copied as text, so the numbers keep whatever formatting
                        // the database produced, such as two decimals on the rounded rates.
                        model.Type = row["type"].ToString()!;
                        model.BizType = row["biztype"].ToString()!;
                        model.TestCase = row["testcase"].ToString()!;
                        model.Status = row["status"].ToString()!;
                        model.TotalTargetTps = row["totaltargettps"].ToString()!;
                        model.TotalActualTps = row["totalactualtps"].ToString()!;
                        model.TpsRate = row["tpsrate"].ToString()!;
                        model.AverageTargetRt = row["averagetargetrt"].ToString()!;
                        model.AverageActualRt = row["averageactualrt"].ToString()!;
                        model.AverageActual90Pct = row["averageactual90pct"].ToString()!;
                        model.RtRate = row["rtrate"].ToString()!;
                        model.Executed = row["executed"].ToString()!;
                        model.Passed = row["passed"].ToString()!;
                        model.Failed = row["failed"].ToString()!;
                        model.ExecutionRate = row["executionrate"].ToString()!;

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation("GetSstDetailsDashBoardSummaryAsync : Ended");

        }
        catch (Exception ex)
        {
            _logger.LogError("GetSstDetailsDashBoardSummaryAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
            // Writes a separate "Failed" marker after the error entry, then rethrows.
            _logger.LogInformation("GetSstDetailsDashBoardSummaryAsync : Failed");
            throw;
        }

        return modelList;
    }

}
