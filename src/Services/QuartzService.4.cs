/*
 * Builds four summary tables of test, defect and response-time counts from the APIRUN tables. Each
 * method opens its own MySqlDbConnectForQuartz on the given connection string and runs one
 * aggregate SQL statement built by string concatenation. It wraps the resulting DataTable in a
 * DataSet and returns it. Response-time thresholds come from the alert settings returned by
 * GetAlertSettingAsync, and the cycle-based methods first reparse the cycle as an integer before
 * splicing it into the SQL. Every rate is computed in SQL as part divided by GREATEST(whole, 1)
 * times 100, so an empty group yields 0 instead of a division error.
 */
using Backend.Helpers.Quartz;
using static Backend.Helpers.Util;
using Backend.Models.SystemDTO;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using MimeKit;
using NLog;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;

namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// Counts services per type and priority level, bucketed by their average response time
        /// against the RESPONSE_TIME warning and critical thresholds. A WITH ROLLUP total row is
        /// included. The alert lookup runs before the try block, so a failure there or a
        /// non-numeric threshold propagates to the caller instead of being logged.
        /// </summary>
        private async Task<DataSet> GetSvcPerfDashboardSummary(string connectionString)
        {
            DataSet ds = new();
            DataTable dt = new DataTable();
            // The caller sees this empty table at Tables[0], because the query result is appended
            // after it and lands at Tables[1].
            ds.Tables.Add(dt);

            // Thresholds are read on every call rather than cached, so a change to the alert
            // settings shows up in the next summary.
            List<AlertSetting> alertList = await GetAlertSettingAsync(connectionString, false);

            // With no RESPONSE_TIME alert both thresholds stay 0, and the buckets then degenerate.
            // The _8 bucket counts RT > 0. The _3_8 bucket counts only RT = 0, overlapping NORUN.
            // The _3 bucket (RT > 0 and RT < 0) is always empty.
            int rtWarning = 0, rtCritical = 0;
            if (alertList.Count > 0)
            {
                // If several settings share the RESPONSE_TIME name, each match overwrites the
                // previous one, so the last in list order wins.
                foreach (AlertSetting alert in alertList)
                {
                    if (alert.AlertName == "RESPONSE_TIME")
                    {
                        // int.Parse uses the current culture and throws FormatException or
                        // OverflowException on a non-integer value such as "2.5". This sits
                        // outside the try, so the exception escapes the method.
                        rtWarning = int.Parse(alert.AlertWarning);
                        rtCritical = int.Parse(alert.AlertCritical);
                    }
                }
            }

            // The connection object is disposed when the using block exits, which covers both the
            // normal return and the path after a logged exception.
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // The inner query averages APIRUN_PERF_DATA.avgtime per service and rounds it
                    // to an integer RT. The INNER JOIN to APIRUN_SERVICE_TEST drops services with
                    // no test row, and a service with several test rows still yields one group per
                    // svcid. The outer query then splits each priority into four buckets. With
                    // warning 3 and critical 8: RT 9 goes to _8, RT 3 through 8 go to _3_8, RT 1
                    // or 2 go to _3, and RT 0 goes to NORUN. Success rate is _3 over the priority
                    // total; for example, 7 of 8 gives ROUND(87.5) = 88.
                    string statement = "SELECT COALESCE(perf.type,'합계') AS Type, COUNT(perf.svcid) AS Cnt," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '상' THEN 1 ElSE 0 END),0) AS MCP_TOTAL," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS MCP_8," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS MCP_3_8," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS MCP_3," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS MCP_NORUN," +
                                "IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '상' AND perf.RT > 0 AND perf.RT < " + rtWarning.ToString() + " THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '상' THEN 1 ELSE 0 END),1)*100,0),0) AS MCP_성공율, " +
                                "IFNULL(SUM(CASE WHEN perf.priority = '중' THEN 1 ElSE 0 END),0) AS CP_TOTAL," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS CP_8," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '중' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS CP_3_8," +
                                "IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS CP_3," +
                                "IFNULL(SUM(CASE  WHEN perf.priority = '중' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS CP_NORUN," +
                                "IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '중' AND  perf.RT > 0 AND perf.RT < " + rtWarning.ToString() + " THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '중' THEN 1 ELSE 0 END),1)*100,0),0) AS CP_성공율," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '하' THEN 1 ElSE 0 END),0) AS ETC_TOTAL," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > " + rtCritical.ToString() + " THEN 1 ElSE 0 END),0) AS ETC_8," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT >= " + rtWarning.ToString() + " AND perf.RT <= " + rtCritical.ToString() + "  THEN 1 ElSE 0 END),0) AS ETC_3_8," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT > 0 AND perf.RT <" + rtWarning.ToString() + " THEN 1 ElSE 0 END),0) AS ETC_3," +
                                "IFNULL(SUM(CASE WHEN perf.priority = '하' AND perf.RT = 0 THEN 1 ElSE 0 END),0) AS ETC_NORUN," +
                                "IFNULL(ROUND(IFNULL(SUM(CASE WHEN perf.priority = '하' AND  perf.RT > 0 AND perf.RT < " + rtWarning.ToString() + " THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN perf.priority = '하' THEN 1 ELSE 0 END),1)*100,0),0) AS ETC_성공율 " +
                                "FROM (" +
                                "   SELECT " +
                                "       a.type AS type," +
                                "      a.priority AS priority," +
                                "      a.svcid AS svcid," +
                                "      ROUND(AVG(b.avgtime),0) AS RT " +
                                "      FROM APIRUN_SERVICE a " +
                                "      INNER JOIN APIRUN_PERF_DATA b ON a.svcid = b.svcid " +
                                "      INNER JOIN APIRUN_SERVICE_TEST c ON a.SERVICE_ID = c.SERVICE_ID" +
                                "      WHERE 1 = 1 " +
                                "      GROUP BY a.type, a.priority, a.svcid" +
                                ") perf " +
                                "  GROUP BY perf.type WITH ROLLUP";

                    // dt is reassigned here to the table returned by dc.Dt, and that table is
                    // added as a second table in ds. The empty table created earlier stays in ds.
                    using (dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    // Because ?? binds looser than +, only the inner exception's message is logged
                    // when one exists. The outer message and stack trace are logged only when
                    // there is no inner exception.
                    _logger.Error("GetSvcPerfDashboardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                }
                finally
                {
                }
                // On failure ds still holds the empty table from the start, so callers must check
                // table count or row count rather than assume results are present.
                return ds;
            }
        }
        /// <summary>
        /// Returns one row per test type, plus the rollup total row, for the given cycle. Each row
        /// combines pass, fail and not-run counts of single-scenario tests with the status counts
        /// of defects whose testtype is the 단위부하 value.
        /// </summary>
        private async Task<DataSet> GetSstDashBoardSummary(string connectionString, string cycle)
        {
            DataSet ds = new();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Round-tripping through int.Parse with the invariant culture guarantees that
                    // only a plain integer string reaches the SQL text. For example, " 7" becomes
                    // "7". A non-numeric or out-of-range cycle throws here and is caught below,
                    // leaving ds with no tables.
                    cycle = int.Parse(cycle, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                    // Two grouped subqueries are joined on type with WHERE A.type = B.type, so a
                    // type appears only if it has test rows in this cycle and at least one defect
                    // row of any testtype. Both ROLLUP rows receive the same COALESCE label, which
                    // lets the totals match each other. Rates round to two decimals before
                    // multiplying by 100; for example, 2 passed of 3 gives 0.67 then 67.00. Defect
                    // status groups put 조치자지정 and the TuningStatus 재결함 value under Open, and both
                    // confirmation statuses under Closed.
                    string statement = "SELECT * FROM " +
                                            "(SELECT COALESCE(B.type,'합계')  AS 'Type', " +
                                                "IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',  " +
                                                "IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed',  " +
                                                "IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed',  " +
                                                "IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun',  " +
                                                "IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율' " +
                                                "FROM APIRUN_SINGLE_SCENARIO_TEST  A " +
                                                "INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                                                "WHERE B.usetype = 'Y' " +
                                                "AND A.cycle = " + cycle + " " +
                                                "GROUP BY B.type WITH ROLLUP) A," +
                                        "(SELECT COALESCE(A.type,'합계')  AS 'Type', " +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                                            "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                                            "IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율' " +
                                            "FROM APIRUN_TEST A " +
                                            "INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                                            "WHERE A.usetype = 'Y' " +
                                            "GROUP BY A.type WITH ROLLUP) B " +
                                            "WHERE A.type = B.type";
                    // The returned table is added as the only table in ds, so callers read it at
                    // Tables[0].
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }

                }
                catch (Exception ex)
                {
                    // Entries from this method are logged under the GetsvcDashboardSummary prefix
                    // rather than its own name, which matters when searching the logs.
                    _logger.Error("GetsvcDashboardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                }
                finally
                {
                }


                // An empty DataSet with no tables is returned when parsing or the query fails.
                // Callers need to check Tables.Count before indexing.
                return ds;
            }


        }
        /// <summary>
        /// Produces a fixed three-row table for the cycle. The rows cover unit-load single-scenario
        /// tests, target-load compound tests and scalability tests. Each row carries literal type,
        /// scenario and case labels, execution counts and the matching defect status counts.
        /// </summary>
        private async Task<DataSet> GetTestDashBoardSummary(string connectionString, string cycle)
        {
            DataSet ds = new();

            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Same integer normalisation as the other cycle methods. A bad cycle throws
                    // FormatException, which is logged, and the method returns a DataSet with no
                    // tables.
                    cycle = int.Parse(cycle, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                    // Each block cross-joins two aggregate subqueries with no GROUP BY. Each
                    // subquery returns exactly one row even when nothing matches, and the counts
                    // fall back to 0 through IFNULL, so the UNION ALL always yields three rows.
                    // Column names come from the first block, so the third block's 'Testcase'
                    // alias is reported as TestCase. Only the second and third blocks filter
                    // SST_ONLY = 'N'. The third block counts defects with the 과부하 testtype, and
                    // rates round to two decimals before multiplying by 100.
                    string statement = "SELECT * FROM " +
                                            "(SELECT '성능테스트' AS 'Type', " +
                                               "'TS01_성능' AS 'TestScenario', " +
                                               "'TC01_단위부하' AS 'TestCase', " +
                                               "IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',  " +
                                               "IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed',  " +
                                               "IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed',  " +
                                               "IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun',  " +
                                               "IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율' " +
                                               "FROM APIRUN_SINGLE_SCENARIO_TEST  A " +
                                               "INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                                               "WHERE B.usetype = 'Y' " +
                                               "AND A.cycle = " + cycle + " " +
                                           ") A," +
                                       "(SELECT " +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                                           "IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.단위부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율' " +
                                           "FROM APIRUN_TEST A " +
                                           "INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                                           "WHERE A.usetype = 'Y') B " +
                                       "UNION ALL " +
                                       "SELECT  * FROM " +
                                           "(SELECT '성능테스트' AS 'Type', " +
                                           "'TS01_성능' AS 'TestScenario', " +
                                           "'TC02_목표부하' AS 'TestCase', " +
                                           "IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun',  " +
                                           "IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율' " +
                                           "FROM APIRUN_COMPOUND_TEST A " +
                                           "INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                                           "WHERE B.usetype = 'Y' " +
                                           "AND B.SST_ONLY = 'N' " +
                                           "AND A.cycle = " + cycle + ") A," +
                                       "(SELECT " +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                                           "IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.목표부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율' " +
                                           "FROM APIRUN_TEST A " +
                                           "INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                                           "WHERE A.usetype = 'Y' " +
                                           "AND A.SST_ONLY = 'N') B " +
                                       "UNION ALL " +
                                       "SELECT  * FROM " +
                                           "(SELECT '성능테스트' AS 'Type', " +
                                           "'TS02_확장성' AS 'TestScenario', " +
                                           "'TC01_임계부하' AS 'Testcase', " +
                                           "IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'Total',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) AS 'Passed',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.실패.ToString() + "' Then 1 ELSE 0 END),0) AS 'Failed',  " +
                                           "IFNULL(SUM(CASE WHEN status = '" + TestStatus.미수행.ToString() + "' Then 1 ELSE 0 END),0) AS 'Norun',  " +
                                           "IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '" + TestStatus.성공.ToString() + "' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1),2)*100,0) AS '성공율' " +
                                           "FROM APIRUN_SCALABILITY_TEST A " +
                                           "INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID " +
                                           "WHERE B.usetype = 'Y' " +
                                           "AND B.SST_ONLY = 'N' " +
                                           "AND A.cycle = " + cycle + " ) A," +
                                       "(SELECT " +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' THEN 1 ELSE 0 END),0) AS 'DefectSum'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.등록됨.ToString() + "' THEN 1 ELSE 0 END),0) AS 'New'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status IN ('" + DefectStatus.조치자지정.ToString() + "','" + TuningStatus.재결함.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Open'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.가이드작성중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Under_Guide'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.조치중.ToString() + "' THEN 1 ELSE 0 END),0) AS 'In_Progress'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status = '" + DefectStatus.조치완료.ToString() + "' THEN 1 ELSE 0 END),0) AS 'Fixed'," +
                                           "IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) AS 'Closed'," +
                                           "IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' and status in ('" + DefectStatus.확인완료.ToString() + "','" + DefectStatus.조건부확인완료.ToString() + "') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '" + PerfTestType.과부하.ToString() + "' THEN 1 ELSE 0 END),1),2)*100,0) AS '해결율' " +
                                           "FROM APIRUN_TEST A " +
                                           "INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                                           "WHERE A.usetype = 'Y' " +
                                           "AND A.SST_ONLY = 'N') B";

                    // The single result table becomes Tables[0], and there is no leading empty
                    // table in this method.
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }

                }
                catch (Exception ex)
                {
                    // As elsewhere, only the inner exception message is logged when an inner
                    // exception exists; otherwise the message and stack trace are logged.
                    _logger.Error("GetTestDashBoardSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                }
                // Without a finally block, this return is reached after both the successful path
                // and a caught exception.
                return ds;
            }


        }

        /// <summary>
        /// Returns three rows for the cycle, for the compound, scalability and endurance tests.
        /// Each row holds target and actual throughput, target and actual response times, executed,
        /// passed and failed counts, and the derived achievement rates.
        /// </summary>
        private async Task<DataSet> GetTestDetailsDashBoardSummary(string connectionString, string cycle)
        {
            DataSet ds = new();
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // Normalises the cycle to a plain integer string before it is concatenated
                    // into the three WHERE clauses. Invalid input throws and is caught below.
                    cycle = int.Parse(cycle, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                    // Each block aggregates without GROUP BY, so it returns one row even with no
                    // matching tests; SUM and AVG then fall back to 0 through IFNULL. Column names
                    // come from the first block, so the later totaltargetrt aliases appear as
                    // TargetRt. The throughput rate is actual over target; for example, 45 over 50
                    // rounds to 0.90, giving 90.00. The response-time rate is inverted to target
                    // over actual, so faster responses score higher. For example, a target average
                    // of 3 and an actual average of 2.5 give 1.2, or 120. The transaction success
                    // rate is passed over GREATEST(executed, 1).
                    string statement = "SELECT * FROM" +
                                        "(SELECT " +
                                        "'성능테스트' AS 'Type'," +
                                        "'TS01_성능' AS 'TestScenario'," +
                                        "'TC02_목표부하' AS 'TestCase'," +
                                        //Transaction
                                        "ROUND(IFNULL(SUM(cttargettps),0), 2) AS TargetTps," +
                                        "ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps," +
                                        "IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(cttargettps), 1), 2) * 100,0) AS Tps달성율, " +
                                        //Response Time
                                        "IFNULL(AVG(cttargetrt),0) AS TargetRt," +
                                        "IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt," +
                                        "IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct," +
                                        "CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(cttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율," +
                                        //Test Result
                                        "IFNULL(SUM(executed),0) AS Executed," +
                                        "IFNULL(SUM(passed),0) AS Passed," +
                                        "IFNULL(SUM(failed),0) AS Failed," +
                                        "IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율 " +
                                        "FROM  APIRUN_TEST A " +
                                        "INNER JOIN APIRUN_COMPOUND_TEST B ON A.TEST_ID = B.TEST_ID " +
                                        "WHERE A.usetype = 'Y' " +
                                        "AND A.SST_ONLY = 'N' " +
                                        "AND B.cycle = " + cycle + ") a " +
                                "UNION ALL SELECT  * FROM " +
                                        "(SELECT " +
                                        "'성능테스트' AS 'Type'," +
                                        "'TS02_확장성' AS 'TestScenario'," +
                                        "'TC01_과부하' AS 'TestCase'," +
                                        //Transaction
                                        "ROUND(IFNULL(SUM(sttargettps),0), 2) AS TargetTps," +
                                        "ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps," +
                                        "IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(sttargettps), 1), 2) * 100,0) AS Tps달성율, " +
                                        //Response Time
                                        "IFNULL(AVG(sttargetrt),0) AS  totaltargetrt," +
                                        "IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt," +
                                        "IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct," +
                                        "CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(sttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율," +
                                        //Test Result
                                        "IFNULL(SUM(executed),0) AS Executed," +
                                        "IFNULL(SUM(passed),0) AS Passed," +
                                        "IFNULL(SUM(failed),0) AS Failed," +
                                        "IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율 " +
                                        "FROM  APIRUN_TEST A " +
                                        "INNER JOIN APIRUN_SCALABILITY_TEST B ON A.TEST_ID = B.TEST_ID " +
                                        "WHERE A.usetype = 'Y' " +
                                        "AND A.SST_ONLY = 'N' " +
                                        "AND B.cycle = " + cycle + ") b " +
                                "UNION ALL SELECT  * FROM " +
                                        "(SELECT " +
                                        "'성능테스트' AS 'Type'," +
                                        "'TS03_안정성' AS 'TestScenario'," +
                                        "'TC01_장시간부하' AS 'TestCase'," +
                                        //Transaction
                                        "ROUND(IFNULL(SUM(ettargettps),0), 2) AS TargetTps," +
                                        "ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps," +
                                        "IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(SUM(ettargettps), 1), 2) * 100,0) AS Tps달성율, " +
                                        //Response Time
                                        "IFNULL(AVG(ettargetrt),0) AS totaltargetrt," +
                                        "IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt," +
                                        "IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct," +
                                        "CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(ettargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율," +
                                        //Test Result
                                        "IFNULL(SUM(executed),0) AS Executed," +
                                        "IFNULL(SUM(passed),0) AS Passed," +
                                        "IFNULL(SUM(failed),0) AS Failed," +
                                        "IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(SUM(executed), 1), 2) * 100,0) AS 거래성공율 " +
                                        "FROM  APIRUN_TEST A " +
                                        "INNER JOIN APIRUN_ENDURANCE_TEST B ON A.TEST_ID = B.TEST_ID " +
                                        "WHERE A.usetype = 'Y' " +
                                        "AND A.SST_ONLY = 'N' " +
                                        "AND B.cycle = " + cycle + ") c";


                    // The query result becomes the only table in ds, at Tables[0].
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }

                    // The successful path returns from inside the try. The connection is still
                    // disposed by the enclosing using block.
                    return ds;
                }
                catch (Exception ex)
                {
                    // Execution continues to the return below, so a failed query yields an empty
                    // DataSet rather than an exception.
                    _logger.Error("GetTestDetailsDashBoardSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                }
                finally
                {
                }
                // Reached only after a caught exception. ds has no tables here, because the add
                // step lies after both the parse and the query.
                return ds;
            }


        }
    }
}
