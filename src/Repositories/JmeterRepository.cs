/*
 * Implements IJmeterRepository over MySQL tables of raw load-test samples (APIRUN_JMETER_RESULT),
 * per-transaction summaries (APIRUN_JMETER_RESULT_SUMMARY) and per-test-type sub-test tables, plus
 * two host actions: launching the load-tool server and writing CPU usage. Result processing runs
 * UpdateTestResultAsync, then ImportDBAsync for the bulk insert, GetJMeterTestResultSummaryAsync
 * for the measurement-window aggregate and UpdateSubTestInfoWithTestResultAsync for summary rows,
 * rates and pass/fail status. Chart queries bucket samples by the HH:mm part of timeStamp.
 * Statements are built as text, with most string values passed through SqlText and numeric request
 * values through SqlNumber. Methods reading HttpContext.Items["projectName"] need a current
 * request that has set that item.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Quartz;
using Backend.Services;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using static Backend.Helpers.Util;
using DashboardDTO = Backend.Models.DashboardDTO;
using JmeterDTO = Backend.Models.JmeterDTO;
using SubTestDTO = Backend.Models.SubTestDTO;

namespace Backend.Repositories
{
    public class JmeterRepository : IJmeterRepository
    {
        private readonly ILogger<JmeterRepository> _logger;
        private readonly ISubTestRepository _subTestRepository;
        private readonly ITestRepository _testRepository;
        private readonly IFileRepository _fileRepository;
        /// <summary>
        /// One shared connection object: ImportDBAsync and UpdateSubTestInfoWithTestResultAsync
        /// open it explicitly and use Connection directly, while the other methods go through its
        /// Dt, Count and NonQueryAsync helpers.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        private readonly ISystemRepository _systemRepository;
        /// <summary>
        /// Source of the per-request projectName item used to build test names and report folder
        /// paths; outside a request HttpContext is null and those reads throw.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// WebRootPath locates the bundled remote-execution executable used by
        /// StartJmeterServerAsync.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IInfluxDBService _influxDBService;

        public JmeterRepository(
            ILogger<JmeterRepository> logger,
            ISubTestRepository subTestRepository,
            ITestRepository testRepository,
            IMySqldbConnect dbContext,
            ISystemRepository systemRepository,
            IHttpContextAccessor httpContextAccessor,
            IWebHostEnvironment webHostEnvironment,
            IInfluxDBService influxDBService,
            IFileRepository fileRepository
            )
        {
            _logger = logger;
            _subTestRepository = subTestRepository;
            _testRepository = testRepository;
            _dbContext = dbContext;
            _systemRepository = systemRepository;
            _httpContextAccessor = httpContextAccessor;
            _webHostEnvironment = webHostEnvironment;
            _influxDBService = influxDBService;
            _fileRepository = fileRepository;
        }

        /// <summary>
        /// Declared as an explicit interface member, so it is callable only through an
        /// IJmeterRepository reference, as the controller does.
        /// </summary>
        async Task<List<JmeterDTO.TestResultRt>> IJmeterRepository.GetRtChartAsync(string testId, string testCase, string testType, string execDate, string transaction)
        {
            var modelList = new List<JmeterDTO.TestResultRt>();

            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                // A PerfTestType.단위부하 run is stored under testId_testCase, e.g. testId 12 and
                // testCase Login give "12_Login"; every other type uses projectName_testType.
                var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

                // SUBSTR(timeStamp, 12, 5) takes characters 12–16 of a "yyyy-MM-dd HH:mm:ss"
                // stamp, i.e. "HH:mm", so each row is one minute's average; Latency = 0 and
                // dataType <> 'text' restrict the samples, and only responseCode 200 counts.
                var statement = string.Concat(
                    "SELECT label As event_name, ROUND(AVG(elapsed),0) As responseTime, SUBSTR(timeStamp, 12, 5) As execDate",
                    " FROM APIRUN_JMETER_RESULT",
                    " WHERE 1 = 1",
                    " AND ExecDate = '", SqlText(execDate), "'",
                    " AND TestType = '", SqlText(testType), "'",
                    " AND TestName = '", SqlText(testName), "'",
                    " AND label = '", SqlText(transaction), "'",
                    " AND Latency = 0",
                    " AND dataType <> 'text'",
                    " AND responseCode = 200",
                    " GROUP BY SUBSTR(timeStamp, 12, 5)");

                _logger.LogInformation("GetRtChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultRt model = new JmeterDTO.TestResultRt();
                        model.Event_Name = row["event_name"].ToString();
                        // ROUND(..., 0) yields a whole-number text such as 153, which int.Parse
                        // accepts.
                        model.ResponseTime = int.Parse(row["responseTime"].ToString());
                        model.ExecDate = row["execDate"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, the log gets the inner exception's message alone
                // when there is one, and otherwise the outer message followed by its stack trace.
                _logger.LogError("GetRtChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // Rethrowing means a failure never yields a partially filled list to the caller.
                throw;
            }
            return modelList;

        }

        async Task<List<JmeterDTO.TestResultSummary>> IJmeterRepository.GetTestResultSummaryAsync(string testId, string testCase, string testType, string execDate)
        {
            var modelList = new List<JmeterDTO.TestResultSummary>();
            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

                // Unlike the chart queries there is no responseCode filter, so Passed and Failed
                // split every sample by its success flag; Tps is the minute's passed count divided
                // by 60, and User is the average of grpThreads rounded to a whole number.
                var statement = string.Concat(
          "SELECT ",
          "    label As label, ",
          "   COUNT(label) As Executed, ",
          "   SUM(CASE WHEN success = 'TRUE' Then 1 ELSE 0 END) As Passed, ",
          "   SUM(CASE WHEN success = 'FALSE' Then 1 ELSE 0 END) As Failed, ",
          "   ROUND(AVG(elapsed),0) As Average, ",
          "   MIN(elapsed) As Min, ",
          "   MAX(elapsed) As Max, ",
          "   ROUND(SUM(CASE WHEN success = 'TRUE'  Then 1 ELSE 0 END) / 60, 2) As Tps, ",
          "   ROUND(AVG(grpThreads),0) As User, ",
          "   SUBSTR(timeStamp, 12, 5) AS execDate ",
          "FROM APIRUN_JMETER_RESULT ",
          "WHERE 1 = 1 ",
          "AND ExecDate = '", SqlText(execDate), "' ",
          "AND TestType = '", SqlText(testType), "' ",
          "AND TestName = '", SqlText(testName), "' ",
          "AND Latency = 0 ",
          "AND dataType <> 'text' ",
          "GROUP BY SUBSTR(timeStamp, 12, 5)");
                _logger.LogInformation("GetTestResultSummaryAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultSummary model = new JmeterDTO.TestResultSummary();
                        model.Label = row["label"].ToString();
                        // All summary figures are kept as strings exactly as the database renders
                        // them, so no parsing can fail here.
                        model.Executed = row["Executed"].ToString();
                        model.Passed = row["Passed"].ToString();
                        model.Failed = row["Failed"].ToString();
                        model.Average = row["Average"].ToString();
                        model.Min = row["Min"].ToString();
                        model.Max = row["Max"].ToString();
                        model.Tps = row["Tps"].ToString();
                        model.User = row["User"].ToString();
                        model.ExecDate = row["execDate"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTestResultSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        async Task<List<JmeterDTO.TestResultTotalTps>> IJmeterRepository.GetTotalTpsChartAsync(string testId, string testCase, string testType, string execDate, string scalingFactor)
        {
            var modelList = new List<JmeterDTO.TestResultTotalTps>();
            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

                // Tps = samples per minute / (60 × scalingFactor), e.g. 1200 samples with factor 2
                // gives 10.00; a non-numeric factor becomes NULL through SqlNumber, making the
                // whole expression NULL.
                var statement = string.Concat(
          " SELECT ",
          " ROUND(count(label) / (60 * ", SqlNumber(scalingFactor), "), 2) As Tps,",
          " SUBSTR(timeStamp, 12, 5) As execDate",
          " FROM APIRUN_JMETER_RESULT",
          " WHERE 1 = 1",
          " AND ExecDate = '", SqlText(execDate), "'",
          " AND TestType = '", SqlText(testType), "'",
          " AND TestName = '", SqlText(testName), "'",
          " AND Latency = 0",
          " AND dataType <> 'text'",
          " AND responseCode = 200",
          " GROUP BY SUBSTR(timeStamp, 12, 5)"
                    );
                _logger.LogInformation("GetTotalTpsChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultTotalTps model = new JmeterDTO.TestResultTotalTps();
                        // A NULL Tps comes back as DBNull, whose ToString is empty, and
                        // float.Parse then throws FormatException, which the catch below logs and
                        // rethrows.
                        model.TotalTps = float.Parse(row["Tps"].ToString());
                        model.ExecDate = row["execDate"].ToString();
                        modelList.Add(model);
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetTotalTpsChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;

        }

        /// <summary>
        /// Same per-minute TPS formula as the total chart, but restricted to one transaction label
        /// and grouped by label and minute.
        /// </summary>
        async Task<List<JmeterDTO.TestResultTps>> IJmeterRepository.GetTpsChartAsync(string testId, string testCase, string testType, string execDate, string transaction, string scalingFactor)
        {
            var modelList = new List<JmeterDTO.TestResultTps>();

            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

                var statement = string.Concat(
                    " SELECT ",
                    " label As event_name, ",
                    " ROUND(count(label) / (60 *  ", SqlNumber(scalingFactor), "), 2) As Tps,",
                    " SUBSTR(timeStamp, 12, 5) As execDate",
                    " FROM APIRUN_JMETER_RESULT",
                    " WHERE 1 = 1",
                    " AND ExecDate = '", SqlText(execDate), "'",
                    " AND TestType = '", SqlText(testType), "'",
                    " AND TestName = '", SqlText(testName), "'",
                    " AND label = '", SqlText(transaction), "'",
                    " AND Latency = 0",
                    " AND dataType <> 'text'",
                    " AND responseCode = 200",
                    " GROUP BY label, SUBSTR(timeStamp, 12, 5)"
                    );
                _logger.LogInformation("GetTpsChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultTps model = new JmeterDTO.TestResultTps();
                        model.Event_Name = row["event_name"].ToString();
                        model.Tps = float.Parse(row["Tps"].ToString());
                        model.ExecDate = row["execDate"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTpsChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;

        }

        async Task<List<JmeterDTO.TestResultUser>> IJmeterRepository.GetUserChartAsync(string testId, string testCase, string testType, string execDate)
        {
            var modelList = new List<JmeterDTO.TestResultUser>();

            try
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

                // Probe query: it fetches one threadName for the run's execDate and testType,
                // without a TestName filter and without ordering, only to decide which grouping
                // the real query should use.
                var statement = string.Concat(
                  "SELECT threadName ",
                  " FROM APIRUN_JMETER_RESULT ",
                  " WHERE 1 = 1",
                  " AND Latency = 0",
                  " AND ExecDate = '", SqlText(execDate), "'",
                  " AND TestType = '", SqlText(testType), "'",
                  " LIMIT 1");

                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    var threadName = dt.Rows[0]["threadName"].ToString();
                    // A dot in the thread name is taken to mean the samples carry an agent address
                    // prefix, so users are charted per agent; otherwise all samples are charted
                    // under a single "localhost" series.
                    if (threadName.Contains("."))
                    {
                        statement = string.Concat(
                            "SELECT SUBSTRING_INDEX(threadName, \"-\", 1) As agent, ",
                            " MAX(allThreads) As RunningVusers, SUBSTR(timeStamp, 12, 5) As execDate FROM APIRUN_JMETER_RESULT",
                            " WHERE 1 = 1",
                            " AND ExecDate = '", SqlText(execDate), "'",
                            " AND TestType = '", SqlText(testType), "'",
                            " AND TestName = '", SqlText(testName), "'",
                            " AND Latency = 0",
                            " AND dataType <> 'text'",
                            " GROUP BY SUBSTR(timeStamp, 12, 5), SUBSTRING_INDEX(threadName, \"-\", 1)");
                        _logger.LogInformation("GetUserChartAsync statement : {statement}", statement);
                        using var dt1 = await _dbContext.Dt(statement);
                        if (dt1.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt1.Rows)
                            {
                                JmeterDTO.TestResultUser model = new JmeterDTO.TestResultUser();
                                model.Agent = row["agent"].ToString();
                                // long.Parse here and int.Parse in the localhost branch both
                                // assign RunningVusers, so a value beyond int range fails only in
                                // the other branch.
                                model.RunningVusers = long.Parse(row["RunningVusers"].ToString());
                                model.ExecDate = row["execDate"].ToString();
                                modelList.Add(model);
                            }
                        }
                    }
                    else
                    {
                        // The agent name is the constant 'localhost', so grouping by minute alone
                        // gives one series.
                        statement = string.Concat(
                             "SELECT 'localhost' As agent,",
                             " MAX(allThreads) As RunningVusers,",
                             " SUBSTR(timeStamp, 12, 5) As execDate FROM APIRUN_JMETER_RESULT",
                             " WHERE 1 = 1",
                             " AND ExecDate = '", SqlText(execDate), "'",
                             " AND TestType = '", SqlText(testType), "'",
                             " AND TestName = '", SqlText(testName), "'",
                             " AND Latency = 0",
                             " AND dataType <> 'text'",
                             " GROUP BY SUBSTR(timeStamp, 12, 5)"
                        );
                        _logger.LogInformation("GetUserChartAsync statement : {statement}", statement);
                        using var dt1 = await _dbContext.Dt(statement);
                        if (dt1.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt1.Rows)
                            {
                                JmeterDTO.TestResultUser model = new JmeterDTO.TestResultUser();
                                model.Agent = row["agent"].ToString();
                                model.RunningVusers = int.Parse(row["RunningVusers"].ToString());
                                model.ExecDate = row["execDate"].ToString();
                                modelList.Add(model);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetUserChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;

        }

        /// <summary>
        /// Bulk-loads a parsed result table into APIRUN_JMETER_RESULT, tagging every row with the
        /// test name and execDate taken from the result file's name plus the given testType,
        /// startTime and the current workload's RampUp and Duration. Returns true on success and
        /// throws on any failure.
        /// </summary>
        public async Task<bool> ImportDBAsync(DataTable dt, string testType, string testResult, string startTime)
        {
            _logger.LogInformation("ImportDBAsync : Started");
            // Single backslashes in the path are doubled once, and an already-doubled path is left
            // alone, so the stored fileName matches what GetTransactionListByCsvAsync later builds
            // from the same path.
            if (testResult.Contains("\\"))
            {
                if (!testResult.Contains("\\\\"))
                {
                    testResult = testResult.Replace(@"\", @"\\");
                }
            }

            try
            {
                var seq = 1;
                var count = 0;
                var file = new FileInfo(testResult);
                // The name must end with "_" plus eight digits plus a four-character extension:
                // "MyTest_01020304.csv" (19 characters) gives testName "MyTest" (first 6) and
                // execDate "01020304" (8 characters from index 7). Shorter names make Substring
                // throw.
                var testName = file.Name.Substring(0, file.Name.Length - 13);
                var execDate = file.Name.Substring(file.Name.Length - 12, 8);
                // dt.Rows.Count / 1000 is integer division before the conversion, so 2500 rows
                // give quotient 2.
                var quotient = Math.Truncate(Convert.ToDouble(dt.Rows.Count / 1000));
                // RampUp and Duration are parsed with int.Parse for every inserted row, so a
                // non-integer workload setting throws FormatException before any batch is sent.
                var workload = await _testRepository.GetWorkloadAsync();
                var statement = string.Concat(
                          "SELECT COUNT(*) ",
                          " FROM APIRUN_JMETER_RESULT ",
                          " WHERE TestName = '", SqlText(testName), "'",
                          " AND ExecDate = '", SqlText(execDate), "'");
                _logger.LogInformation("GetRestBuilderCountByTest statement : " + statement);
                count = await _dbContext.Count(statement);
                // When rows for this test name and execDate already exist, no samples are inserted
                // again; only the matching summary rows are deleted, and
                // UpdateSubTestInfoWithTestResultAsync later writes fresh summary rows for them.
                if (count > 0)
                {
                    statement = string.Concat(
                         "DELETE FROM APIRUN_JMETER_RESULT_SUMMARY ",
                         "WHERE ExecDate = '", SqlText(execDate), "'",
                         " AND TestName = '", SqlText(testName), "'",
                         " AND TestType = '", SqlText(testType), "'");
                    _logger.LogDebug("ImportDbAddValue statement : " + statement);
                    await _dbContext.NonQueryAsync(statement);
                }
                else
                {
                    var sbStatement = new StringBuilder();
                    // Rows go out as multi-row INSERT statements of up to 1000 rows: with 2500
                    // rows, i = 0, 1, 2 cover rows 0–999, 1000–1999 and 2000–2499.
                    for (int i = 0; i <= quotient; i++)
                    {
                        sbStatement.Clear();
                        sbStatement.Append("INSERT IGNORE INTO APIRUN_JMETER_RESULT(fileName, timeStamp, elapsed, label, responseCode, responseMessage, threadName, dataType, success, bytes, grpThreads, allThreads, Latency, TestName, ExecDate, TestType, StartTime, RampUp, Duration)");
                        sbStatement.Append(" VALUES ");
                        // Only the final batch runs to dt.Rows.Count; earlier batches stop at the
                        // next multiple of 1000.
                        var maxCount = i == quotient ? dt.Rows.Count : 1000 * (i + 1);
                        for (int j = 1000 * i; j < maxCount; j++)
                        {
                            // The source path is only quote-doubled, not passed through SqlText,
                            // because its backslashes were already doubled above and SqlText would
                            // double them again; RampUp and Duration are written unquoted as
                            // integers.
                            sbStatement.Append(
                                string.Concat(
                                    " ('",
                                    testResult.Replace("'", "''"), "'",
                                    ", '", SqlText(dt.Rows[j]["timeStamp"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["elapsed"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["label"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["responseCode"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["responseMessage"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["threadName"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["dataType"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["success"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["bytes"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["grpThreads"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["allThreads"].ToString()), "'",
                                    ", '", SqlText(dt.Rows[j]["Latency"].ToString()), "'",
                                    ", '", SqlText(testName), "'",
                                    ", '", SqlText(execDate), "'",
                                    ", '", SqlText(testType), "'",
                                    ", '", SqlText(startTime), "',",
                                    int.Parse(workload.RampUp).ToString(),
                                    ",", int.Parse(workload.Duration).ToString(), "),")
                                );
                            seq = j;
                        }
                        // The connection is opened before each batch; the finally block closes it
                        // once after all batches or on failure.
                        await _dbContext.OpenConnection();
                        using (var command = _dbContext.Connection.CreateCommand())
                        {
                            // Each value tuple ends with "),", so TrimEnd(',') removes the comma
                            // after the last tuple; INSERT IGNORE makes MySQL skip rows that would
                            // violate a unique key instead of failing the batch.
                            command.CommandText = sbStatement.ToString().TrimEnd(',');
                            await command.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ImportDBAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                // Runs on every path, including the delete-only branch that never opened the
                // connection here.
                await _dbContext.CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Drives result processing after a run: imports the exported rows, aggregates the
        /// measurement window and writes summary and sub-test results according to testType. The
        /// returned status is that of the last sub-test update, false when no update ran, and any
        /// exception is logged and rethrown.
        /// </summary>
        public async Task<bool> UpdateTestResultAsync(DataTable dtExportCSV, string testId, string testCase, string testType, string startTime, string testResult, string duration, string rampUp)
        {
            _logger.LogInformation("UpdateTestResultAsync : Started");
            var status = false;
            try
            {
                // && short-circuits, so ImportDBAsync runs only for a non-empty table; since it
                // returns true or throws, the else branch is in practice reached only when the
                // table is empty.
                if (dtExportCSV.Rows.Count > 0 && await ImportDBAsync(dtExportCSV, testType, testResult, startTime))
                {
                    if (testType == PerfTestType.단위부하.ToString())
                    {
                        using (var dtTestResult = await GetJMeterTestResultSummaryAsync(testId, testCase, testType, startTime, testResult))
                        {
                            // An empty window aggregate means no transaction figures to store, so
                            // the method stops with false before touching the summary table.
                            if (dtTestResult.Rows.Count == 0)
                            {
                                _logger.LogError("UpdateTestResultAsync - 테스트결과에 트랜잭션 성능 정보가 없습니다.");
                                return false;
                            }
                            status = await UpdateSubTestInfoWithTestResultAsync(dtTestResult, testId, testCase, PerfTestType.단위부하.ToString(), testResult, startTime, duration, rampUp);
                            _logger.LogInformation("UpdateTestResultAsync - 테스트결과가 저장되었습니다.");
                        }
                    }
                    else if (testType == Backend.Helpers.Util.PerfTestType.목표부하.ToString())
                    {
                        // GetAllForMergeAsync returns the sub-tests merged under this test type;
                        // each one gets its own summary rows and sub-test update keyed by its
                        // Test_Id and TestCase.
                        var list = await _subTestRepository.GetAllForMergeAsync(PerfTestType.목표부하.ToString());
                        if (list.Count > 0)
                        {
                            foreach (var model in list)
                            {
                                // The aggregate is re-queried with the same arguments on every
                                // iteration; only the Test_Id and TestCase passed to the update
                                // differ between models.
                                using (var dtTestResult = await GetJMeterTestResultSummaryAsync(testId, testCase, testType, startTime, testResult))
                                {
                                    status = await UpdateSubTestInfoWithTestResultAsync(dtTestResult, model.Test_Id, model.TestCase, PerfTestType.목표부하.ToString(), testResult, startTime, duration, rampUp);
                                }
                            }
                            _logger.LogInformation("UpdateTestResultAsync - 테스트결과가 저장되었습니다.");
                        }
                    }
                }
                else
                {
                    // PerfTestType.과부하 results are written from rows already in the database, so
                    // this path runs even when the exported table is empty.
                    if (testType == Backend.Helpers.Util.PerfTestType.과부하.ToString())
                    {
                        var list = await _subTestRepository.GetAllForMergeAsync(PerfTestType.과부하.ToString());
                        if (list.Count > 0)
                        {
                            foreach (var model in list)
                            {
                                using (var dtTestResult = await GetJMeterTestResultSummaryAsync(testId, testCase, testType, startTime, testResult))
                                {
                                    status = await UpdateSubTestInfoWithTestResultAsync(dtTestResult, model.Test_Id, model.TestCase, PerfTestType.과부하.ToString(), testResult, startTime, duration, rampUp);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateTestResultAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            _logger.LogInformation("UpdateTestResultAsync : Ended");
            return status;
        }

        /// <summary>
        /// Writes one APIRUN_JMETER_RESULT_SUMMARY row per aggregate row whose label contains
        /// testCase, inside a transaction, then updates the sub-test row for testId with actual TPS
        /// and response time, their rates against the targets in APIRUN_TEST, execution counts and
        /// a pass/fail status.
        /// </summary>
        public async Task<bool> UpdateSubTestInfoWithTestResultAsync(DataTable dt, string testId, string testCase, string testType, string fileName, string startTime, string rampUp, string duration)
        {
            _logger.LogInformation("UpdateSubTestInfoWithTestResultAsync : Started");
            // The helpers choose the sub-test table and the prefix that, with "targettps" or
            // "targetrt" appended, names the target column read from APIRUN_TEST.
            var subTestTableName = GetSubTestTableName(testType);
            var subTestColumnName = GetSubTestColumnName(testType);

            var fileInfo = new FileInfo(fileName);
            // Test name and execDate are taken from the original path before its backslashes are
            // doubled, using the same name layout as ImportDBAsync.
            var testName = fileInfo.Name.Substring(0, fileInfo.Name.Length - 13);
            var execDate = fileInfo.Name.Substring(fileInfo.Name.Length - 12, 8);

            if (fileName.Contains("\\"))
            {
                if (!fileName.Contains("\\\\"))
                {
                    fileName = fileName.Replace(@"\", @"\\");
                }
            }
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                // Only the summary INSERTs are enlisted in this transaction; the sub-test UPDATE
                // below is issued after the commit through NonQueryAsync.
                using (var myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;
                    try
                    {
                        var transactionname = string.Empty;
                        var date = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                        var actualtps = (float)0.0;
                        var actualrt = (float)0.0;
                        var passed = (float)0.0;
                        var failed = (float)0.0;
                        var executed = (float)0.0;
                        var avg = (float)0.0;
                        var min = (float)0.0;
                        var max = (float)0.0;
                        var user = 0;
                        string executedrate = string.Empty;
                        var formattedExecDate = string.Empty;

                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // The match is a substring test, so testCase "Login" also picks up
                                // a label such as "Login_Retry".
                                if (row["label"].ToString().Contains(testCase))
                                {
                                    transactionname = row["label"].ToString();
                                    actualtps = float.Parse(row["Tps"].ToString());
                                    passed = float.Parse(row["Passed"].ToString());
                                    failed = float.Parse(row["Failed"].ToString());
                                    // executed is recomputed from the row's passed and failed
                                    // counts rather than taken from its Executed column.
                                    executed = passed + failed;
                                    formattedExecDate = row["execDate"].ToString();
                                    avg = float.Parse(row["Avg"].ToString());
                                    min = float.Parse(row["Min"].ToString());
                                    max = float.Parse(row["Max"].ToString());
                                    user = int.Parse(row["User"].ToString());
                                    // rampUp and duration are concatenated unquoted, so they must
                                    // already be numeric text; the summary row's CREATED_DATE is
                                    // the local clock at insert time.
                                    command.CommandText = "INSERT INTO APIRUN_JMETER_RESULT_SUMMARY(TestName,fileName,label,ExecDate,TestType,STARTTIME,RAMPUP,DURATION,TOTAL,PASS,FAIL,AVGTIME,MINTIME,MAXTIME,TPS,USER,CREATED_DATE)"
                                    + "VALUES('" + SqlText(testName) + "','" + fileName.Replace("'", "''") + "','" + SqlText(transactionname) + "','" + SqlText(execDate) + "','" + SqlText(testType) + "','" + SqlText(startTime) + "'," + rampUp + "," + duration + ","
                                    + $"{executed.ToString()},"
                                    + $"{passed.ToString()},"
                                    + $"{failed.ToString()},"
                                    + $"{avg.ToString()},"
                                    + $"{min.ToString()},"
                                    + $"{max.ToString()},"
                                    + $"{actualtps.ToString()},"
                                    + $"{user.ToString()},"
                                    + " '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)
                                    + "')";
                                    _logger.LogDebug("UpdateSubTestInfoWithTestResult insert statement : " + command.CommandText);
                                    command.ExecuteNonQuery();
                                }
                            }

                        }
                        myTrans.Commit();

                        // The sub-test gets the highest Tps and the highest Avg among matching
                        // labels; if no label contains testCase, Max over the empty sequence
                        // throws InvalidOperationException after the commit.
                        var maxTps = dt.AsEnumerable().Where(x => x.Field<string>("label").Contains(testCase)).Max(x => Convert.ToSingle(x["Tps"])).ToString();
                        actualtps = float.Parse(maxTps.ToString());
                        var maxRt = dt.AsEnumerable().Where(x => x.Field<string>("label").Contains(testCase)).Max(x => Convert.ToSingle(x["Avg"])).ToString();
                        actualrt = float.Parse(maxRt.ToString());
                        executed = passed + failed;
                        // passed and failed still hold the last matching row's counts; e.g. 990
                        // passed and 10 failed give executed 1000 and executedrate "99". A zero
                        // executed divides by 1 instead.
                        executedrate = ((passed / (executed == 0 ? 1 : executed)) * 100).ToString("F0");
                        // actualrt is converted from milliseconds to seconds, e.g. 1500 becomes
                        // 1.5; with targetrt 3 the rtrate is 3 / 1.5 × 100 = 200. MySQL applies
                        // single-table SET assignments left to right, so the status CASE sees the
                        // new tpsrate, rtrate and executedrate.
                        var statement = "UPDATE " + subTestTableName + " As A"
                            + " SET"
                            + " A.transactionname = '" + SqlText(transactionname) + "',"
                            + " A.execdate = '" + date + "',"
                            + " A.actualtps = " + actualtps.ToString() + ","
                            + " A.tpsrate = ROUND(" + actualtps.ToString() + " / (SELECT " + subTestColumnName + "targettps FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) * 100,0),"
                            + " A.actualrt = " + ((float)actualrt / 1000).ToString() + ","
                            + " A.rtrate = ROUND((SELECT " + subTestColumnName + "targetrt FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) / " + ((float)actualrt / 1000).ToString() + " * 100,0),"
                            + " A.executed = " + executed.ToString() + ","
                            + " A.passed = " + passed.ToString() + ","
                            + " A.failed = " + failed.ToString() + ","
                            + " A.executedrate = " + executedrate + ","
                            + " A.status = (CASE WHEN A.tpsrate >= 95 AND A.rtrate >= 95 AND A.executedrate >= 99 THEN '" + TestStatus.성공.ToString() + "' ELSE '" + TestStatus.실패.ToString() + "' END),"
                            + " UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)
                            + "' WHERE A.TEST_ID = " + testId;
                        _logger.LogInformation("UpdateSubTestInfoWithTestResultAsync statement2 : " + statement);
                        await _dbContext.NonQueryAsync(statement);
                        _logger.LogInformation("UpdateSubTestInfoWithTestResultAsync : Ended");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("UpdateSubTestInfoWithTestResultAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                        throw;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rewrites a sub-test row from already-computed figures rather than from sample data: TPS
        /// and response time are rounded to two decimals, response time goes from milliseconds to
        /// seconds, and the success status here requires tpsrate ≥ 99, rtrate ≥ 95 and executedrate
        /// ≥ 99.
        /// </summary>
        public async Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(string testId, string testType, string transactionName, string execDate, string actualTps, string actualRt, string executed, string passed, string failed, string executedRate)
        {
            _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync : Started");
            var subTestTableName = GetSubTestTableName(testType);
            var subTestColumnName = GetSubTestColumnName(testType);
            // execDate is the eight-digit MMddHHmm stamp from the result file name; the current
            // year is prefixed and "00" seconds appended, so "01020304" becomes "<year>-01-02
            // 03:04:00".
            var fullExecDate = DateTime.Now.ToString("yyyy") + execDate + "00";
            var formattedExecDate = $"{fullExecDate.Substring(0, 4)}-{fullExecDate.Substring(4, 2)}-{fullExecDate.Substring(6, 2)} {fullExecDate.Substring(8, 2)}:{fullExecDate.Substring(10, 2)}:{fullExecDate.Substring(12, 2)}";
            try
            {
                // The numeric arguments and testId are concatenated without quoting, so each must
                // be numeric text for the statement to parse.
                var statement = "UPDATE " + subTestTableName + " As A"
                   + " SET"
                   + " A.transactionname = '" + SqlText(transactionName) + "',"
                   + " A.execdate = '" + SqlText(formattedExecDate) + "',"
                   + " A.actualtps = ROUND(" + actualTps + ",2),"
                   + " A.tpsrate = ROUND(" + actualTps + " / (SELECT " + subTestColumnName + "targettps FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) * 100,0),"
                   + " A.actualrt = ROUND(" + ((float)float.Parse(actualRt) / 1000).ToString() + ",2),"
                   + " A.rtrate = ROUND((SELECT " + subTestColumnName + "targetrt FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) / " + ((float)float.Parse(actualRt) / 1000).ToString() + " * 100,0),"
                   + " A.executed = " + executed + ","
                   + " A.passed = " + passed + ","
                   + " A.failed = " + failed + ","
                   + " A.executedrate = " + executedRate + ","
                   + " A.status = (CASE WHEN A.tpsrate >= 99 AND A.rtrate >= 95 AND A.executedrate >= 99 THEN '" + TestStatus.성공.ToString() + "' ELSE '" + TestStatus.실패.ToString() + "' END),"
                   + " UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)
                   + "' WHERE A.TEST_ID = " + testId;
                _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync statement2 : " + statement);
                await _dbContext.NonQueryAsync(statement);
                _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateSubTestInfoWithTestResultHistoryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Aggregates one run's samples per the selected labels inside the measurement window and
        /// returns the raw DataTable with columns label, Executed, Passed, Failed, Avg, Min, Max,
        /// Tps, User and execDate; callers own the table and dispose it.
        /// </summary>
        public async Task<DataTable> GetJMeterTestResultSummaryAsync(string testId, string testCase, string testType, string startTime, string fileName)
        {
            _logger.LogInformation("GetJMeterTestResultSummaryAsync : Started");
            var fileInfo = new FileInfo(fileName);
            // The index comes from the full name length but is applied to the part before the
            // first dot, so it lines up only when that dot starts a four-character extension, as
            // in "MyTest_01020304.csv".
            var execDate = fileInfo.Name.Split('.')[0].Substring(fileInfo.Name.Length - 12, 8);
            var fullExecDate = DateTime.Now.ToString("yyyy") + execDate + "00";
            var formattedExecDate = $"{fullExecDate.Substring(0, 4)}-{fullExecDate.Substring(4, 2)}-{fullExecDate.Substring(6, 2)} {fullExecDate.Substring(8, 2)}:{fullExecDate.Substring(10, 2)}:{fullExecDate.Substring(12, 2)}"; var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            // The workload's RampUp, DurationDelayTime and Duration are parsed with int.Parse
            // below, so non-integer settings throw before the query is sent.
            var wm = await _testRepository.GetWorkloadAsync();
            DataTable dt;
            try
            {
                var statement = string.Empty;
                // The window runs from startTime + RampUp + DurationDelayTime to startTime +
                // RampUp + Duration seconds; RampUp 60, delay 30 and Duration 600 give start+90 s
                // to start+660 s. Tps divides passed samples by the seconds between the first and
                // last stamp in the window, and execDate is the formatted constant, not a column
                // value.
                if (testType == PerfTestType.단위부하.ToString())
                    statement =
                        "SELECT * FROM" +
                        "(" +
                        "       SELECT " +
                        "       label As label, " +
                        "       COUNT(label) As Executed, " +
                        "       SUM(CASE WHEN success = 'TRUE' Then 1 ELSE 0 END) As Passed, " +
                        "       SUM(CASE WHEN success = 'FALSE' Then 1 ELSE 0 END) As Failed, " +
                        "       ROUND(AVG(elapsed),0) As Avg, " +
                        "       MIN(elapsed) As Min, " +
                        "       MAX(elapsed) As Max, " +
                        "       ROUND(SUM(CASE WHEN success = 'TRUE'  Then 1 ELSE 0 END) / TIMESTAMPDIFF(second, MIN(timeStamp),MAX(timestamp)) , 2) As Tps, " +
                        "       ROUND(AVG(grpThreads),0) As User, " +
                        $"       '{SqlText(formattedExecDate)}' AS execDate" +
                        "       FROM " +
                        "       APIRUN_JMETER_RESULT " +
                        $"       WHERE ExecDate = '{SqlText(execDate)}'" +
                        $"       AND TestName = '{SqlText(testId + "_" + testCase)}'" +
                        "       AND Latency = 0 " +
                        "       AND dataType <> 'text' " +
                        "       AND timeStamp BETWEEN (SELECT DISTINCT DATE_ADD(STR_TO_DATE(" + $"'{SqlText(startTime)}'" + " , '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.DurationDelayTime)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) " +
                        "       AND (SELECT DISTINCT DATE_ADD(STR_TO_DATE(" + $"'{SqlText(startTime)}'" + ", '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.Duration)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) " +
                        "       ORDER BY timeStamp" +
                        "       LIMIT 18446744073709551615" +
                        "       ) AS TMP " +
                        " GROUP BY label";
                else
                    statement =
                        "SELECT * FROM " +
                        "("+
                        "       SELECT " +
                        "       label As label, " +
                        "       COUNT(label) As Executed, " +
                        "       SUM(CASE WHEN success = 'TRUE' Then 1 ELSE 0 END) As Passed, " +
                        "       SUM(CASE WHEN success = 'FALSE' Then 1 ELSE 0 END) As Failed, " +
                        "       ROUND(AVG(elapsed),0) As Avg, " +
                        "       MIN(elapsed) As Min, " +
                        "       MAX(elapsed) As Max, " +
                        "       ROUND(SUM(CASE WHEN success = 'TRUE'  Then 1 ELSE 0 END) / TIMESTAMPDIFF(second, MIN(timeStamp),MAX(timestamp)) , 2) As Tps, " +
                        "       ROUND(AVG(grpThreads),0) As User, " +
                        "       '" + SqlText(formattedExecDate) + "' AS execDate" +
                        "       FROM " +
                        "       APIRUN_JMETER_RESULT " +
                        "       WHERE ExecDate = '" + SqlText(execDate) + "'" +
                        "       AND TestName = '" + SqlText(projectName + "_" + testType) + "'" +
                        "       AND label LIKE '%" + SqlText(testCase) + "%'" +
                        "       AND Latency = 0 " +
                        "       AND dataType <> 'text' " +
                        "       AND timeStamp BETWEEN (SELECT DISTINCT DATE_ADD(STR_TO_DATE(" + $"'{SqlText(startTime)}'" + " , '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.DurationDelayTime)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) " +
                        "       AND (SELECT DISTINCT DATE_ADD(STR_TO_DATE('" + SqlText(startTime) + "', '%Y-%m-%d %H:%i:%s'), INTERVAL " + (int.Parse(wm.RampUp) + int.Parse(wm.Duration)).ToString() + " SECOND) FROM APIRUN_JMETER_RESULT) " +
                        "       ORDER BY timeStamp" +
                        "       LIMIT 18446744073709551615" +
                        "       ) AS TMP "  +
                        " GROUP BY label";
                _logger.LogInformation("GetJMeterTestResultSummaryAsync statement : {statement}", statement);
                // The table is returned undisposed; UpdateTestResultAsync and
                // GetJMeterTestPeriodAsync wrap it in using.
                dt = await _dbContext.Dt(statement);
                _logger.LogInformation("GetJMeterTestResultSummaryAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetJMeterTestResultSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return dt;
        }

        /// <summary>
        /// Removes every row of the jmeter table whose application equals testCase and returns
        /// true, or logs and rethrows on failure.
        /// </summary>
        public async Task<bool> InitialzeJmeterTableAsync(string testCase)
        {
            _logger.LogInformation("InitialzeJmeterTableAsync : Started");
            try
            {
                var statement =
                        "DELETE FROM jmeter " +
                        "WHERE application = '" + SqlText(testCase) + "'";
                _logger.LogInformation("InitialzeJmeterTable statement : {statement}", statement);
                await _dbContext.NonQueryAsync(statement);
                _logger.LogInformation("InitialzeJmeterTableAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("InitialzeJmeterTableAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Returns the expected path of a run's HTML report index.html under the project folder,
        /// first restoring the report from a stored zip attachment when the file is not on disk.
        /// The path is returned whether or not the restore produced the file.
        /// </summary>
        public async Task<string> GetJMeterHTMLFileNameAsync(string testId, string testCase, string testType, string execDate)
        {
            var htmlFile = string.Empty;
            var zipFile = string.Empty;
            var unzipPath = string.Empty;
            try
            {
                // With an empty testId nothing is looked up and the empty string is returned.
                if (!string.IsNullOrEmpty(testId))
                {
                    var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                    var rootFolder = _systemRepository.GetProjectFolderPath();
                    // PerfTestType.단위부하 runs keep reports under testId_testCase; all other types
                    // use projectName_testType.
                    if (testType == "단위부하")
                    {
                        htmlFile = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{testId}_{testCase}/HTML_{execDate}/index.html");
                        zipFile = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{testId}_{testCase}/HTML_{execDate}.zip");
                        unzipPath = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{testId}_{testCase}/HTML_{execDate}");
                    }
                    else
                    {
                        htmlFile = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{projectName}_{testType}//HTML_{execDate}/index.html");
                        zipFile = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{projectName}_{testType}/HTML_{execDate}.zip");
                        unzipPath = Path.GetFullPath($"{rootFolder}/{projectName}/400_평가/410_결과수집/{testType}/{projectName}_{testType}/HTML_{execDate}");
                    }
                    if (!File.Exists(htmlFile))
                    {
                        // Attachment lookup for these two test types uses a fixed id, "0" or "-1",
                        // instead of the caller's testId.
                        if (testType == PerfTestType.목표부하.ToString())
                        {
                            testId = "0";
                        }
                        else if (testType == PerfTestType.과부하.ToString())
                        {
                            testId = "-1";
                        }
                        var list = await _fileRepository.GetAttachmentListAsync(testId, "1", "zip");
                        if (list.Count == 0)
                        {
                            // No zip attachment at all ends the request with NotFoundException.
                            throw new NotFoundException("HTML 결과 파일이 없습니다.");
                        }
                        else
                        {
                            foreach (var item in list)
                            {
                                // Only the first attachment whose FILE_NAME is not already on disk
                                // and contains execDate is fetched; later matches are skipped.
                                if (!File.Exists(item.FILE_NAME) && item.FILE_NAME.Contains(execDate))
                                {
                                    await _fileRepository.GetBinaryFileAsync(item.Id);
                                    break;
                                }
                            }
                        }
                        if (!Directory.Exists(unzipPath))
                        {
                            Directory.CreateDirectory(unzipPath);
                        }
                        // Extraction happens only when the zip exists at the expected path;
                        // afterwards the zip is deleted, so a later call goes straight to the
                        // index.html check.
                        if (File.Exists(zipFile))
                        {
                            Util.UnzipDirectory(zipFile, unzipPath);
                            File.Delete(zipFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetJMeterHTMLFileNameAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return htmlFile;
        }

        /// <summary>
        /// Builds "startTime=&lt;startTime&gt;;endTime=&lt;value&gt;" from the first aggregate
        /// row's Max column, or an empty string when the aggregate has no rows.
        /// </summary>
        public async Task<string> GetJMeterTestPeriodAsync(string testId, string testCase, string testType, string startTime, string fileName)
        {
            var sb = new StringBuilder();
            try
            {
                using (var dtTestResult = await GetJMeterTestResultSummaryAsync(testId, testCase, testType, startTime, fileName))
                {
                    if (dtTestResult.Rows.Count > 0)
                    {
                        sb.Append("startTime=");
                        sb.Append(startTime);
                        sb.Append(";");
                        sb.Append("endTime=");
                        sb.Append(dtTestResult.Rows[0]["Max"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetJMeterTestPeriodAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes CPU usage per monitored host from InfluxDB into the sub-test row's numbered
        /// server columns for the window from ramp-up end to test end.
        /// </summary>
        public async Task<bool> UpdateCpuUsageByInfluxDbAsync(string testId, string testType, JmeterDTO.TestExecutionTime testPeriod)
        {
            var subTestTableName = GetSubTestTableName(testType);
            try
            {
                var hostList = await _systemRepository.GetHostListAsync(true);
                if (hostList.Count > 0)
                {
                    var rampUpTime = testPeriod.RampUpTime;
                    var endTime = testPeriod.EndTime;
                    // Only Linux and Windows hosts advance the counter, so with hosts Linux,
                    // Network, Windows the columns used are server1 and server2.
                    int i = 1;
                    foreach (var host in hostList)
                    {
                        if (host.Type == "Linux" || host.Type == "Windows")
                        {
                            var result = await _influxDBService.GetCpuUsageAsync(host.IpAddr, rampUpTime, endTime);
                            // The InfluxDB result is concatenated unquoted as the column value.
                            var statement = "UPDATE " + subTestTableName + " SET server" + i + " = " + result + " ,UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE TEST_ID  = " + testId;
                            _logger.LogInformation("UpdateCpuUsageAsync statment : " + statement);
                            await _dbContext.NonQueryAsync(statement);
                            i++;
                        }
                    }
                }
                _logger.LogInformation("UpdateCpuUsageAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateCpuUsageAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Same column numbering as UpdateCpuUsageByInfluxDbAsync, but each server column gets an
        /// average computed in SQL from APIRUN_HOST_USAGE samples between ramp-up end and test end
        /// for that host's address.
        /// </summary>
        public async Task<bool> UpdateCpuUsageAsync(string testId, string testType, JmeterDTO.TestExecutionTime testPeriod)
        {
            var subTestTableName = GetSubTestTableName(testType);
            try
            {
                var hostList = await _systemRepository.GetHostListAsync(true);
                if (hostList.Count > 0)
                {
                    // Both times are parsed with Korean culture rules and rewritten as "yyyy-MM-dd
                    // HH:mm:ss" so they compare correctly against EXEC_DATE in the BETWEEN clause.
                    var rampUp = DateTime.Parse(testPeriod.RampUpTime, new CultureInfo("ko-KR", true)).ToString("yyyy-MM-dd HH:mm:ss");
                    var endTime = DateTime.Parse(testPeriod.EndTime, new CultureInfo("ko-KR", true)).ToString("yyyy-MM-dd HH:mm:ss");
                    var seq = 1;
                    foreach (var host in hostList)
                    {
                        if (host.Type == "Linux" || host.Type == "Windows")
                        {
                            // The nested SUBSTRING_INDEX calls take the text after the last ';' of
                            // CPU_USAGE, e.g. "12;34;56" gives 56; those values are averaged over
                            // the window and rounded to a whole number.
                            var statement =
                            "UPDATE " + subTestTableName + " SET server" + seq + $" = (SELECT  ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-1),';',1)),0)" +
                            " FROM APIRUN_HOST A " +
                            " INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                            "WHERE EXEC_DATE BETWEEN " + $"'{rampUp}' AND '{endTime}'" +
                            " AND IP_ADDR = " + $"'{SqlText(host.IpAddr)}'"
                            + ") " +
                            ",UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE TEST_ID  = " + testId;
                            _logger.LogInformation("UpdateCpuUsageAsync statment : " + statement);
                            await _dbContext.NonQueryAsync(statement);
                            seq++;
                        }
                    }
                }
                _logger.LogInformation("UpdateCpuUsageAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateCpuUsageAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return true;
        }

        /// <summary>
        /// Lists the distinct transaction labels stored for one result file path, applying the same
        /// backslash doubling as ImportDBAsync so the WHERE clause matches the stored fileName.
        /// </summary>
        public async Task<List<string>> GetTransactionListByCsvAsync(string fileName)
        {
            _logger.LogInformation("GetTransactionListByCsvAsync : Started");
            List<string> transactionList = new List<string>();
            if (fileName.Contains("\\"))
            {
                if (!fileName.Contains("\\\\"))
                {
                    fileName = fileName.Replace(@"\", @"\\");
                }
            }
            try
            {
                var statement =
                      "SELECT DISTINCT label As transactionName" +
                      " FROM APIRUN_JMETER_RESULT " +
                      " WHERE fileName = '" + fileName.Replace("'", "''") + "'" +
                      " AND Latency = 0" +
                      " AND dataType <> 'text'";
                _logger.LogInformation("GetTransactionListByCsvAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        transactionList.Add(row["transactionName"].ToString());
                    }
                }
                _logger.LogInformation("GetTransactionListByCsvAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTransactionListByCsvAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return transactionList;

        }

        /// <summary>
        /// Overload keyed by file path: the divisor is a fixed 60, rows are grouped by HH:mm, and
        /// execDate shows the HH:mm:ss of one sample in the group.
        /// </summary>
        public async Task<List<JmeterDTO.TestResultTotalTps>> GetTotalTpsChartAsync(string fileName)
        {
            var modelList = new List<JmeterDTO.TestResultTotalTps>();
            try
            {
                // A null fileName becomes an empty string through ?. and string.Concat, so the
                // query then matches rows with an empty fileName.
                var statement = string.Concat(
                 " SELECT ",
                 " label As event_name, ",
                 " ROUND(count(label) / 60, 2) As Tps,",
                 " SUBSTR(timeStamp, 12, 8) As execDate",
                 " FROM APIRUN_JMETER_RESULT",
                 " WHERE fileName = '", fileName?.Replace("'", "''"), "'",
                 " AND Latency = 0",
                 " GROUP BY SUBSTR(timeStamp, 12, 5)");
                _logger.LogInformation("GetTotalTpsChartAsync Rt statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultTotalTps model = new JmeterDTO.TestResultTotalTps();
                        model.TotalTps = float.Parse(row["tps"].ToString());
                        model.ExecDate = row["execDate"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTotalTpsChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Starts the load-tool server batch file, on this machine through cmd.exe or on another
        /// host through the bundled remote-execution tool, and returns true only when the process
        /// wrote standard output; with another test tool configured nothing runs and false is
        /// returned.
        /// </summary>
        public async Task<bool> StartJmeterServerAsync(string ipAddr, string userName, string password)
        {
            var status = false;
            _logger.LogInformation("StartJmeterServerAsync : Started");
            var ti = await _systemRepository.GetToolSettingAsync();
            if (ti.TestTool == "JM")
            {
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo();

                    using (System.Diagnostics.Process process_ = new System.Diagnostics.Process())
                    {
                        #region ProcessStartInfo
                        // StartInfo holds this same psi instance, so the settings assigned to psi
                        // afterwards still apply when Start is called.
                        process_.StartInfo = psi;
                        psi.CreateNoWindow = true;  // 새창 생성X
                        // Both output streams must be redirected, with UseShellExecute false, for
                        // StandardOutput and StandardError to be readable below.
                        psi.RedirectStandardOutput = true;
                        psi.RedirectStandardError = true;
                        psi.WindowStyle = ProcessWindowStyle.Normal;
                        process_.EnableRaisingEvents = false;
                        psi.UseShellExecute = false;  // CreateProcess 함수를 사용하여 응용 프로그램을 직접 실행하려면 false 
                        // Any address other than the one Util.GetIP reports is treated as a remote
                        // host.
                        if (ipAddr != Util.GetIP())
                        {
                            // Only a string that parses as an IP address is placed into the remote
                            // command line; anything else returns false before a process is
                            // created.
                            if (!IPAddress.TryParse(ipAddr, out _))
                            {
                                _logger.LogError("StartJmeterServerAsync Error : Invalid IP address");
                                return status;
                            }
                            psi.FileName = Path.Combine(_webHostEnvironment.WebRootPath, "JMIntegrationMgmt", "Lib", "PsExec64.exe");
                            // -d starts the remote command without waiting for it; the user name
                            // and password are quoted by QuoteArgument so spaces, quotes and
                            // backslashes survive Windows argument splitting.
                            psi.Arguments = $@"\\{ipAddr} -i -u {QuoteArgument(userName)} -p {QuoteArgument(password)} -d cmd.exe /C ""{ti.TestToolPath}\bin\jmeter-server.bat""";
                        }
                        else
                        {
                            psi.FileName = "cmd.exe";    // 실행할 파일
                            psi.Arguments = $@" /C {ti.TestToolPath}\bin\jmeter-server.bat";
                        }
                        process_.Start();
                        #endregion ProcessStartInfo
                        using (StreamReader reader = process_.StandardOutput)
                        {
                            // ReadToEnd blocks until the process closes its standard output.
                            string result = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(result))
                            {
                                _logger.LogInformation("StartJmeterServer Output : " + result);
                                // Returning from inside the using blocks disposes the reader and
                                // the Process object without calling WaitForExit.
                                return true;
                            }
                            else
                            {
                                // Standard error is read only when standard output was empty, and
                                // is logged but does not change the false result.
                                using (StreamReader reader1 = process_.StandardError)
                                {
                                    string error = reader1.ReadToEnd();
                                    if (!string.IsNullOrEmpty(error))
                                    {
                                        _logger.LogError($"Jmeter 서버를 구동하는 동안 오류가 발생했습니다.\r\n오류 메시지 : " + error);
                                    }
                                }
                            }
                        }
                        process_.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("StartJmeterServerAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
                _logger.LogInformation("StartJmeterServerAsync : Ended");
            }

            return status;

        }

        /// <summary>
        /// Lists the distinct labels of a run that had at least one responseCode 200 sample;
        /// TestName is matched as a prefix with LIKE, so "12_Login" also matches "12_Login2".
        /// </summary>
        public async Task<List<string>> GetTransactionListAsync(string testId, string testCase, string testType, string execDate)
        {
            _logger.LogInformation("GetTransactionListByCsvAsync : Started");
            List<string> transactionList = new List<string>();
            var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            var testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;
            try
            {
                var statement =
                      "SELECT DISTINCT label As transactionName" +
                      " FROM APIRUN_JMETER_RESULT " +
                      " WHERE ExecDate = '" + SqlText(execDate) + "'" +
                      " AND TestType = '" + SqlText(testType) + "'" +
                      " AND TestName LIKE '" + SqlText(testName) + "%'" +
                      " AND dataType <> 'text'" +
                      " AND Latency = 0" +
                      " AND dataType <> 'text'" +
                      " AND responseCode = 200" +
                      " ";
                _logger.LogInformation("GetTransactionListByCsvAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        transactionList.Add(row["transactionName"].ToString());
                    }
                }
                _logger.LogInformation("GetTransactionListByCsvAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetTransactionListByCsvAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return transactionList;

        }

        /// <summary>
        /// Derives the run's start, ramp-up end and measurement end from
        /// APIRUN_JMETER_RESULT_SUMMARY for execDate, adding the workload's delay and measurement
        /// seconds in SQL.
        /// </summary>
        public async Task<JmeterDTO.TestExecutionTime> GetStartEndTimeforTestResultAsync(string execDate)
        {
            _logger.LogInformation("GetStartEndTimeforTestResultAsync : Started");
            JmeterDTO.TestExecutionTime model = new JmeterDTO.TestExecutionTime();
            var workload = await _testRepository.GetWorkloadAsync();
            try
            {
                // With rampUp 60, delay 30 and measure 600, rampup is startTime + 90 s and max is
                // startTime + 690 s.
                var statement =
                    "SELECT startTime As min," +
                    " DATE_ADD(startTime, INTERVAL rampUp  + "+ workload.DurationDelayTime + " SECOND) As rampup," +
                    $" DATE_ADD(startTime, INTERVAL ( rampUp + {workload.DurationDelayTime} + {workload.DurationMeasureTime}) SECOND) As max" +
                    " FROM APIRUN_JMETER_RESULT_SUMMARY " +
                    $"WHERE ExecDate = '{SqlText(execDate)}'";
                _logger.LogInformation("GetStartEndTimeforTestResultAsync statement : {statement}", statement);
                var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    // Every summary row for execDate overwrites the model, so the last row
                    // returned wins; with no rows the model keeps its initial values.
                    foreach (DataRow row in dt.Rows)
                    {
                        model.StartTime = row["min"].ToString();
                        model.RampUpTime = row["rampup"].ToString();
                        model.EndTime = row["max"].ToString();
                    }
                }
                _logger.LogInformation("GetStartEndTimeforTestResultAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetStartEndTimeforTestResultAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return model;

        }

        /// <summary>
        /// Groups a run's non-200 samples by label, response code and message with a count;
        /// PerfTestType.단위부하 runs match TestName exactly, other types match it as a prefix and
        /// require the label to contain testCase.
        /// </summary>
        public async Task<List<JmeterDTO.TestResultErrorList>> GetJMeterErrorListAsync(string testId, string testCase, string testType, string execDate)
        {
            _logger.LogInformation("GetJMeterErrorListAsync : Started");
            var modelList = new List<JmeterDTO.TestResultErrorList>();
            var statement = string.Empty;
            var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
            try
            {
                if (testType == PerfTestType.단위부하.ToString())
                {
                    statement =
                          "SELECT label, responseCode,  responseMessage, count(*) As count" +
                          " FROM apirun_jmeter_result " +
                          " WHERE ExecDate = '" + SqlText(execDate) + "'" +
                          " AND TestType = '" + SqlText(testType) + "'" +
                          " AND TestName = '" + SqlText(testId + "_" + testCase) + "'" +
                          " AND Latency = 0" +
                          " AND responsecode != '200'" +
                          " GROUP BY label, responseCode, responseMessage";
                }
                else
                {
                    statement =
                          "SELECT label, responseCode,  responseMessage, count(*) As count" +
                          " FROM apirun_jmeter_result " +
                          " WHERE ExecDate = '" + SqlText(execDate) + "'" +
                          " AND TestType = '" + SqlText(testType) + "'" +
                          " AND TestName LIKE'" + SqlText(projectName + "_" + testType) + "%'" +
                          " AND label LIKE '%" + SqlText(testCase) + "%'" +
                          " AND Latency = 0" +
                          " AND responsecode != '200'" +
                          " GROUP BY label, responseCode, responseMessage";
                }
                _logger.LogInformation("GetJMeterErrorListAsync statement : {statement}", statement);
                var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestResultErrorList model = new JmeterDTO.TestResultErrorList();
                        model.Application = row["label"].ToString();
                        model.ResponseCode = row["responseCode"].ToString();
                        model.ResponseMessage = row["responseMessage"].ToString();
                        model.Count = row["count"].ToString();
                        modelList.Add(model);
                    }
                }
                _logger.LogInformation("GetJMeterErrorListAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetJMeterErrorListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;

        }

        /// <summary>
        /// Charts one transaction's average response time per minute, selecting by label =
        /// testId_testCase rather than by TestName, and keeps only responseCode 200 samples.
        /// </summary>
        public async Task<List<DashboardDTO.ServiceTestRTProgress>> GetPerfProgressChartAsync(string testId, string testCase, string testType, string execDate)
        {
            var modelList = new List<DashboardDTO.ServiceTestRTProgress>();
            try
            {
                // Grouping is by HH:mm while execDate shows HH:mm:ss, so each row's time is that
                // of one sample within its minute.
                var statement =
                     "SELECT label As event_name," +
                     " ROUND(AVG(elapsed),0) As response_time," +
                     " SUBSTR(timeStamp, 12, 8) As execDate" +
                     " FROM APIRUN_JMETER_RESULT" +
                     " WHERE 1 = 1" +
                     " AND ExecDate = '" + SqlText(execDate) + "'" +
                     " AND TestType = '" + SqlText(testType) + "'" +
                     " AND label = '" + SqlText(testId + "_" + testCase) + "'" +
                     " AND Latency = 0" +
                     " AND responseCode = 200" +
                     " GROUP BY SUBSTR(timeStamp, 12, 5)";
                _logger.LogInformation("GetPerfProgressChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        DashboardDTO.ServiceTestRTProgress model = new DashboardDTO.ServiceTestRTProgress();
                        model.ExecDate = row["execDate"].ToString();
                        model.AvgTime = row["response_time"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfProgressChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;

        }

        /// <summary>
        /// Buckets a run's successful samples by elapsed time into one-second bands and counts
        /// samples per band.
        /// </summary>
        public async Task<List<JmeterDTO.TestRTHistogram>> GetPerfHistogramChartAsync(string testId, string testCase, string testType, string execDate)
        {
            var modelList = new List<JmeterDTO.TestRTHistogram>();
            var statement = string.Empty;
            var testName = string.Empty;
            // A test type outside these four leaves testName empty, so the TestName filter below
            // can only match an empty name.
            if (testType == PerfTestType.단위부하.ToString())
            {
                testName = testId + "_" + testCase;
            }
            else if (testType == PerfTestType.목표부하.ToString())
            {
                testName = _httpContextAccessor.HttpContext.Items["projectName"].ToString() + "_" + testType;
            }
            else if (testType == PerfTestType.과부하.ToString())
            {
                testName = _httpContextAccessor.HttpContext.Items["projectName"].ToString() + "_" + testType;
            }
            else if (testType == PerfTestType.장시간부하.ToString())
            {
                testName = _httpContextAccessor.HttpContext.Items["projectName"].ToString() + "_" + testType;
            }
            try
            {
                if (testType == PerfTestType.단위부하.ToString())
                {
                    // CASE takes the first matching WHEN in listed order and BETWEEN is inclusive,
                    // so elapsed 8000 falls in the 7000–8000 band and 2000 in the 2000–3000 band;
                    // rows are grouped by band and ordered by the band text.
                    statement =
                       "SELECT " +
                       "        rt.label AS event_name, " +
                       "        rt.response_time AS response_time, " +
                       "        COUNT(rt.response_time) AS count " +
                       "    FROM " +
                       "        (SELECT " +
                       "             A.label, " +
                       "                (CASE " +
                       "                    WHEN (elapsed > 8000) THEN '8초이상'" +
                       "                   WHEN (elapsed BETWEEN 7000 AND 8000) THEN '7초구간'" +
                       "                   WHEN (elapsed BETWEEN 6000 AND 7000) THEN '6초구간'" +
                       "                   WHEN (elapsed BETWEEN 5000 AND 6000) THEN '5초구간'" +
                       "                   WHEN (elapsed BETWEEN 4000 AND 5000) THEN '4초구간'" +
                       "                   WHEN (elapsed BETWEEN 3000 AND 4000) THEN '3초구간'" +
                       "                   WHEN (elapsed BETWEEN 2000 AND 3000) THEN '2초구간'" +
                       "                   WHEN (elapsed BETWEEN 1000 AND 2000) THEN '1초구간'" +
                       "                   WHEN (elapsed < 1000) THEN '0초구간'" +
                       "                END) AS response_time" +
                       "        FROM APIRUN_JMETER_RESULT A " +
                       "        WHERE 1 = 1" +
                       $"        AND ExecDate = '{SqlText(execDate)}'" +
                       $"        AND TestType = '{SqlText(testType)}'" +
                       $"        AND TestName = '{SqlText(testName)}'" +
                       "        AND Latency = 0" +
                       "        AND responseCode = 200) rt" +
                       "        GROUP BY rt.response_time" +
                       "        ORDER BY rt.response_time ASC";
                }
                else
                {
                    statement =
                       "SELECT " +
                       "        rt.label AS event_name, " +
                       "        rt.response_time AS response_time, " +
                       "        COUNT(rt.response_time) AS count " +
                       "    FROM " +
                       "        (SELECT " +
                       "             A.label, " +
                       "                (CASE " +
                       "                    WHEN (elapsed > 8000) THEN '8초이상'" +
                       "                   WHEN (elapsed BETWEEN 7000 AND 8000) THEN '7초구간'" +
                       "                   WHEN (elapsed BETWEEN 6000 AND 7000) THEN '6초구간'" +
                       "                   WHEN (elapsed BETWEEN 5000 AND 6000) THEN '5초구간'" +
                       "                   WHEN (elapsed BETWEEN 4000 AND 5000) THEN '4초구간'" +
                       "                   WHEN (elapsed BETWEEN 3000 AND 4000) THEN '3초구간'" +
                       "                   WHEN (elapsed BETWEEN 2000 AND 3000) THEN '2초구간'" +
                       "                   WHEN (elapsed BETWEEN 1000 AND 2000) THEN '1초구간'" +
                       "                   WHEN (elapsed < 1000) THEN '0초구간'" +
                       "                END) AS response_time" +
                       "        FROM APIRUN_JMETER_RESULT A " +
                       "        WHERE 1 = 1" +
                       $"        AND ExecDate = '{SqlText(execDate)}'" +
                       $"        AND TestType = '{SqlText(testType)}'" +
                       "        AND TestName LIKE '" + SqlText(testName) + "%'" +
                       "        AND label LIKE '" + SqlText(testId + "_" + testCase) + "%'" +
                       "        AND Latency = 0" +
                       "        AND responseCode = 200) rt" +
                       "        GROUP BY rt.response_time" +
                       "        ORDER BY rt.response_time ASC";
                }

                _logger.LogInformation("GetPerfHistogramChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestRTHistogram model = new JmeterDTO.TestRTHistogram();
                        model.AvgTime = row["response_time"].ToString();
                        model.GradeCount = row["count"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfHistogramChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Start/Stop 기준 부하엔진 상태 조회
        /// </summary>
        public List<SubTestDTO.LoadGenerator> GetRealTimeAgentList(string connectionString)
        {
            // Reads every APIRUN_AGENT row synchronously and maps it to a load-generator model
            // with all values as strings.
            _logger.LogInformation("GetRealTimeAgentList : Started");
            List<SubTestDTO.LoadGenerator> agentList = new List<SubTestDTO.LoadGenerator>();
            try
            {
                // A dedicated connection built from the passed connection string, disposed when
                // the block ends, instead of the shared _dbContext.
                using (MySqlDbConnectForQuartz _quartz = new MySqlDbConnectForQuartz(connectionString))
                {
                    var statement =
                        "SELECT `HOSTNAME`,`IP_ADDR`,`OS`,`CPU_NUM`,`MEMORY_SIZE`,`STATUS`,`CPU_USAGE`,`MEMORY_USAGE`,`CREATED_DATE`,`UPDATED_DATE`,`PROJECT_NAME`,`TESTER`,`START_TIME`,`END_TIME` FROM APIRUN_AGENT"
                    ;
                    _logger.LogInformation("GetAgentListAsync statement : {statement}", statement);
                    using (var dt = _quartz.DtSync(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                SubTestDTO.LoadGenerator model = new SubTestDTO.LoadGenerator();
                                model.HostName = dr["HOSTNAME"].ToString();
                                model.IpAddr = dr["IP_ADDR"].ToString();
                                model.OS = dr["OS"].ToString();
                                model.CpuNum = dr["CPU_NUM"].ToString();
                                model.MemorySize = dr["MEMORY_SIZE"].ToString();
                                model.CpuUsage = dr["CPU_USAGE"].ToString();
                                model.MemoryUsage = dr["MEMORY_USAGE"].ToString();
                                model.ProjectName = dr["PROJECT_NAME"].ToString();
                                model.Tester = dr["TESTER"].ToString();
                                model.StartTime = dr["START_TIME"].ToString();
                                model.EndTime = dr["END_TIME"].ToString();
                                model.Status = dr["STATUS"].ToString();
                                agentList.Add(model);
                            }
                        }
                    }
                    _logger.LogInformation("GetRealTimeAgentList : Ended");
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetRealTimeAgentList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return agentList;
        }

        /// <summary>
        /// Returns each per-minute sample's elapsed value with its percentile rank within its
        /// label, ordered by elapsed.
        /// </summary>
        public async Task<List<JmeterDTO.TestRTPercentile>> GetPerfPercenttileChartAsync(string testId, string testCase, string testType, string execDate)
        {
            var modelList = new List<JmeterDTO.TestRTPercentile>();
            var statement = string.Empty;
            var testName = string.Empty;
            try
            {
                if (testType == PerfTestType.단위부하.ToString())
                {
                    testName = $"{testId}_{testCase}";
                }
                else if (testType == PerfTestType.목표부하.ToString())
                {
                    testName = $"{_httpContextAccessor.HttpContext.Items["projectName"].ToString()}_{testType}";
                }
                else if (testType == PerfTestType.과부하.ToString())
                {
                    testName = $"{_httpContextAccessor.HttpContext.Items["projectName"].ToString()}_{testType}";
                }
                else if (testType == PerfTestType.장시간부하.ToString())
                {
                    testName = $"{_httpContextAccessor.HttpContext.Items["projectName"].ToString()}_{testType}";
                }
                if (testType == PerfTestType.단위부하.ToString())
                {
                    // The window function runs after GROUP BY, so ranks are over the per-minute
                    // groups: with 5 groups of one label, PERCENT_RANK gives (rank − 1) / (5 − 1)
                    // = 0, 0.25, 0.5, 0.75, 1, i.e. 0 to 100 after × 100.
                    statement =
                          "SELECT label As event_name, R.elapsed AS response_time, R.pctavgtime AS percentile" +
                          " FROM " +
                              "( SELECT" +
                              "  label," +
                              "  A.elapsed," +
                              "  ROUND((PERCENT_RANK() OVER (PARTITION BY A.label" +
                                       " ORDER BY A.elapsed" +
                                      " ) * 100),0) AS pctavgtime" +
                                " FROM APIRUN_JMETER_RESULT A" +
                                " WHERE 1 = 1" +
                                " AND ExecDate = '" + SqlText(execDate) + "'" +
                                " AND TestType = '" + SqlText(testType) + "'" +
                                " AND TestName = '" + SqlText(testName) + "'" +
                                " AND Latency = 0" +
                                " AND responseCode = 200" +
                                " GROUP BY SUBSTR(timeStamp, 12, 5)" +
                            " ) R " +
                            " ORDER BY R.elapsed";
                }
                else
                {
                    statement =
                        "SELECT label As event_name, R.elapsed AS response_time, R.pctavgtime AS percentile" +
                          " FROM " +
                              "( SELECT" +
                              "  label," +
                              "  A.elapsed," +
                              "  ROUND((PERCENT_RANK() OVER (PARTITION BY A.label" +
                                       " ORDER BY A.elapsed" +
                                      " ) * 100),0) AS pctavgtime" +
                                " FROM APIRUN_JMETER_RESULT A" +
                                " WHERE 1 = 1" +
                                " AND ExecDate = '" + SqlText(execDate) + "'" +
                                " AND TestType = '" + SqlText(testType) + "'" +
                                " AND TestName LIKE '" + SqlText(testName) + "%'" +
                                " AND label LIKE '%" + SqlText(testCase) + "%'" +
                                " AND Latency = 0" +
                                " AND responseCode = 200" +
                                " GROUP BY SUBSTR(timeStamp, 12, 5)" +
                            " ) R " +
                            " ORDER BY R.elapsed";
                }
                _logger.LogInformation("GetPerfPercenttileChartAsync statement : {statement}", statement);
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        JmeterDTO.TestRTPercentile model = new JmeterDTO.TestRTPercentile();
                        // int.Parse requires elapsed to come back as whole-number text.
                        model.AvgTime = int.Parse(row["response_time"].ToString());
                        model.Percentile = row["percentile"].ToString();
                        modelList.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetPerfPercenttileChartAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Null becomes an empty string; otherwise MySqlHelper.EscapeString escapes quotes and
        /// backslashes so the value can sit inside a single-quoted SQL literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? string.Empty : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Wraps one value in double quotes for a Windows command line, so the target's argument
        /// splitter reads it back as a single unchanged argument; an empty or null value becomes
        /// "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value)) return "\"\"";
            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes is doubled plus one only when a quote follows it: a\"b
                // becomes "a\\\"b", while a\b stays "a\b".
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: ab\ becomes
            // "ab\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// A value that parses as an invariant-culture double, with sign, decimals or exponent, is
        /// returned verbatim; anything else becomes the SQL literal NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? value : "NULL";
        }
    }
}
