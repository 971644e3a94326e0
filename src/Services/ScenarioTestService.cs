/*
 * Manages scenario test records and runs their Selenium scripts. Most methods pass straight
 * through to the scenario test repository, and the update and delete paths first confirm that the
 * record exists. AddAsync stores a new test and, for Selenium tests, copies a script template into
 * the project folder and registers it as an attachment. ExecuteSeleniumAsync copies that script
 * into a report folder, runs pytest through a shell, and hands the captured output to
 * ExecuteSelenium_Exited. ExecuteSelenium_Exited parses the HTML report into a SeleniumResponse,
 * archives the report folder, may create or update a tuning entry, and stores the test result
 * through the REST builder repository.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.SystemDTO;
using Backend.Models.ScenarioTestDTO;
using Backend.Models.TuningDTO;
using Backend.Repositories;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Backend.Models.ServiceTestDTO;
using Newtonsoft.Json.Linq;
using System.Text;
using System.IO.Compression;

namespace Backend.Services
{
    public class ScenarioTestService : IScenarioTestService
    {
        /// <summary>
        /// Only the Selenium execution path uses the REST builder and tuning repositories, and only
        /// the add, execute and script-fetch paths use the file repository; the other members
        /// depend only on the scenario test repository.
        /// </summary>
        private readonly IScenarioTestRepository _scenarioTestRepository;
        private readonly ILogger<ScenarioTestService> _logger;
        private readonly ISystemService _systemService;
        /// <summary>
        /// Used to read the "projectName" item from the current request, so the methods that touch
        /// project folders need an active HTTP request whose Items already holds that key.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRestBuilderRepository _restBuilderRepository;
        private readonly IFileRepository _fileRepository;
        private readonly ITuningRepository _tuningRepository;
        public ScenarioTestService(IScenarioTestRepository scenarioTestInfoRepository,
                                     ILogger<ScenarioTestService> logger,
                                     ISystemService systemService,
                                     IHttpContextAccessor httpContextAccessor,
                                     IRestBuilderRepository restBuilderRepository,
                                     IFileRepository fileRepository,
                                     ITuningRepository tuningRepository)
        {
            _scenarioTestRepository = scenarioTestInfoRepository;
            _logger = logger;
            _systemService = systemService;
            _httpContextAccessor = httpContextAccessor;
            _restBuilderRepository = restBuilderRepository;
            _fileRepository = fileRepository;
            _tuningRepository = tuningRepository;
        }

        public async Task<int> GetCountAsync(ScenarioTestSearchCriteria searchCriteria)
        {
            return await _scenarioTestRepository.GetCountAsync(searchCriteria);
        }

        /// <summary>
        /// Inserts the record first so the new database id can serve as the prefix of the script
        /// file name. Non-Selenium tools only get the database row. The method returns true
        /// whenever no exception is thrown.
        /// </summary>
        public async Task<bool> AddAsync(ScenarioTest scenarioTest, string creator)
        {
            var maxId = await _scenarioTestRepository.AddAsync(scenarioTest);
            // Writes the generated id back onto the caller's object, so the caller sees the stored
            // id after the call.
            scenarioTest.Id = maxId.ToString();

            // Example: id 12 and TestCase "Login" give "12_Login", and the script becomes
            // "12_Login.py". ExecuteSeleniumAsync rebuilds the same id_testCase name to find the
            // script.
            var testName = maxId + "_" + scenarioTest.TestCase;
            // ToString on a missing Items entry throws NullReferenceException, so the request
            // pipeline must set "projectName" before this service is called.
            var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

            if(scenarioTest.TestTool == "SELENIUM")
            {
                var folderPath = _systemService.GetProjectFolderPath();
                FileMgmt.CopySeleniumTemplate(projectName, folderPath, testName);
                // The target path uses the same folderPath, projectName and testName that were
                // handed to the template copy. The full path is passed as both the stored path and
                // the file name.
                var target = Path.Combine(folderPath, projectName, "200_설계", "230_시나리오설계", "UI자동화", testName + ".py");
                await _fileRepository.SaveAttachmentAsync(maxId.ToString(), "2", creator, target, target);
            }

            return true;
        }

        /// <summary>
        /// The record is looked up before deletion so that a missing item surfaces as
        /// NotFoundException rather than as a silent repository result.
        /// </summary>
        public async Task<bool> DeleteAsync(string id)
        {
            var result = await GetByIdAsync(id);

            // A record counts as absent when its Id converts to an empty string. SaveAsync,
            // UpdateTestStatus and SaveAutomationTypeAsync use the same check.
            if (string.IsNullOrEmpty(result.Id.ToString()))
            {
                throw new NotFoundException("삭제 대상 항목이 없습니다.");
            }
            else
            {
                return await _scenarioTestRepository.DeleteAsync(id);
            }
        }

        public async Task<List<ScenarioTestList>> GetAllAsync(PaginationFilter filter, ScenarioTestSearchCriteria searchCriteria)
        {
            return await _scenarioTestRepository.GetAllAsync(filter, searchCriteria);
        }

        public async Task<EditScenarioTest> GetByIdAsync(string id)
        {
            return await _scenarioTestRepository.GetByIdAsync(id);
        }

        public async Task<int> GetScenarioTestTuningCountAsync(string id)
        {
            return await _scenarioTestRepository.GetScenarioTestTuningCountAsync(id);
        }

        public async Task<int> GetTestCaseCountAsync(string testCase)
        {
            return await _scenarioTestRepository.GetTestCaseCountAsync(testCase);
        }

        /// <summary>
        /// Writes only after GetByIdAsync has confirmed an existing Id for scenarioTest.Id.
        /// Otherwise NotFoundException is thrown and nothing is saved.
        /// </summary>
        public async Task<bool> SaveAsync(ScenarioTest scenarioTest)
        {
            var result = await GetByIdAsync(scenarioTest.Id);
            if (string.IsNullOrEmpty(result.Id.ToString()))
            {
                throw new NotFoundException("업데이트 대상 항목이 없습니다.");
            }
            else
            {
                return await _scenarioTestRepository.SaveAsync(scenarioTest);
            }
        }

        public async Task<int> GetMaxCycleAsync(string testType)
        {
            return await _scenarioTestRepository.GetMaxCycleAsync(testType);
        }

        public async Task<List<RelatedTuningList>> GetRelatedTuningListByIdAsync(string id)
        {
            return await _scenarioTestRepository.GetRelatedTuningListByIdAsync(id);
        }

        public async Task<List<ScenarioTestHistory>> GetScenarioTestHistorySummaryAsync(PaginationFilter filter, string id)
        {
            return await _scenarioTestRepository.GetScenarioTestHistorySummaryAsync(filter, id);
        }

        public async Task<List<ScenarioTestTrend>> GetTestHistoryTrendAsync(string id, string startDate, string endDate)
        {
            return await _scenarioTestRepository.GetTestHistoryTrendAsync(id, startDate, endDate);
        }

        public async Task<bool> UpdateTestStatus(string id, string testType)
        {
            var scenarioTeset = await GetByIdAsync(id);
            if (string.IsNullOrEmpty(scenarioTeset.Id.ToString()))
            {
                throw new NotFoundException("해당 정보를 찾을 수 없습니다.");
            }
            else
            {
                return await _scenarioTestRepository.UpdateTestStatus(id, testType);
            }
        }

        public async Task<bool> AddCycleAsync(string testType)
        {
            return await _scenarioTestRepository.AddCycleAsync(testType);
        }

        public async Task<bool> DeleteCycleAsync(string testType, string cycle)
        {
            return await _scenarioTestRepository.DeleteCycleAsync(testType, cycle);
        }

        public async Task<List<ScenarioTestCycleHistory>> GetScenarioTestCycleHistoryAsync(string testCase)
        {
            return await _scenarioTestRepository.GetScenarioTestCycleHistoryAsync(testCase);
        }

        public async Task<List<string>> GetScenarioTestTypeAsync()
        {
            return await _scenarioTestRepository.GetScenarioTestTypeAsync();
        }

        /// <summary>
        /// The two overloads differ only in whether a separate real file path is passed.
        /// ExecuteSelenium_Exited uses the four-argument form to store the zipped report folder.
        /// </summary>
        public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
        {
            return await _scenarioTestRepository.SaveAttachmentAsync(id, creator, fileName);
        }

        public async Task<bool> SaveAttachmentAsync(string id, string creator, string realfilePath, string fileName)
        {
            return await _scenarioTestRepository.SaveAttachmentAsync(id, creator, realfilePath, fileName);
        }

        public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id)
        {
            return await _scenarioTestRepository.GetAttachmentListAsync(filter, id);
        }

        public async Task<bool> DeleteAttachmentAsync(string attachmentId)
        {
            return await _scenarioTestRepository.DeleteAttachmentAsync(attachmentId);
        }

        public async Task<string> GetBinaryFileAsync(string attachmentId)
        {
            return await _scenarioTestRepository.GetBinaryFileAsync(attachmentId);
        }

        public async Task<int> GetAttachmentCountAsync(string id)
        {
            return await _scenarioTestRepository.GetAttachmentCountAsync(id);
        }

        public async Task<int> GetScenarioTestHistoryCountAsync(string id)
        {
            return await _scenarioTestRepository.GetScenarioTestHistoryCountAsync(id);
        }

        public async Task<List<ScenarioTestList>> GetScenarioListByTesterAsync(string tester, string testTool, string automation)
        {
            return await _scenarioTestRepository.GetScenarioListByTesterAsync(tester, testTool, automation);
        }

        public async Task<List<ScenarioTestHistory>> GetFavoriteHistorySummaryAsync(PaginationFilter filter, string favoriteId)
        {
            return await _scenarioTestRepository.GetFavoriteHistorySummaryAsync(filter, favoriteId);
        }

        public async Task<int> GetFavoriteHistoryCountAsync(string favoriteId)
        {
            return await _scenarioTestRepository.GetFavoriteHistoryCountAsync(favoriteId);
        }

        public async Task<List<ScenarioTestTrend>> GetFavoriteHistoryTrendAsync(string favoriteId, string startDate, string endDate)
        {
            return await _scenarioTestRepository.GetFavoriteHistoryTrendAsync(favoriteId, startDate, endDate);
        }

        public async Task<bool> SaveAutomationTypeAsync(string id, string testTool)
        {
            var scenarioTeset = await GetByIdAsync(id);
            if (string.IsNullOrEmpty(scenarioTeset.Id.ToString()))
            {
                throw new NotFoundException("해당 정보를 찾을 수 없습니다.");
            }
            else
            {
                return await _scenarioTestRepository.SaveAutomationTypeAsync(id, testTool);
            }
        }

        public async Task<List<ScenarioTestList>> GetListForAllTestAsync(PaginationFilter filter, string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            return await _scenarioTestRepository.GetListForAllTestAsync(filter, type, bizType, tester, testScenario, testCase, automation);
        }

        public async Task<List<ScenarioTestList>> GetListForAllTestAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            return await _scenarioTestRepository.GetListForAllTestAsync(type, bizType, tester, testScenario, testCase, automation);
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is callable only through an
        /// IScenarioTestService reference and not on a ScenarioTestService variable.
        /// </summary>
        async Task<int> IScenarioTestService.GetListForAllTestCountAsync(string type, string bizType, string tester, string testScenario, string testCase, string automation)
        {
            return await _scenarioTestRepository.GetListForAllTestCountAsync(type, bizType, tester, testScenario, testCase, automation);
        }

        /// <summary>
        /// Runs a stored Selenium test synchronously. It resolves the script from the tool setting,
        /// prepares a report folder based on runMode, runs pytest in a hidden shell, and then
        /// parses the results. It returns the raw output as two entries, standard output then
        /// standard error. Any exception is logged and rethrown.
        /// </summary>
        public async Task<List<string>> ExecuteSeleniumAsync(string id, string testCase, string browser, string os, string buildNo, string testEnv, string runMode, string favoriteId, string execDate)
        {
            _logger.LogInformation("ExecuteSelenium : Started");
            string htmlReportPath = string.Empty;
            string htmlReportFilePath = string.Empty;
            var rootFolder = _systemService.GetProjectFolderPath();
            var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            var toolSetting = await _systemService.GetToolSettingAsync();
            var filePath = string.Empty;
            List<string> outputList = new List<string>();

            // The tool setting chooses the folder layout. "LR" uses English folder names, "JM"
            // uses Korean folder names, and both put the script at id_testCase.py.
            if (toolSetting.TestTool == "LR")
            {
                filePath = Path.Combine(rootFolder, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "UI-AUTOMATION", id + "_" + testCase + ".py");
            }
            else if (toolSetting.TestTool == "JM")
            {
                filePath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "UI자동화", id + "_" + testCase + ".py");
            }

            // execTime has eight digits: month, day, hour and minute. It is used only in the
            // report file name for runMode "1" and "2".
            var execTime = DateTime.Now.ToString("MMddHHmm");
            var fileInfo = new FileInfo(filePath);

            // The script must already exist on disk. Otherwise NotFoundException is thrown before
            // any folder is created or any process is started.
            if (!fileInfo.Exists)
            {
                throw new NotFoundException("테스트 스크립트가 없습니다.");
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                using Process process_ = new Process();
                process_.StartInfo = psi;

                // The shell is not given a command on its command line. Commands are sent later
                // through redirected standard input, which lets the same approach work for both
                // cmd.exe and bash.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    psi.FileName = "cmd.exe";
                }
                else
                {
                    psi.FileName = "/bin/bash";
                }

                // runMode "0" writes into a subfolder next to the script, named id_testCase, and
                // the report file there ends in "_debug.html". Repeated runs in this mode reuse
                // that folder.
                if (runMode == "0")
                {
                    if (toolSetting.TestTool == "LR")
                    {
                        htmlReportPath = Path.Combine(rootFolder, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "UI-AUTOMATION", id + "_" + testCase);
                        htmlReportFilePath = Path.Combine(rootFolder, projectName, "200_DESIGN", "230_SCENARIO-DESIGN", "UI-AUTOMATION", id + "_" + testCase, id + "_" + testCase + "_debug.html");
                    }
                    else if (toolSetting.TestTool == "JM")
                    {
                        htmlReportPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "UI자동화", id + "_" + testCase);
                        htmlReportFilePath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "UI자동화", id + "_" + testCase, id + "_" + testCase + "_debug.html");
                    }
                    if (!Directory.Exists(htmlReportPath))
                    {
                        Directory.CreateDirectory(htmlReportPath);
                    }
                    // A pytest_screenshots subfolder is created in each report folder before the
                    // run starts.
                    if (!Directory.Exists(Path.Combine(htmlReportPath, "pytest_screenshots")))
                    {
                        Directory.CreateDirectory(Path.Combine(htmlReportPath, "pytest_screenshots"));
                    }
                }
                else if(runMode == "1" || runMode == "2")
                {
                    if (toolSetting.TestTool == "LR")
                    {
                        htmlReportPath = Path.Combine(rootFolder, projectName, "400_DELIVERY", "410_COLLECT-RESULT", "UI-AUTOMATION", id + "_" + testCase, $"{id + "_" + testCase}_{execDate}");
                        htmlReportFilePath = Path.Combine(rootFolder, projectName, "400_DELIVERY", "410_COLLECT-RESULT", "UI-AUTOMATION", id + "_" + testCase, $"{id + "_" + testCase}_{execDate}", $"{id}_{testCase}_{execTime}.html");
                    }
                    else if (toolSetting.TestTool == "JM")
                    {
                        htmlReportPath = Path.Combine(rootFolder, projectName, "400_평가", "410_결과수집", "UI자동화", id + "_" + testCase, $"{id + "_" + testCase}_{execDate}");
                        htmlReportFilePath = Path.Combine(rootFolder, projectName, "400_평가", "410_결과수집", "UI자동화", id + "_" + testCase, $"{id + "_" + testCase}_{execDate}", $"{id}_{testCase}_{execTime}.html");
                    }
                    if (!Directory.Exists(htmlReportPath))
                    {
                        Directory.CreateDirectory(htmlReportPath);
                    }
                    if (!Directory.Exists(Path.Combine(htmlReportPath, "pytest_screenshots")))
                    {
                        Directory.CreateDirectory(Path.Combine(htmlReportPath, "pytest_screenshots"));
                    }
                }
                // File.Copy without the overwrite flag throws if the destination exists, so any
                // earlier copy of the script is removed first. pytest then runs against this copy
                // in the report folder.
                if (File.Exists(Path.Combine(htmlReportPath, fileInfo.Name)))
                {
                    File.Delete(Path.Combine(htmlReportPath, fileInfo.Name));
                }
                File.Copy(filePath, Path.Combine(htmlReportPath, fileInfo.Name));

                process_.StartInfo = psi;
                psi.CreateNoWindow = true;
                // UseShellExecute must be false for the standard input, output and error streams
                // to be redirected.
                psi.UseShellExecute = false;
                // The working directory is the report folder, so the bare script name and report
                // name in the pytest command resolve inside that folder.
                psi.WorkingDirectory = htmlReportPath;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                process_.EnableRaisingEvents = false;

                process_.Start();
                if (runMode == "0")
                {
                    // QuoteArgument wraps each file name in double quotes so that names containing
                    // spaces reach pytest as single arguments.
                    process_.StandardInput.WriteLine($"pytest {QuoteArgument(fileInfo.Name)} --verbose --capture=fd --html-report={QuoteArgument($"{id}_{testCase}_debug.html")}");
                }
                else if(runMode == "1" || runMode == "2")
                {
                    process_.StandardInput.WriteLine($"pytest {QuoteArgument(fileInfo.Name)} --verbose --capture=fd --html-report={QuoteArgument($"{id}_{testCase}_{execDate}.html")}");
                }
                // Closing standard input ends the shell's command stream, so the shell exits after
                // pytest finishes. Without this, the ReadToEnd calls below would wait forever.
                process_.StandardInput.Close();

                // Standard output is read to the end before standard error. outputList therefore
                // always holds stdout at index 0 and stderr at index 1.
                using (var reader = process_.StandardOutput)
                {
                    var result = reader.ReadToEnd();
                    outputList.Add(result);
                    _logger.LogInformation("ExecuteSelenium StandardOutput : " + result);
                }

                using (var reader = process_.StandardError)
                {
                    var result = reader.ReadToEnd();
                    outputList.Add(result);
                    _logger.LogInformation("ExecuteSelenium StandardError : " + result);
                }

                // The process must have exited before the report is parsed, because
                // ExecuteSelenium_Exited reads the finished HTML file.
                process_.WaitForExit();
                await ExecuteSelenium_Exited(id, testCase, execDate, htmlReportFilePath, runMode, favoriteId, outputList);
            }
            catch (Exception ex)
            {
                // Because ?? binds more loosely than +, the log records either the inner
                // exception's message alone, or the outer message followed by its stack trace when
                // there is no inner exception.
                _logger.LogError("ExecuteSelenium Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("ExecuteSelenium : Ended");
            return outputList;
        }

        /// <summary>
        /// Turns a finished pytest HTML report into a SeleniumResponse, stores the report and run
        /// data as attachments, and records the result. Errors are only logged, so the caller
        /// always gets the model, even if it is only partly filled.
        /// </summary>
        public async Task<SeleniumResponse> ExecuteSelenium_Exited(string id, string creator, string execDate, string htmlReportFilePath, string runMode, string favoriteId, List<string> outputList)
        {
            var model = new SeleniumResponse();
            // The tuple pairs the raw process output with the model. It is serialized after
            // parsing, so the JSON holds the parsed counts as Item2 next to the output as Item1.
            Tuple<List<string>, SeleniumResponse> tuple = new(outputList, model);

            var status = string.Empty;
            try
            {
                // Thread.Sleep blocks the current thread for one second, unlike an awaited delay.
                Thread.Sleep(1000);
                if (File.Exists(htmlReportFilePath))
                {
                    await _scenarioTestRepository.SaveAttachmentAsync(id, creator, htmlReportFilePath, htmlReportFilePath);
                }
                // If the report file does not exist, ReadAllLines throws. The catch below logs the
                // error, and UpdateTestResultAsync is then skipped for this run.
                var lines = File.ReadAllLines(htmlReportFilePath, Encoding.UTF8).ToList();

                for (int i = 0; i <= lines.Count - 1; i++)
                {
                    // The counts are read by fixed line offsets from the suite_count_section
                    // marker, at 3, 7, 11 and so on up to 27. This relies on the report's exact
                    // line layout, and an offset past the end throws and is caught below.
                    if (lines[i].Contains("<div class=\"suite_count_section\">"))
                    {
                        model.ExecTime = execDate;
                        // Each value is taken from between the first '>' and the next '<'. For
                        // example, "<span class=x>5</span>" splits at '>' into "5</span", and the
                        // split at '<' leaves "5".
                        model.Passed = lines[i + 3].Split('>')[1].Split('<')[0];
                        model.Failed = lines[i + 7].Split('>')[1].Split('<')[0];
                        model.Skipped = lines[i + 11].Split('>')[1].Split('<')[0];
                        model.Xpassed = lines[i + 15].Split('>')[1].Split('<')[0];
                        model.Xfailed = lines[i + 19].Split('>')[1].Split('<')[0];
                        model.Error = lines[i + 23].Split('>')[1].Split('<')[0];
                        model.Rerun = lines[i + 27].Split('>')[1].Split('<')[0];
                    }
                    // The loop stops at the testMetrics marker, so the suite counts are filled
                    // only if their marker appears earlier in the file.
                    if (lines[i].Contains("div class=\"tabcontent\" id=\"testMetrics\""))
                    {
                        // Only an exact "PASS" maps to the success status, and any other text maps
                        // to failure. If the marker is never found, status stays empty when it is
                        // passed to UpdateTestResultAsync.
                        status = lines[i + 16].Split('>')[1].Split('<')[0] == "PASS" ? "성공" : "실패";
                        // float.Parse uses the current culture, and text that is not a number
                        // throws FormatException. That exception reaches the catch, and the result
                        // is then not recorded.
                        model.OverallElapsedTime = float.Parse(lines[i + 17].Split('>')[1].Split('<')[0]);
                        break;
                    }
                }

                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(tuple, Newtonsoft.Json.Formatting.Indented);
                string jsonString1 = Newtonsoft.Json.JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented);
                // Archiving and tuning registration run only when execDate is given. The result
                // update further down runs either way.
                if (!string.IsNullOrEmpty(execDate))
                {
                    var fileInfo = new FileInfo(htmlReportFilePath);
                    // The zip is created beside the report folder. For example, folder
                    // ".../12_Login_X" becomes ".../12_Login_X.zip". It is deleted once the
                    // attachment is stored.
                    string zipPath = fileInfo.DirectoryName + ".zip";

                    Util.ZipDirectory(fileInfo.DirectoryName, zipPath);
                    await SaveAttachmentAsync(id, creator, zipPath, "SELENIUM");
                    File.Delete(zipPath);

                    //Tuning 자동등록
                    if (model.OverallStatus == "실패" && await _tuningRepository.GetTuningCountAsync(id, "단위부하") == "0")
                    {
                        Tuning tuning = new();
                        tuning.TunType = "Y";
                        tuning.DefectType = "기능";
                        tuning.TestType = "단위테스트";
                        tuning.Reviewer = creator;
                        tuning.ReviewDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                        tuning.Description = "테스트 자동화 솔루션에 의해 자동 등록됨";
                        tuning.Status = Util.TuningStatus.등록됨.ToString();
                        tuning.Scenario_Test_Id = id;

                        // The new tuning's id returned by AddAsync is used to attach the HTML
                        // report to that tuning.
                        var tuning_Id = await _tuningRepository.AddAsync(tuning);
                        await _tuningRepository.SaveAttachmentAsync(tuning_Id.ToString(), creator, htmlReportFilePath);
                    }
                    else if (model.OverallStatus == "실패" && await _tuningRepository.GetTuningCountAsync(id, "단위부하") != "0")
                    {
                        // The DataTable is disposed with a using declaration when the enclosing
                        // block ends.
                        using var dt = await _tuningRepository.GetRelatedTuningListAsync(id, "단위테스트");
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow row in dt.Rows)
                            {
                                // Rows are matched by the exact auto-registration description
                                // text. Each matching row repeats the same save with the id from
                                // GetExistingTuningIdAsync and attaches the report again.
                                if (row["description"].ToString() == "테스트 자동화 솔루션에 의해 자동 등록됨")
                                {
                                    Tuning tuning = new();
                                    tuning.Id = await _tuningRepository.GetExistingTuningIdAsync(id, "단위테스트");
                                    tuning.TunType = "Y";
                                    tuning.DefectType = "기능";
                                    tuning.TestType = "단위테스트";
                                    tuning.Reviewer = creator;
                                    tuning.ReviewDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                                    tuning.Description = "테스트 자동화 솔루션에 의해 자동 등록됨";
                                    tuning.Scenario_Test_Id = id;

                                    await _tuningRepository.SaveAsync(tuning);
                                    await _tuningRepository.SaveAttachmentAsync(id, creator, htmlReportFilePath);
                                }
                            }
                        }
                    }
                }

                
                // Both JSON strings are stored. jsonString holds the output together with the
                // model, and jsonString1 holds the model alone. The elapsed time is zero unless
                // the testMetrics line was parsed.
                await _restBuilderRepository.UpdateTestResultAsync(id, "2", creator, string.Empty, model.OverallElapsedTime, jsonString, jsonString1, status, execDate, favoriteId);
            }
            catch (Exception ex)
            {
                _logger.LogError("ExecuteSelenium_Exited Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            }
            return model;
        }

        public async Task<List<ScenarioTestRatio>> GetTestHistoryRatioAsync(string id, string startDate, string endDate)
        {
            return await _scenarioTestRepository.GetTestHistoryRatioAsync(id, startDate, endDate);
        }

        public async Task<List<ScenarioTestRatio>> GetFavoriteHistoryRatioAsync(string favoriteId, string startDate, string endDate)
        {
            return await _scenarioTestRepository.GetFavoriteHistoryRatioAsync(favoriteId, startDate, endDate);
        }

        /// <summary>
        /// Looks up the script attachments for the tool and calls GetBinaryFileAsync on each one.
        /// "SELENIUM" and "APPIUM" require at least one py attachment, and "UFT" requires at least
        /// one zip attachment while its csv attachments are optional. Any other tool does nothing.
        /// A failure is logged and then rethrown.
        /// </summary>
        public async Task GetTestScriptDataAsync(string id, string testTool)
        {
            try
            {
                if (testTool == "SELENIUM" || testTool == "APPIUM")
                {
                    var scriptList = await _fileRepository.GetAttachmentListAsync(id, "2", "py");
                    if(scriptList.Count == 0)
                    {
                        throw new NotFoundException("테스트 스크립트 파일이 없습니다.");
                    }

                    foreach (var script in scriptList)
                    {
                        await _fileRepository.GetBinaryFileAsync(script.Id);
                    }
                }
                else if(testTool == "UFT")
                {
                    var scriptList = await _fileRepository.GetAttachmentListAsync(id, "2", "zip");
                    if (scriptList.Count == 0)
                    {
                        throw new NotFoundException("UFT 스크립트 파일이 없습니다.");
                    }

                    foreach(var script in scriptList)
                    {
                        await _fileRepository.GetBinaryFileAsync(script.Id);
                    }

                    var csvList = await _fileRepository.GetAttachmentListAsync(id, "2", "csv");
                    // Unlike the script lookup, finding no csv attachments is not an error.
                    if(csvList.Count > 0)
                    {
                        foreach(var csv in csvList)
                        {
                            await _fileRepository.GetBinaryFileAsync(csv.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestScriptDataAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        public async Task<string> GetSeleniumHTMLFileNameAsync(string id, string testCase, string execTime)
        {
            return await _scenarioTestRepository.GetSeleniumHTMLFileNameAsync(id, testCase, execTime);
        }

        /// <summary>
        /// Removes every double quote from the value, then wraps the result in double quotes, so
        /// the value cannot close the quoting early. For example, a"b becomes "ab", and null
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
    }
}
