/*
 * Builds and runs MySQL-dialect aggregate queries (IFNULL, GREATEST, WITH ROLLUP) that summarise
 * test results for a dashboard, and turns each result row into a string-valued DTO. Each method
 * builds one SELECT by string concatenation and adds optional job, build, cycle or planned-date
 * filters. It runs the query through _dbContext.Dt and copies columns onto the model by alias.
 * WITH ROLLUP adds labelled subtotal and grand-total rows after the grouped rows, and every rate
 * divides by GREATEST(denominator, 1) so an empty group yields 0 instead of a division error. Only
 * the scenario summary uses _memoryCache, keeping its list for 30 seconds under a key built from
 * its arguments; the other methods query on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// Counts service test rows per (type, biztype) with rollup subtotals, and returns one DTO
        /// per result row, including the subtotal and grand-total rows. jobId and buildNo are
        /// optional: a null or empty value drops that filter, and passing both as null or empty
        /// summarises every joined row.
        /// </summary>
        async Task<List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType>> IDashboardRepository.GetSvcFunDashBoardSummaryByBizTypeAsync(string jobId, string buildNo)
        {
            _logger.LogInformation($"GetSvcFunDashBoardSummaryByBizTypeAsync : Started");

            // Stays empty when the query returns no rows, so callers get an empty list rather than
            // null.
            List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType> modelList = new List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType>();
                try
                {
                    // The inner query joins each service to its test rows on SERVICE_ID, so a
                    // service with no test row is not counted, and a service with several test
                    // rows is counted once per row. COUNT(svcid) therefore counts test rows, not
                    // distinct services. The rollup labels carry a leading space, so a caller that
                    // looks for the subtotal or total text must include that space.
                    string sSql = $"SELECT COALESCE(func.type,' 합계') AS TYPE, " +
                                    $"COALESCE(func.biztype,' 소계') AS BIZTYPE, " +
                                    $"COUNT(func.svcid) AS TOTAL, " +
                                    $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ElSE 0 END),0) As PASS, " +
                                    $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As FAIL, " +
                                    $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As EXECLUDE, " +
                                    $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As NORUN, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As PASSRATE, " +
                                    $"IFNULL(SUM(CASE WHEN funC.status IN ('{Helpers.Util.TestStatus.성공.ToString()}', '{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS EXECUTED, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN funC.status IN ('{Helpers.Util.TestStatus.성공.ToString()}','{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTEDRATE " +
                                    $"FROM ( " +
                                    $"      SELECT " +
                                    $"           A.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                                    $"           A.{Helpers.Util.ITEM_DB_BIZTYPE} AS biztype, " +
                                    $"           A.{Helpers.Util.ITEM_DB_PRIORITY} AS priority, " +
                                    $"           A.svcid AS svcid, " +
                                    $"           B.status AS status " +
                                    $"           FROM {Helpers.Util.API_TABLE_NAME_SERVICE} A" +
                                    $"           INNER JOIN {Helpers.Util.API_TABLE_NAME_SERVICE_TEST} B ON A.SERVICE_ID = B.SERVICE_ID" +
                                    $"           WHERE 1 = 1 ";

                    // The build filter is added only for a non-empty buildNo, and the value goes
                    // through EscapeSqlValue before it is placed between the single quotes.
                    if (!string.IsNullOrEmpty(buildNo))
                    {
                        sSql += $"       AND B.{Helpers.Util.ITEM_DB_BUILDNO} = '{EscapeSqlValue(buildNo)}'";
                    }

                    // The job filter is appended after the build filter. Both are ANDed, so the
                    // order only changes the SQL text, not the result.
                    if (!string.IsNullOrEmpty(jobId))
                    {
                        sSql += $"       AND B.{Helpers.Util.ITEM_DB_JOBID} = '{EscapeSqlValue(jobId)}'";
                    }

                    // The ROLLUP rows have NULL in the rolled-up column, and COALESCE in the outer
                    // SELECT turns that NULL into a label. A real NULL type or biztype in the data
                    // gets the same label, so it cannot be told apart from a rollup row.
                    sSql += $"   ) func " +
                            $"   GROUP BY func.type, func.biztype WITH ROLLUP";

                    // Logs the complete SQL text, filter values included, as a structured
                    // "statement" property.
                    _logger.LogInformation("GetSvcFunDashBoardSummaryByBizTypeAsync statement : {statement}", sSql);

                    // The DataTable is disposed when the block ends, after every row has been
                    // copied into plain DTOs.
                    using (DataTable dt = await _dbContext.Dt(sSql))
                    {
                        // The loop would also do nothing on zero rows, so this check does not
                        // change the result.
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType model = new Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType();

                                // Every field is stored as text via ToString. A DBNull column
                                // would become an empty string, but the IFNULL wrappers keep the
                                // counts and rates from being NULL.
                                model.Type = row["TYPE"].ToString();
                                model.BizType = row["BIZTYPE"].ToString();
                                model.Count = row["TOTAL"].ToString();
                                model.Pass = row["PASS"].ToString();
                                model.Fail = row["FAIL"].ToString();
                                model.Exclude = row["EXECLUDE"].ToString();
                                model.NoRun = row["NORUN"].ToString();
                                // The SQL already rounds the rate to a whole number, so "F2"
                                // always adds ".00". For example, 70 becomes "70.00". float.Parse
                                // throws if the column text is not numeric, and that exception
                                // reaches the catch below.
                                model.PassRate = float.Parse(row["PASSRATE"].ToString()).ToString("F2");
                                model.Executed = row["EXECUTED"].ToString();
                                model.ExecutedRate = float.Parse(row["EXECUTEDRATE"].ToString()).ToString("F2");

                                modelList.Add(model);
                            }
                        }
                    }

                    _logger.LogInformation($"GetSvcFunDashBoardSummaryByBizTypeAsync : Ended");
                }
                catch (Exception ex)
                {
                    // "??" binds more loosely than "+", so the inner exception's message alone is
                    // logged when there is one. Otherwise the outer message, a line break and the
                    // stack trace are logged together.
                    _logger.LogError($"GetSvcFunDashBoardSummaryByBizTypeAsync Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");

                    // A bare throw rethrows the same exception with its original stack, so callers
                    // never receive a partial list.
                    throw;
                }

                // Reached only when the query and every row mapping succeeded.
                return modelList;
        }

        /// <summary>
        /// Same query and mapping as the biztype summary, except that rows are grouped and rolled
        /// up by type and team. It returns the same DTO type, so the team value is stored in the
        /// BizType property.
        /// </summary>
        async Task<List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType>> IDashboardRepository.GetSvcFunDashBoardSummaryByTeamAsync(string jobId, string buildNo)
        {
            _logger.LogInformation($"GetSvcFunDashBoardSummaryByTeamAsync : Started");

            List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType> modelList = new List<Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType>();
                try
                {
                    // Differs from the biztype query only in selecting and grouping A's team
                    // column. The rate formulas, the leading-space labels and the join behaviour
                    // are the same.
                    string sSql = $"SELECT COALESCE(func.type,' 합계') AS TYPE, " +
                                $"COALESCE(func.team,' 소계') AS TEAM, " +
                                $"COUNT(func.svcid) AS TOTAL, " +
                                $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ElSE 0 END),0) As PASS, " +
                                $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As FAIL, " +
                                $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As EXECLUDE, " +
                                $"IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As NORUN, " +
                                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As PASSRATE, " +
                                $"IFNULL(SUM(CASE WHEN funC.status IN ('{Helpers.Util.TestStatus.성공.ToString()}', '{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS EXECUTED, " +
                                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN funC.status IN ('{Helpers.Util.TestStatus.성공.ToString()}','{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS EXECUTEDRATE " +
                                $"FROM ( " +
                                $"      SELECT " +
                                $"           A.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                                $"           A.{Helpers.Util.ITEM_DB_TEAM} AS team, " +
                                $"           A.{Helpers.Util.ITEM_DB_PRIORITY} AS priority, " +
                                $"           A.svcid AS svcid, " +
                                $"           B.status AS status " +
                                $"           FROM {Helpers.Util.API_TABLE_NAME_SERVICE} A" +
                                $"           INNER JOIN {Helpers.Util.API_TABLE_NAME_SERVICE_TEST} B ON A.SERVICE_ID = B.SERVICE_ID" +
                                $"           WHERE 1 = 1 ";

                    // Optional filters behave as in the biztype summary: null or empty means no
                    // filter, and any other value is passed through EscapeSqlValue and quoted.
                    if (!string.IsNullOrEmpty(buildNo))
                    {
                        sSql += $"       AND B.{Helpers.Util.ITEM_DB_BUILDNO} = '{EscapeSqlValue(buildNo)}'";
                    }

                    if (!string.IsNullOrEmpty(jobId))
                    {
                        sSql += $"       AND B.{Helpers.Util.ITEM_DB_JOBID} = '{EscapeSqlValue(jobId)}'";
                    }

                    // ROLLUP over (type, team) yields one subtotal row per type and one
                    // grand-total row, and each of them is mapped like a normal row.
                    sSql += $"   ) func " +
                            $"   GROUP BY func.type, func.team WITH ROLLUP";

                    _logger.LogInformation("GetSvcFunDashBoardSummaryByTeamAsync statement : {statement}", sSql);

                    using (DataTable dt = await _dbContext.Dt(sSql))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType model = new Models.DashboardDTO.ServiceFunDashBoardSummaryByBizType();

                                model.Type = row["TYPE"].ToString();
                                // The TEAM column is written to BizType because this method reuses
                                // the biztype DTO.
                                model.BizType = row["TEAM"].ToString();
                                model.Count = row["TOTAL"].ToString();
                                model.Pass = row["PASS"].ToString();
                                model.Fail = row["FAIL"].ToString();
                                model.Exclude = row["EXECLUDE"].ToString();
                                model.NoRun = row["NORUN"].ToString();
                                // Rates are parsed and re-formatted with two decimals, as in the
                                // biztype summary.
                                model.PassRate = float.Parse(row["PASSRATE"].ToString()).ToString("F2");
                                model.Executed = row["EXECUTED"].ToString();
                                model.ExecutedRate = float.Parse(row["EXECUTEDRATE"].ToString()).ToString("F2");

                                modelList.Add(model);
                            }
                        }
                    }

                    _logger.LogInformation($"GetSvcFunDashBoardSummaryByTeamAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError($"GetSvcFunDashBoardSummaryByTeamAsync Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");

                    throw;
                }

                return modelList;
        }

        /// <summary>
        /// Summarises test rows per (type, priority) and splits the counts into three fixed
        /// priority buckets, one for each of the literals '상', '중' and '하'. Unlike the other two
        /// service summaries, it always restricts to cycle 1.
        /// </summary>
        async Task<List<Models.DashboardDTO.ServiceFunDashBoardSummaryByPriority>> IDashboardRepository.GetSvcFunDashBoardSummaryByPriorityAsync(string jobId, string buildNo)
        {
            _logger.LogInformation($"GetSvcFunDashBoardSummaryByPriorityAsync : Started");

            List<Models.DashboardDTO.ServiceFunDashBoardSummaryByPriority> modelList = new List<Models.DashboardDTO.ServiceFunDashBoardSummaryByPriority>();
                try
                {
                    // Each bucket counts only rows whose priority equals its literal. A row with
                    // any other priority value is counted in TOTAL but in none of the buckets. On
                    // a plain grouped row only the bucket matching that row's priority can be
                    // non-zero, while subtotal and total rows spread across all three. The labels
                    // here have no leading space, unlike the biztype and team summaries.
                    string sSql = $"SELECT COALESCE(func.type,'합계') AS TYPE, " +
                                $"COALESCE(func.priority,'소계') AS BIZTYPE, " +
                                $"COUNT(func.svcid) AS TOTAL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ElSE 0 END),0) As MCP_PASS, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As MCP_FAIL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As MCP_EXCLUDE, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As MCP_NORUN, " +
                                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '상' AND funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As MCP_Ratio, " +

                                $"IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '중' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As CP_PASS, " +
                                $"IFNULL(SUM(CASE  WHEN func.priority = '중' AND funC.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As CP_FAIL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '중' AND funC.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As CP_EXCLUDE, " +
                                $"IFNULL(SUM(CASE  WHEN func.priority = '중' AND funC.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As CP_NORUN, " +
                                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '중' AND funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As CP_Ratio, " +
                                
                                $"IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}'  THEN 1 ElSE 0 END),0) As ETC_PASS, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ElSE 0 END),0) As ETC_FAIL, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ElSE 0 END),0) As ETC_EXCLUDE, " +
                                $"IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ElSE 0 END),0) As ETC_NORUN, " +
                                $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' AND funC.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '하' AND funC.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) As ETC_Ratio " +
                                $"FROM ( " +
                                $"      SELECT " +
                                $"           a.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                                $"           a.{Helpers.Util.ITEM_DB_PRIORITY} AS priority, " +
                                $"           a.svcid AS svcid, " +
                                $"           b.status AS status " +
                                $"           FROM {Helpers.Util.API_TABLE_NAME_SERVICE} a" +
                                $"           INNER JOIN {Helpers.Util.API_TABLE_NAME_SERVICE_TEST} b ON a.SERVICE_ID = b.SERVICE_ID" +
                                $"           WHERE b.cycle = 1";

                    // The filters follow the fixed "b.cycle = 1" condition, so they start with AND
                    // and do not need the "1 = 1" placeholder used in the other methods.
                    if (!string.IsNullOrEmpty(jobId))
                    {
                        sSql += $"           AND b.{Helpers.Util.ITEM_DB_JOBID} = '{EscapeSqlValue(jobId)}'";
                    }

                    if (!string.IsNullOrEmpty(buildNo))
                    {
                        sSql += $"           AND b.{Helpers.Util.ITEM_DB_BUILDNO} = '{EscapeSqlValue(buildNo)}'";
                    }

                    // Grouping by (type, priority) WITH ROLLUP puts the priority, or its subtotal
                    // label, into the column aliased BIZTYPE.
                    sSql += $"    ) func " +
                            $"   GROUP BY func.type, func.priority WITH ROLLUP";

                    _logger.LogInformation("GetSvcFunDashBoardSummaryByPriorityAsync statement : {statement}", sSql);

                    using (DataTable dt = await _dbContext.Dt(sSql))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                Models.DashboardDTO.ServiceFunDashBoardSummaryByPriority model = new Models.DashboardDTO.ServiceFunDashBoardSummaryByPriority();

                                model.Type = row["TYPE"].ToString();
                                // BIZTYPE holds the priority value or its rollup label, not a
                                // business type.
                                model.BizType = row["BIZTYPE"].ToString();
                                model.Count = row["TOTAL"].ToString();
                                // The three bucket prefixes map in a fixed order: MCP to '상', CP
                                // to '중' and ETC to '하', as set in the SELECT above.
                                model.McpTotal = row["MCP_TOTAL"].ToString();
                                model.McpPass = row["MCP_PASS"].ToString();
                                model.McpFail = row["MCP_FAIL"].ToString();
                                model.McpExclude = row["MCP_EXCLUDE"].ToString();
                                model.McpNoRun = row["MCP_NORUN"].ToString();
                                // The ratio aliases use mixed case ("MCP_Ratio"). DataRow column
                                // lookup by name falls back to a case-insensitive match, so these
                                // names match the SQL aliases as written.
                                model.McpRatio = float.Parse(row["MCP_Ratio"].ToString()).ToString("F2");
                                model.CpTotal = row["CP_TOTAL"].ToString();
                                model.CpPass = row["CP_PASS"].ToString();
                                model.CpFail = row["CP_FAIL"].ToString();
                                model.CpExclude = row["CP_EXCLUDE"].ToString();
                                model.CpNoRun = row["CP_NORUN"].ToString();
                                model.CpRatio = float.Parse(row["CP_Ratio"].ToString()).ToString("F2");
                                model.EtcTotal = row["ETC_TOTAL"].ToString();
                                model.EtcPass = row["ETC_PASS"].ToString();
                                model.EtcFail = row["ETC_FAIL"].ToString();
                                model.EtcExclude = row["ETC_EXCLUDE"].ToString();
                                model.EtcNoRun = row["ETC_NORUN"].ToString();
                                model.EtcRatio = float.Parse(row["ETC_Ratio"].ToString()).ToString("F2");

                                modelList.Add(model);
                            }
                        }
                    }

                    _logger.LogInformation($"GetSvcFunDashBoardSummaryByPriorityAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError($"GetSvcFunDashBoardSummaryByPriorityAsync Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");

                    throw;
                }

                return modelList;
        }

        /// <summary>
        /// Returns scenario and test-case counts per (type, biztype) for one test type and cycle,
        /// with rollup subtotals. When planned is true, only items whose planned date is today or
        /// earlier are counted in the scenario and case columns. The list is cached for 30 seconds
        /// per (testType, planned, cycle).
        /// </summary>
        async Task<List<Models.DashboardDTO.ScenarioFunDashBoardSummary>> IDashboardRepository.GetScenarioFunDashBoardSummaryByScenarioAsync(string testType, bool planned, decimal cycle)
        {
            _logger.LogInformation($"GetScenarioFunDashBoardSummaryByScenarioAsync : Started");

            try
            {
                // The cache key is built only from the method name and the three arguments. A hit
                // returns the cached list without touching the database, even if the underlying
                // data has changed since it was stored.
                bool isExist = _memoryCache.TryGetValue(CacheKey("GetScenarioFunDashBoardSummaryByScenarioAsync", testType, planned, cycle), out List<Backend.Models.DashboardDTO.ScenarioFunDashBoardSummary> modelList);

                // On a miss, the out variable is null, so a new list is created before it is
                // filled.
                if (!isExist)
                {
                    modelList = new List<Models.DashboardDTO.ScenarioFunDashBoardSummary>();

                    // The union tags each source row 'ALL', 'S' or 'C', and the outer SUM(CASE
                    // ...) columns count rows by tag. 'ALL' yields one row per distinct testcase,
                    // 'S' one per distinct testscenario and 'C' one per distinct testcase. Status
                    // is not aggregated in these inner GROUP BYs, so which row of a group supplies
                    // it is left to the database.
                    string sSql = $"SELECT COALESCE(TBL.{Helpers.Util.ITEM_DB_TYPE},'합계') AS TYPE, " +
                                    $"COALESCE(TBL.{Helpers.Util.ITEM_DB_BIZTYPE},'소계') AS BIZTYPE, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS TOTAL, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN,  " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_PASSRATE, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Helpers.Util.TestStatus.성공.ToString()}', '{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('{Helpers.Util.TestStatus.성공.ToString()}','{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_EXECUTEDRATE, " +
                                    
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Helpers.Util.TestStatus.미수행.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_NORUN,  " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_EXCLUDE, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_PASS, " +
                                    $"IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Helpers.Util.TestStatus.성공.ToString()}' THEN 1 ELSE 0 END),0) / greatest(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_PASSRATE, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '{Helpers.Util.TestStatus.실패.ToString()}' THEN 1 ELSE 0 END),0) AS CASE_FAIL, " +
                                    $"IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Helpers.Util.TestStatus.성공.ToString()}', '{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED, " +
                                    $"ifnull(round(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('{Helpers.Util.TestStatus.성공.ToString()}','{Helpers.Util.TestStatus.실패.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '{Helpers.Util.TestStatus.제외.ToString()}' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_EXECUTEDRATE " +

                                $"FROM " +
                                $"  (" +
                                $"   SELECT 'ALL' gb, " +
                                $"          A.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                                $"          A.{Helpers.Util.ITEM_DB_BIZTYPE} AS biztype, " +
                                $"          A.status AS status " +
                                $"          FROM {Helpers.Util.API_TABLE_NAME_SCENARIO_TEST} A" +
                                $"          WHERE testcase IS NOT NULL " +
                                $"          AND cycle = {cycle} " +
                                $"          AND testtype = '{EscapeSqlValue(testType)}'" +
                                $"          GROUP by type, biztype, testcase " +
                                $"    UNION ALL " +
                                $"   SELECT 'S' gb, " +
                                $"          A.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                                $"          A.{Helpers.Util.ITEM_DB_BIZTYPE} AS biztype, " +
                                $"          A.ts_status AS status " +
                                $"          FROM {Helpers.Util.API_TABLE_NAME_SCENARIO_TEST} A" +
                                $"          WHERE testscenario IS NOT NULL " +
                                $"          AND cycle = {cycle} " +
                                $"          AND testtype = '{EscapeSqlValue(testType)}'";

                    // The planned filter is placed here, after the 'S' branch's WHERE clause and
                    // before its GROUP BY, so it narrows only the scenario rows.
                    if (planned)
                    {
                        // Compares against the server's local date, formatted as yyyy-MM-dd.
                        // Because the cache key does not include the date, a list cached just
                        // before midnight can be served for at most 30 seconds into the next day.
                        sSql += $" AND planneddate <= '{DateTime.Now:yyyy-MM-dd}'";
                    }

                    // Closes the scenario branch by grouping on testscenario, then opens the case
                    // branch with the same cycle and testType conditions.
                    sSql += $"      GROUP BY type, biztype, testscenario " +
                            $"    UNION ALL " +
                            $"    SELECT 'C' gb, " +
                            $"           A.{Helpers.Util.ITEM_DB_TYPE} AS type, " +
                            $"           A.{Helpers.Util.ITEM_DB_BIZTYPE} AS biztype, " +
                            $"           A.status AS status " +
                            $"           FROM {Helpers.Util.API_TABLE_NAME_SCENARIO_TEST} A " +
                            $"            WHERE testcase IS NOT NULL " +
                            $"           AND cycle = {cycle} " +
                            $"           AND testtype = '{EscapeSqlValue(testType)}'";

                    // The same planned-date condition is added to the case branch, so with planned
                    // true the 'S' and 'C' counts follow the date limit while 'ALL' does not.
                    if (planned)
                    {
                        sSql += $" AND planneddate <= '{DateTime.Now:yyyy-MM-dd}'";
                    }

                    // The outer ROLLUP over (type, biztype) adds one subtotal row per type and a
                    // final grand-total row, which COALESCE labels in the SELECT.
                    sSql += $"           GROUP BY type, biztype, testcase " +
                            $" ) TBL " +
                            $"GROUP BY TBL.type, TBL.biztype WITH ROLLUP";

                    _logger.LogInformation("GetScenarioFunDashBoardSummaryByScenarioAsync statement : {statement}", sSql);

                    using (DataTable dt = await _dbContext.Dt(sSql))
                    {
                        // There is no row-count guard here, and zero rows also produce an empty
                        // list, which is then cached like any other result.
                        foreach (DataRow row in dt.Rows)
                        {
                            Models.DashboardDTO.ScenarioFunDashBoardSummary model = new Models.DashboardDTO.ScenarioFunDashBoardSummary();

                            model.Type = row["TYPE"].ToString();
                            model.BizType = row["BIZTYPE"].ToString();
                            // TOTAL comes from the 'ALL' branch and may exceed Case_SubTotal when
                            // the planned filter is on.
                            model.Total = row["TOTAL"].ToString();
                            model.Scenario_SubTotal = row["SCENARIO_SUBTOTAL"].ToString();
                            model.Scenario_NoRun = row["SCENARIO_NORUN"].ToString();
                            // Counts scenarios whose status is the literal "in progress" text used
                            // in the SQL, separate from the TestStatus-based columns.
                            model.Scenario_NotCompleted = row["SCENARIO_NOTCOMPLETED"].ToString();
                            model.Scenario_Pass = row["SCENARIO_PASS"].ToString().ToString();
                            // Rates are whole numbers from SQL and become two-decimal text, for
                            // example 60 becomes "60.00".
                            model.Scenario_PassRate = float.Parse(row["SCENARIO_PASSRATE"].ToString()).ToString("F2");
                            model.Scenario_Fail = row["SCENARIO_FAIL"].ToString();
                            model.Scenario_Executed = row["SCENARIO_EXECUTED"].ToString();
                            model.Scenario_ExecutedRate = float.Parse(row["SCENARIO_EXECUTEDRATE"].ToString()).ToString("F2");
                            model.Case_SubTotal = row["CASE_SUBTOTAL"].ToString();
                            model.Case_NoRun = row["CASE_NORUN"].ToString();
                            model.Case_Exclude = row["CASE_EXCLUDE"].ToString();
                            // Unlike the other count fields, Case_Pass goes through float
                            // formatting, so a count of 5 is returned as "5.00".
                            model.Case_Pass = float.Parse(row["CASE_PASS"].ToString()).ToString("F2");
                            model.Case_PassRate = float.Parse(row["CASE_PASSRATE"].ToString()).ToString("F2");
                            model.Case_Fail = row["CASE_FAIL"].ToString();
                            model.Case_Executed = row["CASE_EXECUTED"].ToString();
                            model.Case_ExecutedRate = float.Parse(row["CASE_EXECUTEDRATE"].ToString()).ToString("F2");

                            modelList.Add(model);
                        }
                    }

                    // SetSize(1024) gives this entry a size charge against the cache's SizeLimit,
                    // if one is configured. The sliding and absolute expirations are both 30
                    // seconds, so the entry is dropped 30 seconds after it is stored, however
                    // often it is read.
                    MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1024)
                        .SetSlidingExpiration(TimeSpan.FromSeconds(30))
                        .SetAbsoluteExpiration(TimeSpan.FromSeconds(30));

                    // The key is built again with the same arguments as the lookup, so the stored
                    // entry is found by the next call with the same testType, planned and cycle.
                    // The same List instance is returned to this caller, and cache hits within 30
                    // seconds get that instance too.
                    _memoryCache.Set(CacheKey("GetScenarioFunDashBoardSummaryByScenarioAsync", testType, planned, cycle), modelList, cacheEntryOptions);
                }

                // Logged on both cache hits and misses, while the statement is logged only on a
                // miss.
                _logger.LogInformation($"GetScenarioFunDashBoardSummaryByScenarioAsync : Ended");

                return modelList;
            }
            catch (Exception ex)
            {
                // Covers cache access, query building, the query and mapping. On failure nothing
                // is cached, and the exception is logged as in the other methods and then
                // rethrown.
                _logger.LogError($"GetScenarioFunDashBoardSummaryByScenarioAsync Error : {(ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace)}");

                throw;
            }
        }
    }
}
