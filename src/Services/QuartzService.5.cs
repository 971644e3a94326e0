/*
 * Builds report DataSets from a MySQL database: defect dashboards, scalability and compound test
 * dashboards, performance test lists with an appended total row, a defect-type ratio chart and
 * monitoring summaries. Every method opens its own MySqlDbConnectForQuartz from the given
 * connection string and builds one SQL string by concatenation, using enum member names as the
 * status and test-type literals. It runs the SQL once through dc.Dt and returns a new DataSet
 * holding that single DataTable. The only shared state is _logger, which logs the inner
 * exception's message if there is one, or else the message and stack trace. All methods except
 * GetDefectDashboardSummary then rethrow.
 */
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models;
using Quartz.Util;
using static Backend.Helpers.Util;
using NLog;
using OfficeOpenXml;
using System;

namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// Counts tuning defects per APIRUN_TEST.type, broken down by defect status and by deftype,
        /// with a rollup total row. The cycle argument does not enter the SQL.
        /// </summary>
        private async Task<System.Data.DataSet> GetDefectDashboardSummary(string connectionString, string cycle, string testType)
        {

            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Count is the number of joined defect rows per type, since the INNER JOIN
                    // yields one row per defect. ClosedSum adds the two closed statuses, and 해결율
                    // is ClosedSum / GREATEST(COUNT(0),1) * 100 rounded to a whole number. For
                    // example, 3 closed of 8 rows gives 37.5, which rounds to 38. GREATEST keeps
                    // the divisor at 1 or more. Status literals come from DefectStatus names, so
                    // renaming an enum member changes which stored values match.
                    string statement = @" " +
                        "SELECT " +
                            "COALESCE(a.type,'합계-유형') AS 'Type'," +
                            "COUNT(a.TEST_ID) AS 'Count'," +
                            "IFNULL(SUM(CASE WHEN c.status IS NOT NULL THEN 1 ELSE 0 END),0) AS 'StatusSum'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.조치자지정.ToString() + "' THEN 1  ELSE 0 END),0) AS 'OPEN'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'UNDER_GUIDE'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.조치중.ToString() + "' THEN 1  ELSE 0 END),0) AS 'IN_PROGRESS'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'FIXED'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.재결함.ToString() + "' THEN 1 ELSE 0 END),0) AS 'REOPEN'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'CLOSED'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'CLOSED1'," +
                            "IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.확인완료.ToString() + "' OR c.status = '" + DefectStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'ClosedSum'," +
                            "IFNULL(ROUND(IFNULL(SUM(CASE WHEN c.status = '" + DefectStatus.확인완료.ToString() + "' OR c.status = '" + DefectStatus.조건부확인완료.ToString() + "' THEN 1 ELSE 0 END),0) / GREATEST(COUNT(0),1) * 100,0),0) AS '해결율'," +
                            "IFNULL(SUM(CASE WHEN c.deftype IS NOT NULL THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                            "IFNULL(SUM(CASE WHEN c.deftype = 'APP' THEN 1 ELSE 0 END),0) AS 'APP'," +
                            "IFNULL(SUM(CASE WHEN c.deftype = 'SQL' THEN 1 ELSE 0 END),0) AS 'SQL'," +
                            "IFNULL(SUM(CASE WHEN c.deftype = 'APPSQL' THEN 1 ELSE 0 END),0) AS 'APPSQL'," +
                            "IFNULL(SUM(CASE WHEN c.deftype = 'TMF' THEN 1 ELSE 0 END),0) AS 'TMF'," +
                            "IFNULL(SUM(CASE WHEN c.deftype = 'IF' THEN 1 ELSE 0 END),0) AS 'IF'  " +
                        "FROM " +
                            "APIRUN_TEST a " +
                            "INNER JOIN APIRUN_DEFECT c ON a.TEST_ID = c.TEST_ID " +
                        "WHERE " +
                            "c.tuntype = 'Y' " +
                            "AND a.usetype = 'Y'";
                    // An empty or null testType leaves out the testtype condition, so defects of
                    // every test type are counted together.
                    if (!string.IsNullOrEmpty(testType))
                    {
                        // The caller's value is passed through EscapeSqlValue before it is put
                        // inside the quotes.
                        statement += "   AND c.testtype = '" + EscapeSqlValue(testType) + "'";
                    }
                    // WITH ROLLUP adds a final row whose type is NULL, and the COALESCE above
                    // renames it to '합계-유형'. This row holds the same sums over all types.
                    statement += "    GROUP BY a.type WITH ROLLUP";

                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other methods here, this catch does not rethrow. A failure is
                    // only logged, and the caller gets a DataSet with no table.
                    _logger.Error("GetTestDetailsDashBoardSummary Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                }
                // Returned inside the using, so the connection is disposed after the DataSet is
                // handed back.
                return ds;
            }
        }

        /// <summary>
        /// Puts one row per test type next to each other: scalability test results for the given
        /// cycle and 과부하 defect counts. A '합계' row holds the totals.
        /// </summary>
        private async Task<System.Data.DataSet> GetStDashBoardSummary(string connectionString, string cycle)
        {
            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Subquery A counts APIRUN_SCALABILITY_TEST results for the cycle, and
                    // subquery B counts APIRUN_DEFECT rows. B has no cycle filter, so its defect
                    // counts span every cycle. The comma join with A.type = B.type keeps only
                    // types that appear in both. Both rollup rows are labelled '합계', so the totals
                    // also pair up. 성공율 is rounded to two places before it is multiplied: 2 passed
                    // of 3 gives ROUND(0.6667,2)=0.67, and then 67.00. 'Open' takes
                    // DefectStatus.조치자지정 together with the TuningStatus.재결함 name.
                    string statement = "SELECT * FROM " +
                        "    (SELECT COALESCE(B.type,'합계')  AS 'Type'," +
                        "    IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun'," +
                        "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율'" +
                        "    FROM APIRUN_SCALABILITY_TEST  A " +
                        "    INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                        "    WHERE B.usetype = 'Y'" +
                        "    AND B.SST_ONLY = 'N'" +
                        "    AND A.cycle = '" + EscapeSqlValue(cycle) + "'" +
                        "    GROUP BY B.type WITH ROLLUP) A," +
                        "    (SELECT COALESCE(A.type,'합계')  AS 'Type'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                        "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율'" +
                        "    FROM APIRUN_TEST A " +
                        "    INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID" +
                        "    WHERE A.usetype = 'Y'" +
                        "    AND A.SST_ONLY = 'N'" +
                        "    GROUP BY A.type WITH ROLLUP) B" +
                        "    WHERE A.type = B.type";

                    // The joined result is a single DataTable with the columns of A followed by
                    // the columns of B. Both halves carry a Type column.
                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    // Logs and rethrows with the original stack kept, so the caller sees the
                    // database error.
                    _logger.Error("GetStDashBoardSummary Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Same two-part dashboard as GetStDashBoardSummary, built from compound test results and
        /// 목표부하 defects.
        /// </summary>
        private async Task<System.Data.DataSet> GetCtDashBoardSummary(string connectionString, string cycle)
        {
            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // This differs from the scalability version only in its source table,
                    // APIRUN_COMPOUND_TEST, and in its defect test type, PerfTestType.목표부하.
                    // Changes to one query usually need to be mirrored in the other so the
                    // dashboards stay comparable.
                    string statement =
                        "SELECT * FROM " +
                        "    (SELECT COALESCE(B.type,'합계')  AS 'Type'," +
                        "    IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed'," +
                        "    IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun'," +
                        "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율'" +
                        "    FROM APIRUN_COMPOUND_TEST  A " +
                        "    INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                        "    WHERE B.usetype = 'Y'" +
                        "    AND B.SST_ONLY = 'N'" +
                        "    AND A.cycle = '" + EscapeSqlValue(cycle) + "'" +
                        "    GROUP BY B.type WITH ROLLUP) A," +
                        "    (SELECT COALESCE(A.type,'합계')  AS 'Type'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                        "    IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                        "    IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율'" +
                        "    FROM APIRUN_TEST A " +
                        "    INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID" +
                        "    WHERE A.usetype = 'Y'" +
                        "    AND A.SST_ONLY = 'N'" +
                        "    GROUP BY A.type WITH ROLLUP) B" +
                        "    WHERE A.type = B.type";

                    // Here dc.Dt runs the whole statement at once, so any SQL error in either
                    // subquery ends up in the catch below.
                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetCtDashBoardSummary Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Lists every APIRUN_TEST row with its count and target-TPS columns and appends a '합계' row
        /// that sums the numeric columns.
        /// </summary>
        private async Task<System.Data.DataSet> GetPerfTestList(string connectionString)
        {
            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // WHERE 1=1 adds no filter, so unused tests (usetype other than 'Y') are
                    // listed and summed too. The 15 selected columns set the positional order that
                    // Rows.Add below must follow.
                    string statement = "SELECT A.TEST_ID,A.type,A.bizType,A.bizdetail,A.scnid,A.scnname,A.testcase,A.comment,A.priority,A.automation,A.asiscnt,A.targetcnt,A.ssttargettps,A.cttargettps,A.sttargettps" +
                        " FROM APIRUN_TEST A " +
                        " WHERE 1=1" +
                        " ORDER BY TEST_ID, asiscnt, testcase";
                    using (var dt = await dc.Dt(statement))
                    {
                        // The total row is only added when there is data, so an empty result comes
                        // back as an empty table with no '합계' row.
                        if (dt.Rows.Count > 0)
                        {
                            // DataTable.Compute runs over the rows already loaded, so each sum
                            // covers exactly the listed tests.
                            var asiscnt = dt.Compute("SUM(asiscnt)", string.Empty);
                            var targetcnt = dt.Compute("SUM(targetcnt)", string.Empty);
                            var ssttargettps = dt.Compute("SUM(ssttargettps)", string.Empty);
                            var cttargettps = dt.Compute("SUM(cttargettps)", string.Empty);
                            var sttargettps = dt.Compute("SUM(sttargettps)", string.Empty);
                            // The total row's TEST_ID is one more than the largest id, which keeps
                            // it distinct from every real test id.
                            var no = dt.Compute("MAX(TEST_ID)", string.Empty);
                            // Values are positional: the id, then '합계' for type, then eight empty
                            // strings for the text columns from bizType to automation, then the
                            // five sums in select order. Because the row is added after the
                            // query's ORDER BY has been applied, it is the last row of the table.
                            dt.Rows.Add((Convert.ToInt32(no) + 1), "합계", "", "", "", "", "", "", "", "", asiscnt, targetcnt, ssttargettps, cttargettps, sttargettps);
                        }
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetPerfTestList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Lists one run per automated test for a cycle, taking the sub-test table and column names
        /// from testType, and appends a '합계' row with totals, averages and derived rates.
        /// </summary>
        private async Task<System.Data.DataSet> GetPerfTestList(string connectionString, string cycle, string testType)
        {
            var ds = new System.Data.DataSet();
            // All three names come from Util helpers keyed by testType and are put straight into
            // the SQL, so they must name a real table, its key column and a column prefix of
            // APIRUN_TEST.
            string subTestTableName = Util.GetSubTestTableName(testType);
            string subTestPrimaryKey = Util.GetSubTestPrimaryKey(testType);
            string subTestColumnName = Util.GetSubTestColumnName(testType);

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // The prefix is joined to 'vuser', 'targettps' and 'targetrt' to choose which
                    // target columns of APIRUN_TEST apply to this test type. B.subTestPrimaryKey
                    // is renamed to id so that the total row code can use a fixed column name.
                    string statement = "SELECT B." + subTestPrimaryKey + " As id ,A.type As type ,A.testcase As testcase ,DATE_FORMAT(B.execdate,'%Y-%m-%d') As execdate ,B.status As status ,A." + subTestColumnName + "vuser As targetuser ,A." + subTestColumnName + "targettps As targettps ,B.actualtps As actualtps ,ROUND(B.tpsrate,0) As tps달성율 ,A." + subTestColumnName + "targetrt As targetrt ,B.actualrt As actualrt ,B.actual90pctrt As actual90pctrt ,ROUND(B.rtrate,0) As 응답속도달성율 ,B.executed As executed ,B.passed As passed ,B.failed As failed ,ROUND(B.executedrate,0) As 거래성공율 ,A.TEST_ID As TEST_ID ,B.comment As description FROM APIRUN_TEST A "
                        + "INNER JOIN " + subTestTableName + " B ON A.TEST_ID = B.TEST_ID "
                        + "WHERE A.usetype = 'Y'";
                    // Tests with SST_ONLY set are kept only when testType is PerfTestType.단위부하.
                    // Every other type keeps only SST_ONLY = 'N' tests.
                    if (testType != PerfTestType.단위부하.ToString())
                    {
                        statement += " AND A.SST_ONLY = 'N'";
                    }
                    // Only the cycle is escaped. The sort goes by sub-test key first and then by
                    // type and testcase.
                    statement += " AND A.automation = 'Y' AND B.cycle = '" + EscapeSqlValue(cycle) + "' ORDER BY B." + subTestPrimaryKey + " , A.type, A.testcase ";

                    using (var dt = await dc.Dt(statement))
                    {
                        // Without this guard, Compute on an empty table would give no values to
                        // parse.
                        if (dt.Rows.Count > 0)
                        {
                            var targetUser = dt.Compute("SUM(targetuser)", string.Empty);
                            var targetTps = dt.Compute("SUM(targettps)", string.Empty);
                            var actualtps = dt.Compute("SUM(actualtps)", string.Empty);
                            // Response times are averaged, not summed, because a total of response
                            // times has no meaning. User and TPS columns are summed.
                            var targetRt = dt.Compute("AVG(targetrt)", string.Empty);
                            var actualrt = dt.Compute("AVG(actualrt)", string.Empty);
                            var actual90pctrt = dt.Compute("AVG(actual90pctrt)", string.Empty);
                            var executed = dt.Compute("SUM(executed)", string.Empty);
                            var passed = dt.Compute("SUM(passed)", string.Empty);
                            var failed = dt.Compute("SUM(failed)", string.Empty);
                            // The total row's id is MAX(id) + 1, the same way the other overload
                            // sets TEST_ID.
                            var no = dt.Compute("MAX(id)", string.Empty);
                            // The 19 values follow the select order, with 0 for TEST_ID and an
                            // empty description at the end. The rates are recomputed from the
                            // totals rather than averaged: actual/target TPS gives 150/200 =
                            // 75.00, target/actual response time gives 2.0/2.5 = 80.00, and
                            // passed/executed gives 95/100 = "95" using format F0. Note that the
                            // response-time rate is inverted, so a faster actual time than the
                            // target scores above 100.
                            dt.Rows.Add((Convert.ToInt32(no) + 1), "합계", string.Empty, string.Empty, string.Empty,
                                targetUser,
                                float.Parse(targetTps.ToString()).ToString("F2"),
                                float.Parse(actualtps.ToString()).ToString("F2"),
                                ((float.Parse(actualtps.ToString()) / float.Parse(targetTps.ToString())) * 100).ToString("F2"),
                                float.Parse(targetRt.ToString()).ToString("F2"),
                                float.Parse(actualrt.ToString()).ToString("F2"),
                                float.Parse(actual90pctrt.ToString()).ToString("F2"),
                                ((float.Parse(targetRt.ToString()) / float.Parse(actualrt.ToString())) * 100).ToString("F2"),
                                executed,
                                passed,
                                failed,
                                ((float.Parse(passed.ToString()) / float.Parse(executed.ToString())) * 100).ToString("F0"),
                                0, string.Empty);
                        }
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetPerfTestList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Lists tuning defects (tuntype 'Y') with their test details, optionally for one test
        /// type, newest update first.
        /// </summary>
        private async Task<System.Data.DataSet> GetPerfTestDefectList(string connectionString, string testType)
        {
            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // DEFECT_ID leads the column list. TEST_ID is selected last so each defect can
                    // be traced back to its test.
                    string statement =
                        "SELECT " +
                        "   C.DEFECT_ID,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.testcase As testcase,C.deftype As deftype,C.testtype As testtype,C.status As status,C.reviewer As reviewer,C.reviewdate As reviewdate " +
                        ",C.tuner As tuner,C.responsible As responsible,C.description As description,A.TEST_ID AS TEST_ID FROM APIRUN_TEST A " +
                        " INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y'";
                    // An empty or null testType returns defects of all test types.
                    if (!string.IsNullOrEmpty(testType))
                    {
                        statement += " AND C.testtype = '" + EscapeSqlValue(testType) + "'";
                    }
                    // Ordering by UPDATED_DATE DESC puts the most recently changed defects first.
                    statement += " ORDER BY  C.UPDATED_DATE DESC";
                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetPerfTestDefectList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Gives each deftype's share, as a whole percentage, of all tuning defects, optionally
        /// limited to one test type.
        /// </summary>
        private async Task<System.Data.DataSet> GetDefectChart(string connectionString, string testType)
        {
            var ds = new System.Data.DataSet();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Subquery A counts defects per deftype, and B is a single row holding the
                    // overall count, cross-joined onto every row of A. For example, 12 APP defects
                    // out of 40 gives ROUND(12/40*100,0) = 30. COUNT(deftype) skips NULLs, so a
                    // NULL deftype group gets a count and a ratio of 0.
                    string statement =
                        "SELECT A.deftype ,ROUND(A.cnt / B.cnt * 100,0) AS ratio " +
                        "FROM(SELECT  deftype AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y'";
                    if (!string.IsNullOrEmpty(testType))
                    {
                        statement += " AND testtype = '" + EscapeSqlValue(testType) + "'";
                    }
                    // B's deftype is a constant and is never used to join. B only supplies the
                    // denominator.
                    statement += " GROUP BY deftype) A,(SELECT  '' AS 'deftype', COUNT(deftype)  AS 'cnt' FROM APIRUN_DEFECT WHERE tuntype = 'Y'";
                    if (!string.IsNullOrEmpty(testType))
                    {
                        // The same testType filter is added to B so that the numerator and the
                        // denominator count the same set of defects. Without it, the ratios would
                        // no longer add up to about 100.
                        statement += " AND testtype = '" + EscapeSqlValue(testType) + "'";
                    }
                    statement += " ) B";

                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetDefectChart Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Returns one row of overall monitoring figures (average and maximum response time,
        /// availability, apdex), taken either over a recent period or for one service on a given
        /// date.
        /// </summary>
        private async Task<System.Data.DataSet> GetMonitoringSummary(string connectionString, string period, string execDate, string svcId)
        {
            var ds = new System.Data.DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;

            // The four period labels become negative day offsets. Any other value passes through
            // unchanged and must parse as a number, so "-3" would give a three-day window.
            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    period = "-27";
                    break;
            }
            // Runs before the try block, so a period that is not numeric throws FormatException
            // without the error being logged. An empty period leaves both bounds empty.
            if (!string.IsNullOrEmpty(period))
            {
                // The window runs from the current local time minus the offset up to the current
                // time, to the second. "1주" therefore covers the last 7 × 24 hours.
                startDate = string.Format(DateTime.Now.AddDays(Double.Parse(period)).ToString("yyyy-MM-dd HH:mm:ss"));
                endDate = string.Format(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // IFNULL turns the NULL aggregates that come from no matching rows into 0.
                    // Because the query has no GROUP BY, it always returns exactly one row.
                    string statement =
                        "SELECT ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                        "FROM APIRUN_MONITOR A";
                    // The period window is used unless both execDate and svcId are given.
                    // Supplying only one of them still falls back to the window.
                    if (string.IsNullOrEmpty(execDate) || string.IsNullOrEmpty(svcId))
                    {
                        statement += " WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "'";
                    }
                    else
                    {
                        // LIKE with a trailing % matches every EXEC_DATE that starts with
                        // execDate, so a day prefix covers all timestamps of that day.
                        statement += " WHERE A.EXEC_DATE LIKE '" + EscapeSqlValue(execDate) + "%' AND A.SVCID = '" + EscapeSqlValue(svcId) + "'";
                    }

                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetMonitoringSummary Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Returns monitoring averages per service, grouped by its type and business fields, over a
        /// period or for one service and date.
        /// </summary>
        private async Task<System.Data.DataSet> GetMonitoringSummaryList(string connectionString, string period, string execDate, string svcId)
        {
            var ds = new System.Data.DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;

            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    period = "-27";
                    break;
            }

            if (!string.IsNullOrEmpty(period))
            {
                startDate = string.Format(DateTime.Now.AddDays(Double.Parse(period)).ToString("yyyy-MM-dd HH:mm:ss"));
                endDate = string.Format(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    string statement =
                        "SELECT  B.type As type, B.biztype As biztype, B.bizdetail As bizdetail, B.svcid As svcid, B.svcname As svcname, " +
                        "ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                        "FROM APIRUN_MONITOR A " +
                        "INNER JOIN APIRUN_SERVICE B ON A.SERVICE_ID = B.SERVICE_ID";

                    // The branch rule matches GetMonitoringSummary: the window is used unless both
                    // execDate and svcId are given.
                    if (string.IsNullOrEmpty(execDate) || string.IsNullOrEmpty(svcId))
                    {
                        statement += " WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "'";
                    } 
                    else
                    {
                        // Unlike the other two monitoring queries, this one compares EXEC_DATE for
                        // equality, so execDate must match the full stored value and not just a
                        // prefix.
                        statement += " WHERE A.EXEC_DATE = '" + EscapeSqlValue(execDate) + "' AND A.SVCID = '" + EscapeSqlValue(svcId) + "'";
                    }
                    // Every non-aggregated column in the select appears here, giving one row per
                    // service with averages over the chosen rows.
                    statement += " GROUP BY B.type, B.biztype, B.bizdetail, B.svcid, B.svcname";

                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetMonitoringSummaryList Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }

        /// <summary>
        /// Returns chart points: daily averages per service over a period, or hourly averages for
        /// one service on one date.
        /// </summary>
        private async Task<System.Data.DataSet> GetMonitoringSummaryChart(string connectionString, string period, string execDate, string svcId)
        {
            var ds = new System.Data.DataSet();

            string startDate = string.Empty;
            string endDate = string.Empty;

            switch (period)
            {
                case "1주":
                    period = "-7";
                    break;
                case "2주":
                    period = "-14";
                    break;
                case "3주":
                    period = "-21";
                    break;
                case "4주":
                    period = "-27";
                    break;
            }

            if (!string.IsNullOrEmpty(period))
            {
                startDate = string.Format(DateTime.Now.AddDays(Double.Parse(period)).ToString("yyyy-MM-dd HH:mm:ss"));
                endDate = string.Format(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    string statement = string.Empty;
                    // The branch depends on period alone, unlike the other monitoring methods. A
                    // non-empty period ignores execDate and svcId.
                    if (!string.IsNullOrEmpty(period))
                    {
                        // This assumes EXEC_DATE reads as 'yyyy-MM-dd HH:mm:ss'. LEFT(...,10)
                        // groups by calendar day, and SUBSTR(...,6,5) labels the point with the
                        // 'MM-dd' part, ordered by date.
                        statement =
                            "SELECT  A.SVCID As svcid, SUBSTR(A.EXEC_DATE,6,5) As execdate, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                            "FROM APIRUN_MONITOR A WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' GROUP BY A.SVCID, LEFT(EXEC_DATE,10) ORDER BY LEFT(EXEC_DATE,10) ASC";
                    }
                    else
                    {
                        // LEFT(...,13) groups by the 'yyyy-MM-dd HH' prefix, and SUBSTR(...,12,2)
                        // labels each point with its two-digit hour. The result is up to 24 hourly
                        // points for svcId on execDate.
                        statement =
                            "SELECT  A.SVCID As svcid, SUBSTR(A.EXEC_DATE,12,2) As execdate, ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                            "FROM APIRUN_MONITOR A WHERE A.EXEC_DATE LIKE '" + EscapeSqlValue(execDate) + "%' AND A.SVCID = '" + EscapeSqlValue(svcId) + "' GROUP BY LEFT(EXEC_DATE,13) ORDER BY LEFT(EXEC_DATE,13) ASC";
                    }

                    // Whichever branch built the statement, the caller gets one table with svcid,
                    // execdate, responseTime, availability and apdex columns.
                    using (var dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetMonitoringSummaryChart Error : " + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
                    throw;
                }
                return ds;
            }
        }
    }
}
