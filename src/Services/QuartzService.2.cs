/*
 * Builds MySQL query text for the test dashboards and lists, runs each statement through a
 * DbConnect created on the caller's connection string, and returns the one result table wrapped in
 * a new DataSet. The service-level methods read APIRUN_SERVICE with its test and tuning rows, and
 * the scenario region reads APIRUN_SCENARIO_TEST and APIRUN_TUNING filtered by cycle and test
 * type. Caller text enters the SQL only through EscapeSqlValue, and status literals come from the
 * names of TestStatus and TuningStatus members. No state is shared between calls, because each
 * method creates and disposes its own connection. Most methods log a failure through _logger and
 * then rethrow it.
 */
using Backend.Helpers.Quartz;
using static Backend.Helpers.Util;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using NLog.LayoutRenderers;
using OpenTelemetry.Trace;
using System;
using System.Data;
using System.Data.Common;
using System.Net.NetworkInformation;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Transactions;
using DbConnect = Backend.Helpers.Quartz.MySqlDbConnectForQuartz;

namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// Doubles every backslash and every single quote so the value can sit inside a
        /// single-quoted MySQL literal. For example, it's becomes it''s and a\b becomes a\\b. A
        /// null input comes back as null, and C# string concatenation then inserts nothing between
        /// the quotes, so the filter compares against an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Counts tuning rows flagged with tuntype 'Y' for each service type, split by tuning
        /// status and by defect type, and adds one rollup row for all types. Because both joins are
        /// inner joins, a service with no flagged tuning row adds nothing, and a service with
        /// several flagged rows is counted once per row.
        /// </summary>
        private async Task<DataSet> GetSvcDefectDashboardSummary(string connectionString)
        {
            DataSet ds = new DataSet();
            // The try covers the DbConnect constructor as well as the query, so a failure at
            // either step is logged.
            try
            {
                using (DbConnect dc = new DbConnect(connectionString))
                {
                    // GROUP BY ... WITH ROLLUP makes MySQL append a super-aggregate row whose type
                    // is NULL. COALESCE gives that row the label '합계' so callers can tell it apart
                    // from the real types. IFNULL around each SUM keeps the columns at 0 instead
                    // of NULL. ClosedSum counts CLOSED and CLOSED1 together, so it always equals
                    // Closed plus Closed1.
                    string statement = " SELECT " +
                        " COALESCE(A.type,'합계') AS 'Type'" +
                        " ,COUNT(A.svcid) AS 'Cnt'" +
                        " ,IFNULL(SUM(CASE WHEN C.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'OPEN' THEN 1   ELSE 0  END),0) AS 'Open'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'IN_PROGRESS' THEN 1   ELSE 0  END),0) AS 'In_Progress'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'FIXED' THEN 1 ELSE 0  END),0) AS 'Fixed'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'REOPEN' THEN 1 ELSE 0 END),0) AS 'Reopen'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'CLOSED' THEN 1 ELSE 0 END),0) AS 'Closed'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) AS 'Closed1'" +
                        " ,IFNULL(SUM(CASE WHEN C.status = 'CLOSED' OR C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) AS 'ClosedSum'" +
                        " ,IFNULL(ROUND(IFNULL(SUM(CASE WHEN C.status = 'CLOSED' OR C.status = 'CLOSED1' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'App'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'Sql'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'AppSql'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'Tmf'" +
                        " ,IFNULL(SUM(CASE WHEN C.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'If'" +
                        " FROM APIRUN_SERVICE A " +
                        " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID" +
                        " INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID" +
                        " WHERE C.tuntype = 'Y'" +
                        " GROUP BY A.type WITH ROLLUP";
                    // The table is added to the DataSet inside the using block, and the set keeps
                    // the table after the block disposes it. The connection is disposed when the
                    // outer block ends.
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                return ds;
            }
            catch (Exception e)
            {
                // When an inner exception exists, only its message is logged. Otherwise the outer
                // message and stack trace are logged. The same pattern repeats in the methods
                // below.
                _logger.Error("GetSvcDefectDashboardSummary Error :" + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                // A bare throw rethrows the original exception with its stack trace, so callers
                // still see the failure after it has been logged.
                throw;
            }
        }
        /// <summary>
        /// Counts services for each type, with priority values '상', '중' and '하' reported as the
        /// MCP, CP and ETC columns, split by test status, and adds a rollup total row. This method
        /// has no try/catch, so a query failure reaches the caller without being logged here.
        /// </summary>
        private async Task<DataSet> GetSvcFunDashboardSummary(string connectionString)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                // The inner query groups by type, priority, svcid and status. A service tested
                // several times with the same status is therefore counted once, and a service with
                // two different statuses is counted once under each. Each 진척율 divides passes by
                // rows whose status is not the excluded value, and GREATEST keeps the divisor at 1
                // or more. For example, 3 passes out of 5 non-excluded rows gives ROUND(0.6*100,0)
                // = 60, and a priority with no rows gives 0 instead of a division error. A NULL
                // status fails the <> test and is left out of the divisor.
                string statement =
                    " SELECT " +
                    "     COALESCE(func.type,'합계') AS Type, " +
                    "     COUNT(func.svcid) AS Cnt," +

                    "     IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_PASS," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_FAIL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_NOTCOMPLETED, " +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '상' AND func.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As MCP_진척율," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '중' AND func.status = '" + TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As CP_PASS," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As CP_FAIL," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As CP_NOTCOMPLETED," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As CP_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '중' AND func.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As CP_진척율," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As ETC_PASS," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_FAIL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_NOTCOMPLETED," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '하' AND func.status <> '" + TestStatus.제외.ToString() + "' THEN 1 ELSE 0 END),1)*100,0),0) As ETC_진척율 " +
                    "    FROM " +
                    "    ( " +
                    "      SELECT " +
                    "           a.type AS type, " +
                    "          a.priority AS priority, " +
                    "          a.svcid AS svcid, " +
                    "          b.status AS status " +
                    "          FROM APIRUN_SERVICE a " +
                    "          INNER JOIN APIRUN_SERVICE_TEST b ON a.SERVICE_ID = b.SERVICE_ID " +
                    "          WHERE 1 = 1 " +
                    "        GROUP BY a.type, a.priority,a.svcid, b.status " +
                    "     ) func " +
                    "  GROUP BY func.type WITH ROLLUP";


                // Same execute-and-wrap step as the defect summary, so the returned set holds
                // exactly one table.
                using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
            }
            return ds;
        }




        /// <summary>
        /// Lists tuning rows flagged with tuntype 'Y' together with the details of their service,
        /// newest update first, optionally limited to one test cycle.
        /// </summary>
        private async Task<DataSet> GetSvcTestDefectList(string connectionString, string cycle)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                string statement =
                    " SELECT" +
                    "    C.TUNING_ID As id," +
                    "    A.type As type," +
                    "    A.bizType As bizType," +
                    "    A.bizdetail As bizdetail," +
                    "    A.svcid As svcid," +
                    "    A.svcname As svcname," +
                    "    C.testtype As testtype," +
                    "    A.priority As priority," +
                    "    C.deftype As deftype," +
                    "    C.reviewer As reviewer," +
                    "    LEFT(C.reviewdate,10) As reviewdate ," +
                    "    C.responsible As responsible," +

                    "    C.status As status" +
                    " FROM APIRUN_SERVICE A" +
                    " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID " +
                    " INNER JOIN APIRUN_TUNING C ON A.SERVICE_ID = C.SERVICE_ID " +
                    " WHERE C.tuntype = 'Y'";
                // The cycle filter is added only for a non-empty value, so an empty cycle returns
                // rows from every cycle. Calling ToString on a null cycle throws
                // NullReferenceException before IsNullOrEmpty runs, so null is not accepted here.
                if (!string.IsNullOrEmpty(cycle.ToString())) statement = statement + " AND B.cycle = '" + EscapeSqlValue(cycle) + "'";
                // ORDER BY has to be appended after every WHERE condition, which is why the
                // optional filter is added first.
                statement += " ORDER BY  C.UPDATED_DATE DESC";
                using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
            }
            return ds;
        }
        /// <summary>
        /// Returns one row for each service and test pair, with execution date, developer and
        /// status, optionally filtered by cycle and ordered by SERVICE_ID and then svcid.
        /// </summary>
        private async Task<DataSet> GetSvcTestList(string connectionString, string cycle)
        {
            DataSet ds = new DataSet();
            try
            {
                using (DbConnect dc = new DbConnect(connectionString))
                {
                    string statement =
                        "SELECT A.SERVICE_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.priority,A.automation,A.svcid,A.svcname,B.execdate,A.developer,B.status " +
                        "FROM APIRUN_SERVICE A " +
                        " INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID " +
                        "WHERE 1=1";

                    // Uses the same optional cycle filter as GetSvcTestDefectList, with the same
                    // behaviour on null. WHERE 1=1 lets every added filter begin with AND.
                    if (!string.IsNullOrEmpty(cycle.ToString())) statement = statement + " AND B.cycle = '" + EscapeSqlValue(cycle) + "'";
                    statement += " ORDER BY SERVICE_ID, svcid";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
            }
            catch (Exception e)
            {
                _logger.Error("GetSvcTestList Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                throw;
            }

            return ds;
        }




        #region 시나리오
        /// <summary>
        /// Builds a seven-day history of defect totals for each scenario type, for one cycle and
        /// test type, plus one '합계' row per execution date that sums across types.
        /// </summary>
        private async Task<DataSet> GetScenarioTestDefectHistorySummary(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    // The UNION ALL branch repeats the first branch but uses the constant '합계' in
                    // place of TYPE and groups only by EXEC_DATE, which produces the total across
                    // types. Both branches must keep the same columns in the same order. TEST_TYPE
                    // always reads '전체', whatever testType is. FIXED_RATE counts fixed plus closed
                    // over total, so FIXED 2, CLOSED 4 and TOTAL 8 give 75, and CLOSED_RATE gives
                    // 50. GREATEST stops a zero total from dividing by zero. The seven-day window
                    // is measured from the database server's NOW().
                    string statement =
                      "SELECT     " +
                    "    *" +
                    "FROM" +
                    "    (SELECT         " +
                    "        TYPE,           " +
                    "        '전체' AS TEST_TYPE,           " +
                    "        CYCLE,           " +
                    "        LEFT(EXEC_DATE, 10) AS EXEC_DATE,           " +
                    "        SUM(TOTAL) AS TOTAL,           " +
                    "        SUM(NEW) AS NEW,           " +
                    "        SUM(REOPEN) AS REOPEN,           " +
                    "        SUM(OPEN) AS OPEN,           " +
                    "        SUM(IN_PROGRESS) AS IN_PROGRESS,           " +
                    "        SUM(FIXED) AS FIXED,           " +
                    "        SUM(CLOSED) AS CLOSED,           " +
                    "        ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,           " +
                    "        ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE   " +
                    "    FROM APIRUN_TUNING_SUMMARY   " +
                    "    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - 7 DAY)   " +
                    "    AND TEST_TYPE = '" + EscapeSqlValue(testType) + "'   " +
                    "    AND CYCLE = '" + EscapeSqlValue(cycle) + "'   " +
                    "    GROUP BY TYPE , CYCLE , EXEC_DATE     " +
                    "    UNION ALL SELECT        " +
                    "        '합계',           " +
                    "        '전체' AS TEST_TYPE,           " +
                    "        CYCLE,           " +
                    "        LEFT(EXEC_DATE, 10) AS EXEC_DATE,           " +
                    "        SUM(TOTAL) AS TOTAL,           " +
                    "        SUM(NEW) AS NEW,           " +
                    "        SUM(REOPEN) AS REOPEN,           " +
                    "        SUM(OPEN) AS OPEN,           " +
                    "        SUM(IN_PROGRESS) AS IN_PROGRESS,           " +
                    "        SUM(FIXED) AS FIXED,           " +
                    "        SUM(CLOSED) AS CLOSED,           " +
                    "        ROUND((SUM(FIXED) + SUM(CLOSED)) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS FIXED_RATE,           " +
                    "        ROUND(SUM(CLOSED) / GREATEST(SUM(TOTAL), 1) * 100, 0) AS CLOSED_RATE   " +
                    "    FROM APIRUN_TUNING_SUMMARY   " +
                    "    WHERE EXEC_DATE > DATE_ADD(NOW(), INTERVAL - 7 DAY)   " +
                    "    AND TEST_TYPE = '" + EscapeSqlValue(testType) + "'   " +
                    "    AND CYCLE = '" + EscapeSqlValue(cycle) + "'   " +
                    "    GROUP BY EXEC_DATE) A " +
                    "ORDER BY A.TYPE , A.EXEC_DATE";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioTestDefectHistorySummary Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }

                // This return is reached only when the query succeeded, because the catch always
                // rethrows.
                return ds;
            }
        }

        /// <summary>
        /// Lists flagged tuning rows linked to scenario tests, with test-case, review and
        /// assignment details, newest update first. The cycle filter and the test type filter are
        /// each optional.
        /// </summary>
        private async Task<DataSet> GetScenarioTestDefectList(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    string statement =
                        "SELECT    " +
                        "  B.TUNING_ID As id," +
                        "  A.type As type," +
                        "  A.bizType As bizType," +
                        "  A.bizdetail As bizdetail," +
                        "  A.testcase As testcase," +
                        "  A.description As tc_description," +
                        "  B.deftype As deftype," +
                        "  B.status As status," +
                        "  A.testtype As testtype," +
                        "  A.cycle As cycle," +
                        "  B.severity As severity," +

                        "  B.reviewer As reviewer," +
                        "  LEFT(B.reviewdate,10) As reviewdate ," +
                        "   B.description As description, " +
                        "  B.team As team," +
                        "  B.responsible As responsible," +
                        "  B.comment As comment" +
                         ", B.updatetype As updatetype" +
                         ", B.closetype closetype" +
                    " FROM APIRUN_SCENARIO_TEST A INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID" +
                         " WHERE B.tuntype = 'Y'";
                    // An empty cycle keeps all cycles, but a null cycle throws at ToString. This
                    // filter applies to the scenario test's cycle.
                    if (!string.IsNullOrEmpty(cycle.ToString())) statement = statement + " AND A.cycle = '" + EscapeSqlValue(cycle) + "'";
                    // testType is passed to IsNullOrEmpty directly, so a null test type simply
                    // skips the filter. This filter applies to the tuning row's testtype, not the
                    // scenario test's.
                    if (!string.IsNullOrEmpty(testType)) statement = statement + " AND B.testtype = '" + EscapeSqlValue(testType) + "'";
                    statement += " ORDER BY  B.UPDATED_DATE DESC";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioTestDefectList Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
        /// <summary>
        /// Returns every column of APIRUN_SCENARIO_TEST for the optional cycle and test type,
        /// ordered by SCENARIO_TEST_ID and then testcase.
        /// </summary>
        private async Task<DataSet> GetScenarioTestList(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    string statement =
                        "SELECT *" +
                        " FROM APIRUN_SCENARIO_TEST A" +
                        "  WHERE 1=1";

                    // Both filters apply to the same table here, so they narrow the same rows.
                    // When both are empty, the whole table is returned.
                    if (!string.IsNullOrEmpty(cycle.ToString())) statement = statement + " AND A.cycle = '" + EscapeSqlValue(cycle) + "'";
                    if (!string.IsNullOrEmpty(testType)) statement = statement + " AND A.testtype = '" + EscapeSqlValue(testType) + "'";
                    statement += " ORDER BY SCENARIO_TEST_ID, testcase";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioTestList Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
        /// <summary>
        /// Summarises scenario test cases for each type and priority, for one cycle and test type.
        /// It produces the same MCP, CP and ETC pass, fail, excluded, not-run and 진척율 columns as
        /// GetSvcFunDashboardSummary, but reads ts_status and labels its rollup row '합계-유형'.
        /// </summary>
        private async Task<DataSet> GetScenarioFunDashBoardSummary(string connectionString, string cycle, string testType, bool planned)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    // Unlike the service version, the inner query has no GROUP BY, so every
                    // scenario row is counted. The statement is left open after the WHERE clause
                    // so the optional date filter can be appended before the derived table is
                    // closed. Here cycle and testType are always applied, and a null value becomes
                    // a comparison with an empty string.
                    string statement =
                    " SELECT " +
                    "     COALESCE(func.type,'합계-유형') AS Type, " +
                    "     COUNT(func.testcase) AS Cnt," +

                    "     IFNULL(SUM(CASE WHEN func.priority = '상' THEN 1 ElSE 0 END),0) As MCP_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_PASS," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_FAIL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_NOTCOMPLETED, " +
                    "     IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As MCP_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '상' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '상' AND func.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),1)*100,0),0) As MCP_진척율," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '중' THEN 1 ElSE 0 END),0) As CP_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '중' AND func.status = '" + TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As CP_PASS," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As CP_FAIL," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As CP_NOTCOMPLETED," +
                    "     IFNULL(SUM(CASE  WHEN func.priority = '중' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As CP_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '중' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '중' AND func.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),1)*100,0),0) As CP_진척율," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' THEN 1 ElSE 0 END),0) As ETC_TOTAL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.성공.ToString() + "'  THEN 1 ElSE 0 END),0) As ETC_PASS," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.실패.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_FAIL," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.제외.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_NOTCOMPLETED," +
                    "     IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.미수행.ToString() + "' THEN 1 ElSE 0 END),0) As ETC_NORUN," +
                    "     IFNULL(ROUND(IFNULL(SUM(CASE WHEN func.priority = '하' AND func.status = '" + TestStatus.성공.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN func.priority = '하' AND func.status <> '" + TestStatus.제외.ToString() + "'  THEN 1 ELSE 0 END),1)*100,0),0) As ETC_진척율 " +
                    "    FROM " +
                    "    ( " +
                    "      SELECT " +
                    "           A.type AS type, " +
                    "          A.priority AS priority, " +
                    "          A.testcase AS testcase, " +
                    "          A.ts_status AS status " +
                    " FROM APIRUN_SCENARIO_TEST A " +
                    " WHERE 1 = 1 " +
                    " AND A.cycle = '" + EscapeSqlValue(cycle) + "'" +
                    " AND A.testtype = '" + EscapeSqlValue(testType) + "'";

                    if (planned) //true일때 계획대비만 조회
                    {
                        // The cutoff is the application server's current date written as
                        // yyyy-MM-dd, and only rows whose planneddate compares as not after that
                        // text remain.
                        statement = statement + " AND A.planneddate <= '" + string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "'";
                    }

                    // This closes the derived table and adds the rollup grouping. It must come
                    // after every filter, because anything appended later would fall outside the
                    // subquery.
                    statement = statement + "   ) func   GROUP BY func.type WITH ROLLUP";

                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioFunDashBoardSummary Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
        /// <summary>
        /// Counts scenario tests for each type and status value, for one cycle and test type. No
        /// rollup row is added, so callers must sum the counts themselves if they need totals.
        /// </summary>
        private async Task<DataSet> GetScenarioType(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    string statement = "SELECT  A.type AS type, A.status AS status, COUNT(*) AS cnt FROM APIRUN_SCENARIO_TEST A  WHERE 1 = 1 AND A.testtype = '" + EscapeSqlValue(testType) + "' AND A.cycle = '" + EscapeSqlValue(cycle) + "' GROUP BY A.type, A.status";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioType Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
        /// <summary>
        /// Returns each defect type's share of the flagged tuning rows, for one cycle and test
        /// type, as a whole-number percentage.
        /// </summary>
        private async Task<DataSet> GetScenarioDefectType(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    // Subquery A counts rows per deftype, and subquery B counts all of them in a
                    // single row. The comma join pairs every A row with that one B row, so ratio
                    // is A.cnt / B.cnt * 100 rounded; for example, 3 of 12 gives 25.
                    // COUNT(deftype) skips NULL values, so a NULL deftype group shows 0 and does
                    // not add to the total. When no rows match, A is empty and so is the result.
                    string statement = "SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio FROM(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE tuntype = 'Y' AND B.cycle = '" + EscapeSqlValue(cycle) + "' AND B.testtype = '" + EscapeSqlValue(testType) + "' GROUP BY deftype) A,(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_TUNING A INNER JOIN APIRUN_SCENARIO_TEST B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE tuntype = 'Y' AND B.cycle = '" + EscapeSqlValue(cycle) + "' AND B.testtype = '" + EscapeSqlValue(testType) + "' ) B";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }

                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioDefectType Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
        /// <summary>
        /// Counts flagged tuning rows for one cycle and test type, for each scenario type and
        /// business type, split by TuningStatus value and by defect type, with rollup rows.
        /// </summary>
        private async Task<DataSet> GetScenarioDefectDashboardSummary(string connectionString, string cycle, string testType)
        {
            DataSet ds = new DataSet();
            using (DbConnect dc = new DbConnect(connectionString))
            {
                try
                {
                    // WITH ROLLUP over two columns adds a subtotal row for each type, where
                    // biztype is NULL and shown as '소계'. It also adds one grand total row where
                    // both columns are NULL, shown as '합계' and '소계'. Status buckets compare
                    // against TuningStatus member names, and ClosedSum adds the 확인완료 and 조건부확인완료
                    // counts. The cycle filter applies to the scenario test and the test type
                    // filter to the tuning row.
                    string statement = " SELECT COALESCE(A.type,'합계') AS 'Type', COALESCE(A.biztype,'소계') AS 'BizType', COUNT(A.testcase) AS 'Cnt', IFNULL(SUM(CASE WHEN B.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.등록됨.ToString() + "' THEN 1   ELSE 0  END),0) AS 'New', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1   ELSE 0  END),0) AS 'ReOpen', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치자지정.ToString() + "' THEN 1   ELSE 0  END),0) AS 'Open', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치중.ToString() + "' THEN 1   ELSE 0  END),0) AS 'In_Progress', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조치완료.ToString() + "' THEN 1 ELSE 0  END),0) AS 'Fixed', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.재결함.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Reopen', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Closed1', IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'ClosedSum', IFNULL(ROUND(IFNULL(SUM(CASE WHEN B.status = '" + TuningStatus.확인완료.ToString() + "' OR B.status = '" + TuningStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1),0) * 100,0) AS '해결율', IFNULL(SUM(CASE WHEN B.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum', IFNULL(SUM(CASE WHEN B.deftype = '기능' THEN 1 ELSE 0 END),0) AS '기능', IFNULL(SUM(CASE WHEN B.deftype = '화면표준' THEN 1 ELSE 0 END),0) AS '화면표준', IFNULL(SUM(CASE WHEN B.deftype = 'StoryBoard상이' THEN 1 ELSE 0 END),0) AS '화면구성', IFNULL(SUM(CASE WHEN B.deftype = '메시지' THEN 1 ELSE 0 END),0) AS '메시지', IFNULL(SUM(CASE WHEN B.deftype = '데이터' THEN 1 ELSE 0 END),0) AS '데이터', IFNULL(SUM(CASE WHEN B.deftype = '출력' THEN 1 ELSE 0 END),0) AS '출력', IFNULL(SUM(CASE WHEN B.deftype = '성능' THEN 1 ELSE 0 END),0) AS '성능', IFNULL(SUM(CASE WHEN B.deftype = '환경' THEN 1 ELSE 0 END),0) AS '환경', IFNULL(SUM(CASE WHEN B.deftype = '개선사항' THEN 1 ELSE 0 END),0) AS '하'    FROM APIRUN_SCENARIO_TEST A     INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID    WHERE B.tuntype = 'Y'    AND A.cycle = '" + EscapeSqlValue(cycle) + "'    AND B.testtype = '" + EscapeSqlValue(testType) + "'    GROUP BY A.type, A.biztype WITH ROLLUP";
                    using (DataTable dt = await dc.Dt(statement)) { ds.Tables.Add(dt); }
                }
                catch (Exception e)
                {
                    _logger.Error("GetScenarioDefectDashboardSummary Error : " + (e.InnerException == null ? e.Message + "\r\n" + e.StackTrace : e.InnerException.Message));
                    throw;
                }

                // As in the other scenario methods, the DataSet is returned only after a
                // successful query, because any failure has already been logged and rethrown.
                return ds;
            }
        }


        #endregion
    }
}
