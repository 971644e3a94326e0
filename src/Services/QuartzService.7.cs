/*
 * Runs a JMeter scenario test as an external process and turns its CSV output into stored results,
 * parses single HTTP responses into header rows, a log block, a summary and extracted variables,
 * and passes scheduled statistics and summary updates through to `_quartzRepository`.
 * `RunScenario` checks its inputs, builds the .jmx, CSV and HTML paths under the project folder,
 * launches `jmeter.bat` and waits for it to exit. It then hands off to `JMeterProcess_Exited`,
 * which zips the HTML report, saves it as an attachment and converts the CSV through `ExportCSV`
 * before calling `UpdateTestResult`. If the CSV is missing, `StopTestScenario` runs JMeter's
 * `shutdown.cmd` first and an error is raised. Both launch paths act only when the tool setting's
 * `TestTool` is "JM".
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using Backend.Repositories;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Backend.Services
{
    public partial class QuartzService : IQuartzService
    {
        /// <summary>
        /// One static NLog logger named after the class, shared by every instance and by the other
        /// parts of this partial class.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the headers, a formatted log block, a summary and any extracted variables for
        /// one response. As a side effect it sets `rb.Status` from the verification check. `seq` is
        /// stamped on the header and summary rows, while the variable rows carry their own sequence
        /// numbers.
        /// </summary>
        private Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> GetResponseMessage(HttpWebResponse response, Backend.Models.RestBuilder rb, long elapsedTime, int seq)
        {
            if (response == null)
            {
                // A null response is rejected before anything is logged or read.
                throw new ArgumentException("Response 객체가 없습니다.");
            }

            _logger.Info("GetResponseHeader : Started");

            List<ResponseHeader> resHeaders = new List<ResponseHeader>();
            List<ResponseVariable> resVariables = new List<ResponseVariable>();
            ResponseSummary summary = new ResponseSummary();

            string strLog = string.Empty;
            StringBuilder strBuilder = new StringBuilder();

            string sResponseBody = string.Empty;
            bool verificationResult = true;

            string sVariableName = String.Empty;
            string sVariableValue = String.Empty;

            // The whole header collection is flattened to one string here. The JSON check further
            // down searches this string for "application/json", not the Content-Type header alone.
            string sResponseHeaders = response.Headers.ToString();

            _logger.Info(string.Format("CallWebRequest Response Header: {0}", sResponseHeaders));

            try
            {
                if (response.Headers.Count > 0)
                {
                    // Headers are read by position, so `Keys[i]` and `Headers[i]` always refer to
                    // the same entry.
                    for (int i = 0; i < response.Headers.Count; i++)
                    {
                        ResponseHeader resHeader = new ResponseHeader();
                        resHeader.Step = rb.Step;
                        resHeader.Seq = seq.ToString();
                        resHeader.HeaderKey = response.Headers.Keys[i].ToString();
                        resHeader.HeaderValue = response.Headers[i].ToString();
                        resHeaders.Add(resHeader);
                    }
                }

                Stream st = response.GetResponseStream();

                // When Content-Encoding names gzip or deflate (matched case-insensitively), the
                // raw stream is wrapped in a decompressor so the reader gets plain text. Any other
                // encoding is read as-is.
                if(response.ContentEncoding != null)
                {
                    if (response.ContentEncoding.ToLower().Contains("gzip"))
                        st = new GZipStream(st, CompressionMode.Decompress);
                    else if (response.ContentEncoding.ToLower().Contains("deflate"))
                        st = new DeflateStream(st, CompressionMode.Decompress);
                }

                // The `true` argument lets a byte-order mark override the UTF-8 default. Disposing
                // the reader also disposes the wrapped response stream.
                using (StreamReader reader = new StreamReader(st, Encoding.GetEncoding("UTF-8"), true))
                {
                    // The body is read only for status 200. Any other status records just the
                    // status description, so verification and variable extraction then run against
                    // that text.
                    if(response.StatusCode.ToString() == "OK")
                    {
                        sResponseBody = reader.ReadToEnd();
                    }
                    else
                        sResponseBody = response.StatusDescription;

                    _logger.Info(string.Format("CallWebRequest Response Body: {0}", sResponseBody));
                    // With no configured verification, the literal text "No Assertion" must appear
                    // in the body for the check to pass. Otherwise the configured text is matched
                    // as a plain substring.
                    string verify = string.IsNullOrEmpty(rb.Verification) ? "No Assertion" : rb.Verification;
                    verificationResult = sResponseBody.ToString().Contains(verify);
                    _logger.Info(string.Format("CallWebRequest Response VerificationResult: {0}", verificationResult));

                    rb.Status = verificationResult ? Util.TestStatus.성공.ToString() : Util.TestStatus.실패.ToString();

                    strBuilder.Append(string.Format("[{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    strBuilder.Append($" {rb.Step} Log Start]\r\n");

                    // The body is re-indented only when the headers mention application/json, the
                    // body has a matching pair of braces or brackets, and it contains no "{}" or
                    // "[]" anywhere. Bodies that fail any of these are logged verbatim.
                    if (sResponseHeaders.Contains("application/json") && ((sResponseBody.Contains("{") && sResponseBody.Contains("}")) || (sResponseBody.Contains("[") && sResponseBody.Contains("]"))) && !sResponseBody.Contains("{}") && !sResponseBody.Contains("[]"))
                    {
                        // `JToken.Parse` followed by `ToString()` re-serializes the JSON with
                        // Newtonsoft's default indentation. A body that passes the character
                        // checks but is not valid JSON throws here.
                        dynamic dynamicResponseBody = JToken.Parse(sResponseBody);
                        strBuilder.Append(string.Format("{0}\r\n", dynamicResponseBody.ToString()));
                    }
                    else
                    {
                        strBuilder.Append(string.Format("{0}\r\n", sResponseBody));
                    }

                    strBuilder.Append(string.Format("[{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    // The end line records the HTTP status, the raw verification text, the pass or
                    // fail status just set on `rb`, and the elapsed time as passed in by the
                    // caller.
                    strBuilder.Append($" {rb.Step} Log End][Status: {response.StatusCode} | Assertion({rb.Verification}): {rb.Status} | Time: {elapsedTime}]\r\n");                    

                    strLog = strBuilder.ToString();
                    strLog += System.Environment.NewLine;

                    summary.Seq = seq.ToString();
                    summary.ApiType = rb.ApiType;
                    summary.Id = rb.Id;
                    summary.Step = rb.Step;
                    summary.Url = rb.TestUrl.ToString();
                    summary.StatusCode = response.StatusCode.ToString();
                    summary.Result = verificationResult;
                    summary.ElapsedTime = elapsedTime.ToString();
                    // Variable rules have two formats, picked by whether the © separator appears.
                    // Each rule names a variable and gives a start marker and an end marker; the
                    // value is the text between the first start marker and the next end marker.
                    if (!string.IsNullOrEmpty(rb.Variable))
                    {
                        if (rb.Variable.Contains("©"))
                        {
                            string[] sRbVariables = rb.Variable.Split('©');
                            // The last segment after splitting on © is not processed, so a list
                            // like "a-x-y©b-p-q©" yields three segments and extracts two
                            // variables. Segment fields are name, start marker and end marker at
                            // positions 0, 1 and 2.
                            for (int j = 0; j < sRbVariables.Length - 1; j++)
                            {
                                string[] sVariable = sRbVariables[j].Split('-');
                                sVariableName = sVariable[0].ToString(); ;
                                int ind = sResponseBody.IndexOf(sVariable[1].ToString());
                                if (ind != -1)
                                {
                                    ind += sVariable[1].ToString().Length;
                                    // `ind2` is measured from the end of the start marker. Taking
                                    // `ind2` characters from `ind` therefore cuts exactly up to
                                    // the end marker. Example: the body "id=42;" with start "id="
                                    // and end ";" gives ind 3, ind2 2, value "42".
                                    string cutted = sResponseBody.Substring(ind, sResponseBody.Length - ind);
                                    int ind2 = cutted.IndexOf(sVariable[2].ToString());
                                    if (ind2 != -1)
                                    {
                                        // A rule whose start or end marker is not found is skipped
                                        // silently, and no row is added for it.
                                        sVariableValue = sResponseBody.Substring(ind, ind2);
                                        var resVariable = new ResponseVariable();
                                        // Here the sequence is the zero-based segment index, not
                                        // `seq`.
                                        resVariable.Seq = j.ToString();
                                        resVariable.Step = rb.Step;
                                        resVariable.VariableName = sVariableName;
                                        resVariable.VariableValue = sVariableValue;
                                        resVariables.Add(resVariable);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without ©, the fields sit one position later: name at 1, start
                            // marker at 2, end marker at 3. Field 0 is ignored.
                            string[] sVariable = rb.Variable.Split('-');
                            sVariableName = sVariable[1].ToString();
                            int ind = sResponseBody.IndexOf(sVariable[2].ToString());
                            if (ind != -1)
                            {
                                ind += sVariable[2].ToString().Length;
                                string cutted = sResponseBody.Substring(ind, sResponseBody.Length - ind);
                                int ind2 = cutted.IndexOf(sVariable[3].ToString());
                                if (ind2 != -1)
                                {
                                    sVariableValue = sResponseBody.Substring(ind, ind2);
                                    var resVariable = new ResponseVariable();
                                    resVariable.Seq = "1";
                                    resVariable.Step = rb.Step;
                                    resVariable.VariableName = sVariableName;
                                    resVariable.VariableValue = sVariableValue;
                                    resVariables.Add(resVariable);
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Because `??` binds tighter than `+`, the stack trace is appended only when there
                // is no inner exception. In both cases the exception is rethrown unchanged.
                _logger.Error("GetResponseHeader Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.Info("GetResponseHeader : Ended");

            return Tuple.Create(resHeaders, strLog, summary, resVariables);
        }

        /// <summary>
        /// The update and summary methods below forward the connection string to
        /// `_quartzRepository` and return its result directly.
        /// </summary>
        public async Task<bool> UpdateMonitoringStatistics(string connectionString)
        {
            return await _quartzRepository.UpdateMonitoringStatistics(connectionString);
        }

        public async Task<bool> UpdateScenarioTestSummaryAsync(string connectionString)
        {
            return await _quartzRepository.UpdateScenarioTestSummaryAsync(connectionString);
        }

        public async Task<bool> UpdateServiceTestSummaryAsync(string connectionString)
        {
            return await _quartzRepository.UpdateServiceTestSummaryAsync(connectionString);
        }

        public async Task<bool> UpdateTuningSummaryAsync(string connectionString)
        {
            return await _quartzRepository.UpdateTuningSummaryAsync(connectionString);
        }

        /// <summary>
        /// 시나리오 테스트 실행
        /// </summary>
        public async Task<string> RunScenario(string projectName, string connectionString, string testId, string testCase, string testType, string agentList)
        {
            // The null/empty checks must run before `EnsurePathSegment`, which calls `IndexOfAny`
            // and would throw on null.
            if (string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(testId.ToString()) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
            {
                throw new BizException("projectName, connectionString, testInfo_Id, funName, testType 중 누락된 정보가 있습니다.");
            }

            // Each of these values becomes a folder or file name segment and is also embedded in
            // quoted JMeter arguments, so each is restricted to a single plain name.
            EnsurePathSegment(projectName, "projectName");
            EnsurePathSegment(testId, "testId");
            EnsurePathSegment(testCase, "testCase");
            EnsurePathSegment(testType, "testType");

            _logger.Info("RunScenario : Started");

            string output = string.Empty;

            bool bTestResultEnabled = true;

            ToolSetting ti = await _quartzRepository.GetToolSetting(connectionString);
            string folderPath = await _quartzRepository.GetProjectFolderPath(connectionString);

            // For any tool other than "JM", nothing is run and an empty string is returned.
            if (ti.TestTool == "JM")
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                    using (System.Diagnostics.Process process_ = new System.Diagnostics.Process())
                    {
                        process_.StartInfo = psi;

                        // The path is built with a backslash separator, so the tool path is
                        // expected to be a Windows JMeter install directory.
                        psi.FileName = string.Format(@"{0}\bin\jmeter.bat", ti.TestToolPath);
                        psi.CreateNoWindow = false;
                        psi.RedirectStandardOutput = true;
                        psi.RedirectStandardError = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                        process_.EnableRaisingEvents = false;

                        string fileName = string.Empty;
                        // The file name depends on the test type. For target load and overload,
                        // `testId` is also replaced by "0" or "-1", and that replaced value is
                        // what `JMeterProcess_Exited` later saves results and the attachment
                        // under. For any other type, `fileName` stays empty.
                        switch (testType)
                        {
                            case "단위부하":
                                fileName = testId + "_" + testCase;
                                break;
                            case "목표부하":
                                fileName = projectName + "_목표부하";
                                testId = "0";
                                break;
                            case "과부하":
                                fileName = projectName + "_과부하";
                                testId = "-1";
                                break;
                        }

                        // Scenario files live under
                        // `<folder>/<project>/200_설계/230_시나리오설계/<testType>/<fileName>.jmx`.
                        // Results go under `400_평가/410_결과수집/<testType>/<fileName>`.
                        if (!System.IO.File.Exists(System.IO.Path.Combine(folderPath, projectName, "200_설계", "230_시나리오설계", testType, fileName + ".jmx")))
                        {
                            throw new NotFoundException("테스트 대상 jmx 파일이 없습니다.");
                        }

                        // The HTML output folder is created before launch. Its name and the CSV
                        // name both carry a month-day-hour-minute stamp taken from the current
                        // time.
                        Backend.Helpers.FileMgmt.FolderCreate(System.IO.Path.Combine(folderPath, projectName, "400_평가", "410_결과수집", testType, fileName, "HTML_" + DateTime.Now.ToString("MMddHHmm")));

                        string jmxFile = System.IO.Path.Combine(folderPath, projectName, "200_설계", "230_시나리오설계", testType, fileName + ".jmx");
                        string htmlPath = System.IO.Path.Combine(folderPath, projectName, "400_평가", "410_결과수집", testType, fileName, "HTML_" + DateTime.Now.ToString("MMddHHmm"));
                        string testResult = System.IO.Path.Combine(folderPath, projectName, "400_평가", "410_결과수집", testType, fileName, fileName + "_" + DateTime.Now.ToString("MMddHHmm") + ".csv");
                        

                        // This start time is passed on to `UpdateTestResult` along with the other
                        // run details.
                        string startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                        // Remote agents are used only when a list is given and it differs from
                        // this machine's address. The list must consist of letters, digits and `.
                        // : , _ - [ ]` before it is placed unquoted after `-R`.
                        if (!string.IsNullOrEmpty(agentList) && agentList != Util.GetIP())
                        {
                            if (!Regex.IsMatch(agentList, @"^[A-Za-z0-9.:,_\-\[\]]+$"))
                            {
                                throw new BizException("agentList 형식이 올바르지 않습니다.");
                            }

                            // `-n` runs JMeter without a GUI, `-t` names the test plan, `-l` names
                            // the CSV result log, and `-e -o` generate the HTML dashboard into
                            // `htmlPath`. The timestamp format property makes the CSV's first
                            // column a readable date.
                            psi.Arguments = string.Format(@"-R {0} -D JVM_ARGS="" - Xms1024m - Xmx2048m"" -n -t ""{1}"" -l ""{2}"" -e -o ""{3}"" -Jjmeter.save.saveservice.timestamp_format=""yyyy-MM-dd HH:mm:ss""", agentList, jmxFile, testResult, htmlPath);
                        }
                        else
                        {
                            psi.Arguments = string.Format(@"-D JVM_ARGS="" - Xms1024m - Xmx2048m"" -n -t ""{0}"" -l ""{1}"" -e -o ""{2}"" -Jjmeter.save.saveservice.timestamp_format=""yyyy-MM-dd HH:mm:ss""", jmxFile, testResult, htmlPath);
                        }


                        _logger.Info("RunScenario psi.Arguments : " + psi.Arguments);

                        // The call blocks until JMeter exits, and only then are the redirected
                        // output streams read.
                        process_.Start();
                        process_.WaitForExit();

                        _logger.Info("RunScenario Jmeter Started");                        

                        using (StreamReader reader = process_.StandardOutput)
                        {
                            output = reader.ReadToEnd();
                            Console.WriteLine("RunScenario StandardOutput: " + output);
                            _logger.Info("RunScenario StandardOutput : " + output);
                        }
                        using (StreamReader reader = process_.StandardError)
                        {
                            // `output` is overwritten with the standard error text, so that text,
                            // often empty, is what the method returns on success.
                            output = reader.ReadToEnd();
                            Console.WriteLine("RunScenario StandardError: " + output);
                            _logger.Info("RunScenario StandardError : " + output);

                            // A busy-engine message returns an "Error :" string and skips result
                            // processing entirely.
                            if (output.Contains("Engine is busy - please try later"))
                            {
                                return "Error : " + output;
                            }
                        }

                        if (bTestResultEnabled)
                        {
                            // Result processing is awaited, so `RunScenario` completes only after
                            // the CSV is stored. Its boolean result is not used here.
                            await JMeterProcess_Exited(connectionString, projectName, testId.ToString(), testCase, testType, startTime, testResult, htmlPath);
                        }
                    }
                }

                catch (Exception ex)
                {
                    _logger.Error("RunScenario Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
            }

            _logger.Info("RunScenario : Ended");
            return output;
        }

        /// <summary>
        /// Rejects file-name-invalid characters, double quotes, "." and "..". Quotes are tested
        /// separately because `GetInvalidFileNameChars` varies by platform, and the values end up
        /// inside quoted command-line arguments. The caller must ensure `value` is not null.
        /// </summary>
        private static void EnsurePathSegment(string value, string name)
        {
            if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || value.IndexOf('"') >= 0 || value == "." || value == "..")
            {
                throw new BizException($"{name} 형식이 올바르지 않습니다.");
            }
        }

        /// <summary>
        /// Called after JMeter exits. A missing CSV means the run failed, so the JMeter shutdown
        /// script is run and a `BizException` is thrown. Every path that completes returns false,
        /// because `result` is never reassigned.
        /// </summary>
        public async Task<bool> JMeterProcess_Exited(string connectionString, string projectName, string testId, string testCase, string testType, string startTime, string testResult, string htmlPath)
        {
            if (!System.IO.File.Exists(testResult))
            {
                await StopTestScenario(connectionString);
                throw new BizException("테스트 수행 도중 오류가 발생했습니다. 테스트 종료 된 후 다시 시작하시기 바랍니다.");
            }

            _logger.Info("JMeterProcess_Exited : Started");

            bool result = false;

            try
            {
                string zipPath = htmlPath + ".zip";

                // The HTML dashboard folder is zipped next to itself as `<htmlPath>.zip` and
                // stored as an attachment under `testId`. The same zip path is passed for both
                // path arguments.
                if (Directory.Exists(htmlPath))
                {
                    Util.ZipDirectory(htmlPath, zipPath);
                    await _quartzRepository.SaveAttachment(connectionString, testId, "testmanager", zipPath, zipPath);
                }                

                if (System.IO.File.Exists(testResult))
                {
                    // Results are written to the repository only when the CSV has at least one
                    // data row. A header-only file is accepted without any update.
                    using (DataTable dtExportCSV = ExportCSV(testResult))
                    {
                        if (dtExportCSV.Rows.Count > 0)
                        {
                            if (await _quartzRepository.UpdateTestResult(connectionString, projectName, dtExportCSV, testId, testCase, testType, startTime, testResult))
                            {
                                Console.WriteLine("테스트 결과가 저장되었습니다.");
                                _logger.Info("테스트 결과가 저장되었습니다.");
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("테스트 결과 파일이 없습니다.");
                    _logger.Info("테스트 결과 파일이 없습니다.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("JMeterProcess_Exited Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.Info("JMeterProcess_Exited : Ended");
            return result;
        }

        /// <summary>
        /// 테스트 시나리오 중지
        /// </summary>
        public async Task<bool> StopTestScenario(string connectionString)
        {
            _logger.Info("StopTestScenario : Started");

            ToolSetting ti = await _quartzRepository.GetToolSetting(connectionString);

            // Only the "JM" tool has a stop action. Every path that does not throw returns true,
            // whether or not a script ran.
            if (ti.TestTool == "JM")
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                    using (System.Diagnostics.Process process_ = new System.Diagnostics.Process())
                    {
                        process_.StartInfo = psi;

                        // JMeter's `shutdown.cmd` asks running non-GUI tests to stop. It is
                        // started only if present and is not waited on.
                        psi.FileName = string.Format(@"{0}\bin\shutdown.cmd", ti.TestToolPath);
                        psi.CreateNoWindow = true;
                        psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                        process_.EnableRaisingEvents = false;

                        if (System.IO.File.Exists(psi.FileName))
                        {
                            process_.Start();
                        }
                    }
                }

                catch (Exception ex)
                {
                    _logger.Error("StopTestScenario Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
            }

            _logger.Info("StopTestScenario : Ended");
            return true;
        }

        /// <summary>
        /// jmeter csv 파일을 datatable 형식으로 변환
        /// </summary>
        public DataTable ExportCSV(string logfile)
        {
            DataTable jmeter_report = new DataTable("jmeter");
            DataRow dr = null;
            try
            {
                jmeter_report.Columns.Add("timeStamp", typeof(string));
                jmeter_report.Columns.Add("elapsed".ToString(), typeof(string));
                jmeter_report.Columns.Add("label", typeof(string));
                jmeter_report.Columns.Add("responseCode", typeof(string));
                jmeter_report.Columns.Add("responseMessage", typeof(string));
                jmeter_report.Columns.Add("threadName", typeof(string));
                jmeter_report.Columns.Add("dataType", typeof(string));
                jmeter_report.Columns.Add("success", typeof(string));
                jmeter_report.Columns.Add("bytes", typeof(string));
                jmeter_report.Columns.Add("grpThreads", typeof(string));
                jmeter_report.Columns.Add("allThreads", typeof(string));
                jmeter_report.Columns.Add("URL", typeof(string));
                jmeter_report.Columns.Add("Latency", typeof(string));

                // The whole file is loaded into memory at once.
                string[] lines = System.IO.File.ReadAllLines(logfile, Encoding.UTF8);

                for (int i = 1; i < lines.Length; i++)
                {
                    dr = jmeter_report.NewRow();
                    // Each line is split on every comma with no quote handling, so field positions
                    // assume no value contains a comma. A line with fewer than 15 fields throws
                    // `IndexOutOfRangeException`, which is logged and rethrown.
                    string[] line = lines[i].Split(',');

                    string timeStamp = line[0].ToString();
                    string elapsed = line[1].ToString();
                    string label = line[2].ToString();
                    string responseCode = line[3].ToString();

                    // A single "Non HTTP response code" row (a connection-level failure) aborts
                    // the whole conversion with an `ArgumentException`.
                    if (responseCode.Contains("Non HTTP response code"))
                    {
                        throw new ArgumentException("대상 서버에 접속이 되지 않습니다.");
                    }

                    string responseMessage = line[4].ToString();
                    string threadName = line[5].ToString();
                    string dataType = line[6].ToString();
                    string success = line[7].ToString();
                    // CSV fields 8 and 10 are not copied. Table columns 8 to 12 take CSV fields 9,
                    // 11, 12, 13 and 14.
                    string bytes = line[9].ToString();
                    string grpThreads = line[11].ToString();
                    string allThreads = line[12].ToString();
                    string URL = line[13].ToString();
                    string Latency = line[14].ToString();

                    dr[0] = timeStamp;
                    dr[1] = elapsed;
                    dr[2] = label;
                    dr[3] = responseCode;
                    dr[4] = responseMessage;
                    dr[5] = threadName;
                    dr[6] = dataType;
                    dr[7] = success;
                    dr[8] = bytes;
                    dr[9] = grpThreads;
                    dr[10] = allThreads;
                    dr[11] = URL;
                    dr[12] = Latency;

                    jmeter_report.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ExportCSV Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return jmeter_report;
        }

        /// <summary>
        /// Forwards all six identifying values to the repository and returns whatever string it
        /// produces.
        /// </summary>
        public async Task<string> GetJMeterTestPeriod(string connectionString, string projectName, string testId, string testCase, string testType, string fileName)
        {
            return await _quartzRepository.GetJMeterTestPeriod(connectionString, projectName, testId, testCase, testType, fileName);
        }

        public async Task<bool> UpdateAgentCpuUsage(string connectionString)
        {
            return await _quartzRepository.UpdateAgentCpuUsage(connectionString);
        }

        /// <summary>
        /// Passes host, database and key-file credentials straight through to the repository
        /// without checking them.
        /// </summary>
        public async Task<bool> SaveHostUsageAsync(string connectionString, string webRootPath, string startDate, string endDate, string hostType, string ipAddr, string port, string alias, string userName, string password, string dbUserName, string dbPassword, string dbName, string keyFile, string servicePort, string serviceList)
        {
            return await _quartzRepository.SaveHostUsageAsync(connectionString, webRootPath, startDate, endDate, hostType, ipAddr, port, alias, userName, password, dbUserName, dbPassword, dbName, keyFile, servicePort, serviceList);
        }

        public async Task<bool> SendAlertAsync(string connectionString)
        {
            return await _quartzRepository.SendAlertAsync(connectionString);
        }

        public async Task<bool> UpdateOperationalReadinessTestSummaryAsync(string connectionString)
        {
            return await _quartzRepository.UpdateOperationalReadinessTestSummaryAsync(connectionString);
        }

        public async Task<bool> SaveWhatApApmDetail(string connectionString)
        {
            return await _quartzRepository.SaveWhatApApmDetailAsync(connectionString);
        }
    }
}
