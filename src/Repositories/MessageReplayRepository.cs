/*
 * Stores and reads recorded API request steps in the MySQL table APIRUN_MESSAGE_REPLAY through the
 * injected IMySqldbConnect. The read methods build a SQL string, fetch a DataTable through Dt and
 * map each row to a list, edit or RestBuilder model. While mapping, they rebuild the real URL by
 * putting the stored base URI in place of the {BaseUri} placeholder, and they decode the Base64
 * response and JSON columns through Util. AddAsync and UpdateAsync instead open the object's
 * shared Connection themselves, run their statements in one transaction and close the connection
 * in finally. GetAllAync and GetCountAsync apply the same run, IP and tester filters so that a
 * page and its total agree, and the three EXEC_DATE lookups at the end supply the values for those
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.MessageReplayDTO;
using Backend.Models.SystemDTO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace Backend.Repositories
{
    /// <summary>
    /// Each public database method logs its start, its SQL text and its end, and on failure logs
    /// the error and rethrows it unchanged, so callers receive the original exception type.
    /// </summary>
    public class MessageReplayRepository : IMessageReplayRepository
    {
        private readonly ILogger<MessageReplayRepository> _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Supplies Dt for queries that return a DataTable, NonQueryAsync for single statements,
        /// and a Connection that AddAsync and UpdateAsync open and close around their own
        /// transactions.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        public MessageReplayRepository(ILogger<MessageReplayRepository> _loggerger, IHttpContextAccessor httpContextAccessor, IMySqldbConnect dbContext)
        {
            _logger = _loggerger;
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise MySqlHelper.EscapeString
        /// escapes quotes and backslashes so the value can sit inside the single-quoted literals
        /// the methods concatenate.
        /// </summary>
        private static string Escape(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Returns one page of list rows matching the search criteria, ordered by
        /// MESSAGE_REPLAY_ID. It returns an empty list when no row matches.
        /// </summary>
        public async Task<List<MessageReplayList>> GetAllAync(PaginationFilter filter, MessageReplayTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation($"GetAllAync : Started");

            List<MessageReplayList> modelList = new List<MessageReplayList>();
            try
            {
                var limit = filter.PageSize;
                // The offset counts whole pages before the requested one: PageNumber 3 with
                // PageSize 10 gives offset 20, limit 10, so rows 21 to 30 are returned. PageNumber
                // 1 gives offset 0.
                var offset = (filter.PageNumber - 1) * filter.PageSize;

                // REPLACE runs in SQL per row, turning the stored template URL into a full URL
                // with that row's own baseuri, and ROUND(...,0) drops the fraction of the average
                // time before it reaches the model.
                var statement = "SELECT R1.* FROM(SELECT A.MESSAGE_REPLAY_ID,A.RUN_ID,A.step,A.stepno,A.IP_ADDR,A.TESTER,A.EXEC_DATE,REPLACE(A.url, '{BaseUri}' ,A.baseuri) AS url,A.method,A.UPDATED_DATE,A.status,ROUND(A.avgtime,0) As avgtime " +
                     "FROM APIRUN_MESSAGE_REPLAY A WHERE 1 = 1 ";
                // A criterion that is empty or equal to "All" adds no condition, so the WHERE 1 =
                // 1 base matches every row. Each other criterion adds one AND-ed equality, and
                // GetCountAsync repeats the same three tests.
                if (!string.IsNullOrEmpty(searchCriteria.RunId) && searchCriteria.RunId != "All") statement += " AND RUN_ID = '" + Escape(searchCriteria.RunId) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.IpAddr) && searchCriteria.IpAddr != "All") statement += " AND IP_ADDR = '" + Escape(searchCriteria.IpAddr) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Tester) && searchCriteria.Tester != "All") statement += " AND tester = '" + Escape(searchCriteria.Tester) + "'";

                // The ordering sits inside the derived table R1 and LIMIT/OFFSET are applied
                // outside it.
                statement += " ORDER BY  A.MESSAGE_REPLAY_ID ASC) R1 LIMIT " + limit + " OFFSET " + offset + "";

                _logger.LogInformation($"GetAllAync statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            MessageReplayList model = new MessageReplayList();
                            model.Id = row["MESSAGE_REPLAY_ID"].ToString();
                            model.RunId = row["RUN_ID"].ToString();
                            model.Step = row["step"].ToString();
                            model.StepNo = row["stepno"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.Tester = row["TESTER"].ToString();
                            model.ExecDate = row["EXEC_DATE"].ToString();
                            model.Url = row["url"].ToString();
                            model.Method = row["method"].ToString();
                            model.UpdatedDate = row["UPDATED_DATE"].ToString();
                            model.Status = row["status"].ToString();
                            // The SQL alias is avgtime. DataRow lookup by column name falls back
                            // to a case-insensitive match, so "avgTime" still finds it.
                            model.AvgTime = row["avgTime"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetAllAync : Ended");
            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, an inner exception logs only its own message,
                // and otherwise the outer message is logged followed by its stack trace.
                _logger.LogError($"GetAllAync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return modelList;

        }

        /// <summary>
        /// Inserts one recorded step and returns the highest MESSAGE_REPLAY_ID in the table as a
        /// string, read inside the same transaction right after the insert.
        /// </summary>
        public async Task<string> AddAsync(EditMessageReplay messageReplay)
        {
            // Rejects a null model with BizException before any connection is opened, so there is
            // nothing to roll back or close.
            if (messageReplay == null)
            {
                throw new BizException("mr 객체가 Null입니다.");
            }
            _logger.LogInformation($"AddAsync : Started");

            string maxId = "0";

            // The connection must be open before CreateCommand and BeginTransaction. The command
            // is then bound to that transaction, so the insert and the MAX query commit or roll
            // back together.
            await _dbContext.OpenConnection();

            var command = _dbContext.Connection.CreateCommand();

            var myTrans = _dbContext.Connection.BeginTransaction();

            command.Connection = _dbContext.Connection;
            command.Transaction = myTrans;
                
            try
            {
                command.CommandText =
                    "INSERT INTO APIRUN_MESSAGE_REPLAY " +
                    " (IP_ADDR, TESTER, EXEC_DATE, stepno, step, url, baseuri, apitype, requestheader, queryparam, " +
                    "  postdata, binaryfile, method, paramdata, " +
                    "  variable, " +
                    "  verification, " +
                    "  status, " +
                    "  RUN_ID, " +
                    "  response, " +
                    "  CREATED_DATE) " +
                    " SELECT '" + Escape(messageReplay.IpAddr) + "', '" + Escape(messageReplay.Tester) + "', '" + Escape(messageReplay.ExecDate) + "', '" + Escape(messageReplay.StepNo) + "', '" + Escape(messageReplay.Step) + "', '" + Escape(messageReplay.Url) + "', '" + Escape(messageReplay.BaseUri.ToString().TrimEnd('/')) + "', '" + Escape(messageReplay.ApiType) + "', '" + Escape(messageReplay.RequestHeader) + "', '" + Escape(messageReplay.QueryParam) + "', " +
                    "  '" + Escape(messageReplay.PostDataDb) + "', '" + Escape(messageReplay.BinaryFile) + "', '" + Escape(messageReplay.Method) + "', '" + Escape(messageReplay.ParamData) + "', " +
                     " '" + Escape(messageReplay.Variable) + "'," +
                     " '" + Escape(messageReplay.Verification) + "'," +
                     " '" + Escape(messageReplay.Status) + "'," +
                     " '" + Escape(messageReplay.RunId) + "'," +
                     " '" + Util.EncodeMessageToBase64(messageReplay.Response) + "'," +
                     " '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +
                    "   FROM DUAL WHERE NOT EXISTS " +
                    " ( SELECT MESSAGE_REPLAY_ID FROM APIRUN_MESSAGE_REPLAY " +
                    "  WHERE step = '" + Escape(messageReplay.Step) + "' AND stepno = '" + Escape(messageReplay.StepNo) + "' AND RUN_ID = '" + Escape(messageReplay.RunId) + "')";

                _logger.LogInformation($"AddAsync statement : " + command.CommandText);

                // The affected-row count is ignored, so a skipped duplicate is not reported to the
                // caller.
                await command.ExecuteNonQueryAsync();

                // This reads the table-wide maximum rather than the row just written. When the NOT
                // EXISTS guard skipped the insert, the returned value is still the highest id in
                // the table, not the id of the matching row.
                command.CommandText = "SELECT MAX(MESSAGE_REPLAY_ID) As id FROM APIRUN_MESSAGE_REPLAY";
                _logger.LogInformation($"AddAsync statement : " + command.CommandText);

                using (var mdr1 = command.ExecuteReader())
                {
                    // MAX always yields one row. On an empty table its value is NULL, and
                    // DBNull.ToString() gives an empty string, so maxId keeps "0" only if the
                    // reader returns no row at all.
                    while (mdr1.Read())
                        maxId = mdr1["id"].ToString();

                    mdr1.Close();
                }
                // Commit happens only after both statements succeed. Any exception before this
                // point reaches the catch, which rolls back the insert.
                myTrans.Commit();

                _logger.LogInformation($"AddAsync : Ended");

            }
            catch (Exception ex)
            {
                _logger.LogError($"AddAsync LogError : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                myTrans.Rollback();
                throw;
            }
            finally
            {
                // The connection is closed on success and on failure alike.
                await _dbContext.CloseConnection();
            }
            return maxId;
        }

        /// <summary>
        /// Deletes by id and returns true whenever the statement runs without an exception,
        /// including when no row had that id.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            _logger.LogInformation($"DeleteReplayMessage : Started");

            try
            {
                var statement = "DELETE FROM APIRUN_MESSAGE_REPLAY " +
                    " WHERE MESSAGE_REPLAY_ID = '" + Escape(id) + "'";

                _logger.LogInformation($"DeleteReplayMessage statement : " + statement);

                await _dbContext.NonQueryAsync(statement);
            }
            catch (Exception ex)
            {
                _logger.LogError($"DeleteReplayMessage Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            _logger.LogInformation($"DeleteReplayMessage : Ended");
            return true;
        }

        /// <summary>
        /// Loads one step for editing. It throws BadRequestException for a null or empty id. An id
        /// that matches nothing returns a new, unfilled EditMessageReplay instead of null.
        /// </summary>
        public async Task<EditMessageReplay> GetByIdAsync(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new BadRequestException("ID 정보가 없습니다.");
            }

            EditMessageReplay model = new EditMessageReplay();

            _logger.LogInformation($"GetReplayMessage : Started");
            try
            {
                var statement = "SELECT MESSAGE_REPLAY_ID,  IP_ADDR, TESTER, EXEC_DATE, url, baseuri, requestheader, queryparam," +
                    " postdata, binaryfile, method, paramdata, status, response, testresult, UPDATED_DATE" +
                " FROM APIRUN_MESSAGE_REPLAY WHERE MESSAGE_REPLAY_ID = '" + Escape(id) + "'";
                _logger.LogInformation($"GetRestBuilderInfo statement : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            model.Id = row["MESSAGE_REPLAY_ID"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.Tester = row["TESTER"].ToString();
                            model.ExecDate = row["EXEC_DATE"].ToString();
                            model.Url = row["url"].ToString();
                            model.BaseUri = new Uri(row["baseuri"].ToString());
                            model.RealUrl = new Uri(model.Url.Replace("{BaseUri}/",model.BaseUri.ToString()));
                            model.RequestHeader = row["requestheader"].ToString();
                            model.QueryParam = row["queryparam"].ToString();
                            model.PostDataDb = row["postdata"].ToString();
                            model.BinaryFile = row["binaryfile"].ToString();
                            model.Method = row["method"].ToString();
                            model.ParamData = row["paramdata"].ToString();
                            model.Status = row["status"].ToString();
                            // Response and testresult are stored Base64-encoded (see AddAsync) and
                            // are decoded back to text here.
                            model.Response = Util.DecodeMessageFromBase64(row["response"].ToString());
                            model.TestResult = Util.DecodeMessageFromBase64(row["testresult"].ToString());
                            model.UpdatedDate = row["UPDATED_DATE"].ToString();

                            // RequestHeader holds segments of the form type:name:value, joined by
                            // '@' when there are several. Index 1 of a segment is the header name
                            // and index 2 its value, so "H:Content-Type:application/json" sets
                            // ContentType to "application/json".
                            if (!string.IsNullOrEmpty(model.RequestHeader) && model.RequestHeader.Contains(":"))
                            {
                                if(model.RequestHeader.Contains("@"))
                                {
                                    // Every segment is checked, so when several segments name
                                    // Content-Type, the last one wins.
                                    foreach(var item in (model.RequestHeader.Split('@')))
                                    {
                                        // The name comparison is exact and case-sensitive, so
                                        // "content-type" does not match.
                                        if(item.Split(':')[1].ToString() == "Content-Type")
                                        {
                                            model.ContentType = item.Split(':')[2].ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    if (model.RequestHeader.Split(':')[1].ToString() == "Content-Type")
                                    {
                                        model.ContentType = model.RequestHeader.Split(':')[2].ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                _logger.LogInformation($"GetReplayMessage : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetReplayMessage Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return model;
        }

        /// <summary>
        /// Overwrites the stored step with the given RestBuilder through named parameters, so
        /// values reach MySQL without being escaped into the SQL text. It returns true once the
        /// transaction commits.
        /// </summary>
        public async Task<bool> UpdateAsync(string id, RestBuilder model)
        {
            if (model == null)
            {
                throw new BizException("mr 객체가 Null입니다.");
            }
            _logger.LogInformation($"UpdateAsync : Started");

            await _dbContext.OpenConnection();

            using (var command = _dbContext.Connection.CreateCommand())
            {
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        // The recorded message is stored in its own columns; Response is Base64
                        // as in AddAsync.
                        command.CommandText =
                            "UPDATE APIRUN_MESSAGE_REPLAY " +
                            " SET url = @url, stepno = @stepno, step = @step, apitype = @apitype, baseuri = @baseuri, requestheader = @requestheader, queryparam = @queryparam," +
                            "  postdata = @postdata, binaryfile = @binaryfile, method = @method, paramdata = @paramdata, variable = @variable, verification = @verification," +
                            "  status = @status, avgtime = @avgtime, response = @response, UPDATED_DATE = @updated" +
                            " WHERE MESSAGE_REPLAY_ID = @id";
                        // Null strings are stored as empty strings, so the UPDATE never writes
                        // NULL into these columns.
                        command.Parameters.AddWithValue("@url", model.Url ?? string.Empty);
                        command.Parameters.AddWithValue("@stepno", model.StepNo);
                        command.Parameters.AddWithValue("@step", model.Step ?? string.Empty);
                        command.Parameters.AddWithValue("@apitype", model.ApiType ?? string.Empty);
                        // Stored without a trailing slash to match AddAsync, which keeps the
                        // {BaseUri} substitution in the read methods consistent.
                        command.Parameters.AddWithValue("@baseuri", model.BaseUri.ToString().TrimEnd('/'));
                        command.Parameters.AddWithValue("@requestheader", model.RequestHeader ?? string.Empty);
                        command.Parameters.AddWithValue("@queryparam", model.QueryParam ?? string.Empty);
                        command.Parameters.AddWithValue("@postdata", model.PostDataDb ?? string.Empty);
                        command.Parameters.AddWithValue("@binaryfile", model.BinaryFile ?? string.Empty);
                        command.Parameters.AddWithValue("@method", model.Method ?? string.Empty);
                        command.Parameters.AddWithValue("@paramdata", model.ParamData ?? string.Empty);
                        command.Parameters.AddWithValue("@variable", model.Variable ?? string.Empty);
                        command.Parameters.AddWithValue("@verification", model.Verification ?? string.Empty);
                        command.Parameters.AddWithValue("@status", model.Status ?? string.Empty);
                        // A non-numeric or empty AvgTime is stored as 0: "12.5" is written as
                        // 12.5, while "" or "n/a" becomes 0.
                        command.Parameters.AddWithValue("@avgtime", double.TryParse(model.AvgTime, out double avgTime) ? avgTime : 0);
                        // The response body is stored Base64-encoded, like the response column
                        // written by AddAsync.
                        command.Parameters.AddWithValue("@response", Util.EncodeMessageToBase64(model.ResponseBody));
                        // UPDATED_DATE is the server's local time, formatted the same way as
                        // CREATED_DATE in AddAsync.
                        command.Parameters.AddWithValue("@updated", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                        // id only selects the row to update. An id that matches nothing updates
                        // zero rows and still commits and returns true.
                        command.Parameters.AddWithValue("@id", id);

                        _logger.LogInformation($"UpdateAsync statement : " + command.CommandText);

                        await command.ExecuteNonQueryAsync();

                        // The commit follows the single UPDATE, and on any exception the catch
                        // rolls it back before rethrowing.
                        myTrans.Commit();

                        _logger.LogInformation($"UpdateAsync : Ended");

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"UpdateAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                        
                        myTrans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // This finally closes the connection before the using blocks dispose the
                        // transaction and command.
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Loads every row of the table (no filter is applied) as RestBuilder nodes for replay. It
        /// returns them with a dictionary that this method never fills.
        /// </summary>
        public async Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetAll(string id)
        {
            _logger.LogInformation($"GetAllAync : Started");

            List<RestBuilder> rbList = new List<RestBuilder>();
            Dictionary<string, string> csvDic = new Dictionary<string, string>();
            try
            {
                var statement = "SELECT MESSAGE_REPLAY_ID,  apitype, stepno, step, url, baseuri, jsonstring, binaryfile, method, paramdata, variable, verification, status, TEST_ID, SERVICE_ID" +
                    " FROM APIRUN_MESSAGE_REPLAY WHERE 1=1";

                _logger.LogInformation($"GetAllAync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            RestBuilder rb = new RestBuilder();
                            rb.Id = row["MESSAGE_REPLAY_ID"].ToString();
                            rb.ApiType = row["apitype"].ToString();
                            rb.StepNo = row["stepno"].ToString();
                            rb.Step = row["step"].ToString();
                            rb.Url = row["url"].ToString();
                            rb.BaseUri = new Uri(row["baseuri"].ToString());
                            rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                            rb.TestUrl = rb.RealUrl;
                            // jsonstring is stored Base64-encoded and holds a serialized HttpRoot.
                            // Decoding must happen before deserialization.
                            rb.JsonString = Util.DecodeMessageFromBase64(row["jsonstring"].ToString());
                            rb.BinaryFile = row["binaryfile"].ToString();
                            rb.ParamData = row["paramdata"].ToString();
                            rb.Variable = row["variable"].ToString();
                            rb.Verification = row["verification"].ToString();
                            rb.Status = row["status"].ToString();
                            rb.Test_Id = row["TEST_ID"].ToString();
                            rb.Service_Id = row["SERVICE_ID"].ToString();
                            rb.Server = GetServerInfo(rb.RealUrl);

                            // Only the first log entry is used. Its headers, query strings, post
                            // data text and method become the node's request fields.
                            var jsonObject = JsonConvert.DeserializeObject<HttpRoot>(rb.JsonString);
                            if (jsonObject.log.entries.Count > 0)
                            {
                                // An entry with no headers leaves RequestHeaders, QueryStrings,
                                // PostDataDb and Method unset on the node.
                                if (jsonObject.log.entries[0].request.headers.Count > 0)
                                {
                                    rb.RequestHeaders = jsonObject.log.entries[0].request.headers;
                                    rb.QueryStrings = jsonObject.log.entries[0].request.queryString;
                                    rb.PostDataDb = jsonObject.log.entries[0].request.postData.text;
                                    rb.Method = jsonObject.log.entries[0].request.method;

                                    foreach (Header header in jsonObject.log.entries[0].request.headers)
                                    {
                                        // The exact name "Content-Type" is matched, and the last
                                        // matching header wins.
                                        if (header.name == "Content-Type")
                                        {
                                            rb.ContentType = header.value;
                                        }
                                    }
                                }
                            }
                            // The node name joins step number and step name, e.g. StepNo "3" and
                            // Step "Login" give "3_Login". Modified and NewType start false,
                            // marking the node as loaded, unchanged data.
                            rb.NodeName = rb.StepNo + "_" + rb.Step;
                            rb.Modified = false;
                            rb.NewType = false;

                            rbList.Add(rb);
                        }
                    }
                }
                _logger.LogInformation($"GetAllAync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetAllAync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return new Tuple<List<RestBuilder>, Dictionary<string, string>>(rbList, csvDic);
        }
        public string GetServerInfo(Uri url)
        {
            if (url == null)
            {
                throw new ArgumentException("url 정보가 없습니다.");
            }
            var serverInfo = new UriBuilder
            {
                Scheme = url.Scheme,
                Host = url.Host,
                Port = url.Port
            };
            // Uri.ToString() of a root URI ends in '/', and it is trimmed so the result can be
            // joined to a path that begins with '/'.
            return serverInfo.Uri.ToString().TrimEnd('/');

        }
        /// <summary>
        /// Counts the rows matching the same criteria as GetAllAync, so the total agrees with the
        /// pages it returns. It returns 0 if the query yields no row.
        /// </summary>
        public async Task<int> GetCountAsync(MessageReplayTestSearchCriteria searchCriteria)
        {
            _logger.LogInformation($"GetCountAsync : Started");

            var count = 0;
            try
            {
                var statement =
                                "SELECT COUNT(A.MESSAGE_REPLAY_ID) AS count FROM APIRUN_MESSAGE_REPLAY A WHERE 1 = 1 ";
                if (!string.IsNullOrEmpty(searchCriteria.RunId) && searchCriteria.RunId != "All") statement += " AND RUN_ID = '" + Escape(searchCriteria.RunId) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.IpAddr) && searchCriteria.IpAddr != "All") statement += " AND IP_ADDR = '" + Escape(searchCriteria.IpAddr) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Tester) && searchCriteria.Tester != "All") statement += " AND tester = '" + Escape(searchCriteria.Tester) + "'";
                _logger.LogInformation("CountAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        // COUNT always returns one row. int.Parse turns its text into the total,
                        // e.g. "42" gives 42.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
                _logger.LogInformation($"GetCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetCountAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return count;
        }
        /// <summary>
        /// Loads all steps of one run in stepno order as RestBuilder nodes. Request fields come
        /// first from the columns written by AddAsync and are then replaced from the stored JSON
        /// when that JSON has a first entry with headers.
        /// </summary>
        public async Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetMessageReplayAllAync(string runId)
        {
            _logger.LogInformation($"GetMessageReplayAllAync : Started");

            List<RestBuilder> rbList = new List<RestBuilder>();
            Dictionary<string, string> csvDic = new Dictionary<string, string>();
            try
            {
                // Filtering by RUN_ID makes the first sort key constant, so in effect the rows are
                // ordered by stepno. An empty runId escapes to '' and matches only rows whose
                // RUN_ID is empty.
                var statement = "SELECT MESSAGE_REPLAY_ID,  apitype, stepno, step, url, baseuri, jsonstring, requestheader, queryparam, postdata, method, binaryfile, paramdata, variable, verification, status, RUN_ID" +
                    " FROM APIRUN_MESSAGE_REPLAY WHERE RUN_ID = '" + Escape(runId) + "' ORDER BY RUN_ID, stepno";

                _logger.LogInformation($"GetMessageReplayAllAync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            RestBuilder rb = new RestBuilder();
                            rb.Id = row["MESSAGE_REPLAY_ID"].ToString();
                            rb.ApiType = row["apitype"].ToString();
                            rb.Step = row["step"].ToString();
                            rb.StepNo = row["stepno"].ToString();
                            rb.Url = row["url"].ToString();
                            rb.BaseUri = new Uri(row["baseuri"].ToString());
                            rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                            rb.TestUrl = rb.RealUrl;
                            rb.JsonString = Util.DecodeMessageFromBase64(row["jsonstring"].ToString());
                            rb.BinaryFile = row["binaryfile"].ToString();
                            rb.ParamData = row["paramdata"].ToString();
                            rb.Variable = row["variable"].ToString();
                            rb.Verification = row["verification"].ToString();
                            rb.Status = row["status"].ToString();
                            rb.Run_Id = row["RUN_ID"].ToString();
                            rb.Server = GetServerInfo(rb.RealUrl);

                            // Recording (AddAsync) stores the request in these columns, headers
                            // "type:name:value" joined by '@', query "name:value:comment:parameter"
                            // joined by ','.
                            rb.RequestHeader = row["requestheader"].ToString();
                            rb.QueryParam = row["queryparam"].ToString();
                            rb.PostDataDb = row["postdata"].ToString();
                            rb.Method = row["method"].ToString();
                            // Each comma-separated item is split on ':' into name, value, comment
                            // and parameter. Missing parts default to "", "string" and "N", so
                            // "page:1:int:Y,q:abc" gives {page,1,int,Y} and {q,abc,string,N}.
                            rb.QueryStrings = rb.QueryParam.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(q => q.Split(':'))
                                .Select(q => new Backend.Models.SystemDTO.QueryString { name = q[0], value = q.Length > 1 ? q[1] : string.Empty, comment = q.Length > 2 ? q[2] : "string", parameter = q.Length > 3 ? q[3] : "N" }).ToList();

                            // When the JSON deserializes to null, the node keeps the column values
                            // set above. When it has a first entry with headers, that entry's
                            // query strings, post data and method overwrite them, and
                            // RequestHeaders and ContentType are set only on that path.
                            var jsonObject = JsonConvert.DeserializeObject<HttpRoot>(rb.JsonString);
                            if (jsonObject != null && jsonObject.log.entries.Count > 0)
                            {
                                if (jsonObject.log.entries[0].request.headers.Count > 0)
                                {
                                    rb.RequestHeaders = jsonObject.log.entries[0].request.headers;
                                    rb.QueryStrings = jsonObject.log.entries[0].request.queryString;
                                    rb.PostDataDb = jsonObject.log.entries[0].request.postData.text;
                                    rb.Method = jsonObject.log.entries[0].request.method;

                                    foreach (Header header in jsonObject.log.entries[0].request.headers)
                                    {
                                        if (header.name == "Content-Type")
                                        {
                                            rb.ContentType = header.value;
                                        }
                                    }
                                }
                            }
                            // The node name follows the same "StepNo_Step" form as in GetAll, so
                            // nodes from either loader are named alike.
                            rb.NodeName = rb.StepNo + "_" + rb.Step;
                            rb.Modified = false;
                            rb.NewType = false;

                            rbList.Add(rb);
                        }
                    }
                }
                _logger.LogInformation($"GetMessageReplayAllAync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetMessageReplayAllAync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return new Tuple<List<RestBuilder>, Dictionary<string, string>>(rbList, csvDic);
        }
        /// <summary>
        /// Returns each distinct RUN_ID whose EXEC_DATE text starts with execDate, newest
        /// CREATED_DATE first. These are the values the RunId search criterion takes.
        /// </summary>
        public async Task<List<string>> GetRunIdAsync(string execDate)
        {
            _logger.LogInformation($"GetRunIdAsync : Started");

            List<string> modelList = new List<string>();
            try
            {
                // LIKE with a trailing % makes execDate a prefix, so a shorter value matches every
                // longer EXEC_DATE that begins with it.
                var statement = "SELECT DISTINCT RUN_ID AS RUN_ID FROM APIRUN_MESSAGE_REPLAY WHERE EXEC_DATE LIKE '" + Escape(execDate) + "%' ORDER BY CREATED_DATE DESC";
                _logger.LogInformation("GetRunIdAsync statement : {statement}",statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            modelList.Add(row["RUN_ID"].ToString());
                        }
                    }
                }
                _logger.LogInformation($"GetRunIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetRunIdAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Same prefix lookup as GetRunIdAsync, but it returns the distinct IP_ADDR values used for
        /// the IpAddr search criterion.
        /// </summary>
        public async Task<List<string>> GetIpAddressAsync(string execDate)
        {
            _logger.LogInformation($"GetIpAddressAsync : Started");

            List<string> modelList = new List<string>();
            try
            {
                var statement = "SELECT DISTINCT IP_ADDR AS IP_ADDR FROM APIRUN_MESSAGE_REPLAY WHERE EXEC_DATE LIKE '" + Escape(execDate) + "%' ORDER BY CREATED_DATE DESC";
                _logger.LogInformation("GetIpAddressAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            modelList.Add(row["IP_ADDR"].ToString());
                        }
                    }
                }
                _logger.LogInformation($"GetIpAddressAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetIpAddressAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return modelList;
        }
        /// <summary>
        /// Same prefix lookup as GetRunIdAsync, but it returns the distinct TESTER values used for
        /// the Tester search criterion.
        /// </summary>
        public async Task<List<string>> GetTesterAsync(string execDate)
        {
            _logger.LogInformation($"GetTesterAsync : Started");

            List<string> modelList = new List<string>();
            try
            {
                var statement = "SELECT DISTINCT TESTER AS TESTER FROM APIRUN_MESSAGE_REPLAY WHERE EXEC_DATE LIKE '" + Escape(execDate) + "%' ORDER BY CREATED_DATE DESC";
                _logger.LogInformation("GetTesterAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            modelList.Add(row["TESTER"].ToString());
                        }
                    }
                }
                _logger.LogInformation($"GetTesterAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetTesterAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                throw;
            }
            return modelList;
        }
    }
}
