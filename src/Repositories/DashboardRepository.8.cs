/*
 * Builds the data behind the dashboard charts: counts of tuning and defect records grouped by
 * severity and by team or responsible person, and percentage figures for service and scenario
 * tests. Each method builds a SQL text from fixed clauses plus caller values passed through
 * EscapeSqlLiteral, runs it with _dbContext.Dt, and maps each DataTable row into a SeverityRatio,
 * TeamStatus or ServiceTestChart. The methods that take parameters first look in _memoryCache and
 * query only on a miss, then store the list for at most 30 seconds. The defect methods and the
 * service-test-by-type method run their query on every call. Every method logs its statement
 * before running it, and on any exception it logs the error and rethrows.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Data;

namespace Backend.Repositories
{
    /// <summary>
    /// Dashboard Repository
    /// </summary>
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// 튜닝 수행 건수 및 심각도 별 통계 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<SeverityRatio>> IDashboardRepository.GetTuningChartWithSeverityAsync(string testType, string cycle)
        {
            // Declared outside the try block so it is in scope for the whole method; it stays
            // empty when the result comes from the cache.
            string statement = string.Empty;
            try
            {
                List<SeverityRatio>? modelList;
                // The same CacheKey label and arguments are used here and in the Set call below,
                // so a later call with equal testType and cycle finds the stored list. When
                // nothing is stored, modelList comes back null and is replaced on the next step.
                bool isExist = _memoryCache.TryGetValue<List<SeverityRatio>>(CacheKey("GetTuningChartWithSeverityAsync", testType, cycle), out modelList);

                // On a hit the cached List instance itself is returned, so every caller inside the
                // expiry window shares one object and must not modify it.
                if (!isExist)
                {
                    modelList = new List<SeverityRatio>();
                    // Only this exact literal selects the service-test tables, joined on
                    // SERVICE_TEST_ID. Any other testType, including null, falls through to the
                    // scenario-test tables joined on SCENARIO_TEST_ID.
                    if (testType == "서비스테스트")
                    {
                        statement = @"SELECT  A.severity AS 'severity', COUNT(0) AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID WHERE A.tuntype = 'Y' AND A.testtype = '" + EscapeSqlLiteral(testType) + "' AND B.cycle = '" + EscapeSqlLiteral(cycle) + "' GROUP BY A.severity";
                    }
                    else
                    {
                        statement = @"SELECT  A.severity AS 'severity', COUNT(0) AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE A.tuntype = 'Y' AND A.testtype = '" + EscapeSqlLiteral(testType) + "' AND B.cycle = '" + EscapeSqlLiteral(cycle) + "' GROUP BY A.severity";

                    }


                    _logger.LogInformation("GetTuningChartWithSeverityAsync statement1 : " + statement);
                    // The using block disposes the DataTable once the rows have been copied into
                    // model objects.
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                SeverityRatio model = new SeverityRatio();
                                model.Severity = row["severity"].ToString();
                                // COUNT(0) always yields a whole number, so int.Parse of its text
                                // succeeds. A parse failure would still be caught below, logged
                                // and rethrown.
                                model.Cnt = int.Parse(row["cnt"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }
                    // An empty list is cached as well, so a query with no rows is not repeated
                    // until the entry expires. The entry is evicted after 3 seconds without a
                    // read, or 30 seconds after it was written, whichever comes first. SetSize
                    // only matters if the cache is configured with a SizeLimit.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    // Without this Set, every call would reach the database; with it, repeated
                    // calls within the expiry window reuse the list built above.
                    _memoryCache.Set(CacheKey("GetTuningChartWithSeverityAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                return modelList;
            }
            catch (Exception ex)
            {
                // '??' binds more loosely than '+', so the stack trace is appended only when there
                // is no inner exception. Otherwise only the inner message is logged. The bare
                // throw rethrows the exception with its original stack to the caller.
                _logger.LogError("GetTuningChartWithSeverityAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// 결함 수행 건수 및 심각도 별 통계 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<SeverityRatio>> IDashboardRepository.GetDefectChartWithSeverityAsync()
        {
            List<SeverityRatio> modelList = new List<SeverityRatio>();
            try
            {
                // Takes no filters and uses no cache, so the query runs on every call. The
                // severity column is aliased 'deftype', and that is the name the row mapping
                // reads.
                string statement = @"SELECT  severity AS 'deftype', COUNT(0) AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y' GROUP BY severity";

                _logger.LogInformation("GetDefectChartWithSeverityAsync statement1 : " + statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            SeverityRatio model = new SeverityRatio();
                            // Reads the 'deftype' alias rather than 'severity'; renaming either
                            // the alias or this index alone would throw on column lookup.
                            model.Severity = row["deftype"].ToString();
                            model.Cnt = int.Parse(row["cnt"].ToString());
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDefectChartWithSeverityAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // On a thrown error the catch rethrows, so this return is reached only on success,
            // with an empty list when the table has no rows.
            return modelList;
        }

        /// <summary>
        /// 튜닝 조치현황 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<TeamStatus>> IDashboardRepository.GetTuningChartWithTeamAsync(string testType, string cycle)
        {
            string statement = string.Empty;
            try
            {
                List<TeamStatus>? modelList;
                bool isExist = _memoryCache.TryGetValue<List<TeamStatus>>(CacheKey("GetTuningChartWithTeamAsync", testType, cycle), out modelList);

                if (!isExist)
                {
                    modelList = new List<TeamStatus>();
                    if (testType == "서비스테스트")
                    {
                        // The CASE labels empty and NULL team values '미배정', but GROUP BY uses the
                        // raw A.team. Empty and NULL therefore form separate groups, and the
                        // result can hold two rows with that same label. The extra INNER JOIN to
                        // APIRUN_SERVICE counts only tuning rows whose service test has a matching
                        // service row.
                        statement = @"SELECT  CASE WHEN A.team = '' THEN '미배정' ELSE IFNULL(A.team,'미배정') END AS 'team', COUNT(0) AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_TEST_ID = B.SERVICE_TEST_ID INNER JOIN APIRUN_SERVICE C ON B.SERVICE_ID = C.SERVICE_ID WHERE A.tuntype = 'Y' AND A.testtype = '" + EscapeSqlLiteral(testType) + "' AND B.cycle = '" + EscapeSqlLiteral(cycle) + "' GROUP BY A.team";
                    }
                    else
                    {
                        statement = @"SELECT  CASE WHEN A.team = '' THEN '미배정' ELSE IFNULL(A.team,'미배정') END AS 'team', COUNT(0) AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE A.tuntype = 'Y' AND A.testtype = '" + EscapeSqlLiteral(testType) + "' AND B.cycle = '" + EscapeSqlLiteral(cycle) + "' GROUP BY A.team";
                    }

                    _logger.LogInformation("GetTuningChartWithTeamAsync statement1 : " + statement);
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                TeamStatus model = new TeamStatus();
                                // The label produced by the CASE expression is stored, so
                                // unassigned rows appear as '미배정' rather than as empty or null.
                                model.Team = row["team"].ToString();
                                model.Cnt = int.Parse(row["cnt"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }

                    // This uses the same 3-second sliding and 30-second absolute expiry as the
                    // severity chart, so both tuning charts refresh on the same schedule.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(3))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetTuningChartWithTeamAsync", testType, cycle), modelList, cacheEntryOptions);
                }

                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningChartWithTeamAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        /// <summary>
        /// 결함 조치현황 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<TeamStatus>> IDashboardRepository.GetDefectChartWithResponsibleAsync()
        {
            List<TeamStatus> modelList = new List<TeamStatus>();
            try
            {
                // Only defects whose TEST_ID matches a row in APIRUN_TEST are counted. Empty and
                // NULL responsible values get the '미배정' label but are grouped separately by the
                // raw column. The result reuses TeamStatus, with the responsible value placed in
                // Team.
                string statement = @"SELECT  CASE WHEN B.responsible = '' THEN '미배정' ELSE IFNULL(B.responsible,'미배정') END AS 'responsible', COUNT(0) AS 'cnt'  FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID WHERE B.tuntype = 'Y'  GROUP BY B.responsible";

                // The log and error messages in this method carry the GetTuningChartWithTeamAsync
                // name, so log searches for this method must use that text.
                _logger.LogInformation("GetTuningChartWithTeamAsync statement : " + statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TeamStatus model = new TeamStatus();
                            model.Team = row["responsible"].ToString();
                            model.Cnt = int.Parse(row["cnt"].ToString());
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningChartWithTeamAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// 서비스테스트 대시보드 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetSvcFunDashboardChartByTypeAsync(string jobId, string buildNo)
        {
            _logger.LogInformation("GetSvcFunDashboardChartByTypeAsync : Started");
            List<ServiceTestChart> modelList = new List<ServiceTestChart>();
            try
            {
                // Pass rate per A.type equals the count of rows with status 성공, divided by the
                // count of rows whose status is not 제외, times 100, rounded to a whole number. For
                // example, 7 of 10 counted rows gives 70. GREATEST(...,1) keeps the divisor at
                // least 1, so a group with no counted rows yields 0 instead of a NULL from
                // division by zero. Rows with NULL status fall to the ELSE branch and count in
                // neither sum. The cycle filter is fixed at 1 here.
                string statement = @"SELECT  A.type AS priority, IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN B.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate FROM APIRUN_SERVICE A "
                                 + " INNER JOIN APIRUN_SERVICE_TEST B on A.SERVICE_ID = B.SERVICE_ID "
                                 +$" WHERE 1 = 1 AND B.cycle = 1";

                // The jobId and buildNo filters are optional and are appended only when the value
                // is non-empty. With both empty, every service test in cycle 1 is grouped.
                if (!string.IsNullOrEmpty(jobId))
                {
                    statement +=  @"           AND B.jobid = '" + EscapeSqlLiteral(jobId) + "'";
                }
                if (!string.IsNullOrEmpty(buildNo))
                {
                    statement += @"           AND B.buildno = '" + EscapeSqlLiteral(buildNo) + "'";
                }

                // GROUP BY must come after all WHERE conditions, so it is appended only once the
                // optional filters are in place.
                statement += " GROUP BY A.type";

                _logger.LogInformation("GetSvcFunDashboardChartByTypeAsync statement : " + statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ServiceTestChart model = new ServiceTestChart();
                            model.Priority = row["priority"].ToString();
                            // ROUND(...,0) makes the text of the rate a whole number for
                            // int.Parse. The rate stays between 0 and 100, because the successes
                            // are a subset of the non-excluded rows.
                            model.PassRate = int.Parse(row["passrate"].ToString());
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetSvcFunDashboardChartByTypeAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcFunDashboardChartByTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }
        /// <summary>
        /// 시나리오테스트 팀별 대시보드 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetScenarioFunDashboardChartByTeamAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync : Started");
            try
            {
                List<ServiceTestChart>? modelList;
                bool isExist = _memoryCache.TryGetValue<List<ServiceTestChart>>(CacheKey("GetSvcFunDashboardChartByTeamAsync", testType, planned, cycle), out modelList);

                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();
                    // Groups scenario tests by biztype, with NULL shown as '미배정', and uses the
                    // same pass-rate formula as the service chart. Here cycle comes from the
                    // caller and is written directly into the text. The cache key label is
                    // GetSvcFunDashboardChartByTeamAsync, which differs from the method name but
                    // is still unique among the keys in this class.
                    string statement = @"SELECT  IFNULL(A.biztype,'미배정') AS priority, IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN A.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate FROM APIRUN_SCENARIO_TEST A " +
                    $"WHERE 1 = 1 AND A.cycle = {cycle} AND A.testtype = '{EscapeSqlLiteral(testType)}'";
                    // When planned is true, only rows whose planneddate is on or before today's
                    // date are included. Because planned is part of the cache key, the filtered
                    // and unfiltered results are cached separately.
                    if (planned)
                    {
                        statement += @" AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }

                    statement += " GROUP BY A.biztype";

                    _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync statement : " + statement);
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                ServiceTestChart model = new ServiceTestChart();
                                model.Priority = row["priority"].ToString();
                                model.PassRate = int.Parse(row["passrate"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }

                    // For the scenario charts, the sliding and absolute expiry are both 30
                    // seconds, so each entry lives at most 30 seconds regardless of how often it
                    // is read.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetSvcFunDashboardChartByTeamAsync", testType, planned, cycle), modelList, cacheEntryOptions);
                }

                _logger.LogInformation("GetSvcFunDashboardChartByTeamAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetSvcFunDashboardChartByTeamAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 시나리오테스트 진행상태 대시보드 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetScenarioFunDashboardChartByStatusAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation("GetScenarioFunDashboardChartByStatusAsync : Started");
            try
            {
                List<ServiceTestChart>? modelList;
                bool isExist = _memoryCache.TryGetValue<List<ServiceTestChart>>(CacheKey("GetScenarioFunDashboardChartByStatusAsync", testType, planned, cycle), out modelList);

                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();
                    // Inner query A counts rows per status for the given cycle and testType. The
                    // planned date cutoff, if any, is added right after it. COUNT(A.status) skips
                    // NULL status values.
                    string statement = @"SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt FROM (SELECT  A.status AS status, COUNT(A.status) As cnt FROM APIRUN_SCENARIO_TEST A WHERE 1 = 1 AND A.cycle = " + cycle + " AND A.testtype = '" + EscapeSqlLiteral(testType) + "'";
                    if (planned)
                    {
                        statement += @" AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }
                    // Query B holds a single row with the total count under the same cycle,
                    // testType and date conditions. The comma makes a cross join, so every status
                    // row is paired with that total, and cnt becomes its share in percent: for
                    // example, 3 of 12 gives 25.
                    statement +=" GROUP BY A.status) A, (SELECT  'ALL' AS status, COUNT(A.status) As cnt FROM APIRUN_SCENARIO_TEST A WHERE 1 = 1 AND A.cycle = " + cycle;
                    // Both branches apply the testType condition and close subquery B. The planned
                    // branch also adds the date cutoff, so the total matches the per-status counts
                    // and their shares add up to about 100.
                    if (planned)
                    {
                        statement += @" AND A.testtype = '" + EscapeSqlLiteral(testType) + "' AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "') B";
                    }
                    else
                    {
                        statement += " AND A.testtype = '" + EscapeSqlLiteral(testType) + "') B";
                    }

                    _logger.LogInformation("GetScenarioFunDashboardChartByStatusAsync statement : " + statement);
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                ServiceTestChart model = new ServiceTestChart();
                                model.Priority = row["status"].ToString();
                                // Each status goes into Priority and its percentage share into
                                // PassRate, so this chart reuses ServiceTestChart for a different
                                // meaning.
                                model.PassRate = int.Parse(row["cnt"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetScenarioFunDashboardChartByStatusAsync", testType, planned, cycle), modelList, cacheEntryOptions);
                }
                
                _logger.LogInformation("GetScenarioFunDashboardChartByStatusAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFunDashboardChartByStatusAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 시나리오테스트 유스케이스별 대시보드 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetScenarioFunDashboardChartByTypeAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation("GetScenarioFunDashboardChartByTypeAsync : Started");
            try
            {
                List<ServiceTestChart>? modelList;
                bool isExist = _memoryCache.TryGetValue<List<ServiceTestChart>>(CacheKey("GetScenarioFunDashboardChartByTypeAsync", testType, planned, cycle), out modelList);

                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();

                    // Same pass-rate formula as the other charts, grouped by A.type for the
                    // caller's cycle and testType. A NULL type is not relabelled here, unlike
                    // biztype and priority in the sibling queries.
                    string statement = @"SELECT  A.type AS priority, IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN A.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate FROM APIRUN_SCENARIO_TEST A "
                   + $" WHERE 1 = 1 AND A.cycle = {cycle} AND A.testtype = '{EscapeSqlLiteral(testType)}'";
                    if (planned)
                    {
                        statement += @" AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }

                    statement += " GROUP BY A.type";

                    // This call passes the statement as a structured template argument, while the
                    // sibling methods join it into the message text.
                    _logger.LogInformation("GetScenarioFunDashboardChartByTypeAsync statement : {message}", statement);
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                ServiceTestChart model = new ServiceTestChart();
                                model.Priority = row["priority"].ToString();
                                model.PassRate = int.Parse(row["passrate"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetScenarioFunDashboardChartByTypeAsync", testType, planned, cycle), modelList, cacheEntryOptions);
                }
                _logger.LogInformation("GetScenarioFunDashboardChartByTypeAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFunDashboardChartByTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 시나리오테스트 우선순위별 대시보드 데이터 조회
        /// </summary>
        /// <returns></returns>
        async Task<List<ServiceTestChart>> IDashboardRepository.GetScenarioFunDashboardChartByPriorityAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation("GetScenarioFunDashboardChartByPriorityAsync : Started");
            try
            {
                List<ServiceTestChart>? modelList;
                bool isExist = _memoryCache.TryGetValue<List<ServiceTestChart>>(CacheKey("GetScenarioFunDashboardChartByPriorityAsync", testType, planned, cycle), out modelList);

                if (!isExist)
                {
                    modelList = new List<ServiceTestChart>();

                    // Groups by priority, with NULL labelled '미배정' in the output, and otherwise
                    // matches the biztype query. Empty-string priorities keep their own group and
                    // label.
                    string statement = @"SELECT  IFNULL(A.priority,'미배정') AS priority, IFNULL(ROUND(IFNULL(SUM(CASE WHEN A.status = '" + Util.TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN A.status <> '" + Util.TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As passrate FROM APIRUN_SCENARIO_TEST A " +
                    $" WHERE 1 = 1 AND A.cycle = {cycle} AND A.testtype = '{EscapeSqlLiteral(testType)}'";
                    if (planned)
                    {
                        statement += @" AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }

                    statement += " GROUP BY A.priority";

                    _logger.LogInformation("GetScenarioFunDashboardChartByPriorityAsync statement : " + statement);
                    using (DataTable dt = await _dbContext.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                ServiceTestChart model = new ServiceTestChart();
                                // The priority label, or '미배정', becomes Priority, and the
                                // whole-number pass rate becomes PassRate.
                                model.Priority = row["priority"].ToString();
                                model.PassRate = int.Parse(row["passrate"].ToString());
                                modelList.Add(model);
                            }
                        }
                    }

                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    _memoryCache.Set(CacheKey("GetScenarioFunDashboardChartByPriorityAsync", testType, planned, cycle), modelList, cacheEntryOptions);
                }

                // The Ended and Error messages of this method carry the
                // GetScenarioFunDashboardChartByTypeAsync name, so its log lines can be mistaken
                // for those of the type chart.
                _logger.LogInformation("GetScenarioFunDashboardChartByTypeAsync : Ended");
                return modelList;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioFunDashboardChartByTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }


    }
}
