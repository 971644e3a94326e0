/*
 * Stores and reads tuning records in MySQL, each linked either to a service test or to a scenario
 * test, together with file attachments kept as blobs under a tuning id. Almost every method
 * branches on the test type. The literal 서비스테스트 selects the service tables and the SERVICE_TEST_ID
 * column, and any other value selects the scenario tables and SCENARIO_TEST_ID. Reads go through
 * QueryAsync, which opens the connection held by _dbContext, fills a DataTable and closes it
 * again. Writes open that same connection themselves, run inside a MySqlTransaction and close it
 * in a finally block. SQL text is built by appending clauses: values are bound as parameters, and
 * only the checked sort clause, the page numbers and local timestamps are written into the text.
 */
using AutoMapper;
using MySql.Data.MySqlClient;
using Backend.Helpers.Filters;
using Backend.Helpers;
using Backend.Models.TuningDTO;
using System.Data;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Transactions;
using Backend.Models;
using Backend.Models.DashboardDTO;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.AspNetCore.Hosting;
using System.Text.RegularExpressions;

namespace Backend.Repositories
{
    /// <summary>
    /// Repository behind ITuningRepository. AddAsync, GetByIdAsync, SaveAsync and GetAllAsync are
    /// explicit interface implementations, so they can only be called through an ITuningRepository
    /// reference; the other methods are public on the class. Every method logs its SQL and, on
    /// failure, logs and rethrows, so callers still see the original exception.
    /// </summary>
    public class TuniningRepository : ITuningRepository
    {
        /// <summary>
        /// Logger that receives each method's Started/Ended markers, the SQL text before it runs,
        /// and error details before an exception is rethrown.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<SystemRepository> _logger;
        /// <summary>
        /// Holds the single connection that every method uses. Each call opens it at its start and
        /// closes it before returning, whether it reads through QueryAsync or writes inside its own
        /// transaction, so no call leaves it open.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Used only by GetBinaryFileAsync, which reads the current request's "projectName" item to
        /// choose the download folder; that method therefore needs a live HTTP request with that
        /// item set.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Used only for WebRootPath, the root under which GetBinaryFileAsync writes exported
        /// attachment files.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;

        /// <summary>
        /// All four dependencies come from the caller, normally dependency injection, and are
        /// stored as given without checks.
        /// </summary>
        public TuniningRepository(Microsoft.Extensions.Logging.ILogger<SystemRepository> logger, IMySqldbConnect dbContext, IWebHostEnvironment webHostEnvironment, IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Runs one SELECT with the given named parameters and returns every row in a new
        /// DataTable. The table is empty, not null, when nothing matches, and an empty dictionary
        /// is allowed when no filter applies. Callers dispose the returned table.
        /// </summary>
        private async Task<DataTable> QueryAsync(string statement, Dictionary<string, object> parameters)
        {
            DataTable dt = new DataTable();
            // Opened before the try block, so if opening fails the finally block does not run and
            // the exception reaches the caller directly.
            await _dbContext.OpenConnection();
            try
            {
                using (MySqlCommand command = _dbContext.Connection.CreateCommand())
                {
                    command.CommandText = statement;
                    // Keys must include the '@' prefix used in the SQL text, for example "@Id",
                    // because AddWithValue binds by that exact name.
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                    {
                        // Fill reads the whole result into memory in one call, so very large
                        // results are held entirely in the DataTable.
                        adapter.Fill(dt);
                    }
                }
            }
            finally
            {
                // Closing in finally releases the shared connection even when the query throws, so
                // the next call on this repository can open it again.
                await _dbContext.CloseConnection();
            }
            return dt;
        }

        /// <summary>
        /// Sort-order text is concatenated straight into SQL because ORDER BY cannot take bound
        /// parameters, so each comma-separated term is checked first. A term must be a column name,
        /// optionally qualified once by a table alias, optionally followed by ASC or DESC. For
        /// example, "C.status desc, id" passes, while "id; x" or "a.b.c" throws ArgumentException.
        /// </summary>
        private static string OrderByClause(string orderBy)
        {
            // A null value becomes an empty string. Splitting that yields one empty term, which
            // fails the pattern, so a missing sort order throws instead of producing "ORDER BY"
            // with nothing after it. A trailing comma fails the same way, because it leaves an
            // empty last term.
            foreach (string term in (orderBy ?? string.Empty).Split(','))
            {
                // The match is case-insensitive, so "asc" and "Desc" are accepted. Any amount of
                // whitespace may separate the column from the direction, and surrounding spaces
                // are ignored because each term is trimmed before matching.
                if (!Regex.IsMatch(term.Trim(), @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?(\s+(ASC|DESC))?$", RegexOptions.IgnoreCase))
                    throw new ArgumentException("Invalid sort order.", nameof(orderBy));
            }
            // Returns the caller's string unchanged, not the trimmed terms. Surrounding spaces
            // pass through into the SQL, where they do no harm.
            return orderBy;
        }

        /// <summary>
        /// Inserts one tuning row in a transaction and returns the largest TUNING_ID read right
        /// after the insert, which is used as the new row's id. String fields that are null are
        /// stored as empty strings, empty date fields are stored as SQL NULL, and an empty
        /// DetailType is stored as 'NA'.
        /// </summary>
        async Task<Int32> ITuningRepository.AddAsync(Tuning model)
        {
            _logger.LogInformation("AddAsync : Started");
            int maxId = 0;

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                // The transaction covers both the INSERT and the MAX(TUNING_ID) read. Any failure
                // in either step rolls the insert back, so no row is left behind without an id
                // having been returned.
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;
                    try
                    {

                        string statement = "INSERT INTO APIRUN_TUNING(tuntype,deftype, testtype, reviewer, reviewdate, description, team,updateType, plannedstartdate,plannedenddate,updatedate,responsible, closetype, closedate, status, detailType, comment, history, DEFECT_ANALYSIS,";
                        // Only the test-id column name changes with the test type. The value is
                        // always bound to @Test_Id, so the rest of the statement is identical for
                        // service and scenario tests.
                        if (model.TestType == "서비스테스트")
                        {
                            statement += "SERVICE_TEST_ID,";
                        }
                        else
                        {
                            statement += "SCENARIO_TEST_ID,";
                        }
                        // The VALUES list must stay in the same order as the column list above,
                        // which has 21 entries ending with CREATED_DATE. Adding or moving one
                        // column means adding or moving its value in the same position.
                        statement += "CREATED_DATE) VALUES(@TunType, @DefectType, @TestType, @Reviewer,";
                        command.Parameters.AddWithValue("@TunType", model.TunType ?? string.Empty);
                        command.Parameters.AddWithValue("@DefectType", model.DefectType ?? string.Empty);
                        command.Parameters.AddWithValue("@TestType", model.TestType ?? string.Empty);
                        command.Parameters.AddWithValue("@Reviewer", model.Reviewer ?? string.Empty);
                        // Each date either adds a parameter placeholder or writes the literal NULL
                        // into the text. Exactly one value is added in either case, which keeps
                        // the column and value counts equal. A date parameter is only created when
                        // there is a date to bind.
                        if (!string.IsNullOrEmpty(model.ReviewDate))
                        {
                            statement += " @ReviewDate,";
                            command.Parameters.AddWithValue("@ReviewDate", model.ReviewDate);
                        }
                        else
                            statement += "NULL,";
                        statement += " @Description, @Team, @UpdateType,";
                        command.Parameters.AddWithValue("@Description", model.Description ?? string.Empty);
                        command.Parameters.AddWithValue("@Team", model.Team ?? string.Empty);
                        command.Parameters.AddWithValue("@UpdateType", model.UpdateType ?? string.Empty);
                        if (!string.IsNullOrEmpty(model.PlannedStartDate))
                        {
                            statement += " @PlannedStartDate,";
                            command.Parameters.AddWithValue("@PlannedStartDate", model.PlannedStartDate);
                        }
                        else
                            statement += "NULL,";
                        if (!string.IsNullOrEmpty(model.PlannedEndDate))
                        {
                            statement += " @PlannedEndDate,";
                            command.Parameters.AddWithValue("@PlannedEndDate", model.PlannedEndDate);
                        }
                        else
                            statement += "NULL,";
                        if (!string.IsNullOrEmpty(model.UpdateDate))
                        {
                            statement += " @UpdateDate,";
                            command.Parameters.AddWithValue("@UpdateDate", model.UpdateDate);
                        }
                        else
                            statement += "NULL,";
                        statement += " @Responsible, @CloseType,";
                        command.Parameters.AddWithValue("@Responsible", model.Responsible ?? string.Empty);
                        command.Parameters.AddWithValue("@CloseType", model.CloseType ?? string.Empty);
                        if (!string.IsNullOrEmpty(model.CloseDate))
                        {
                            statement += " @CloseDate,";
                            command.Parameters.AddWithValue("@CloseDate", model.CloseDate);
                        }
                        else
                            statement += "NULL,";
                        statement += " @Status,";
                        command.Parameters.AddWithValue("@Status", model.Status ?? string.Empty);
                        // An empty DetailType is stored as the literal 'NA' rather than NULL or an
                        // empty string. SaveAsync applies the same rule, so the value looks the
                        // same after an insert and after an update.
                        if (!string.IsNullOrEmpty(model.DetailType))
                        {
                            statement += " @DetailType,";
                            command.Parameters.AddWithValue("@DetailType", model.DetailType);
                        }
                        else
                            statement += "'NA',";
                        // The creation time is the application server's local clock, formatted as
                        // yyyy-MM-dd HH:mm:ss and written into the SQL text, not the database's
                        // clock.
                        statement += " @Comment, @History, @Defect_Analysis, @Test_Id,'" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        command.Parameters.AddWithValue("@Comment", model.Comment ?? string.Empty);
                        command.Parameters.AddWithValue("@History", model.History ?? string.Empty);
                        command.Parameters.AddWithValue("@Defect_Analysis", model.Defect_Analysis ?? string.Empty);
                        // Test_Id is bound without a null fallback, unlike the string fields above
                        // it.
                        command.Parameters.AddWithValue("@Test_Id", model.Test_Id);
                        _logger.LogInformation("CreateTuningInfo  statement1 : " + statement);

                        command.CommandText = statement;

                        // The INSERT runs first so that the following MAX query, on the same
                        // command and transaction, can see the new row.
                        await command.ExecuteNonQueryAsync();

                        // The command is reused by replacing only its text. The parameters from
                        // the INSERT stay attached but are not referenced by this query.
                        command.CommandText = "SELECT MAX(TUNING_ID) As id FROM APIRUN_TUNING";
                        _logger.LogInformation("CreateTuningInfo statement : " + command.CommandText);
                        using (MySqlDataReader mdr1 = command.ExecuteReader())
                        {
                            // MAX returns exactly one row, so the loop runs once. If the value
                            // were NULL, Convert.ToInt32 of an empty string would throw and the
                            // catch block would roll back.
                            while (mdr1.Read())
                            {
                                maxId = Convert.ToInt32(mdr1["id"].ToString());
                            }
                            mdr1.Close();
                        }

                        // Commit only happens after the id has been read. If the read fails, the
                        // insert is rolled back too.
                        myTrans.Commit();
                        _logger.LogInformation("AddAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        // Because ?? binds more loosely than +, an inner exception logs only the
                        // inner message. Otherwise the outer message is logged followed by the
                        // stack trace. The same pattern appears in most catch blocks below.
                        _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }

            }
            return maxId;
        }

        /// <summary>
        /// Loads one tuning by TUNING_ID into an EditTuning. The query depends on the test type
        /// (service or scenario tables) and on openType. "open" fills both the test fields and
        /// every tuning field. "add" fills only the test fields, sets TunType to "Y" and copies the
        /// testType argument. Any other openType runs no query and returns a new, unfilled
        /// EditTuning.
        /// </summary>
        async Task<EditTuning> ITuningRepository.GetByIdAsync(string id, string testType, string openType)
        {
            _logger.LogInformation("GetByIdAsync : Started");
            EditTuning model = new EditTuning();
            string statement = string.Empty;

            try
            {
                // Service tests join APIRUN_SERVICE to APIRUN_SERVICE_TEST to APIRUN_TUNING. Every
                // other test type joins APIRUN_SCENARIO_TEST directly to APIRUN_TUNING. Because
                // both joins are inner joins, a tuning whose test row is missing is not found at
                // all.
                if (testType == "서비스테스트")
                {
                    // In this branch testtype comes from the tuning row (C). In the scenario
                    // "open" branch below it comes from the scenario test row, so the two branches
                    // do not read it from the same table.
                    if (openType == "open")
                    {
                        statement = "SELECT B.SERVICE_TEST_ID  As test_id, A.type As type, A.biztype As biztype, A.bizdetail As bizdetail, A.scnid As scnid, A.scnname As scnname, A.svcid As svcid, A.svcname As svcname, C.testtype As testtype, B.cycle As cycle, B.execdate As execdate, B.status As teststatus, B.testresult As testresult, C.severity As severity, C.tuntype As tuntype, C.deftype As deftype, C.reviewer As reviewer, C.description As description, C.reviewdate As reviewdate, C.team As team, C.responsible As responsible, C.plannedstartdate As plannedstartdate, C.plannedenddate As plannedenddate, C.updatetype As updatetype, C.updatedate As updatedate, C.closetype As closetype, C.closedate As closedate, C.status As status, C.detailtype As detailtype, C.comment As comment, C.history As history, C.TUNING_NO As TUNING_NO, C.DEFECT_ANALYSIS As analysis, C.JIRA_KEY As JIRA_KEY, C.TUNING_ID As id FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID WHERE C.TUNING_ID = @Id";
                        _logger.LogInformation("GetByIdAsync statement1 : " + statement);
                        // The id is bound as a parameter. A value that matches no row leaves the
                        // table empty, and the method returns an EditTuning with its initial
                        // property values.
                        using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                // TUNING_ID selects at most one tuning, but the loop would let the
                                // last row overwrite the earlier ones if the joins ever returned
                                // several.
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizdetail"].ToString();
                                    // "scnId" differs in case from the alias scnid. DataRow falls
                                    // back to a case-insensitive column lookup, so it still finds
                                    // the column.
                                    model.ScnId = row["scnId"].ToString();
                                    model.ScnName = row["scnname"].ToString();
                                    model.TestCase = row["svcid"].ToString();
                                    model.Tc_Description = row["svcname"].ToString();
                                    model.TestType = row["testtype"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    // In the service-test branches the stored test result is
                                    // passed through Util.DecodeMessageFromBase64. The scenario
                                    // branches copy testresult as stored.
                                    model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                                    model.TunType = row["tuntype"].ToString();
                                    model.DefectType = row["deftype"].ToString();
                                    model.Severity = row["severity"].ToString();
                                    model.Reviewer = row["reviewer"].ToString();
                                    model.Description = row["description"].ToString();
                                    model.ReviewDate = row["reviewdate"].ToString();
                                    model.Team = row["team"].ToString();
                                    model.Responsible = row["responsible"].ToString();
                                    model.PlannedStartDate = row["plannedstartdate"].ToString();
                                    model.PlannedEndDate = row["plannedenddate"].ToString();
                                    model.UpdateType = row["updatetype"].ToString();
                                    model.UpdateDate = row["updatedate"].ToString();
                                    model.CloseType = row["closetype"].ToString();
                                    model.CloseDate = row["closedate"].ToString();
                                    model.Status = row["status"].ToString();
                                    model.DetailType = row["detailtype"].ToString();
                                    model.Comment = row["comment"].ToString();
                                    model.History = row["history"].ToString();
                                    model.Defect_Analysis = row["analysis"].ToString();
                                    model.Test_Id = row["test_id"].ToString();
                                    model.Jira_Key = row["JIRA_KEY"].ToString();
                                }
                            }
                        }
                    }
                    else if (openType == "add")
                    {
                        // The "add" query selects no tuning columns except TUNING_ID, so
                        // DefectType, Reviewer, dates and the other tuning fields keep their
                        // initial values for the form to fill in.
                        statement = "SELECT B.SERVICE_TEST_ID  As test_id, A.type As type, A.biztype As biztype, A.bizdetail As bizdetail, A.scnid As scnid, A.scnname As scnname, A.svcid As svcid, A.svcname As svcname, B.execdate As execdate, C.testtype As testtype, B.cycle As cycle, B.status As teststatus, B.testresult As testresult, C.TUNING_ID As id FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID WHERE C.TUNING_ID = @Id";
                        _logger.LogInformation("GetByIdAsync statement1 : " + statement);
                        using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizdetail"].ToString();
                                    model.ScnId = row["scnid"].ToString();
                                    model.ScnName = row["scnname"].ToString();
                                    model.TestCase = row["svcid"].ToString();
                                    model.Tc_Description = row["svcname"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                                    model.Test_Id = row["test_id"].ToString();
                                    // TunType and TestType are set here rather than read from the
                                    // row. TunType becomes "Y", which is the value that
                                    // GetAllAsync, GetCountAsync and GetExistingTuningIdAsync
                                    // filter on.
                                    model.TunType = "Y";
                                    model.TestType = testType;
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Scenario rows also carry testscenario and ts_description, which the service
                    // tables do not, so only these two branches fill TestScenario and
                    // Ts_Description.
                    if (openType == "open")
                    {
                        statement = "SELECT B.SCENARIO_TEST_ID  As test_id, A.type As type, A.biztype As biztype, A.bizdetail As bizdetail, A.testscenario As testscenario, A.ts_description As ts_description, A.scnid As scnid, A.scnname As scnname, A.testcase As testcase, A.description As tc_description, A.testtype As testtype, A.cycle As cycle, A.execdate As execdate, A.status As teststatus, A.testresult As testresult, B.severity As severity, B.tuntype As tuntype, B.deftype As deftype, B.reviewer As reviewer, B.description As description, B.reviewdate As reviewdate, B.team As team, B.responsible As responsible, B.plannedstartdate As plannedstartdate, B.plannedenddate As plannedenddate, B.updatetype As updatetype, B.updatedate As updatedate, B.closetype As closetype, B.closedate As closedate, B.status As status, B.detailtype As detailtype, B.comment As comment, B.history As history, B.TUNING_NO As TUNING_NO, B.DEFECT_ANALYSIS As analysis, B.TUNING_ID As id, B.JIRA_KEY As JIRA_KEY FROM APIRUN_SCENARIO_TEST A INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE B.TUNING_ID = @Id";
                        _logger.LogInformation("GetByIdAsync statement1 : " + statement);
                        using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizdetail"].ToString();
                                    model.TestScenario = row["testscenario"].ToString();
                                    model.Ts_Description = row["ts_description"].ToString();
                                    model.ScnId = row["scnid"].ToString();
                                    model.ScnName = row["scnname"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.Tc_Description = row["tc_description"].ToString();
                                    model.TestType = row["testtype"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    // Unlike the service branch, the result is copied without
                                    // Base64 decoding.
                                    model.TestResult = row["testresult"].ToString();
                                    model.TunType = row["tuntype"].ToString();
                                    model.DefectType = row["deftype"].ToString();
                                    model.Severity = row["severity"].ToString();
                                    model.Reviewer = row["reviewer"].ToString();
                                    model.Description = row["description"].ToString();
                                    model.ReviewDate = row["reviewdate"].ToString();
                                    model.Team = row["team"].ToString();
                                    model.Responsible = row["responsible"].ToString();
                                    model.PlannedStartDate = row["plannedstartdate"].ToString();
                                    model.PlannedEndDate = row["plannedenddate"].ToString();
                                    model.UpdateType = row["updatetype"].ToString();
                                    model.UpdateDate = row["updatedate"].ToString();
                                    model.CloseType = row["closetype"].ToString();
                                    model.CloseDate = row["closedate"].ToString();
                                    model.Status = row["status"].ToString();
                                    model.DetailType = row["detailtype"].ToString();
                                    model.Comment = row["comment"].ToString();
                                    model.History = row["history"].ToString();
                                    model.Defect_Analysis = row["analysis"].ToString();
                                    model.Test_Id = row["test_id"].ToString();
                                    model.Jira_Key = row["JIRA_KEY"].ToString();
                                }
                            }
                        }
                    }
                    else if (openType == "add")
                    {
                        // Same shape as the service "add" query, except that the test-case fields
                        // come from testcase and description on the scenario test row instead of
                        // svcid and svcname.
                        statement = "SELECT B.SCENARIO_TEST_ID  As test_id, A.type As type, A.biztype As biztype, A.bizdetail As bizdetail, A.testscenario As testscenario, A.ts_description As ts_description, A.scnid As scnid, A.scnname As scnname, A.testcase As testcase, A.description As tc_description, A.testtype As testtype, A.cycle As cycle, A.execdate As execdate, A.status As teststatus, A.testresult As testresult, B.TUNING_ID As id FROM APIRUN_SCENARIO_TEST A INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE B.TUNING_ID = @Id";
                        _logger.LogInformation("GetByIdAsync statement1 : " + statement);
                        using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                        {

                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizdetail"].ToString();
                                    model.ScnId = row["scnId"].ToString();
                                    model.ScnName = row["scnname"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.Tc_Description = row["tc_description"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestResult = row["testresult"].ToString();
                                    model.Test_Id = row["test_id"].ToString();
                                    model.TunType = "Y";
                                    model.TestType = testType;
                                }
                            }
                        }
                    }
                }

                _logger.LogInformation("GetByIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            // Returned whether or not a row was found. Callers can check Id to tell an empty
            // result from a loaded one.
            return model;
        }

        /// <summary>
        /// Looks up the TUNING_ID of a row with tuntype 'N' for the given service or scenario test
        /// id. It returns an empty string when there is none, and the last id read when there are
        /// several. Its body matches GetNewTuningIdAsync.
        /// </summary>
        public async Task<string> GetNewTuningId(string id, string testType)
        {
            _logger.LogInformation("GetNewTuningId : Started");
            string tuning_Id = string.Empty;
            string statement = string.Empty;


            try
            {
                if (testType == "서비스테스트")
                {
                    // Only tuntype 'N' rows are matched here. Listings and counts elsewhere in
                    // this class select tuntype 'Y'.
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SERVICE_TEST_ID = @Id AND tuntype = 'N'";
                }
                else
                {
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SCENARIO_TEST_ID = @Id AND tuntype = 'N'";
                }
                _logger.LogInformation("GetNewTuningId statement : " + statement);
                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // With more than one matching row, the row the database returns last wins,
                        // and the query has no ORDER BY to fix that order.
                        foreach (DataRow row in dt.Rows)
                        {
                            tuning_Id = row["TUNING_ID"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetNewTuningId : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetNewTuningId Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return tuning_Id;

        }

        /// <summary>
        /// Updates one tuning row, selected by model.Id, inside a transaction and always returns
        /// true. A model.Id that matches no row updates nothing and still returns true, because the
        /// affected-row count is not read. The test link and CREATED_DATE are not changed.
        /// </summary>
        async Task<bool> ITuningRepository.SaveAsync(Tuning model)
        {
            _logger.LogInformation("SaveAsync : Started");

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;
                    // UPDATED_DATE is set from the application server's local clock and written
                    // into the SQL text. GetRelatedTuningListAsync sorts by this column.
                    string statement = "UPDATE APIRUN_TUNING SET tuntype = @TunType, severity = @Severity, deftype = @DefectType, testtype = @TestType, reviewer = @Reviewer, UPDATED_DATE = '" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'";
                    command.Parameters.AddWithValue("@TunType", model.TunType ?? string.Empty);
                    command.Parameters.AddWithValue("@Severity", model.Severity ?? string.Empty);
                    command.Parameters.AddWithValue("@DefectType", model.DefectType ?? string.Empty);
                    command.Parameters.AddWithValue("@TestType", model.TestType ?? string.Empty);
                    command.Parameters.AddWithValue("@Reviewer", model.Reviewer ?? string.Empty);
                    // Same date rule as AddAsync: an empty date clears the column to NULL instead
                    // of keeping the stored value, so the caller must send every date it wants to
                    // keep.
                    if (!string.IsNullOrEmpty(model.ReviewDate))
                    {
                        statement += ", reviewdate =  @ReviewDate";
                        command.Parameters.AddWithValue("@ReviewDate", model.ReviewDate);
                    }
                    else
                        statement += ", reviewdate = NULL";
                    statement += ", description = @Description, team = @Team, updatetype = @UpdateType";
                    command.Parameters.AddWithValue("@Description", model.Description ?? string.Empty);
                    command.Parameters.AddWithValue("@Team", model.Team ?? string.Empty);
                    command.Parameters.AddWithValue("@UpdateType", model.UpdateType ?? string.Empty);
                    if (!string.IsNullOrEmpty(model.PlannedStartDate))
                    {
                        statement += ", plannedstartdate =  @PlannedStartDate";
                        command.Parameters.AddWithValue("@PlannedStartDate", model.PlannedStartDate);
                    }
                    else
                        statement += ", plannedstartdate = NULL";
                    if (!string.IsNullOrEmpty(model.PlannedEndDate))
                    {
                        statement += ", plannedenddate =  @PlannedEndDate";
                        command.Parameters.AddWithValue("@PlannedEndDate", model.PlannedEndDate);
                    }
                    else
                        statement += ", plannedenddate = NULL";
                    if (!string.IsNullOrEmpty(model.UpdateDate))
                    {
                        statement += ", updatedate =  @UpdateDate";
                        command.Parameters.AddWithValue("@UpdateDate", model.UpdateDate);
                    }
                    else
                        statement += ", updatedate = NULL";
                    statement += ", responsible = @Responsible, closetype = @CloseType";
                    command.Parameters.AddWithValue("@Responsible", model.Responsible ?? string.Empty);
                    command.Parameters.AddWithValue("@CloseType", model.CloseType ?? string.Empty);
                    if (!string.IsNullOrEmpty(model.CloseDate))
                    {
                        statement += ", closedate =  @CloseDate";
                        command.Parameters.AddWithValue("@CloseDate", model.CloseDate);
                    }
                    else
                        statement += ", closedate = NULL";
                    statement += ",status = @Status";
                    command.Parameters.AddWithValue("@Status", model.Status ?? string.Empty);
                    // Empty DetailType is written as 'NA', which keeps updated rows consistent
                    // with inserted ones.
                    if (!string.IsNullOrEmpty(model.DetailType))
                    {
                        statement += ", detailType =  @DetailType";
                        command.Parameters.AddWithValue("@DetailType", model.DetailType);
                    }
                    else
                        statement += ", detailType = 'NA'";
                    // JiraKey is the only field that is skipped when empty. The existing JIRA_KEY
                    // is kept rather than cleared, unlike every other optional field in this
                    // statement.
                    if (!string.IsNullOrEmpty(model.JiraKey))
                    {
                        statement += ", JIRA_KEY =  @JiraKey";
                        command.Parameters.AddWithValue("@JiraKey", model.JiraKey);
                    }
                    // The WHERE clause is appended last so that each optional SET clause above can
                    // follow the previous one with a leading comma.
                    statement += ",comment = @Comment,history = @History,DEFECT_ANALYSIS = @Defect_Analysis WHERE TUNING_ID = @Id";
                    command.Parameters.AddWithValue("@Comment", model.Comment ?? string.Empty);
                    command.Parameters.AddWithValue("@History", model.History ?? string.Empty);
                    command.Parameters.AddWithValue("@Defect_Analysis", model.Defect_Analysis ?? string.Empty);
                    // Id is bound without a null fallback. A null Id would most likely match no
                    // row, in which case nothing is updated and the method still returns true.
                    command.Parameters.AddWithValue("@Id", model.Id);
                    command.CommandText = statement;
                    _logger.LogInformation("SaveAsync Statement : " + statement);


                    // The statement is built before the try block, so only execution and commit
                    // are covered by the rollback, logging and connection close below.
                    try
                    {
                        await command.ExecuteNonQueryAsync();
                        myTrans.Commit();
                        _logger.LogInformation("SaveAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns one page of tuning rows with tuntype 'Y'. The optional filters come from
        /// searchCriteria, the sort order comes from searchCriteria.OrderBy, and the page position
        /// comes from validFilter. The service branch reads the service tables, and any other test
        /// type reads the scenario tables. GetCountAsync builds matching filters for the total used
        /// alongside this page.
        /// </summary>
        async Task<List<TuningList>> ITuningRepository.GetAllAsync(PaginationFilter validFilter, DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");
            List<TuningList> modelList = new List<TuningList>();

            try
            {
                int limit = validFilter.PageSize;
                // Pages are numbered from 1. For PageNumber 3 and PageSize 10, limit is 10 and
                // offset is (3 - 1) * 10 = 20, so rows 21 to 30 are returned. PageNumber 0 would
                // give a negative offset.
                int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;

                string statement = string.Empty;
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                // The test type chooses the table set, and the same value later decides whether
                // ts_description is read from each row.
                if (searchCriteria.TestType == "서비스테스트")
                {
                    // overdued is DATEDIFF(today, the date part of plannedenddate). An end date
                    // three days before today gives 3, an end date two days ahead gives -2, and a
                    // NULL end date gives NULL, which maps to an empty string. LEFT(...,10) keeps
                    // the first ten characters of the dates, the yyyy-MM-dd part.
                    statement = "SELECT R1.* FROM(SELECT C.TUNING_ID As id,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.svcid As testcase,A.svcname As tc_description,C.severity As severity,C.testtype As testtype,B.cycle As cycle,C.deftype As deftype,C.status As status,C.reviewer As reviewer,LEFT(C.reviewdate,10) As reviewdate ,LEFT(C.plannedenddate,10) As plannedenddate ,DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(C.plannedenddate)), '%Y-%m-%d')) AS overdued,C.team As team,C.responsible As responsible,C.description As description,C.SERVICE_TEST_ID AS test_id FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID  WHERE C.tuntype = 'Y'";

                    // Id, BizType and TestCase are applied whenever they are non-empty. Most other
                    // filters also treat the value "All" as no filter, as in the checks below.
                    if (!string.IsNullOrEmpty(searchCriteria.Id))
                    {
                        statement += " AND C.TUNING_ID = @Id";
                        parameters.Add("@Id", searchCriteria.Id);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    {
                        statement += " AND A.type = @Type";
                        parameters.Add("@Type", searchCriteria.Type);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    {
                        // BizType is a substring match: "PAY" is bound as "%PAY%" and matches any
                        // biztype containing PAY. Any % or _ typed by the user acts as a wildcard
                        // too.
                        statement += " AND A.biztype like @BizType";
                        parameters.Add("@BizType", "%" + searchCriteria.BizType + "%");
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.TestCase))
                    {
                        statement += " AND A.svcid = @TestCase";
                        parameters.Add("@TestCase", searchCriteria.TestCase);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    {
                        statement += " AND C.deftype = @DefectType";
                        parameters.Add("@DefectType", searchCriteria.DefectType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    {
                        statement += " AND C.status = @Status";
                        parameters.Add("@Status", searchCriteria.Status);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    {
                        statement += " AND C.reviewer = @Reviewer";
                        parameters.Add("@Reviewer", searchCriteria.Reviewer);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    {
                        statement += " AND C.team = @Team";
                        parameters.Add("@Team", searchCriteria.Team);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    {
                        statement += " AND C.responsible = @Responsible";
                        parameters.Add("@Responsible", searchCriteria.Responsible);
                    }

                    // In this branch TestType is already the service-test literal, so this
                    // condition always applies and keeps only tuning rows whose own testtype
                    // equals it.
                    if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    {
                        statement += " AND C.testtype = @TestType";
                        parameters.Add("@TestType", searchCriteria.TestType);
                    }

                    // In this branch the cycle filter is on A.cycle from APIRUN_SERVICE, while the
                    // cycle column in the result comes from B, the service test row.
                    if (!string.IsNullOrEmpty(searchCriteria.Cycle) && searchCriteria.Cycle != "All")
                    {
                        statement += " AND A.cycle = @Cycle";
                        parameters.Add("@Cycle", searchCriteria.Cycle);
                    }

                    // The validated ORDER BY sits inside the derived table R1, and LIMIT and
                    // OFFSET are applied to R1 outside it. limit and offset are ints, so writing
                    // them into the text cannot add SQL. An invalid sort order throws
                    // ArgumentException here, before any query runs, and the catch block logs and
                    // rethrows it.
                    statement += " ORDER BY  " + OrderByClause(searchCriteria.OrderBy) + ") R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                }
                else
                {
                    // Scenario rows come straight from APIRUN_SCENARIO_TEST joined to
                    // APIRUN_TUNING, and they include ts_description, which the service query does
                    // not select.
                    statement = "SELECT R1.* FROM(SELECT B.TUNING_ID As id,A.type As type,A.biztype As biztype,A.ts_description As ts_description,A.testcase As testcase,A.description As tc_description,B.severity As severity,B.testtype As testtype,A.cycle As cycle,B.deftype As deftype,B.status As status,B.reviewer As reviewer,LEFT(B.reviewdate,10) As reviewdate ,LEFT(B.plannedenddate,10) As plannedenddate ,DATEDIFF(CURDATE(), DATE_FORMAT(FROM_UNIXTIME(UNIX_TIMESTAMP(B.plannedenddate)), '%Y-%m-%d')) AS overdued,B.team As team,B.responsible As responsible,B.description As description,B.SCENARIO_TEST_ID AS test_id FROM APIRUN_SCENARIO_TEST A  INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID  WHERE B.tuntype = 'Y'";

                    if (!string.IsNullOrEmpty(searchCriteria.Id))
                    {
                        statement += " AND B.TUNING_ID = @Id";
                        parameters.Add("@Id", searchCriteria.Id);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    {
                        statement += " AND A.type = @Type";
                        parameters.Add("@Type", searchCriteria.Type);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    {
                        statement += " AND A.biztype like @BizType";
                        parameters.Add("@BizType", "%" + searchCriteria.BizType + "%");
                    }

                    // TestScenario and Ts_Description are exact-match filters, and only this
                    // branch applies them.
                    if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    {
                        statement += " AND A.testscenario = @TestScenario";
                        parameters.Add("@TestScenario", searchCriteria.TestScenario);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Ts_Description))
                    {
                        statement += " AND A.ts_description = @Ts_Description";
                        parameters.Add("@Ts_Description", searchCriteria.Ts_Description);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.TestCase))
                    {
                        statement += " AND A.testcase = @TestCase";
                        parameters.Add("@TestCase", searchCriteria.TestCase);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    {
                        statement += " AND B.deftype = @DefectType";
                        parameters.Add("@DefectType", searchCriteria.DefectType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    {
                        statement += " AND B.status = @Status";
                        parameters.Add("@Status", searchCriteria.Status);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    {
                        statement += " AND B.reviewer = @Reviewer";
                        parameters.Add("@Reviewer", searchCriteria.Reviewer);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    {
                        statement += " AND B.team = @Team";
                        parameters.Add("@Team", searchCriteria.Team);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    {
                        statement += " AND B.responsible = @Responsible";
                        parameters.Add("@Responsible", searchCriteria.Responsible);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    {
                        statement += " AND B.testtype = @TestType";
                        parameters.Add("@TestType", searchCriteria.TestType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Cycle) && searchCriteria.Cycle != "All")
                    {
                        statement += " AND A.cycle = @Cycle";
                        parameters.Add("@Cycle", searchCriteria.Cycle);
                    }

                    statement += " ORDER BY  " + OrderByClause(searchCriteria.OrderBy) + ") R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                }

                _logger.LogInformation("GetAllAsync statement : " + statement);

                // parameters holds only the filters that were added, and may be empty when every
                // filter was blank or "All".
                using (DataTable dt = await QueryAsync(statement, parameters))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            TuningList model = new TuningList();

                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            // Only scenario results have a ts_description column. Reading it for
                            // service results would throw because the column does not exist, so
                            // for service rows Ts_Description keeps its initial value.
                            if (searchCriteria.TestType != "서비스테스트")
                            {
                                model.Ts_Description = row["ts_description"].ToString();
                            }
                            // Both queries alias their test-case column to testcase (svcid for
                            // services, testcase for scenarios), so one mapping serves both
                            // branches.
                            model.TestCase = row["testcase"].ToString();
                            model.Tc_Description = row["tc_description"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Cycle = row["cycle"].ToString();
                            model.DefectType = row["deftype"].ToString();
                            model.Status = row["status"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.PlannedEndDate = row["plannedenddate"].ToString();
                            // Held as text: for example "3", "-2", or empty when plannedenddate is
                            // NULL.
                            model.OverDued = row["overdued"].ToString();
                            model.Team = row["team"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Description = row["description"].ToString();
                            model.Test_Id = row["test_id"].ToString();

                            modelList.Add(model);
                        }
                    }
                }

                _logger.LogInformation("GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Counts the tuntype 'Y' rows that match searchCriteria, building its WHERE clause the
        /// same way GetAllAsync does. It ignores paging and sort order, so the result is the total
        /// across all pages.
        /// </summary>
        public async Task<int> GetCountAsync(DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetCountAsync : Started");
            int count = 0;
            string statement = string.Empty;

            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                if (searchCriteria.TestType == "서비스테스트")
                {
                    // COUNT(*) always returns one row and is never NULL, so the count is always
                    // read.
                    statement = "SELECT IFNULL(COUNT(*),0) As count  FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID WHERE C.tuntype = 'Y'";

                    // Each filter uses the same "non-empty and not All" rule and the same
                    // parameter names as GetAllAsync.
                    if (!string.IsNullOrEmpty(searchCriteria.Id))
                    {
                        statement += " AND C.TUNING_ID = @Id";
                        parameters.Add("@Id", searchCriteria.Id);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    {
                        statement += " AND A.type = @Type";
                        parameters.Add("@Type", searchCriteria.Type);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    {
                        statement += " AND A.biztype like @BizType";
                        parameters.Add("@BizType", "%" + searchCriteria.BizType + "%");
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    {
                        statement += " AND C.deftype = @DefectType";
                        parameters.Add("@DefectType", searchCriteria.DefectType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    {
                        statement += " AND C.status = @Status";
                        parameters.Add("@Status", searchCriteria.Status);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    {
                        statement += " AND C.reviewer = @Reviewer";
                        parameters.Add("@Reviewer", searchCriteria.Reviewer);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    {
                        statement += " AND C.team = @Team";
                        parameters.Add("@Team", searchCriteria.Team);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    {
                        statement += " AND C.responsible = @Responsible";
                        parameters.Add("@Responsible", searchCriteria.Responsible);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    {
                        statement += " AND C.testtype = @TestType";
                        parameters.Add("@TestType", searchCriteria.TestType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Cycle) && searchCriteria.Cycle != "All")
                    {
                        statement += " AND A.cycle = @Cycle";
                        parameters.Add("@Cycle", searchCriteria.Cycle);
                    }
                }
                else
                {
                    // The scenario count joins only APIRUN_SCENARIO_TEST and APIRUN_TUNING, like
                    // the scenario branch of GetAllAsync.
                    statement = "SELECT IFNULL(COUNT(*),0) As count  FROM APIRUN_SCENARIO_TEST A  INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID WHERE B.tuntype = 'Y'";

                    if (!string.IsNullOrEmpty(searchCriteria.Id))
                    {
                        statement += " AND B.TUNING_ID = @Id";
                        parameters.Add("@Id", searchCriteria.Id);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    {
                        statement += " AND A.type = @Type";
                        parameters.Add("@Type", searchCriteria.Type);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    {
                        statement += " AND A.biztype like @BizType";
                        parameters.Add("@BizType", "%" + searchCriteria.BizType + "%");
                    }

                    // TestScenario and Ts_Description filters exist only in the scenario branch,
                    // matching the scenario list query.
                    if (!string.IsNullOrEmpty(searchCriteria.TestScenario))
                    {
                        statement += " AND A.testscenario = @TestScenario";
                        parameters.Add("@TestScenario", searchCriteria.TestScenario);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Ts_Description))
                    {
                        statement += " AND A.ts_description = @Ts_Description";
                        parameters.Add("@Ts_Description", searchCriteria.Ts_Description);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    {
                        statement += " AND B.deftype = @DefectType";
                        parameters.Add("@DefectType", searchCriteria.DefectType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    {
                        statement += " AND B.status = @Status";
                        parameters.Add("@Status", searchCriteria.Status);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    {
                        statement += " AND B.reviewer = @Reviewer";
                        parameters.Add("@Reviewer", searchCriteria.Reviewer);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    {
                        statement += " AND B.team = @Team";
                        parameters.Add("@Team", searchCriteria.Team);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    {
                        statement += " AND B.responsible = @Responsible";
                        parameters.Add("@Responsible", searchCriteria.Responsible);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.TestType) && searchCriteria.TestType != "All")
                    {
                        statement += " AND B.testtype = @TestType";
                        parameters.Add("@TestType", searchCriteria.TestType);
                    }

                    if (!string.IsNullOrEmpty(searchCriteria.Cycle) && searchCriteria.Cycle != "All")
                    {
                        statement += " AND A.cycle = @Cycle";
                        parameters.Add("@Cycle", searchCriteria.Cycle);
                    }
                }

                _logger.LogInformation("GetCountAsync statement : " + statement);

                using (DataTable dt = await QueryAsync(statement, parameters))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // int.Parse of the count text. The value is always a non-negative integer,
                        // because COUNT cannot be NULL.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }



            }
            catch (Exception ex)
            {
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return count;
        }

        /// <summary>
        /// Reads the file at fileName from the server's disk and stores its bytes as a blob under
        /// the tuning id, but only if no attachment with the same bare file name already exists for
        /// that tuning. It returns true both when the file is stored and when a duplicate means
        /// nothing is written, so the return value does not tell the two apart.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
        {
            _logger.LogInformation("SaveAttachmentAsync : Started");
            int count = 0;
            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        // The whole file is read into memory in one Read call. The size is taken
                        // from the stream length and is also stored as FILE_SIZE, which
                        // GetBinaryFileAsync later uses to size its buffer.
                        FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        uint fileSize = (uint)fs.Length;
                        byte[] rawData = new byte[fileSize];
                        fs.Read(rawData, 0, (int)fileSize);
                        fs.Close();
                        // FileInfo.Name drops the directory part. For example, a path ending in
                        // reports/a.pdf is stored and checked as "a.pdf", so the duplicate check
                        // compares names only.
                        FileInfo fileInfo = new FileInfo(fileName);

                        // Runs inside the same transaction as the INSERT that may follow.
                        string statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT  WHERE FILE_NAME = @FileName AND TUNING_ID = @Tuning_Id";
                        command.CommandText = statement;
                        command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                        command.Parameters.AddWithValue("@Tuning_Id", id);
                        _logger.LogInformation("SaveAttachmentAsync statement : " + statement);
                        using (MySqlDataReader mdr = command.ExecuteReader())
                        {
                            if (mdr.HasRows)
                            {
                                while (mdr.Read())
                                {
                                    count = Convert.ToInt32(mdr["Cnt"].ToString());
                                }
                                mdr.Close();
                            }
                        }

                        // Any existing row with the same name and tuning id skips the insert. The
                        // commit is also skipped, which is harmless because nothing was written.
                        if (count == 0)
                        {
                            statement = "INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,TUNING_ID,CREATED_DATE)VALUES(@Creator,@FileName,@FileSize,@File,@Tuning_Id,'" + String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";

                            command.CommandText = statement;

                            // The parameters are cleared first because @FileName and @Tuning_Id
                            // were already added for the count query; adding them again without
                            // clearing would fail on duplicate names.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Creator", creator);
                            command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                            command.Parameters.AddWithValue("@FileSize", fileSize);
                            // The byte array is bound as a blob parameter, so the file content
                            // never appears in the logged SQL text.
                            command.Parameters.AddWithValue("@File", rawData);
                            command.Parameters.AddWithValue("@Tuning_Id", id);
                            _logger.LogInformation("SaveAttachmentAsync statement : " + statement);
                            await command.ExecuteNonQueryAsync();
                            myTrans.Commit();
                            _logger.LogInformation("SaveAttachmentAsync : Ended");
                        }

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAttachmentAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns one page of attachment metadata for a tuning id, oldest first by CREATED_DATE:
        /// id, creator, file name, size and creation time. The blob is not read here;
        /// GetBinaryFileAsync fetches it.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(string id, PaginationFilter validFilter)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");
            List<Attachment> modelList = new List<Attachment>();
            int limit = validFilter.PageSize;
            // The paging math is the same as in GetAllAsync. It runs outside the try block, so a
            // null validFilter throws without being logged.
            int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;
            try
            {
                // Only the tuning id is bound as a parameter. LIMIT and OFFSET come from ints and
                // cannot add SQL.
                string statement = "SELECT R1.* FROM(SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE FROM APIRUN_ATTACHMENT WHERE TUNING_ID = @Id ORDER BY CREATED_DATE ) R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();

                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);


                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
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
        /// Deletes one attachment by ATTACHMENT_ID inside a transaction and returns true. An id
        /// that matches no row deletes nothing and still returns true.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string attachmentId)
        {
            _logger.LogInformation("DeleteAttachmentAsync : Started");

            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = "DELETE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId ";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                        _logger.LogInformation("DeleteAttachmentAsync statement1 : " + command.CommandText);

                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();
                        _logger.LogInformation("DeleteAttachmentAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Copies one stored attachment to disk and returns the full path of the written file. The
        /// file goes under WebRootPath/download/attachment/{projectName}, named
        /// "{attachmentId}-{stored file name}". If no attachment matches, nothing is written and an
        /// empty string is returned.
        /// </summary>
        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            string id = string.Empty;
            string fileName = string.Empty;
            await _dbContext.OpenConnection();
            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;
                    try
                    {
                        command.CommandText = "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                        // This reader is not in a using block. It is closed explicitly after the
                        // loop, and on an exception it is left to closing the connection in the
                        // finally block.
                        MySqlDataReader dataReader = command.ExecuteReader();
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                // The buffer is sized from FILE_SIZE, the length
                                // SaveAttachmentAsync stored with the blob. GetBytes then copies
                                // that many bytes from the FILE column.
                                uint fileSize = (uint)dataReader.GetUInt32(dataReader.GetOrdinal("FILE_SIZE"));
                                byte[] rawData = new byte[fileSize];
                                dataReader.GetBytes(dataReader.GetOrdinal("FILE"), 0, rawData, 0, (int)fileSize);
                                // fileName holds the stored name at this point. It is overwritten
                                // below with the full output path, which is what the method
                                // returns.
                                id = dataReader["ATTACHMENT_ID"].ToString();
                                fileName = dataReader["FILE_NAME"].ToString();
                                // Only the Name part is kept, so any directory in the stored name
                                // is dropped before the output path is built.
                                FileInfo fileInfo = new FileInfo(fileName);

                                // 현재 프로젝트명 조회
                                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                                // The project name comes from the current request's Items
                                // collection. Without an HTTP request, or without a "projectName"
                                // item, this line throws and the catch block logs and rethrows.
                                string path = Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", projectName);
                                DirectoryInfo Directory = new DirectoryInfo(path);
                                // The folder is created on first use, so each project gets its own
                                // download directory.
                                if (!Directory.Exists)
                                {
                                    Directory.Create();
                                }

                                // Prefixing the attachment id keeps files with the same name
                                // apart. Attachment 15 named a.pdf becomes ".../15-a.pdf".
                                // GetFullPath normalises the mixed separators.
                                fileName = Path.GetFullPath($"{path}/{id}-{fileInfo.Name}");

                                // OpenOrCreate reuses an existing file with the same name and
                                // writes the bytes from its start.
                                FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
                                //Write the binary to the File
                                fs.Write(rawData, 0, (int)fileSize);
                                fs.Close();
                            }
                        }
                        dataReader.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            // Empty when no row matched; otherwise the last written path, and at most one row can
            // match an ATTACHMENT_ID.
            return fileName;
        }

        /// <summary>
        /// Counts tuntype 'Y' tunings linked to one service or scenario test and returns the number
        /// as text, "0" when there are none.
        /// </summary>
        public async Task<string> GetTuningCountAsync(string id, string testType)
        {
            _logger.LogInformation("GetTuningCountAsync : Started");
            string totalCnt = string.Empty;
            string statement = string.Empty;

            try
            {
                if (testType == "서비스테스트")
                {
                    statement = "SELECT COUNT(TUNING_ID) FROM APIRUN_TUNING WHERE SERVICE_TEST_ID = @Id AND tuntype = 'Y'";
                }
                else
                {
                    statement = "SELECT COUNT(TUNING_ID) FROM APIRUN_TUNING WHERE SCENARIO_TEST_ID = @Id AND tuntype = 'Y'";
                }
                _logger.LogInformation("GetTuningCountAsync statement : " + statement);
                int itemCount = 0;
                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The count has no alias, so it is read by position. COUNT always returns
                        // one row, so this branch always runs.
                        itemCount = Convert.ToInt32(dt.Rows[0][0]);
                    }
                }

                totalCnt = itemCount.ToString();

                _logger.LogInformation("GetTuningCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTuningCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return totalCnt;
        }

        /// <summary>
        /// Same query and result as GetNewTuningId: the TUNING_ID of a tuntype 'N' row for the
        /// test, with the last row winning, or an empty string when none exists.
        /// </summary>
        public async Task<string> GetNewTuningIdAsync(string id, string testType)
        {
            _logger.LogInformation("GetNewTuningIdAsync : Started");
            string tuning_Id = string.Empty;
            string statement = string.Empty;


            try
            {
                if (testType == "서비스테스트")
                {
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SERVICE_TEST_ID = @Id AND tuntype = 'N'";
                }
                else
                {
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SCENARIO_TEST_ID = @Id AND tuntype = 'N'";
                }
                _logger.LogInformation("GetNewTuningIdAsync statement : " + statement);
                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            tuning_Id = row["TUNING_ID"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetNewTuningIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetNewTuningIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return tuning_Id;

        }

        /// <summary>
        /// Returns the TUNING_ID of one tuntype 'Y' tuning for the test, or an empty string if
        /// there is none.
        /// </summary>
        public async Task<string> GetExistingTuningIdAsync(string id, string testType)
        {
            _logger.LogInformation("GetExistingTuningIdAsync : Started");
            string tuning_Id = string.Empty;
            string statement = string.Empty;


            try
            {
                if (testType == "서비스테스트")
                {
                    // LIMIT 1 without ORDER BY returns whichever matching row the database
                    // produces first, so with several matches the chosen id is not fixed.
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SERVICE_TEST_ID = @Id AND tuntype = 'Y' LIMIT 1";
                }
                else
                {
                    statement = "SELECT TUNING_ID FROM APIRUN_TUNING WHERE SCENARIO_TEST_ID = @Id AND tuntype = 'Y' LIMIT 1";
                }
                _logger.LogInformation("GetExistingTuningIdAsync statement : " + statement);
                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            tuning_Id = row["TUNING_ID"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetExistingTuningIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetExistingTuningIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return tuning_Id;

        }

        /// <summary>
        /// Lists the distinct testtype values found on tuning rows, for example to fill a filter
        /// choice. It returns an empty list when there are none.
        /// </summary>
        public async Task<List<string>> GetTestTypeAsync()
        {
            _logger.LogInformation("GetTestTypeAsync : Started");
            List<string> testTypeList = new List<string>();

            try
            {
                // The filter here is written as lowercase 'y', while the other queries in this
                // class use 'Y'.
                string statement = "SELECT DISTINCT testtype As testtype  FROM APIRUN_TUNING WHERE tuntype = 'y'";

                _logger.LogInformation("GetTestTypeAsync statement : " + statement);

                // This query takes no parameters, so it goes through _dbContext.Dt instead of
                // QueryAsync.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            testTypeList.Add(row["testtype"].ToString());
                        }
                    }
                }

                _logger.LogInformation("GetTestTypeAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return testTypeList;
        }

        /// <summary>
        /// Counts the attachments stored under one tuning id. The result is 0 when there are none,
        /// because COUNT always returns a row.
        /// </summary>
        public async Task<int> GetAttachmentCountAsync(string id)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");
            int count = 0;

            try
            {
                string statement = "SELECT COUNT(ATTACHMENT_ID) AS count FROM APIRUN_ATTACHMENT  WHERE TUNING_ID = @Id";

                _logger.LogInformation("GetCountAsync statement : " + statement);

                using (DataTable dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } }))
                {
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
        /// Returns the raw DataTable of tuntype 'Y' tunings linked to one service or scenario test,
        /// most recently updated first. The caller owns and disposes the table. The columns differ
        /// by test type: service rows carry svcid and SERVICE_TEST_ID, scenario rows carry testcase
        /// and SCENARIO_TEST_ID.
        /// </summary>
        public async Task<DataTable> GetRelatedTuningListAsync(string id, string testType)
        {
            _logger.LogInformation("GetRelatedTuningListAsync : Started");
            DataTable dt = new DataTable();
            try
            {
                if (testType == "서비스테스트")
                {
                    // Ordering by UPDATED_DATE uses the timestamp SaveAsync writes. Rows that were
                    // inserted but never saved may have no UPDATED_DATE, and MySQL sorts NULLs
                    // last in descending order.
                    string statement = "SELECT    C.TUNING_ID As id,A.type As type,A.biztype As biztype,A.svcid As svcid,C.severity As severity,C.deftype As deftype,C.testtype As testtype,C.status As status,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.team As team,C.responsible As responsible,C.description As description,B.SERVICE_TEST_ID AS SERVICE_TEST_ID FROM APIRUN_SERVICE A  INNER JOIN APIRUN_SERVICE_TEST B ON A.SERVICE_ID = B.SERVICE_ID INNER JOIN APIRUN_TUNING C ON B.SERVICE_TEST_ID = C.SERVICE_TEST_ID  WHERE C.tuntype = 'Y' AND C.SERVICE_TEST_ID = @Id ORDER BY  C.UPDATED_DATE DESC";

                    _logger.LogInformation("GetRelatedTuningListAsync statement : " + statement);

                    // The table created above is replaced by the one QueryAsync returns, which is
                    // empty when the test has no matching tunings.
                    dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } });

                    _logger.LogInformation("GetRelatedTuningListAsync : Ended");
                }
                else
                {

                    string statement = "SELECT    B.TUNING_ID As id,A.type As type,A.biztype As biztype,A.testcase As testcase,B.severity As severity,B.deftype As deftype,B.testtype As testtype,B.status As status,B.reviewer As reviewer,B.reviewdate As reviewdate ,B.team As team,B.responsible As responsible,B.description As description,B.SCENARIO_TEST_ID AS SCENARIO_TEST_ID FROM APIRUN_SCENARIO_TEST A  INNER JOIN APIRUN_TUNING B ON A.SCENARIO_TEST_ID = B.SCENARIO_TEST_ID  WHERE B.tuntype = 'Y' AND B.SCENARIO_TEST_ID = @Id ORDER BY  B.UPDATED_DATE DESC";

                    _logger.LogInformation("GetRelatedTuningListAsync statement : " + statement);

                    dt = await QueryAsync(statement, new Dictionary<string, object> { { "@Id", id } });

                    _logger.LogInformation("GetRelatedTuningListAsync : Ended");

                }
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this always logs the outer message followed by
                // the stack trace, and never the inner exception's message.
                _logger.LogError("GetRelatedTuningListAsync Error : " + ex.Message + "\r\n " + ex.StackTrace);
                throw;
            }
            return dt;
        }
    }
}
