/*
 * Stores and queries performance-test cases and web-log statistics by sending MySQL statements
 * built as text through the injected IMySqldbConnect. Test writes (AddAsync, UpdateAsync and the
 * spreadsheet import in ImportDBToTestAsync) run in explicit transactions and keep an APIRUN_TEST
 * row, its per-test-type status rows and a default APIRUN_DEFECT row together. Workload figures
 * come from the APIRUN_PROJECT row with PROJECT_ID 1 and feed CalculateWorkloadAsync. Web logs are
 * parsed line by line into APIRUN_PERF_DATA, which the peak-day, peak-hour and per-service
 * summaries then query. The ratio, per-minute and response-code charts read APIRUN_PEAK_HOUR,
 * which CreateTempTableAsync copies out of APIRUN_PERF_DATA for one system, day and hour, so that
 * table must exist before those charts run and must be dropped with DropTableAsync before it can
 * be created again.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Data;
using MySql.Data.MySqlClient;
using Backend.Models;
using Backend.Models.TestDTO;
using Backend.Helpers;
using static Backend.Helpers.Util;
using Backend.Models.DefectDTO;
using Backend.Helpers.Filters;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Backend.Helpers.Exceptions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Backend.Repositories
{
    /// <summary>
    /// Implements ITestRepository. Members declared with the interface name, such as DeleteAsync,
    /// GetByIdAsync and ImportDBToTestAsync, are explicit implementations, so callers reach them
    /// only through an ITestRepository reference. The public members can also be called on the
    /// class itself.
    /// </summary>
    public class TestRepository : ITestRepository
    {
        private readonly ILogger<TestRepository> _logger;
        /// <summary>
        /// Supplies the tool settings and the project folder path that ImportDBToTestAsync passes
        /// to FileMgmt.CopyScenario when a spreadsheet row creates a new test.
        /// </summary>
        private readonly ISystemRepository _systemRepository;
        /// <summary>
        /// Read only by ImportDBToTestAsync, which takes the project name from HttpContext.Items.
        /// That method therefore needs an active request that has set the "projectName" item.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Shared by every method. The transactional writers call OpenConnection, build commands on
        /// its Connection and call CloseConnection in finally, while the read methods hand complete
        /// statements to it.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Its WebRootPath is the source root given to FileMgmt.CopyScenario for newly imported
        /// tests.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;

        public TestRepository(ILogger<TestRepository> logger, ISystemRepository sysInfoRepository, IHttpContextAccessor httpContextAccessor, IMySqldbConnect dbContext, IWebHostEnvironment webHostEnvironment)
        {
            _logger = logger;
            _systemRepository = sysInfoRepository;
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Escapes a value's ToString text with MySqlHelper.EscapeString so it can sit inside a
        /// single-quoted MySQL literal. The surrounding quotes are written by each statement, not
        /// here. A null value returns null, which string interpolation renders as nothing, so a
        /// null field is written as ''.
        /// </summary>
        private static string Esc(object value) => value == null ? null : MySqlHelper.EscapeString(value.ToString());

        /// <summary>
        /// Creates a test case and its companion rows in one transaction and returns the new
        /// TEST_ID as a string. If a test with the same testcase text already exists, nothing is
        /// inserted and that test's id is returned instead. ImportDBToTestAsync calls this only
        /// after GetIdByTestCaseAsync has returned "0".
        /// </summary>
        public async Task<string> AddAsync(Test test)
        {
            _logger.LogInformation("AddAsync : Started");

            string maxId = string.Empty;
            string statement = string.Empty;

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            // Every statement below goes through this one command, which is bound to myTrans. As a
            // result, the APIRUN_TEST row, the status rows and the defect row are committed
            // together or rolled back together.
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // Duplicate check on the testcase text. The comparison follows the MySQL collation
                // of the column.
                command.CommandText = $"SELECT TEST_ID, testcase FROM APIRUN_TEST WHERE testcase = '{Esc(test.TestCase)}'";

                _logger.LogInformation($"AddAsync statement : {command.CommandText}");

                using (var mdr = command.ExecuteReader())
                {
                    if (mdr.HasRows)
                    {
                        // If several rows share the testcase, the loop leaves maxId at the last
                        // TEST_ID it read.
                        while (mdr.Read())
                        {
                            maxId = mdr["TEST_ID"].ToString();
                        }
                        // The finally block below still runs on this early return and closes the
                        // connection. The uncommitted transaction is left to its using disposal.
                        mdr.Close();
                        return maxId;
                    }
                }

                // The column list and the VALUES list are matched by position, so a column added
                // to one must be added at the same place in the other. Every value, numeric ones
                // included, is sent as a quoted string. CREATED_DATE is the server's local time in
                // yyyy-MM-dd HH:mm:ss form.
                statement = $"INSERT INTO APIRUN_TEST(type, biztype, bizdetail, scnid, scnname, testcase, priority, automation, usetype, SST_ONLY, team, developer, comment, " +
                            $" asiscnt, targetcnt, asisrate, targetrate, sstvuser, ssttargettps, ssttargetrt, sstpacingtime, " +
                            $" ctvuser, cttargettps, cttargetrt, ctpacingtime, stvuser, sttargettps, sttargetrt, stpacingtime, " +
                            $" etvuser, ettargettps, ettargetrt, etpacingtime, CREATED_DATE) " +
                            $"VALUES('{Esc(test.Type)}', '{Esc(test.BizType)}', '{Esc(test.BizDetail)}', '{Esc(test.ScnId)}', '{Esc(test.ScnName)}', '{Esc(test.TestCase)}', '{Esc(test.Priority)}', '{Esc(test.Automation)}', '{Esc(test.UseType)}', '{Esc(test.SstOnly)}', '{Esc(test.Team)}', '{Esc(test.Developer)}', '{Esc(test.Comment)}', " +
                            $"'{Esc(test.AsIsCnt)}', '{Esc(test.TargetCnt)}', '{Esc(test.AsIsRate)}', '{Esc(test.TargetRate)}', '{Esc(test.SstVuser)}', '{Esc(test.SstTargetTps)}', '{Esc(test.SstTargetRt)}', '{Esc(test.SstPacingTime)}', " +
                            $" '{Esc(test.CtVuser)}', '{Esc(test.CtTargetTps)}', '{Esc(test.CtTargetRt)}', '{Esc(test.CtPacingTime)}', '{Esc(test.StVuser)}', '{Esc(test.StTargetTps)}', '{Esc(test.StTargetRt)}', '{Esc(test.StPacingTime)}', " +
                            $" '{Esc(test.EtVuser)}', '{Esc(test.EtTargetTps)}', '{Esc(test.EtTargetRt)}', '{Esc(test.EtPacingTime)}', '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";

                command.CommandText = statement;

                _logger.LogInformation($"AddAsync statement : {statement}");

                await command.ExecuteNonQueryAsync();

                //Get max id

                command.CommandText = $"SELECT MAX(TEST_ID) As id FROM APIRUN_TEST";

                _logger.LogInformation($"AddAsync statement : {command.CommandText}");

                // The new row's id is taken as the largest TEST_ID, read on the same connection
                // and inside the same transaction as the insert. maxId is then written unquoted
                // into the child inserts below.
                using var mdr1 = command.ExecuteReader();
                {
                    while (mdr1.Read())
                    {
                        maxId = mdr1["id"].ToString();
                    }
                    // The reader must be closed before the next ExecuteNonQueryAsync, because a
                    // MySqlConnection allows only one open data reader at a time.
                    mdr1.Close();
                }

                //-----------Add to APIRUN_SINGLE_SCENARIO_TEST
                statement = $"INSERT INTO APIRUN_SINGLE_SCENARIO_TEST ( TEST_ID, status, CREATED_DATE ) VALUES({maxId}, '{TestStatus.미수행.ToString()}','{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";
                // Every test gets a single-scenario status row with the 미수행 status, whatever its
                // SstOnly value.
                command.CommandText = statement;
                _logger.LogInformation($"AddAsync sstinfo statement : {statement}");
                await command.ExecuteNonQueryAsync();

                // The compound, scalability and endurance status rows are created only when
                // SstOnly is exactly "N". The values "Y", "n", null or anything else leave the
                // test with the single-scenario row only.
                if (test.SstOnly == "N")
                {
                    //-----------Add to APIRUN_COMPOUND_TEST
                    statement = $"INSERT INTO APIRUN_COMPOUND_TEST ( TEST_ID, status, CREATED_DATE  ) VALUES({maxId},'{TestStatus.미수행.ToString()}','{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";
                    command.CommandText = statement;
                    _logger.LogInformation($"AddAsync ctinfo statement : {statement}");
                    await command.ExecuteNonQueryAsync();

                    //-----------Add to APIRUN_SCALABILITY_TEST
                    statement = $"INSERT INTO APIRUN_SCALABILITY_TEST ( TEST_ID, status, CREATED_DATE ) VALUES({maxId},'{TestStatus.미수행.ToString()}','{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";
                    command.CommandText = statement;
                    _logger.LogInformation($"AddAsync stinfo statement : {statement}");
                    await command.ExecuteNonQueryAsync();

                    //-----------Add to APIRUN_ENDURANCE_TEST
                    statement = $"INSERT INTO APIRUN_ENDURANCE_TEST ( TEST_ID, status, CREATED_DATE ) VALUES({maxId},'{TestStatus.미수행.ToString()}','{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";
                    command.CommandText = statement;
                    _logger.LogInformation($"AddAsync stinfo statement : {statement}");
                    await command.ExecuteNonQueryAsync();
                }

                //-----------Add to APIRUN_DEFECT
                command.CommandText = $"INSERT INTO APIRUN_DEFECT (TEST_ID, deftype, testtype, tuntype, submittype, updatetype, closetype, detailtype, status, CREATED_DATE ) " +
                                      $" VALUES({maxId},'NA','NA','N','N','N','N','NA','{DefectStatus.등록됨.ToString()}', '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}')";

                // The defect row is created with fixed placeholder values and the 등록됨 status. Its
                // tuntype is 'N', so GetRelatedDefectListByIdAsync and
                // GetPerfTestDefectCountAsync, which both look for tuntype 'Y', do not count it.
                _logger.LogInformation($"AddAsync  defectinfo statement : {command.CommandText}");

                await command.ExecuteNonQueryAsync();

                // The commit comes only after the defect insert, so a failure at any earlier step
                // leaves none of the new rows behind.
                myTrans.Commit();

                _logger.LogInformation("AddAsync : Ended");
            }
            catch (Exception ex)
            {
                // The log line uses the inner exception's message if there is one, and otherwise
                // the message plus the stack trace. After the rollback, the same exception is
                // rethrown.
                _logger.LogError($"AddAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            return maxId;
        }

        /// <summary>
        /// Deletes the APIRUN_TEST row whose TEST_ID equals id, compared as a quoted literal. The
        /// method returns true whenever the statement runs without an exception, including when no
        /// row matched. rc only decides whether the end is logged.
        /// </summary>
        async Task<bool> ITestRepository.DeleteAsync(string id)
        {
            _logger.LogInformation("DeleteAsync : Started");

            try
            {
                string statement = $"DELETE FROM APIRUN_TEST WHERE TEST_ID = '{Esc(id)}'";

                _logger.LogInformation($"DeleteTestInfo statement: {statement}");

                int rc = await _dbContext.NonQueryAsync(statement);

                if (rc > 0)
                {
                    _logger.LogInformation($"DeleteAsync : Ended");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"DeleteAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return true;
        }

        /// <summary>
        /// Loads one test into an EditTest for editing. If no row has that TEST_ID, the caller gets
        /// the freshly constructed EditTest with none of its fields set from the database.
        /// </summary>
        async Task<EditTest> ITestRepository.GetByIdAsync(string id)
        {
            _logger.LogInformation($"GetByIdAsync : Started");

            EditTest? model = new EditTest();

            string itemType = "open";

            try
            {

                if (itemType == "open")
                {
                    string statement = $"SELECT A.TEST_ID As id,A.type,A.biztype,A.bizdetail,A.scnid,A.scnname,A.testcase,A.priority,A.automation,A.usetype,A.SST_ONLY,A.team,A.developer,A.comment,A.asiscnt,A.targetcnt,A.asisrate,A.targetrate,A.sstvuser,A.ssttargettps,A.ssttargetrt,A.sstpacingtime,A.ctvuser,A.cttargettps,A.cttargetrt,A.ctpacingtime," +
                                         $"A.stvuser,A.sttargettps,A.sttargetrt,A.stpacingtime,A.etvuser,A.ettargettps,A.ettargetrt,A.etpacingtime " +
                                         $"FROM APIRUN_TEST A " +
                                         $"WHERE A.TEST_ID = '{Esc(id)}'";

                    _logger.LogInformation($"GetByIdAsync statement : {statement}");

                    using var dt = await _dbContext.Dt(statement);
                    // TEST_ID should match at most one row. If more rows came back, the last one
                    // would win, because each iteration overwrites the same model.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each column is copied as ToString text, so a NULL column (DBNull)
                            // arrives as an empty string rather than null.
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.BizDetail = row["bizdetail"].ToString();
                            model.ScnId = row["scnid"].ToString();
                            model.ScnName = row["scnname"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Priority = row["priority"].ToString();
                            model.Automation = row["automation"].ToString();
                            model.UseType = row["usetype"].ToString();
                            model.SstOnly = row["SST_ONLY"].ToString();
                            model.Team = row["team"].ToString();
                            model.Developer = row["developer"].ToString();
                            model.Comment = row["comment"].ToString();
                            model.AsIsCnt = row["asiscnt"].ToString();
                            model.TargetCnt = row["targetcnt"].ToString();
                            model.AsIsRate = row["asisrate"].ToString();
                            model.TargetRate = row["targetrate"].ToString();
                            model.SstVuser = row["sstvuser"].ToString();
                            model.SstTargetTps = row["ssttargettps"].ToString();
                            model.SstTargetRt = row["ssttargetrt"].ToString();
                            model.SstPacingTime = row["sstpacingtime"].ToString();
                            model.CtVuser = row["ctvuser"].ToString();
                            model.CtTargetTps = row["cttargettps"].ToString();
                            model.CtTargetRt = row["cttargetrt"].ToString();
                            model.CtPacingTime = row["ctpacingtime"].ToString();
                            model.StVuser = row["stvuser"].ToString();
                            model.StTargetTps = row["sttargettps"].ToString();
                            model.StTargetRt = row["sttargetrt"].ToString();
                            model.StPacingTime = row["stpacingtime"].ToString();
                            model.EtVuser = row["etvuser"].ToString();
                            model.EtTargetTps = row["ettargettps"].ToString();
                            model.EtTargetRt = row["ettargetrt"].ToString();
                            model.EtPacingTime = row["etpacingtime"].ToString();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"RetrieveTestInfo Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }

            _logger.LogInformation($"RetrieveTestInfo : Ended");

            return model;
        }

        /// <summary>
        /// Returns how many tests already use this testcase text, as a string such as "0" or "1".
        /// </summary>
        async Task<string> ITestRepository.GetTestCaseCountAsync(string testCase)
        {
            _logger.LogInformation($"GetTestCaseCountAsync : Started");

            int ret = 0;
            try
            {
                string statement = $"SELECT COUNT(testcase) FROM APIRUN_TEST WHERE testcase = '{Esc(testCase)}'";

                _logger.LogInformation($"GetTestCaseCountAsync statement : {statement}");

                ret = await _dbContext.Count(statement);

                _logger.LogInformation($"GetTestCaseCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetTestCaseCountAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return ret.ToString();
        }

        /// <summary>
        /// Overwrites every editable column of the test identified by id in its own transaction and
        /// stamps UPDATED_DATE with local time; CREATED_DATE is not changed. Returns true whenever
        /// no exception occurs, even if no row matched.
        /// </summary>
        public async Task<bool> UpdateAsync(string id, Test test)
        {
            _logger.LogInformation($"UpdateAsync : Started");

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // Only APIRUN_TEST is changed. Switching SST_ONLY here does not add or remove the
                // compound, scalability or endurance status rows that AddAsync creates.
                string statement = $"UPDATE APIRUN_TEST " +
                                   $"SET type = '{Esc(test.Type)}' " +
                                   $",biztype = '{Esc(test.BizType)}' " +
                                   $",bizdetail = '{Esc(test.BizDetail)}' " +
                                   $",scnid = '{Esc(test.ScnId)}' " +
                                   $",scnname = '{Esc(test.ScnName)}' " +
                                   $",testcase = '{Esc(test.TestCase)}' " +
                                   $",priority = '{Esc(test.Priority)}' " +
                                   $",usetype = '{Esc(test.UseType)}' " +
                                   $",SST_ONLY = '{Esc(test.SstOnly)}' " +
                                   $",team = '{Esc(test.Team)}' " +
                                   $",developer = '{Esc(test.Developer)}' " +
                                   $",comment = '{Esc(test.Comment)}' " +
                                   $",UPDATED_DATE = '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}' " +
                                   $",asiscnt = '{Esc(test.AsIsCnt)}' " +
                                   $",targetcnt = '{Esc(test.TargetCnt)}' " +
                                   $",asisrate = '{Esc(test.AsIsRate)}' " +
                                   $",targetrate = '{Esc(test.TargetRate)}' " +
                                   $",sstvuser = '{Esc(test.SstVuser)}' " +
                                   $",ssttargettps = '{Esc(test.SstTargetTps)}' " +
                                   $",ssttargetrt = '{Esc(test.SstTargetRt)}' " +
                                   $",sstpacingtime = '{Esc(test.SstPacingTime)}' " +
                                   $",ctvuser = '{Esc(test.CtVuser)}' " +
                                   $",cttargettps = '{Esc(test.CtTargetTps)}' " +
                                   $",cttargetrt = '{Esc(test.CtTargetRt)}' " +
                                   $",ctpacingtime = '{Esc(test.CtPacingTime)}' " +
                                   $",stvuser = '{Esc(test.StVuser)}' " +
                                   $",sttargettps = '{Esc(test.StTargetTps)}' " +
                                   $",sttargetrt = '{Esc(test.StTargetRt)}' " +
                                   $",stpacingtime = '{Esc(test.StPacingTime)}' " +
                                   $",etvuser = '{Esc(test.EtVuser)}' " +
                                   $",ettargettps = '{Esc(test.EtTargetTps)}' " +
                                   $",ettargetrt = '{Esc(test.EtTargetRt)}' " +
                                   $",etpacingtime = '{Esc(test.EtPacingTime)}' " +
                                   $",automation = '{Esc(test.Automation)}' " +
                                   $"WHERE TEST_ID = '{Esc(id)}'";

                command.CommandText = statement;
                _logger.LogInformation($"UpdateAsync statement : {statement}");

                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation("UpdateAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
            return true;
        }


        /// <summary>
        /// Sums asiscnt over tests with usetype 'Y' and SST_ONLY 'N'. IFNULL turns the NULL that
        /// SUM returns for no matching rows into 0.
        /// </summary>
        public async Task<int> GetTotalCountAsync()
        {
            int totalCnt = 0;

            try
            {
                string statement = $"SELECT IFNULL(SUM(asiscnt),0) FROM APIRUN_TEST " +
                                   $"WHERE usetype = 'Y' AND SST_ONLY = 'N'";
                totalCnt = await _dbContext.Count(statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetTotalCountAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return totalCnt;
        }


        /// <summary>
        /// Imports a spreadsheet of test cases, with headers such as "테스트케이스", "유형" and "AsIs_TPH",
        /// into APIRUN_TEST. A first pass adds up AsIs_TPH. A second pass turns each row into a
        /// Test with figures from CalculateWorkloadAsync. New test cases are inserted with AddAsync
        /// and get a copied scenario; existing ones are updated. Each AddAsync or UpdateAsync call
        /// commits on its own, so rows handled before a failure stay in the database.
        /// </summary>
        async Task<bool> ITestRepository.ImportDBToTestAsync(DataTable dt)
        {
            _logger.LogInformation("ImportDBToTestAsync : Started");

            try
            {
                int requestTotal = 0;
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Rows without an AsIs_TPH value are left out of the total.
                        if (string.IsNullOrEmpty(row["AsIs_TPH"]?.ToString())) continue; //TPH Null 처리
                        // int.Parse accepts only integers, so a value like "12.5" throws and
                        // aborts the import before any row is written. The total covers every row
                        // that has a value, including the "합계" row: rows of 100 and 200 plus a
                        // "합계" row of 300 give 600.
                        requestTotal += int.Parse(row["AsIs_TPH"].ToString());
                    }
                    // Read once before the loop. If the current request has no "projectName" item,
                    // this line throws a NullReferenceException.
                    string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                    var ti = await _systemRepository.GetToolSettingAsync();
                    // Workload settings from the PROJECT_ID 1 row. SstRate, StRate, EtRate,
                    // SstVuser, TargetRt, RampUp, StepCount and Duration from here are used for
                    // every row below.
                    var wm = await GetWorkloadAsync();
                    foreach (DataRow row in dt.Rows)
                    {
                        // Rows without a test case name are skipped.
                        if (string.IsNullOrEmpty(row["테스트케이스"]?.ToString())) continue; //TestCase Null 처리

                        // The "합계" row sets AsIsTph and TargetTph to its own AsIs_TPH. It also
                        // builds SubTotal as type:AsIs_TPH:requestTotal, the colon-separated form
                        // that CalculateWorkloadAsync splits. With 유형 "A", 300 and the total
                        // above, SubTotal becomes "A:300:600". These changes are made only to the
                        // in-memory wm.
                        if (row["테스트케이스"].ToString() == "합계" && !string.IsNullOrEmpty(row["AsIs_TPH"]?.ToString()))
                        {
                            wm.AsIsTph = row["AsIs_TPH"].ToString();
                            wm.TargetTph = wm.AsIsTph;
                            wm.SubTotal = row["유형"].ToString() + ":" + wm.AsIsTph + ":" + requestTotal.ToString();
                        }
                        else if (row["테스트케이스"].ToString() != "합계" && !string.IsNullOrEmpty(row["AsIs_TPH"]?.ToString()))
                        {
                            // ctRate is fixed at "100" for imported rows, so the compound users
                            // are not reduced by a rate. The other rates come from the stored
                            // settings.
                            var model = await CalculateWorkloadAsync(row["유형"].ToString(), row["AsIs_TPH"].ToString(), wm.SstRate, "100", wm.StRate, wm.EtRate);
                            // Returns "0" when no test has this test case name, which selects the
                            // insert branch below.
                            string testId = await GetIdByTestCaseAsync(row["테스트케이스"]?.ToString());

                            // The arguments are positional. Every imported row uses the stored
                            // SstVuser and TargetRt for the single-scenario users and for all four
                            // response times, and the calculated figures for everything else.
                            // AsIsRate and TargetRate arrive as whole-number strings and are
                            // multiplied by 100 here, so "25" is stored as "2500".
                            Test test = new Test(
                                testId
                            , row["유형"].ToString(), row["업무구분"].ToString(), row["업무상세"].ToString(), row["화면ID"].ToString(), row["화면명"].ToString(), row["테스트케이스"].ToString(), row["우선순위"].ToString(), row["테스트대상"].ToString(), "N"
                            , row["팀"].ToString(), row["개발자"].ToString(), row["비고"].ToString()
                            , row["AsIs_TPH"].ToString(), model.EachTargetTph, (int.Parse(model.AsIsRate) * 100).ToString(), (int.Parse(model.TargetRate) * 100).ToString()
                            , wm.SstVuser, model.SstTargetTps, wm.TargetRt, model.SstPacingTime
                            , model.CtVuser, model.CtTargetTps, wm.TargetRt, model.CtPacingTime
                            , model.StVuser, model.StTargetTps, wm.TargetRt, model.StPacingTime
                            , model.EtVuser, model.EtTargetTps, wm.TargetRt, model.EtPacingTime);

                            // A new test is inserted and then gets a scenario; an existing test is
                            // only updated.
                            if (testId == "0")
                            {
                                string maxId = await AddAsync(test);
                                string rootFolder = _systemRepository.GetProjectFolderPath();
                                // The scenario is named "<new id>_<test case>" under the 단위부하 test
                                // type. It receives the calculated single-scenario users and
                                // pacing, the stored total users, ramp-up, step count and
                                // duration, the connection string, and the TestTool, InfluxDbUrl
                                // and InfluxDbToken values from GetToolSettingAsync.
                                FileMgmt.CopyScenario(projectName, _webHostEnvironment.WebRootPath, rootFolder, ti.TestTool, maxId.ToString() + "_" + row["테스트케이스"].ToString(), PerfTestType.단위부하.ToString(), model.SstVuser, model.SstPacingTime, wm.SstVuser, wm.RampUp, wm.StepCount, wm.Duration
                                , ((IMySqldbConnect)_dbContext).Connection.ConnectionString, ti.InfluxDbUrl, ti.InfluxDbToken);
                            }
                            else
                            {
                                // The existing test's columns are overwritten with the
                                // recalculated figures. No scenario is copied for it.
                                await UpdateAsync(testId, test);
                            }
                        }
                    }
                }
                _logger.LogInformation("ImportDBToTestAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"ImportDBToTestAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                _logger.LogInformation("ImportDBToTestAsync : Failed");
                throw;
            }
            return true;
        }


        /// <summary>
        /// Derives per-test workload figures from one test's AsIs TPH and the stored project
        /// settings. growthRate is the project's TargetTph divided by its AsIsTph, and
        /// scalingFactor rescales the test within its type subtotal. The rates sstRate, ctRate,
        /// stRate and etRate are percentages given as strings. All parsing uses float.Parse with
        /// the current culture, so an empty or non-numeric setting throws, and the exception is
        /// logged and rethrown.
        /// </summary>
        public async Task<Workload> CalculateWorkloadAsync(string type, string asIsTph, string sstRate, string ctRate, string stRate, string etRate)
        {
            Workload model = new Workload();

            try
            {
                var wm = await GetWorkloadAsync();

                float subTotal = 0;
                float requestTotal = 0;
                float userRate = 0;
                float growthRate = 0;

                // Project-wide growth: a TargetTph of 1500 over an AsIsTph of 1000 gives 1.5. Both
                // settings must parse as numbers.
                growthRate = float.Parse(wm.TargetTph) / float.Parse(wm.AsIsTph);
                // Get subtotal with type
                if (!string.IsNullOrEmpty(wm.SubTotal))
                {
                    // SubTotal holds ';'-separated entries of the form type:subtotal:requestTotal.
                    // The first entry whose text contains type is used. This is a substring match,
                    // so type "A" would also pick an entry such as "AB:..." if that entry came
                    // first.
                    foreach (var item in wm.SubTotal.Split(';'))
                    {
                        if (item.Contains(type))
                        {
                            subTotal = float.Parse(item.Split(':')[1]);
                            requestTotal = float.Parse(item.Split(':')[2]);
                            break;
                        }
                    }
                }
                //Calculate Scaling Factor
                float scalingFactor = (subTotal == 0 ? 1 : subTotal / requestTotal);

                model.EachAsIsTph = asIsTph;
                // Worked example: project AsIsTph 1000, TargetTph 1500, SubTotal "A:400:500", type
                // "A" and asIsTph "100". growthRate is 1.5 and scalingFactor is 400/500 = 0.8, so
                // EachTargetTph = 100 × 0.8 × 1.5 = "120.00". Without a matching entry,
                // scalingFactor would be 1 and the result "150.00".
                model.EachTargetTph = (float.Parse(asIsTph) * scalingFactor * growthRate).ToString("F2");

                // With no subtotal, the rates are relative to the project AsIsTph and userRate is
                // 1. Dividing by growthRate cancels the growth, so here TargetRate equals AsIsRate
                // after rounding.
                if (subTotal == 0)
                {
                    model.AsIsRate = Math.Round((float.Parse(asIsTph) / float.Parse(wm.AsIsTph) * 100), 0).ToString();
                    model.TargetRate = Math.Round((float.Parse(model.EachTargetTph) / float.Parse(wm.AsIsTph) / growthRate * 100), 0).ToString();
                    userRate = 1;
                }
                else
                {
                    // Continuing the example: AsIsRate = round(100/400 × 100) = 25, TargetRate =
                    // round(120/400/1.5 × 100) = 20, and userRate = round(400/1000, 2) = 0.4.
                    model.AsIsRate = Math.Round((float.Parse(asIsTph) / subTotal * 100), 0).ToString();
                    model.TargetRate = Math.Round((float.Parse(model.EachTargetTph) / subTotal / growthRate * 100), 0).ToString();
                    userRate = (float)Math.Round(subTotal / float.Parse(wm.AsIsTph), 2);
                }
                // Compound users are TargetRate percent of the project CtVuser, scaled by userRate
                // and by ctRate percent. With CtVuser 500 and ctRate 100: round(20 × 500 × 0.4 × 1
                // / 100) = 40. Math.Round rounds halves to even here.
                model.CtVuser = Math.Round(float.Parse(model.TargetRate) * float.Parse(wm.CtVuser) * userRate * (float.Parse(ctRate) / 100) / 100).ToString();
                // Converts target TPH into transactions per second: 120 / 3600 rounds to 0.03.
                model.CtTargetTps = Math.Round(float.Parse(model.EachTargetTph) / 3600, 2).ToString();
                model.CtTargetRt = wm.TargetRt;
                // Pacing is users divided by TPS: 40 / 0.03 = 1333.33. A TPS that rounds to 0
                // gives an infinite or NaN string instead of an exception, because these are
                // floating-point divisions.
                model.CtPacingTime = Math.Round(float.Parse(model.CtVuser) / float.Parse(model.CtTargetTps), 2).ToString();

                model.SstVuser = Math.Round(float.Parse(model.TargetRate) * float.Parse(wm.SstVuser) * userRate * (float.Parse(ctRate) / 100) / 100).ToString();
                // Single-scenario TPS is sstRate percent of the compound TPS, so sstRate 200 turns
                // 0.03 into 0.06.
                model.SstTargetTps = Math.Round(float.Parse(model.CtTargetTps) * float.Parse(sstRate) / 100, 2).ToString();
                model.SstTargetRt = wm.TargetRt;
                model.SstPacingTime = Math.Round(float.Parse(model.SstVuser) / float.Parse(model.SstTargetTps), 2).ToString();

                model.StVuser = Math.Round(float.Parse(model.TargetRate) * float.Parse(wm.StVuser) * userRate * (float.Parse(ctRate) / 100) / 100).ToString();
                // Scalability TPS is stRate percent of the compound TPS.
                model.StTargetTps = Math.Round(float.Parse(model.CtTargetTps) * float.Parse(stRate) / 100, 2).ToString();
                model.StTargetRt = wm.TargetRt;
                model.StPacingTime = Math.Round(float.Parse(model.StVuser) / float.Parse(model.StTargetTps), 2).ToString();

                // etRate is a percentage of the compound users and TPS.
                model.EtVuser = Math.Round(float.Parse(model.CtVuser) * float.Parse(etRate) / 100).ToString();
                model.EtTargetTps = Math.Round(float.Parse(model.CtTargetTps) * float.Parse(etRate) / 100, 2).ToString();
                model.EtTargetRt = wm.TargetRt;
                // Like the other pacing values, this is computed from strings that were already
                // rounded, so rounding from the earlier steps carries into it.
                model.EtPacingTime = Math.Round(float.Parse(model.EtVuser) / float.Parse(model.EtTargetTps), 2).ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError($"CalculateWorkloadAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return model;
        }

        /// <summary>
        /// Saves the workload settings to the APIRUN_PROJECT row with PROJECT_ID 1 in a
        /// transaction. ET_RATE and ENDURANCE_DURATION, which GetWorkloadAsync reads, are not part
        /// of this update and keep their stored values. Returns true whenever no exception occurs.
        /// </summary>
        public async Task<bool> UpdateWorkloadAsync(WorkloadSetting model)
        {
            _logger.LogInformation($"UpdateWorkloadAsync : Started");

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                string statement = $"UPDATE APIRUN_PROJECT SET " +
                                   $"ASIS_TPH = '{Esc(model.AsIsTph)}' " +
                                   $",ASIS_SUBTOTAL = '{Esc(model.SubTotal)}' " +
                                   $",TARGET_TPH = '{Esc(model.TargetTph)}' " +
                                   $",TARGET_RT = '{Esc(model.TargetRt)}' " +
                                   $",TARGET_CPU_USAGE = '{Esc(model.TargetCpuUsage)}' " +
                                   $",SST_TOTAL_USER = '{Esc(model.SstVuser)}' " +
                                   $",CT_TOTAL_USER = '{Esc(model.CtVuser)}' " +
                                   $",ST_TOTAL_USER = '{Esc(model.StVuser)}' " +
                                   $",SST_RATE = '{Esc(model.SstRate)}' " +
                                   $",ST_RATE = '{Esc(model.StRate)}' " +
                                   $",RAMP_UP = '{Esc(model.RampUp)}' " +
                                   $",STEP_COUNT = '{Esc(model.StepCount)}' " +
                                   $",DURATION = '{Esc(model.Duration)}' " +
                                   $",DURATION_DELAY_TIME = '{Esc(model.DurationDelayTime)}' " +
                                   $",DURATION_MEASURE_TIME = '{Esc(model.DurationMeasureTime)}' " +
                                   $"WHERE PROJECT_ID = 1";

                command.CommandText = statement;
                _logger.LogInformation($"UpdateWorkloadAsync add statement : {command.CommandText}");

                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation($"UpdateWorkloadAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateWorkloadAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
            return true;
        }


        /// <summary>
        /// Updates only RAMP_UP, STEP_COUNT and DURATION of the PROJECT_ID 1 row and leaves the
        /// other workload settings as they are.
        /// </summary>
        async Task<bool> ITestRepository.UpdateRunTimeSettingAsync(JmeterRunTimeSetting model)
        {
            _logger.LogInformation($"UpdateRunTimeSettingAsync : Started");

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                string statement = $"UPDATE APIRUN_PROJECT SET " +
                                   $"RAMP_UP = '{Esc(model.RampUp)}' " +
                                   $",STEP_COUNT = '{Esc(model.StepCount)}' " +
                                   $",DURATION = '{Esc(model.Duration)}' " +
                                   $"WHERE PROJECT_ID = 1";

                command.CommandText = statement;
                _logger.LogInformation($"UpdateRunTimeSettingAsync add statement : {command.CommandText}");

                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation($"UpdateRunTimeSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateRunTimeSettingAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Reads the workload settings from the APIRUN_PROJECT row with PROJECT_ID 1, every column
        /// as a string. If that row is missing, the result is a new WorkloadSetting with no field
        /// read from the database.
        /// </summary>
        public async Task<WorkloadSetting> GetWorkloadAsync()
        {
            WorkloadSetting model = new WorkloadSetting();

            try
            {
                string statement = $"SELECT ASIS_TPH, ASIS_SUBTOTAL, TARGET_TPH, TARGET_RT, TARGET_CPU_USAGE, SST_TOTAL_USER, CT_TOTAL_USER, ST_TOTAL_USER, " +
                                   $"SST_RATE, ST_RATE, ET_RATE, RAMP_UP, STEP_COUNT, DURATION, DURATION_DELAY_TIME, DURATION_MEASURE_TIME, ENDURANCE_DURATION " +
                                   $"FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

                _logger.LogInformation($"GetWorkloadAsync statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        model.AsIsTph = row["ASIS_TPH"].ToString();
                        model.SubTotal = row["ASIS_SUBTOTAL"].ToString();
                        model.TargetTph = row["TARGET_TPH"].ToString();
                        model.TargetRt = row["TARGET_RT"].ToString();
                        model.TargetCpuUsage = row["TARGET_CPU_USAGE"].ToString();
                        model.SstVuser = row["SST_TOTAL_USER"].ToString();
                        model.CtVuser = row["CT_TOTAL_USER"].ToString();
                        model.StVuser = row["ST_TOTAL_USER"].ToString();
                        model.SstRate = row["SST_RATE"].ToString();
                        model.StRate = row["ST_RATE"].ToString();
                        model.EtRate = row["ET_RATE"].ToString();
                        model.RampUp = row["RAMP_UP"].ToString();
                        model.StepCount = row["STEP_COUNT"].ToString();
                        model.Duration = row["DURATION"].ToString();
                        model.DurationDelayTime = row["DURATION_DELAY_TIME"].ToString();
                        model.DurationMeasureTime = row["DURATION_MEASURE_TIME"].ToString();
                        model.EnduranceDuration = row["ENDURANCE_DURATION"].ToString();
                    }
                }
                _logger.LogInformation($"GetWorkloadAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetWorkloadAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return model;
        }

        /// <summary>
        /// Computes vUser divided by the target TPS column of the chosen test type, for the test
        /// with this testcase, rounded to a whole number. For example, vUser "12" over a TPS of 5
        /// gives 2.4, which rounds to 2. Returns 0 when no test matches.
        /// </summary>
        public async Task<float> GetPacingTimeAsync(string testCase, string testType, string vUser)
        {
            _logger.LogInformation("GetPacingTimeAsync : Started");
            float pacingTime = 0;
            try
            {
                // testType is reduced to its letters and put in front of targettps, so "ct"
                // selects cttargettps. A null or empty testType leaves the bare name targettps.
                string testTypeColumn = Regex.Replace(testType ?? string.Empty, "[^A-Za-z]", string.Empty);
                string statement = $"SELECT  ROUND('{Esc(vUser)}'/{testTypeColumn}targettps,0) As pacingtime FROM APIRUN_TEST WHERE testcase = '{Esc(testCase)}'";

                _logger.LogInformation($"GetPacingTimeAsync statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    // Only the first row is read. A NULL result, which MySQL returns when the TPS
                    // is NULL or 0, becomes an empty string that float.Parse rejects.
                    pacingTime = float.Parse(dt.Rows[0]["pacingtime"].ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetPacingTimeAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            _logger.LogInformation("GetPacingTimeAsync : Ended");
            return pacingTime;
        }

        /// <summary>
        /// Parses a web server log file into Weblog records and stores them with ImportDBAsync. ip,
        /// execTime, app, responseTime and responseCode are 1-based column positions given as
        /// strings and parsed with int.Parse wherever they are used. logType "Apache" selects the
        /// bracketed Apache date layout; any other value selects separate date and time tokens.
        /// filter is a comma-separated list of text that drops matching applications.
        /// </summary>
        public async Task<bool> UpdateWebLogtoDbAsync(string fileName, string logType, string ip, string execTime, string app, string responseTime, string responseCode, string filter)
        {
            try
            {
                bool filtered = false;
                int i = 0;
                List<Weblog> weblogList = new List<Weblog>();

                //대용량 파일 처리방법
                using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var bs = new BufferedStream(fs))
                using (var sr = new StreamReader(bs))
                {
                    string? line;
                    // A line containing any of these substrings anywhere is skipped without
                    // validation. That covers "#", the text " 408 ", OPTIONS and static file
                    // endings such as .css or .png. The check is case-sensitive.
                    string[] filterList = new string[] { "#", " 408 ", "OPTIONS", ".html", ".htm", ".js", ".css", ".ico", ".gif", ".jpg", ".png" };

                    // The file is read line by line, but every kept record stays in weblogList
                    // until the end, so memory grows with the number of kept lines.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!filterList.Any(s => line.Contains(s)))
                        {
                            // Split uses a single space, so two spaces in a row produce an empty
                            // token and shift every later column position by one.
                            string[] colArr = line.Split(" ");

                            if ((int.Parse(execTime) > colArr.Length || int.Parse(app) > colArr.Length) && int.Parse(responseTime) > colArr.Length)
                            {
                                throw new BizException("지정된 컬럼 인덱스는 로그파일 컬럼개수를 초과합니다. 로그 파일을 확인하시기 바랍니다.");
                            };

                            // The IP token loses its first character before it is stored.
                            string ipaddr = colArr[int.Parse(ip) - 1].Substring(1, colArr[int.Parse(ip) - 1].Length - 1);
                            string createddate = string.Empty;
                            // Substring(0, Length) returns the whole token, so resCode is the
                            // response code column unchanged.
                            string resCode = colArr[int.Parse(responseCode) - 1].Substring(0, colArr[int.Parse(responseCode) - 1].Length);
                            string application = string.Empty;

                            if (logType == "Apache")
                            {
                                application = colArr[int.Parse(app) - 1].Substring(0, colArr[int.Parse(app) - 1].Length);
                                // The Apache time token is expected as [DD/Mon/YYYY:HH:MM:SS.
                                // Splitting on ':' keeps [DD/Mon/YYYY, and splitting that on '/'
                                // yields the bracketed day, the month name and the year.
                                string[] execDateArr = colArr[int.Parse(execTime) - 1].Split(':')[0].Split("/");
                                // execdate becomes YYYY-<GetMonth result>-DD, with the leading
                                // bracket removed from the day.
                                string execdate = execDateArr[2] + "-" + FileMgmt.GetMonth(execDateArr[1]) + "-" + execDateArr[0].Substring(1, execDateArr[0].Length - 1);
                                // Index 13 is just past the 13-character prefix [DD/Mon/YYYY:, so
                                // the rest of the token, starting at the hour, becomes the time.
                                string exectime = colArr[int.Parse(execTime) - 1].Substring(13, colArr[int.Parse(execTime) - 1].Length - 13);

                                createddate = execdate + " " + exectime;
                            }
                            else
                            {
                                // Outside Apache mode, the token after the app column is treated
                                // as a query string. If that token is "-", only the path is kept;
                                // otherwise path?token is built, so "/api/x" followed by "id=3"
                                // gives "/api/x?id=3". A line with fewer than app + 1 tokens
                                // throws IndexOutOfRangeException, which ends the import.
                                application = (colArr[int.Parse(app)] == "-" ? colArr[int.Parse(app) - 1].Substring(0, colArr[int.Parse(app) - 1].Length) : colArr[int.Parse(app) - 1].Substring(0, colArr[int.Parse(app) - 1].Length) + "?" + colArr[int.Parse(app)].Substring(0, colArr[int.Parse(app)].Length));

                                // Date and time are the two tokens ending at the execTime
                                // position. With execTime 2, tokens 1 and 2 are joined by a space.
                                createddate = colArr[int.Parse(execTime) - 2] + " " + colArr[int.Parse(execTime) - 1];
                            }

                            string resTime = responseTime;
                            // A responseTime of 0 selects no column, so the stored response time
                            // is the literal text passed in, "0".
                            if (int.Parse(responseTime) > 0)
                            {
                                resTime = colArr[int.Parse(responseTime) - 1];
                            }

                            // An IP without '.' or ':', or a date without '-', throws
                            // BizException, which is logged and rethrown. One malformed line
                            // therefore stops the whole file, and nothing from it is stored.
                            if (!ipaddr.Contains(".") && !ipaddr.Contains(":"))
                            {
                                throw new BizException("IP주소 컬럼은 '.' 또는 ':'을 포함하고 있어햐 합니다. 로그 파일을 확인하시기 바랍니다.");
                            }

                            if (!createddate.Contains("-"))
                            {
                                throw new BizException("생성일자 컬럼은 'YYYY-MM-DD 또는 YYYY/MM-DD'형태로 되어야 합니다. 로그 파일을 확인하시기 바랍니다.");
                            }

                            // Applications containing any comma-separated filter entry are
                            // dropped, and filtered is reset for each line. An empty entry, as in
                            // "a,,b", drops every application, because every string contains the
                            // empty string.
                            if (!string.IsNullOrEmpty(filter))
                            {
                                string[] fllterList = filter.ToString().Split(",");

                                filtered = false;
                                foreach (string item in fllterList)
                                {
                                    if (application.Contains(item))
                                    {
                                        filtered = true;
                                        break;
                                    }
                                }
                                if (!filtered)
                                {
                                    Weblog weblog = new Weblog();
                                    weblog.IpAddr = ipaddr;
                                    weblog.Application = application;
                                    weblog.CreatedDate = createddate;
                                    weblog.ResponseTime = resTime;
                                    weblog.ResponseCode = resCode;
                                    weblogList.Add(weblog);
                                }
                            }
                            else
                            {
                                Weblog weblog = new Weblog();
                                weblog.IpAddr = ipaddr;
                                weblog.Application = application;
                                weblog.CreatedDate = createddate;
                                weblog.ResponseTime = resTime;
                                weblog.ResponseCode = resCode;
                                weblogList.Add(weblog);
                            }
                            i++;
                        }
                    }
                }
                //If log file has data then import to DB
                if (weblogList.Count > 0)
                {
                    // The database is written only after the whole file has been parsed without
                    // error. An empty result writes nothing.
                    await ImportDBAsync(weblogList, fileName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateWebLogtoDbAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return true;
        }

        /// <summary>
        /// Writes the parsed records to APIRUN_PERF_DATA as multi-row INSERT IGNORE statements of
        /// up to 1000 rows each. Each record becomes one row with sourcetype 'LOG', cnt 1, the
        /// response time as avgtime and the escaped file name as comment. The batches share no
        /// transaction, so batches sent before a failure remain stored.
        /// </summary>
        private async Task<bool> ImportDBAsync(List<Weblog> weblogList, string logfile)
        {
            _logger.LogInformation("ImportDB : Started");

            logfile = Esc(logfile);

            int totalRows = weblogList.Count;

            try
            {
                int seq = 1;
                // The integer division truncates before the conversion: 2500 records give a
                // quotient of 2, so the loop runs for i = 0, 1 and 2.
                var quotient = Math.Truncate(Convert.ToDouble(weblogList.Count / 1000));

                StringBuilder sbStatement = new StringBuilder();

                for (int i = 0; i <= quotient; i++)
                {
                    // Stops the extra pass when the count is an exact multiple of 1000. With 2000
                    // records, i = 2 would start at index 2000, so the loop breaks.
                    if (1000 * i >= weblogList.Count) break;

                    sbStatement.Clear();

                    // INSERT IGNORE makes MySQL skip rows that would duplicate a unique key
                    // instead of failing the whole batch.
                    sbStatement.Append($"INSERT IGNORE INTO APIRUN_PERF_DATA(sourcetype, ipaddr, svcid, execdate, cnt, avgtime, responsecode, comment, CREATED_DATE)");
                    sbStatement.Append($" VALUES ");

                    // The last pass runs to the end of the list and earlier passes to the next
                    // multiple of 1000. With 2500 records the ranges are 0-999, 1000-1999 and
                    // 2000-2499.
                    var maxCount = i == quotient ? weblogList.Count : 1000 * (i + 1);

                    for (int j = 1000 * i; j < maxCount; j++)
                    {
                        // Each value tuple ends with a comma. CREATED_DATE is read from the local
                        // clock separately for each row.
                        sbStatement.Append($" ('LOG','{Esc(weblogList[j].IpAddr)}','{Esc(weblogList[j].Application)}','{Esc(weblogList[j].CreatedDate)}',1,'{Esc(weblogList[j].ResponseTime)}','{Esc(weblogList[j].ResponseCode)}','{logfile}', '{string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now)}'),");

                        seq = j;
                    }
                    // OpenConnection is called before every batch, while CloseConnection runs
                    // once, in finally.
                    await _dbContext.OpenConnection();

                    using var command = _dbContext.Connection.CreateCommand();

                    // TrimEnd removes the comma left by the last tuple so the VALUES list is valid
                    // SQL.
                    command.CommandText = sbStatement.ToString().TrimEnd(',');

                    await command.ExecuteNonQueryAsync();
                }
                _logger.LogInformation($"MySQL DB에 데이터({totalRows})건이 저장되었습니다.");
                _logger.LogInformation("ImportDB : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"ImportDB Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                _logger.LogInformation("ImportDB : Failed");
                throw;
            }
            finally
            {
                await _dbContext.CloseConnection();
            }

            return true;
        }


        /// <summary>
        /// Copies a data reader's schema and rows into a new DataTable. Columns come from
        /// GetSchemaTable with their uniqueness, nullability and read-only flags, and then every
        /// remaining row is read. The reader is read to the end but not closed here, so the caller
        /// still owns it.
        /// </summary>
        public DataTable GetTable(MySqlDataReader reader)
        {
            DataTable schemaTable = reader.GetSchemaTable();
            DataTable datatable = new DataTable();
            DataColumn column; DataRow row;
            ArrayList columnarry = new ArrayList();
            try
            {
                for (int i = 0; i < schemaTable.Rows.Count; i++)
                {
                    column = new DataColumn();
                    // Only the first column with a given name becomes a DataTable column. The name
                    // list built here drives the row copy below.
                    if (!datatable.Columns.Contains(schemaTable.Rows[i]["ColumnName"].ToString()))
                    {
                        column.ColumnName = schemaTable.Rows[i]["ColumnName"].ToString();
                        column.Unique = Convert.ToBoolean(schemaTable.Rows[i]["IsUnique"]);
                        column.AllowDBNull = Convert.ToBoolean(schemaTable.Rows[i]["AllowDBNull"]);
                        column.ReadOnly = Convert.ToBoolean(schemaTable.Rows[i]["IsReadOnly"]);
                        columnarry.Add(column.ColumnName);
                        datatable.Columns.Add(column);
                    }
                }
                // Each value is copied by column name from the current reader row, DBNull
                // included.
                while (reader.Read())
                {
                    row = datatable.NewRow();
                    for (int i = 0; i < columnarry.Count; i++)
                    {
                        row[((string)columnarry[i])] = reader[(string)columnarry[i]];
                    }
                    datatable.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {

                _logger.LogError($"GetTable Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return datatable;
        }

        /// <summary>
        /// Returns the date, taken as the first 10 characters of execdate, with the most log hits
        /// in APIRUN_PERF_DATA, or an empty string when there is no log data. Each searchFilter
        /// entry excludes services whose path before '?' ends with a dot followed by that entry, so
        /// "css,js" drops "/a/b.css" and "/c.js".
        /// </summary>
        public async Task<string> GetPeakDayAsync(string searchFilter)
        {
            _logger.LogInformation($"GetPeakDayAsync : Started");

            string peakDay = string.Empty;

            try
            {
                string statement = $"SELECT SUBSTR(execdate,1,10) As peakday, sum(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype = 'LOG'";

                if (!string.IsNullOrEmpty(searchFilter))
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) not LIKE '%." + Esc(item) + "'";
                    }
                }

                // Groups by that date and keeps only the busiest one.
                statement += " GROUP BY SUBSTR(execdate,1,10) ORDER BY SUM(cnt) DESC LIMIT 1";

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    peakDay = dt.Rows[0]["peakday"].ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetPeakDayAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return peakDay;
        }

        /// <summary>
        /// Builds one page of per-service statistics for the peak hour of peakDay, followed by a
        /// "합계" summary row. If peakHour is not given it is looked up; if peakMin is given it is
        /// appended to form an HH:MM prefix. Every query then matches execdate against "peakDay
        /// peakHour%". Rates are percentages of GetTotalRequest's count for the same day, time and
        /// filter.
        /// </summary>
        async Task<List<WeblogSummary>> ITestRepository.GetWebLogSummaryAsync(string searchFilter, string detail, PaginationFilter validFilter, string peakDay, string peakHour, string peakMin)
        {
            _logger.LogInformation($"GetWebLogSummaryAsync : Started");

            List<WeblogSummary> modelList = new List<WeblogSummary>();

            int limit = validFilter.PageSize;
            // Page numbers start at 1, so page 3 with a page size of 20 gives offset 40.
            int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;

            double accumulatedRate = 0;

            // TPS divides the hit count by the seconds covered: 3600 for a whole hour and 60 when
            // a minute is given. For example, 7200 hits in an hour is 2 TPS.
            int timeBased = string.IsNullOrEmpty(peakMin) ? 3600 : 60;

            string statement = string.Empty;

            try
            {
                // Peak Hour가 없으면 조회
                if (string.IsNullOrEmpty(peakHour))
                {
                    // To find the peak hour, execdate is grouped by its first 14 characters (date,
                    // space, hour and colon). The hour is taken from characters 12-13 of the
                    // busiest group.
                    statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype = 'LOG'" +
                                $" AND execdate like '{Esc(peakDay)}%'";

                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        foreach (string item in searchFilter.Split(','))
                        {
                            statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%.{Esc(item)}'";
                        }
                    }

                    statement += $" GROUP BY SUBSTR(execdate,1,14) ORDER BY SUM(cnt) DESC LIMIT 1";

                    _logger.LogInformation($"GetWebLogSummaryAsync Peak Hour statement : {statement}");

                    using var dt = await _dbContext.Dt(statement);

                    if (dt.Rows.Count == 0)
                    {
                        // If peakDay has no log data, the result is an empty list with no summary
                        // row.
                        return modelList;
                    }
                    else
                    {
                        peakHour = dt.Rows[0]["hour"].ToString();
                    }
                }
                else if (!string.IsNullOrEmpty(peakHour) && !string.IsNullOrEmpty(peakMin))
                {
                    // With a minute, the LIKE prefix becomes "peakDay HH:MM" and narrows every
                    // query below to that minute.
                    peakHour = peakHour + ":" + peakMin;
                }

                int totalRequest = await GetTotalRequest(peakDay, peakHour, searchFilter);

                statement = $"SELECT R1.*  FROM( ";

                // detail "N" groups by the path before '?', which merges query strings. Any other
                // value keeps the full svcid, including its query string.
                if (detail == "N")
                {
                    statement += $"SELECT SUBSTRING_INDEX(svcid, '?', 1) As svcid,";
                }
                else
                {
                    statement += $"SELECT svcid,";
                }

                // rate is each group's share of totalRequest in percent, so 250 hits out of 1000
                // gives 25.00.
                statement += $" SUM(cnt) As cnt, " +
                             $" ROUND(SUM(cnt)/{timeBased.ToString()},2) As tps, ROUND(SUM(cnt)/{totalRequest.ToString()}*100,2) As rate, ROUND(AVG(avgtime),0) As avgtime, " +
                             $" MAX(maxtime) As maxtime " +
                             $" FROM APIRUN_PERF_DATA " +
                             $" WHERE sourcetype = 'LOG' AND execdate like '{Esc(peakDay)} {Esc(peakHour)}%'";

                // The filter patterns differ by mode. In "N" mode the path must not end with
                // ".entry"; in "Y" mode the full svcid must not contain ".entry" anywhere.
                if (!string.IsNullOrEmpty(searchFilter) && detail == "N")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%.{Esc(item)}'";
                    }
                    statement += $" GROUP BY SUBSTRING_INDEX(svcid, '?', 1)";
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "Y")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND svcid not LIKE '%.{Esc(item)}%'";
                    }
                    statement += $" GROUP BY svcid";
                }

                else if (string.IsNullOrEmpty(searchFilter) && detail == "N")
                {
                    statement += $" GROUP BY SUBSTRING_INDEX(svcid, '?', 1)";
                }
                else if (string.IsNullOrEmpty(searchFilter) && detail == "Y")
                {
                    statement += $" GROUP BY svcid";
                }

                // Sorting happens inside the subquery, and paging is applied to the outer query.
                statement += $" ORDER BY cnt desc) R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                _logger.LogInformation($"GetWebLogSummaryAsync Peak Data statement : {statement}");

                using var dt1 = await _dbContext.Dt(statement);
                {
                    if (dt1.Rows.Count > 0)
                    {
                        int idx = 1;

                        foreach (DataRow row in dt1.Rows)
                        {
                            WeblogSummary model = new WeblogSummary();

                            // No counts from 1 on every page, so it gives a position within the
                            // page, not across pages.
                            model.No = idx.ToString();
                            model.PeakDay = peakDay;
                            model.PeakHour = peakHour;
                            model.TestCase = row["svcid"].ToString();
                            model.Count = row["cnt"].ToString();
                            model.Rate = row["rate"].ToString();
                            // The running total starts at 0 on each call, so on page 2 it adds up
                            // only the rates of page 2's rows.
                            accumulatedRate += float.Parse(row["rate"].ToString());
                            model.AccmulatedRate = accumulatedRate.ToString("F2");
                            model.AvgTime = row["avgtime"].ToString();
                            model.MaxTime = row["maxtime"].ToString();

                            modelList.Add(model);

                            idx++;
                        }
                    }
                }

                // The summary row covers every matching row of the hour, not just this page, using
                // the same filters. IFNULL turns an empty match into 0 for rate, avgtime and
                // maxtime. Its rate is also added to the running total, after the page rows.
                statement = $"SELECT '합계' As svcid, " +
                            $" SUM(cnt) As cnt, IFNULL(ROUND(SUM(cnt)/{totalRequest.ToString()}*100,2),0) As rate, IFNULL(ROUND(AVG(avgtime),0),0) As avgtime, " +
                            $" IFNULL(MAX(maxtime),0) As maxtime " +
                            $" FROM APIRUN_PERF_DATA " +
                            $" WHERE sourcetype = 'LOG' AND execdate like '{Esc(peakDay)} {Esc(peakHour)}%'";

                if (!string.IsNullOrEmpty(searchFilter) && detail == "N")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) not LIKE '%.{Esc(item)}'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "Y")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND svcid not LIKE '%.{Esc(item)}%'";
                    }
                }

                _logger.LogInformation($"GetWebLogSummaryAsync Peak Data Summary statement : {statement}");

                using var dt2 = await _dbContext.Dt(statement);
                {
                    if (dt2.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt2.Rows)
                        {
                            WeblogSummary model = new WeblogSummary();

                            model.PeakDay = peakDay;
                            model.PeakHour = peakHour;
                            model.TestCase = row["svcid"].ToString();
                            model.Count = row["cnt"].ToString();
                            model.Rate = row["rate"].ToString();
                            accumulatedRate += float.Parse(row["rate"].ToString());
                            model.AccmulatedRate = accumulatedRate.ToString("F2");
                            model.AvgTime = row["avgtime"].ToString();
                            model.MaxTime = row["maxtime"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetWebLogSummaryAsync statement : {statement}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetWebLogSummaryAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Returns the top 10 services by hit count from APIRUN_PEAK_HOUR, with each one's share of
        /// the log total. TestCase holds the path and Cnt holds the rate, not the count.
        /// CreateTempTableAsync must already have created APIRUN_PEAK_HOUR. peakDay, peakHour and
        /// peakMin only affect the total used as the divisor.
        /// </summary>
        async Task<List<ApplicationRatio>> ITestRepository.GetChartWithRatioAsync(string searchFilter, string type, string peakDay, string peakHour, string peakMin)
        {
            _logger.LogInformation($"GetChartWithRatioAsync : Started");

            List<ApplicationRatio> modelList = new List<ApplicationRatio>();

            string statement = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(peakHour) && !string.IsNullOrEmpty(peakMin))
                {
                    peakHour = peakHour + ":" + peakMin;
                }

                int totalRequest = await GetTotalRequest(peakDay, peakHour, searchFilter);

                // The rows come from APIRUN_PEAK_HOUR, while the divisor is counted from
                // APIRUN_PERF_DATA by GetTotalRequest.
                statement = $"SELECT SUBSTRING_INDEX(svcid, '?', 1) As svcid, " +
                                   $"SUM(cnt) As count, " +
                                   $"ROUND(SUM(cnt) / {totalRequest.ToString()} * 100, 2) As rate " +
                                   $"FROM APIRUN_PEAK_HOUR WHERE 1=1";

                // type "제외" excludes paths that contain any entry; each condition is ANDed.
                if (!string.IsNullOrEmpty(searchFilter) && type == "제외")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}%'";
                    }
                    statement += $" GROUP BY SUBSTRING_INDEX(svcid, '?', 1)";
                }
                else if (!string.IsNullOrEmpty(searchFilter) && type == "포함")
                {
                    // type "포함" ANDs one LIKE per entry, so a path must contain every entry. For
                    // example, "api,user" keeps "/api/user" but not "/api/order".
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) LIKE '%{Esc(item)}%'";
                    }
                    statement += $" GROUP BY SUBSTRING_INDEX(svcid, '?', 1)";
                }
                else if (string.IsNullOrEmpty(searchFilter))
                {
                    statement += $" GROUP BY SUBSTRING_INDEX(svcid, '?', 1)";
                }
                statement += $" ORDER BY count DESC LIMIT 10";

                _logger.LogInformation($"GetChartWithRatioAsync Peak Hour Application Ratio statement : {statement}");

                using var dt2 = await _dbContext.Dt(statement);
                {
                    if (dt2.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt2.Rows)
                        {
                            ApplicationRatio model = new ApplicationRatio();
                            model.TestCase = row["svcid"].ToString();
                            model.Cnt = row["rate"].ToString();
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetChartWithRatioAsync ApplicationRate statement : {statement}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetChartWithRatioAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts log hits (the SUM of cnt) whose execdate starts with "peakDay peakHour",
        /// returning 0 when none match. This total is the divisor for the rate columns of the
        /// summary and ratio queries.
        /// </summary>
        private async Task<int> GetTotalRequest(string peakDay, string peakHour, string searchFilter)
        {
            int totalRequest = 0;

            try
            {
                string statement = $"SELECT IFNULL(SUM(cnt),0) As count" +
                                   $" FROM APIRUN_PERF_DATA " +
                                   $" WHERE sourcetype = 'LOG' AND execdate like '{Esc(peakDay)} {Esc(peakHour)}%'";

                if (!string.IsNullOrEmpty(searchFilter))
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        // This pattern is '%entry', without a dot, so "css" also excludes a path
                        // such as "/getcss".
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}'";
                    }
                }
                _logger.LogInformation($"GetTotalRequest statement : " + statement);

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    totalRequest = int.Parse(dt.Rows[0]["count"].ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetTotalRequest Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return totalRequest;
        }

        /// <summary>
        /// Returns hit counts per hour over the whole of peakDay from APIRUN_PERF_DATA, with the
        /// hour in TestCase and the count in Cnt. It returns an empty list when peakDay has no log
        /// data at all.
        /// </summary>
        async Task<List<ApplicationRatio>> ITestRepository.GetChartWithTphAsync(string searchFilter, string peakDay, string peakHour, string peakMin)
        {
            _logger.LogInformation($"GetChartWithTphAsync : Started");

            List<ApplicationRatio> modelList = new List<ApplicationRatio>();

            string statement = string.Empty;

            try
            {
                // Peak Hour 체크
                if (string.IsNullOrEmpty(peakHour))
                {
                    statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype = 'LOG'" +
                                $" AND execdate like '{Esc(peakDay)}%'";

                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        foreach (string item in searchFilter.Split(','))
                        {
                            statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}'";
                        }
                    }

                    statement += $" GROUP BY SUBSTR(execdate,1,14) ORDER BY SUM(cnt) DESC LIMIT 1";

                    _logger.LogInformation($"GetChartWithTphAsync Peak Hour statement : {statement}");

                    using var dt = await _dbContext.Dt(statement);

                    if (dt.Rows.Count == 0)
                    {
                        return modelList;
                    }
                    else
                    {
                        peakHour = dt.Rows[0]["hour"].ToString();
                    }
                }
                else if (!string.IsNullOrEmpty(peakHour) && !string.IsNullOrEmpty(peakMin))
                {
                    peakHour = peakHour + ":" + peakMin;
                }

                // Peak Hour 의 TPH
                statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype = 'LOG'" +
                            $" AND execdate like '{Esc(peakDay)}%'";

                if (!string.IsNullOrEmpty(searchFilter))
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}'";
                    }
                }

                // Groups the whole day by hour. Each hour with data gives one entry; hours without
                // hits are absent.
                statement += $" GROUP BY SUBSTR(execdate,1,14)";

                _logger.LogInformation($"GetChartWithTphAsync Peak Hour TPH : " + statement);

                using var dt3 = await _dbContext.Dt(statement);
                {
                    if (dt3.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt3.Rows)
                        {
                            ApplicationRatio model = new ApplicationRatio();
                            model.TestCase = row["hour"].ToString();
                            model.Cnt = row["count"].ToString();
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetChartWithTphAsync TPH statement : " + statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetChartWithTphAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Returns hit counts per minute from APIRUN_PEAK_HOUR, with "HH:MM" in TestCase and the
        /// count in Cnt, so CreateTempTableAsync must have created that table first. type selects
        /// exclusion ("제외") or inclusion ("포함") of the searchFilter entries. detail selects whether
        /// the match looks at the path before '?' or at the first queryParamDepth '&amp;'-separated
        /// parts of svcid.
        /// </summary>
        async Task<List<ApplicationRatio>> ITestRepository.GetChartWithTpmAsync(string searchFilter, string type, string detail, string queryParamDepth)
        {
            _logger.LogInformation($"GetChartWithTpmAsync : Started");

            List<ApplicationRatio> modelList = new List<ApplicationRatio>();

            string statement = string.Empty;

            try
            {
                statement = $"SELECT SUBSTR(execdate,12,5) As min, SUM(cnt) As count, " +
                            $"SUM(cnt) As label FROM APIRUN_PEAK_HOUR WHERE sourcetype = 'LOG'";

                _logger.LogInformation($"GetChartWithTpmAsync Peak Hour statement : {statement}");

                // Each entry first excludes paths ending with it, whatever type and detail are.
                // The mode-specific conditions below are ANDed on top.
                if (!string.IsNullOrEmpty(searchFilter))
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%" + Esc(item) + "'";
                    }
                }

                if (!string.IsNullOrEmpty(searchFilter) && detail == "N" && type == "제외") // 'uri query 제외' 값 체크
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}%'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "Y" && type == "제외")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        // SUBSTRING_INDEX with '&' keeps everything before the depth-th '&'. With
                        // depth 2, "/a?x=1&y=2&z=3" becomes "/a?x=1&y=2". The depth is passed as a
                        // quoted string.
                        statement += $" AND SUBSTRING_INDEX(svcid, '&', '{Esc(queryParamDepth)}') NOT LIKE '%{Esc(item)}%'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "N" && type == "포함") // 'uri query 포함' 값 체크
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) LIKE '%{Esc(item)}%'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "Y" && type == "포함")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '&', '{Esc(queryParamDepth)}') LIKE '%{Esc(item)}%'";
                    }
                }
                // The first 16 characters of execdate are the date plus HH:MM, which gives one row
                // per minute. min takes characters 12-16 of the same value.
                statement += $" GROUP BY SUBSTR(execdate,1,16)";

                _logger.LogInformation($"RetrieveChartWithTpmAsync TPM statement : " + statement);

                using var dt4 = await _dbContext.Dt(statement);
                {
                    if (dt4.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt4.Rows)
                        {
                            ApplicationRatio model = new ApplicationRatio();
                            model.TestCase = row["min"].ToString();
                            model.Cnt = row["count"].ToString();
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetChartWithTpmAsync TPM statement : " + statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetChartWithTpmAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts, for each 10-minute block of one system's peak hour, the IP addresses seen in
        /// both parts of the block. Each block's query uses a WITH clause over APIRUN_PERF_DATA
        /// filtered by day, hour, 'LOG' and systemName.
        /// </summary>
        async Task<List<ApplicationRatio>> ITestRepository.GetChartWithUserAsync(string systemName, string peakDay, string peakHour)
        {
            _logger.LogInformation($"GetChartWithUserAsync : Started");

            List<ApplicationRatio> modelList = new List<ApplicationRatio>();

            string statement = string.Empty;

            try
            {
                // i takes the values 0, 10, 20, 30, 40 and 50, so six queries run. For i = 10 the
                // bounds are minutes 10, 15 and 19; for i = 0 the padding gives 00, 05 and 09.
                for (int i = 0; i <= 50; i += 10)
                {
                    string minute = i < 10 ? $"0{i}" : $"{i}";
                    string minute1 = i < 10 ? $"0{i + 5}" : $"{i + 5}";
                    string minute2 = i < 10 ? $"0{i + 9}" : $"{i + 9}";

                    // A and B each hold the distinct IPs of one part of the block, and joining
                    // them on ipaddr keeps only IPs present in both. The label is "peakHour:mm" at
                    // the start of the block.
                    statement = $"WITH APIRUN_PEAK_HOUR1 AS ( SELECT ipaddr, execdate FROM APIRUN_PERF_DATA " +
                                $" WHERE execdate LIKE '{Esc(peakDay)} {Esc(peakHour)}%'" +
                                $" AND sourcetype = 'LOG' AND systemName = '{Esc(systemName)}')" +
                                $" SELECT '{Esc(peakHour)}:{minute}' AS min, count(A.ipaddr) AS user FROM" +
                                $" (SELECT ipaddr FROM APIRUN_PEAK_HOUR1" +
                                $" WHERE execdate BETWEEN '{Esc(peakDay)} {Esc(peakHour)}:{minute}%' AND '{Esc(peakDay)} {Esc(peakHour)}:{minute1}'" +
                                $" GROUP BY ipaddr) A, (SELECT ipaddr FROM APIRUN_PEAK_HOUR1" +
                                $" WHERE execdate BETWEEN '{Esc(peakDay)} {Esc(peakHour)}:{minute1}%' AND '{Esc(peakDay)} {Esc(peakHour)}:{minute2}'" +
                                $" GROUP BY ipaddr) B WHERE A.ipaddr = B.ipaddr";

                    _logger.LogInformation($"GetChartWithUserAsync TPM statement : {statement}");

                    using var dt1 = await _dbContext.Dt(statement);

                    if (dt1.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt1.Rows)
                        {
                            ApplicationRatio model = new ApplicationRatio();
                            model.TestCase = row["min"].ToString();
                            model.Cnt = row["user"].ToString();
                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation($"GetChartWithUserAsync TPM statement : " + statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetChartWithUserAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Returns each response code's share of APIRUN_PEAK_HOUR rows in percent, so it needs the
        /// table created by CreateTempTableAsync. Rows are counted, not cnt values.
        /// </summary>
        async Task<List<ApplicationRatio>> ITestRepository.GetChartWithResponseCodeAsync()
        {
            _logger.LogInformation($"GetChartWithResponseCodeAsync : Started");

            List<ApplicationRatio> modelList = new List<ApplicationRatio>();

            string statement = string.Empty;

            try
            {
                // The ratio is rounded to two decimals before it is multiplied by 100, so shares
                // move in whole-percent steps. For example, 1 row of 3 gives 0.33, stored as
                // 33.00.
                statement = $"SELECT responsecode, ROUND(COUNT(responsecode) / (SELECT COUNT(responsecode) FROM APIRUN_PEAK_HOUR) ,2) * 100 AS rate" +
                            $" FROM APIRUN_PEAK_HOUR" +
                            $" GROUP BY responsecode";

                _logger.LogInformation($"GetChartWithResponseCodeAsync TPM statement : " + statement);

                using var dt1 = await _dbContext.Dt(statement);

                if (dt1.Rows.Count > 0)
                {
                    foreach (DataRow row in dt1.Rows)
                    {
                        ApplicationRatio model = new ApplicationRatio();
                        model.TestCase = row["responsecode"].ToString();
                        model.Cnt = row["rate"].ToString();
                        modelList.Add(model);
                    }
                }
                _logger.LogInformation($"GetChartWithResponseCodeAsync TPM statement : " + statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetChartWithResponseCodeAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Returns the TEST_ID of the first test with this testcase, or "0" if there is none.
        /// ImportDBToTestAsync relies on "0" to choose between insert and update.
        /// </summary>
        public async Task<string> GetIdByTestCaseAsync(string testCase)
        {
            _logger.LogInformation($"GetIdByTestCaseAsync : Started");

            string testId = "0";

            try
            {
                string statement = $"SELECT TEST_ID  FROM APIRUN_TEST WHERE testcase = '{Esc(testCase)}'";

                _logger.LogInformation($"GetIdByTestCaseAsync statement : " + statement);

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    testId = dt.Rows[0]["TEST_ID"].ToString();
                }
                _logger.LogInformation($"GetIdByTestCaseAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetIdByTestCaseAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return testId;
        }

        /// <summary>
        /// Returns one page of tests matching the criteria, followed by a TOTAL row that sums or
        /// averages the numeric columns of that page. Each entry also carries its
        /// APIRUN_REST_BUILDER count from GetCountByTestIdAsync, which costs one query per row.
        /// </summary>
        public async Task<List<TestList>> GetAllAsync(PaginationFilter validFilter, TestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");

            List<TestList> modelList = new List<TestList>();

            try
            {
                int limit = validFilter.PageSize;
                int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;
                string statement = $"SELECT R1.*  FROM( " +
                                     $"SELECT A.TEST_ID,A.type,A.biztype,A.bizdetail,A.scnid,A.scnname,A.testcase,A.priority,A.usetype,A.SST_ONLY,A.automation,A.team,A.developer,A.comment,A.asiscnt,A.targetcnt,A.asisrate,A.targetrate,A.sstvuser,A.ssttargettps,A.ssttargetrt,A.sstpacingtime,A.ctvuser,A.cttargettps,A.cttargetrt,A.ctpacingtime, A.stvuser,A.sttargettps,A.sttargetrt,A.stpacingtime,A.etvuser,A.ettargettps,A.ettargetrt,A.etpacingtime " +
                                    $"FROM APIRUN_TEST A  WHERE 1=1";

                // A criterion that is empty or "All" adds no condition. GetCountAsync applies the
                // same four conditions, so its count matches this list for paging.
                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += $" AND A.type = '{Esc(searchCriteria.Type)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Automation) && searchCriteria.Automation != "All")
                    statement += $" AND A.automation = '{Esc(searchCriteria.Automation)}'";
                if (!string.IsNullOrEmpty(searchCriteria.UseType) && searchCriteria.UseType != "All")
                    statement += $" AND A.usetype = '{Esc(searchCriteria.UseType)}'";
                if (!string.IsNullOrEmpty(searchCriteria.SstOnly) && searchCriteria.SstOnly != "All")
                    statement += $" AND A.SST_ONLY = '{Esc(searchCriteria.SstOnly)}'";

                // Only word characters, whitespace, commas and periods are kept, so "A.type desc,
                // A.TEST_ID" passes unchanged while quotes and parentheses are removed. OrderBy
                // must still name at least one column after filtering for the statement to be
                // valid.
                string orderBy = Regex.Replace(searchCriteria.OrderBy ?? string.Empty, @"[^\w\s,.]", string.Empty);
                statement += $" ORDER BY {orderBy}) R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                _logger.LogInformation($"GetAllAsync statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    // DataTable.Compute aggregates only the rows of the current page, so the TOTAL
                    // row describes this page, not all matching tests.
                    var itemAsIsTransaction = dt.Compute("SUM(asiscnt)", string.Empty);
                    var itemTargetTransaction = dt.Compute("SUM(targetcnt)", string.Empty);
                    var itemAsIsRate = dt.Compute("SUM(asisrate)", string.Empty);
                    var itemTargetRate = dt.Compute("SUM(targetrate)", string.Empty);
                    var itemSstVuser = dt.Compute("SUM(sstvuser)", string.Empty);
                    var itemSstTargetTps = dt.Compute("SUM(ssttargettps)", string.Empty);
                    var itemSstTargetRt = dt.Compute("AVG(ssttargetrt)", string.Empty);
                    var itemSstPacingTime = dt.Compute("AVG(sstpacingtime)", string.Empty);
                    var itemCtVuser = dt.Compute("SUM(ctvuser)", string.Empty);
                    var itemCtTargetTps = dt.Compute("SUM(cttargettps)", string.Empty);
                    var itemCtTargetRt = dt.Compute("AVG(cttargetrt)", string.Empty);
                    var itemCtPacingTime = dt.Compute("AVG(ctpacingtime)", string.Empty);
                    var itemStVuser = dt.Compute("SUM(stvuser)", string.Empty);
                    var itemStTargetTps = dt.Compute("SUM(sttargettps)", string.Empty);
                    var itemStTargetRt = dt.Compute("AVG(sttargetrt)", string.Empty);
                    var itemStPacingTime = dt.Compute("AVG(stpacingtime)", string.Empty);
                    var itemEtVuser = dt.Compute("SUM(etvuser)", string.Empty);
                    var itemEtTargetTps = dt.Compute("SUM(ettargettps)", string.Empty);
                    var itemEtTargetRt = dt.Compute("AVG(ettargetrt)", string.Empty);
                    var itemEtPacingTime = dt.Compute("AVG(etpacingtime)", string.Empty);
                    // The TOTAL row's TEST_ID is the page's largest id plus one, for example 57
                    // when the highest id on the page is 56. GetCountByTestIdAsync is then queried
                    // for that id as well.
                    var no = dt.Compute("MAX(TEST_ID)", string.Empty);

                    //ADD #Total Row
                    dt.Rows.Add(Convert.ToInt32(no) + 1, "TOTAL", "", "", "", "", "", "", "", "", "",
                    "", "", "", itemAsIsTransaction, itemTargetTransaction, itemAsIsRate, itemTargetRate,
                    itemSstVuser, itemSstTargetTps, itemSstTargetRt, itemSstPacingTime,
                    itemCtVuser, itemCtTargetTps, itemCtTargetRt, itemCtPacingTime,
                    itemStVuser, itemStTargetTps, itemStTargetRt, itemStPacingTime,
                    itemEtVuser, itemEtTargetTps, itemEtTargetRt, itemEtPacingTime);

                    // dt.Rows.Add above fills the row by position, so its values must follow the
                    // SELECT column order: TEST_ID, thirteen text columns, then the twenty numeric
                    // columns. The TOTAL row is last in dt.Rows and therefore last in the result.
                    foreach (DataRow row in dt.Rows)
                    {
                        TestList model = new TestList();

                        model.Id = row["TEST_ID"].ToString();
                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.BizDetail = row["bizdetail"].ToString();
                        model.ScnId = row["scnid"].ToString();
                        model.ScnName = row["scnname"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Comment = row["comment"].ToString();
                        model.Priority = row["priority"].ToString();
                        model.Automation = row["automation"].ToString();
                        model.AsIsCnt = row["asiscnt"].ToString();
                        model.TargetCnt = row["targetcnt"].ToString();
                        model.TargetCnt = row["targetcnt"].ToString();
                        // These columns go through float.Parse, so an empty or NULL value in any
                        // row throws.
                        model.TargetRate = Math.Round(float.Parse(row["targetrate"].ToString()), 2).ToString();
                        model.SstTargetTps = Math.Round(float.Parse(row["ssttargettps"].ToString()), 2).ToString();
                        model.CtTargetTps = Math.Round(float.Parse(row["cttargettps"].ToString()), 2).ToString();
                        model.StTargetTps = Math.Round(float.Parse(row["sttargettps"].ToString()), 2).ToString();
                        model.EtTargetTps = Math.Round(float.Parse(row["ettargettps"].ToString()), 2).ToString();
                        model.RbCount = await GetCountByTestIdAsync(model.Id);

                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetAllAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            _logger.LogInformation("GetAllAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Counts the tests that match the same four criteria as GetAllAsync and returns the count
        /// as a string, for paging.
        /// </summary>
        public async Task<string> GetCountAsync(TestSearchCriteria searchCriteria)
        {
            _logger.LogInformation("CountAsync : Started");

            string count = string.Empty;

            try
            {
                string statement = $"SELECT IFNULL(COUNT(*),0) As count " +
                                   $"FROM APIRUN_TEST A WHERE 1= 1";

                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement += $" AND A.type = '{Esc(searchCriteria.Type)}'";
                if (!string.IsNullOrEmpty(searchCriteria.Automation) && searchCriteria.Automation != "All")
                    statement += $" AND A.automation = '{Esc(searchCriteria.Automation)}'";
                if (!string.IsNullOrEmpty(searchCriteria.UseType) && searchCriteria.UseType != "All")
                    statement += $" AND A.usetype = '{Esc(searchCriteria.UseType)}'";
                if (!string.IsNullOrEmpty(searchCriteria.SstOnly) && searchCriteria.SstOnly != "All")
                    statement += $" AND A.SST_ONLY = '{Esc(searchCriteria.SstOnly)}'";

                _logger.LogInformation($"CountAsync statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    count = dt.Rows[0]["count"].ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"CountAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return count;
        }

        /// <summary>
        /// Sums asiscnt over every test with usetype 'Y', or returns 0 when none match.
        /// </summary>
        public async Task<int> GetSumByType(string type)
        {
            _logger.LogInformation("GetSumByType : Started");

            int count = 0;

            try
            {
                string statement = $"SELECT IFNULL(SUM(asiscnt),0) As count " +
                                $" FROM APIRUN_TEST WHERE usetype = 'Y'";

                _logger.LogInformation($"GetSumByType statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    count = int.Parse(dt.Rows[0]["count"].ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetSumByType Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return count;
        }

        /// <summary>
        /// Lists one test's defects with tuntype 'Y', newest UPDATED_DATE first, joined with the
        /// test's type, biztype and testcase. The default defect row that AddAsync creates has
        /// tuntype 'N' and is not listed.
        /// </summary>
        public async Task<List<RelatedDefectList>> GetRelatedDefectListByIdAsync(string id)
        {
            _logger.LogInformation("GetRelatedTuningListByIdAsync : Started");

            List<RelatedDefectList> modelList = new List<RelatedDefectList>();

            await _dbContext.OpenConnection();

            try
            {
                string statement = $"SELECT " +
                    $"   B.DEFECT_ID As id" +
                    $",A.type As type" +
                    $",A.biztype As biztype" +
                    $",A.testcase As testcase" +
                    $",B.severity As severity" +
                    $",B.deftype As deftype" +
                    $",B.testtype As testtype" +
                    $",B.status As status" +
                    $",B.reviewer As reviewer" +
                    $",B.reviewdate As reviewdate " +
                    $",B.team As team" +
                    $",B.responsible As responsible" +
                    $",B.description As description" +
                    $",B.TEST_ID AS TEST_ID " +
                    $"FROM APIRUN_TEST A " +
                    $" INNER JOIN APIRUN_DEFECT B ON A.TEST_ID = B.TEST_ID " +
                    $" WHERE B.tuntype = 'Y' AND B.TEST_ID = '{Esc(id)}' ORDER BY  B.UPDATED_DATE DESC";

                _logger.LogInformation($"GetRelatedTuningListByIdAsync statement : {statement}");

                using var dt = await _dbContext.Dt(statement);

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        RelatedDefectList model = new RelatedDefectList();

                        model.Id = row["id"].ToString();
                        model.Type = row["type"].ToString();
                        model.BizType = row["biztype"].ToString();
                        model.TestCase = row["testcase"].ToString();
                        model.Severity = row["severity"].ToString();
                        model.DefectType = row["deftype"].ToString();
                        model.TestType = row["testtype"].ToString();
                        model.Status = row["status"].ToString();
                        model.Reviewer = row["reviewer"].ToString();
                        model.ReviewDate = row["reviewdate"].ToString();
                        model.Team = row["team"].ToString();
                        model.Responsible = row["responsible"].ToString();
                        model.Description = row["description"].ToString();
                        model.TestId = row["TEST_ID"].ToString();

                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetRelatedTuningListByIdAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            _logger.LogInformation("GetRelatedTuningListByIdAsync : Ended");

            return modelList;
        }

        /// <summary>
        /// Counts the distinct service paths (svcid before '?') logged in the peak hour or minute,
        /// which is used to page GetWebLogSummaryAsync. If peakHour is empty and no peak is found,
        /// peakHour stays empty and the pattern "peakDay %" covers the whole day.
        /// </summary>
        public async Task<int> GetWebLogSummaryCountAsync(string searchFilter, string detail, string peakDay, string peakHour, string peakMin)
        {
            _logger.LogInformation($"GetWebLogSummaryCountAsync : Started");

            int count = 0;

            string statement = string.Empty;

            try
            {
                // Peak Hour가 없으면 조회
                if (string.IsNullOrEmpty(peakHour))
                {
                    statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE sourcetype = 'LOG'" +
                                $" AND execdate like '{Esc(peakDay)}%'";

                    if (!string.IsNullOrEmpty(searchFilter))
                    {
                        foreach (string item in searchFilter.Split(','))
                        {
                            statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) not LIKE '%{Esc(item)}'";
                        }
                    }

                    statement += $" GROUP BY SUBSTR(execdate,1,14) ORDER BY SUM(cnt) DESC LIMIT 1";

                    _logger.LogInformation($"GetWebLogSummaryCountAsync Peak Hour statement : {statement}");

                    using var dt = await _dbContext.Dt(statement);
                    {
                        // With LIMIT 1 there is at most one row. When there is none, the loop
                        // leaves peakHour unchanged.
                        foreach (DataRow row in dt.Rows)
                        {
                            peakHour = row["hour"].ToString();
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(peakHour) && !string.IsNullOrEmpty(peakMin))
                {
                    peakHour = peakHour + ":" + peakMin;
                }

                // The count is of distinct paths before '?' in both detail modes.
                statement = $"SELECT COUNT(DISTINCT SUBSTRING_INDEX(svcid, '?', 1)) As count " +
                            $" FROM APIRUN_PERF_DATA " +
                            $" WHERE sourcetype = 'LOG' AND execdate like '{Esc(peakDay)} {Esc(peakHour)}%'";

                if (!string.IsNullOrEmpty(searchFilter) && detail == "N")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) not LIKE '%{Esc(item)}'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && detail == "Y")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND svcid not LIKE '%{Esc(item)}%'";
                    }
                }

                _logger.LogInformation($"GetWebLogSummaryCountAsync Peak Data statement : " + statement);

                using var dt1 = await _dbContext.Dt(statement);
                {
                    if (dt1.Rows.Count > 0)
                    {
                        count = int.Parse(dt1.Rows[0]["count"].ToString());
                    }
                }

                _logger.LogInformation($"GetWebLogSummaryCountAsync statement : " + statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetWebLogSummaryCountAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return count;
        }
        /// <summary>
        /// Counts the APIRUN_REST_BUILDER rows for the test and returns the number as a string.
        /// GetAllAsync calls this once per row.
        /// </summary>
        public async Task<string> GetCountByTestIdAsync(string testId)
        {
            _logger.LogInformation($"GetCountByTestIdAsync : Started");

            string count = String.Empty;

            string statement = string.Empty;

            try
            {
                statement = $"SELECT COUNT(REST_BUILDER_ID) " +
                            $" FROM APIRUN_REST_BUILDER " +
                            $" WHERE TEST_ID = '{Esc(testId)}'";

                _logger.LogInformation($"GetCountByTestIdAsync statement : " + statement);

                var ret = await _dbContext.Count(statement);
                {
                    count = ret.ToString();
                }

                _logger.LogInformation($"GetCountByTestIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetCountByTestIdAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                _logger.LogInformation($"GetCountByTestIdAsync : Failed");
                throw;
            }
            return count;
        }

        /// <summary>
        /// Counts the test's defects with tuntype 'Y' and returns the number as a string.
        /// </summary>
        public async Task<string> GetPerfTestDefectCountAsync(string id)
        {
            _logger.LogInformation($"GetPerfTestDefectCountAsync : Started");

            string ret = "0";

            try
            {
                string statement = $"SELECT COUNT(DEFECT_ID) FROM APIRUN_DEFECT WHERE TEST_ID = '" + Esc(id) + $"' AND tuntype = 'Y'";

                _logger.LogInformation($"GetPerfTestDefectCountAsync statement : " + statement);

                var defectCount = await _dbContext.Count(statement);
                ret = defectCount.ToString();

                _logger.LogInformation($"GetPerfTestDefectCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetPerfTestDefectCountAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Returns hit counts per hour of one day for one system from APIRUN_PERF_DATA. type "제외"
        /// excludes paths containing any searchFilter entry, and "포함" requires paths to contain
        /// every entry.
        /// </summary>
        public async Task<List<HourStatistics>> GetHourStatisticsAsync(string day, string systemName, string searchFilter, string type)
        {
            List<HourStatistics> modelList = new List<HourStatistics>();

            try
            {
                string statement = $"SELECT SUBSTR(execdate,12,2) As hour, SUM(cnt) As count FROM APIRUN_PERF_DATA WHERE execdate LIKE '{Esc(day)}%' AND sourcetype = 'LOG' AND systemName = '{Esc(systemName)}'";

                if (!string.IsNullOrEmpty(searchFilter) && type == "제외")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) NOT LIKE '%{Esc(item)}%'";
                    }
                }
                else if (!string.IsNullOrEmpty(searchFilter) && type == "포함")
                {
                    foreach (string item in searchFilter.Split(','))
                    {
                        statement += $" AND SUBSTRING_INDEX(svcid, '?', 1) LIKE '%{Esc(item)}%'";
                    }
                }
                // Grouping by the first 14 characters of execdate gives one row per hour that has
                // hits.
                statement += $" GROUP BY SUBSTR(execdate,1,14)";

                _logger.LogInformation($"GetHourStatisticsAsync statement : " + statement);

                using var dt = await _dbContext.Dt(statement);

                foreach (DataRow row in dt.Rows)
                {
                    HourStatistics model = new HourStatistics();
                    model.Hour = row["hour"].ToString();
                    model.Count = row["count"].ToString();
                    modelList.Add(model);
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error is logged but not rethrown, so a failing
                // query returns an empty or partly filled list.
                _logger.LogError($"GetHourStatisticsAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
            }
            return modelList;
        }

        /// <summary>
        /// Copies one hour of log rows for one system into a regular table named APIRUN_PEAK_HOUR,
        /// which the ratio, per-minute and response-code charts read. The table stays until
        /// DropTableAsync removes it, so creating it again needs a drop first. Errors are logged
        /// and not rethrown, so if the table already exists, the old copy stays in place and the
        /// caller is not told.
        /// </summary>
        public async Task CreateTempTableAsync(string systemName, string peakDay, string peakHour)
        {
            _logger.LogInformation($"CreateTempTableAsync : Started");

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                // CREATE TABLE ... SELECT is DDL, which MySQL commits implicitly, so the
                // surrounding transaction cannot undo it.
                command.CommandText = $"CREATE TABLE APIRUN_PEAK_HOUR " +
                                      $" SELECT * FROM APIRUN_PERF_DATA " +
                                      $" WHERE execdate like '{Esc(peakDay)} {Esc(peakHour)}%' AND sourcetype = 'LOG' AND systemName = '{Esc(systemName)}'";

                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation($"CreateTempTableAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"CreateTempTableAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                _logger.LogInformation($"CreateTempTableAsync : Failed");
                myTrans.Rollback();
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }

        /// <summary>
        /// Removes APIRUN_PEAK_HOUR. MySQL also commits DROP TABLE implicitly.
        /// </summary>
        public async Task DropTableAsync()
        {
            _logger.LogInformation($"DropTableAsync : Started");

            await _dbContext.OpenConnection();

            using var command = _dbContext.Connection.CreateCommand();
            using var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;

            try
            {
                command.CommandText = $"DROP TABLE APIRUN_PEAK_HOUR";

                await command.ExecuteNonQueryAsync();

                myTrans.Commit();

                _logger.LogInformation($"DropTableAsync : Ended");
            }
            catch (Exception ex)
            {
                // When the table does not exist, the error is logged and not rethrown, as in
                // CreateTempTableAsync.
                _logger.LogError($"DropTableAsync Error : {ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)}");
                _logger.LogInformation($"DropTableAsync : Failed");
                myTrans.Rollback();
            }
            finally
            {
                await _dbContext.CloseConnection();
            }
        }
    }
}
