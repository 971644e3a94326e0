/*
 * Builds the test dashboard figures by running hand-written aggregate SQL and copying each result
 * row into a DTO list. Each method follows the same steps: log the start, interpolate enum names
 * and the parsed cycle into one statement, log the statement, run it through _dbContext, map every
 * row by column name, and log the end. The summary method returns one row per performance test
 * case with test and defect counts. The details method returns TPS and response-time figures for
 * one cycle. The chart method returns pass, fail and no-run counts for one test type. Any failure
 * is logged and rethrown, so callers get either a full list or an exception.
 */
using Backend.Helpers;
using Backend.Models.DashboardDTO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static Backend.Helpers.Util;

namespace Backend.Repositories
{
    public partial class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// Returns four summary rows, one each for the 단위부하, 목표부하, 과부하 and 장시간부하 cases. Each row
        /// joins that case's test-result counts with its defect counts. Everything is computed in
        /// SQL, so the C# side only copies columns.
        /// </summary>
        async Task<List<TestDashboardSummary>> IDashboardRepository.GetTestDashBoardSummaryAsync(string cycle)
        {
            _logger.LogInformation("GetTestDashBoardSummaryAsync : Started");

            // Stays empty, not null, if the query returns no rows.
            var modelList = new List<TestDashboardSummary>();

            try
            {
                #region statement
                // Four UNION ALL blocks, each a comma (cross) join of two subqueries. A counts
                // results in one sub-test table joined to APIRUN_TEST. B counts APIRUN_DEFECT rows
                // for the matching testtype. Each subquery aggregates without GROUP BY, so it
                // yields exactly one row, and each block yields exactly one. Neither subquery
                // filters by cycle. Only the first block keeps SST_ONLY = 'Y' tests. Rates are
                // successes over the count times 100, rounded to whole numbers: 3 passed of 4
                // gives ROUND(3/4*100,0) = 75. GREATEST lifts a zero divisor to 1, so the rate is
                // 0. With no matching rows, SUM is NULL and the outer IFNULL returns 0.
                string statement = $@"SELECT * FROM 
                            (SELECT
                            '성능테스트' AS 'type', 
                            'TS01_성능' AS 'testscenario', 
                            'TC01_단위부하' AS 'testcase',
                            IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1)*100,0),0) AS 'passrate'
                            FROM APIRUN_SINGLE_SCENARIO_TEST A
                             INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                             WHERE B.usetype = 'Y'
                            AND B.automation = 'Y') A,
                            (SELECT 
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status = '{DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'new',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status IN ('{DefectStatus.조치자지정.ToString()}','{DefectStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'open',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status = '{DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'underguide',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status = '{DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'inprogress',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status = '{DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'fixed',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status in ('{DefectStatus.확인완료.ToString()}','{DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'closed',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' and status in ('{DefectStatus.확인완료.ToString()}','{DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{PerfTestType.단위부하.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) AS 'defectrate'
                            FROM APIRUN_TEST A 
                            INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID 
                            WHERE A.usetype = 'Y'
                            AND A.automation = 'Y') B
                UNION ALL SELECT  * FROM (SELECT '성능테스트' AS 'type',
                            'TS01_성능' AS 'testscenario',
                            'TC02_목표부하' AS 'testcase',
                            IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1)*100,0),0) AS 'passrate'
                            FROM APIRUN_COMPOUND_TEST A 
                            INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                            WHERE B.usetype = 'Y'
                            AND B.SST_ONLY = 'N'
                            AND B.automation = 'Y') A,
                            (SELECT 
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status = '{DefectStatus.등록됨.ToString()}' THEN 1 ELSE 0 END),0) AS 'new',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status IN ('{DefectStatus.조치자지정.ToString()}','{DefectStatus.재결함.ToString()}') THEN 1 ELSE 0 END),0) AS 'open',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status = '{DefectStatus.가이드작성중.ToString()}' THEN 1 ELSE 0 END),0) AS 'underguide',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status = '{DefectStatus.조치중.ToString()}' THEN 1 ELSE 0 END),0) AS 'inprogress',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status = '{DefectStatus.조치완료.ToString()}' THEN 1 ELSE 0 END),0) AS 'fixed',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status in ('{DefectStatus.확인완료.ToString()}','{DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) AS 'closed',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' and status in ('{DefectStatus.확인완료.ToString()}','{DefectStatus.조건부확인완료.ToString()}') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{PerfTestType.목표부하.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) AS 'defectrate'
                            FROM APIRUN_TEST A 
                            INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                            WHERE A.usetype = 'Y'
                            AND A.SST_ONLY = 'N'
                            AND A.automation = 'Y') B
                UNION ALL SELECT  * FROM 
                            (SELECT '성능테스트' AS 'type',
                            'TS02_확장성' AS 'testscenario',
                            'TC01_과부하' AS 'testcase',
                            IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1)*100,0),0) AS 'passrate'
                            FROM APIRUN_SCALABILITY_TEST A 
                            INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                            WHERE B.usetype = 'Y'
                            AND B.SST_ONLY = 'N'
                            AND B.automation = 'Y') A,
                            (SELECT 
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status = 'NEW' THEN 1 ELSE 0 END),0) AS 'new',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status IN ('OPEN','REOPEN') THEN 1 ELSE 0 END),0) AS 'open',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status = 'UNDER_GUIDE' THEN 1 ELSE 0 END),0) AS 'underguide',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status = 'IN_PROGRESS' THEN 1 ELSE 0 END),0) AS 'inprogress',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status = 'FIXED' THEN 1 ELSE 0 END),0) AS 'fixed',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) AS 'closed',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{PerfTestType.과부하.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) AS 'defectrate'
                            FROM APIRUN_TEST A 
                            INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                            WHERE A.usetype = 'Y'
                            AND A.SST_ONLY = 'N'
                            AND A.automation = 'Y') B
                UNION ALL SELECT  * FROM 
                            (SELECT '성능테스트' AS 'type',
                            'TS03_안정성' AS 'testscenario',
                            'TC01_장시간부하' AS 'testcase',
                            IFNULL(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),0) AS 'testtotal',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) AS 'passed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.실패.ToString()}' Then 1 ELSE 0 END),0) AS 'failed',
                            IFNULL(SUM(CASE WHEN status = '{TestStatus.미수행.ToString()}' Then 1 ELSE 0 END),0) AS 'norun',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' Then 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN status is not null Then 1 ELSE 0 END),1)*100,0),0) AS 'passrate'
                            FROM APIRUN_ENDURANCE_TEST A 
                            INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID 
                            WHERE B.usetype = 'Y'
                            AND B.SST_ONLY = 'N'
                            AND B.automation = 'Y') A,
                            (SELECT 
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' THEN 1 ELSE 0 END),0) AS 'defecttotal',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status = 'NEW' THEN 1 ELSE 0 END),0) AS 'new',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status IN ('OPEN','REOPEN') THEN 1 ELSE 0 END),0) AS 'open',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status = 'UNDER_GUIDE' THEN 1 ELSE 0 END),0) AS 'underguide',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status = 'IN_PROGRESS' THEN 1 ELSE 0 END),0) AS 'inprogress',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status = 'FIXED' THEN 1 ELSE 0 END),0) AS 'fixed',
                            IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) AS 'closed',
                            IFNULL(ROUND(IFNULL(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' and status in ('CLOSED','CLOSED1') THEN 1 ELSE 0 END),0) / GREATEST(SUM(CASE WHEN testtype = '{PerfTestType.장시간부하.ToString()}' THEN 1 ELSE 0 END),1)*100,0),0) AS 'defectrate'
                            FROM APIRUN_TEST A 
                            INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID
                            WHERE A.usetype = 'Y'
                            AND A.SST_ONLY = 'N'
                            AND A.automation = 'Y') B";
                #endregion

                // Logs the whole statement at information level before running it.
                _logger.LogInformation("GetTestDashBoardSummaryAsync statement : " + statement);
                // The result is a DataTable, disposed when the using block ends, after all rows
                // are copied out.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // With no rows nothing is added and the empty list is returned.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Builds one DTO per result row. The indexer names must match the
                            // aliases in the statement. A renamed alias throws ArgumentException
                            // here, which is caught below.
                            var model = new TestDashboardSummary();
                            model.Type = row["type"].ToString();
                            model.TestScenario = row["testscenario"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            // Every figure goes through ToString, so counts and rates reach the
                            // DTO as text, for example 75 becomes "75".
                            model.TestTotal = row["testtotal"].ToString();
                            model.Passed = row["passed"].ToString();
                            model.Failed = row["failed"].ToString();
                            model.NoRun = row["norun"].ToString();
                            model.PassRate = row["passrate"].ToString();
                            model.DefectTotal = row["defecttotal"].ToString();
                            model.New = row["new"].ToString();
                            model.Open = row["open"].ToString();
                            model.UnderGuide = row["underguide"].ToString();
                            model.InProgress = row["inprogress"].ToString();
                            model.Fixed = row["fixed"].ToString();
                            model.Closed = row["closed"].ToString();
                            model.DefectRate = row["defectrate"].ToString();

                            // Rows are added in UNION ALL order, so the list follows the block
                            // order in the statement.
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetTestDashBoardSummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one. Otherwise it logs the
                // outer message followed by the stack trace.
                _logger.LogError("GetTestDashBoardSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // The bare throw keeps the original exception and stack. The return below is
                // reached only on success.
                throw;
            }
            // Holds the mapped rows, in query order.
            return modelList;
        }

        /// <summary>
        /// Returns up to three rows of target versus actual TPS, response time and transaction
        /// counts for a single cycle. There is one row each for the compound, scalability and
        /// endurance tables. cycle is parsed to long inside the try, so a null, non-numeric or
        /// out-of-range value throws there and is logged before being rethrown.
        /// </summary>
        async Task<List<DetailedDashBoardSummary>> IDashboardRepository.GetTestDetailsDashBoardSummaryAsync(string cycle)
        {
            _logger.LogInformation("GetTestDetailsDashBoardSummaryAsync : Started");

            // Stays empty if the query returns no rows.
            var modelList = new List<DetailedDashBoardSummary>();

            try
            {
                #region statement
                // Each UNION ALL block aggregates one sub-test table for the cycle. Target columns
                // carry a table-specific prefix (ct, st, et), while actual columns share names.
                // The TPS rate is summed actual over summed target: 150 of 200 gives
                // ROUND(150/200*100,0) = 75. The response-time rate rounds the ratio of average
                // target to average actual to one decimal before multiplying by 100. So target 2.0
                // against actual 2.5 gives ROUND(0.8,1)*100 = 80, and the rate moves in steps of
                // 10. The success rate is passed over executed times 100. The cycle is inserted as
                // a parsed long rather than raw text.
                string statement = @$"SELECT
                    * FROM
                            (SELECT 
                        '성능테스트' AS 'type',
                            'TS01_성능' AS 'TestScenario',
                            'TC02_목표부하' AS 'TestCase',
                            ROUND(IFNULL(SUM(cttargettps),0), 2) AS TargeTtps,
                            ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                            IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(IFNULL(SUM(cttargettps),0),1)*100, 0),0) AS Tps달성율,
                            IFNULL(ROUND(AVG(cttargetrt),2),0) AS TargetRt,
                            IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                            IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                            CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(cttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                            IFNULL(SUM(executed),0) AS Executed,
                            IFNULL(SUM(passed),0) AS Passed,
                            IFNULL(SUM(failed),0) AS Failed,
                            IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(IFNULL(SUM(executed),0),1)*100, 0),0) AS 거래성공율
                            FROM 
                        APIRUN_TEST A
                            INNER JOIN APIRUN_COMPOUND_TEST B ON A.TEST_ID = B.TEST_ID
                            WHERE A.usetype = 'Y' 
                            AND A.SST_ONLY = 'N'
                            AND A.automation = 'Y'
                            AND B.cycle = {long.Parse(cycle)} ) A
                            UNION ALL SELECT 
                    * FROM 
                            (SELECT 
                        '성능테스트' AS 'type',
                        'TS02_확장성' AS 'TestScenario', 
                        'TC01_과부하' AS 'TestCase',
                        ROUND(IFNULL(SUM(sttargettps),0), 2) AS TargeTtps,
                        ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                        IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(IFNULL(SUM(sttargettps),0),0)*100, 0),0) AS Tps달성율,
                        IFNULL(ROUND(AVG(sttargetrt),2),0) AS TargetRt, 
                        IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                        IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                        CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(sttargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                        IFNULL(SUM(executed),0) AS Executed,
                        IFNULL(SUM(passed),0) AS Passed,
                        IFNULL(SUM(failed),0) AS Failed,
                        IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(IFNULL(SUM(executed),0),1)*100, 0),0) AS 거래성공율  
                        FROM 
                        APIRUN_TEST A
                        INNER JOIN APIRUN_SCALABILITY_TEST B ON A.TEST_ID = B.TEST_ID
                        WHERE A.usetype = 'Y' 
                        AND A.SST_ONLY = 'N'
                        AND A.automation = 'Y'
                        AND B.cycle = {long.Parse(cycle)} ) A 
                        UNION ALL  
                        SELECT 
                    * FROM 
                            (SELECT 
                        '성능테스트' AS 'Type', 
                        'TS03_안정성' AS 'TestScenario', 
                        'TC01_장시간부하' AS 'TestCase',
                        ROUND(IFNULL(SUM(ettargettps),0), 2) AS TargetTps,
                        ROUND(IFNULL(SUM(actualtps),0), 2) AS ActualTps,
                        IFNULL(ROUND(IFNULL(SUM(actualtps),0) / GREATEST(IFNULL(SUM(ettargettps),0),1)*100, 0),0) AS Tps달성율,
                        IFNULL(AVG(ettargetrt),0) AS TargetRt, 
                        IFNULL(ROUND(AVG(actualrt),2),0) AS ActualRt,
                        IFNULL(ROUND(AVG(actual90pctrt),2),0) AS Actual90pct,
                        CASE WHEN actualrt=0 THEN 0 ELSE IFNULL(ROUND(IFNULL(AVG(ettargetrt),0) / ROUND(AVG(actualrt),2),1)*100, 0) END AS 응답시간달성율,
                        IFNULL(SUM(executed),0) AS Executed,
                        IFNULL(SUM(passed),0) AS Passed,
                        IFNULL(SUM(failed),0) AS Failed,
                        IFNULL(ROUND(IFNULL(SUM(passed),0) / GREATEST(IFNULL(SUM(executed),0),1)*100, 0),0) AS 거래성공율 
                        FROM  
                        APIRUN_TEST A
                        INNER JOIN APIRUN_ENDURANCE_TEST B ON A.TEST_ID = B.TEST_ID
                        WHERE A.usetype = 'Y'
                        AND A.SST_ONLY = 'N'
                        AND A.automation = 'Y'
                        AND B.cycle = {long.Parse(cycle)} ) A";
                #endregion

                // Uses a message template, so the statement is passed as a structured argument
                // rather than concatenated.
                _logger.LogInformation("GetTestDetailsDashBoardSummaryAsync statement : {statement}", statement);
                // The DataTable is disposed at the end of the block.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // With no rows the list stays empty.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Result column names come from the first UNION block, for example
                            // type and TargeTtps. DataTable falls back to a case-insensitive match
                            // when no exact name exists, so keys like Type and TargetTps still
                            // resolve. A key that differs by more than case would throw
                            // ArgumentException.
                            var model = new DetailedDashBoardSummary();
                            model.Type = row["Type"].ToString();
                            model.TestScenario = row["TestScenario"].ToString();
                            model.TestCase = row["TestCase"].ToString();
                            // The Total and Average prefixes on the DTO match the SUM and AVG used
                            // for these columns in the statement.
                            model.TotalTargetTps = row["TargetTps"].ToString();
                            model.TotalActualTps = row["ActualTps"].ToString();
                            // The rate columns keep their Korean aliases, so these keys must match
                            // the statement exactly.
                            model.TpsRate = row["Tps달성율"].ToString();
                            model.AverageTargetRt = row["TargetRt"].ToString();
                            model.AverageActualRt = row["ActualRt"].ToString();
                            model.AverageActual90Pct = row["Actual90pct"].ToString();
                            model.RtRate = row["응답시간달성율"].ToString();
                            model.Executed = row["Executed"].ToString();
                            model.Passed = row["Passed"].ToString();
                            model.Failed = row["Failed"].ToString();
                            model.ExecutionRate = row["거래성공율"].ToString();

                            // Rows keep the compound, scalability, endurance order of the UNION
                            // ALL blocks.
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetTestDetailsDashBoardSummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                // Same logging rule as the summary method: the inner message only when present,
                // otherwise the message plus stack trace.
                _logger.LogError("GetTestDetailsDashBoardSummaryAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // The rethrow keeps the original exception for the caller.
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts pass, fail and no-run results for one test type in one cycle, from the sub-test
        /// table chosen by testType. The query is a single aggregate, so the list normally holds
        /// one element.
        /// </summary>
        async Task<List<SubTestDashboardChart>> IDashboardRepository.GetTestDashBoardChartAsync(string testType, string cycle)
        {
            _logger.LogInformation("GetTestDashBoardChartAsync : Started");

            // Returned as is if the query yields no rows.
            var subTestDashboardChartModelList = new List<SubTestDashboardChart>();

            // Runs before the try, so anything thrown while resolving the table name skips the
            // error logging below. The returned name is interpolated straight into FROM.
            string subTestTableName = GetSubTestTableName(testType);

            try
            {
                #region statement
                // One aggregate row: each SUM counts rows whose status equals a TestStatus name.
                // IFNULL turns the NULL sum over zero matching rows into 0. The cycle is parsed to
                // long inside the try, so bad input is logged and rethrown.
                string statement = $@"SELECT
                                    IFNULL(SUM(CASE WHEN status = '{TestStatus.성공.ToString()}' then 1 else 0 end),0) AS pass_cnt,
                                    IFNULL(SUM(CASE WHEN status = '{TestStatus.실패.ToString()}' then 1 else 0 end),0) AS fail_cnt,
                                    IFNULL(SUM(CASE WHEN status = '{TestStatus.미수행.ToString()}' then 1 else 0 end),0) AS norun_cnt
                                    FROM {subTestTableName} A
                                    INNER JOIN APIRUN_TEST B ON A.TEST_ID = B.TEST_ID
                                    WHERE A.cycle = {long.Parse(cycle)}
                                    AND B.usetype = 'Y'
                                    AND B.automation = 'Y'";

                // Only 단위부하 keeps SST_ONLY tests, the same split the summary query uses between
                // its first block and the rest. Appending works because the statement ends inside
                // its WHERE clause.
                if (testType != PerfTestType.단위부하.ToString())
                {
                    statement = statement + " AND B.SST_ONLY = 'N'";
                }
                #endregion

                // Logs the final statement, including any appended SST_ONLY condition.
                _logger.LogInformation("GetTestDashBoardChartAsync statement1 : {statement}", statement);
                // The DataTable is disposed once the counts are read.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // Normally one row, since the query aggregates without GROUP BY.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new SubTestDashboardChart();
                            // The counts are read back as integers from their text form. Because
                            // of IFNULL they are 0 rather than empty when nothing matched, so the
                            // parse succeeds.
                            model.PassCount = int.Parse(row["pass_cnt"].ToString());
                            model.FailCount = int.Parse(row["fail_cnt"].ToString());
                            model.NoRunCount = int.Parse(row["norun_cnt"].ToString());

                            // Adds the chart model to the list that is returned.
                            subTestDashboardChartModelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetTestDashBoardChartAsync : Ended");
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message if there is one, otherwise the message and
                // stack trace.
                _logger.LogError("GetTestDashBoardChartAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                // Rethrows so callers never receive a partial list.
                throw;
            }
            // Usually a single element with the three counts for the chart.
            return subTestDashboardChartModelList;
        }

    }
}
