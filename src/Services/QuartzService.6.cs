/*
 * Runs scheduled REST API tests and reads API monitoring statistics from MySQL, as one part of the
 * partial QuartzService class. Three private query helpers turn a period label into a start and
 * end timestamp and turn a comma-separated service id list into a quoted IN list. Each helper
 * opens its own MySqlDbConnectForQuartz and returns a DataSet holding one table.
 * ExecuteRestBuilderAsync loads a run setting and the ordered steps, then calls
 * CallWebRequestAsync once per step per iteration, passing the previous response (for its cookies)
 * and the variables the previous step produced. CallWebRequestAsync builds an HttpWebRequest in
 * one of three body modes, and CreateHeader adds the custom headers, filling in ${name}
 * placeholders from those variables.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Quartz;
using Backend.Models;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using Cookie = System.Net.Cookie;
using Backend.Repositories;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;


namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// Returns one row with the average and maximum response time and the average availability
        /// and apdex, each rounded to a whole number and 0 when no rows match. The rows are monitor
        /// records for the given services within the period.
        /// </summary>
        async Task<DataSet> GetTestSetMonitoringSummary(string connectionString, string period, string svcId)
        {
            DataSet ds = new DataSet();
            string startDate = string.Empty;
            string endDate = string.Empty;
            if (!string.IsNullOrEmpty(period))
            {
                // The four labels become day offsets of -7, -14, -21 and -27. Any other text is
                // passed to Double.Parse as is, so a numeric string such as "-3" also works.
                // Non-numeric text throws a FormatException before the try block, so it is not
                // logged here.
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
                // Both bounds use the local clock in the same yyyy-MM-dd HH:mm:ss form as the
                // literals in the query. With "1주" the window runs from seven days ago to now. If
                // period is empty, both dates stay empty and are inserted into the query
                // unchanged.
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(Double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }
            StringBuilder sb = new StringBuilder();
            // A null svcId throws here. Example: "A,B" becomes 'A','B' once the trailing comma is
            // trimmed, and an empty svcId gives a single ''.
            var arrSvcId = svcId.Split(',');
            foreach (var item in arrSvcId)
            {
                sb.Append("'");
                // Backslashes are doubled first and quotes second, so each id stays inside its
                // single-quoted MySQL literal. For example, O'Neil becomes 'O''Neil'.
                sb.Append(item.Replace("\\", "\\\\").Replace("'", "''"));
                sb.Append("',");
            }

            //30개의 API에 대해 모니터링하면 ESTABLISHED 연결은 2분에 360개 정도, 하루에 170만개 정도 생성되는 것으로 측정됨.
            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // IFNULL inside ROUND makes an empty window yield zeros instead of NULLs, so
                    // callers always get numeric columns.
                    string statement = "SELECT " +
                                       "ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As avgTime, " +
                                       "ROUND(IFNULL(MAX(A.RESPONSE_TIME),0),0) As maxTime, " +
                                       "ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, " +
                                       "ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                                       "FROM APIRUN_MONITOR A " +
                                       "WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' " +
                                       "AND A.SVCID IN (" + sb.ToString().TrimEnd(',') + ")";

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    // Because ?? binds looser than +, this logs only the inner exception's message
                    // when one exists. Otherwise it logs the outer message followed by the stack
                    // trace. The exception is then rethrown unchanged.
                    _logger.Error("GetPerfTestDefectList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }

                return ds;
            }
        }

        /// <summary>
        /// Builds the same window and IN list as the summary, but returns one row per service per
        /// calendar day. This gives daily points for a chart.
        /// </summary>
        async Task<DataSet> GetTestSetMonitoringSummaryChart(string connectionString, string period, string svcId)
        {
            DataSet ds = new DataSet();
            string startDate = string.Empty;
            string endDate = string.Empty;
            if (!string.IsNullOrEmpty(period))
            {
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
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(Double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }
            StringBuilder sb = new StringBuilder();
            var arrSvcId = svcId.Split(',');
            foreach (var item in arrSvcId)
            {
                sb.Append("'");
                sb.Append(item.Replace("\\", "\\\\").Replace("'", "''"));
                sb.Append("',");
            }

            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    string statement = string.Empty;

                    // SUBSTR(...,6,5) takes characters 6 to 10 of the yyyy-MM-dd form, which are
                    // the MM-dd label. Grouping uses the first 10 characters, the whole date, and
                    // rows are ordered newest day first.
                    statement = "SELECT " +
                                "SUBSTR(A.EXEC_DATE,6,5) As execdate, " +
                                "A.SVCID As svcid, " +
                                "ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, " +
                                "ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, " +
                                "ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                                "FROM APIRUN_MONITOR A " +
                                "WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' " +
                                "AND A.SVCID IN (" + sb.ToString().TrimEnd(',') + ") " +
                                "GROUP BY A.SVCID, LEFT(EXEC_DATE,10) " +
                                "ORDER BY LEFT(EXEC_DATE,10) DESC";

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetPerfTestDefectList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }

                return ds;
            }
        }

        /// <summary>
        /// Returns per-service averages joined with the service's type and business fields from
        /// APIRUN_SERVICE, one row per distinct combination of those fields. Monitor rows with no
        /// matching service are dropped by the inner join.
        /// </summary>
        async Task<DataSet> GetTestSetMonitoringSummaryList(string connectionString, string period, string svcId)
        {
            DataSet ds = new DataSet();
            string startDate = string.Empty;
            string endDate = string.Empty;
            if (!string.IsNullOrEmpty(period))
            {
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
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(Double.Parse(period)));
                endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }
            StringBuilder sb = new StringBuilder();
            var arrSvcId = svcId.Split(',');
            foreach (var item in arrSvcId)
            {
                sb.Append("'");
                sb.Append(item.Replace("\\", "\\\\").Replace("'", "''"));
                sb.Append("',");
            }

            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                try
                {
                    // The window and IN list filter is the same as in the summary and chart
                    // queries, so the three results cover the same set of monitor rows.
                    string statement = "SELECT " +
                                        "B.type As type, " +
                                        "B.biztype As biztype, " +
                                        "B.bizdetail As bizdetail, " +
                                        "B.svcid As svcid, " +
                                        "B.svcname As svcname, " +
                                        "ROUND(IFNULL(AVG(A.RESPONSE_TIME),0),0) As responseTime, " +
                                        "ROUND(IFNULL(AVG(A.AVAILABILITY),0),0) As availability, " +
                                        "ROUND(IFNULL(AVG(A.APDEX),0),0) As apdex " +
                                        "FROM APIRUN_MONITOR A " +
                                        "INNER JOIN APIRUN_SERVICE B ON A.SERVICE_ID = B.SERVICE_ID " +
                                        "WHERE A.EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' " +
                                        "AND A.SVCID IN (" + sb.ToString().TrimEnd(',') + ") " +
                                        "GROUP BY B.type, B.biztype, B.bizdetail, B.svcid, B.svcname";

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        ds.Tables.Add(dt);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("GetPerfTestDefectList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }

                return ds;
            }
        }

        /// <summary>
        /// Reads every row of APIRUN_ALERT_SETTING into AlertSetting objects, keeping each value as
        /// a string. The list is empty when the table has no rows.
        /// </summary>
        public async Task<List<AlertSetting>> GetAlertSettingAsync(string connectionString, bool hostListEnabled)
        {
            _logger.Info("GetAlertSettingAsync : Started");

            List<AlertSetting> modelList = new List<AlertSetting>();

            try
            {
                string statement = "SELECT ALERT_TYPE, ALERT_NAME, ALERT_ENABLED, ALERT_DURATION, ALERT_WARNING, ALERT_CRITICAL";

                // The optional host-list column is appended after the six fixed columns, so their
                // positions 0 to 5 do not move.
                if (hostListEnabled)
                {
                    statement += ", ALERT_HOST_LIST";
                }

                statement += " FROM APIRUN_ALERT_SETTING";

                _logger.Info("GetAlertSettingAsync statement : {statement}", statement);

                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                AlertSetting model = new AlertSetting();
                                // Values are read by position, so the SELECT column order must
                                // stay aligned with these indexes. A database NULL becomes an
                                // empty string through DBNull.ToString.
                                model.AlertType = row[0].ToString();
                                model.AlertName = row[1].ToString();
                                model.AlertEnabled = row[2].ToString();
                                model.AlertDuration = row[3].ToString();
                                model.AlertWarning = row[4].ToString();
                                model.AlertCritical = row[5].ToString();
                                modelList.Add(model);
                            }
                        }
                    }
                }

                _logger.Info("GetAlertSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetAlertSettingAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }


            return modelList;
        }

        /// <summary>
        /// Passes straight through to the repository and adds no logging or error handling of its
        /// own.
        /// </summary>
        public async Task<RestBuilder> GetRestBuilderListBySvc(string connectionString, string id)
        {
            return await _quartzRepository.GetRestBuilderListBySvc(connectionString, id);    
        }

        /// <summary>
        /// initEnabled is passed on so the repository can decide whether initialisation steps
        /// belong in the list.
        /// </summary>
        public async Task<List<RestBuilder>> GetRestBuilderList(string connectionString, string id, string testType, bool initEnabled)
        {
            return await _quartzRepository.GetRestBuilderList(connectionString, id, testType, initEnabled);
        }

        /// <summary>
        /// Runs every step of a test for the configured number of iterations and returns one result
        /// tuple per call, in call order. Each tuple holds the request headers, response headers,
        /// result text, summary, request body and variables. For runMode 1 or 2 it also saves an
        /// overall result.
        /// </summary>
        public async Task<List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>> ExecuteRestBuilderAsync(
            string connectionString, string id, string testCase, string testType, string testEnv, string buildNo, int runMode, string favoriteId)
        {
            _logger.Info("ExecuteRestBuilderAsync : Started");

            // The run starts as a success and becomes a failure once any step's summary reports
            // Result false. No later step can turn it back.
            string overallStatus = Util.TestStatus.성공.ToString();

            ServiceTestRunTimeSetting runTimeSetting = await _quartzRepository.GetRunTimeSettingAsync(connectionString, id, testType);
            // Only the exact value "Y" enables initialisation steps; any other value, including
            // null, disables them.
            bool initEnabled = runTimeSetting.InitYN == "Y" ? true : false;
            List<RestBuilder> rbList = await _quartzRepository.GetRestBuilderList(connectionString, id, testType, initEnabled);
            List<ResponseVariable> varList = new List<ResponseVariable>();
            StringBuilder sbTestResult = new StringBuilder();
            string testResult = string.Empty;
            int overallElapsedTime = 0;
            List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>> resList =
                new List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>();

            HttpWebResponse response = null;

            // An empty step list throws NotFoundException before the try block, so this method
            // does not log it.
            if (rbList.Count == 0)
            {
                throw new NotFoundException("테스트 대상 항목이 없습니다.");
            }

            try
            {
                //반복횟수 만큼 Step 호출
                for (int i = 0; i < int.Parse(runTimeSetting.Iteration); i++)
                {
                    // Steps with Service_Id "0" run only in the first iteration. Example: with
                    // Iteration "2" and steps [init, A, B], the calls are init, A, B, A, B, giving
                    // five entries in resList.
                    foreach (RestBuilder rb in rbList)
                    {
                        //초기화 스텝 여부 체크
                        if (rb.Service_Id == "0" && i > 0) continue;

                        //Step에 대한 웹서비스 CALL
                        Tuple<HttpWebResponse, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> reqResult = await CallWebRequestAsync(connectionString,
                                                                                                                                                    rb, response, varList, i, runMode, testEnv);
                        //웹서비스 Call 결과
                        response = reqResult.Item1;
                        // The HttpWebResponse is dropped from the returned tuple but kept in
                        // response, so the next step can reuse its cookies.
                        Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> res
                            = new Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>
                            (reqResult.Item2, reqResult.Item3, reqResult.Item4, reqResult.Item5, reqResult.Item6, reqResult.Item7);
                        resList.Add(res);
                        testResult = reqResult.Item4;
                        sbTestResult.Append(testResult);
                        // Each step receives the variable list returned by the step before it, so
                        // a later step can use values an earlier one extracted.
                        varList = reqResult.Item7;

                        // The failure text must match what the rest of the code expects for a
                        // failed status. sbTestResult joins every step's result text with no
                        // separator.
                        if (!reqResult.Item5.Result)
                        {
                            overallStatus = "실패";
                        }

                        // 본처리인 경우 경과시간 합침
                        if (reqResult.Item5.ApiType == "본처리")
                        {
                            // ElapsedTime is a string and is parsed as an integer, so a
                            // non-numeric value throws and aborts the whole run. Only steps whose
                            // ApiType is main processing add to the total.
                            overallElapsedTime += int.Parse(reqResult.Item5.ElapsedTime);
                        }

                        //ElapsedTime 업데이트
                        await _quartzRepository.UpdateAsync(connectionString, rb.Id, rb);
                    }
                }

                //테스트 결과 저장처리
                if (runMode == 1 || runMode == 2)
                {
                    // runMode 0 runs without saving. Modes 1 and 2 store the total elapsed time of
                    // the main-processing steps, the concatenated results and the overall status.
                    await _quartzRepository.SaveTestResultAsync(connectionString, id, testType, buildNo, overallElapsedTime, sbTestResult.ToString(),
                                                                 overallStatus, favoriteId);
                }
               

            }
            catch (Exception ex)
            {
                _logger.Error("ExecuteRestBuilderAsync Error:" + ex.Message);
                throw;
            }

            _logger.Info("ExecuteRestBuilderAsync : Ended");

            return resList;
        }

        /// <summary>
        /// Sends one HTTP request for step rb and returns the response together with the captured
        /// headers, result text, summary, request body and extracted variables. It writes
        /// ContentType and TestUrl back to rb, and the caller then persists rb.
        /// </summary>
        public async Task<Tuple<HttpWebResponse, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>> CallWebRequestAsync(string connectionString,
                                                                                                                                RestBuilder rb, HttpWebResponse _response, List<ResponseVariable> varList,
                                                                                                                                int seq, int runMode, string testEnv)
        {
            if (String.IsNullOrEmpty(rb.Method))
            {
                throw new BizException("메소드 유형을 선택한 후 수행하시기 바랍니다.");
            }
            _logger.Info("CallWebRequest : Started");
            string _postData = string.Empty;
            long _elapsedTime = 0;
            // The timeout is in milliseconds, so the default is 120 seconds unless a Timeout
            // header entry overrides it.
            int _timeout = 120000;
            string _userAgent = String.Empty;
            string _accept = String.Empty;
            string _acceptLanguage = String.Empty;

            // RequestHeader holds entries separated by '@'. Each entry is split on ':' with the
            // name at index 1 and the value at index 2, and index 0 is not used here. Example:
            // "1:Timeout:30000@2:Accept:application/json" sets a 30-second timeout and the Accept
            // value. An entry with fewer than three segments throws IndexOutOfRangeException, and
            // a value containing ':' keeps only the text before it.
            if (!String.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
            {
                if (rb.RequestHeader.Contains("@"))
                {
                    foreach (string header in rb.RequestHeader.Split('@'))
                    {
                        // Only these five names are applied to request properties here.
                        // CreateHeader excludes the same five names, so none of them is added
                        // twice.
                        if (header.Split(':')[1].ToString() == "Content-Type")
                        {
                            rb.ContentType = header.Split(':')[2].ToString();
                        }
                        else if (header.Split(':')[1].ToString() == "Timeout")
                        {
                            _timeout = int.Parse(header.Split(':')[2].ToString());
                        }
                        else if (header.Split(':')[1].ToString() == "User-Agent")
                        {
                            _userAgent = header.Split(':')[2].ToString();
                        }
                        else if (header.Split(':')[1].ToString() == "Accept")
                        {
                            _accept = header.Split(':')[2].ToString();
                        }
                        else if (header.Split(':')[1].ToString() == "Accept-Language")
                        {
                            _acceptLanguage = header.Split(':')[2].ToString();
                        }
                    }
                }
                else
                {
                    // With no '@' separator, the whole string is treated as a single entry using
                    // the same rules as the loop above.
                    if (rb.RequestHeader.Split(':')[1].ToString() == "Content-Type")
                    {
                        rb.ContentType = rb.RequestHeader.Split(':')[2].ToString();
                    }
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Timeout")
                    {
                        _timeout = int.Parse(rb.RequestHeader.Split(':')[2].ToString());
                    }
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "User-Agent")
                    {
                        _userAgent = rb.RequestHeader.Split(':')[2].ToString();
                    }
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Accept")
                    {
                        _accept = rb.RequestHeader.Split(':')[2].ToString();
                    }
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Accept-Language")
                    {
                        _acceptLanguage = rb.RequestHeader.Split(':')[2].ToString();
                    }
                }

            }

            ResponseSummary resSummary = new ResponseSummary();
            List<ResponseHeader> reqHeader = new List<ResponseHeader>();
            List<ResponseHeader> resHeader = new List<ResponseHeader>();
            List<ResponseVariable> resVariable = new List<ResponseVariable>();
            string testResult = string.Empty;

            // ServicePointManager settings are static, so these lines change connection reuse, the
            // allowed TLS version and certificate checking for every HttpWebRequest in the
            // process. They do not apply only to this call.
            ServicePointManager.MaxServicePointIdleTime = 1000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback returns true only when there are no SSL policy errors, so a certificate
            // that fails validation makes the request throw.
            ServicePointManager.ServerCertificateValidationCallback = (a, c, e, f) => f == SslPolicyErrors.None;

            //Exception발생시 사용위해 변수 선언
            string reqBody = string.Empty;//request body
            HttpWebRequest _request;

            try
            {
                //Test URL 추가        
                string testUrl = await _quartzRepository.SetRealUrlWithEnvironmentAsync(connectionString, rb, testEnv);

                // When the step has query strings, parameter and variable substitution happens on
                // the resolved environment URL before it is parsed. new Uri throws
                // UriFormatException for a relative or malformed URL, and the general catch below
                // logs and rethrows it.
                if (rb.QueryStrings.Count > 0)
                {
                    rb.TestUrl = new Uri(_quartzRepository.ChangeUrlWithQueryParamAsync(testUrl, rb.QueryStrings, rb.ParamData, seq, varList));
                }
                else
                {
                    rb.TestUrl = new Uri(testUrl);
                }

                string host = rb.TestUrl.Host + ":" + rb.TestUrl.Port.ToString();

                // Cookies from the previous step's response are added to the shared _cookies
                // container that every request here uses. This lets a login step's session carry
                // into later steps.
                if (_response != null && _response.Cookies.Count > 0)
                {
                    foreach (Cookie cookie in _response.Cookies)
                    {
                        // A Secure cookie is only sent to https URIs, so these carried cookies are
                        // not sent to plain http endpoints.
                        cookie.Secure = true;
                        _cookies.Add(cookie);
                    }

                }

                ///Request Header//
                if (String.IsNullOrEmpty(rb.BinaryFile) && String.IsNullOrEmpty(rb.PostDataDb))
                {
                    //IIS 보안콘솔 등록 필요                
                    _request = (HttpWebRequest)WebRequest.Create(rb.TestUrl);
                    _request.Method = rb.Method;
                    _request.Accept = _accept;
                    _request.ContentType = rb.ContentType;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = true;
                    _request.AllowAutoRedirect = true;
                    _request.CookieContainer = _cookies;

                    // Without a body, any method other than GET sends an explicit Content-Length
                    // of 0.
                    if (rb.Method != "GET")
                    {
                        _request.ContentLength = 0;
                    }

                    _request.Host = host;
                    reqHeader = CreateHeader(_request, rb, varList, seq);
                    // In this mode the recorded request body is the path and query, because there
                    // is no payload.
                    reqBody = _request.RequestUri.PathAndQuery;
                }
                else if (!string.IsNullOrEmpty(rb.BinaryFile) && String.IsNullOrEmpty(rb.PostDataDb))
                {
                    // The boundary is fixed, so it must not occur inside the uploaded file bytes.
                    string boundary = "**boundaryline**";
                    rb.ContentType = "multipart/form-data; boundary=" + boundary;

                    List<byte[]> fileList = new List<byte[]>();

                    if (rb.BinaryFile.Contains(","))
                    {

                        foreach (string fileName in rb.BinaryFile.Split(','))
                        {
                            // Each BinaryFile entry is in prefix:path form, and only the part
                            // after the first ':' is used as the path. Entries are
                            // comma-separated.
                            fileList.Add(Util.ReadFileToBoundary(fileName.Split(':')[1], boundary));
                        }
                    }
                    else
                    {
                        fileList.Add(Util.ReadFileToBoundary(rb.BinaryFile.Split(':')[1], boundary));
                    }

                    // The closing boundary is ASCII "\r\n--" + boundary + "--", which is 22 bytes
                    // long.
                    byte[] endboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");

                    _request = (HttpWebRequest)WebRequest.Create(rb.TestUrl);
                    _request.Method = rb.Method;
                    _request.ContentType = rb.ContentType;
                    // ContentLength must be set before GetRequestStream and must equal the bytes
                    // written. Example: files of 100 and 200 bytes give 100 + 200 + 22 = 322.
                    _request.ContentLength = fileList.Sum(x => x.Length) + endboundary.Length;
                    _request.Accept = _accept;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = true;
                    _request.AllowAutoRedirect = true;
                    _request.CookieContainer = _cookies;
                    _request.Host = host;

                    // The body is written before the stopwatch starts, so upload time is not
                    // counted in the elapsed time. reqBody stays empty for file uploads.
                    using (Stream stream = _request.GetRequestStream())
                    {
                        foreach (byte[] file in fileList)
                        {
                            stream.Write(file, 0, file.Length);
                        }
                        stream.Write(endboundary, 0, endboundary.Length);
                    }
                    reqHeader = CreateHeader(_request, rb, varList, seq);
                }
                //Post DB일 경우
                else
                {
                    // The stored post data has its parameters and variables substituted for this
                    // iteration before anything is sent.
                    _postData = _quartzRepository.ChangePostDataWithParamAsync(rb, varList, rb.ParamData, seq);

                    _request = (HttpWebRequest)WebRequest.Create(rb.TestUrl);
                    _request.Method = rb.Method;
                    _request.ContentType = rb.ContentType;
                    _request.Accept = _accept;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = true;
                    _request.AllowAutoRedirect = true;
                    _request.CookieContainer = _cookies;
                    _request.Host = host;
                    reqHeader = CreateHeader(_request, rb, varList, seq);
                    reqBody = _postData;

                    // An empty payload sends no body and leaves ContentLength unset.
                    if (!string.IsNullOrEmpty(_postData))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(_postData);
                        // ContentLength counts UTF-8 bytes, not characters. A single Hangul
                        // syllable is 3 bytes.
                        _request.ContentLength = data.Length;

                        //실행모드가 REST Builder 화면 단위 테스트 및 테스트셋 실행 경우
                        if (runMode == 0 || runMode == 1)
                        {
                            // runMode 0 and 1 use the async stream and response calls. Other modes
                            // use the blocking calls, and the bytes written are the same either
                            // way.
                            using (Stream reqStream = await _request.GetRequestStreamAsync())
                            {
                                reqStream.Write(data, 0, data.Length);
                            }
                        }
                        else
                        {
                            using (Stream reqStream = _request.GetRequestStream())
                            {
                                reqStream.Write(data, 0, data.Length);
                            }
                        }
                    }
                }

                // The stopwatch covers only the wait for the response, from sending to the arrival
                // of the response headers.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                if (runMode == 0 || runMode == 1)
                {
                    _response = (HttpWebResponse)await _request.GetResponseAsync();
                }
                else
                {
                    _response = (HttpWebResponse)_request.GetResponse();
                }

                // If GetResponse throws, these lines never run, so the error paths below keep an
                // elapsed time of 0.
                stopwatch.Stop();
                _elapsedTime = stopwatch.ElapsedMilliseconds;

                _logger.Info("CallWebRequest Request Ended");
                _logger.Info("#########################################################");

                    // GetResponseMessage turns the response into response headers, result text,
                    // summary and extracted variables, using the step and elapsed time.
                    Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> resMesg =
                        GetResponseMessage(_response, rb, _elapsedTime, seq);
                resHeader = resMesg.Item1;
                testResult = resMesg.Item2;
                resSummary = resMesg.Item3;
                resVariable = resMesg.Item4;

                _logger.Info("CallWebRequest : Ended");
            }
            catch (WebException ex)
            {
                // A ProtocolError means the server replied with an error status. That response is
                // still parsed as a step result instead of being thrown, so an HTTP error shows up
                // as a result and not as an exception.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse err = ex.Response as HttpWebResponse;

                    if (err != null)
                    {
                        // The error body is read fully for the log message before the same
                        // response is handed to GetResponseMessage.
                        string errResponse = new StreamReader(err.GetResponseStream()).ReadToEnd();
                        var txtResults = $"{err.StatusDescription} {errResponse}";
                        _logger.Error("callWebRequest Error:" + txtResults);
                        
                            // _response is not reassigned on this path, so the method returns the
                            // previous step's response, and its cookies are carried forward again.
                            Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> resMesg =
                                GetResponseMessage(err, rb, _elapsedTime, seq);
                        resHeader = resMesg.Item1;
                        testResult = resMesg.Item2;
                        resSummary = resMesg.Item3;
                        resVariable = resMesg.Item4;
                    }
                }
                else
                {
                    // These statuses and Timeout are replaced by BizException with user-facing
                    // messages. They are thrown from inside this catch, so the general catch below
                    // does not log them.
                    if (ex.Status == WebExceptionStatus.ConnectFailure ||
                        ex.Status == WebExceptionStatus.NameResolutionFailure ||
                        ex.Status == WebExceptionStatus.UnknownError)
                    {
                        throw new BizException("서버 접속에 문제가 있습니다.");
                    }

                    if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        throw new BizException("처리 시간이 초과되었습니다.");
                    }

                    // Any other WebException status is logged and rethrown as is. A ProtocolError
                    // with no response object falls through and returns empty lists and a new
                    // summary.
                    _logger.Error("callWebRequest Error:" + ex.Message);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Errors that are not WebException, such as a bad URL or a header parse failure,
                // are logged with their message only and then rethrown.
                _logger.Error("callWebRequest Error:" + ex.Message);
                throw;
            }

            // The items are the response, request headers, response headers, result text, summary,
            // request body and variables, in that order. ExecuteRestBuilderAsync reads them by
            // this position.
            return new Tuple<HttpWebResponse, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>(
                _response, reqHeader, resHeader, testResult, resSummary, reqBody, resVariable);
        }

        /// <summary>
        /// Adds the custom request headers from rb.RequestHeader, then returns a snapshot of the
        /// request's header collection tagged with the step, URL and sequence.
        /// </summary>
        private List<ResponseHeader> CreateHeader(HttpWebRequest request, RestBuilder rb, List<ResponseVariable> varList, int seq)
        {
            List<ResponseHeader> reqHeader = new List<ResponseHeader>();

            //request header가 있을 경우
            if (!string.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
            {
                foreach (string header in rb.RequestHeader.Split('@'))
                {
                    // A header whose value contains both "${" and "}" is a template. A value with
                    // neither is added literally, and a value with only one of the two matches
                    // neither branch and is not added.
                    if (header.Split(':')[1] != "Content-Type"
                       && header.Split(':')[1] != "Timeout"
                       && header.Split(':')[1] != "User-Agent"
                       && header.Split(':')[1] != "Accept"
                       && header.Split(':')[1] != "Accept-Language"
                       && header.Split(':')[2].Contains("${")
                       && header.Split(':')[2].Contains("}"))
                    {
                        // The name runs from after the first "${" up to the first "}". If "}"
                        // comes before "${", the computed length is negative and Substring throws.
                        string varName = header.Split(':')[2].Substring(header.Split(':')[2].IndexOf("${") + 2, header.Split(':')[2].IndexOf("}") - header.Split(':')[2].IndexOf("${") - 2);
                        if (varList != null)
                        {
                            foreach (ResponseVariable var in varList)
                            {
                                if (varName == var.VariableName)
                                {
                                    // Example: "1:Authorization:Bearer ${token}" with token = abc
                                    // adds Authorization: Bearer abc. When no variable has that
                                    // name, the header is left out.
                                    string varValue = header.Split(':')[2].Replace("${" + varName + "}", var.VariableValue);
                                    request.Headers.Add(header.Split(':')[1], varValue);
                                }
                            }
                        }
                    }
                    else if (header.Split(':')[1] != "Content-Type"
                            && header.Split(':')[1] != "Timeout"
                            && header.Split(':')[1] != "User-Agent"
                            && header.Split(':')[1] != "Accept"
                            && header.Split(':')[1] != "Accept-Language"
                            && !header.Split(':')[2].Contains("${")
                            && !header.Split(':')[2].Contains("}"))
                    {
                        // The literal value is whatever follows the second ':', so a value
                        // containing ':' is cut at that point.
                        request.Headers.Add(header.Split(':')[1], header.Split(':')[2]);
                    }
                }

                // Every header in request.Headers at this point is recorded, not only those added
                // above. When RequestHeader is empty or has no ':', nothing is recorded and the
                // list comes back empty.
                if (request.Headers.Count > 0)
                {
                    for (int j = 0; j < request.Headers.Count; j++)
                    {
                        ResponseHeader areqs = new ResponseHeader();
                        areqs.Step = rb.Step;
                        areqs.Url = rb.TestUrl.AbsoluteUri;
                        areqs.Seq = seq.ToString();
                        areqs.HeaderKey = request.Headers.Keys[j].ToString();
                        areqs.HeaderValue = request.Headers[j].ToString();
                        reqHeader.Add(areqs);
                    }
                }
            }
            return reqHeader;
        }
    }
}
