/*
 * Loads REST test definitions from MySQL for scheduled jobs, turns them into concrete request
 * URLs, and writes results back. GetRestBuilderListBySvc reads a service's builder row and unpacks
 * its Base64 JSON (a log/entries/request structure) into headers, query strings, post data and
 * method. SetRealUrlWithEnvironmentAsync and ChangeUrlWithQueryParamAsync then build the URL to
 * call, the latter drawing values from the shared _csvDic tables, built-in time and host tokens
 * and earlier response variables. GetDataFile loads the CSV files named in ParamData.
 * SaveTestResultAsync stores the outcome in one transaction, and UpdateAsync and
 * GetRunTimeSettingAsync write and read editable columns and run settings.
 */
using AutoMapper;
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using QueryString = Backend.Models.SystemDTO.QueryString;
using System.Collections.Concurrent;
using System.Data;
using System.Net;
using System.Text;

namespace Backend.Repositories
{
    /// <summary>
    /// Quartz라이더러리 JOB 테스트 전용
    /// </summary>
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Get RestBuilderList By Service(QuartzJob)
        /// </summary>
        public async Task<RestBuilder> GetRestBuilderListBySvc(string connectionString, string id)
        {
            _logger.Info("GetRestBuilderListBySvc : Started");
            var rb = new RestBuilder();
            try
            {
                // The id is spliced straight into the SQL text below, so only text that parses as
                // a long gets that far. Anything else throws ArgumentException, which the catch
                // logs and rethrows.
                if (!long.TryParse(id, out _))
                    throw new ArgumentException("Invalid service id.", nameof(id));

                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {

                    // Rows come back in REST_BUILDER_ID order, which decides which row's values
                    // survive the loop below.
                    var statement = @"SELECT A.REST_BUILDER_ID As id,  A.step, A.apitype, A.url, A.baseuri, A.jsonstring, A.binaryfile, A.paramdata, A.variable, A.verification, A.status FROM APIRUN_REST_BUILDER A WHERE A.SERVICE_ID = " + id + " ORDER BY REST_BUILDER_ID";
                    _logger.Info($"GetRestBuilderListBySvc statement : {statement}");
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        // Every row writes into the same rb, so with several rows the result holds
                        // the last one, which has the highest REST_BUILDER_ID. With no rows an
                        // empty RestBuilder is returned.
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                rb.Id = row["id"].ToString();
                                rb.Step = row["step"].ToString();
                                rb.ApiType = row["apiType"].ToString();
                                rb.Url = row["url"].ToString();
                                // baseuri must hold an absolute URI; otherwise the Uri constructor
                                // throws, and the catch logs and rethrows.
                                rb.BaseUri = new Uri(row["baseuri"].ToString());
                                // The trailing slash is trimmed so the join does not double it:
                                // Url "{BaseUri}/api/users" with a base whose text ends in "/"
                                // becomes base plus "/api/users" with a single slash.
                                rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                                // TestUrl starts equal to RealUrl; an environment-specific URL can
                                // be built later with SetRealUrlWithEnvironmentAsync.
                                rb.TestUrl = rb.RealUrl;//일단 RealUrl로 초기화
                                // The request description is stored Base64-encoded and is decoded
                                // before it is parsed as JSON.
                                rb.JsonString = Util.DecodeMessageFromBase64(row["jsonstring"].ToString());
                                rb.BinaryFile = row["binaryfile"].ToString();
                                rb.ParamData = row["paramdata"].ToString();
                                rb.Variable = row["variable"].ToString();
                                rb.Verification = row["verification"].ToString();
                                rb.Status = row["status"].ToString();
                                rb.Server = GetServerInfo(rb.RealUrl);

                                //JsonObject 풀고 QueryString등 컬럼 추가
                                var jsonObject = Newtonsoft.Json.JsonConvert.DeserializeObject<HttpRoot>(rb.JsonString);
                                // Only the first entry is read. Headers, query strings, post data
                                // text and method are copied only when that entry has at least one
                                // header; otherwise they keep their defaults.
                                if (jsonObject.log.entries.Count > 0)
                                {
                                    if (jsonObject.log.entries[0].request.headers.Count > 0)
                                    {
                                        rb.RequestHeaders = jsonObject.log.entries[0].request.headers;
                                        rb.QueryStrings = jsonObject.log.entries[0].request.queryString;
                                        rb.PostDataDb = jsonObject.log.entries[0].request.postData.text;
                                        rb.Method = jsonObject.log.entries[0].request.method;
                                        // The header name must equal "Content-Type" exactly, case
                                        // included. If several match, the last one wins.
                                        foreach (var item in jsonObject.log.entries[0].request.headers)
                                        {
                                            if (item.name == "Content-Type")
                                            {
                                                rb.ContentType = item.value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                _logger.Info("GetRestBuilderListBySvc : Ended");
            }
            catch (Exception ex)
            {
                // The inner exception's message is logged when there is one, otherwise the message
                // and stack trace; the exception is then rethrown to the job.
                _logger.Error("GetRestBuilderListBySvc Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return rb;
        }

        /// <summary>
        /// paramData의 파일 리스트를 읽어
        /// </summary>
        /// <param name="rbList"></param>
        /// <param name="step"></param>
        public List<DataTable> GetDataFile(List<RestBuilder> rbList, string step)
        {

            // Returns one DataTable per CSV file that ParamData lists for the given step. On any
            // error it returns the tables loaded so far, without throwing.
            _logger.Info("GetDataFile : Started");
            var dtlist = new List<DataTable>();
            try
            {
                // Find returns the first builder whose Step equals step. If there is none, the
                // list comes back empty.
                var rb = rbList.Find(x => x.Step.Equals(step));
                // Only ParamData that contains a backslash is treated as a file list; other
                // ParamData yields an empty list.
                if (rb != null && !string.IsNullOrEmpty(rb.ParamData) && rb.ParamData.Contains('\\'))
                {
                    // Entries are comma-separated and their fields semicolon-separated. Field 2 is
                    // the CSV path, so "p;x;C:\data\a.csv;2;Sequential" loads C:\data\a.csv.
                    // ChangeUrlWithQueryParamAsync reads fields 3 and 4 of the same entry format.
                    if (rb.ParamData.ToString().Contains(','))
                    {
                        foreach (var paramdata in rb.ParamData.Split(','))
                        {
                            var filePath = paramdata.Split(';')[2].ToString();
                            var TemDt = FileMgmt.GetCSVtoDataTable(filePath);
                            dtlist.Add(TemDt);
                        }
                    }
                    else
                    {
                        var filePath = rb.ParamData.Split(';')[2].ToString();
                        var TemDt = FileMgmt.GetCSVtoDataTable(filePath);
                        dtlist.Add(TemDt);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers cannot tell a failed load from
                // a step that has no files.
                _logger.Error("GetDataFile Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                _logger.Info("GetDataFile : Failed");
            }
            _logger.Info("GetDataFile : Ended");
            return dtlist;
        }

        /// <summary>
        /// Records a run for testType "0" (service test, keyed by SERVICE_ID) or "2" (scenario
        /// test, keyed by SCENARIO_TEST_ID). It returns true on success and rethrows any database
        /// error after rolling back.
        /// </summary>
        public async Task<bool> SaveTestResultAsync(string connectionString, string id, string testType, string buildno, float overallElapsedTime, string testResult, string overallStatus, string favoriteId)
        {
            _logger.Info("SaveTestResultAsync : Started");

            // The full result text is stored Base64-encoded in the comment and testresult columns.
            var formattedResponseMessage = Util.EncodeMessageToBase64(testResult);
            var jobId = string.Empty;
            var buildNo = string.Empty;

            // buildno is expected as "job#build": "nightly#42" gives jobId "nightly" and buildNo
            // "42". Without a '#', both stay empty strings, and anything after a second '#' is
            // ignored.
            if (!string.IsNullOrEmpty(buildno) && buildno.Contains('#'))
            {
                jobId = buildno.Split('#')[0];
                buildNo = buildno.Split('#')[1];
            }

            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                await dc.OpenConnection();
                using (var command = dc.Connection.CreateCommand())
                using (var myTrans = await dc.Connection.BeginTransactionAsync())
                {
                    command.Connection = dc.Connection;
                    command.Transaction = myTrans;
                    // The parameters are attached once and reused by every statement this command
                    // runs inside the transaction.
                    command.Parameters.AddWithValue("@id", id);
                    command.Parameters.AddWithValue("@avgtime", overallElapsedTime);
                    command.Parameters.AddWithValue("@status", overallStatus);
                    command.Parameters.AddWithValue("@message", formattedResponseMessage);
                    // A favoriteId that does not parse as a long is stored as NULL.
                    command.Parameters.AddWithValue("@favoriteId", long.TryParse(favoriteId, out var favorite) ? (object)favorite : DBNull.Value);
                    command.Parameters.AddWithValue("@jobId", jobId);
                    command.Parameters.AddWithValue("@buildNo", buildNo);

                    var statement = string.Empty;

                    try
                    {
                        // Checks whether the resolved svcid already has an INIT performance row.
                        // The svcid comes from APIRUN_SERVICE for service tests, or from the
                        // scenario's testcase for scenario tests.
                        if (testType == "0")
                            statement = @"SELECT svcid  FROM APIRUN_PERF_DATA "
                                    + " WHERE svcid = (SELECT svcid FROM APIRUN_SERVICE WHERE SERVICE_ID = @id) AND sourcetype = 'INIT'";
                        else if (testType == "2")
                            statement = @"SELECT svcid  FROM APIRUN_PERF_DATA "
                                    + " WHERE svcid = (SELECT testcase FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id) AND sourcetype = 'INIT'";

                        command.CommandText = statement;

                        using (var mdr = await command.ExecuteReaderAsync())
                        {
                            if (mdr.HasRows)
                            {
                                // The reader is closed before the same command and connection run
                                // another statement, since a MySQL connection cannot execute while
                                // a reader is still open on it.
                                await mdr.CloseAsync();
                                if (testType == "0")
                                {
                                    // An existing INIT row is turned into an AT row with cnt 1 and
                                    // the new timing, status and result. Times are inlined as
                                    // local "yyyy-MM-dd HH:mm:ss" text.
                                    statement = @"UPDATE APIRUN_PERF_DATA"
                                                + @" SET sourcetype = 'AT',"
                                                + $" execdate = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',"
                                                + @" cnt  = 1,"
                                                + @" avgtime = @avgtime,"
                                                + @" status = @status,"
                                                + @" comment = @message,"
                                                + @" FAVORITE_ID = @favoriteId,"
                                                + $" UPDATED_DATE = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'"
                                                + @" WHERE svcid = (SELECT svcid FROM APIRUN_SERVICE WHERE SERVICE_ID = @id)"
                                                + " AND sourcetype = 'INIT'";
                                }
                                else if (testType == "2")
                                {
                                    statement = @"UPDATE APIRUN_PERF_DATA"
                                                + @" SET sourcetype = 'AT',"
                                                + $" execdate = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',"
                                                + @" cnt  = 1,"
                                                + @" avgtime = @avgtime,"
                                                + @" status = @status,"
                                                + @" comment = @message,"
                                                + @" FAVORITE_ID = @favoriteId,"
                                                + $" UPDATED_DATE = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'"
                                                + @" WHERE svcid = (SELECT testcase FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id)"
                                                + " AND sourcetype = 'INIT'";
                                }
                                command.CommandText = statement;
                                await command.ExecuteNonQueryAsync();
                            }
                            else
                            {
                                // When no INIT row exists, a new AT row is inserted for the same
                                // svcid instead.
                                await mdr.CloseAsync();
                                //해당 TEST_ID, svcid에 대한 INIT 값이 없을 경우 Insert or Update
                                if (testType == "0")
                                {
                                    command.CommandText = "INSERT INTO APIRUN_PERF_DATA( sourcetype, svcid, execdate, cnt, avgtime, status, comment, FAVORITE_ID, CREATED_DATE)"
                                                    + $" VALUES('AT', (SELECT svcid FROM APIRUN_SERVICE WHERE SERVICE_ID = @id),'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', 1,"
                                                    + " @avgtime,"
                                                    + $"@status,@message,@favoriteId,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}')";
                                }
                                else if (testType == "2")
                                {
                                    command.CommandText = "INSERT INTO APIRUN_PERF_DATA( sourcetype, svcid, execdate, cnt, avgtime, status, comment, FAVORITE_ID, CREATED_DATE)"
                                                        + $" VALUES('AT', (SELECT testcase FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = @id),'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', 1,"
                                                        + " @avgtime," + $"@status,@message,@favoriteId,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}')";
                                }
                                _logger.Info($"SaveTestResult statement1 : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();
                            }
                        }
                        // After the performance row is written, the test's own row gets the latest
                        // result, job id, build number and status.
                        if (testType == "0")
                        {
                            command.CommandText = @"UPDATE APIRUN_SERVICE_TEST"
                                                + " set testresult = @message, "
                                                + $" execdate = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', jobid = @jobId, buildno = @buildNo, status = @status,"
                                                + " comment = 'automatically updated by RestBuilder',"
                                                + $" UPDATED_DATE = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' WHERE SERVICE_ID = @id";
                        }
                        else if (testType == "2")
                        {
                            command.CommandText = @"UPDATE APIRUN_SCENARIO_TEST"
                                                + " set testresult = @message, "
                                                + $" execdate = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', jobid = @jobId, buildno = @buildNo, status = @status,"
                                                + " comment = 'automatically updated by RestBuilder',"
                                                + $" UPDATED_DATE = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'"
                                                + " WHERE SCENARIO_TEST_ID = @id";
                        }
                        _logger.Info($"SaveTestResultAsync statement2 : {command.CommandText}");
                        await command.ExecuteNonQueryAsync();
                        // Both writes are committed together. A failure in either one rolls both
                        // back in the catch below.
                        await myTrans.CommitAsync();
                        _logger.Info("SaveTestResultAsync : Ended");

                    }
                    catch (Exception ex)
                    {
                        _logger.Error("SaveTestResultAsync Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                        await myTrans.RollbackAsync();
                        throw;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 테스트 할 환경(DEFAULT or DEV or STG or PRD) 설정에 따라 해당 URL 리턴
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="rb"></param>
        /// <param name="testEnv"></param>
        public async Task<string> SetRealUrlWithEnvironmentAsync(string connectionString, RestBuilder rb, string testEnv)
        {
            var testUrl = string.Empty;

            // The environment URLs are read from the database on every call.
            var env = await GetEnvironmentInfoAsync(connectionString);
            // "DEFAULT" uses the row's own BaseUri, while "DEV", "STG" and "PRD" use the
            // configured environment URL. A missing environment URL or an unknown testEnv returns
            // an empty string. The result is only returned; rb.TestUrl is not changed.
            switch (testEnv)
            {
                case "DEFAULT":
                    // Same join as in GetRestBuilderListBySvc: the base's trailing '/' is trimmed
                    // before it replaces {BaseUri}.
                    testUrl = rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/'));
                    break;
                case "DEV":
                    if (env.DevUrl == null)
                        break;
                    testUrl = rb.Url.Replace("{BaseUri}", env.DevUrl.ToString().TrimEnd('/'));
                    break;
                case "STG":
                    if (env.StgUrl == null)
                        break;
                    testUrl = rb.Url.Replace("{BaseUri}", env.StgUrl.ToString().TrimEnd('/'));
                    break;
                case "PRD":
                    if (env.PrdUrl != null)
                        testUrl = rb.Url.Replace("{BaseUri}", env.PrdUrl.ToString().TrimEnd('/'));
                    break;
                default:
                    break;
            }
            return testUrl;
        }

        public async Task<bool> UpdateAsync(string connectionString, string id, RestBuilder rb)
        {
            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                // Writes the editable request parts and settings back to one builder row. Values
                // go in as parameters, and there is no transaction because only one statement
                // runs.
                var statement = @"UPDATE  APIRUN_REST_BUILDER
                           SET QUERY_STRING_PARAMETERE = @queryStringParameters,
                               HEADER = @header,
                               RAW_BEAUTY = @rawBeauty,
                               BINARYFILE = @binaryFile,
                               FORM_DATA_KEY = @formDataKey,
                               FORM_DATA_TYPE = @formDataType,
                               FORM_DATA_VALUE = @formDataValue,
                               VARIABLES = @variables,
                               VERIFICATION = @verification,
                               STATUS = @status
                           WHERE REST_BUILDER_ID = @id";

                _logger.Info($"UpdateRestBuilderAsync : {statement}");
                await dc.OpenConnection();
                using (var command = dc.Connection.CreateCommand())
                {
                    command.Connection = dc.Connection;
                    command.CommandText = statement;
                    // Convert.ToString on a null string gives null, so the ?? stores null fields
                    // as empty strings instead of NULL.
                    command.Parameters.AddWithValue("@queryStringParameters", Convert.ToString(rb.QeuryStringParameters) ?? string.Empty);
                    command.Parameters.AddWithValue("@header", Convert.ToString(rb.HeaderParameters) ?? string.Empty);
                    // The beautified body is stored Base64-encoded, like the JSON column that
                    // GetRestBuilderListBySvc decodes.
                    command.Parameters.AddWithValue("@rawBeauty", Convert.ToString(Util.EncodeMessageToBase64(rb.BeautifyString)) ?? string.Empty);
                    command.Parameters.AddWithValue("@binaryFile", Convert.ToString(rb.BinaryFile) ?? string.Empty);
                    command.Parameters.AddWithValue("@formDataKey", Convert.ToString(rb.FormDataKey) ?? string.Empty);
                    command.Parameters.AddWithValue("@formDataType", Convert.ToString(rb.FormDataType) ?? string.Empty);
                    command.Parameters.AddWithValue("@formDataValue", Convert.ToString(rb.FormDataValue) ?? string.Empty);
                    command.Parameters.AddWithValue("@variables", Convert.ToString(rb.Variable) ?? string.Empty);
                    command.Parameters.AddWithValue("@verification", Convert.ToString(rb.Verification) ?? string.Empty);
                    command.Parameters.AddWithValue("@status", Convert.ToString(rb.Status) ?? string.Empty);
                    command.Parameters.AddWithValue("@id", id);
                    await command.ExecuteNonQueryAsync();
                    // The method reports true whenever the update runs without throwing, even if
                    // no row matched the id.
                    return true;
                }
            }
        }
        public async Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string connectionString, string id, string testType)
        {
            _logger.Info("GetRunTimeSetting : Started");

            ServiceTestRunTimeSetting model = new ServiceTestRunTimeSetting();
            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    var statement = string.Empty;
                    // testType picks the table: "0" service test, "1" test, "2" scenario test.
                    // Each one supplies init_yn, iteration and thinktime.
                    if (testType == "0")
                        statement = @"SELECT  init_yn, iteration, thinktime FROM APIRUN_SERVICE_TEST WHERE SERVICE_ID = " + id;
                    else if (testType == "1")
                        statement = @"SELECT  init_yn, iteration, thinktime FROM APIRUN_TEST WHERE TEST_ID =  " + id;
                    else if (testType == "2")
                        statement = @"SELECT  init_yn, iteration, thinktime FROM APIRUN_SCENARIO_TEST WHERE SCENARIO_TEST_ID = " + id;
                    // The id is validated as a long only when a statement was chosen, and before
                    // it reaches the database.
                    if (statement.Length > 0 && !long.TryParse(id, out _))
                        throw new ArgumentException("Invalid test id.", nameof(id));
                    _logger.Info("GetRunTimeSettingAsync statement : {statement}", statement);
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // With several rows, the last one wins. Values stay as strings, and
                            // with no rows the model keeps its defaults.
                            foreach (DataRow row in dt.Rows)
                            {
                                model.InitYN = row["init_yn"].ToString();
                                model.Iteration = row["iteration"].ToString();
                                model.ThinkTime = row["thinktime"].ToString();
                            }
                        }
                    }
                }
                _logger.Info("GetRunTimeSetting : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetRunTimeSetting Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }
            return model;
        }

        /// <summary>
        /// Builds the URL to call for iteration seq. A URL that contains '{' and ends with '}' is
        /// treated as a path template; any other URL gets a query string rebuilt from queryStrings.
        /// The method runs synchronously despite its name.
        /// </summary>
        public string ChangeUrlWithQueryParamAsync(string url, List<QueryString> queryStrings, string paramDataList, int seq, List<ResponseVariable> varList)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("정보가 없습니다.");

            StringBuilder sb = new StringBuilder();
            List<string> paramVarAry = new List<string>();
            List<string> paramDataAry = new List<string>();
            var variableString = string.Empty;
            var replacedText = string.Empty;

            var testUrl = string.Empty;

            DataTable dt;

            var rand = new Random();

            int c = 0;
            int n = 0;

            // Date, time and host values are taken once per call, so every token in one URL shares
            // the same timestamp.
            var curDate = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
            var curTime = string.Format("{0:HH:mm:ss}", DateTime.Now);
            var curDateTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            var hostName = $"{Dns.GetHostName()}";

            _logger.Info("ChangeUrlWithQueryParamAsync : Started");
            try
            {
                // Template mode keeps the text before the first '{'. Url "/users/{userId}" with
                // the pair userId=7 and no paramDataList gives "/users/7".
                if (url.Contains('{') && url.EndsWith('}'))
                {
                    sb.Append(url.Split('{')[0]);
                    foreach (var qs in queryStrings)
                    {
                        // currentStr is the text between the first '{' and the first '}', for
                        // example "userId" in "/users/{userId}".
                        var currentStr = url.ToString().Substring(url.IndexOf("{") + 1, url.ToString().IndexOf("}") - url.ToString().IndexOf("{") - 1);

                        // With paramDataList, the value for a parameter that has a loaded CSV
                        // table in _csvDic comes from that table. Each entry's field 4 names the
                        // selection mode and field 3 the one-based column.
                        if (!string.IsNullOrEmpty(paramDataList))
                        {
                            if (paramDataList.Contains(","))
                            {
                                var paramVarStr = paramDataList.Split(',');
                                foreach (var item in paramVarStr)
                                {
                                    paramDataAry.Add(item);
                                }
                            }
                            else
                            {
                                paramDataAry.Add(paramDataList);
                            }
                            foreach (var en in paramDataAry)
                            {
                                if (_csvDic.TryGetValue(qs.name, out dt))
                                {
                                    if (en.Split(';')[4] == "Sequential")
                                    {
                                        // Sequential wraps seq over the row count: seq 5 with 3
                                        // rows gives n 2.
                                        n = seq % (dt.Rows.Count);
                                        c = seq;
                                    }
                                    else if (en.Split(';')[4] == "Random")
                                    {
                                        n = rand.Next(1, dt.Rows.Count);
                                        c = seq;
                                    }
                                    else if (en.Split(';')[4] == "sameLine")
                                    {
                                        c = seq;
                                    }
                                    else
                                    {
                                        // For an unrecognised mode, seq is replaced by a random
                                        // row. Random.Next(1, Count) excludes Count, so row 0 is
                                        // never picked.
                                        seq = rand.Next(1, dt.Rows.Count);
                                    }

                                    // The cell is read from row seq at column field 3 minus one,
                                    // so field 3 "2" reads column index 1.
                                    replacedText = dt.Rows[seq][int.Parse(en.Split(';')[3]) - 1].ToString();
                                    sb.Append(replacedText);
                                    // The first entry that finds a table supplies the value, and
                                    // the scan over entries stops.
                                    break;
                                }
                                else
                                {
                                    if (currentStr != qs.name)
                                    {
                                        sb.Append("?");
                                        sb.Append($"{qs.name}={qs.value}&");
                                        break;
                                    }
                                }
                            }

                        }
                        else
                        {//2. 일반
                            // Without paramDataList, the pair whose name equals the placeholder
                            // fills it in, and the break ends the loop over queryStrings. Pairs
                            // before it are appended as query text.
                            if (currentStr == qs.name)
                            {
                                replacedText = qs.value;
                                sb.Append(replacedText);
                                break;
                            }
                            else
                            {
                                sb.Append("?");
                                sb.Append($"{qs.name}={qs.value}&");
                            }
                        }
                    }
                    testUrl = sb.ToString().TrimEnd('&');
                }
                else
                { //2. QueryString 변수화의 경우                   
                    // Query mode drops any existing query from url and rebuilds it:
                    // "/search?q=old" becomes "/search?" followed by the pairs.
                    if (url.Contains("?"))
                    {
                        sb.Append(url.Split('?')[0].ToString());
                    }
                    else
                    {
                        sb.Append(url);
                    }
                    sb.Append("?");
                    foreach (var qs in queryStrings)
                    {
                        //변수 명 체크
                        if (qs.value.Contains("${") && qs.value.Contains('}') && qs.parameter != "파일")
                        {
                            // The value must start with "${": for "${curDate}" the '}' is at index
                            // 9, so Substring(2, 7) gives "curDate".
                            variableString = qs.value.Substring(2, qs.value.IndexOf("}") - 2);
                            // The built-in tokens curDate, curTime, curDateTime and hostname are
                            // replaced within the value, so "id-${hostname}" keeps its "id-"
                            // prefix.
                            if (variableString == "curDate")
                            {
                                replacedText = qs.value.Replace("${" + variableString + "}", curDate);
                                sb.Append($"{qs.name}={replacedText}&");
                            }
                            else if (variableString == "curTime")
                            {
                                replacedText = qs.value.Replace("${" + variableString + "}", curTime);
                                sb.Append($"{qs.name}={replacedText}&");
                            }
                            else if (variableString == "curDateTime")
                            {
                                replacedText = qs.value.Replace("${" + variableString + "}", curDateTime);
                                sb.Append($"{qs.name}={replacedText}&");
                            }
                            else if (variableString == "hostname")
                            {
                                replacedText = qs.value.Replace("${" + variableString + "}", hostName);
                                sb.Append($"{qs.name}={replacedText}&");
                            }

                            // Response variables captured from earlier steps are matched by name,
                            // and each match appends its own name=value pair.
                            if (varList.Count > 0)
                            {
                                foreach (ResponseVariable itemVar in varList)
                                {
                                    if (variableString == itemVar.VariableName)
                                    {
                                        replacedText = qs.value.Replace("${" + variableString + "}", itemVar.VariableValue);
                                        sb.Append($"{qs.name}={replacedText}&");
                                    }
                                }
                                // The replacement is logged only when a value has been produced.
                                if (!string.IsNullOrEmpty(replacedText))
                                {
                                    _logger.Info($"ChangeUrlWithQueryParamAsync variableString : {variableString} , replacedText : {replacedText}");
                                }
                            }
                        }
                        else if (qs.value.Contains("${") && qs.value.Contains('}') && qs.parameter == "파일")
                        {
                            if (paramDataList.Contains(","))
                            {
                                var paramVarStr = paramDataList.Split(',');
                                foreach (var item in paramVarStr)
                                {
                                    paramDataAry.Add(string.Format("{0};{1};{2}", qs.name, qs.value));
                                }
                            }
                            else
                            {
                                paramDataAry.Add(paramDataList);
                            }
                            foreach (var en in paramDataAry)
                            {
                                // An entry applies when its text before the first ':' equals the
                                // parameter name.
                                var paramName = en.Split(':')[0];
                                if (qs.name == paramName)
                                {
                                    if (_csvDic.TryGetValue(qs.name, out dt))
                                    {
                                        // Here the mode and the column are read from fields 4 and
                                        // 3 of the whole paramDataList string, not from the entry
                                        // being checked.
                                        if (paramDataList.Split(';')[4] == "Sequential")
                                        {
                                            n = seq % (dt.Rows.Count);
                                            c = seq;
                                        }
                                        else if (paramDataList.Split(';')[4] == "Random")
                                        {
                                            n = rand.Next(1, dt.Rows.Count);
                                            c = seq;
                                        }
                                        else if (paramDataList.Split(';')[4] == "SameLine")
                                        {
                                            n = c % (dt.Rows.Count);
                                        }
                                        sb.Append($"{qs.name}={dt.Rows[seq][int.Parse(paramDataList.Split(';')[3]) - 1].ToString()}&");
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {//일반 변수
                            // Pairs without tokens are copied verbatim as name=value.
                            sb.Append($"{qs.name.ToString()}={qs.value.ToString()}&");
                        }
                    }
                }

                // The final '&' is trimmed: "/search?a=1&b=2&" becomes "/search?a=1&b=2".
                testUrl = sb.ToString().TrimEnd('&');

            }
            catch (Exception ex)
            {
                // Errors are logged with the inner message, or the message plus stack trace, and
                // then rethrown to the caller.
                _logger.Error("ChangeUrlWithQueryParamAsync Error : " + (ex.InnerException?.Message ?? (ex.Message + "\r\n" + ex.StackTrace)));
                throw;
            }

            _logger.Info("ChangeUrlWithQueryParamAsync : Ended");
            return testUrl;
        }
    }
}
