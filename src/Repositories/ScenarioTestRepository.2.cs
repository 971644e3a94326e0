/*
 * Reads scenario-test and favorite execution history, attachment lists and scenario listings from
 * MySQL, and writes a scenario's status and test tool. Most read methods build one SQL string with
 * each text argument passed through MySqlHelper.EscapeString. They run it with _dbContext.Dt or
 * _dbContext.Count and copy each returned column into a model property as a string. History
 * queries join APIRUN_PERF_DATA to APIRUN_SCENARIO_TEST on svcid = testcase and drop rows whose
 * status is 'INIT'. Each paged query has a count method with the same WHERE clause. Errors raised
 * inside each try block are logged and rethrown, and SaveAutomationTypeAsync alone runs in an
 * explicit transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.ServiceTestDTO;
using Backend.Models.TuningDTO;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using static Backend.Helpers.Util;

namespace Backend.Repositories
{
    public partial class ScenarioTestRepository : IScenarioTestRepository
    {
        /// <summary>
        /// Returns one row per execution day for a scenario test, with pass, fail and not-run
        /// counts between startDate and endDate, both bounds included by BETWEEN. A null id or date
        /// is turned into an empty string before escaping.
        /// </summary>
        public async Task<List<ScenarioTestTrend>> GetTestHistoryTrendAsync(string id,string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryTrendAsync : Started");

            List<ScenarioTestTrend> modelList = new List<ScenarioTestTrend>();

            try
            {
                // Each count is a SUM over a CASE that yields 1 when status equals the enum name's
                // text, so a day with 2 TestStatus.성공 rows and 1 TestStatus.실패 row gives pass_cnt
                // 2, fail_cnt 1, norun_cnt 0. Groups use the first ten characters of execdate, but
                // the label is the five characters starting at position 6.
                string statement = @" SELECT " +
                                   " SUBSTR(A.execdate,6,5) AS execdate, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' then 1 else 0 end),0) AS pass_cnt, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' then 1 else 0 end),0) AS fail_cnt, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' then 1 else 0 end),0) AS norun_cnt " +
                                   "   FROM APIRUN_PERF_DATA A " +
                                   "       INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase " +
                                   "       WHERE B.SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id ?? "") + "' " +
                                   "       AND A.execdate BETWEEN '" + MySqlHelper.EscapeString(startDate ?? "") + "' AND '" + MySqlHelper.EscapeString(endDate ?? "") + "' " +
                                   "       AND A.status <> 'INIT' " +
                                   "GROUP BY SUBSTR(A.execdate,1,10)";

                // The full SQL text, including the escaped argument values, goes into the
                // information log.
                _logger.LogInformation("GetTestHistoryTrendAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // An empty result leaves modelList empty, so callers get an empty list rather
                    // than null.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestTrend model = new ScenarioTestTrend();
                            // The counts are stored as strings, so a caller that needs numbers
                            // must parse them.
                            model.ExecDate = row["execdate"].ToString();
                            model.PassCount = row["pass_cnt"].ToString();
                            model.FailCount = row["fail_cnt"].ToString();
                            model.NoRunCount = row["norun_cnt"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetTestHistoryTrendAsync : Ended");
            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, an inner exception's message is logged alone,
                // while otherwise the outer message is logged together with the stack trace.
                _logger.LogError("GetTestHistoryTrendAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Marks the scenario test with TestStatus.성공 only when every related tuning entry has
        /// status TuningStatus.확인완료. It returns the save result, or false when the update is
        /// skipped. The testType argument is not read, and id must be non-null because ToString is
        /// called on it.
        /// </summary>
        public async Task<bool> UpdateTestStatus(string id,string testType)
        {
            // Starts true, so a scenario with no related tuning entries passes the check and is
            // saved as TestStatus.성공.
            bool passedEnabled = true;
            bool result = false;
            try
            {
                   List<RelatedTuningList> tuningList = await GetRelatedTuningListByIdAsync(id.ToString());
                   foreach( RelatedTuningList tuning in tuningList)
                   {
                        // The status is compared as a string with the enum name, and the first
                        // mismatch ends the loop because one mismatch is enough to block the
                        // update.
                        if( tuning.Status != TuningStatus.확인완료.ToString())
                        {
                            passedEnabled = false;
                            break;
                        }
                        
                   }
                   if(passedEnabled)
                   {
                      // The third argument is a fixed text stored with the status change.
                      result = await SaveScenarioTestStatusAsync(id.ToString(), TestStatus.성공.ToString(),"연계결함 확인완료후 자동 업데이트됨");
                   }
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateTestStatus Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns each distinct testtype value found in APIRUN_SCENARIO_TEST, in the order the
        /// database returns them.
        /// </summary>
        public async Task<List<string>> GetScenarioTestTypeAsync()
        {
            _logger.LogInformation("GetScenarioTestTypeAsync : Started");

            List<string> testTypeList = new List<string>();

            try
            {
                string statement = "SELECT DISTINCT testtype As testtype " +
                                  " FROM APIRUN_SCENARIO_TEST";

                _logger.LogInformation("GetScenarioTestTypeAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // A NULL testtype reaches the list as an empty string, since
                            // DBNull.ToString returns an empty string.
                            testTypeList.Add(row["testtype"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetScenarioTestTypeAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return testTypeList;
        }

        /// <summary>
        /// Returns one page of a scenario test's attachments, oldest first by CREATED_DATE.
        /// GetAttachmentCountAsync applies the same filter and gives the total.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            int limit = filter.PageSize;
            // PageNumber is 1-based. With PageNumber 3 and PageSize 10 the offset is 20, so rows
            // 21 to 30 come back. These lines run before the try block, so an error here is not
            // logged by this method.
            int offset = (filter.PageNumber - 1) * filter.PageSize;

            try
            {

                // The inner query sorts first, and LIMIT/OFFSET is applied to the sorted result,
                // which keeps page boundaries consistent between calls.
                string statement = "SELECT R1.* FROM(SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE FROM APIRUN_ATTACHMENT WHERE SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id ?? "") + "' " +
                                   "ORDER BY CREATED_DATE ) R1" +
                                   " LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Attachment model = new Attachment();

                            model.Id = row["ATTACHMENT_ID"].ToString();
                            model.CREATOR = row["CREATOR"].ToString();
                            model.FILE_NAME = row["FILE_NAME"].ToString();
                            // FILE_SIZE and CREATED_DATE are copied as text in whatever form the
                            // driver's ToString gives.
                            model.FILE_SIZE = row["FILE_SIZE"].ToString();
                            model.CREATED_DATE = row["CREATED_DATE"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetAttachmentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns every attachment of a scenario test whose file name ends with fileType, with no
        /// paging. fileType must be non-null because its Length is read.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(string id, string fileType)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();

            try
            {
                // The suffix match compares the last fileType.Length characters of FILE_NAME with
                // fileType. For ".pdf" it compares RIGHT(FILE_NAME,4) to ".pdf", so "report.pdf"
                // matches and "pdf" alone does not. The raw length is used because the escaped
                // literal reads back as the original characters.
                string statement = "SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE FROM APIRUN_ATTACHMENT WHERE SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id ?? "") + "' AND RIGHT(FILE_NAME,"+ fileType.Length +") = '" + MySqlHelper.EscapeString(fileType) + "'";
                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Attachment model = new Attachment();

                            model.Id = row["ATTACHMENT_ID"].ToString();
                            model.CREATOR = row["CREATOR"].ToString();
                            model.FILE_NAME = row["FILE_NAME"].ToString();
                            model.FILE_SIZE = row["FILE_SIZE"].ToString();
                            model.CREATED_DATE = row["CREATED_DATE"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetAttachmentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Returns the number of attachments stored for a scenario test, the total that goes with
        /// the paged GetAttachmentListAsync.
        /// </summary>
        public async Task<int> GetAttachmentCountAsync(string id)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");

            int count = 0;

            try
            {
                string statement = "SELECT COUNT(ATTACHMENT_ID)  AS count FROM APIRUN_ATTACHMENT " +
                                   " WHERE SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id ?? "") + "'";

                _logger.LogInformation("GetAttachmentCountAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // COUNT always yields one row, so this branch runs on every successful query,
                    // and a scenario with no attachments gives 0.
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Counts non-INIT execution rows for a scenario test over all dates, using the same join
        /// and filter as GetTestHistoryTrendAsync without its date range.
        /// </summary>
        public async Task<int> GetScenarioTestHistoryCountAsync(string id)
        {
            _logger.LogInformation("GetScenarioTestHistoryCountAsync : Started");

            int ret = 0;

            try
            {
                // With an INNER JOIN, a perf row is counted once for each scenario-test row
                // sharing its svcid as testcase, and perf rows with no such row are not counted.
                string statement = "SELECT COUNT(*) FROM APIRUN_PERF_DATA A " +
                                   "INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase " +
                                   "WHERE B.SCENARIO_TEST_ID = '" + MySqlHelper.EscapeString(id ?? "") + "' AND A.status <> 'INIT'";

                _logger.LogInformation("GetScenarioTestHistoryCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetScenarioTestHistoryCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioTestHistoryCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Lists scenarios filtered by tester, test tool and automation flag. An empty or "All"
        /// value leaves out that filter, so all three empty return every scenario.
        /// </summary>
        public async Task<List<ScenarioTestList>> GetScenarioListByTesterAsync(string tester,string testTool,string automation)
        {
            _logger.LogInformation("GetScenarioListByTesterAsync : Started");

            List<ScenarioTestList> modelList = new List<ScenarioTestList>();
          
            try
            {
                // WHERE 1=1 lets each optional filter below be appended as " AND ..." without
                // tracking whether it is the first condition.
                string statement = "SELECT A.type,A.biztype,A.bizdetail,A.testtype,A.cycle,A.testscenario,A.ts_description,A.ts_status" +
                                    " FROM APIRUN_SCENARIO_TEST A " +
                                    " WHERE 1=1";

                // The tester filter is a substring match, so "kim" also matches a tester value
                // that merely contains it.
                if (!string.IsNullOrEmpty(tester) && tester != "All")
                    statement = statement + " AND A.tester like '%" + MySqlHelper.EscapeString(tester) + "%'";

                if (!string.IsNullOrEmpty(testTool) && testTool != "All")
                    statement = statement + " AND A.testTool = '" + MySqlHelper.EscapeString(testTool) + "'";
                
                if (!string.IsNullOrEmpty(automation) && automation != "All")
                    statement = statement + " AND A.automation = '" + MySqlHelper.EscapeString(automation) + "'";
                
                // Grouping by testscenario collapses rows to one per scenario. The other selected
                // columns are not aggregated, so their values come from one row of each group as
                // MySQL picks it.
                statement += " GROUP BY A.testscenario  ORDER BY A.testcase";

                _logger.LogInformation("GetScenarioListByTesterAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestList model = new ScenarioTestList();
                          
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.BizDetail = row["bizdetail"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.TestScenario = row["testscenario"].ToString();
                            model.Ts_Description = row["ts_description"].ToString();
                            model.Ts_Status = row["ts_status"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetScenarioListByTesterAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // This is logged outside the try block, but it still runs only on success because the
            // catch rethrows.
            _logger.LogInformation("GetScenarioListByTesterAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Works like GetTestHistoryTrendAsync but selects perf rows by A.FAVORITE_ID. The join to
        /// APIRUN_SCENARIO_TEST is kept, so only perf rows whose svcid matches some testcase are
        /// counted.
        /// </summary>
        public async Task<List<ScenarioTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate)
        {
            _logger.LogInformation("GetTestHistoryTrendAsync : Started");

            List<ScenarioTestTrend> modelList = new List<ScenarioTestTrend>();

            try
            {
                // The day grouping, label and per-status counting are the same as in the scenario
                // trend query, so both trends can be drawn with the same ScenarioTestTrend
                // handling.
                string statement = @" SELECT " +
                                   "    SUBSTR(A.execdate,6,5) AS execdate, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.성공.ToString() + "' then 1 else 0 end),0) AS pass_cnt, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.실패.ToString() + "' then 1 else 0 end),0) AS fail_cnt, " +
                                   "IFNULL(SUM(CASE WHEN A.status = '" + TestStatus.미수행.ToString() + "' then 1 else 0 end),0) AS norun_cnt " +
                                   "FROM APIRUN_PERF_DATA A " +
                                   "       INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase " +
                                   "       WHERE A.FAVORITE_ID = '" + MySqlHelper.EscapeString(favoriteId ?? "") + "' " +
                                   "       AND A.execdate BETWEEN '" + MySqlHelper.EscapeString(startDate ?? "") + "' AND '" + MySqlHelper.EscapeString(endDate ?? "") + "' " +
                                   "       AND A.status <> 'INIT' " +
                                   "GROUP BY SUBSTR(A.execdate,1,10)";

                _logger.LogInformation("GetTestHistoryTrendAsync statement : {statement}", statement);

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestTrend model = new ScenarioTestTrend();
                            model.ExecDate = row["execdate"].ToString();
                            model.PassCount = row["pass_cnt"].ToString();
                            model.FailCount = row["fail_cnt"].ToString();
                            model.NoRunCount = row["norun_cnt"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetTestHistoryTrendAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestHistoryTrendAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }


        /// <summary>
        /// Returns the total number of non-INIT history rows for a favorite, with the same join and
        /// WHERE clause as GetFavoriteHistorySummaryAsync, so it can size that method's pages.
        /// </summary>
        public async Task<int> GetFavoriteHistoryCountAsync(string favoriteId)
        {
            _logger.LogInformation("GetFavoriteHistoryCountAsync : Started");

            int ret = 0;

            try
            {
                string statement = "SELECT COUNT(*) FROM APIRUN_PERF_DATA A " +
                                   "INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase " +
                                   "WHERE A.FAVORITE_ID = '" + MySqlHelper.EscapeString(favoriteId ?? "") + "' AND A.status <> 'INIT'";

                _logger.LogInformation("GetServiceTestTuningCountAsync statement : {statement}", statement);

                ret = await _dbContext.Count(statement);

                _logger.LogInformation("GetFavoriteHistoryCountAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteHistoryCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Returns one page of a favorite's execution history, newest first. The paging arithmetic
        /// matches the attachment list, so PageNumber 1 is the first page.
        /// </summary>
        public async Task<List<ScenarioTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId)
        {
            _logger.LogInformation("GetFavoriteHistorySummaryAsync : Started");

            List<ScenarioTestHistory> modelList = new List<ScenarioTestHistory>();
   
            try
            {
                int limit = filter.PageSize;
                int offset = (filter.PageNumber - 1) * filter.PageSize;

                // Sorting by execdate DESC inside the subquery before LIMIT makes page 1 hold the
                // most recent runs.
                string statement = " SELECT * FROM (" +
                     " SELECT " +
                     " B.type AS type, B.biztype AS biztype, B.tester AS tester, A.svcid AS step, A.execdate AS execdate, A.status AS status, " +
                     "A.avgtime AS avgtime, A.comment AS testresult FROM APIRUN_PERF_DATA A INNER JOIN APIRUN_SCENARIO_TEST B ON A.svcid = B.testcase" +
                     " WHERE A.FAVORITE_ID = '" + MySqlHelper.EscapeString(favoriteId ?? "") + "' AND A.status <> 'INIT' ORDER BY A.execdate DESC) R1" +
                     " LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
            
                _logger.LogInformation("GetFavoriteHistorySummaryAsync statement : " + statement);
            
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            ScenarioTestHistory model = new ScenarioTestHistory();
            
                            model.Type = row["type"].ToString();
                            // biztype goes into Team, tester into Developer and svcid into Step.
                            // Callers read these columns under the model's names.
                            model.Team = row["biztype"].ToString();
                            model.Developer = row["tester"].ToString();
                            model.Step = row["step"].ToString();
                            model.ExecDate = row["execdate"].ToString();
                            model.Status = row["status"].ToString();
                            model.AvgTime = row["avgtime"].ToString();
                            // The comment column is passed through Util.DecodeMessageFromBase64
                            // before being stored as TestResult.
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetFavoriteHistorySummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteHistorySummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Sets the test tool of one scenario test and stamps UPDATED_DATE, inside a transaction on
        /// the shared _dbContext connection. It returns true whenever the update commits, even if
        /// no row matched id.
        /// </summary>
        public async Task<bool> SaveAutomationTypeAsync(string id, string testTool)
        {
            _logger.LogInformation("SaveAutomationType : Started");

            // The connection must be open before CreateCommand and BeginTransactionAsync are used
            // on it.
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = await _dbContext.Connection.BeginTransactionAsync())
                {
                    command.Connection = _dbContext.Connection;
                    // Assigning the transaction to the command makes the UPDATE part of myTrans,
                    // so the commit or rollback below covers it.
                    command.Transaction = myTrans;

                    try
                    {
                        // testTool and id are sent as parameters. UPDATED_DATE is the server
                        // process's local clock, formatted as yyyy-MM-dd HH:mm:ss and placed in
                        // the text as a literal.
                        string statement = "UPDATE APIRUN_SCENARIO_TEST SET testtool = @testTool" + ", " + "UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +
                            " WHERE SCENARIO_TEST_ID = @id";

                        command.CommandText = statement;
                        // A null testTool is stored as an empty string. A null id is passed as is.
                        command.Parameters.AddWithValue("@testTool", testTool ?? "");
                        command.Parameters.AddWithValue("@id", id);
                        _logger.LogInformation("SaveAutomationType statement : {statement}", statement);
                        await command.ExecuteNonQueryAsync();
                        // The commit comes only after the update succeeds, and the result of
                        // ExecuteNonQueryAsync is not checked.
                        await myTrans.CommitAsync();
                        _logger.LogInformation("SaveAutomationType : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAutomationType Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        // The rollback undoes the uncommitted update before the exception is
                        // rethrown to the caller.
                        await myTrans.RollbackAsync();
                        throw;
                    }
                }
            }

            return true;
        }
    }
}
