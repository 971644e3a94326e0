/*
 * Builds and runs the MySQL reporting queries behind the scenario dashboards and the test result
 * lists. Each query method opens its own MySqlDbConnectForQuartz from the given connection string.
 * It assembles the SQL as one string, with caller values inlined after passing through SqlLiteral
 * (quoted values) or SqlIdentifier (column-name fragments), and returns a new DataSet holding the
 * single table from Dt. The four dashboard summaries log and rethrow a failure, while
 * GetTestListSummaryAsync and GetSubTestResultSummary log it and return a DataSet with no tables.
 * Summary queries use GROUP BY ... WITH ROLLUP, so subtotal and total rows are labelled through
 * COALESCE.
 */
using System.Data;
using System.Text.Json;
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using NLog;

namespace Backend.Services;

public partial class QuartzService : IQuartzService
{
    /// <summary>
    /// Counts tuning rows of one cycle and test type per scenario type: a status breakdown,
    /// ClosedSum of the two confirmed statuses, the 해결율 ratio and per-deftype counts. Because
    /// APIRUN_TUNING is joined with INNER JOIN on SCENARIO_TEST_ID and filtered on B.tuntype = 'Y',
    /// a scenario with no such tuning row adds nothing to any group. The testtype filter is applied
    /// to the tuning table B, not to APIRUN_SCENARIO_TEST.
    /// </summary>
    private async Task<DataSet> GetScenarioDefectDashboardSummary1(string connectionString, string cycle, string testType)
    {
        var ds = new DataSet();

        // Declared before the try so the connection is disposed at method exit, whether the query
        // returns or the rethrow below fires.
        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            // StatusSum and DefectSum count rows whose status or deftype is non-null, so they can
            // exceed the sum of the listed buckets when a row holds a value not named here. Some
            // aliases differ from the value they count ('StoryBoard상이' is reported as 화면구성 and
            // '개선사항' as 하), so readers of the table must go by alias. GREATEST(COUNT(0),1) keeps
            // the 해결율 divisor at least 1. The ROLLUP row has a NULL type and is labelled 합계 by
            // COALESCE.
            var statement = @" " +
                            " SELECT" +
                            "   COALESCE(A.type,'합계') AS 'Type'" +
                            " , IFNULL(SUM(CASE WHEN B.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.등록됨 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'New'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.재결함 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'ReOpen'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.조치자지정 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'Open'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.조치중 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'In_Progress'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.조치완료 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'Fixed'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.재결함 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'Reopen'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.확인완료 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'Closed'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.조건부확인완료 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END),0) AS 'Closed1'" +
                            " , IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.확인완료 + "' OR B.status = '" + Util.TuningStatus.조건부확인완료 + "' THEN 1" +
                            "           ELSE 0" +
                            "  END ),0) AS 'ClosedSum'" +
                            " , IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + Util.TuningStatus.확인완료 + "' OR B.status = '" + Util.TuningStatus.조건부확인완료 + "' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = 'StoryBoard상이' THEN 1 ELSE 0 END),0) AS '화면구성'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경'" +
                            " , IFNULL(SUM(CASE WHEN B.deftype = '개선사항' THEN 1 ELSE 0 END),0) AS '하'" +
                            "  FROM" +
                            "      APIRUN_SCENARIO_TEST A " +
                            "      INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID" +
                            "  WHERE B.tuntype = 'Y'" +
                            "  AND A.cycle = '" + SqlLiteral(cycle) + "'" +
                            "  AND B.testtype = '"+SqlLiteral(testType)+"'" +
                            "  GROUP BY A.type WITH ROLLUP" +
                            "";

            // Dt runs the statement, and its table becomes the only table of the returned DataSet.
            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            // Because ?? binds looser than +, this logs only the inner exception's message when
            // there is one, and otherwise the outer message followed by its stack trace.
            _logger.Error("GetScenarioDefectDashboardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            // Rethrowing with throw; keeps the original stack, so callers see the failure instead
            // of receiving a DataSet.
            throw;
        }

        return ds;
    }

    /// <summary>
    /// Groups testcases of one cycle and test type by scenario type and sorts each into
    /// response-time buckets for the priorities 상, 중 and 하 (MCP, CP and ETC columns). It uses the
    /// RESPONSE_TIME warning and critical thresholds from the alert settings. Testcases with any
    /// other priority show up only in Cnt, and the rollup row is labelled 합계-유형.
    /// </summary>
    private async Task<DataSet> GetScenarioPerfDashboardSummary(string connectionString, string cycle, string testType)
    {
        var ds = new DataSet();

        // The alert lookup and int.Parse run before the try, so a non-numeric threshold throws
        // FormatException here without reaching the error log below. If several RESPONSE_TIME
        // entries exist, the last one wins. If none exists, both thresholds stay 0: RT < 0 never
        // holds, so the _3 and 성공율 columns stay 0, every testcase with RT > 0 falls in _8, and RT
        // = 0 rows count in both _3_8 and NORUN.
        var alertList = await GetAlertSettingAsync(connectionString, false);
        var rtWarning = 0;
        var rtCritical = 0;
        if (alertList.Count > 0) {
            foreach (var alert in alertList) {
                if (alert.AlertName == "RESPONSE_TIME") {
                    rtWarning = int.Parse(alert.AlertWarning);
                    rtCritical = int.Parse(alert.AlertCritical);
                }
            }
        }

        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            // The derived table perf averages B.avgtime per (type, priority, testcase) and rounds
            // it, joining testcases to APIRUN_PERF_DATA by svcid; an average below 0.5 rounds to 0
            // and counts as NORUN. Buckets per priority are RT > critical, warning <= RT <=
            // critical, 0 < RT < warning, and RT = 0, and 성공율 is the third bucket over that
            // priority's total. Example with warning 3000, critical 8000 and 상 testcases at RT 0,
            // 1200, 4000 and 9000: MCP_TOTAL 4, MCP_8 1, MCP_3_8 1, MCP_3 1, MCP_NORUN 1, MCP_성공율
            // ROUND(1/4*100) = 25.
            var statement =
                "SELECT" +
                "    COALESCE(perf.type,'합계-유형') AS Type" +
                "  , COUNT(perf.testcase) AS Cnt" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '상' THEN 1 ElSE 0 END),0) AS MCP_TOTAL" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS MCP_8" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS MCP_3_8" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS MCP_3" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS MCP_NORUN" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT < " + rtWarning.ToString() + " THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '상' THEN 1 ELSE 0 END),1)*100,0),0) AS MCP_성공율" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '중' THEN 1 ElSE 0 END),0) AS CP_TOTAL" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS CP_8" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS CP_3_8" +
                "  , IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS CP_3" +
                "  , IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS CP_NORUN" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '중' AND  perf.RT > 0 AND perf.RT < "+ rtWarning.ToString() +" THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '중' THEN 1 ELSE 0 END),1)*100,0),0) AS CP_성공율" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '하' THEN 1 ElSE 0 END),0) AS ETC_TOTAL" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS ETC_8" +
                "  , IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS ETC_3_8" +
                "  , IFNULL(SUM(CASE  WHEN perf.priority = '하' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS ETC_3" +
                "  , IFNULL(SUM(CASE  WHEN perf.priority = '하' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS ETC_NORUN" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '하' AND  perf.RT > 0 AND perf.RT < " + rtWarning.ToString() + " THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '하' THEN 1 ELSE 0 END),1)*100,0),0) AS ETC_성공율" +
                "  FROM (" +
                "      SELECT " +
                "           A.type AS type," +
                "           A.priority AS priority," +
                "           A.testcase AS testcase," +
                "           ROUND(AVG(B.avgtime),0) AS RT" +
                "           FROM APIRUN_SCENARIO_TEST A" +
                "           INNER JOIN APIRUN_PERF_DATA B ON A.TESTCASE = B.svcid" +
                "           WHERE 1 = 1 " +
                "           AND A.cycle = '"+SqlLiteral(cycle)+"'" +
                "           AND A.testtype = '"+SqlLiteral(testType)+"'" +
                "           GROUP BY A.type, A.priority, A.testcase" +
                "      ) perf" +
                "   GROUP BY perf.type WITH ROLLUP";

            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            _logger.Error("GetScenarioPerfDashboardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return ds;
    }

    #region GetScenarioFun1DashBoardSummary

    /// <summary>
    /// Builds a pass/fail and progress summary per scenario type and biztype from
    /// APIRUN_SCENARIO_TEST for one cycle and test type. The derived table TBL unions three row
    /// sets tagged in gb: ALL (one row per testcase group, with status), S (one row per
    /// testscenario group, with ts_status) and C (the testcase groups again, optionally
    /// date-filtered). The outer query counts rows by tag and status. When planned is true, only
    /// the S and C sets are cut to rows planned up to today, so Total still counts every testcase.
    /// </summary>
    private async Task<DataSet> GetScenarioFun1DashBoardSummary(string connectionString, string cycle, string testType, bool planned)
    {
        var ds = new DataSet();
        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            // SCENARIO_NOTCOMPLETED matches the literal '수행중' rather than a Util.TestStatus value,
            // so changes to those constants do not reach it; CASE_NOTCOMPLETED counts the 제외
            // status. CASE_수행율 leaves 제외 rows out of its divisor, but CASE_성공율 does not. Example
            // for ten C rows (6 성공, 2 실패, 1 제외, 1 미수행): CASE_EXECUTED 8, CASE_수행율 ROUND(8/9*100) =
            // 89, CASE_성공율 ROUND(6/10*100) = 60.
            var statement = "SELECT COALESCE(TBL.type,'합계') AS Type" +
                "  , COALESCE(TBL.biztype,'소계') AS BizType" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS Total" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.미수행 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_성공율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.실패 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + Util.TestStatus.성공 + "', '" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + Util.TestStatus.성공 + "','" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_수행율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.미수행 + "' THEN 1 ELSE 0 END),0) AS CASE_NORUN" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.제외 + "' THEN 1 ELSE 0 END),0) AS CASE_NOTCOMPLETED" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) AS CASE_PASS" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_성공율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.실패 + "' THEN 1 ELSE 0 END),0) AS CASE_FAIL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + Util.TestStatus.성공 + "', '" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + Util.TestStatus.성공 + "','" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '" + Util.TestStatus.제외 + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_수행율" +
                " FROM" +
                "   (" +

                "   SELECT 'ALL' gb," +
                "          A.type AS type," +
                "          A.biztype AS biztype," +
                "          A.status AS status" +
                "          FROM APIRUN_SCENARIO_TEST A" +
                "          WHERE testcase IS NOT NULL" +
                "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                "          AND testtype = '" + SqlLiteral(testType) + "'" +
                "          GROUP by type, biztype, testcase" +
                "    UNION ALL" +
                "   SELECT 'S' gb," +
                "          A.type AS type," +
                "          A.biztype AS biztype," +
                "          A.ts_status AS status" +
                "          FROM APIRUN_SCENARIO_TEST A" +
                "          WHERE testscenario IS NOT NULL" +
                "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                "          AND testtype = '" + SqlLiteral(testType) + "'";
            // The filter is appended after the S branch's WHERE conditions and before its GROUP
            // BY, so it must stay between those two string pieces. The bound is today's local date
            // as yyyy-MM-dd, compared inclusively with planneddate.
            if (planned)
            {
                statement += " AND planneddate <= '" + $"{DateTime.Now:yyyy-MM-dd}" + "'";
            }
            
            statement += "          GROUP by type, biztype, testscenario" +
                         "    UNION ALL " +
                         "    SELECT 'C' gb," +
                         "           A.type AS type," +
                         "           A.biztype AS biztype," +
                         "           A.status AS status" +
                         "           FROM APIRUN_SCENARIO_TEST A " +
                         "          WHERE testcase IS NOT NULL" +
                         "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                         "          AND testtype = '" + SqlLiteral(testType) +"'";
            // The same inclusive date filter, for the C branch; the ALL branch never gets one.
            if (planned)
            {
                statement += " AND planneddate <= '" + $"{DateTime.Now:yyyy-MM-dd}" + "'";
            }
            // ROLLUP over type and biztype yields a subtotal row per type with a NULL biztype,
            // labelled 소계, and a final row with both NULL, labelled 합계 and 소계.
            statement +=      "           GROUP by type, biztype, testcase" +
                         " ) TBL" +
                         " GROUP BY TBL.type, TBL.biztype WITH ROLLUP";


            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            _logger.Error("GetScenarioFun1DashBoardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
        return ds;
    }

    #endregion

    /// <summary>
    /// Uses the same three-part union and count columns as GetScenarioFun1DashBoardSummary, but
    /// rolls up by scenario type only. The result therefore has one row per type plus a 합계 row, and
    /// no BizType column.
    /// </summary>
    private async Task<DataSet> GetScenarioFun1DashBoardSummary1(string connectionString, string cycle, string testType, bool planned)
    {
        var ds = new DataSet();
        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            var statement =
                "SELECT COALESCE(TBL.type,'합계') AS Type" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'ALL' THEN 1 ELSE 0 END),0) AS Total" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0) AS SCENARIO_SUBTOTAL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.미수행 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_NORUN" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '수행중' THEN 1 ELSE 0 END),0) AS SCENARIO_NOTCOMPLETED" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_PASS" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_성공율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status = '" + Util.TestStatus.실패 + "' THEN 1 ELSE 0 END),0) AS SCENARIO_FAIL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + Util.TestStatus.성공 + "', '" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) AS SCENARIO_EXECUTED" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'S' AND TBL.status IN ('" + Util.TestStatus.성공 + "','" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'S' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS SCENARIO_수행율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0) AS CASE_SUBTOTAL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.미수행 + "' THEN 1 ELSE 0 END),0) AS CASE_NORUN" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.제외 + "' THEN 1 ELSE 0 END),0) AS CASE_NOTCOMPLETED" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) AS CASE_PASS" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.성공 + "' THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_성공율" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status = '" + Util.TestStatus.실패 + "' THEN 1 ELSE 0 END),0) AS CASE_FAIL" +
                "  , IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + Util.TestStatus.성공 + "', '" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) AS CASE_EXECUTED" +
                "  , IFNULL(ROUND(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status IN ('" + Util.TestStatus.성공 + "','" + Util.TestStatus.실패 + "') THEN 1 ELSE 0 END),0) / GREATEST(IFNULL(SUM(CASE WHEN TBL.GB = 'C' AND TBL.status <> '" + Util.TestStatus.제외 + "' THEN 1 ELSE 0 END),0), 1) * 100,0),0) AS CASE_수행율" +
                " FROM " +
                "   (" +
                "   SELECT 'ALL' gb," +
                "          A.type AS type," +
                "          A.biztype AS biztype," +
                "          A.status AS status" +
                "          FROM APIRUN_SCENARIO_TEST A" +
                "          WHERE testcase IS NOT NULL" +
                "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                "          AND testtype = '" + SqlLiteral(testType) + "'" +
                "          GROUP by type, biztype, testcase" +
                "    UNION ALL" +
                "   SELECT 'S' gb," +
                "          A.type AS type," +
                "          A.biztype AS biztype," +
                "          A.ts_status AS status" +
                "          FROM APIRUN_SCENARIO_TEST A" +
                "          WHERE testscenario IS NOT NULL" +
                "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                "          AND testtype = '" + SqlLiteral(testType) + "'";
                if (planned)
                {
                    statement += " AND planneddate <= '" + $"{DateTime.Now:yyyy-MM-dd}" + "'";
                }
                // This S branch groups by type and testscenario without biztype, so a scenario
                // whose rows span several biztypes gives one S row here, whereas the biztype-level
                // summary gives one per biztype.
                statement += "          GROUP by type, testscenario" +
                "    UNION ALL " +
                "    SELECT 'C' gb," +
                "           A.type AS type," +
                "           A.biztype AS biztype," +
                "           A.status AS status" +
                "           FROM APIRUN_SCENARIO_TEST A " +
                "          WHERE testcase IS NOT NULL" +
                "          AND cycle = '" + SqlLiteral(cycle) + "'" +
                "          AND testtype = '" + SqlLiteral(testType) +"'";
            if (planned)
            {
                statement += " AND planneddate <= '" + $"{DateTime.Now:yyyy-MM-dd}" + "'";
            }
            // The outer GROUP BY uses type alone, so the C and ALL rows of every biztype in a type
            // are summed together.
            statement += "           GROUP by type, biztype, testcase" +
                         " ) TBL" +
                         " GROUP BY TBL.type WITH ROLLUP";


            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            _logger.Error("GetScenarioFun1DashBoardSummary1 Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
        return ds;
    }

    /// <summary>
    /// Reads every APIRUN_TEST row with its descriptive fields and the per-prefix load targets
    /// (sst, ct and st vuser, target TPS, target RT and pacing time), ordered by TEST_ID, asiscnt
    /// and testcase. The query takes no filter values.
    /// </summary>
    private async Task<DataSet> GetTestListSummaryAsync(string connectionString)
    {
        var ds = new DataSet();

        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            var statement = "SELECT A.TEST_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.testcase,A.priority,A.usetype,A.leader,A.developer,A.designer,A.customer,A.comment,A.asiscnt,A.targetcnt,A.asisrate,A.targetrate,A.sstvuser,A.ssttargettps,A.ssttargetrt,A.sstpacingtime,A.ctvuser,A.cttargettps,A.cttargetrt,A.ctpacingtime,A.stvuser,A.sttargettps,A.sttargetrt,A.stpacingtime FROM APIRUN_TEST A  WHERE 1=1 ORDER BY TEST_ID, asiscnt, testcase";

            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            // There is no rethrow here: on failure the error is logged and the DataSet comes back
            // with no tables, so callers must check Tables.Count before reading Tables[0].
            _logger.Error("GetTestListSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
        }
        return ds;
    }

    /// <summary>
    /// Joins each APIRUN_TEST row with usetype 'Y' to its rows, for one cycle, in the sub-test
    /// table chosen by testType, returning actual TPS, response-time and execution figures next to
    /// the targets kept on APIRUN_TEST. The parameter order (testType, cycle) is the reverse of the
    /// dashboard methods. Rows are ordered by the sub-test key, then type and testcase.
    /// </summary>
    private async Task<DataSet> GetSubTestResultSummary(string connectionString, string testType, string cycle)
    {
        var ds = new DataSet();

        // 테이블, 칼럼명 세팅
        var subTestTableName = Util.GetSubTestTableName(testType);
        // The table name and key column come from Util and are spliced into the SQL as given,
        // choosing the joined table B, the id column and the first sort key.
        var subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);

        using var dc = new MySqlDbConnectForQuartz(connectionString);
        try
        {
            // The target columns are built by prefixing testType, stripped to letters and digits,
            // onto vuser, targettps and targetrt. For testType sst this reads A.sstvuser,
            // A.ssttargettps and A.ssttargetrt, which are among the columns
            // GetTestListSummaryAsync reads. Only B.cycle is filtered here; the test type selects
            // the table rather than a WHERE condition.
            var statement = "SELECT B."+subTestPrimaryKey+" As id " +
                            ",A.type As type " +
                            ",A.testcase As testcase " +
                            ",B.transactionname As transactionname " +
                            ",B.cycle As cycle " +
                            ",B.planneddate As planneddate " +
                            ",B.regressiontype As regressiontype " +
                            ",A." + SqlIdentifier(testType) + "vuser As targetuser " +
                            ",A." + SqlIdentifier(testType) + "targettps As targettps " +
                            ",B.actualtps As actualtps " +
                            ",B.tpsrate As tpsrate " +
                            ",A." + SqlIdentifier(testType) + "targetrt As targetrt " +
                            ",B.actualrt As actualrt " +
                            ",B.actual90pctrt As actual90pctrt " +
                            ",B.rtrate As rtrate " +
                            ",B.executed As executed " +
                            ",B.passed As passed " +
                            ",B.failed As failed " +
                            ",B.executedrate As executedrate " +
                            ",B.server1 As server1 " +
                            ",B.server2 As server2 " +
                            ",B.server3 As server3 " +
                            ",B.server4 As server4 " +
                            ",B.server5 As server5 " +
                            ",B.server6 As server6 " +
                            ",B.server7 As server7 " +
                            ",B.server8 As server8 " +
                            ",B.server9 As server9 " +
                            ",B.server10 As server10 " +
                            ",B.status As status " +
                            ",B.comment As comment " +
                            ",A.TEST_ID As TEST_ID " +
                            "FROM APIRUN_TEST A " +
                            " INNER JOIN "+ subTestTableName + " B " +
                            "ON A.TEST_ID = B.TEST_ID " +
                            " WHERE A.usetype = 'Y' AND B.cycle = '" + SqlLiteral(cycle) + "' ORDER BY B."+ subTestPrimaryKey + " , A.type, A.testcase ";

            using var dt = await dc.Dt(statement);
            ds.Tables.Add(dt);
        }
        catch (Exception ex)
        {
            // As in GetTestListSummaryAsync, a failure is logged and an empty DataSet is returned
            // instead of an exception.
            _logger.Error("GetSubTestResultSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
        }
        return ds;
    }

    /// <summary>
    /// Escapes a value for use inside a single-quoted MySQL literal by doubling backslashes and
    /// single quotes; null becomes an empty string. For example, a'b becomes a''b, and c\d becomes
    /// c\\d.
    /// </summary>
    private static string SqlLiteral(string value) =>
        (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

    /// <summary>
    /// Keeps only characters for which char.IsLetterOrDigit is true, so the result can be joined
    /// onto a column name without quoting. For example, st-1 becomes st1, and null becomes an empty
    /// string, which leaves the bare suffix such as A.vuser.
    /// </summary>
    private static string SqlIdentifier(string value) =>
        new string((value ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
}
