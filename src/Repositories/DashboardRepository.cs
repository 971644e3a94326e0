/*
 * Reads dashboard figures for API service tests and performance data from a MySQL database and
 * turns each result row into a DTO list. Every query method builds a SQL string, passes
 * caller-supplied text through EscapeSqlValue, logs the statement, awaits _dbContext.Dt for a
 * DataTable and copies the columns into model properties, mostly as strings. The two methods that
 * band response times first read the RESPONSE_TIME warning and critical limits from
 * _systemRepository and write them into the SQL as numbers. A query that returns no rows yields an
 * empty list. A failure inside a method's try block is logged and rethrown.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using Backend.Models.SystemDTO;
using Microsoft.Extensions.Caching.Memory;
using System.Collections.Generic;
using System.Data;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        private readonly ILogger<DashboardRepository> _logger;
        /// <summary>
        /// Every method sends its finished SQL text to Dt and reads the columns of the DataTable it
        /// returns.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Supplies the alert settings from which the performance methods take the RESPONSE_TIME
        /// warning and critical limits.
        /// </summary>
        private readonly ISystemRepository _systemRepository;
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        /// Read only by CacheKey, which puts the current request's projectName item into each key.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// All dependencies come in through the constructor and are kept for the repository's
        /// lifetime.
        /// </summary>
        public DashboardRepository(ILogger<DashboardRepository> logger, IMySqldbConnect dbContext, IMemoryCache memoryCache, ISystemRepository systemRepository, IHttpContextAccessor httpContextAccessor)
        {
            this._logger = logger;
            this._dbContext = dbContext;
            this._memoryCache = memoryCache;
            this._systemRepository = systemRepository;
            this._httpContextAccessor = httpContextAccessor;
        }

        // The memory cache is shared by every project: a key names the project and the query values.
        private string CacheKey(string name, params object[] args) =>
            string.Join("_", new object[] { name, _httpContextAccessor.HttpContext?.Items["projectName"] }.Concat(args));

        /// <summary>
        /// Doubles every backslash and every single quote so the value can sit inside a quoted SQL
        /// literal; a'b\c becomes a''b\\c. A null input returns null, which concatenation and
        /// interpolation write as nothing, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Explicit interface implementation, so it can be called only through
        /// IDashboardRepository. Returns one row per service priority with the pass rate of its
        /// cycle-1 test results. Services with no priority are grouped under '미배정', and because of
        /// the inner join a priority with no test rows does not appear at all.
        /// </summary>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetSvcFunDashboardChartByPriorityAsync(string jobId, string buildNo)
        {
            _logger.LogInformation($"GetSvcFunDashboardChartByPriorityAsync : Started");

            List<ServiceTestChart> modelList = new List<ServiceTestChart>();

            try
            {
                // The pass rate is the count of rows whose status equals the name of
                // Util.TestStatus.성공, divided by the count of non-null statuses, times 100,
                // rounded to a whole number: 7 of 9 gives 77.78, returned as 78. GREATEST(...,1)
                // keeps the divisor at least 1, so a group with only null statuses gives 0 instead
                // of dividing by zero. WHERE 1 = 1 lets every optional filter below start with
                // AND.
                string statement = "SELECT" +
                                   "  IFNULL(A.priority,'미배정') AS priority" +
                                   ", IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN B.status IS NOT NULL THEN 1 ELSE 0 END),1)*100,0),0) As passrate" +
                                   " FROM APIRUN_SERVICE A " +
                                   " INNER JOIN APIRUN_SERVICE_TEST B on A.SERVICE_ID = B.SERVICE_ID " +
                                   " WHERE 1 = 1" +
                                   " AND B.cycle = 1";

                // A null or empty filter is left out, so omitting both jobId and buildNo
                // aggregates every cycle-1 test row.
                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += "           AND B.jobid = '" + EscapeSqlValue(jobId) + "'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += "           AND B.buildno = '" + EscapeSqlValue(buildNo) + "'";
                }

                statement += " GROUP BY A.priority";

                _logger.LogInformation("GetSvcFunDashboardChartByPriorityAsync statement : {statement}", statement);

                // The table is disposed when the block ends, after each row has been copied into a
                // new model.
                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestChart model = new ServiceTestChart();

                            model.Priority = row["priority"].ToString();
                            // int.Parse depends on the SQL rounding to zero decimals; text it
                            // cannot parse would throw and reach the catch below.
                            model.PassRate = int.Parse(row["passrate"].ToString());

                            modelList.Add(model);
                        }
                    }
                }


                _logger.LogInformation($"GetSvcFunDashboardChartByPriorityAsync : Ended");
            }
            catch (Exception ex)
            {
                // The ?? binds looser than +, so the inner exception's message is logged alone
                // when there is one, and the outer message plus stack trace only when there is
                // none.
                _logger.LogError("GetSvcFunDashboardChartByPriorityAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                // A bare throw rethrows the same exception with its stack intact, so callers see
                // the failure after it has been logged.
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the services of one priority in each response-time band for cycle-1 tests and
        /// returns each band label with its count, both as text, slowest band first.
        /// </summary>
        async Task<List<ServicePerfDashboardChart>> IDashboardRepository.GetSvcPerfDashboardChartPriorityAsync(string jobId, string buildNo, string priority)
        {
            _logger.LogInformation($"GetSvcPerfDashboardChartAsync : Started");
            List<ServicePerfDashboardChart> modelList = new List<ServicePerfDashboardChart>();

            // If several settings are named RESPONSE_TIME, the last one wins. If none is, both
            // limits stay 0. These int.Parse calls run before the try, so a non-numeric setting
            // throws without being logged here.
            List<AlertSetting> alertList = await _systemRepository.GetAlertSettingAsync(false);
            int rtWarning = 0;
            int rtCritical = 0;

            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                // The inner query averages each service's avgtime into one rounded value and
                // assigns it a fixed label. With a warning limit of 3000 and a critical limit of
                // 8000, 9000 becomes '8', 5000 and both limits themselves become '3-8', 2500
                // becomes '3', and 0 becomes '0'. Values that match no branch, such as negatives,
                // get a null label. With both limits at 0, every positive average falls into '8'.
                // The labels stay the same whatever the limits are.
                string statement = $"SELECT" +
                                   $"  perf.RT AS RT" +
                                   $", COUNT(*) AS count" +
                                   $" FROM " +
                                   $"    (" +
                                   $"    SELECT " +
                                   $"        a.priority AS priority" +
                                   $"    , a.svcid AS svcid " +
                                   $"    , c.jobid AS jobid " +
                                   $"    , c.buildno AS buildno " +
                                   $"    , CASE WHEN ROUND(AVG(b.avgtime), 0) > {rtCritical.ToString()} THEN '8' " +
                                   $"      WHEN ROUND(AVG(b.avgtime), 0) >= {rtWarning.ToString()} AND ROUND(AVG(b.avgtime), 0) <={rtCritical.ToString()} THEN '3-8' " +
                                   $"      WHEN ROUND(AVG(b.avgtime), 0) > 0 AND ROUND(AVG(b.avgtime), 0) < {rtWarning.ToString()} THEN '3' " +
                                   $"      WHEN ROUND(AVG(b.avgtime), 0) = 0 THEN '0' END " +
                                   $"    AS RT " +
                                   $"    FROM APIRUN_SERVICE a " +
                                   $"    INNER JOIN APIRUN_PERF_DATA b ON a.svcid = b.svcid " +
                                   $"    INNER JOIN APIRUN_SERVICE_TEST c ON a.SERVICE_ID = c.SERVICE_ID " +
                                   $"    WHERE c.cycle = 1" +
                                   $"    GROUP BY priority, svcid" +
                                   $"    ) perf " +
                                   $"    WHERE perf.priority = '{EscapeSqlValue(priority)}'";

                // These filters go in the outer WHERE, so they test the jobid and buildno values
                // carried out of the inner per-service grouping, not each joined row.
                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += "           AND perf.jobid = '" + EscapeSqlValue(jobId) + "'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += "           AND perf.buildno = '" + EscapeSqlValue(buildNo) + "'";
                }

                // The labels sort as text, so descending order gives '8', '3-8', '3', then '0'.
                statement += "    GROUP BY perf.RT" +
                             "    ORDER BY perf.RT desc";


                _logger.LogInformation("GetSvcPerfDashboardChartAsync statement : {statement}", statement);

                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServicePerfDashboardChart model = new ServicePerfDashboardChart();

                            // Both values are kept as the text the database returns, with no
                            // parsing.
                            model.ResponseTime = row["RT"].ToString();
                            model.Count = row["count"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcPerfDashboardChartAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            _logger.LogInformation($"GetSvcPerfDashboardChartAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Builds one summary row per type and biztype pair. Each row holds service counts per
        /// response-time band for each of the three priority literals, plus subtotal and grand
        /// total rows.
        /// </summary>
        async Task<List<ServicePerfDashBoardSummary>> IDashboardRepository.GetSvcPerfDashBoardSummaryAsync(string jobId, string buildNo)
        {
            _logger.LogInformation($"GetSvcPerfDashBoardSummaryAsync : Started");
            List<ServicePerfDashBoardSummary> modelList = new List<ServicePerfDashBoardSummary>();

            // Same threshold lookup as the priority chart: the last RESPONSE_TIME setting wins,
            // both limits stay 0 when none exists, and a parse failure throws before the try.
            List<AlertSetting> alertList = await _systemRepository.GetAlertSettingAsync(false);
            int rtWarning = 0;
            int rtCritical = 0;

            if (alertList.Count > 0)
            {
                foreach (AlertSetting alert in alertList)
                {
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            try
            {
                // '상', '중' and '하' fill the MCP, CP and ETC column sets. Each set has a total, a
                // count above critical, a count between warning and critical inclusive, a count
                // above 0 and below warning, a count of exactly 0, and a ratio. The ratio is the
                // below-warning count over that priority's total, rounded: 4 of 5 gives 80.
                // GREATEST keeps an empty priority at 0. A service whose RT fits no band still
                // counts in its totals.
                string statement = $"SELECT" +
                                   $"    COALESCE(perf.type,'합계') AS TYPE" +
                                   $"  , COALESCE(perf.biztype,'소계') AS BIZTYPE" +
                                   $"  , COUNT(perf.svcid) AS TOTAL" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '상' THEN 1 ElSE 0 END),0) AS MCP_TOTAL" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS MCP_8" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS MCP_3_8" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS MCP_3" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS MCP_NORUN" +
                                   $"  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '상' THEN 1 ELSE 0 END),1)*100,0),0) AS MCP_Ratio" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '중' THEN 1 ElSE 0 END),0) AS CP_TOTAL" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS CP_8" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS CP_3_8" +
                                   $"  , IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS CP_3" +
                                   $"  , IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS CP_NORUN" +
                                   $"  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '중' AND " +
                                   $"  perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '중' THEN 1 ELSE 0 END),1)*100,0),0) AS CP_Ratio" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '하' THEN 1 ElSE 0 END),0) AS ETC_TOTAL" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > {rtCritical.ToString()} THEN 1 ElSE 0 END),0) AS ETC_8" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT >= {rtWarning.ToString()} AND perf.RT <= {rtCritical.ToString()}  THEN 1 ElSE 0 END),0) AS ETC_3_8" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > 0 AND perf.RT <{rtWarning.ToString()} THEN 1 ElSE 0 END),0) AS ETC_3" +
                                   $"  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS ETC_NORUN" +
                                   $"  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '하' AND " +
                                   $"  perf.RT > 0 AND perf.RT < {rtWarning.ToString()} THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '하' THEN 1 ELSE 0 END),1)*100,0),0) AS ETC_Ratio" +
                                   $" FROM " +
                                   $" (" +
                                   $"       SELECT " +
                                   $"           a.type AS type" +
                                   $"          ,a.biztype AS biztype" +
                                   $"          ,a.priority AS priority" +
                                   $"          ,a.svcid AS svcid" +
                                   $"          ,ROUND(AVG(b.avgtime),0) AS RT" +
                                   $"          FROM APIRUN_SERVICE a" +
                                   $"          INNER JOIN APIRUN_PERF_DATA b ON a.svcid = b.svcid" +
                                   $"          INNER JOIN APIRUN_SERVICE_TEST c ON a.SERVICE_ID = c.SERVICE_ID " +
                                   $"          WHERE c.cycle = 1";

                // These filters sit inside the inner query, so each service's RT is averaged only
                // over performance rows joined to matching test records.
                if (!String.IsNullOrEmpty(jobId))
                {
                    statement += "           AND c.jobid = '" + EscapeSqlValue(jobId) + "'";
                }

                if (!String.IsNullOrEmpty(buildNo))
                {
                    statement += "           AND c.buildno = '" + EscapeSqlValue(buildNo) + "'";
                }

                // WITH ROLLUP adds a row after each type with a null biztype, shown as '소계', and
                // one final row with both columns null, shown as '합계'. A type or biztype that is
                // already null in the data gets the same label.
                statement += "          GROUP BY a.type, a.priority, a.svcid" +
                             "      ) perf" +
                             "   GROUP BY perf.type, perf.biztype WITH ROLLUP";


                _logger.LogInformation("GetSvcPerfDashBoardSummaryAsync statement : {statement}", statement);

                // The code reads "type" and "biztype" while the aliases are TYPE and BIZTYPE.
                // DataTable column lookup falls back to a case-insensitive match, so these names
                // still resolve.
                DataTable dt = (await _dbContext.Dt(statement));
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ServicePerfDashBoardSummary model = new ServicePerfDashBoardSummary();

                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.Total = row["TOTAL"].ToString();
                        model.McpTotal = row["MCP_TOTAL"].ToString();
                        model.Mcp8 = row["MCP_8"].ToString();
                        model.Mcp38 = row["MCP_3_8"].ToString();
                        model.Mcp3 = row["MCP_3"].ToString();
                        model.McpNoRun = row["MCP_NORUN"].ToString();
                        // The rounded ratio text is parsed and reformatted with two decimals, so
                        // 80 becomes "80.00".
                        model.McpRatio = (float.Parse(row["MCP_Ratio"].ToString())).ToString("F2");
                        model.CpTotal = row["CP_TOTAL"].ToString();
                        model.Cp8 = row["CP_8"].ToString();
                        model.Cp38 = row["CP_3_8"].ToString();
                        model.Cp3 = row["CP_3"].ToString();
                        model.CpNoRun = row["CP_NORUN"].ToString();
                        model.CpRatio = (float.Parse(row["CP_Ratio"].ToString())).ToString("F2");
                        model.EtcTotal = row["ETC_TOTAL"].ToString();
                        model.Etc8 = row["ETC_8"].ToString();
                        model.Etc38 = row["ETC_3_8"].ToString();
                        model.Etc3 = row["ETC_3"].ToString();
                        model.EtcNoRun = row["ETC_NORUN"].ToString();
                        model.EtcRatio = (float.Parse(row["ETC_Ratio"].ToString())).ToString("F2");

                        modelList.Add(model);
                    }
                }

                _logger.LogInformation($"GetSvcPerfDashBoardSummaryAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcPerfDashBoardSummaryAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns one row per day for a service's AT and APM performance records inside a date
        /// window: the average of each timing column and the maximum avgtime, oldest day first.
        /// </summary>
        async Task<List<ServiceTestRTProgress>> IDashboardRepository.GetPerfProgressChartAsync(string svcId, string startDate, string endDate)
        {

            List<ServiceTestRTProgress> modelList = new List<ServiceTestRTProgress>();

            // A missing start defaults to seven days before now and a missing end to now, both
            // written in the yyyy-MM-dd HH:mm:ss layout that the SQL compares against.
            if (String.IsNullOrEmpty(startDate))
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));

            if (String.IsNullOrEmpty(endDate))
            {
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            try
            {
                // BETWEEN includes both bounds. SUBSTR(execdate,1,10) keeps the first ten
                // characters, which for values laid out like the default bounds is the day, so
                // each group covers one day. maxtime is the raw maximum, while the other columns
                // are rounded averages.
                string statement = "SELECT" +
                                   " SUBSTR(execdate,1,10) As execdate," +
                                   " ROUND(AVG(avgtime),0) As avgtime," +
                                   " MAX(avgtime) As maxtime," +
                                   " ROUND(AVG(sqltime),0) As sqltime," +
                                   " ROUND(AVG(fetchtime),0) As fetchtime," +
                                   " ROUND(AVG(exttime),0) As exttime," +
                                   " ROUND(AVG(cputime),0) As cputime " +
                                   $" FROM APIRUN_PERF_DATA WHERE svcid = '{EscapeSqlValue(svcId)}' AND sourcetype IN ('AT', 'APM')" +
                                   $" AND execdate BETWEEN '{EscapeSqlValue(startDate)}' AND '{EscapeSqlValue(endDate)}' GROUP BY SUBSTR(execdate,1,10) ORDER BY execdate";


                _logger.LogInformation("GetPerfProgressChartAsync statement : {statement}", statement);

                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestRTProgress model = new ServiceTestRTProgress();

                            // Every figure is copied as the text the database returns.
                            model.ExecDate = row["execdate"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            model.MaxTime = row["maxtime"].ToString();
                            model.SqlTime = row["sqltime"].ToString();
                            model.FetchTime = row["fetchtime"].ToString();
                            model.ExtTime = row["exttime"].ToString();
                            model.CpuTime = row["cputime"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfProgressChartAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns each distinct avgtime of one service's AT and APM records in the date window,
        /// with its percentile rank from 0 to 100, in ascending time order.
        /// </summary>
        async Task<List<ServiceTestRTPercentile>> IDashboardRepository.GetPerfPercenttileChartAsync(string svcId, string startDate, string endDate)
        {

            List<ServiceTestRTPercentile> modelList = new List<ServiceTestRTPercentile>();

            // Same default window as the progress chart: seven days back to now.
            if (String.IsNullOrEmpty(startDate))
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));

            if (String.IsNullOrEmpty(endDate))
            {
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            try
            {
                // The inner GROUP BY collapses duplicate avgtime values before percent_rank runs,
                // so the rank is computed over distinct times. percent_rank is (rank - 1) / (rows
                // - 1). For five distinct times 100 to 500 the results are 0, 25, 50, 75 and 100,
                // and a single time gets 0.
                string statement = "SELECT R.svcid AS svcid, R.avgtime AS avgtime, R.pctavgtime AS percentile " +
                                    " FROM" +
                                    $" ( SELECT" +
                                    $" APIRUN_PERF_DATA.svcid AS svcid," +
                                    $" APIRUN_PERF_DATA.avgtime AS avgtime," +
                                    $" round((percent_rank() OVER (PARTITION BY APIRUN_PERF_DATA.svcid" +
                                    $" ORDER BY APIRUN_PERF_DATA.avgtime ) * 100),0) AS pctavgtime" +
                                    $" FROM APIRUN_PERF_DATA WHERE svcid = '{EscapeSqlValue(svcId)}' AND sourcetype IN ('AT', 'APM')" +
                                    $" AND execdate BETWEEN '{EscapeSqlValue(startDate)}' AND '{EscapeSqlValue(endDate)}' GROUP BY svcid, avgtime ) R" +
                                    $" ORDER BY R.avgtime asc";


                _logger.LogInformation("GetPerfPercenttileChartAsync statement : {statement}", statement);

                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestRTPercentile model = new ServiceTestRTPercentile();

                            // Only the time and its percentile go into the model; the selected
                            // svcid is not copied.
                            model.AvgTime = row["avgtime"].ToString();
                            model.Percentile = row["percentile"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfPercenttileChartAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts one service's AT and APM records in the date window by one-second avgtime bands,
        /// returning each band label with its count.
        /// </summary>
        async Task<List<ServiceTestRTHistogram>> IDashboardRepository.GetPerfHistogramChartAsync(string svcId, string startDate, string endDate)
        {
            List<ServiceTestRTHistogram> modelList = new List<ServiceTestRTHistogram>();

            // Same default window as the other per-service charts: seven days back to now.
            if (String.IsNullOrEmpty(startDate))
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));

            if (String.IsNullOrEmpty(endDate))
            {
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }

            try
            {
                // BETWEEN includes both ends, and CASE takes the first match, so a value on a
                // boundary goes to the higher band listed first. 7000 and 8000 land in '7초구간',
                // while 8001 lands in '8초이상'. A null avgtime gets a null label; it forms its own
                // group, and its count is 0 because COUNT skips nulls. Labels sort as text, so
                // '0초구간' comes first and '8초이상' comes last.
                string statement = $"SELECT " +
                                   $"        RT.avgtime AS avgtime" +
                                   $"      , COUNT(RT.avgtime) AS avgcnt" +
                                   $"    FROM" +
                                   $"       (SELECT " +
                                   $"            A.svcid AS svcid" +
                                   $"           , (CASE " +
                                   $"                    WHEN (A.avgtime > 8000) THEN '8초이상'" +
                                   $"                   WHEN (A.avgtime BETWEEN 7000 AND 8000) THEN '7초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 6000 AND 7000) THEN '6초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 5000 AND 6000) THEN '5초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 4000 AND 5000) THEN '4초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 3000 AND 4000) THEN '3초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 2000 AND 3000) THEN '2초구간'" +
                                   $"                   WHEN (A.avgtime BETWEEN 1000 AND 2000) THEN '1초구간'" +
                                   $"                   WHEN (A.avgtime < 1000) THEN '0초구간'" +
                                   $"               END) AS avgtime" +
                                   $"       FROM APIRUN_PERF_DATA A" +
                                   $"       WHERE A.svcid = '{EscapeSqlValue(svcId)}'" +
                                   $"       AND A.sourcetype IN ('AT', 'APM')" +
                                   $"       AND A.execdate BETWEEN '{EscapeSqlValue(startDate)}' AND '{EscapeSqlValue(endDate)}') RT" +
                                   $"       GROUP BY RT.avgtime" +
                                   $"       ORDER BY RT.avgtime";

                _logger.LogInformation($"GetPerfHistogramChartAsync statement : {statement}");

                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestRTHistogram model = new ServiceTestRTHistogram();

                            // The label and count are copied as text.
                            model.AvgTime = row["avgtime"].ToString();
                            model.GradeCount = row["avgcnt"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfHistogramChartAsync Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Lists the service tests that still need attention: rows whose status is neither the 미수행
        /// nor the 성공 name, optionally limited to one developer and ordered by service id.
        /// </summary>
        async Task<List<ServiceTestTodoList>> IDashboardRepository.GetItemListAsync(string tester, string criteria)
        {
            _logger.LogInformation($"GetItemListAsync : Started");
            List<ServiceTestTodoList> modelList = new List<ServiceTestTodoList>();

            try
            {
                // A null status also drops out, because NOT IN against null is never true.
                string statement = $"SELECT 'API Test' As testtype" +
                                   $"       ,A.SERVICE_ID As id" +
                                   $"       ,A.type As type" +
                                   $"       ,A.priority As priority" +
                                   $"       ,A.svcid As svcid" +
                                   $"       ,A.svcname As svcname" +
                                   $"       ,B.planneddate As planneddate" +
                                   $"       ,B.status As status " +
                                   $"        FROM APIRUN_SERVICE A " +
                                   $"        INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID " +
                                   $"        WHERE 1 = 1" +
                                   $"        AND B.status NOT IN ('{Util.TestStatus.미수행.ToString()}','{Util.TestStatus.성공.ToString()}')";

                // The tester argument is matched against A.developer; a null or empty tester
                // returns items for everyone.
                if (!String.IsNullOrEmpty(tester))
                {
                    statement += "        AND A.developer = '" + EscapeSqlValue(tester) + "'";
                }

                statement += $"        ORDER BY " +
                             $"  A.SERVICE_ID ASC";

                _logger.LogInformation("GetItemListAsync  statement :" + statement);

                using (DataTable dt = (await _dbContext.Dt(statement)))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestTodoList model = new ServiceTestTodoList();

                            // TestType is always the constant 'API Test' written into the SELECT.
                            model.TestType = row["testtype"].ToString();
                            model.SvcInfo_Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.Priority = row["priority"].ToString();
                            model.SvcId = row["svcid"].ToString();
                            model.SvcName = row["svcname"].ToString();
                            model.PlannedDate = row["planneddate"].ToString();
                            model.Status = row["status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetItemListAsync : Ended");
            }
            catch (Exception ex)
            {
                // Same logging rule as the other methods: the inner message when present,
                // otherwise the message and stack trace, then rethrow.
                _logger.LogError($"GetItemListAsync  Error : " + $"{ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }

            return modelList;
        }
    }
}
