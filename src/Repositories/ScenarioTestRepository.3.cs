/*
 * Builds and runs raw MySQL text queries over the scenario-test table (A) and the performance-data
 * table (B), and maps each result row into list or ratio DTOs whose fields are all strings. The
 * three list and count methods share one filter scheme: "All" or empty means no filter, each other
 * value is escaped through EscapeSqlValue and appended as an AND clause, and a comma-separated
 * testCase becomes an IN list. The paged list and the count query are meant to be called together
 * for one page plus a total. The two ratio methods turn execution rows in a date range into
 * per-status percentages. The HTML lookup resolves a UI-automation result file on disk and falls
 * back to stored attachments when the file is absent.
 */
using AutoMapper;
using Backend.Helpers.Exceptions;
using Backend.Helpers;
using Backend.Models;
using Backend.Models.ScenarioTestDTO;
using MySql.Data.MySqlClient;
using System.Data;
using Backend.Helpers.Filters;
using System.Diagnostics;
using System.Text;
using Mscc.GenerativeAI;

namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /// <summary>
        /// Returns one page of scenario tests, one row per SCENARIO_TEST_ID, with execution stats
        /// aggregated from the performance table. Pairs with GetListForAllTestCountAsync, which
        /// takes the same filters minus paging, to drive a paged grid.
        /// </summary>
        public async Task<List<ScenarioTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            _logger.LogInformation("GetListForAllTestAsync : Started");
            List<ScenarioTestList> modelList = new List<ScenarioTestList>();
            int limit = filter.PageSize;
            // PageNumber is 1-based, so page 1 starts at offset 0. For example, PageNumber 3 with
            // PageSize 20 gives LIMIT 20 OFFSET 40.
            int offset = (filter.PageNumber - 1) * filter.PageSize;
            StringBuilder sb = new StringBuilder();
            try
            {
                string statement = string.Empty;

                // Turns "TC01,TC02" into 'TC01','TC02', with each item escaped. The trailing comma
                // is trimmed only when the IN clause is appended. Empty items such as "a,,b"
                // become '' entries, and items are not trimmed, so a space after a comma stays
                // part of the value.
                if (!string.IsNullOrEmpty(testCase))
                {
                    string[] arrayTestCase = testCase.Split(',');
                    foreach (string sTestCase in arrayTestCase)
                    {
                        sb.Append("'");
                        sb.Append(EscapeSqlValue(sTestCase));
                        sb.Append("',");
                    }
                }

                // With automation "Y", status comes from the joined performance rows and falls
                // back to a fixed literal when a test has no such row. Any other value reads the
                // status stored on the test itself. The LEFT JOIN keeps tests with no executions,
                // so their cnt is 0 through IFNULL and their avgtime is NULL.
                if(automation == "Y")
                {
                    statement = "SELECT R1.* FROM";
                    statement = statement + " ( SELECT A.SCENARIO_TEST_ID As id,A.type As type,A.biztype As biztype,A.testtype As testtype,A.cycle As cycle,A.testcase As testcase,A.description As description,";
                    statement = statement + "MAX(B.execdate) As execdate,IFNULL(B.status,'미수행') As status,IFNULL(SUM(B.cnt),0) cnt,ROUND(AVG(B.avgtime),0) As avgtime FROM APIRUN_SCENARIO_TEST A LEFT JOIN APIRUN_PERF_DATA B";
                    statement = statement + " ON A.testcase = B.svcid WHERE 1=1";
                    statement = statement + " AND A.automation = '" + EscapeSqlValue(automation) + "'";
                }
                else
                {
                    statement = "SELECT R1.* FROM";
                    statement = statement + " ( SELECT A.SCENARIO_TEST_ID As id,A.type As type,A.biztype As biztype,A.testtype As testtype,A.cycle As cycle,A.testcase As testcase,A.description As description,";
                    statement = statement + "MAX(B.execdate) As execdate,A.status As status,IFNULL(SUM(B.cnt),0) cnt,ROUND(AVG(B.avgtime),0) As avgtime FROM APIRUN_SCENARIO_TEST A LEFT JOIN APIRUN_PERF_DATA B";
                    statement = statement + " ON A.testcase = B.svcid WHERE 1=1";
                    statement = statement + " AND A.automation = '" + EscapeSqlValue(automation) + "'";
                }
                
                // The type, bizType and tester filters treat "All" as no filter. In this paged
                // overload, testScenario is applied even when it equals "All".
                if (!string.IsNullOrEmpty(type) && type != "All")
                    statement = statement + " AND A.type = '" + EscapeSqlValue(type) + "'";
                if (!string.IsNullOrEmpty(bizType) && bizType != "All")
                    statement = statement + " AND A.biztype = '" + EscapeSqlValue(bizType) + "'";
                if (!string.IsNullOrEmpty(tester) && tester != "All")
                    statement = statement + " AND A.tester = '" + EscapeSqlValue(tester) + "'";
                if (!string.IsNullOrEmpty(testScenario))
                {
                    statement = statement + " AND A.testScenario = '" + EscapeSqlValue(testScenario) + "'";
                }
                if (!string.IsNullOrEmpty(testCase))
                {
                    statement = statement + " AND A.testcase IN (" + sb.ToString().TrimEnd(',') + ")";
                }
                // SCENARIO_TEST_ID is among the grouping columns, so each test yields exactly one
                // row, and the SUM and AVG aggregate over all its matching performance rows.
                statement = statement + " GROUP BY A.type,A.biztype,A.testtype,A.cycle,A.testcase,A.description,A.SCENARIO_TEST_ID";
                statement = statement + " ORDER BY A.type";
                // The grouped and ordered query is wrapped as derived table R1, and LIMIT and
                // OFFSET are applied to that outer select, so paging counts grouped test rows
                // rather than raw join rows.
                statement = statement + ") R1 ";
                statement = statement + "LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                _logger.LogInformation("GetListForAllTestAsync statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestList model = new ScenarioTestList();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Description = row["description"].ToString();
                            // Aggregates that come back NULL, such as execdate or avgtime for a
                            // test with no executions, are DBNull, and their ToString gives an
                            // empty string rather than null.
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Cnt = row["cnt"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetListForAllTestAsync : Ended");
            }
            catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one; otherwise it logs the
                // outer message plus its stack trace. The bare throw then rethrows the original
                // exception with its stack intact.
                _logger.LogError("GetListForAllTestAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts the tests that match the filters by running a grouped query and taking its row
        /// count, so each group counts as one test. Unlike the list queries it uses an INNER JOIN
        /// and excludes rows whose sourcetype is 'LOG'. A test is therefore counted only if it has
        /// at least one non-LOG performance row.
        /// </summary>
        public async Task<int> GetListForAllTestCountAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            _logger.LogInformation("GetListForAllTestCountAsync : Started");
            int count = 0;
            StringBuilder sb = new StringBuilder();
            try
            {
                if (!string.IsNullOrEmpty(testCase))
                {
                    string[] arrayTestCase = testCase.Split(',');
                    foreach (string sTestCase in arrayTestCase)
                    {
                        sb.Append("'");
                        sb.Append(EscapeSqlValue(sTestCase));
                        sb.Append("',");
                    }
                }

                string statement = "SELECT A.SCENARIO_TEST_ID As id FROM APIRUN_SCENARIO_TEST A INNER JOIN APIRUN_PERF_DATA B ON A.testcase = B.svcid WHERE 1=1 AND B.sourcetype NOT IN('LOG')";
                // The automation value is always filtered here, even when it is empty, in which
                // case only rows with an empty automation column match.
                statement = statement + " AND A.automation = '" + EscapeSqlValue(automation) + "'";
                if (!string.IsNullOrEmpty(type) && type != "All")
                    statement = statement + " AND A.type = '" + EscapeSqlValue(type) + "'";
                if (!string.IsNullOrEmpty(bizType) && bizType != "All")
                    statement = statement + " AND A.biztype = '" + EscapeSqlValue(bizType) + "'";
                if (!string.IsNullOrEmpty(tester) && tester != "All")
                    statement = statement + " AND A.tester = '" + EscapeSqlValue(tester) + "'";
                if (!string.IsNullOrEmpty(testScenario))
                {
                    statement = statement + " AND A.testScenario = '" + EscapeSqlValue(testScenario) + "'";
                }
                if (!string.IsNullOrEmpty(testCase))
                {
                    statement = statement + " AND A.testcase IN (" + sb.ToString().TrimEnd(',') + ")";
                }
                statement = statement + " GROUP BY A.type,A.biztype,A.testtype,A.cycle,A.testcase,A.description,A.SCENARIO_TEST_ID";
                statement = statement + " ORDER BY A.type";
                _logger.LogInformation("GetListForAllTestCountAsync statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // The row count of the grouped result is the number of distinct matching
                    // tests, since one row is returned per group.
                    count = dt.Rows.Count;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return count;
        }

        /// <summary>
        /// Unpaged variant of the list query that returns every matching test, for example for
        /// export or a full listing. It applies the same per-automation status rule as the paged
        /// overload. Unlike the paged overload, it skips the testScenario filter when the value is
        /// "All".
        /// </summary>
        public async Task<List<ScenarioTestList>> GetListForAllTestAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            _logger.LogInformation("GetListForAllTestAsync : Started");
            List<ScenarioTestList> modelList = new List<ScenarioTestList>();
            string statement = string.Empty;
            StringBuilder sb = new StringBuilder();
            try
            {
                if (!string.IsNullOrEmpty(testCase))
                {
                    string[] arrayTestCase = testCase.Split(',');
                    foreach (string sTestCase in arrayTestCase)
                    {
                        sb.Append("'");
                        sb.Append(EscapeSqlValue(sTestCase));
                        sb.Append("',");
                    }
                }

                if(automation == "Y")
                {
                    statement = "SELECT A.SCENARIO_TEST_ID As id,A.type As type,A.biztype As biztype,A.testtype As testtype,A.cycle As cycle,A.testcase As testcase,A.description As description,";
                    statement = statement + "MAX(B.execdate) As execdate,IFNULL(B.status,'미수행') As status,IFNULL(SUM(B.cnt),0) cnt,ROUND(AVG(B.avgtime),0) As avgtime FROM APIRUN_SCENARIO_TEST A ";
                    statement = statement + "LEFT JOIN APIRUN_PERF_DATA B ON A.testcase = B.svcid WHERE 1=1"; 
                    statement = statement + " AND A.automation = '" + EscapeSqlValue(automation) + "'";
                }
                else
                {
                    statement = "SELECT A.SCENARIO_TEST_ID As id,A.type As type,A.biztype As biztype,A.testtype As testtype,A.cycle As cycle,A.testcase As testcase,A.description As description,";
                    statement = statement + "MAX(B.execdate) As execdate,A.status As status,IFNULL(SUM(B.cnt),0) cnt,ROUND(AVG(B.avgtime),0) As avgtime FROM APIRUN_SCENARIO_TEST A ";
                    statement = statement + "LEFT JOIN APIRUN_PERF_DATA B ON A.testcase = B.svcid WHERE 1=1";
                    statement = statement + " AND A.automation = '" + EscapeSqlValue(automation) + "'";
                }

                if (!string.IsNullOrEmpty(type) && type != "All")
                    statement = statement + " AND A.type = '" + EscapeSqlValue(type) + "'";
                if (!string.IsNullOrEmpty(bizType) && bizType != "All")
                    statement = statement + " AND A.biztype = '" + EscapeSqlValue(bizType) + "'";
                if (!string.IsNullOrEmpty(tester) && tester != "All")
                    statement = statement + " AND A.tester = '" + EscapeSqlValue(tester) + "'";
                if (!string.IsNullOrEmpty(testScenario) && testScenario != "All")
                {
                    statement = statement + " AND A.testScenario = '" + EscapeSqlValue(testScenario) + "'";
                }
                if (!string.IsNullOrEmpty(testCase))
                {
                    statement = statement + " AND A.testcase IN (" + sb.ToString().TrimEnd(',') + ")";
                }
                statement = statement + " GROUP BY A.type,A.biztype,A.testtype,A.cycle,A.testcase,A.description,A.SCENARIO_TEST_ID";
                statement = statement + " ORDER BY A.type";
                _logger.LogInformation("GetListForAllTestAsync statement : {statement}", statement);
                // An empty result leaves modelList empty rather than null, and the Rows.Count
                // check only skips the loop.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestList model = new ScenarioTestList();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Description = row["description"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.Cnt = row["cnt"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetListForAllTestAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetListForAllTestAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Returns, for one scenario test and an execdate range, the share of each execution status
        /// as a whole-number percentage. Rows with status 'INIT' are excluded from both the parts
        /// and the total. For example, 3 PASS and 1 FAIL give a total of 4, so PASS becomes 75 and
        /// FAIL becomes 25. The rounded values need not add up to exactly 100.
        /// </summary>
        public async Task<List<ScenarioTestRatio>> GetTestHistoryRatioAsync(string id, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryRatioAsync : Started");
            List<ScenarioTestRatio> modelList = new List<ScenarioTestRatio>();
            try
            {
                // Derived table A holds one count per status. Derived table B holds the single
                // ungrouped total over the same filters. The comma join pairs each status row with
                // that total, so A.cnt / B.cnt * 100 is the status percentage.
                string statement = " SELECT A.status, ROUND(A.cnt / B.cnt * 100, 0) AS cnt";
                statement = statement + " FROM (";
                statement = statement + "SELECT A.status AS status,";
                statement = statement + "    COUNT(*) AS cnt";
                statement = statement + "    FROM APIRUN_PERF_DATA A";
                statement = statement + "        INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase";
                statement = statement + "        WHERE B.SCENARIO_TEST_ID = '" + EscapeSqlValue(id) + "'";
                // BETWEEN is inclusive on both ends and compares against the raw escaped strings.
                // The date format therefore has to match how execdate is stored for the range to
                // behave as expected.
                statement = statement + "        AND A.execdate BETWEEN '" + EscapeSqlValue(startDate) + "' AND '" + EscapeSqlValue(endDate) + "'";
                statement = statement + "        AND A.status <> 'INIT'";
                statement = statement + " GROUP BY A.status";
                statement = statement + ") A, ";
                statement = statement + "(";
                statement = statement + "SELECT A.status AS status,";
                statement = statement + "    COUNT(*) AS cnt";
                statement = statement + "    FROM APIRUN_PERF_DATA A";
                statement = statement + "        INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase";
                statement = statement + "        WHERE B.SCENARIO_TEST_ID = '" + EscapeSqlValue(id) + "'";
                statement = statement + "        AND A.execdate BETWEEN '" + EscapeSqlValue(startDate) + "' AND '" + EscapeSqlValue(endDate) + "'";
                statement = statement + "        AND A.status <> 'INIT'";
                // B has no GROUP BY, so it always yields exactly one row. When no executions
                // match, A is empty and the whole query returns no rows, and the method then
                // returns an empty list.
                statement = statement + ") B";
                _logger.LogInformation("GetTestHistoryRatioAsync statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestRatio model = new ScenarioTestRatio();
                            model.Status = row["status"].ToString();
                            // Count carries the rounded percentage from the cnt alias, not a raw
                            // number of executions.
                            model.Count = row["cnt"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetTestHistoryRatioAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryRatioAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Same status-percentage calculation as GetTestHistoryRatioAsync, but it selects
        /// executions by their FAVORITE_ID on the performance table instead of by scenario test id.
        /// The join to the scenario-test table still limits the rows to executions whose svcid
        /// matches some test's testcase.
        /// </summary>
        public async Task<List<ScenarioTestRatio>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate)
        {
            _logger.LogInformation("GetFavoriteHistoryRatioAsync : Started");
            List<ScenarioTestRatio> modelList = new List<ScenarioTestRatio>();
            try
            {
                string statement = " SELECT A.status,ROUND(A.cnt / B.cnt * 100, 0) AS cnt";
                statement = statement + " FROM (";
                statement = statement + "SELECT " +
                    "    A.status AS status," +
                    "    COUNT(*) AS cnt" +
                    "    FROM APIRUN_PERF_DATA A" +
                    "        INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase";
                // Both derived tables must carry identical filters, otherwise the percentages
                // would be computed against a different total. A change to one WHERE block needs
                // the same change in the other.
                statement = statement + "        WHERE A.FAVORITE_ID = '" + EscapeSqlValue(favoriteId) + "'";
                statement = statement + "        AND A.execdate BETWEEN '" + EscapeSqlValue(startDate) + "' AND '" + EscapeSqlValue(endDate) + "'";
                statement = statement + "        AND A.status <> 'INIT'";
                statement = statement + " GROUP BY A.status";
                statement = statement + ") A, ";
                statement = statement + "(";
                statement = statement + "SELECT " +
                    "    A.status AS status," +
                    "    COUNT(*) AS cnt" +
                    "    FROM APIRUN_PERF_DATA A" +
                    "        INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase";
                statement = statement + "        WHERE A.FAVORITE_ID = '" + EscapeSqlValue(favoriteId) + "'";
                statement = statement + "        AND A.execdate BETWEEN '" + EscapeSqlValue(startDate) + "' AND '" + EscapeSqlValue(endDate) + "'";
                statement = statement + "        AND A.status <> 'INIT'";
                statement = statement + ") B";
                _logger.LogInformation("GetFavoriteHistoryRatioAsync statement : {statement}", statement);
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestRatio model = new ScenarioTestRatio();
                            model.Status = row["status"].ToString();
                            model.Count = row["cnt"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetFavoriteHistoryRatioAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteHistoryRatioAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Resolves the full path of a UI-automation HTML result named id_testCase_execTime.html
        /// and returns it. If id is empty, it returns an empty string without touching the disk.
        /// When the file is missing locally, it consults the test's html attachments and passes at
        /// most one matching attachment's Id to GetBinaryFileAsync before returning the same path.
        /// </summary>
        public async Task<string> GetSeleniumHTMLFileNameAsync(string id, string testCase, string execTime)
        {
            string htmlFile = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    // The project name comes from the current request's Items, so this method
                    // depends on an active HTTP context that has set "projectName".
                    string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                    string rootFolder = _systemRepository.GetProjectFolderPath();
                    string baseFolder;
                    // The execTime value "debug" selects the design-stage folder. Any other value
                    // selects the results-collection folder. Both sit under the project folder,
                    // inside the root folder path.
                    if (execTime == "debug") baseFolder = Path.GetFullPath(rootFolder + "/" + projectName + "/200_설계/230_시나리오설계/UI자동화/");
                    else baseFolder = Path.GetFullPath(rootFolder + "/" + projectName + "/400_평가/410_결과수집/UI자동화/");
                    // GetFullPath normalises segments such as "../" that could come from id,
                    // testCase or execTime. The check below can then compare the real resolved
                    // location with baseFolder.
                    htmlFile = Path.GetFullPath(baseFolder + id + "_" + testCase + "_" + execTime + ".html");
                    // A name that resolves outside baseFolder gets the same not-found error as a
                    // missing file. Both strings come from GetFullPath and are compared ordinally,
                    // so they must match exactly, including case.
                    if (!htmlFile.StartsWith(baseFolder, StringComparison.Ordinal))
                    {
                        throw new NotFoundException("HTML 결과 파일이 없습니다.");
                    }
                    // A missing local file is not an error when the test has html attachments. In
                    // that case the method tries the attachments and still returns the computed
                    // path, whether or not a matching attachment was found.
                    if (!File.Exists(htmlFile))
                    {
                        // An empty attachment list means there is no source for the file, so this
                        // case throws a not-found error.
                        List<Attachment> list = await this.GetAttachmentListAsync(id, "html");
                        if (list.Count == 0)
                        {
                            throw new NotFoundException("HTML 결과 파일이 없습니다.");
                        }
                        foreach (Attachment attachment in list)
                        {
                            // Picks the first attachment whose FILE_NAME does not exist on disk
                            // and contains execTime as a substring. The loop stops after the first
                            // such match, so only one attachment is passed to GetBinaryFileAsync
                            // per call.
                            if (!File.Exists(attachment.FILE_NAME) && attachment.FILE_NAME.Contains(execTime))
                            {
                                await this.GetBinaryFileAsync(attachment.Id);
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under a different method name than this one, so search the logs for that
                // name when tracing failures here. The exception is rethrown unchanged.
                _logger.LogError("RetrieveJMeterHTMLFileName Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            // The returned value is the computed path, or an empty string when id was empty. It is
            // not a guarantee that the file now exists at that path.
            return htmlFile;
        }
    }
}
