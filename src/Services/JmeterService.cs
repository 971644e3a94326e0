/*
 * Runs JMeter load tests for the current project and turns their output into stored results. A run
 * checks the test identity and agent list, then builds the jmx, result CSV, HTML report and log
 * paths under GetProjectFolderPath and the request's "projectName" item. It can copy CSV data
 * files to remote agents over HTTP, then starts the platform's JMeter script and waits for it to
 * exit. JMeterProcess_Exited then zips the report, filters the CSV through ExportCSV and hands the
 * rows and CPU collection to IJmeterRepository. StopTestScenarioAsync clears the shared instance
 * flag _bTestResultEnabled, which both the run path and JMeterProcess_Exited check before storing
 * results. Most other members pass chart and result queries to the repository, or block on
 * IInfluxDBService queries for real-time data.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models;
using Backend.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using Backend.Models.JmeterDTO;
using DashboardDTO = Backend.Models.DashboardDTO;
using InfluxdDBDTO = Backend.Models.InfluxdDBDTO;
using SubTestDTO = Backend.Models.SubTestDTO;

namespace Backend.Services
{
    /// <summary>
    /// Jmeter Test 수행 및 결과 요청 건 처리 Service
    /// </summary>
    public class JmeterService : IJmeterService
    {
        /// <summary>
        /// Collaborators set once in the constructor and never replaced. None is null-checked, so a
        /// missing registration shows up as a NullReferenceException at first use rather than at
        /// construction.
        /// </summary>
        private readonly ILogger<JmeterService> _logger;
        private readonly ISystemService _systemService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IJmeterRepository _jmeterRepository;
        private readonly IFileService _fileService;
        private readonly IInfluxDBService _influxDBService;

        /// <summary>
        /// Serializer settings used only by Upload to read the agent's JSON reply into UploadFIle;
        /// camelCase naming lets keys such as "filePath" bind to FilePath.
        /// </summary>
        private readonly JsonSerializerOptions _options = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        private readonly IUserOption _uOptions;

        /// <summary>
        /// Gate for result processing after a run, checked in RunScenarioAsync and
        /// JMeterProcess_Exited. Only StopTestScenarioAsync assigns it, and only to false, so once
        /// a stop has run on this instance it stays false for the instance's lifetime.
        /// </summary>
        private bool _bTestResultEnabled = true;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="sysInfoService"></param>
        /// <param name="httpContextAccessor"></param>
        /// <param name="jmeterInfoReposotory"></param>
        /// <param name="uOptions"></param>
        /// <param name="testRepository"></param>
        public JmeterService(ILogger<JmeterService> logger, ISystemService sysInfoService, IHttpContextAccessor httpContextAccessor, IJmeterRepository jmeterInfoReposotory, IUserOption uOptions, ITestRepository testRepository, IFileService fileService, IInfluxDBService influxDBService)
        {
            // Only stores the injected services; no settings are read and no I/O happens until a
            // method is called.
            _logger = logger;
            _systemService = sysInfoService;
            _httpContextAccessor = httpContextAccessor;
            _jmeterRepository = jmeterInfoReposotory;
            _uOptions = uOptions;
            _fileService = fileService;
            _influxDBService = influxDBService;
        }

        /// <summary>
        /// JMeter 실행
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LaunchJMeterAsync()
        {
            // Starts JMeter's batch file from TestToolPath\bin only when the configured TestTool
            // is "JM". Any other tool value skips everything, and the method still returns true.
            _logger.LogInformation("LaunchJMeter : Started");

            Models.SystemDTO.ToolSetting ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "JM")
            {
                try
                {
                    ProcessStartInfo psi = new();
                    using (Process process_ = new())
                    {
                        process_.StartInfo = psi;

                        // The path is built with a literal backslash and always names jmeter.bat.
                        // This differs from RunScenarioAsync and StopTestScenarioAsync, which
                        // choose .bat or .sh with Path.Combine according to the OS.
                        psi.FileName = $@"{ti.TestToolPath}\bin\jmeter.bat";
                        psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Normal;

                        process_.EnableRaisingEvents = false;

                        // A missing batch file is skipped without error. The method does not wait
                        // for the process. Disposing the Process object at the end of the using
                        // block releases only this handle and leaves the started JMeter running.
                        if (File.Exists(psi.FileName))
                        {
                            process_.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the inner exception's message when there is one, otherwise the outer
                    // message with its stack trace, then rethrows the original exception. Every
                    // catch block in this class uses the same pattern.
                    _logger.LogError($"LaunchJMeter Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                    _logger.LogError("LaunchJMeter : Failed");

                    throw;
                }

                _logger.LogInformation("LaunchJMeter : Ended");
            }
            return true;
        }

        /// <summary>
        /// Jmeter 시나리오 열기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public bool OpenScenario(string testId, string testCase, string testType)
        {
            // Checks only that all three arguments are non-empty and logs a start message. Nothing
            // is opened or read, and the result is true whenever validation passes.
            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
            {
                throw new BizException("testInfo_Id, funName, testType 중 누락된 정보가 있습니다.");
            }

            _logger.LogInformation("OpenScenario : Started");

            return true;
        }

        /// <summary>
        /// Jmeter 시나리오 수행
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="agentList"></param>
        /// <returns></returns>
        /// <exception cref="BizException"></exception>
        public async Task<string> RunScenarioAsync(string testId, string testCase, string testType, string startTime, string agentList, string rampUp, string duration)
        {
            // Validation runs before any tool settings, paths or files are touched, so a rejected
            // call leaves no log file or folders behind.
            if (string.IsNullOrEmpty(testId) || string.IsNullOrEmpty(testCase) || string.IsNullOrEmpty(testType))
            {
                throw new BizException("테스트 정보가 누락되었습니다. 확인 후 다시 수행하시기 바랍니다.");
            }

            // agentList is a comma-separated host list that later goes unchanged into JMeter's -R
            // option. An empty list is refused here, so every run has at least one agent entry.
            if (string.IsNullOrEmpty(agentList))
            {
                throw new BizException("예약된 에이전트가 없습니다. 확인 후 다시 수행하시기 바랍니다.");
            }

            _logger.LogInformation("RunScenario : Started");

            string output = string.Empty;
            string logFilePath = string.Empty;
            // Requires a live HTTP request whose Items contains "projectName". Outside a request,
            // or when the item is missing, this line throws before anything is written.
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

            Models.SystemDTO.ToolSetting ti = await _systemService.GetToolSettingAsync();
            string rootFolder = _systemService.GetProjectFolderPath();

            if (ti.TestTool == "JM")
            {
                try
                {
                    ProcessStartInfo psi = new();
                    using (Process process_ = new())
                    {
                        process_.StartInfo = psi;

                        // JMeter's launcher is chosen by OS: jmeter.bat on Windows, jmeter.sh
                        // elsewhere, both under TestToolPath/bin.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            psi.FileName = Path.Combine(ti.TestToolPath, "bin", "jmeter.bat");
                        }
                        else
                        {
                            psi.FileName = Path.Combine(ti.TestToolPath, "bin", "jmeter.sh");
                        }

                        // Standard output and error are redirected so they can be copied into the
                        // run log after the process exits. Redirection in .NET requires
                        // UseShellExecute to be false.
                        psi.CreateNoWindow = true;
                        psi.RedirectStandardOutput = true;
                        psi.RedirectStandardError = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Normal;

                        process_.EnableRaisingEvents = false;

                        string testName = string.Empty;

                        // "단위부하" names the plan testId_testCase. The other two types use the
                        // project name with a fixed suffix and overwrite testId with "0" or "-1",
                        // and that value flows on to JMeterProcess_Exited and the repository. All
                        // three write their log into the same 330_단위부하수행 folder. An unknown
                        // testType leaves both testName and logFilePath empty.
                        switch (testType)
                        {
                            case "단위부하":
                                testName = testId + "_" + testCase;
                                logFilePath = Path.Combine(rootFolder, projectName, "300_수행", "330_단위부하수행", testName + ".log");
                                break;
                            case "목표부하":
                                testName = projectName + "_목표부하";
                                testId = "0";
                                logFilePath = Path.Combine(rootFolder, projectName, "300_수행", "330_단위부하수행", testName + ".log");
                                break;

                            case "과부하":
                                testName = projectName + "_과부하";
                                testId = "-1";
                                logFilePath = Path.Combine(rootFolder, projectName, "300_수행", "330_단위부하수행", testName + ".log");
                                break;
                        }

                        // Rejects names with path separators, "." or "..", or characters invalid
                        // in a file name, so testId and testCase cannot place the jmx path outside
                        // its folder. An empty name passes this check, so an unknown testType is
                        // rejected by the jmx existence check that follows.
                        if (!IsSingleFileName(testName))
                        {
                            throw new BizException("허용되지 않는 문자가 포함되어 있습니다. 확인 후 다시 수행하시기 바랍니다.");
                        }

                        // The plan path is
                        // <root>/<project>/200_설계/230_시나리오설계/<testType>/<testName>.jmx. For
                        // testType "목표부하" and project P, that resolves to P_목표부하.jmx inside the
                        // 목표부하 folder.
                        string jmxFile = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", testType, testName + ".jmx");

                        if (!File.Exists(jmxFile))
                        {
                            throw new Helpers.Exceptions.NotFoundException("테스트 대상 jmx 파일이 없습니다.");
                        }

                        // 수행 및 평가
                        string htmlPath = Path.Combine(rootFolder, projectName, "400_평가", "410_결과수집", testType, testName, "HTML_" + DateTime.Now.ToString("MMddHHmm"));
                        // The report folder and the CSV result file both sit under
                        // 400_평가/410_결과수집/<testType>/<testName>. Each carries an eight-digit
                        // MMddHHmm suffix taken from the local clock: month, day, hour and minute.
                        string testResult = Path.Combine(rootFolder, projectName, "400_평가", "410_결과수집", testType, testName, testName + "_" + DateTime.Now.ToString("MMddHHmm") + ".csv");

                        // The argument string is passed as one command line to a .bat or .sh
                        // script. Paths and agentList are therefore refused if they contain &, |,
                        // <, >, ^, quotes, %, or line breaks. agentList is also refused if it
                        // contains whitespace, because it must reach -R as a single token. The
                        // check runs before any folder is created or process started.
                        if (HasUnsafeCommandChars(agentList) || agentList.Any(char.IsWhiteSpace) || HasUnsafeCommandChars(jmxFile) || HasUnsafeCommandChars(testResult) || HasUnsafeCommandChars(htmlPath))
                        {
                            throw new BizException("허용되지 않는 문자가 포함되어 있습니다. 확인 후 다시 수행하시기 바랍니다.");
                        }

                        FileMgmt.FolderCreate(htmlPath);

                        // Distributed mode (-R with the agent list) is used unless agentList
                        // equals exactly this machine's address from Util.GetIP; in that case
                        // JMeter runs alone on this host. Both forms pass -n (non-GUI), -t for the
                        // plan, -l for the CSV results, -e -o for the HTML report folder, and a
                        // yyyy-MM-dd HH:mm:ss timestamp format for the CSV.
                        if (!string.IsNullOrEmpty(agentList) && agentList != Util.GetIP())
                        {
                            psi.Arguments = string.Format("-R {0} -n -t {1} -l {2} -e -o {3} " + "-Jjmeter.save.saveservice.timestamp_format=\"yyyy-MM-dd HH:mm:ss\"", agentList, jmxFile, testResult, htmlPath);
                        }
                        else
                        {
                            psi.Arguments = string.Format("-n -t {0} -l {1} -e -o {2} " + "-Jjmeter.save.saveservice.timestamp_format=\"yyyy-MM-dd HH:mm:ss\"", jmxFile, testResult, htmlPath);
                        }

                        _logger.LogInformation($"RunScenario psi.Arguments : {psi.Arguments}");

                        // WriteAllTextAsync replaces any earlier log of the same name, so each run
                        // starts with a fresh banner and the exact command line. JMeter's output
                        // is appended after it exits.
                        await File.WriteAllTextAsync(logFilePath, "<-------------------- Jmeter Execution Start at " + startTime + " -------------------------->");
                        await File.AppendAllTextAsync(logFilePath, Environment.NewLine);
                        await File.AppendAllTextAsync(logFilePath, "Run Script : " + psi.FileName + " " + psi.Arguments);
                        await File.AppendAllTextAsync(logFilePath, Environment.NewLine);

                        // Data files are copied before the process starts, when the DataFileCopy
                        // option is "Y". The uploads inside CopyJMeterDataToAgent are started in
                        // the background and not awaited here.
                        if (_uOptions.DataFileCopy == "Y")
                        {
                            CopyJMeterDataToAgent(testName, testType, agentList);
                        }

                        process_.Start();
                        
                        // Blocks the calling request until JMeter exits. Both redirected streams
                        // are read only after that.
                        process_.WaitForExit();
                        _logger.LogInformation("RunScenario Jmeter Started");

                        // Standard output is appended to the log first. The read below then
                        // overwrites output with the error-stream text, so that text is what the
                        // method finally returns.
                        using (StreamReader reader = process_.StandardOutput)
                        {
                            output = reader.ReadToEnd();
                            await File.AppendAllTextAsync(logFilePath, output);
                        }
                        using (StreamReader reader = process_.StandardError)
                        {
                            output = reader.ReadToEnd();
                            await File.AppendAllTextAsync(logFilePath, output);
                            await File.AppendAllTextAsync(logFilePath, "<------------------------- Jmeter Execution End ------------------------------>");

                            if (!output.Contains("Warning"))
                            {
                                return "Error : " + output;
                            }
                        }

                        // Results are stored only while the instance flag is set. After
                        // StopTestScenarioAsync has cleared it, a run returns its output without
                        // touching the database.
                        if (_bTestResultEnabled)
                        {
                            await JMeterProcess_Exited(testId, testCase, testType, startTime, testResult, rampUp, duration, htmlPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"RunScenario Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                    _logger.LogError("RunScenario : Failed");

                    throw;
                }
            }

            // When TestTool is not "JM", no process runs and the empty output string is returned.
            _logger.LogInformation("RunScenario : Ended");

            return output;
        }

        /// <summary>
        /// Jmeter 수행 완료 된 경우 이벤트 핸들러
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="testResult"></param>
        /// <param name="rampUp"></param>
        /// <param name="duration"></param>
        /// <param name="htmlPath"></param>
        /// <returns></returns>
        /// <exception cref="BizException"></exception>
        public async Task<bool> JMeterProcess_Exited(string testId, string testCase, string testType, string startTime, string testResult, string rampUp, string duration, string htmlPath)
        {
            // A missing result CSV counts as a failed run. The method calls StopTestScenarioAsync,
            // which also clears _bTestResultEnabled, and throws a BizException. This check sits
            // outside the try block, so that exception is not logged here.
            if (!File.Exists(testResult))
            {
                await StopTestScenarioAsync();
                throw new BizException("테스트 수행 도중 오류가 발생했습니다. 테스트 종료 된 후 다시 시작하시기 바랍니다.");
            }

            _logger.LogInformation("JMeterProcess_Exited : Started");

            bool result = false;
            try
            {
                // 완료된 결과 파일을 DB에 저장
                if (_bTestResultEnabled)
                {
                    // HTML 파일 압축
                    string zipPath = htmlPath + ".zip";
                    // The report folder is compressed to "<htmlPath>.zip" and saved as an
                    // attachment under testId. If the folder does not exist, no attachment is
                    // saved and processing continues with the CSV.
                    if (Directory.Exists(htmlPath))
                    {
                        Util.ZipDirectory(htmlPath, zipPath);
                        await _fileService.SaveAttachmentAsync(testId, "1", "testmanager", zipPath, zipPath);
                    }

                    using DataTable dtExportCSV = ExportCSV(testResult);

                    // Results are stored and CPU usage collected only when ExportCSV kept at least
                    // one row. A CSV whose rows were all filtered out leaves result false without
                    // an error.
                    if (dtExportCSV.Rows.Count > 0)
                    {
                        result = await _jmeterRepository.UpdateTestResultAsync(dtExportCSV, testId, testCase, testType, startTime, testResult, rampUp, duration);

                        // Takes characters 5–6, 8–9, 11–12 and 14–15 of startTime. For a startTime
                        // in yyyy-MM-dd HH:mm form, these are month, day, hour and minute, giving
                        // the same eight-digit MMddHHmm shape used in the result file names. A
                        // startTime shorter than 16 characters makes Substring throw, and the
                        // catch below logs and rethrows it.
                        string execDate = startTime.Substring(5, 2) + startTime.Substring(8, 2) + startTime.Substring(11, 2) + startTime.Substring(14, 2);
                        TestExecutionTime execDateInfo = await GetStartEndTimeforTestResultAsync(execDate);
                        // Tool settings are read again here. Monitoring chooses where CPU figures
                        // come from: "Telegraf" uses the InfluxDB-backed update, "SSH" the other
                        // repository call, and any other value skips CPU collection.
                        var toolSetting = await _systemService.GetToolSettingAsync();
                        // InfluxDB CPU 정보 수집
                        if (toolSetting.Monitoring == "Telegraf")
                        {
                            await _jmeterRepository.UpdateCpuUsageByInfluxDbAsync(testId, testType, execDateInfo);
                        }
                        else if (toolSetting.Monitoring == "SSH")// SSH CPU 정보 수집
                        {
                            await _jmeterRepository.UpdateCpuUsageAsync(testId, testType, execDateInfo);
                        }

                        _logger.LogInformation("테스트 결과가 저장되었습니다.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"JMeterProcess_Exited Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                _logger.LogError("JMeterProcess_Exited : Failed");

                throw;
            }

            _logger.LogInformation("JMeterProcess_Exited : Ended");

            // True only when the repository reported a successful update. It is false when the
            // flag was off or when no rows survived ExportCSV.
            return result;
        }

        /// <summary>
        /// Jmeter 테스트를 수행하기 위해 부하 발생기 정보를 이용해서 필요한 정보를 각 부하발생기에 복사 한다.
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="testType"></param>        
        /// <param name="agents"></param>
        /// <returns></returns>
        /// <exception cref="BizException"></exception>
        /// <exception cref="NotFoundException"></exception>
        public bool CopyJMeterDataToAgent(string testName, string testType, string agents)
        {
            // Finds the CSV data files referenced by the test plan, splits each one into parts,
            // and uploads them to every listed agent except this machine. The method returns as
            // soon as the uploads have been started.
            _logger.LogInformation("CopyJMeterDataToAgent : Started");

            using Process p = new();

            try
            {
                // Repeats the agent and file-name checks because this method is public and can be
                // called without going through RunScenarioAsync.
                if (string.IsNullOrEmpty(agents))
                {
                    throw new BizException("부하발생기가 없습니다.");
                }

                if (!IsSingleFileName(testName))
                {
                    throw new BizException("허용되지 않는 문자가 포함되어 있습니다. 확인 후 다시 수행하시기 바랍니다.");
                }

                string scriptPath = string.Empty;
                string dataFile = string.Empty;

                List<string> csvPath = new();

                string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

                string rootFolder = _systemService.GetProjectFolderPath();
                // The plan is located by testType as in RunScenarioAsync. An unknown testType
                // leaves scriptPath empty; File.Exists returns false for an empty path, so the
                // NotFoundException below is thrown.
                if (testType == "단위부하")
                {
                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "단위부하", testName + ".jmx");
                }
                else if (testType == "목표부하")
                {
                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "목표부하", testName + ".jmx");
                }
                else if (testType == "과부하")
                {
                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "과부하", testName + ".jmx");
                }

                if (!File.Exists(scriptPath))
                {
                    throw new Helpers.Exceptions.NotFoundException("Jmeter 스크립트 파일이 없습니다. 확인 후 다시 시도하시기 바랍니다.");
                }

                List<string> script = File.ReadAllLines(scriptPath, System.Text.Encoding.UTF8).ToList();
                for (int i = 0; i < script.Count; i++)
                {
                    if (script[i].Contains("CSV Data Set Config\" enabled=\"true\">"))
                    {
                        if (!script[i + 1].Contains("><"))
                        {
                            csvPath.Add(script[i + 1].Split('>')[1].Split('<')[0]);
                        }
                    }
                }

                // Entries are split on commas without trimming, so each one must match Util.GetIP
                // exactly for the local machine to be recognized.
                List<string> agentList = agents.Split(',').ToList();

                // A plan with no enabled CSV data sets copies nothing and still returns true.
                if (csvPath.Count > 0)
                {
                    foreach (var agent in agentList.Select((value, index) => new { index, value }))
                    {
                        // This machine is skipped because it already holds the original files.
                        if (agent.value == Util.GetIP())
                        {
                            continue;
                        }

                        foreach (var (value, index) in csvPath.Select((value, index) => (value, index)))
                        {
                            FileInfo fileInfo = new(value);

                            string csvPath_ = fileInfo.DirectoryName;
                            dataFile = fileInfo.Name + "_" + fileInfo.Extension;
#pragma warning disable CS4014
                            // The part count is the number of listed agents minus one. For three
                            // agents, one of which is this machine, each CSV is split into 2
                            // parts. The call runs again for every remote agent and every CSV.
                            Util.ChunkFile(value, csvPath_, dataFile, agentList.Count - 1);
                            // The upload is started with Task.Run and not awaited; CS4014 is
                            // suppressed for this. The method can therefore return true before any
                            // upload finishes, and an exception thrown inside Upload does not
                            // reach this method or RunScenarioAsync.
                            Task.Run(async () =>
                            {
                                return await Upload(agent.value, projectName, testName, csvPath_, dataFile);
                            });
#pragma warning restore CS4014
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"CopyJMeterDataToAgent Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                _logger.LogInformation("CopyJMeterDataToAgent : Failed");

                throw;
            }
            // Reaching this point means the parts were produced and the uploads started; it says
            // nothing about whether they succeeded.
            _logger.LogInformation("CopyJMeterDataToAgent : Ended");

            return true;
        }

        /// <summary>
        /// CSV 파일 업로드 공통 함수
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <param name="projectName"></param>
        /// <param name="testCase"></param>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private async Task<bool> Upload(string ipAddr, string projectName, string testCase, string filePath, string fileName)
        {
            // POSTs one file as multipart form data to the agent on port 5006 at
            // /api/agent/datafile, with projectName, testCase and csvFile as query values. Returns
            // true only for a success status. Transport errors are logged and rethrown.
            bool isFileUploaded = false;
            FileStream? fileStream = null;
            try
            {
                using HttpClient httpClient = new();
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                UriBuilder builder = new("http://" + ipAddr + ":5006/api/agent/datafile");
                builder.Query = $"projectName={projectName}&testCase={testCase}&csvFile={fileName}";
                string url = builder.ToString();

                // The stream is disposed in the finally block, so the file is released whether or
                // not the post succeeds.
                fileStream = File.Open(fileName, FileMode.Open);
                FileInfo fileInfo = new(fileName);

                bool _fileUploaded = false;

                MultipartFormDataContent content = new();
                // The source folder travels as a "filePath" header on the form content, and the
                // part is named "file". The part's file name appends the extension a second time,
                // so "users.csv_.csv" is sent as "users.csv_.csv.csv".
                content.Headers.Add("filePath", filePath);
                content.Add(new StreamContent(fileStream), "\"file\"", string.Format("\"{0}\"", fileName + fileInfo.Extension));

                using (HttpResponseMessage response = await httpClient.PostAsync(url, content))
                {
                    // A non-success status is not an error here: it leaves the result false. On
                    // success the reply body is read as UploadFIle, but the upload counts as done
                    // even if that reply deserializes to null.
                    if (response.IsSuccessStatusCode)
                    {
                        var stream = await response.Content.ReadAsStreamAsync();
                        UploadFIle uploadResult = await JsonSerializer.DeserializeAsync<UploadFIle>(stream, _options);

                        if (uploadResult != null) _logger.LogInformation($"Upload Success : {url}");
                        _fileUploaded = true;
                    }
                }

                if (_fileUploaded) isFileUploaded = true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Upload Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                throw;
            }
            finally
            {
                fileStream?.Dispose();
            }

            return isFileUploaded;
        }

        /// <summary>
        /// 명령줄 인자에 포함되면 안 되는 문자가 있는지 확인
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool HasUnsafeCommandChars(string value)
        {
            // Null or empty input counts as clean and returns false. Any single listed character
            // (&, |, <, >, ^, double quote, %, CR, LF) makes the value unsafe for the command line
            // built in RunScenarioAsync.
            return !string.IsNullOrEmpty(value) && value.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) >= 0;
        }

        /// <summary>
        /// 경로 구분자 없이 하나의 파일 이름으로만 이루어져 있는지 확인
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsSingleFileName(string name)
        {
            // Null returns false, while an empty string returns true. Both '/' and '\' are
            // rejected on every platform, along with the OS's invalid file-name characters and the
            // names "." and "..". For example, "12_login" passes, but "../x" and "a\b" fail.
            return name != null
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOfAny(new[] { '/', '\\' }) < 0
                && name != "."
                && name != "..";
        }


        /// <summary>
        /// 부하 발생기 별 CPU 사용률을 가지고 옴
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="agent"></param>
        /// <returns></returns>
        /// <exception cref="BizException"></exception>
        public async Task<string> GetAgentCpuUsage(string projectName, string agent)
        {
            // Asks an agent on port 5005 for its CPU usage and returns the response body as a raw
            // string. The client timeout is 2 seconds. GetAsync is waited on with .Result, so a
            // timeout or connection failure arrives wrapped in an AggregateException, which is
            // logged and rethrown. A non-success status becomes a BizException that names the
            // agent.
            string cpuUsage = string.Empty;

            try
            {
                using HttpClient client = new();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.Timeout = TimeSpan.FromSeconds(2);

                UriBuilder builder = new("http://" + agent + ":5005/api/agent/cpuusage");
                builder.Query = "projectName=" + projectName + "&ipAddr=" + agent;
                string url = builder.ToString();

                HttpResponseMessage result = client.GetAsync(url).Result;

                if (!result.IsSuccessStatusCode)
                {
                    throw new BizException(agent + "서버에서 CPU 사용률 정보를 가지고 오는 도중 오류가 발생했습니다.");
                }

                //타임아웃이발생하는경우Task was canceled. 예외 발생
                cpuUsage = await result.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetAgentCpuUsage Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                throw;
            }

            return cpuUsage;
        }

        /// <summary>
        /// Jmeter 실행 후 지정 된 폴더에 떨어지는 로그의 결과를 DataTable에 저장
        /// </summary>
        /// <param name="logfile"></param>
        /// <returns></returns>
        public DataTable ExportCSV(string logfile)
        {
            // Builds a 13-column, all-string table named "jmeter" from a JMeter CSV result file.
            // Only successful samples with zero latency are kept, and the table goes to
            // UpdateTestResultAsync.
            DataTable dt = new("jmeter");
            DataRow workRow = null;

            try
            {
                dt.Columns.Add("timeStamp", typeof(string));
                dt.Columns.Add("elapsed".ToString(), typeof(string));
                dt.Columns.Add("label", typeof(string));
                dt.Columns.Add("responseCode", typeof(string));
                dt.Columns.Add("responseMessage", typeof(string));
                dt.Columns.Add("threadName", typeof(string));
                dt.Columns.Add("dataType", typeof(string));
                dt.Columns.Add("success", typeof(string));
                dt.Columns.Add("bytes", typeof(string));
                dt.Columns.Add("grpThreads", typeof(string));
                dt.Columns.Add("allThreads", typeof(string));
                dt.Columns.Add("URL", typeof(string));
                dt.Columns.Add("Latency", typeof(string));

                // The first line is skipped as the CSV header. The whole file is read into memory
                // at once.
                string[] lines = File.ReadAllLines(logfile, System.Text.Encoding.UTF8); // System.Text.Encoding.UTF8 ANSI로 저장될시 한글 깨짐 방지

                for (int i = 1; i < lines.Length; i++)
                {
                    workRow = dt.NewRow();

                    // Removes the comma in JMeter's ", number of failing samples" message, so that
                    // text does not split into an extra field and shift every later column.
                    if (lines[i].Contains(", number of failing samples"))
                        lines[i] = lines[i].Replace(", number of failing samples", " number of failing samples");

                    // Fields are taken by position, and positions 8 and 10 are not kept. A line
                    // with fewer than 15 fields throws IndexOutOfRangeException, which fails the
                    // whole export through the catch below. Quoted fields that contain commas also
                    // shift the positions.
                    string[] webValues = lines[i].Split(',');
                    string timeStamp = webValues[0].ToString();
                    string elapsed = webValues[1].ToString();
                    string label = webValues[2].ToString();
                    string responseCode = webValues[3].ToString();
                    string responseMessage = webValues[4].ToString();
                    string threadName = webValues[5].ToString();
                    string dataType = webValues[6].ToString();
                    string success = webValues[7].ToString();
                    string bytes = webValues[9].ToString();
                    string grpThreads = webValues[11].ToString();
                    string allThreads = webValues[12].ToString();
                    string url = webValues[13].ToString();
                    string latency = webValues[14].ToString();


                    // A new row is made for every line but added only when latency is exactly "0"
                    // and responseCode is exactly "200". Every other sample, including failures
                    // with other codes, is dropped, so the stored data covers only those samples.
                    if (latency == "0") // latency가 있는 경우 실제 동작 하는것 처럼 응답 시간에 영향을 주지 않기 때문에 latency가 없는  경우만 가지고 옴
                    {
                        if (responseCode != "200") continue;

                        workRow[0] = timeStamp;
                        workRow[1] = elapsed;
                        workRow[2] = label;
                        workRow[3] = responseCode;
                        workRow[4] = responseMessage;
                        workRow[5] = threadName;
                        workRow[6] = dataType;
                        workRow[7] = success;
                        workRow[8] = bytes;
                        workRow[9] = grpThreads;
                        workRow[10] = allThreads;
                        workRow[11] = url;
                        workRow[12] = latency;

                        dt.Rows.Add(workRow);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"ExportCSV Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                throw;
            }

            return dt;
        }

        /// <summary>
        /// 성능 테스트 성능 차트 - RtGraph
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        async Task<List<TestResultRt>> IJmeterService.GetRtChartAsync(string testId, string testCase, string testType, string execDate, string transaction)
        {
            // This and the other explicit IJmeterService implementations below forward their
            // arguments unchanged to the repository. They can be called only through an
            // IJmeterService reference, not on a JmeterService variable.
            return await _jmeterRepository.GetRtChartAsync(testId, testCase, testType, execDate, transaction);
        }

        /// <summary>
        /// 성능 테스트 결과
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        async Task<List<TestResultSummary>> IJmeterService.GetTestResultSummaryAsync(string testId, string testCase, string testType, string execDate)
        {
            return await _jmeterRepository.GetTestResultSummaryAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 성능 테스트 성능 차트 - TpsGraph
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <param name="transaction"></param>
        /// <param name="scalingFactor"></param>
        /// <returns></returns>
        async Task<List<TestResultTps>> IJmeterService.GetTpsChartAsync(string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor)
        {
            return await _jmeterRepository.GetTpsChartAsync(testId, testCase, testType, execDate, transaction, scalingFactor);
        }

        /// <summary>
        /// 성능 테스트 성능 차트 - UserGraph
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        async Task<List<TestResultUser>> IJmeterService.GetUserChartAsync(string testId, string testCase, string testType, string execDate)
        {
            return await _jmeterRepository.GetUserChartAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 성능 테스트 성능 차트 - HTML 파일 경로
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        async Task<string> IJmeterService.GetJMeterHTMLFileNameAsync(string testId, string testCase, string testType, string execDate)
        {
            return await _jmeterRepository.GetJMeterHTMLFileNameAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// HTML 파일에서 차트정보와 테스트 수행 시간을 가지고 오는 함수
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<string> GetJMeterTestPeriodAsync(string testId, string testCase, string testType, string startTime, string fileName)
        {
            // Forwards unchanged to the repository; no file is read in this class.
            return await _jmeterRepository.GetJMeterTestPeriodAsync(testId, testCase, testType, startTime, fileName);
        }

        /// <summary>
        /// 테스트 수행 결과 DB 저장
        /// </summary>
        /// <param name="dtExportCSV"></param>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="startTime"></param>
        /// <param name="testResult"></param>
        /// <param name="duration"></param>
        /// <param name="rampUp"></param>
        /// <returns></returns>
        async Task<bool> IJmeterService.UpdateTestResultAsync(DataTable dtExportCSV, string testId, string testCase, string testType, string startTime, string testResult, string duration, string rampUp)
        {
            return await _jmeterRepository.UpdateTestResultAsync(dtExportCSV, testId, testCase, testType, startTime, testResult, duration, rampUp);
        }

        /// <summary>
        /// 마스터가 아닌 곳에서 테스트를 종료하는 경우 마스터 JMeter Process를 중지 시킴
        /// </summary>
        /// <returns></returns>
        /// <exception cref="BizException"></exception>
        public async Task<bool> StopTestScenarioAsync()
        {
            // Runs JMeter's shutdown script from TestToolPath/bin (shutdown.bat on Windows,
            // shutdown.sh elsewhere) when TestTool is "JM". It does not wait for the script and
            // returns true even when the script file is missing.
            _logger.LogInformation("StopTestScenarioAsync : Started");

            Models.SystemDTO.ToolSetting ti = await _systemService.GetToolSettingAsync();

            if (ti.TestTool == "JM")
            {
                try
                {
                    ProcessStartInfo psi = new();
                    using (Process process_ = new())
                    {
                        process_.StartInfo = psi;

                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            psi.FileName = Path.Combine(ti.TestToolPath, "bin", "shutdown.bat");
                        }
                        else
                        {
                            psi.FileName = Path.Combine(ti.TestToolPath, "bin", "shutdown.sh");
                        }

                        psi.CreateNoWindow = true;
                        psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        psi.WindowStyle = ProcessWindowStyle.Normal;

                        process_.EnableRaisingEvents = false;

                        if (File.Exists(psi.FileName))
                        {
                            // The flag is cleared only when the shutdown script exists, and before
                            // the script starts. Any run on this instance that later reaches
                            // result processing then skips storing results.
                            _bTestResultEnabled = false;
                            process_.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"StopTestScenarioAsync Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
                    _logger.LogError("StopTestScenarioAsync : Failed");

                    throw;
                }
            }

            _logger.LogInformation("StopTestScenarioAsync : Ended");
            return true;
        }

        /// <summary>
        /// CSV파일에서 이름 컬럼을 리스트로 가지고옴 - Transaction/테스트케이스 드랍박스 가지고옴
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<List<string>> GetTransactionListByCsvAsync(string fileName)
        {
            // Forwards unchanged to the repository; fileName is not checked here.
            return await _jmeterRepository.GetTransactionListByCsvAsync(fileName);
        }

        /// <summary>
        /// 전체 TPS 차트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public async Task<List<TestResultTotalTps>> GetTotalTpsChartAsync(string testId, string testCase, string testType, string execDate, string scalingFactor)
        {
            return await _jmeterRepository.GetTotalTpsChartAsync(testId, testCase, testType, execDate, scalingFactor);
        }

        /// <summary>
        /// 부하발생기에 jmeter-server를 실행시킴 분산환경(멀티 에이전트에서 수행시 필요함)
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> StartJmeterServerAsync(string ipAddr, string userName, string password)
        {
            // Credentials pass straight through to the repository, which starts jmeter-server on
            // the agent; nothing is stored in this class.
            return await _jmeterRepository.StartJmeterServerAsync(ipAddr, userName, password);
        }

        /// <summary>
        /// Transaction Controller가 셋팅 된 Transaction 목록 가지고 오기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public List<string> GetTransactionListByJmx(string testId, string testCase, string testType)
        {
            // Lists the names of enabled Transaction Controllers in a test plan. Any failure is
            // logged and swallowed, so callers get whatever was collected, often an empty list,
            // instead of an exception.
            List<string> transactionList = new();

            string scriptPath = string.Empty;
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            string rootFolder = _systemService.GetProjectFolderPath();

            try
            {
                if (testType == "단위부하")
                {
                    // Only the "단위부하" name is checked, because it is built from caller input. The
                    // other two plan names are built from the project name alone.
                    if (!IsSingleFileName(testId + "_" + testCase))
                    {
                        throw new BizException("허용되지 않는 문자가 포함되어 있습니다.");
                    }

                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "단위부하", testId + "_" + testCase + ".jmx");
                }
                else if (testType == "목표부하")
                {
                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "목표부하", projectName + "_목표부하.jmx");
                }
                else if (testType == "과부하")
                {
                    scriptPath = Path.Combine(rootFolder, projectName, "200_설계", "230_시나리오설계", "과부하", projectName + "과부하.jmx");
                }

                // An unknown testType leaves scriptPath empty, which fails File.Exists. The
                // resulting NotFoundException is caught below, so the caller receives an empty
                // list.
                if (!File.Exists(scriptPath))
                {
                    throw new Helpers.Exceptions.NotFoundException("Jmeter 스크립트 파일이 없습니다.");
                }

                List<string> script = File.ReadAllLines(scriptPath, System.Text.Encoding.UTF8).ToList();
                for (int i = 0; i < script.Count; i++)
                {
                    // For the line <TransactionController guiclass="TransactionControllerGui"
                    // testclass="TransactionController" testname="Login" enabled="true">,
                    // Split('=')[3] is "\"Login\" enabled" and Split('"')[1] gives Login. This
                    // works only when testname is the third attribute.
                    if (script[i].Contains("TransactionController guiclass=\"TransactionControllerGui\" testclass=\"TransactionController\"") && script[i].Contains("enabled=\"true\""))
                    {
                        transactionList.Add(script[i].Split('=')[3].Split('"')[1]);
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"GetTransactionListByJmxAsync Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }

            return transactionList;
        }

        /// <summary>
        /// 사용 가능한 Jmeter Transaction 가지고 오기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<List<string>> GetTransactionListAsync(string testId, string testCase, string testType, string execDate)
        {
            return await _jmeterRepository.GetTransactionListAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 실행 일시를 이용해서 실제 실행 한 테스트 정보에서 시작과 종료 시간 정보를 추출 함
        /// </summary>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public async Task<TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate)
        {
            // execDate is expected in the eight-digit form built in JMeterProcess_Exited; it is
            // forwarded to the repository unchanged.
            return await _jmeterRepository.GetStartEndTimeforTestResultAsync(execDate);
        }

        /// <summary>
        /// 결과 데이터를 이용하여서 DB에 계획/실제 함께 업데이트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testType"></param>
        /// <param name="transactionName"></param>
        /// <param name="execDate"></param>
        /// <param name="actualTps"></param>
        /// <param name="actualRt"></param>
        /// <param name="executed"></param>
        /// <param name="passed"></param>
        /// <param name="failed"></param>
        /// <param name="executedRate"></param>
        /// <returns></returns>
        public Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, string actualTps, string actualRt, string executed, string passed, string failed, string executedRate)
        {
            // All counts and rates are passed as strings to the repository unchanged; no parsing
            // or range check happens here.
            return _jmeterRepository.UpdateSubTestInfoWithTestResultHistoryAsync(testId, testType, transactionName, execDate, actualTps, actualRt, executed, passed, failed, executedRate);
        }

        /// <summary>
        /// 테스트 결과 오류 정보 가지고 오기
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public Task<List<TestResultErrorList>> GetJMeterErrorListAsync(string testId, string testCase, string testType, string execDate)
        {
            return _jmeterRepository.GetJMeterErrorListAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// jmeterRepository 레파지토리 가지고 오기
        /// </summary>
        /// <returns></returns>
        public IJmeterRepository Get_jmeterRepository()
        {
            // Returns the same repository instance this service uses, so callers share its state.
            return _jmeterRepository;
        }

        /// <summary>
        /// 대시보드 성능달성율 Progress 차트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public Task<List<DashboardDTO.ServiceTestRTProgress>> GetPerfProgressChartAsync(string testId, string testCase, string testType, string execDate)
        {
            // Forwards unchanged to the repository.
            return _jmeterRepository.GetPerfProgressChartAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 대시보드 응답시간 백분위 차트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public Task<List<TestRTPercentile>> GetPerfPercenttileChartAsync(string testId, string testCase, string testType, string execDate)
        {
            return _jmeterRepository.GetPerfPercenttileChartAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 트랜젝션 별 평균 응답시간 차트
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="testCase"></param>
        /// <param name="testType"></param>
        /// <param name="execDate"></param>
        /// <returns></returns>
        public Task<List<TestRTHistogram>> GetPerfHistogramChartAsync(string testId, string testCase, string testType, string execDate)
        {
            return _jmeterRepository.GetPerfHistogramChartAsync(testId, testCase, testType, execDate);
        }

        /// <summary>
        /// 실시간 jmeter 테스트 summary info 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public InfluxdDBDTO.RealTimeSummary GetRealTimeSummary(string connectionString, string runId, string samplerType)
        {
            // Six InfluxDB queries run one after another, each blocked on with .Result, so the
            // call takes the sum of their times. A failure in any one surfaces as an
            // AggregateException and no summary is returned. Active users are not filtered by
            // samplerType; the other five values are.
            string activeUser = Task.Run(async () => (await _influxDBService.GetActiveUserAsync(connectionString, runId))).Result;
            string totalCount = Task.Run(async () => (await _influxDBService.GetTotalCountAsync(connectionString, runId, samplerType))).Result;
            string errorCount = Task.Run(async () => (await _influxDBService.GetErrorCountAsync(connectionString, runId, samplerType))).Result;
            string tps = Task.Run(async () => (await _influxDBService.GetTpsAsync(connectionString, runId, samplerType))).Result;
            float successRate = Task.Run(async () => (await _influxDBService.GetSuccessRateAsync(connectionString, runId, samplerType))).Result;
            float errorRate = Task.Run(async () => (await _influxDBService.GetErrorRateAsync(connectionString, runId, samplerType))).Result;

            var summaryInfo = new InfluxdDBDTO.RealTimeSummary();

            summaryInfo.ActiveUser = activeUser;
            summaryInfo.RequestCount = totalCount;
            summaryInfo.ErrorCount = errorCount;
            summaryInfo.Tps = tps;
            summaryInfo.SuccessRate = successRate;
            summaryInfo.ErrorRate = errorRate;

            return summaryInfo;
        }

        /// <summary>
        /// 실시간 Transaction 전체 TPS
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeChartData> GetRealTimeTotalTpsTrend(string connectionString, string runId, string samplerType)
        {
            // Blocks on a single InfluxDB query and returns its list as is. This and the similar
            // trend and list methods below differ only in the query they wait on.
            var totalTpsList = Task.Run(async () => (await _influxDBService.GetTotalTpsTrendAsync(connectionString, runId, samplerType))).Result;
            return totalTpsList;
        }

        /// <summary>
        /// 실시간 Transaction TPS 추이
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeChartData> GetRealTimeTpsTrend(string connectionString, string runId, string samplerType, List<string> transactionList)
        {
            // transactionList is passed through to narrow the trend to those transactions; it is
            // not checked here.
            var totalTpsList = Task.Run(async () => (await _influxDBService.GetTpsTrendAsync(connectionString, runId, samplerType, transactionList))).Result;
            return totalTpsList;
        }

        /// <summary>
        /// 실시간 Transaction RT 추이
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeChartData> GetRealTimeRtTrend(string connectionString, string runId, string samplerType, List<string> transactionList)
        {
            var totalTpsList = Task.Run(async () => (await _influxDBService.GetResponseTimeTrendAsync(connectionString, runId, samplerType, transactionList))).Result;
            return totalTpsList;
        }

        /// <summary>
        /// 실시간 Active User 추이
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeChartData> GetRealTimeUserTrend(string connectionString, string runId)
        {
            // Like active users in the summary, this trend takes no samplerType.
            var totalTpsList = Task.Run(async () => (await _influxDBService.GetActiveUserTrendAsync(connectionString, runId))).Result;
            return totalTpsList;
        }

        /// <summary>
        /// 실시간 Jmeter 오류 리스트
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeErrorList> GetRealTimeJmeterErrorList(string connectionString, string runId, string samplerType)
        {
            var errorInfo = Task.Run(async () => (await _influxDBService.GetErrorListAsync(connectionString, runId, samplerType))).Result;
            return errorInfo;
        }

        /// <summary>
        /// 실시간 Jmeter 응답 코드 리스트
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="runId"></param>
        /// <returns></returns>
        public List<InfluxdDBDTO.RealTimeResponseCodeList> GetRealTimeResponseCodeList(string connectionString, string runId, string samplerType)
        {
            var codeInfo = Task.Run(async () => (await _influxDBService.GetResponseCodeListAsync(connectionString, runId, samplerType))).Result;
            return codeInfo;
        }

        /// <summary>
        /// 실시간 Jmeter 테스트에 사용된 Agent 리스트
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public List<SubTestDTO.LoadGenerator> GetRealTimeAgentList(string connectionString, string projectName)
        {
            // Only connectionString reaches the repository.
            return _jmeterRepository.GetRealTimeAgentList(connectionString);
        }

        /// <summary>
        /// Upload File 클래스
        /// </summary>
        public class UploadFIle
        {
            /// <summary>
            /// Shape of the JSON reply from an agent's datafile endpoint. Upload checks only
            /// whether the deserialized object is non-null.
            /// </summary>
            public string FilePath { get; set; }
            public string FileName { get; set; }
            public long FileLength { get; set; }
        }
    }
}
