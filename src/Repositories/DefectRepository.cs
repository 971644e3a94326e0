/*
 * Reads and writes defect records and their file attachments in MySQL for two kinds of test:
 * performance tests, joined through APIRUN_TEST, and operational-readiness tests, joined through
 * APIRUN_OPERATIONAL_READINESS_TEST. Methods that write open the connection held by
 * IMySqldbConnect, run parameterized commands inside a transaction on it, and close it in a
 * finally block. Most read methods instead build SQL text, quoting values through Escape, and hand
 * it to the connection's Dt or Count helpers. Page queries are paired with count queries that
 * repeat the same WHERE conditions, so a caller can compute page totals. Defects with tuntype 'Y'
 * are the ones listed and counted, while GetNewDefectIdAsync looks up tuntype 'N' rows.
 */
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;
using MySql.Data.MySqlClient;
using System.Data;
using System.Text.RegularExpressions;
using Util = Backend.Helpers.Util;

namespace Backend.Repositories
{
    /// <summary>
    /// AddAsync and UpdateAsync are explicit interface implementations, so they can be called only
    /// through an IDefectRepository reference; the remaining methods are public on the class
    /// itself.
    /// </summary>
    public class DefectRepository: IDefectRepository
    {
        private readonly ILogger<DefectRepository> _logger;
        /// <summary>
        /// Connection wrapper used in two ways. Write methods call OpenConnection, create commands
        /// and a transaction on its Connection, and call CloseConnection in finally. Read methods
        /// pass finished SQL text to Dt, which yields a disposable DataTable, or to Count.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Used only by GetBinaryFileAsync, which reads the "projectName" item of the current
        /// request to choose the download folder.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        public DefectRepository(ILogger<DefectRepository> logger, IMySqldbConnect dbContext, IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Converts any value to text, with null becoming an empty string, and escapes it with
        /// MySqlHelper.EscapeString so it can be placed between single quotes in concatenated SQL.
        /// Every quoted literal in the read methods goes through here, so a new filter written the
        /// same way should use it too. Example: the input O'Neil comes out as O\'Neil, which keeps
        /// the quote inside the literal.
        /// </summary>
        private static string Escape(object value)
        {
            return MySqlHelper.EscapeString(Convert.ToString(value) ?? string.Empty);
        }

        /// <summary>
        /// Accepts one or more comma-separated sort keys. Each key is a run of word characters and
        /// dots, optionally followed by ASC or DESC in any letter case, and surrounding whitespace
        /// is allowed. Example: "C.status desc, id" matches, while "id)" or "id; x" fail because
        /// ')' and ';' are outside the pattern. The pattern is anchored at both ends, so the whole
        /// string must match.
        /// </summary>
        private static readonly Regex OrderByPattern = new Regex(@"^\s*[\w.]+(\s+(ASC|DESC))?(\s*,\s*[\w.]+(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns the sort text unchanged once it matches OrderByPattern. A null or non-matching
        /// value throws ArgumentException before any SQL runs. In GetAllAsync that exception is
        /// logged and rethrown, so every list request must carry a valid OrderBy.
        /// </summary>
        private static string OrderByClause(string orderBy)
        {
            if (orderBy == null || !OrderByPattern.IsMatch(orderBy))
                throw new ArgumentException("Invalid sort order.", nameof(orderBy));
            return orderBy;
        }

        /// <summary>
        /// Inserts one defect row and returns the id MySQL generated for it. The id comes from
        /// SELECT LAST_INSERT_ID() run on the same command, connection and transaction, so it
        /// belongs to this insert. The VALUES list is built piece by piece in step with the fixed
        /// column list, so the order of the appends below must follow the column order exactly.
        /// </summary>
        async Task<int> IDefectRepository.AddAsync(Defect defect)
        {
            _logger.LogInformation("AddAsync : Started");
            // Stays 0 when the id query returns no row; the caller then receives 0.
            int maxId = 0;
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Assign Transaction to command
                    command.Transaction = myTrans;
                    try
                    {
                        // The column list is complete here, but VALUES is only opened. Each
                        // following block appends the next value or values, each followed by a
                        // comma, and the closing parenthesis is added only at the CREATED_DATE
                        // step. Text fields that are null are bound as empty strings rather than
                        // SQL NULL.
                        string statement = @"INSERT INTO APIRUN_DEFECT( tuntype, deftype, testtype, reviewer, reviewdate, description, submitType, submitdate, tuner, updateType, updatedate, responsible, closeType, closedate, status, detailType, comment, history,  TEST_ID, CREATED_DATE) VALUES(@TunType, @DefectType, @TestType, @Reviewer,";
                        command.Parameters.AddWithValue("@TunType", defect.TunType ?? string.Empty);
                        command.Parameters.AddWithValue("@DefectType", defect.DefectType ?? string.Empty);
                        command.Parameters.AddWithValue("@TestType", defect.TestType ?? string.Empty);
                        command.Parameters.AddWithValue("@Reviewer", defect.Reviewer ?? string.Empty);

                        // A null or empty review date puts the SQL keyword NULL in the VALUES list
                        // and binds no parameter. Example: ReviewDate "" gives "@Reviewer,NULL,
                        // @Description". The submit, update and close dates below follow the same
                        // rule.
                        if (!string.IsNullOrEmpty(defect.ReviewDate))
                        {
                            statement += " @ReviewDate,";
                            command.Parameters.AddWithValue("@ReviewDate", defect.ReviewDate);
                        }
                        else
                            statement += "NULL,";

                        statement += " @Description, @SubmitType,";
                        command.Parameters.AddWithValue("@Description", defect.Description ?? string.Empty);
                        command.Parameters.AddWithValue("@SubmitType", defect.SubmitType ?? string.Empty);

                        if (!string.IsNullOrEmpty(defect.SubmitDate))
                        {
                            statement += " @SubmitDate,";
                            command.Parameters.AddWithValue("@SubmitDate", defect.SubmitDate);
                        }
                        else
                            statement += "NULL,";

                        statement += " @Tuner, @UpdateType,";
                        command.Parameters.AddWithValue("@Tuner", defect.Tuner ?? string.Empty);
                        command.Parameters.AddWithValue("@UpdateType", defect.UpdateType ?? string.Empty);

                        if (!string.IsNullOrEmpty(defect.UpdateDate))
                        {
                            statement += " @UpdateDate,";
                            command.Parameters.AddWithValue("@UpdateDate", defect.UpdateDate);
                        }
                        else
                            statement += "NULL,";

                        statement += " @Responsible, @CloseType,";
                        command.Parameters.AddWithValue("@Responsible", defect.Responsible ?? string.Empty);
                        command.Parameters.AddWithValue("@CloseType", defect.CloseType ?? string.Empty);

                        if (!string.IsNullOrEmpty(defect.CloseDate))
                        {
                            statement += " @CloseDate,";
                            command.Parameters.AddWithValue("@CloseDate", defect.CloseDate);
                        }
                        else
                            statement += "NULL,";

                        statement += " @Status,";
                        command.Parameters.AddWithValue("@Status", defect.Status ?? string.Empty);

                        // DetailType falls back to the literal 'NA' rather than NULL or an empty
                        // string. Example: DetailType null gives "@Status, 'NA', @Comment".
                        if (!string.IsNullOrEmpty(defect.DetailType))
                        {
                            statement += " @DetailType,";
                            command.Parameters.AddWithValue("@DetailType", defect.DetailType);
                        }
                        else
                            statement += "'NA',";

                        // Finishes the VALUES list. CREATED_DATE is written from the server's
                        // local clock as text in yyyy-MM-dd HH:mm:ss form and placed in the SQL
                        // directly, not bound. Test_Id is bound as-is, with no empty-string
                        // fallback like the text fields.
                        statement += " @Comment, @History, @Test_Id, '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                        command.Parameters.AddWithValue("@Comment", defect.Comment ?? string.Empty);
                        command.Parameters.AddWithValue("@History", defect.History ?? string.Empty);
                        command.Parameters.AddWithValue("@Test_Id", defect.Test_Id);
                        // The logged text shows the placeholders, not the bound values.
                        _logger.LogInformation("AddAsync  statement1 : " + statement);
                        command.CommandText = statement;
                        int rc = await command.ExecuteNonQueryAsync();
                        // The id query reuses the command that still holds the insert's
                        // transaction, so LAST_INSERT_ID reports the value generated by this
                        // connection's insert.
                        command.CommandText = "SELECT LAST_INSERT_ID() As id";
                        // The result is read synchronously. The loop would keep the last row's
                        // value, but LAST_INSERT_ID returns a single row.
                        using (var mdr1 = command.ExecuteReader())
                        {
                            while (mdr1.Read())
                            {
                                maxId = Convert.ToInt32(mdr1["id"].ToString());
                            }
                            mdr1.Close();
                        }

                        // Commits only when the insert reported exactly one affected row.
                        if (rc == 1)
                        {
                            myTrans.Commit();
                        }
                        _logger.LogInformation("AddAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        // The + operators bind tighter than ??, so the log holds the inner
                        // exception's message alone when one exists. Otherwise it holds the outer
                        // message followed by a newline and the stack trace.
                        _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                        // Rolls back and rethrows the original exception so the caller still sees
                        // it. The finally block below closes the connection on both the success
                        // and the failure path.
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
        /// Overwrites every editable column of the defect whose DEFECT_ID equals defect.Id and
        /// stamps UPDATED_DATE with the local time. Unlike AddAsync, it also writes severity. The
        /// affected-row count is not examined, so the method returns true whenever no exception
        /// escapes, including when no row has that id.
        /// </summary>
        async Task<bool> IDefectRepository.UpdateAsync(Defect defect)
        {
            _logger.LogInformation("UpdateAsync : Started");
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Assign Transaction to command
                    command.Transaction = myTrans;
                    try
                    {
                        // Opens the SET list. Every later append starts with a comma, so
                        // assignments can be reordered as long as the WHERE clause stays last.
                        // UPDATED_DATE is inlined as local-time text in the same format AddAsync
                        // uses for CREATED_DATE.
                        string statement = "UPDATE APIRUN_DEFECT SET tuntype = @TunType " + 
                                               ",deftype = @DefectType, severity = @Severity " +
                                               ",testtype = @TestType " + 
                                               ",reviewer = @Reviewer " +
                                               ",UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'";
                        command.Parameters.AddWithValue("@TunType", defect.TunType ?? string.Empty);
                        command.Parameters.AddWithValue("@DefectType", defect.DefectType ?? string.Empty);
                        command.Parameters.AddWithValue("@Severity", defect.Severity ?? string.Empty);
                        command.Parameters.AddWithValue("@TestType", defect.TestType ?? string.Empty);
                        command.Parameters.AddWithValue("@Reviewer", defect.Reviewer ?? string.Empty);

                       // An empty or null date sets the column to NULL instead of leaving it
                       // unchanged. A caller must therefore send back every date it wants to keep,
                       // or that date is erased. The same rule holds for the submit, update and
                       // close dates below.
                       if (!string.IsNullOrEmpty(defect.ReviewDate))
                        {
                            statement += " ,reviewdate =  @ReviewDate";
                            command.Parameters.AddWithValue("@ReviewDate", defect.ReviewDate);
                        }
                        else
                            statement += " ,reviewdate = NULL";

                        statement += " ,description = @Description ,submittype = @SubmitType";
                        command.Parameters.AddWithValue("@Description", defect.Description ?? string.Empty);
                        command.Parameters.AddWithValue("@SubmitType", defect.SubmitType ?? string.Empty);

                        if (!string.IsNullOrEmpty(defect.SubmitDate))
                        {
                            statement += " ,submitdate =  @SubmitDate";
                            command.Parameters.AddWithValue("@SubmitDate", defect.SubmitDate);
                        }
                        else
                            statement += " ,submitdate = NULL";
                        
                        statement += " ,tuner = @Tuner " +
                                         ",updatetype = @UpdateType";
                        command.Parameters.AddWithValue("@Tuner", defect.Tuner ?? string.Empty);
                        command.Parameters.AddWithValue("@UpdateType", defect.UpdateType ?? string.Empty);
                        if (!string.IsNullOrEmpty(defect.UpdateDate))
                        {
                            statement += " ,updatedate =  @UpdateDate";
                            command.Parameters.AddWithValue("@UpdateDate", defect.UpdateDate);
                        }
                        else
                            statement += " ,updatedate = NULL";

                        statement += " ,responsible = @Responsible ,closetype = @CloseType";
                        command.Parameters.AddWithValue("@Responsible", defect.Responsible ?? string.Empty);
                        command.Parameters.AddWithValue("@CloseType", defect.CloseType ?? string.Empty);

                        if (!string.IsNullOrEmpty(defect.CloseDate))
                        {
                            statement += " ,closedate =  @CloseDate";
                            command.Parameters.AddWithValue("@CloseDate", defect.CloseDate);
                        }
                        else 
                            statement += " ,closedate = NULL";

                        statement += ",status = @Status";
                        command.Parameters.AddWithValue("@Status", defect.Status ?? string.Empty);
                        // As in AddAsync, an empty DetailType is stored as the literal 'NA'.
                        if (!string.IsNullOrEmpty(defect.DetailType))
                        {
                            statement += " ,detailType =  @DetailType";
                            command.Parameters.AddWithValue("@DetailType", defect.DetailType);
                        }
                        else
                            statement += " ,detailType = 'NA'";

                        // Appends the last assignments and the WHERE clause. Parameters may be
                        // bound before or after CommandText is set, because values are matched by
                        // name when the command runs.
                        statement += ",comment = @Comment,history = @History WHERE DEFECT_ID = @Id";
                        command.Parameters.AddWithValue("@Comment", defect.Comment ?? string.Empty);
                        command.Parameters.AddWithValue("@History", defect.History ?? string.Empty);
                        command.Parameters.AddWithValue("@Id", defect.Id);
                        command.CommandText = statement;
                        _logger.LogInformation("UpdateAsync Statement : " + statement);
                        await command.ExecuteNonQueryAsync();
                        // Commits as soon as the statement runs without error, whatever the number
                        // of rows it touched.
                        myTrans.Commit();                        
                        _logger.LogInformation("UpdateAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("UpdateAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }
            _logger.LogInformation("UpdateAsync : Ended");
            return true;
        }

        /// <summary>
        /// Loads one defect for the edit view together with the test it belongs to, choosing one of
        /// four queries from two inputs. A testType equal to one of the four listed PerfTestType
        /// names joins APIRUN_TEST with the sub-test table that Util.GetSubTestTableName returns.
        /// For openType "open", the defect's own columns are selected as well; for any other
        /// openType, only test columns are read, TestType is taken from the argument and TunType is
        /// set to "Y". Returns an empty EditDefect when nothing matches.
        /// </summary>
        public async Task<EditDefect> GetByIdAsync(string id, string testType, string openType)
        {
            _logger.LogInformation("GetByIdAsync : Started");
           
            var model = new EditDefect();
            // The table name is concatenated into the SQL as returned, because a table name cannot
            // be passed as a bound parameter. It is computed before the branch, so it is looked up
            // for every testType.
            var subTestTableName = Util.GetSubTestTableName(testType);
            try
            {
                // The enum members are compared through ToString, so testType must spell one of
                // these four member names exactly. Any other value, including an empty string,
                // takes the operational-readiness branch below.
                if (testType == Util.PerfTestType.단위부하.ToString() || testType == Util.PerfTestType.목표부하.ToString() || testType == Util.PerfTestType.과부하.ToString() ||
                    testType == Util.PerfTestType.장시간부하.ToString())
                {
                    if (openType == "open")
                    {
                        // The defect id is escaped and quoted. Because APIRUN_TEST is inner-joined
                        // to the sub-test table, one defect can come back as several rows, one per
                        // matching sub-test row. The loop below overwrites the model each time, so
                        // the result reflects the last row.
                        string statement = "SELECT  A.TEST_ID As test_id,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.scnid As scnid,A.scnname As scnname,A.testcase As testcase,B.transactionname As transactionname,B.execdate As execdate,B.cycle As cycle,B.status As teststatus,B.comment As testcomment,C.tuntype As tuntype,C.deftype As deftype,C.severity As severity,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.history As history,C.DEFECT_ID As id FROM APIRUN_TEST A  INNER JOIN " + subTestTableName + " B ON A.TEST_ID = B.TEST_ID INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.DEFECT_ID = '" + Escape(id) + "'"; _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
                        using (var dt = await _dbContext.Dt(statement))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    // The lookups "bizDetail", "scnId" and "scnName" differ in
                                    // letter case from the SQL aliases. A DataTable column lookup
                                    // falls back to a case-insensitive match when no exact name
                                    // exists, so they still resolve.
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizDetail"].ToString();
                                    model.ScnId = row["scnId"].ToString();
                                    model.ScnName = row["scnName"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.TransactionName = row["transactionname"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestComment = row["testcomment"].ToString();
                                    model.TunType = row["tuntype"].ToString();
                                    model.DefectType = row["deftype"].ToString();
                                    model.Severity = row["severity"].ToString();
                                    model.TestType = row["testtype"].ToString();
                                    model.Reviewer = row["reviewer"].ToString();
                                    // Date columns arrive as whatever type the driver returns and
                                    // are turned into text with ToString. A NULL column is DBNull,
                                    // whose ToString is an empty string, so missing dates become
                                    // "".
                                    model.ReviewDate = row["reviewdate"].ToString();
                                    model.Description = row["description"].ToString();
                                    model.SubmitType = row["submittype"].ToString();
                                    model.SubmitDate = row["submitdate"].ToString();
                                    model.Tuner = row["tuner"].ToString();
                                    model.UpdateType = row["updatetype"].ToString();
                                    model.UpdateDate = row["updatedate"].ToString();
                                    model.Responsible = row["responsible"].ToString();
                                    model.CloseType = row["closetype"].ToString();
                                    model.CloseDate = row["closedate"].ToString();
                                    model.Status = row["status"].ToString();
                                    model.DetailType = row["detailtype"].ToString();
                                    model.Comment = row["comment"].ToString();
                                    model.History = row["history"].ToString();
                                    model.TestId = row["test_id"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Selects only test columns and the defect id. The defect fields of the
                        // model keep their default values, apart from the two set at the end of
                        // the loop.
                        string statement = "SELECT A.TEST_ID As test_id,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.scnid As scnid,A.scnname As scnname,A.testcase As testcase,B.transactionname As transactionname,B.execdate As execdate,B.cycle As cycle,B.status As teststatus,B.comment As testcomment,C.DEFECT_ID As id FROM APIRUN_TEST A  INNER JOIN " + subTestTableName + " B ON A.TEST_ID = B.TEST_ID INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.DEFECT_ID = '" + Escape(id) + "'";
                        _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
                        using (var dt = await _dbContext.Dt(statement))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizDetail"].ToString();
                                    model.ScnId = row["scnId"].ToString();
                                    model.ScnName = row["scnName"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.TransactionName = row["transactionname"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestComment = row["testcomment"].ToString();
                                    model.TestId = row["test_id"].ToString();
                                    // TestType comes from the argument rather than the database,
                                    // and TunType is set to "Y", the flag that the list and count
                                    // queries filter on.
                                    model.TestType = testType;
                                    model.TunType = "Y";
                                }
                            }
                        }
                        _logger.LogInformation("RetrieveDefectInfo : Ended");
                    }
                }
                else
                {
                    if (openType == "open")
                    {
                        // Reads the operational-readiness table and aliases hostname, hosttype,
                        // testscenario and ts_description to biztype, bizdetail, scnid and
                        // scnname, so the same model fields are filled as in the performance
                        // branch. TransactionName is not selected or read here, so it keeps its
                        // default value.
                        string statement = "SELECT  A.OPERATIONAL_READINESS_TEST_ID As test_id,A.type As type,A.hostname As biztype,A.hosttype As bizdetail,A.testscenario As scnid,A.ts_description As scnname,A.testcase As testcase,A.execdate As execdate,A.cycle As cycle,A.status As teststatus,A.comment As testcomment,C.tuntype As tuntype,C.deftype As deftype,C.severity As severity,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.history As history,C.DEFECT_ID As id FROM APIRUN_OPERATIONAL_READINESS_TEST A  INNER JOIN APIRUN_DEFECT C ON A.OPERATIONAL_READINESS_TEST_ID = C.OPERATIONAL_READINESS_TEST_ID WHERE C.DEFECT_ID = '" + Escape(id) + "'"; _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
                        using (var dt = await _dbContext.Dt(statement))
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
                                    model.ScnName = row["scnName"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestComment = row["testcomment"].ToString();
                                    model.TunType = row["tuntype"].ToString();
                                    model.DefectType = row["deftype"].ToString();
                                    model.Severity = row["severity"].ToString();
                                    model.TestType = row["testtype"].ToString();
                                    model.Reviewer = row["reviewer"].ToString();
                                    model.ReviewDate = row["reviewdate"].ToString();
                                    model.Description = row["description"].ToString();
                                    model.SubmitType = row["submittype"].ToString();
                                    model.SubmitDate = row["submitdate"].ToString();
                                    model.Tuner = row["tuner"].ToString();
                                    model.UpdateType = row["updatetype"].ToString();
                                    model.UpdateDate = row["updatedate"].ToString();
                                    model.Responsible = row["responsible"].ToString();
                                    model.CloseType = row["closetype"].ToString();
                                    model.CloseDate = row["closedate"].ToString();
                                    model.Status = row["status"].ToString();
                                    model.DetailType = row["detailtype"].ToString();
                                    model.Comment = row["comment"].ToString();
                                    model.History = row["history"].ToString();
                                    model.TestId = row["test_id"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {                                       
                        string statement = "SELECT A.TEST_ID As test_id,A.type As type,A.hostname As biztype,A.hosttype As bizdetail,A.testscenario As scnid,A.ts_description As scnname,A.testcase As testcase,A.execdate As execdate,A.cycle As cycle,A.status As teststatus,A.comment As testcomment,C.DEFECT_ID As id FROM APIRUN_TEST A  INNER JOIN " + subTestTableName + " B ON A.TEST_ID = B.TEST_ID INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.DEFECT_ID = '" + Escape(id) + "'";
                        _logger.LogInformation("GetByIdAsync statement : {statement}", statement);
                        using (var dt = await _dbContext.Dt(statement))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    model.Id = row["id"].ToString();
                                    model.Type = row["type"].ToString();
                                    model.BizType = row["biztype"].ToString();
                                    model.BizDetail = row["bizDetail"].ToString();
                                    model.ScnId = row["scnId"].ToString();
                                    model.ScnName = row["scnName"].ToString();
                                    model.TestCase = row["testcase"].ToString();
                                    model.TransactionName = row["transactionname"].ToString();
                                    model.ExecDate = row["execdate"].ToString();
                                    model.Cycle = row["cycle"].ToString();
                                    model.TestStatus = row["teststatus"].ToString();
                                    model.TestComment = row["testcomment"].ToString();
                                    model.TestId = row["test_id"].ToString();
                                    model.TestType = testType;
                                    model.TunType = "Y";
                                }
                            }
                        }
                        _logger.LogInformation("RetrieveDefectInfo : Ended");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every path logs and rethrows, so the caller never receives a partly filled model
                // after an error.
                _logger.LogError("RetrieveDefectInfo Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return model;
        }

        /// <summary>
        /// Returns one page of tuntype 'Y' defects, filtered by searchCriteria and sorted by its
        /// OrderBy. A TestType equal to the literal compared below joins APIRUN_TEST on TEST_ID;
        /// any other value joins the operational-readiness table, aliasing hostname and hosttype so
        /// that one row mapping serves both. The filters match those in GetCountAsync, so the two
        /// stay consistent for paging.
        /// </summary>
        public async Task<List<DefectList>> GetAllAsync(PaginationFilter filter, DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");
            List<DefectList> modelList = new List<DefectList>();
            try
            {
                int limit = filter.PageSize;
                // PageNumber is 1-based. Example: PageNumber 3 with PageSize 20 gives LIMIT 20
                // OFFSET 40, meaning rows 41 to 60.
                int offset = (filter.PageNumber - 1) * filter.PageSize;
                string statement = string.Empty;

                // Selects the join by exact equality with this literal, unlike GetByIdAsync and
                // GetRelatedDefectList, which compare against the PerfTestType names.
                if (searchCriteria.TestType == "성능테스트")
                {
                    statement = "SELECT R1.* FROM(" +
                                      " SELECT    C.DEFECT_ID As id,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.testcase As testcase,C.severity As severity,C.tuntype As tuntype,C.deftype As deftype,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.TEST_ID AS TEST_ID FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y'";
                }
                else
                {
                    statement = "SELECT R1.* FROM(" +
                                      " SELECT    C.DEFECT_ID As id,A.type As type,A.hostname As biztype,A.hosttype As bizdetail,A.testcase As testcase,C.severity As severity,C.tuntype As tuntype,C.deftype As deftype,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.OPERATIONAL_READINESS_TEST_ID AS TEST_ID FROM APIRUN_OPERATIONAL_READINESS_TEST A  INNER JOIN APIRUN_DEFECT C ON A.OPERATIONAL_READINESS_TEST_ID = C.OPERATIONAL_READINESS_TEST_ID WHERE C.tuntype = 'Y'";
                }


                // Id and BizType are applied whenever they are non-empty. The other filters also
                // treat "All" as no filter.
                if (!string.IsNullOrEmpty(searchCriteria.Id))
                    statement = statement + " AND C.DEFECT_ID = '" + Escape(searchCriteria.Id) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement = statement + " AND A.type = '" + Escape(searchCriteria.Type) + "'";

                // BizType is a substring match. Example: "pay" keeps any row whose A.biztype
                // contains "pay" anywhere.
                if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    statement = statement + " AND A.biztype like '%" + Escape(searchCriteria.BizType) + "%'";

                if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    statement = statement + " AND C.deftype = '" + Escape(searchCriteria.DefectType)  + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement = statement + " AND C.status = '" + Escape(searchCriteria.Status) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    statement = statement + " AND C.reviewer = '" + Escape(searchCriteria.Reviewer) + "'";

                // Team filters on C.team, a column the query does not select.
                if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    statement = statement + " AND C.team = '" + Escape(searchCriteria.Team) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    statement = statement + " AND C.responsible = '" + Escape(searchCriteria.Responsible) + "'";

                // ORDER BY sits inside the derived table R1, and LIMIT and OFFSET apply to the
                // outer SELECT. The sort keys must therefore name columns or aliases visible in
                // the inner query, such as C.status or id. If OrderBy is invalid, OrderByClause
                // throws here, before the database is queried.
                statement = statement + " ORDER BY  " + OrderByClause(searchCriteria.OrderBy) + ") R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                _logger.LogInformation("GetAllAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    // Only a subset of the selected columns is copied; bizdetail, tuntype, the
                    // date and type columns other than reviewdate, detailtype and comment are
                    // fetched but not mapped.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new DefectList();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.DefectType = row["deftype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Description = row["description"].ToString();
                            model.Tuner = row["tuner"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Status = row["status"].ToString();
                            // The TEST_ID alias carries OPERATIONAL_READINESS_TEST_ID in the
                            // operational branch, so Test_Id holds whichever id that branch joined
                            // on.
                            model.Test_Id = row["TEST_ID"].ToString();
                            modelList.Add(model);
                        }
                        _logger.LogInformation("RetrieveDefectList : Ended");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("GetAllAsync : Ended");
            return modelList;
        }

        /// <summary>
        /// Counts the rows GetAllAsync would return across all pages. It applies the same tables
        /// and filters, but without ORDER BY, LIMIT or OFFSET. A change to one method's filters
        /// must be repeated in the other, or page counts drift from the listed rows.
        /// </summary>
        public async Task<int> GetCountAsync(DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("CountAsync : Started");
            int count = 0;
            string statement = string.Empty;
            try
            {
                
                if (searchCriteria.TestType == "성능테스트")
                {
                    // COUNT(*) always yields exactly one row, with 0 when nothing matches, so the
                    // result table is never empty here.
                    statement = "SELECT IFNULL(COUNT(*),0) As count " +
                                        " FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y'";
                }
                else
                {
                    statement = "SELECT IFNULL(COUNT(*),0) As count " +
                                        " FROM APIRUN_OPERATIONAL_READINESS_TEST A  INNER JOIN APIRUN_DEFECT C ON A.OPERATIONAL_READINESS_TEST_ID = C.OPERATIONAL_READINESS_TEST_ID WHERE C.tuntype = 'Y'";
                }

                if (!string.IsNullOrEmpty(searchCriteria.Id))
                    statement = statement + " AND C.DEFECT_ID = '" + Escape(searchCriteria.Id) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Type) && searchCriteria.Type != "All")
                    statement = statement + " AND A.type = '" + Escape(searchCriteria.Type) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.BizType))
                    statement = statement + " AND A.biztype like '%" + Escape(searchCriteria.BizType) + "%'";

                if (!string.IsNullOrEmpty(searchCriteria.DefectType) && searchCriteria.DefectType != "All")
                    statement = statement + " AND C.deftype = '" + Escape(searchCriteria.DefectType) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Status) && searchCriteria.Status != "All")
                    statement = statement + " AND C.status = '" + Escape(searchCriteria.Status) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Reviewer) && searchCriteria.Reviewer != "All")
                    statement = statement + " AND C.reviewer = '" + Escape(searchCriteria.Reviewer) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Team) && searchCriteria.Team != "All")
                    statement = statement + " AND C.team = '" + Escape(searchCriteria.Team) + "'";

                if (!string.IsNullOrEmpty(searchCriteria.Responsible) && searchCriteria.Responsible != "All")
                    statement = statement + " AND C.responsible = '" + Escape(searchCriteria.Responsible) + "'";

                _logger.LogInformation("CountAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The count is parsed from text, so a count beyond int range would throw
                        // rather than wrap.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return count;
        }

        /// <summary>
        /// Returns one page of attachment metadata for a defect, in CREATED_DATE order. The FILE
        /// column is not selected, so no file bytes are loaded. GetAttachmentCountAsync gives the
        /// matching total for paging.
        /// </summary>
        public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            _logger.LogInformation("GetAttachmentListAsync : Started");

            List<Attachment> modelList = new List<Attachment>();
            int limit = filter.PageSize;
            int offset = (filter.PageNumber - 1) * filter.PageSize;
            try
            {
                // Paging follows the same 1-based rule as GetAllAsync: PageNumber 2 with PageSize
                // 10 gives OFFSET 10.
                string statement = "SELECT R1.* FROM(SELECT ATTACHMENT_ID,CREATOR, FILE_NAME, FILE_SIZE, CREATED_DATE FROM APIRUN_ATTACHMENT WHERE DEFECT_ID = '" + Escape(id) + "' ORDER BY CREATED_DATE ) R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                _logger.LogInformation("GetAttachmentListAsync statement1 : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new Attachment();
                            model.Id = row["ATTACHMENT_ID"].ToString();
                            model.CREATOR = row["CREATOR"].ToString();
                            model.FILE_NAME = row["FILE_NAME"].ToString(); ;
                            model.FILE_SIZE = row["FILE_SIZE"].ToString();
                            model.CREATED_DATE =  row["CREATED_DATE"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetAttachmentListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Deletes one attachment row by id using a bound parameter inside a transaction. The
        /// affected-row count is ignored, so true is returned even when no row had that id.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string attachmentId)
        {
            _logger.LogInformation("DeleteAttachmentAsync : Started");
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Assign Transaction to command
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
                        _logger.LogError("DeleteAttachmentAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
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
        /// Copies one attachment's bytes from the database into a file under
        /// wwwroot/download/attachment/&lt;projectName&gt; and returns the file's full path. When
        /// no row matches, it returns an empty string. The SELECT runs inside a transaction that is
        /// rolled back on error and otherwise left uncommitted before the connection closes.
        /// </summary>
        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            string id = string.Empty;
            string fileName = string.Empty;
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Assign Transaction to command
                    command.Transaction = myTrans;
                    try
                    {
                        command.CommandText = "SELECT ATTACHMENT_ID, FILE_NAME, FILE_SIZE, FILE FROM APIRUN_ATTACHMENT WHERE ATTACHMENT_ID = @AttachmentId";
                        command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                        var dataReader = command.ExecuteReader();
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                // FILE_SIZE sets the buffer length, and GetBytes copies that many
                                // bytes of FILE from offset 0. Example: FILE_SIZE 2048 gives a
                                // 2048-byte buffer filled from the start of the stored file.
                                uint fileSize = dataReader.GetUInt32(dataReader.GetOrdinal("FILE_SIZE"));
                                byte[] rawData = new byte[fileSize];
                                dataReader.GetBytes(dataReader.GetOrdinal("FILE"), 0, rawData, 0, (int)fileSize);
                                id = dataReader["ATTACHMENT_ID"].ToString();
                                fileName = dataReader["FILE_NAME"].ToString();
                                // FileInfo is used only to take Name, which drops any directory
                                // part stored in FILE_NAME. Example: "docs/report.pdf" with
                                // attachment id 17 is written as "17-report.pdf".
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                                // The request must carry a "projectName" item; if the entry is
                                // missing, the indexer yields null and ToString throws.
                                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                                var path = System.IO.Path.Combine("wwwroot", "download", "attachment", projectName);
                                System.IO.DirectoryInfo Directory = new System.IO.DirectoryInfo(path);
                                
                                // Creates the project folder on first use, so later downloads for
                                // the same project reuse it.
                                if (!Directory.Exists)
                                {
                                    Directory.Create();
                                }

                                // The attachment id prefix keeps two attachments with the same
                                // file name from writing to the same path. The path is relative,
                                // so GetFullPath resolves it against the process's current
                                // directory.
                                fileName = Path.GetFullPath($"{path}/{id}-{fileInfo.Name}");
                                System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                                fs.Write(rawData, 0, (int)fileSize);
                                fs.Close();
                            }
                        }
                        dataReader.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetBinaryFileAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                    // Returns the path of the last row written. Because ATTACHMENT_ID is matched
                    // exactly, that is the single matching attachment, or an empty string when
                    // there is none.
                    return fileName;
                }
            }
        }

        /// <summary>
        /// Reads a local file at fileName fully into memory and stores it as an attachment of
        /// defect id, unless that defect already has an attachment with the same bare file name. It
        /// returns true both when a row is inserted and when the duplicate check skips the insert,
        /// so the caller cannot tell the two apart.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
        {
            _logger.LogInformation("SaveAttachment : Started");
            int count = 0;
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Assign Transaction to command
                    command.Transaction = myTrans;
                    try
                    {
                        System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        // The byte count comes from the stream length and is stored as an unsigned
                        // value in FILE_SIZE. GetBinaryFileAsync later uses that value to size its
                        // buffer.
                        uint fileSize = (uint)fs.Length;
                        byte[] rawData = new byte[fileSize];
                        fs.Read(rawData, 0, (int)fileSize);
                        fs.Close();
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                        // The duplicate check uses fileInfo.Name, the same bare name that is
                        // stored, so "a/x.txt" and "b/x.txt" count as duplicates for one defect.
                        string statement = "SELECT COUNT(ATTACHMENT_ID) As Cnt FROM APIRUN_ATTACHMENT  WHERE FILE_NAME = @FileName AND DEFECT_ID = @Defect_Id";
                        command.CommandText = statement;
                        command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                        command.Parameters.AddWithValue("@Defect_Id", id);
                        _logger.LogInformation("SaveAttachment statement : " + statement, statement);
                        using (var mdr = command.ExecuteReader())
                        {
                            if (mdr.HasRows)
                            {
                                while (mdr.Read())
                                {
                                    count = Convert.ToInt32((mdr["Cnt"].ToString()));
                                }
                                mdr.Close();
                            }
                        }


                        // Insert only when the count is 0. The parameters are cleared first
                        // because @FileName and @Defect_Id from the SELECT are still attached, and
                        // adding them again under the same names would conflict.
                        if (count == 0)
                        {
                            // CREATED_DATE is inlined as local-time text, the same way as in
                            // AddAsync.
                            statement = "INSERT INTO APIRUN_ATTACHMENT(CREATOR,FILE_NAME,FILE_SIZE,FILE,DEFECT_ID,CREATED_DATE)" +
                                                         "VALUES(@Creator,@FileName,@FileSize,@File,@Defect_Id,'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                            command.CommandText = statement;
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Creator", creator);
                            command.Parameters.AddWithValue("@FileName", fileInfo.Name);
                            command.Parameters.AddWithValue("@FileSize", fileSize);
                            // The whole byte array is bound as the FILE value, so the stored
                            // content is exactly the bytes read above.
                            command.Parameters.AddWithValue("@File", rawData);
                            command.Parameters.AddWithValue("@Defect_Id", id);
                            _logger.LogInformation("SaveAttachment statement : {statement}", statement);
                            await command.ExecuteNonQueryAsync();
                            myTrans.Commit();
                            _logger.LogInformation("SaveAttachment : Ended");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SaveAttachment Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Counts tuntype 'Y' defects that belong to one test and returns the number as a string.
        /// The literal test type chooses the id column: TEST_ID for performance tests,
        /// OPERATIONAL_READINESS_TEST_ID otherwise. The value comes from the connection's Count
        /// helper rather than a DataTable.
        /// </summary>
        public async Task<string> GetDefectCountAsync(string id, string testType)
        {
            _logger.LogInformation("GetDefectCountAsync : Started");

            string totalCnt = string.Empty;
            string statement = string.Empty;
            try
            {
                if (testType == "성능테스트")
                {
                    statement = "SELECT COUNT(DEFECT_ID) FROM APIRUN_DEFECT WHERE TEST_ID = '" + Escape(id) + "' AND tuntype = 'Y'";
                }
                else
                {
                    statement = "SELECT COUNT(DEFECT_ID) FROM APIRUN_DEFECT WHERE OPERATIONAL_READINESS_TEST_ID = '" + Escape(id) + "' AND tuntype = 'Y'";
                }
                _logger.LogInformation("GetDefectCountAsync statement : {statement}", statement);
                var defectCount = await _dbContext.Count(statement);
                totalCnt = defectCount.ToString();
                _logger.LogInformation("GetDefectCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDefectCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return totalCnt;
        }
      
        /// <summary>
        /// Finds the DEFECT_ID of a tuntype 'N' defect for a test, using the same column choice as
        /// GetDefectCountAsync. When several rows match, the loop keeps the last one returned; when
        /// none match, it returns an empty string.
        /// </summary>
        public async Task<string> GetNewDefectIdAsync(string id, string testType)
        {
            _logger.LogInformation("GetNewDefectIdAsync : Started");

            string tuning_Id = string.Empty;
            string statement = string.Empty;
            try
            {
                if (testType == "성능테스트")
                {
                    statement = "SELECT DEFECT_ID FROM APIRUN_DEFECT WHERE TEST_ID = '" + Escape(id) + "' AND tuntype = 'N'";
                }
                else
                {
                    statement = "SELECT DEFECT_ID FROM APIRUN_DEFECT WHERE OPERATIONAL_READINESS_TEST_ID = '" + Escape(id) + "' AND tuntype = 'N'";
                }
                _logger.LogInformation("GetNewDefectIdAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            tuning_Id = row["DEFECT_ID"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetNewDefectIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetNewDefectIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return tuning_Id;
        }
        /// <summary>
        /// Returns one DEFECT_ID among the test's tuntype 'Y' defects, or an empty string when
        /// there is none. LIMIT 1 has no ORDER BY, so when several exist, the database decides
        /// which one is returned.
        /// </summary>
        public async Task<string> GetExistingDefectIdAsync(string id, string testType)
        {
            _logger.LogInformation("GetExistingDefectIdAsync : Started");

            string tuning_Id = string.Empty;
            string statement = string.Empty;
            try
            {
                if (testType == "성능테스트")
                {
                    statement = "SELECT DEFECT_ID FROM APIRUN_DEFECT WHERE TEST_ID = '" + Escape(id) + "' AND tuntype = 'Y' LIMIT 1";
                }
                else
                {
                    statement = "SELECT DEFECT_ID FROM APIRUN_DEFECT WHERE OPERATIONAL_READINESS_TEST_ID = '" + Escape(id) + "' AND tuntype = 'Y' LIMIT 1";
                }
                _logger.LogInformation("GetExistingDefectIdAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            tuning_Id = row["DEFECT_ID"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetExistingDefectIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetExistingDefectIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return tuning_Id;
        }

        /// <summary>
        /// Counts all attachments of a defect. It pairs with GetAttachmentListAsync, whose pages
        /// are drawn from the same WHERE DEFECT_ID condition.
        /// </summary>
        public async Task<int> GetAttachmentCountAsync(string id)
        {
            _logger.LogInformation("GetAttachmentCountAsync : Started");
            int count = 0;
            try
            {
                string statement = "SELECT COUNT(ATTACHMENT_ID)  AS count FROM APIRUN_ATTACHMENT  WHERE DEFECT_ID = '" + Escape(id) + "'";
                _logger.LogInformation("GetCountAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAttachmentCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return count;
        }

        /// <summary>
        /// Lists each distinct testtype value found on flagged defect rows, for use as filter
        /// choices. DISTINCT removes duplicates, and with no ORDER BY the list order is whatever
        /// the database returns. An empty table yields an empty list.
        /// </summary>
        public async Task<List<string>> GetTestTypeAsync()
        {
            _logger.LogInformation("GetTestTypeAsync : Started");
            List<string> testTypeList = new List<string>();
            try
            {
                string statement = "SELECT DISTINCT testtype As testtype " +
                                         " FROM APIRUN_DEFECT WHERE tuntype = 'y'";
                _logger.LogInformation("GetTestTypeAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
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
                _logger.LogError("GetTestTypeAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return testTypeList;
        }

        /// <summary>
        /// Returns one page of tuntype 'Y' defects belonging to one test id and one test type, with
        /// no other filters and no ORDER BY, so row order within a page is not fixed. The join is
        /// chosen by comparing TestType against the four PerfTestType names, the same check as in
        /// GetByIdAsync. The row mapping matches GetAllAsync.
        /// </summary>
        public async Task<List<DefectList>> GetRelatedDefectList(PaginationFilter validFilter, DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetRelatedDefectList : Started");
            List<DefectList> modelList = new List<DefectList>();
            try
            {
                int limit = validFilter.PageSize;
                int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;
                string statement = string.Empty;

                if (searchCriteria.TestType == Util.PerfTestType.단위부하.ToString() || searchCriteria.TestType == Util.PerfTestType.목표부하.ToString() || searchCriteria.TestType == Util.PerfTestType.과부하.ToString() ||
                    searchCriteria.TestType == Util.PerfTestType.장시간부하.ToString())
                {
                    // Both the test id and the test type are escaped and quoted. Paging is applied
                    // to the outer SELECT over R1, as in GetAllAsync.
                    statement = "SELECT R1.* FROM(" +
                                      " SELECT    C.DEFECT_ID As id,A.type As type,A.biztype As biztype,A.bizdetail As bizdetail,A.testcase As testcase,C.severity As severity,C.tuntype As tuntype,C.deftype As deftype,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.TEST_ID AS TEST_ID FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y' AND C.TEST_ID = '" + Escape(searchCriteria.TestId) + "' AND C.testtype = '" + Escape(searchCriteria.TestType) + "') R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                }
                else
                {
                      statement = "SELECT R1.* FROM(" +
                                      " SELECT    C.DEFECT_ID As id,A.type As type,A.hostname As biztype,A.hosttype As bizdetail,A.testcase As testcase,C.severity As severity,C.tuntype As tuntype,C.deftype As deftype,C.testtype As testtype,C.reviewer As reviewer,C.reviewdate As reviewdate ,C.description As description,C.tuner As tuner,C.submittype As submittype,C.submitdate As submitdate,C.responsible As responsible,C.updatetype As updatetype,C.updatedate As updatedate,C.closetype As closetype,C.closedate As closedate,C.status As status,C.detailtype As detailtype,C.comment As comment,C.OPERATIONAL_READINESS_TEST_ID AS TEST_ID FROM APIRUN_OPERATIONAL_READINESS_TEST A  INNER JOIN APIRUN_DEFECT C ON A.OPERATIONAL_READINESS_TEST_ID = C.OPERATIONAL_READINESS_TEST_ID WHERE C.tuntype = 'Y' AND C.TEST_ID = '" + Escape(searchCriteria.TestId) + "' AND C.testtype = '" + Escape(searchCriteria.TestType) + "') R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                }
                _logger.LogInformation("GetRelatedDefectList statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            var model = new DefectList();
                            model.Id = row["id"].ToString();
                            model.Type = row["type"].ToString();
                            model.BizType = row["biztype"].ToString();
                            model.TestCase = row["testcase"].ToString();
                            model.Severity = row["severity"].ToString();
                            model.DefectType = row["deftype"].ToString();
                            model.TestType = row["testtype"].ToString();
                            model.Reviewer = row["reviewer"].ToString();
                            model.ReviewDate = row["reviewdate"].ToString();
                            model.Description = row["description"].ToString();
                            model.Tuner = row["tuner"].ToString();
                            model.Responsible = row["responsible"].ToString();
                            model.Status = row["status"].ToString();
                            model.Test_Id = row["TEST_ID"].ToString();
                            modelList.Add(model);
                        }
                        _logger.LogInformation("GetRelatedDefectList : Ended");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRelatedDefectList Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("GetRelatedDefectList : Ended");
            return modelList;
        }

        /// <summary>
        /// Totals the rows that GetRelatedDefectList pages through, using the same branch choice
        /// and WHERE conditions without LIMIT or OFFSET. Any change to one query's conditions must
        /// be made in the other as well.
        /// </summary>
        public async Task<int> GetRelatedDefectListCountAsync(DefectSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetRelatedDefectListCountAsync : Started");
            int count = 0;
            string statement = string.Empty;
            try
            {

                if (searchCriteria.TestType == Util.PerfTestType.단위부하.ToString() || searchCriteria.TestType == Util.PerfTestType.목표부하.ToString() || searchCriteria.TestType == Util.PerfTestType.과부하.ToString() ||
                    searchCriteria.TestType == Util.PerfTestType.장시간부하.ToString())
                {
                    statement = "SELECT IFNULL(COUNT(*),0) As count " +
                                        " FROM APIRUN_TEST A  INNER JOIN APIRUN_DEFECT C ON A.TEST_ID = C.TEST_ID WHERE C.tuntype = 'Y' AND C.TEST_ID = '" + Escape(searchCriteria.TestId) + "' AND C.testtype = '" + Escape(searchCriteria.TestType) + "'";
                }
                else
                {
                    statement = "SELECT IFNULL(COUNT(*),0) As count " +
                                        " FROM APIRUN_OPERATIONAL_READINESS_TEST A  INNER JOIN APIRUN_DEFECT C ON A.OPERATIONAL_READINESS_TEST_ID = C.OPERATIONAL_READINESS_TEST_ID WHERE C.tuntype = 'Y' AND C.TEST_ID = '" + Escape(searchCriteria.TestId) + "' AND C.testtype = '" + Escape(searchCriteria.TestType) + "'";
                }
                _logger.LogInformation("GetRelatedDefectListCountAsync statement : {statement}", statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // COUNT(*) always returns one row, so count is 0 only when no defect
                        // matches.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetRelatedDefectListCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + Environment.NewLine + ex.StackTrace));
                throw;
            }
            return count;
        }
    }
}
