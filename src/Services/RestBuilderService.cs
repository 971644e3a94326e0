/*
 * Runs stored REST API test steps and reports their results; most members pass straight through to
 * IRestBuilderRepository. ExecuteAsync loads a test's step rows and repeats them for the
 * configured iteration count, sending each one through CallWebRequestAsync. CallWebRequestAsync
 * builds and times an HttpWebRequest, then hands the response to GetResponseMessage, which decodes
 * the body, checks the verification text and extracts response variables. The last response and
 * the extracted variables go back to ExecuteAsync and are passed into the next step, so cookies
 * and ${name} values from one step reach the one after it. GetApiSpecAsync separately splits a
 * row's delimited header, query, post-data, file and variable strings into lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using static Backend.Helpers.Util;
using Backend.Models;
using Backend.Models.ReportDTO;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using Backend.Repositories;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;
using Cookie = System.Net.Cookie;

namespace Backend.Services
{
    /// <summary>
    /// Defines the <see cref="RestBuilderService" />.
    /// </summary>
    public class RestBuilderService : IRestBuilderService
    {
        /// <summary>
        /// Source of step rows for test types "0" to "2", and of the environment URL, query and
        /// post-data substitution helpers used by CallWebRequestAsync.
        /// </summary>
        private readonly IRestBuilderRepository _restBuilderRepository;
        /// <summary>
        /// Source and save target for step rows when ExecuteAsync runs test type "3".
        /// </summary>
        private readonly IMessageReplayRepository _messageRepositoryRepository;
        private readonly ILogger<RestBuilderService> _logger;
        private readonly IUserService _userService;
        private readonly IReportService _reportService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IEmailService _emailService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Cookie jar shared by every request this instance sends. CallWebRequestAsync adds the
        /// previous response's cookies to it before each call, so it keeps growing for as long as
        /// the instance lives, across steps and across ExecuteAsync runs.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// Initializes a new instance of the <see cref="RestBuilderService"/> class.
        /// </summary>
        /// <param name="restBuilderRepository">The restBuilderRepository<see cref="IRestBuilderRepository"/>.</param>
        /// <param name="logger">The logger<see cref="ILogger{RestBuilderService}"/>.</param>
        public RestBuilderService(IRestBuilderRepository restBuilderRepository,
            ILogger<RestBuilderService> logger,
            IUserService userService,
            IReportService reportService,
            IWebHostEnvironment webHostEnvironment,
            IEmailService emailService,
            IMessageReplayRepository messageRepositoryRepository,
            IHttpContextAccessor httpContextAccessor)
        {
            // Stores the injected dependencies without checking them; a missing one only shows up
            // when a member that uses it runs.
            _restBuilderRepository = restBuilderRepository;
            _logger = logger;
            _userService = userService;
            _reportService = reportService;
            _webHostEnvironment = webHostEnvironment;
            _emailService = emailService;
            _messageRepositoryRepository = messageRepositoryRepository;
            _httpContextAccessor = httpContextAccessor;
        }

        #region REST API 테스트
        /// <summary>
        /// Returns the repository's step row for a service id and step name; UpdateAsync uses it as
        /// an existence check.
        /// </summary>
        public async Task<RestBuilder> GetByServiceIdAsync(string serviceId, string step)
        {
            return await _restBuilderRepository.GetByServiceIdAsync(serviceId, step);
        }


        /// <summary>
        /// Returns the repository's step row for a test id and step name; UpdateAsync uses it when
        /// only Test_Id is set.
        /// </summary>
        public async Task<RestBuilder> GetByTestIdAsync(string testId, string step)
        {
            return await _restBuilderRepository.GetByTestIdAsync(testId, step);
        }


        /// <summary>
        /// Adds the row through the repository and returns the repository's string result
        /// unchanged.
        /// </summary>
        public async Task<string> AddAsync(RestBuilder restBuilder)
        {
            return await _restBuilderRepository.AddAsync(restBuilder);
        }

        /// <summary>
        /// Makes the same repository call as the single-argument overload, with the row as given.
        /// </summary>
        public async Task<string> AddAsync(string projectName, RestBuilder restBuilder)
        {
            return await _restBuilderRepository.AddAsync(restBuilder);
        }

        /// <summary>
        /// Explicit interface implementation, so it can only be called through IRestBuilderService.
        /// The row is looked up first, so a missing row raises NotFoundException instead of passing
        /// the delete to the repository.
        /// </summary>
        async Task<bool> IRestBuilderService.DeleteAsync(string step, string id)
        {
            RestBuilder item = await GetByStepAsync(step, id);
            // A row with a null or empty Id counts as missing.
            if (string.IsNullOrEmpty(item.Id))
                throw new NotFoundException("삭제 대상 항목이 없습니다.");

            return await _restBuilderRepository.DeleteAsync(step, id);
        }

        /// <summary>
        /// Looks up a row by step name and id; DeleteAsync uses it as its existence check.
        /// </summary>
        public async Task<RestBuilder> GetByStepAsync(string step, string id)
        {
            return await _restBuilderRepository.GetByStepAsync(step, id);
        }

        /// <summary>
        /// Item1 holds the ordered step rows that ExecuteAsync runs, and Item2 holds a string
        /// dictionary that ExecuteAsync does not read. initEnabled comes from the run-time setting
        /// InitYN.
        /// </summary>
        public async Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetRestBuilderAllAsync(string id, string testType, bool initEnabled)
        {
            return await _restBuilderRepository.GetRestBuilderAllAsync(id, testType, initEnabled);
        }
        
        /// <summary>
        /// Picks the existence check from which owner id is the real one. The other two ids must
        /// both be "-1". For example, Test_Id "-1" with ScenarioTest_Id "-1" looks the row up by
        /// Service_Id. If none of the three patterns match, no check is made and the update goes
        /// straight to the repository.
        /// </summary>
        async Task<bool> IRestBuilderService.UpdateAsync(string id, RestBuilder rb)
        {
            if (rb.Test_Id == "-1" && rb.ScenarioTest_Id == "-1")
            {
                // Service_Id.ToString() is used as the key; item.Id.ToString() on the next line
                // needs item and item.Id to be non-null.
                RestBuilder item = await GetByServiceIdAsync(rb.Service_Id.ToString(), rb.Step);
                if (string.IsNullOrEmpty(item.Id.ToString()))
                    throw new NotFoundException("업데이트 대상 항목이 없습니다.");
            }
            else if (rb.Service_Id == "-1" && rb.ScenarioTest_Id == "-1")
            {
                // Same check as above, keyed by Test_Id.
                RestBuilder item = await GetByTestIdAsync(rb.Test_Id.ToString(), rb.Step);
                if (string.IsNullOrEmpty(item.Id.ToString()))
                    throw new NotFoundException("업데이트 대상 항목이 없습니다.");
            }
            else if (rb.Service_Id == "-1" && rb.Test_Id == "-1")
            {
                // Same check as above, keyed by ScenarioTest_Id, using GetByScenarioTestIdAsync.
                RestBuilder item = await GetByScenarioTestIdAsync(rb.ScenarioTest_Id.ToString(), rb.Step);
                if (string.IsNullOrEmpty(item.Id.ToString()))
                    throw new NotFoundException("업데이트 대상 항목이 없습니다.");
            }

            // Runs only after whichever existence check applied has passed.
            return await _restBuilderRepository.UpdateAsync(id, rb);
        }

        /// <summary>
        /// The project-scoped overload does no existence check and passes all three arguments on
        /// unchanged.
        /// </summary>
        async Task<bool> IRestBuilderService.UpdateAsync(string projectName, string id, RestBuilder rb)
        {
            return await _restBuilderRepository.UpdateAsync(projectName, id, rb);
        }

        /// <summary>
        /// Passes the service and test ids to the repository's UpdateTestAsync and returns its
        /// result.
        /// </summary>
        public async Task<bool> UpdateTestAsync(string serviceId, string testId)
        {
            return await _restBuilderRepository.UpdateTestAsync(serviceId, testId);
        }

        /// <summary>
        /// Forwards all run parameters, including virtual users and pacing time as strings, to the
        /// repository's JMeter conversion.
        /// </summary>
        public async Task<bool> ConvertToJmeterAsync(string id, string testId, string testCase, string testType, string sstVuser, string sstPacingTime, string testEnv)
        {
            return await _restBuilderRepository.ConvertToJmeterAsync(id, testId, testCase, testType, sstVuser, sstPacingTime, testEnv);
        }

        /// <summary>
        /// Returns the repository's string result for the step name unchanged.
        /// </summary>
        public async Task<string> GetStepDuplicateCheckAsync(string step)
        {
            return await _restBuilderRepository.GetStepDuplicateCheckAsync(step);
        }

        /// <summary>
        /// Saves the run-time setting that ExecuteAsync reads back through GetRunTimeSettingAsync.
        /// </summary>
        public async Task<bool> SaveRunTimeSettingAsync(string id, string testType, ServiceTestRunTimeSetting model)
        {
            return await _restBuilderRepository.SaveRunTimeSettingAsync(id, testType, model);
        }

        /// <summary>
        /// ExecuteAsync relies on this setting having InitYN and a numeric Iteration string.
        /// </summary>
        public async Task<ServiceTestRunTimeSetting> GetRunTimeSettingAsync(string id, string testType)
        {
            return await _restBuilderRepository.GetRunTimeSettingAsync(id, testType);
        }

        /// <summary>
        /// Execute
        /// </summary>
        public async Task<List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>> ExecuteAsync(string id, string testcase, string testType, string tester, string testEnv, string buildNo, int runMode, string favoriteId, string execDate)
        {
            // Returns one tuple per executed step: request headers, response headers, log text,
            // summary, request body and extracted variables. With runMode 1 or 2 the combined
            // result is also saved, and a notification email may be sent. Any exception is logged
            // and rethrown, so the caller gets either the full list or an exception.
            _logger.LogInformation("ExecuteAsync : Started");

            // Starts as the success status and is only ever changed to the failure text, so one
            // failing step marks the whole run as failed.
            string overallStatus = TestStatus.성공.ToString();
            // Sums the elapsed time only of steps whose ApiType is "본처리". For example, steps of
            // 120 ms and 80 ms of that type and one 300 ms step of another type give 200.
            int overallElapsedTime = 0;
            StringBuilder sbTestResult = new StringBuilder();
            string testResult = string.Empty;
            List<ResponseVariable> varList = new List<ResponseVariable>();
            List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>> resList = new List<Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>>();
            // Carries each step's response into the next call, so its cookies can be copied into
            // the shared cookie container.
            HttpWebResponse? response = null;

            try
            {
                // Test types "0", "1" and "2" read rows from the rest builder repository, and "3"
                // reads them from the message replay repository. Any other value runs no steps,
                // but runMode 1 or 2 still saves an empty result with the success status.
                if (testType == "0" || testType == "1" || testType == "2")
                {
                    ServiceTestRunTimeSetting runTimeSetting = await GetRunTimeSettingAsync(id, testType);
                    // Only the exact value "Y" turns the initial rows on for the repository query.
                    bool initEnabled = runTimeSetting.InitYN == "Y";
                    Tuple<List<RestBuilder>, Dictionary<string, string>> result = await GetRestBuilderAllAsync(id, testType, initEnabled);
                    // Raised inside the try, so it is logged by the catch below and then rethrown
                    // to the caller.
                    if (result.Item1.Count == 0)
                        throw new NotFoundException("테스트 대상 항목이 없습니다.");

                    // Iteration is parsed on every pass of the loop. "3" gives three passes, "0"
                    // gives none, and a non-numeric value throws FormatException before any step
                    // runs.
                    for (int i = 0; i < int.Parse(runTimeSetting.Iteration); i++)
                    {
                        foreach (RestBuilder rb in result.Item1)
                        {
                            // iterationr count가 1이상이면 시작Row는 수행 제외한다
                            if (rb.Service_Id == "0" && i > 0)
                                continue;

                            // The loop counter i is passed as seq, which selects the parameter row
                            // used for substitution and is recorded on headers and summaries.
                            Tuple<HttpWebResponse?, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> reqResult = await CallWebRequestAsync(rb, response, varList, i, runMode, testEnv, tester);
                            response = reqResult.Item1; // response 값 갱신
                            Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> res = new Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>(
                                reqResult.Item2, reqResult.Item3, reqResult.Item4, reqResult.Item5, reqResult.Item6, reqResult.Item7);
                            // Every executed step adds exactly one entry, in run order, across all
                            // iterations.
                            resList.Add(res);
                            // Holds only the latest step's log, while sbTestResult keeps every
                            // step's log in order.
                            testResult = reqResult.Item4;
                            sbTestResult.Append(testResult);
                            // Replaced rather than merged, so the next step sees only the
                            // variables this step extracted; a step with no Variable definition
                            // passes on an empty list.
                            varList = reqResult.Item7;

                            // The log text and elapsed time are written onto the row and saved
                            // below, so the stored row shows the last run of that step.
                            rb.ResponseBody = reqResult.Item4;
                            rb.AvgTime = reqResult.Item5.ElapsedTime.ToString();
                            // Result is the verification check from GetResponseMessage, not the
                            // HTTP status code.
                            if (!reqResult.Item5.Result)
                            {
                                overallStatus = "실패"; // 하나라도 실패 시 전체 실패
                            }
                            if (reqResult.Item5.ApiType == "본처리")
                            {
                                // ElapsedTime is a string of whole milliseconds; it is parsed back
                                // into an int for the running total.
                                overallElapsedTime += int.Parse(reqResult.Item5.ElapsedTime);
                            }

                            // Saves through the repository directly, skipping the existence checks
                            // in this class's UpdateAsync.
                            await _restBuilderRepository.UpdateAsync(rb.Id, rb);
                        }
                    }
                }
                else if (testType == "3")
                {
                    // Message replay rows use the same RestBuilder shape; the InitYN flag is not
                    // applied on this path.
                    Tuple<List<RestBuilder>, Dictionary<string, string>> result = await _messageRepositoryRepository.GetMessageReplayAllAync(id);
                    ServiceTestRunTimeSetting runTimeSetting = await GetRunTimeSettingAsync(id, testType);

                    if (result.Item1.Count == 0)
                        throw new NotFoundException("테스트 대상 항목이 없습니다.");

                    // Same iteration rule as above: Iteration must parse as an int, and the start
                    // row (Service_Id "0") runs only on the first pass.
                    for (int i = 0; i < int.Parse(runTimeSetting.Iteration); i++)
                    {
                        foreach (RestBuilder rb in result.Item1)
                        {
                            // iterationr count가 1이상이면 시작Row는 수행 제외한다
                            if (rb.Service_Id == "0" && i > 0)
                                continue;

                            // Same call as for the other test types; response and variables carry
                            // between replay steps in the same way.
                            Tuple<HttpWebResponse?, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> reqResult = await CallWebRequestAsync(rb, response, varList, i, runMode, testEnv, tester);
                            response = reqResult.Item1; // response 값 갱신
                            Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>> res = new Tuple<List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>(
                                reqResult.Item2, reqResult.Item3, reqResult.Item4, reqResult.Item5, reqResult.Item6, reqResult.Item7);
                            // Replay results go into the same list as the other test types, so the
                            // caller sees one uniform result shape.
                            resList.Add(res);
                            testResult = reqResult.Item4;
                            sbTestResult.Append(testResult);
                            varList = reqResult.Item7;

                            rb.ResponseBody = reqResult.Item4;
                            rb.AvgTime = reqResult.Item5.ElapsedTime.ToString();
                            // Any failed verification marks the whole replay run as failed.
                            if (!reqResult.Item5.Result)
                            {
                                overallStatus = "실패"; // 하나라도 실패 시 전체 실패
                            }
                            if (reqResult.Item5.ApiType == "본처리")
                            {
                                overallElapsedTime += int.Parse(reqResult.Item5.ElapsedTime);
                            }
                            // Replay rows are saved back through the message replay repository,
                            // not the rest builder repository.
                            await _messageRepositoryRepository.UpdateAsync(rb.Id, rb);
                        }
                    }
                }

                // runMode 0 returns results without saving anything; 1 and 2 save the run and may
                // notify.
                if (runMode == 1 || runMode == 2)
                {
                    // The combined log of all steps is passed for both text arguments, together
                    // with the total elapsed time and the overall status.
                    await _restBuilderRepository.UpdateTestResultAsync(id, testType, tester, buildNo, overallElapsedTime, sbTestResult.ToString(), sbTestResult.ToString(), overallStatus, execDate, favoriteId);

                    // A notification is considered only when the run was started from a favorite.
                    if (!string.IsNullOrEmpty(favoriteId))
                    {
                        // Looks up the tester's favorites in the "serviceTest" category, then
                        // finds the one whose Id matches favoriteId.
                        List<Favorite> favoriteList = await _userService.GetFavoriteAsync("serviceTest", tester);
                        if (favoriteList != null)
                        {
                            // Find returns null when nothing matches; the null-conditional check
                            // below then skips the email.
                            Favorite? favorite = favoriteList.Find(x => x.Id == favoriteId);
                            if (favorite?.Notification == true)
                            {
                                // 테스트 집합현황
                                SearchCriteria searchCriteria = new SearchCriteria();
                                // The report name is used both as the folder name and as the file
                                // name.
                                searchCriteria.ReportName = "테스트집합현황";
                                searchCriteria.Format = "excel";
                                // The favorite's Item value selects which service the report
                                // covers.
                                searchCriteria.SvcId = favorite.Item;

                                // The report is produced fully in memory as bytes before anything
                                // is written to disk.
                                byte[] stream = await _reportService.GenerateReportAsync(searchCriteria);
                                string ext = string.Empty;
                                // Maps the report format to a file extension; "excel" gives "xls".
                                if (searchCriteria.Format == "pdf")
                                {
                                    ext = "pdf";
                                }
                                else if (searchCriteria.Format == "excel")
                                {
                                    ext = "xls";
                                }
                                else if (searchCriteria.Format == "word")
                                {
                                    ext = "doc";
                                }

                                // Builds the path wwwroot/download/report/<ReportName>;
                                // WebRootPath must be set for this to work.
                                string path = Path.Combine(_webHostEnvironment.WebRootPath, "download", "report", searchCriteria.ReportName);
                                DirectoryInfo Directory = new DirectoryInfo(path);
                                if (!Directory.Exists)
                                {
                                    // Creates the folder, including any missing parent folders, on
                                    // first use.
                                    Directory.Create();
                                }
                                // The file name is fixed per report name, so each notified run
                                // overwrites the previous file.
                                string filePath = Path.GetFullPath($"{path}/{searchCriteria.ReportName}.{ext}");
                                File.WriteAllBytes(filePath, stream);
                                // Splits the tester string into its first character and the rest;
                                // "abcd" becomes "a" and "bcd". An empty tester throws
                                // ArgumentOutOfRangeException here.
                                string to = await _userService.GetEmailAsync(tester.Substring(0, 1), tester.Substring(1, tester.Length - 1));

                                // Uses local server time both in the subject and in the page
                                // title.
                                string execDate1 = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                                string subject = $"테스트집합[{favorite.Name}] 테스트 결과 공유[{execDate1} 기준]";
                                // The favorite's name and tester are inserted into the HTML as
                                // plain text, with no HTML encoding.
                                string html = $@"<!DOCTYPE html><html lang=""en"" xmlns:th=""http://www.thymeleaf.org""><head>    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />    <title>테스트집합[{favorite.Name}] 테스트 결과 공유[{execDate1} 기준]</title>    <link rel=""stylesheet"" href=""https://maxcdn.bootstrapcdn.com/bootstrap/3.3.2/css/bootstrap.min.css"" /></head><body><p>안녕하세요. {favorite.Tester}님</p> <p>테스트 결과를 동봉해 드리오니 업무 참조하시기 바랍니다.</p></body></html>";

                                // The report file written above is sent as the attachment.
                                await _emailService.SendAdminEmailAsync(to, subject, html, filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message; the rethrow below keeps the original stack trace for the
                // caller.
                _logger.LogError("ExecuteAsync Error:" + ex.Message);
                _logger.LogInformation("ExecuteAsync : Failed");
                throw;
            }

            _logger.LogInformation("ExecuteAsync : Ended");
            // Reached only when no exception was thrown, so the list holds every executed step.
            return resList;
        }

        /// <summary>
        /// CallWebRequest
        /// </summary>
        public async Task<Tuple<HttpWebResponse?, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>> CallWebRequestAsync(RestBuilder rb, HttpWebResponse _response, List<ResponseVariable> varList, int seq, int runMode, string testEnv, string tester)
        {
            // Sends one step and returns the response, request headers, response headers, log,
            // summary, request body and extracted variables. _response is the previous step's
            // response, whose cookies are copied in first. varList and seq drive the substitution
            // of ${name} values and parameter rows. A missing Method is rejected before any
            // network work starts.
            if (string.IsNullOrEmpty(rb.Method))
            {
                throw new BizException("메소드 유형을 선택한 후 수행하시기 바랍니다.");
            }

            _logger.LogInformation("CallWebRequest : Started");
            string _postData = string.Empty;
            var _elapsedTime = 0L;
            // Defaults to 120000 ms (two minutes); a Timeout entry in RequestHeader replaces it.
            var _timeout = 120000;
            // Default user agent; a User-Agent entry in RequestHeader replaces it.
            var _userAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows; Trident/6.0)";
            var _accept = string.Empty;
            var _acceptLanguage = string.Empty;
            // Every request asks for keep-alive connections.
            var _bKeepAlive = true;

            #region".RequestHeader" 설정

            // RequestHeader is a set of "type:key:value" entries separated by '@'. Index 1 is the
            // key and index 2 the value, so a value containing ':' is cut at that colon. For
            // example, "h:Timeout:30000@h:Accept:text/html" sets _timeout to 30000 and _accept to
            // "text/html". An entry with fewer than two colons throws IndexOutOfRangeException.
            if (!string.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
            {
                if (rb.RequestHeader.Contains("@"))
                {
                    // Only these five keys are applied here as request properties; CreateHeader
                    // adds the other keys as raw headers and skips these five.
                    foreach (var h in rb.RequestHeader.Split('@'))
                    {
                        // 원격 서버 내부 오류가 발생했습니다(오류 500)-json 형식으로 보내줘야 함
                        if (h.Split(':')[1].ToString() == "Content-Type")
                            rb.ContentType = h.Split(':')[2].ToString();
                        else if (h.Split(':')[1].ToString() == "Timeout")
                            _timeout = int.Parse(h.Split(':')[2].ToString());
                        else if (h.Split(':')[1].ToString() == "User-Agent")
                            _userAgent = h.Split(':')[2].ToString();
                        else if (h.Split(':')[1].ToString() == "Accept")
                            _accept = h.Split(':')[2].ToString();
                        else if (h.Split(':')[1].ToString() == "Accept-Language")
                            _acceptLanguage = h.Split(':')[2].ToString();
                    }
                }
                else
                {
                    // Single entry without '@': same key matching as the loop above.
                    if (rb.RequestHeader.Split(':')[1].ToString() == "Content-Type")
                        rb.ContentType = rb.RequestHeader.Split(':')[2].ToString();
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Timeout")
                        _timeout = int.Parse(rb.RequestHeader.Split(':')[2].ToString());
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "User-Agent")
                        _userAgent = rb.RequestHeader.Split(':')[2].ToString();
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Accept")
                        _accept = rb.RequestHeader.Split(':')[2].ToString();
                    else if (rb.RequestHeader.Split(':')[1].ToString() == "Accept-Language")
                        _acceptLanguage = rb.RequestHeader.Split(':')[2].ToString();
                }
            }

            #endregion

            ResponseSummary resSummary = new ResponseSummary();
            List<ResponseHeader> reqHeader = new List<ResponseHeader>();
            List<ResponseHeader> resHeader = new List<ResponseHeader>();
            List<ResponseVariable> resVariable = new List<ResponseVariable>();
            string testResult = string.Empty;
            string reqBody = string.Empty;

            // These ServicePointManager settings apply to every HttpWebRequest in the process, not
            // just this one. Idle connections are dropped after 1000 ms.
            ServicePointManager.MaxServicePointIdleTime = 1000;    //Time 0 = Instant
            // Restricts outgoing connections to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Accepts a server certificate only when SslPolicyErrors is None.
            ServicePointManager.ServerCertificateValidationCallback = (a, c, e, f) => f == SslPolicyErrors.None;

            HttpWebRequest _request;

            try
            {
                // Resolves the row's URL for the chosen test environment before query parameters
                // are substituted.
                string testUrl = await _restBuilderRepository.SetRealUrlWithEnvironmentAsync(rb, testEnv); // 테스트 환경 반영
                
                // querystring 치환
                if (rb.QueryStrings.Count > 0)
                {
                    // Query parameters are filled from ParamData for row seq and from the previous
                    // step's variables.
                    rb.TestUrl = new Uri(_restBuilderRepository.ChangeUrlWithQueryParamAsync(testUrl, rb.QueryStrings, rb.ParamData, seq, varList));
                }
                else
                {
                    rb.TestUrl = new Uri(testUrl);
                }

                // Always includes the port, such as "example.com:443"; this value is written to
                // the request's Host property below.
                string host = rb.TestUrl.Host + ":" + rb.TestUrl.Port.ToString();

                // 로그인 후 서비스 테스트 수행 시
                if (_response != null && _response.Cookies.Count > 0)
                {
                    foreach (Cookie cookie in _response.Cookies)
                    {
                        // Cookies marked Secure are sent by the container only over https, so
                        // later http steps will not send them.
                        cookie.Secure = true;
                        _cookies.Add(cookie);
                    }
                }

                // Chooses one of three request shapes. With no file and no post data, the request
                // has no body. With a file but no post data, it is a multipart upload. With post
                // data, the post-data branch runs whether or not a file is set.
                if (string.IsNullOrEmpty(rb.BinaryFile) && string.IsNullOrEmpty(rb.PostDataDb))
                {
                    // Creates a fresh request per call; only the cookie container and the
                    // ServicePointManager settings are shared between calls.
                    _request = (System.Net.HttpWebRequest)WebRequest.Create(rb.TestUrl);  //요청한 url을 포함한 요청 객체 생성
                    _request.Method = rb.Method;
                    _request.Accept = _accept;
                    _request.ContentType = rb.ContentType;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = _bKeepAlive;
                    _request.AllowAutoRedirect = true;

                    _request.CookieContainer = _cookies;

                    if (rb.Method != "GET")
                    {
                        // Non-GET requests in this branch send an explicit zero-length body.
                        _request.ContentLength = 0; // *꼭 선언해 주어야 함
                    }

                    // Host is overridden with "host:port" from the resolved URL.
                    _request.Host = host; // *HOST_MACRO* 처리

                    // 요청헤더 설정
                    var userId = await _userService.GetEmailAsync(tester.Substring(0, 1), tester.Substring(1, tester.Length - 1));
                    // Custom headers are added after the standard properties are set; the tester's
                    // email is used in the Transaction-Name header.
                    reqHeader = CreateHeader(_request, rb, varList, seq, userId);
                    // For bodyless calls the recorded "body" is the URL path and query string.
                    reqBody = _request.RequestUri.PathAndQuery;
                }
                else if (!string.IsNullOrEmpty(rb.BinaryFile) && string.IsNullOrEmpty(rb.PostDataDb))
                {
                    // A fixed boundary string; it marks each part and ends the body.
                    var boundary = "**boundaryline**";
                    // Overwrites the row's ContentType, so the multipart type is also what the row
                    // holds afterwards.
                    rb.ContentType = "multipart/form-data; boundary=" + boundary;

                    List<byte[]> fileList = new List<byte[]>();
                    // BinaryFile holds comma-separated "name:location" entries; only the location
                    // at index 1 is passed to Util.ReadFileToBoundary.
                    if (rb.BinaryFile.Contains(","))
                    {
                        foreach (var file in rb.BinaryFile.Split(','))
                        {
                            fileList.Add(Util.ReadFileToBoundary(file.Split(':')[1], boundary));
                        }
                    }
                    else
                    {
                        fileList.Add(Util.ReadFileToBoundary(rb.BinaryFile.Split(':')[1], boundary));
                    }

                    // Closing delimiter, written after all parts.
                    byte[] endboundary = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");
                    _request = (System.Net.HttpWebRequest)WebRequest.Create(rb.TestUrl);

                    _request.Method = rb.Method;
                    _request.ContentType = rb.ContentType;
                    // The declared length is the sum of all part byte arrays plus the closing
                    // delimiter; HttpWebRequest expects exactly that many bytes to be written to
                    // the stream.
                    _request.ContentLength = fileList.Sum(x => x.Length) + endboundary.Length; // *꼭 선언해 주어야 함
                    _request.Accept = _accept;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = _bKeepAlive;
                    _request.AllowAutoRedirect = true;

                    // The same shared cookie container is attached in every branch.
                    _request.CookieContainer = _cookies;

                    _request.Host = host; // *HOST_MACRO* 처리

                    // post data write
                    using (Stream stream = _request.GetRequestStream())
                    {
                        // Parts are written in the order they appear in BinaryFile, followed by
                        // the closing delimiter.
                        foreach (var file in fileList)
                        {
                            stream.Write(file, 0, file.Length);
                        }
                        stream.Write(endboundary, 0, endboundary.Length);
                    }

                    // 요청헤더 설정
                    var userId = await _userService.GetEmailAsync(tester.Substring(0, 1), tester.Substring(1, tester.Length - 1));
                    // reqBody stays empty for uploads, so the file bytes are not recorded in the
                    // result.
                    reqHeader = CreateHeader(_request, rb, varList, seq, userId);
                }
                else
                {
                    // Post값을 치환한다
                    _postData = _restBuilderRepository.ChangePostDataWithParamAsync(rb, varList, rb.ParamData, seq);

                    // _postData has already been substituted from ParamData row seq and the
                    // previous step's variables.
                    _request = (System.Net.HttpWebRequest)WebRequest.Create(rb.TestUrl);  //요청한 url을 포함한 요청 객체 생성
                    _request.Method = rb.Method;
                    _request.ContentType = rb.ContentType;
                    _request.Accept = _accept;
                    _request.Credentials = CredentialCache.DefaultCredentials;
                    _request.Timeout = _timeout;
                    _request.UserAgent = _userAgent;
                    _request.KeepAlive = _bKeepAlive;
                    _request.AllowAutoRedirect = true;

                    _request.CookieContainer = _cookies;

                    _request.Host = host; // *HOST_MACRO* 처리

                    // 요청헤더 설정
                    var userId = await _userService.GetEmailAsync(tester.Substring(0, 1), tester.Substring(1, tester.Length - 1));
                    // Headers are added before any body is written on this path.
                    reqHeader = CreateHeader(_request, rb, varList, seq, userId);
                    // The substituted post data is recorded as the request body.
                    reqBody = _postData;

                    // post request
                    if (!string.IsNullOrEmpty(_postData))
                    {
                        // ContentLength is the UTF-8 byte count, not the character count; "é"
                        // counts as 2 bytes. Empty post data writes no body and leaves
                        // ContentLength unset.
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(_postData);

                        _request.ContentLength = bytes.Length;

                        // [2018.01.04] 테스트 위치에 따른 분기처리
                        if (runMode == 0 || runMode == 1) // 로컬 실행 시 또는 Interval 실행 시
                        {
                            // runMode 0 and 1 write the body asynchronously; other modes block on
                            // the synchronous call.
                            using (var reqStream = await _request.GetRequestStreamAsync()) // async 방식
                            {
                                await reqStream.WriteAsync(bytes, 0, bytes.Length);
                            }
                        }
                        else // 원격 서버에서 실행 시
                        {
                            using (var reqStream = _request.GetRequestStream())
                            {
                                reqStream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }

                // The stopwatch covers only waiting for the response. Writing the body happens
                // before it starts, and reading the body happens later in GetResponseMessage, so
                // neither is counted.
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                if (runMode == 0 || runMode == 1) // 로컬 실행 시 또는 Interval 실행 시
                {
                    // Uses the same runMode split as the body write: async for modes 0 and 1,
                    // synchronous otherwise.
                    _response = (HttpWebResponse)await _request.GetResponseAsync();
                }
                else // 원격 서버에서 실행 시
                {
                    _response = (HttpWebResponse)_request.GetResponse();
                }

                stopwatch.Stop();
                // Whole milliseconds; this value becomes ResponseSummary.ElapsedTime.
                _elapsedTime = stopwatch.ElapsedMilliseconds;

                _logger.LogInformation("CallWebRequest Request Ended");
                _logger.LogInformation("#########################################################");

                // The response is returned to the caller after this point, so ExecuteAsync can
                // copy its cookies into the next step.
                Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> resMesg = GetResponseMessage(_response, rb, _elapsedTime, seq);
                resHeader = resMesg.Item1;
                testResult = resMesg.Item2;
                resSummary = resMesg.Item3;
                resVariable = resMesg.Item4;

                _logger.LogInformation("CallWebRequest : Ended");
            }
            catch (WebException ex)
            {
                // WebException Status
                // ProtocolError(서버에 요청이 통신은 한 경우로 405 Not Allowed, 501 Not Implemented)
                // NameResolutionFailure(잘못된 도메인인 경우 또는 존재하지 않을 경우)
                // Timeout
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // ProtocolError means the server answered with an error status. That response
                    // is still turned into a normal step result instead of an exception.
                    // _elapsedTime stays 0 because the stopwatch only stops on success, and
                    // _response keeps the previous step's response.
                    HttpWebResponse? err = ex.Response as HttpWebResponse;
                    // With no HttpWebResponse attached, the step returns empty headers, log and
                    // summary with no exception.
                    if (err != null)
                    {
                        // StatusDescription 404
                        // StatusDescription 405 Method Not Allowed
                        // StatusDescription 500 Internal Server Error
                        // StatusDescription 502 Bad Gateway
                        // StatusDescription 503 Service Not Available
                        var errResponse = new StreamReader(err.GetResponseStream()).ReadToEnd();
                        // The error body is used only for this log line. Since err's status is not
                        // OK, GetResponseMessage records StatusDescription instead of the body.
                        var txtResults = string.Format("{0} {1}", err.StatusDescription, errResponse);
                        _logger.LogError("callWebRequest Error:" + txtResults);

                        // An error response is checked against the verification text like any
                        // other, so it usually fails the step rather than stopping the run.
                        Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> resMesg = GetResponseMessage(err, rb, _elapsedTime, seq);
                        resHeader = resMesg.Item1;
                        testResult = resMesg.Item2;
                        resSummary = resMesg.Item3;
                        resVariable = resMesg.Item4;
                    }
                }
                else
                {
                    // Connection, DNS and unknown failures become a BizException with a fixed
                    // message; the original WebException is not attached.
                    if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.NameResolutionFailure
                        || ex.Status == WebExceptionStatus.UnknownError)
                    {
                        throw new BizException("서버 접속에 문제가 있습니다.");
                    }
                    else if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        // A timeout, such as one longer than the default 120000 ms, stops the
                        // whole run through ExecuteAsync's rethrow.
                        throw new BizException("처리 시간이 초과되었습니다.");
                    }
                    else
                    {
                        _logger.LogError("callWebRequest Error:" + ex.Message);
                        _logger.LogInformation("CallWebRequest : Failed");
                        // Any other WebException status is logged and rethrown unchanged.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches non-web failures from this method's try block, for example a bad URI, a
                // Substring on an empty tester or a parse error. A BizException thrown in the
                // WebException handler above is not caught again here.
                _logger.LogError("callWebRequest Error:" + ex.Message);
                _logger.LogInformation("CallWebRequest : Failed");
                throw;
            }

            // Item1 is the new response on success, or the previous step's response after a
            // ProtocolError.
            return new Tuple<HttpWebResponse?, List<ResponseHeader>, List<ResponseHeader>, string, ResponseSummary, string, List<ResponseVariable>>
                (_response, reqHeader, resHeader, testResult, resSummary, reqBody, resVariable);
        }

        /// <summary>
        /// CreateHeader
        /// </summary>
        private List<ResponseHeader> CreateHeader(HttpWebRequest request, RestBuilder rb, List<ResponseVariable> varList, int seq, string userId)
        {
            // Adds raw headers from RequestHeader to the request and returns a record of
            // everything in the request's header collection. When RequestHeader is empty or has no
            // ':', nothing is added, not even Transaction-Name, and an empty list is returned.
            List<ResponseHeader> headerList = new List<ResponseHeader>();
            if (!string.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
            {
                // Splits on '@' even for a single entry, which then yields that one entry.
                foreach (var h in rb.RequestHeader.Split('@'))
                {
                    // Placeholder values are filled in; the five keys CallWebRequestAsync already
                    // applied are skipped. A value with only one of "${" or "}" matches neither
                    // branch and is not added.
                    if (h.Split(':')[1] != "Content-Type" && h.Split(':')[1] != "Timeout" && h.Split(':')[1] != "User-Agent" && h.Split(':')[1] != "Accept"
                        && h.Split(':')[1] != "Accept-Language" && h.Split(':')[2].Contains("${") && h.Split(':')[2].Contains("}"))
                    {
                            // Takes the text between the first "${" and the first "}". For
                            // "h:X-Token:Bearer ${token}" that gives "token". Only that first
                            // placeholder is replaced.
                            String matchingVal = h.Split(':')[2].Substring(h.Split(':')[2].IndexOf("${") + "${".Length, h.Split(':')[2].IndexOf("}")- h.Split(':')[2].IndexOf("${") - "${".Length);
                            if (varList != null)
                            {
                                foreach (var var in varList)
                                {
                                    // If no variable has this name, the header is left out
                                    // altogether. If several do, each adds a value under the same
                                    // key, which WebHeaderCollection joins with commas.
                                    if (matchingVal == var.VariableName)
                                    {
                                        String val = h.Split(':')[2].Replace("${" + matchingVal + "}", var.VariableValue);
                                        request.Headers.Add(h.Split(':')[1], val);
                                    }
                                }
                            }
                    }
                    else if (h.Split(':')[1] != "Content-Type" && h.Split(':')[1] != "Timeout" && h.Split(':')[1] != "User-Agent" && h.Split(':')[1] != "Accept"
                        && h.Split(':')[1] != "Accept-Language" && !h.Split(':')[2].Contains("${") && !h.Split(':')[2].Contains("}"))
                    {
                        // Plain values are added as written, cut at any further ':'.
                        request.Headers.Add(h.Split(':')[1], h.Split(':')[2]);
                    }
                    
                }


                // MDA 트랜잭션 설정
                request.Headers.Add("Transaction-Name", _httpContextAccessor.HttpContext.Items["projectName"].ToString() + "_" + userId + "_" +  rb.Id + "_" + $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}");


                // Lists whatever the request's header collection holds at this point, including
                // the Transaction-Name header. That header is built from
                // HttpContext.Items["projectName"], which must be present, plus the user email,
                // row id and local time.
                if (request.Headers.Count > 0)
                {
                    for (int j = 0; j < request.Headers.Count; j++)
                    {
                        ResponseHeader header = new ResponseHeader();
                        header.Step = rb.Step;
                        header.Url = rb.TestUrl.AbsoluteUri;
                        header.Seq = seq.ToString();
                        // Headers are read by position, so keys and values stay paired in
                        // collection order.
                        header.HeaderKey = request.Headers.Keys[j].ToString();
                        header.HeaderValue = request.Headers[j].ToString();
                        headerList.Add(header);
                    }
                }
            }
            return headerList;
        }

        /// <summary>
        /// to responseBody
        /// </summary>
        /// <param name="response"></param>
        private Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>> GetResponseMessage(HttpWebResponse response, RestBuilder rb, long elapsedTime, int seq)
        {
            // Turns a response into header records, a log block, a summary and extracted
            // variables. It also sets rb.Status, which ExecuteAsync saves with the row. A null
            // response is rejected with ArgumentException.
            if (response == null)
                throw new ArgumentException("Response 객체가 없습니다.");

            _logger.LogInformation("GetResponseHeader : Started");
            List<ResponseHeader> resHeaderList = new List<ResponseHeader>();
            List<ResponseVariable> resVariableList = new List<ResponseVariable>();
            ResponseSummary resSummary = new ResponseSummary();
            string testLog = string.Empty;
            StringBuilder sbLog = new StringBuilder();
            string responseBody = string.Empty;
            bool isVerificationResult = true;
            string varName = string.Empty;
            string varValue = string.Empty;
            // Snapshot of all response headers as text; it is logged and later searched for
            // "application/json".
            string responseHeaders = response.Headers.ToString();
            _logger.LogInformation($"CallWebRequest Response Header: {responseHeaders}");

            try
            {
                // Log Header
                if (response.Headers.Count > 0)
                {
                    // Response header records carry Step and Seq but no Url, unlike the request
                    // header records from CreateHeader.
                    for (int j = 0; j < response.Headers.Count; j++)
                    {
                        ResponseHeader header = new ResponseHeader();
                        header.Step = rb.Step;
                        header.Seq = seq.ToString();
                        header.HeaderKey = response.Headers.Keys[j].ToString();
                        header.HeaderValue = response.Headers[j].ToString();
                        resHeaderList.Add(header);
                    }
                }

                // Log Body
                Stream stream = response.GetResponseStream();

                // 응답 데이터가 압축되어 있으면 Accept-Encoding:{gzip} 헤더가 필요함
                if (response.ContentEncoding != null)
                {
                    // Wraps the stream in a decompressor based on the Content-Encoding text,
                    // checked case-insensitively; gzip is checked before deflate.
                    if (response.ContentEncoding.ToLower().Contains("gzip"))
                    {
                        stream = new GZipStream(stream, CompressionMode.Decompress);
                    }
                    else if (response.ContentEncoding.ToLower().Contains("deflate"))
                    {
                        stream = new DeflateStream(stream, CompressionMode.Decompress);
                    }
                }

                // Reads as UTF-8 unless the body starts with a byte-order mark for another
                // encoding.
                using (StreamReader sr1 = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"), true))
                {
                    // The body is read only for status 200. Any other status, even 201 or 204,
                    // stores StatusDescription instead; 201 gives "Created".
                    if (response.StatusCode.ToString() == "OK")
                        responseBody = sr1.ReadToEnd();
                    else
                        responseBody = response.StatusDescription;

                    _logger.LogInformation($"CallWebRequest Response Body: {responseBody}");

                    // assertion[검증로직]
                    string checkStr = !string.IsNullOrEmpty(rb.Verification) ? rb.Verification : "No Assertion";
                    // A plain substring check. With no Verification set, the body must contain the
                    // literal "No Assertion" to pass.
                    isVerificationResult = responseBody.ToString().Contains(checkStr);
                    _logger.LogInformation($"CallWebRequest Response VerificationResult: {isVerificationResult}");

                    // Sets rb.Status to the success or failure status, matching Result in the
                    // summary.
                    rb.Status = isVerificationResult ? TestStatus.성공.ToString() : TestStatus.실패.ToString();

                    sbLog.Append(string.Format("[{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    sbLog.Append($" {rb.Step} Log Start]\r\n");
                    // Pretty-prints the body when the headers mention application/json and the
                    // body has a brace or bracket pair. A body containing "{}" or "[]" anywhere is
                    // logged raw. Invalid JSON makes JToken.Parse throw, which the catch rethrows,
                    // failing the call.
                    if (responseHeaders.Contains("application/json") && (responseBody.Contains("{") && responseBody.Contains("}") || responseBody.Contains("[") && responseBody.Contains("]")) 
                        && !responseBody.Contains("{}") && !responseBody.Contains("[]"))
                    {
                        var jsonElement = JToken.Parse(responseBody);
                        sbLog.Append(string.Format("{0}\r\n", jsonElement.ToString()));
                    }
                    else
                    {
                        sbLog.Append(string.Format("{0}\r\n", responseBody));
                    }
                    
                    // The end line records HTTP status, verification text, pass or fail, and
                    // elapsed milliseconds.
                    sbLog.Append(string.Format("[{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    sbLog.Append($" {rb.Step} Log End][Status: {response.StatusCode} | " +
                        $"Assertion({rb.Verification}): {rb.Status} | Time: {elapsedTime}]\r\n");
                    testLog = sbLog.ToString();
                    testLog += Environment.NewLine;

                    // to responseSummary
                    resSummary.Seq = seq.ToString();
                    // Summary fields are copied from the row and the response; ExecuteAsync reads
                    // Result, ApiType and ElapsedTime from them.
                    resSummary.ApiType = rb.ApiType;
                    resSummary.Id = rb.Id;
                    resSummary.Step = rb.Step;
                    resSummary.Url = rb.TestUrl.ToString();
                    resSummary.StatusCode = response.StatusCode.ToString();
                    resSummary.Result = isVerificationResult;
                    // Whole milliseconds as text; it is 0 when the response came from a
                    // ProtocolError.
                    resSummary.ElapsedTime = elapsedTime.ToString();

                    if (!string.IsNullOrEmpty(rb.Variable))
                    {
                        // Several definitions are separated by '©', each read as name-left-right.
                        // Only segments before the last '©' are used, so "a-L-R©b-X-Y©" yields a
                        // and b. Fields are split on '-', so a name or boundary containing '-'
                        // shifts the fields.
                        if (rb.Variable.Contains("©")) // 하나의 API에서 여러 개의 응답 변수 값이 저장되는 경우
                        {
                            string[] splitVariable = rb.Variable.Split('©');// 응답변수목록을 ©로 나누어 응답변수 목록을 저장한다
                            for (int m = 0; m < splitVariable.Length - 1; m++)
                            {
                                // 응답변수명을
                                string[] splitColumns = splitVariable[m].Split('-');
                                varName = splitColumns[0].ToString();
                                // Value start is the end of the left boundary. For body
                                // {"eid":"42"} with left boundary "eid":" (7 characters, found at
                                // index 1), start is 8.
                                int start = responseBody.IndexOf(splitColumns[1].ToString()) + splitColumns[1].ToString().Length;

                                if (start != -1)
                                {
                                    //var 태그 다음부터 잘라냄
                                    string copyStr = responseBody.Substring(start, responseBody.Length - start);

                                    // end is measured from start. In the example the right
                                    // boundary " is found at 2 in 42"}, so Substring(8, 2) gives
                                    // "42".
                                    int end = copyStr.IndexOf(splitColumns[2].ToString());
                                    if (end != -1)
                                    {
                                        //응답변수값 산출
                                        varValue = responseBody.Substring(start, end);

                                        // 응답변수값을 리턴값으로 return 받아서 테스트 실행 및 재시도 에서 활용하도록
                                        ResponseVariable resVar = new ResponseVariable();
                                        // Seq is the segment's position in the '©' list, starting
                                        // at 0.
                                        resVar.Seq = m.ToString();
                                        resVar.Step = rb.Step;
                                        resVar.VariableName = varName;
                                        resVar.VariableValue = varValue;
                                        // Detail is filled by splitting the whole Variable string
                                        // on '@' and each piece on '-' into type, name, left
                                        // boundary and right boundary.
                                        if (!string.IsNullOrEmpty(rb.Variable))
                                        {
                                            foreach (var v in rb.Variable.Split("@"))
                                            {
                                                VariableDetail variableDetail = new VariableDetail();
                                                variableDetail.Type = v.Split('-')[0].ToString();
                                                variableDetail.Name = v.Split('-')[1].ToString();
                                                variableDetail.LeftBoundary = v.Split('-')[2].ToString();
                                                variableDetail.RightBoundary = v.Split('-')[3].ToString();
                                                resVar.Detail.Add(variableDetail);
                                            }
                                        }
                                        resVariableList.Add(resVar);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 응답변수명을 variable 속성에서 파싱한다 (예: var-${eid}-\"eid\":\"-\"}-str-0)
                            string[] splitVariable = rb.Variable.Split('-');
                            // 첫번째는 Postman script 과의 호환을 위해 var를 붙여 저장한다
                            varName = splitVariable[1].ToString();
                            // 두번째 앞 문자열 길이를 변수값에 담는다
                            int start = responseBody.IndexOf(splitVariable[2].ToString()) + splitVariable[2].ToString().Length;
                            // In this single-definition form the name is at index 1 and the
                            // boundaries at 2 and 3; index 0 holds the type.
                            if (start != -1)
                            {
                                //var 태그 다음부터 잘라냄
                                string copyStr = responseBody.Substring(start, responseBody.Length - start);
                                //변수의 끝
                                int end = copyStr.IndexOf(splitVariable[3].ToString());
                                // As above, end is relative to start, so it is used directly as
                                // the substring length.
                                if (end != -1)
                                {
                                    //응답변수값 산출
                                    varValue = responseBody.Substring(start, end);

                                    // 응답변수값을 리턴값으로 return 받아서 테스트 실행 및 재시도 에서 활용하도록
                                    ResponseVariable resVar = new ResponseVariable();
                                    // A single definition always gets Seq "1".
                                    resVar.Seq = "1";
                                    resVar.Step = rb.Step;
                                    resVar.VariableName = varName;
                                    resVar.VariableValue = varValue;
                                    if (!string.IsNullOrEmpty(rb.Variable))
                                    {
                                        foreach (var v in rb.Variable.Split("@"))
                                        {
                                            VariableDetail variableDetail = new VariableDetail();
                                            variableDetail.Type = v.Split('-')[0].ToString();
                                            variableDetail.Name = v.Split('-')[1].ToString();
                                            variableDetail.LeftBoundary = v.Split('-')[2].ToString();
                                            variableDetail.RightBoundary = v.Split('-')[3].ToString();
                                            resVar.Detail.Add(variableDetail);
                                        }
                                    }
                                    // At most one variable is returned for a single definition,
                                    // and none when either boundary is not found.
                                    resVariableList.Add(resVar);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the stack trace is logged only when there is no
                // inner exception; otherwise only the inner message is logged.
                _logger.LogError("GetResponseHeader Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            _logger.LogInformation("GetResponseHeader : Ended");
            // Item2 is the log block that ExecuteAsync appends to the run log and stores on the
            // row.
            return new Tuple<List<ResponseHeader>, string, ResponseSummary, List<ResponseVariable>>(resHeaderList, testLog, resSummary, resVariableList);
        }

        /// <summary>
        /// 파라미터로 전달된 api의 Spec을 조회한다
        /// </summary>
        /// <param name="rb"></param>
        public Tuple<RestBuilder, List<RequestHeader>, List<RequestQueryParam>, List<RequestQueryParam>, string, List<RequestBinary>, List<VariableDetail>> GetApiSpecAsync(RestBuilder rb)
        {
            // Runs synchronously despite its name. It splits a row's stored strings into lists for
            // display. It also sets RealUrl, TestUrl, Server and possibly ContentType on the given
            // row and returns that same row.
            if (rb == null)
                throw new ArgumentException("프로젝트 정보가 없습니다.");

            _logger.LogInformation("GetApiSpecAsync : Started");
            List<RequestHeader> headerList = new List<RequestHeader>();
            List<RequestQueryParam> queryList = new List<RequestQueryParam>();
            List<RequestQueryParam> paramList = new List<RequestQueryParam>();
            string paramData = string.Empty;
            List<RequestBinary> binaryFileList = new List<RequestBinary>();
            string binaryData = string.Empty;
            List<VariableDetail> varList = new List<VariableDetail>();

            try
            {
                // BaseUri, Url 치환 후 서버 정보 저장
                rb.RealUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                rb.TestUrl = new Uri(rb.Url.Replace("{BaseUri}", rb.BaseUri.ToString().TrimEnd('/')));
                // Server is the scheme, host and port only; see GetServerInfo.
                rb.Server = GetServerInfo(rb.RealUrl);

                // Header 파싱 정보 Payload에 저장
                if (!string.IsNullOrEmpty(rb.RequestHeader) && rb.RequestHeader.Contains(":"))
                {
                    // Same "type:key:value" format as CallWebRequestAsync; here the type at index
                    // 0 is kept too.
                    if (rb.RequestHeader.Contains("@"))
                    {
                        foreach (var h in rb.RequestHeader.Split('@'))
                        {
                            // A Content-Type entry also sets the row's ContentType, which the
                            // post-data branches below test.
                            if (h.Split(':')[1].ToString() == "Content-Type")
                                rb.ContentType = h.Split(':')[2].ToString();

                            RequestHeader header = new RequestHeader();
                            header.Type = h.Split(':')[0].ToString();
                            header.HeaderKey = h.Split(':')[1].ToString();
                            header.HeaderValue = h.Split(':')[2].ToString();
                            headerList.Add(header);
                        }
                    }
                    else
                    {
                        // Single entry without '@': parsed the same way.
                        if (rb.RequestHeader.Split(':')[1].ToString() == "Content-Type")
                            rb.ContentType = rb.RequestHeader.Split(':')[2].ToString();

                        RequestHeader header = new RequestHeader();
                        header.Type = rb.RequestHeader.Split(':')[0].ToString();
                        header.HeaderKey = rb.RequestHeader.Split(':')[1].ToString();
                        header.HeaderValue = rb.RequestHeader.Split(':')[2].ToString();
                        headerList.Add(header);
                    }
                }

                // QueryString 파싱 정보 Payload에 저장
                if (rb.QueryStrings.Count > 0)
                {
                    // Each query entry's name, value, comment and parameter flag are copied into a
                    // display record.
                    foreach (var h in rb.QueryStrings)
                    {
                        RequestQueryParam header = new RequestQueryParam();
                        header.HeaderKey = h.name;
                        header.HeaderValue = h.value;
                        header.Description = h.comment;
                        header.Parameterized = h.parameter;
                        queryList.Add(header);
                    }
                }

                // Post방식이고 content-type이 form urlencoded또는 multipart/form-data인 경우
                if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.PostDataDb.Contains(":")
                    && (rb.ContentType.Contains("application/x-www-form-urlencoded") || rb.ContentType.Contains("multipart/form-data")))
                {
                    // Form-encoded and multipart post data are comma-separated
                    // "key:value:description:parameterized" entries, and all four fields must be
                    // present. ContentType must be non-null here once PostDataDb is non-empty and
                    // contains ':'.
                    if (rb.PostDataDb.Contains(","))
                    {
                        foreach (var p in rb.PostDataDb.Split(','))
                        {
                            RequestQueryParam param = new RequestQueryParam();
                            param.HeaderKey = p.Split(':')[0].ToString();
                            param.HeaderValue = p.Split(':')[1].ToString();
                            param.Description = p.Split(':')[2].ToString();
                            param.Parameterized = p.Split(':')[3].ToString();
                            paramList.Add(param);
                        }
                    }
                    else
                    {
                        RequestQueryParam param = new RequestQueryParam();
                        param.HeaderKey = rb.PostDataDb.Split(':')[0].ToString();
                        param.HeaderValue = rb.PostDataDb.Split(':')[1].ToString();
                        param.Description = rb.PostDataDb.Split(':')[2].ToString();
                        param.Parameterized = rb.PostDataDb.Split(':')[3].ToString();
                        paramList.Add(param);
                    }
                }
                else if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.PostDataDb.Contains(":") && rb.ContentType.Contains("application/json")
                    && (!rb.PostDataDb.Contains("{") && !rb.PostDataDb.Contains("}") && !rb.PostDataDb.Contains("[") && !rb.PostDataDb.Contains("]")))
                {
                    // postdata가 {}, [] 없이 파라미터만 있는 경우(예: id:abc-111)
                    if (rb.PostDataDb.Contains(","))
                    {
                        // JSON content whose post data has no braces or brackets is treated as
                        // flat entries in the same four-field format. A real JSON body such as
                        // {"a":1} contains braces, so it falls through to the next branch, which
                        // pretty-prints it into paramData.
                        foreach (var p in rb.PostDataDb.Split(','))
                        {
                            RequestQueryParam param = new RequestQueryParam();
                            param.HeaderKey = p.Split(':')[0].ToString();
                            param.HeaderValue = p.Split(':')[1].ToString();
                            param.Description = p.Split(':')[2].ToString();
                            param.Parameterized = p.Split(':')[3].ToString();
                            paramList.Add(param);
                        }
                    }
                    else
                    {
                        RequestQueryParam param = new RequestQueryParam();
                        param.HeaderKey = rb.PostDataDb.Split(':')[0].ToString();
                        param.HeaderValue = rb.PostDataDb.Split(':')[1].ToString();
                        param.Description = rb.PostDataDb.Split(':')[2].ToString();
                        param.Parameterized = rb.PostDataDb.Split(':')[3].ToString();
                        paramList.Add(param);
                    }
                }
                else if (!string.IsNullOrEmpty(rb.PostDataDb) && rb.ContentType.Contains("application/json")
                    && ((rb.PostDataDb.Contains("{") && rb.PostDataDb.Contains("}")) || (rb.PostDataDb.Contains("[") && rb.PostDataDb.Contains("]"))))
                {
                    // json형태로 postdata가 있는 경우
                    paramData = JToken.Parse(rb.PostDataDb).ToString(Newtonsoft.Json.Formatting.Indented);
                }

                // 바이너리 파일 파싱 정보 Payload에 저장
                if (!string.IsNullOrEmpty(rb.BinaryFile) && rb.BinaryFile.Contains(":"))
                {
                    // BinaryFile holds comma-separated "name:location" pairs, the same format
                    // CallWebRequestAsync uses for uploads.
                    if (rb.BinaryFile.Contains(","))
                    {
                        foreach (var b in rb.BinaryFile.Split(','))
                        {
                            RequestBinary header = new RequestBinary();
                            header.FileName = b.Split(':')[0].ToString();
                            header.FileLocation = b.Split(':')[1].ToString();
                            binaryFileList.Add(header);
                        }
                    }
                    else
                    {
                        RequestBinary header = new RequestBinary();
                        header.FileName = rb.BinaryFile.Split(':')[0].ToString();
                        header.FileLocation = rb.BinaryFile.Split(':')[1].ToString();
                        binaryFileList.Add(header);
                    }
                }

                // 응답 변수 파싱 정보 Payload에 저장
                if (!string.IsNullOrEmpty(rb.Variable) && rb.Variable.Contains("@")) // 여러건일 때
                {
                    if (rb.Variable.Contains("@"))
                    {
                        // Each '@'-separated entry is read as type-name-left-right. A Variable
                        // string without '@' leaves the list empty, because the enclosing test
                        // requires '@'.
                        foreach (var v in rb.Variable.Split('@'))
                        {
                            VariableDetail value = new VariableDetail();
                            value.Type = v.Split('-')[0].ToString();
                            value.Name = v.Split('-')[1].ToString();
                            value.LeftBoundary = v.Split('-')[2].ToString();
                            value.RightBoundary = v.Split('-')[3].ToString();
                            varList.Add(value);
                        }
                    }
                    else
                    {
                        VariableDetail value = new VariableDetail();
                        value.Type = rb.Variable.Split('-')[0].ToString();
                        value.Name = rb.Variable.Split('-')[1].ToString();
                        value.LeftBoundary = rb.Variable.Split('-')[2].ToString();
                        value.RightBoundary = rb.Variable.Split('-')[3].ToString();
                        varList.Add(value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the same inner-message-or-stack-trace logging as GetResponseMessage before
                // rethrowing.
                _logger.LogError("GetApiSpecAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetApiSpecAsync : Failed");
                throw;
            }

            _logger.LogInformation("GetApiSpecAsync : Ended");
            // Returns the same row object that was passed in, now holding the resolved URLs,
            // server and content type.
            return new Tuple<RestBuilder, List<RequestHeader>, List<RequestQueryParam>, List<RequestQueryParam>, string, List<RequestBinary>, List<VariableDetail>>
                (rb, headerList, queryList, paramList, paramData, binaryFileList, varList);
        }

        /// <summary>
        /// GetServerInfo
        /// </summary>
        /// <param name="url"></param>
        public string GetServerInfo(Uri url)
        {
            UriBuilder builder = new UriBuilder();
            builder.Scheme = url.Scheme;
            builder.Host = url.Host;
            builder.Port = url.Port;

            // The trailing '/' that Uri adds to a bare authority is trimmed.
            return builder.Uri.ToString().TrimEnd('/');
        }

        /// <summary>
        /// GetStepCountAsync
        /// </summary>
        /// <param name="step"></param>
        public async Task<string> GetStepCountAsync(string step)
        {
            // Returns the repository's count for the step name as a string.
            return await _restBuilderRepository.GetStepCountAsync(step);
        }

        /// <summary>
        /// UpdateTestResultFile
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="testResult"></param>
        public bool UpdateTestResultFile(string testName, string testResult)
        {
            // Synchronous; passes the test name and result text to the repository and returns its
            // result.
            return _restBuilderRepository.UpdateTestResultFile(testName, testResult);
        }

        #region 파라미터라이징 설정화면
        /// <summary>
        /// 파리미터 목록 검색
        /// </summary>
        public async Task<List<string>> GetParameterListAsync(string id, string testType)
        {
            // Returns the repository's parameter names for the test id and type.
            return await _restBuilderRepository.GetParameterListAsync(id, testType);
        }

        /// <summary>
        /// 테스트 데이터 위치와 컬럼
        /// </summary>
        public async Task<string> GetTestDataLocationAsync(string id, string testType, string parameter)
        {
            // Returns the repository's string for the given parameter, unchanged.
            return await _restBuilderRepository.GetTestDataLocationAsync(id, testType, parameter);
        }
        #endregion

        /// <summary>
        /// Looks up a row by scenario test id and step; UpdateAsync uses it as its scenario
        /// existence check.
        /// </summary>
        public async Task<RestBuilder> GetByScenarioTestIdAsync(string testId, string step)
        {
            return await _restBuilderRepository.GetByScenarioTestIdAsync(testId, step);
        }
        /// <summary>
        /// Returns the repository's row count for the service, as a string.
        /// </summary>
        public async Task<string> GetCountByServiceIdAsync(string serviceId)
        {
            return await _restBuilderRepository.GetCountByServiceIdAsync(serviceId);
        }

        /// <summary>
        /// 오픈API 첨부파일 업로드
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName)
        {
            // Records an already stored file's path and name against the row; this method itself
            // does not touch the file.
            return await _restBuilderRepository.SaveAttachmentAsync(id, testType, creator, realfilePath, fileName);
        }

        /// <summary>
        /// 오픈API를 조회한다
        /// </summary>
        public async Task<RestBuilder> GetByIdAsync(string id)
        {
            // Returns the repository's row for the id without any existence check.
            return await _restBuilderRepository.GetByIdAsync(id);
        }
        #endregion
    }
}
