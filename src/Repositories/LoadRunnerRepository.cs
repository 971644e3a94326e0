/*
 * Turns load-test result archives into chart data and database rows. The two file-name methods
 * find a run's folder under the project path by test type and execution date, fall back to
 * attachment records for the archive name, and, when the HTML report is absent, fetch and unzip
 * the archive so the report and its An_Session1.mdb session database exist on disk. The chart and
 * list methods run Access SQL over the OLE DB connection in _mdbContext, open it before querying
 * and close it in a finally block, and map the returned rows into result models. The MySQL side,
 * through _dbContext, updates a sub-test row with measured rates and a pass/fail status,
 * bulk-inserts per-transaction results in batches of 1000, and reads back the start, ramp-up and
 * end times stored for a run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Backend.Helpers;
using Backend.Models;
using Backend.Models.LoadRunnerDTO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using static Backend.Helpers.Util;

namespace Backend.Repositories;

/// <summary>
/// Every method logs a failure with the inner exception's message when there is one, otherwise the
/// message and stack trace. All of them except GetTestResultFileNameFromDbAsync rethrow after
/// logging.
/// </summary>
public class LoadRunnerRepository : ILoadRunnerRepository
{
    private readonly Microsoft.Extensions.Logging.ILogger<LoadRunnerRepository> _logger;
    /// <summary>
    /// Source of attachment records, and of the archive download used when a run's report is not on
    /// disk yet.
    /// </summary>
    private readonly IFileRepository _fileRepository;
    /// <summary>
    /// MySQL connection used by the sub-test update, the result import and the time-range lookup.
    /// </summary>
    private readonly IMySqldbConnect _dbContext;
    /// <summary>
    /// OLE DB connection to the session database; each chart and list method opens it before its
    /// query and closes it in finally, so it is not left open between calls.
    /// </summary>
    private readonly IMdbdbConnect _mdbContext;
    /// <summary>
    /// Supplies the project root folder under which result folders are looked up.
    /// </summary>
    private readonly ISystemRepository _systemRepository; 
    /// <summary>
    /// Supplies the current request, whose Items["projectName"] names the project folder and forms
    /// part of test names. Methods that read it need a request with that item set, because a
    /// missing item makes ToString throw NullReferenceException.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Receives all collaborators by injection and only stores them; nothing is opened or checked
    /// here.
    /// </summary>
    public LoadRunnerRepository(Microsoft.Extensions.Logging.ILogger<LoadRunnerRepository> logger, 
                                IMySqldbConnect dbContext,
                                ISystemRepository systemRepository,
                                IHttpContextAccessor httpContextAccessor,
                                IMdbdbConnect mdbContext,
                                IFileRepository fileRepository)
    {
        _logger = logger;
        _dbContext = dbContext;
        _systemRepository = systemRepository;
        _httpContextAccessor = httpContextAccessor;
        _mdbContext = mdbContext;
        _fileRepository = fileRepository;
    }

    /// <summary>
    /// Sub Test History 업데이트
    /// </summary>
    public async Task<bool> UpdateSubTestInfoWithTestResultHistoryAsync(
        string testId, 
        string testType, 
        string transactionName, 
        string execDate, 
        float actualTps, 
        float actualRt, 
        int executed, 
        int passed, 
        int failed, 
        float executedRate)
    {
        _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync : Started");

        // Both values are derived from testType by Util. The column name acts as a prefix that is
        // joined to "targettps" and "targetrt" below to pick the target columns in APIRUN_TEST.
        var subTestTableName = Backend.Helpers.Util.GetSubTestTableName(testType);
        var subTestColumnName = Backend.Helpers.Util.GetSubTestColumnName(testType);

        // execDate is read as eight characters of month, day, hour and minute. The current year is
        // prepended and "00" seconds appended, giving fourteen digits; for execDate "01021304" the
        // result is the current year followed by "0102130400".
        string fullExecDate = DateTime.Now.ToString("yyyy") + execDate + "00";
        // Slices the fourteen digits into a MySQL datetime literal, so the example becomes
        // "YYYY-01-02 13:04:00" with YYYY the current year. An execDate shorter than eight
        // characters makes Substring throw ArgumentOutOfRangeException here, before the try block,
        // so this method does not log that failure.
        string formattedExecDate = $"{fullExecDate.Substring(0, 4)}-{fullExecDate.Substring(4, 2)}-{fullExecDate.Substring(6, 2)} {fullExecDate.Substring(8, 2)}:{fullExecDate.Substring(10, 2)}:{fullExecDate.Substring(12, 2)}";

        try
        {
            // tpsrate is actual TPS over target TPS times 100, and rtrate is target response time
            // over actual times 100, so a faster run scores higher; actualRt arrives in
            // milliseconds and is divided by 1000 first. Example: actualTps 50 against target 40
            // gives 125, and actualRt 800 against target 1.0 gives 0.8 and 125. executedRate is
            // rounded by F0, so 98.6 is stored as 99. MySQL evaluates single-table UPDATE
            // assignments left to right, so the status CASE sees the new rates and must stay after
            // them.
            var statement =
                "UPDATE " + subTestTableName + " As A" +
                " SET A.transactionname = '" + MySqlHelper.EscapeString(transactionName ?? string.Empty) + "', " +
                " A.execdate = '" + MySqlHelper.EscapeString(formattedExecDate) + "', " +
                " A.actualtps = ROUND(" + actualTps.ToString() + ",2), " +
                " A.tpsrate = ROUND(" + actualTps.ToString() + " / (SELECT " + subTestColumnName + "targettps FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) * 100,0), " +
                " A.actualrt = ROUND(" + (actualRt/1000.00f).ToString() + ",2), " +
                " A.rtrate = ROUND((SELECT " + subTestColumnName + "targetrt FROM APIRUN_TEST B WHERE A.TEST_ID = B.TEST_ID) / " + (actualRt / 1000.00f).ToString() + " * 100,0), " +
                " A.executed = " + executed.ToString() + ", " +
                " A.passed = " + passed.ToString() + ", " +
                " A.failed = " + failed.ToString() + ", " +
                " A.executedrate = " + executedRate.ToString("F0") + ", " +
                " A.status = (CASE WHEN A.tpsrate >= 99 AND A.rtrate >= 95 AND A.executedrate >= 99 THEN '" + Util.TestStatus.성공.ToString() + "' ELSE '" + Util.TestStatus.실패.ToString() + "' END), " +
                " UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                " WHERE A.TEST_ID = '" + MySqlHelper.EscapeString(testId ?? string.Empty) + "'";

                // The full SQL is logged before it runs, so the computed values appear in the log
                // even when the update then fails.
                _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync statement2 : " + statement);

            // A testId that matches no row updates nothing and still reaches the return below. A
            // null testId is escaped as an empty string.
            await _dbContext.NonQueryAsync(statement);

            _logger.LogInformation("UpdateSubTestInfoWithTestResultHistoryAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("UpdateSubTestInfoWithTestResultHistoryAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }

        // Failures are rethrown, so whenever this method returns, it returns true.
        return true;
    }

    /// <summary>
    /// HTML 파일명 가져오기
    /// </summary>
    public async Task<string> GetLoadRunnerHTMLFileNameAsync(string testId, string testCase, string testType, string execDate)
    {
        // htmlFile is returned empty when testId is null or empty, because the whole lookup is
        // skipped.
        string htmlFile = string.Empty;
        string testResult = string.Empty;
        string testResultPath = string.Empty;
        string zipFile = string.Empty;
        string unZipPath = string.Empty;

        try
        {
            if (!string.IsNullOrEmpty(testId))
            {
                // Needs an active request with the projectName item; together with the root folder
                // this name locates the results tree.
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var rootFolder = _systemRepository.GetProjectFolderPath();

                // Each test type has its own results folder under 400_DELIVERY/410_COLLECT-RESULT.
                // A testType matching none of the four leaves testResultPath empty, and
                // Directory.GetDirectories then throws, which is logged and rethrown below.
                if (testType == PerfTestType.단위부하.ToString()) // 단위부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/SINGLE-SCENARIO-TEST");
                }
                else if (testType == PerfTestType.목표부하.ToString()) // 목표부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/COMPOUND-TEST");
                }
                else if (testType == PerfTestType.과부하.ToString()) // 과부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/SCALABILITY-TEST");
                }
                else if (testType == PerfTestType.장시간부하.ToString()) // 장시간부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/ENDURANCE-TEST");
                }

                // Takes the first run folder whose full path contains execDate and expects the
                // archive beside it, named after the folder plus ".zip". The match is a plain
                // substring test on the whole path, so an execDate that also occurs in
                // testResultPath matches the first folder listed.
                var subDirLists = Directory.GetDirectories(testResultPath).ToList();
                if (subDirLists.Count > 0)
                {
                    foreach (var subDir in subDirLists)
                    {
                        if (subDir.Contains(execDate))
                        {
                            zipFile = subDir + ".zip";
                            break;
                        }
                    }
                }

                // When no run folder matches, the archive name comes from the attachment records
                // instead; that name is empty if no attachment matches either.
                if (string.IsNullOrEmpty(zipFile))
                {
                    zipFile = await GetTestResultFileNameFromDbAsync(testId, testType, execDate);
                }

                // On Windows the archive path is used as found, and the report, session database
                // and extraction folder are derived from it by swapping ".zip" for a
                // backslash-separated suffix.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    testResult = zipFile.Replace(".zip", "\\An_Session1\\An_Session1.mdb");
                    htmlFile = zipFile.Replace(".zip", "\\An_Report1.html");
                    unZipPath = zipFile.Replace(".zip", string.Empty);
                }
                else
                {
                    // Elsewhere the name can be a Windows path from the attachment records, so
                    // only the part after the last backslash is kept and re-rooted under
                    // testResultPath. For example D:\runs\RUN_A.zip becomes
                    // testResultPath/RUN_A.zip, and the report path becomes
                    // testResultPath/RUN_A/An_Report1.html.
                    var zipFileArr = zipFile.Split('\\');
                    zipFile = Path.Combine(testResultPath, zipFileArr[zipFileArr.Length - 1]);
                    testResult = zipFile.Replace(".zip", "/An_Session1/An_Session1.mdb");
                    htmlFile = zipFile.Replace(".zip", "/An_Report1.html");
                    unZipPath = zipFile.Replace(".zip", string.Empty);
                }

                // A missing report is taken to mean the archive has not been extracted yet; once
                // it has, later calls skip this whole block.
                if (!File.Exists(htmlFile))
                {
                    _logger.LogError("GetLoadRunnerHTMLFileNameAsync htmlFile : " + htmlFile, htmlFile);

                    if (!Directory.Exists(unZipPath))
                    {
                        Directory.CreateDirectory(unZipPath);
                    }

                    // Attachments for the three shared test types are filed under the fixed ids
                    // "0", "-1" and "-2" instead of the test's own id, while PerfTestType.단위부하
                    // keeps testId. GetTestResultFileNameFromDbAsync applies the same mapping, and
                    // the two must agree for the archive to be found.
                    if (testType == PerfTestType.목표부하.ToString())
                    {
                        testId = "0";
                    }
                    else if (testType == PerfTestType.과부하.ToString())
                    {
                        testId = "-1";
                    }
                    else if (testType == PerfTestType.장시간부하.ToString())
                    {
                        testId = "-2";
                    }

                    var attachmentList = await _fileRepository.GetAttachmentListAsync(testId, "1", "zip");
                    foreach (var attachment in attachmentList)
                    {
                        // Fetches only the first attachment whose file is not on disk yet and
                        // whose name contains execDate, then stops, so at most one archive is
                        // fetched per call. An attachment whose file already exists is passed
                        // over, and any existing copy at zipFile is handled by the check below.
                        if (!File.Exists(attachment.FILE_NAME) && attachment.FILE_NAME.Contains(execDate)) 
                        {
                            await _fileRepository.GetBinaryFileAsync(attachment.Id);
                            break;
                        }
                    }

                    // Extraction happens only if an archive now sits at zipFile. Otherwise the
                    // method still returns the computed report path, which does not exist, so
                    // callers need to check it.
                    if (File.Exists(zipFile))
                    {
                        unZipPath = zipFile.Replace(".zip", "");
                        Util.UnzipDirectory(zipFile, unZipPath);

                        // The archive is deleted after extraction so only the extracted folder
                        // remains; on the next call the report inside it passes the existence
                        // check and this block is skipped.
                        File.Delete(zipFile);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetLoadRunnerHTMLFileNameAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            // Rethrows after logging, so a failure reaches the caller instead of an empty or
            // partial path.
            throw;
        }

        return htmlFile;
    }

    /// <summary>
    /// TestResultfile명 가져오기
    /// </summary>
    public async Task<string> GetLoadRunnerTestResultFileNameAsync(string testId, string testCase, string testType, string execDate)
    {
        // Runs the same lookup and extraction as GetLoadRunnerHTMLFileNameAsync but returns the
        // An_Session1.mdb path. That path stays empty when testId is null or empty.
        string htmlFile = string.Empty;
        string testResult = string.Empty;
        string testResultPath = string.Empty;
        string zipFile = string.Empty;
        string unZipPath = string.Empty;

        try
        {
            if (!string.IsNullOrEmpty(testId))
            {
                var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();
                var rootFolder = _systemRepository.GetProjectFolderPath();

                // One folder per test type; an unrecognised testType leaves the path empty and the
                // directory listing below throws.
                if (testType == PerfTestType.단위부하.ToString()) // 단위부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/SINGLE-SCENARIO-TEST");
                }
                else if (testType == PerfTestType.목표부하.ToString()) // 목표부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/COMPOUND-TEST");
                }
                else if (testType == PerfTestType.과부하.ToString()) // 과부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/SCALABILITY-TEST");
                }
                else if (testType == PerfTestType.장시간부하.ToString()) // 장시간부하
                {
                    testResultPath = Path.GetFullPath(rootFolder + "/" + projectName + "/400_DELIVERY/410_COLLECT-RESULT/ENDURANCE-TEST");
                }

                // The first folder whose path contains execDate names the archive that sits beside
                // it.
                var subDirLists = Directory.GetDirectories(testResultPath).ToList();
                if (subDirLists.Count > 0)
                {
                    foreach (var subDir in subDirLists)
                    {
                        if (subDir.Contains(execDate))
                        {
                            zipFile = subDir + ".zip";
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(zipFile))
                {
                    zipFile = await GetTestResultFileNameFromDbAsync(testId, testType, execDate);
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    testResult = zipFile.Replace(".zip", "\\An_Session1\\An_Session1.mdb");
                    htmlFile = zipFile.Replace(".zip", "\\An_Report1.html");
                    unZipPath = zipFile.Replace(".zip", string.Empty);
                }
                else
                {
                    // Keeps only the file name after the last backslash and re-roots it under
                    // testResultPath, as the HTML method does.
                    var zipFileArr = zipFile.Split('\\');
                    zipFile = Path.Combine(testResultPath, zipFileArr[zipFileArr.Length - 1]);
                    testResult = zipFile.Replace(".zip", "/An_Session1/An_Session1.mdb");
                    htmlFile = zipFile.Replace(".zip", "/An_Report1.html");
                    unZipPath = zipFile.Replace(".zip", string.Empty);
                }

                // Extraction is decided by whether the HTML report exists, not the session
                // database. A folder that already holds the report is left as is, and the .mdb
                // path is returned whether or not that file is present.
                if (!File.Exists(htmlFile))
                {
                    _logger.LogError("GetLoadRunnerTestResultFileNameAsync htmlFile : " + htmlFile, htmlFile);

                    if (!Directory.Exists(unZipPath))
                    {
                        Directory.CreateDirectory(unZipPath);
                    }

                    // Uses the same fixed attachment ids as the other two lookups.
                    if (testType == PerfTestType.목표부하.ToString())
                    {
                        testId = "0";
                    }
                    else if (testType == PerfTestType.과부하.ToString())
                    {
                        testId = "-1";
                    }
                    else if (testType == PerfTestType.장시간부하.ToString())
                    {
                        testId = "-2";
                    }

                    var attachmentList = await _fileRepository.GetAttachmentListAsync(testId, "1", "zip");
                    foreach (var attachment in attachmentList)
                    {
                        if (!File.Exists(attachment.FILE_NAME) && attachment.FILE_NAME.Contains(execDate))
                        {
                            await _fileRepository.GetBinaryFileAsync(attachment.Id);
                            break;
                        }
                    }

                    // After extraction the archive is removed, and the returned path points into
                    // the extracted An_Session1 folder.
                    if (File.Exists(zipFile))
                    {
                        unZipPath = zipFile.Replace(".zip", "");
                        Util.UnzipDirectory(zipFile, unZipPath);

                        File.Delete(zipFile);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetLoadRunnerTestResultFileNameAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }

        return testResult;
    }

    /// <summary>
    /// DB에서 TestResultfile명 가져오기
    /// </summary>
    public async Task<string> GetTestResultFileNameFromDbAsync(string testId, string testType, string execDate)
    {
        _logger.LogInformation("GetTestResultFileNameFromDbAsync : Started");

        var fileName = string.Empty;

        try
        {
            // Shared test types map to the fixed attachment ids "0", "-1" and "-2";
            // PerfTestType.단위부하 and any other type keep the given testId.
            if (testType == PerfTestType.목표부하.ToString())
            {
                testId = "0";
            }
            else if (testType == PerfTestType.과부하.ToString())
            {
                testId = "-1";
            }
            else if (testType == PerfTestType.장시간부하.ToString())
            {
                testId = "-2";
            }
            // Returns the first attachment FILE_NAME that contains execDate, in list order. The
            // stored name is returned as is and may be a full Windows path, which both callers
            // split on backslashes.
            var attachmentlist = await _fileRepository.GetAttachmentListAsync(testId, "1", "zip");
            if (attachmentlist.Count>0)
            {
                foreach (var attachment in attachmentlist)
                {
                    if (attachment.FILE_NAME.Contains(execDate))
                    {
                        fileName = attachment.FILE_NAME;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Unlike the other methods, errors here are logged and swallowed, so to callers a
            // failed lookup looks the same as no match: an empty string.
            _logger.LogError("GetTestResultFileNameFromDbAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));
        }

        _logger.LogInformation("GetTestResultFileName : Ended");

        return fileName;
    }

    /// <summary>
    /// Total TPS 차트 데이터 가져오기
    /// </summary>
    public List<TestResultTotalTps> GetTotalTpsChart(int granularity)
    {
        var retValue = new List<TestResultTotalTps>();

        try
        {
            // Buckets Pass transactions by elapsed time: Int([end time] / granularity) *
            // granularity seconds is added to 1970-1-1 and formatted hh:nn:ss, so each label is
            // the bucket start shown as a clock time. Sum([acount]) in the bucket divided by
            // granularity gives passes per second. Example with granularity 5: end time 73.4 falls
            // in bucket 14, labelled 00:01:10, and 30 passes there give 6.00. Only the time part
            // is formatted, so elapsed times of a day or more wrap.
            var statement = "SELECT     ROUND(Sum([acount]) / " + granularity.ToString() + ",2) AS [SumGAll],    " + granularity.ToString() + " AS [Interval - Acount],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu],    [transaction end status] As [transaction_end_status] FROM    ((event_meter        INNER JOIN event_map            ON ( event_meter.[event id] = event_map.[event id] ))        INNER JOIN transactionendstatus            ON ( event_meter.[status1] = transactionendstatus.[status1] )) WHERE      (( [event type] = 'Transaction' ))        AND (( [transaction end status] = 'Pass' )) GROUP  BY     FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\"),    [transaction end status] ORDER  BY     [transaction end status],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

            _logger.LogInformation("GetTotalTpsChartAsync Total TPS statement : {statement}", statement);

            // This method and each chart method after it close the connection in finally, so it is
            // left closed whether the query succeeds or throws.
            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultTotalTps tt = new TestResultTotalTps();
                    {
                        // A NULL sum arrives as an empty string and makes float.Parse throw, which
                        // is logged and rethrown.
                        tt.TotalTps = float.Parse(reader["SumGAll"].ToString());
                        tt.ExecDate = reader["Granu"].ToString();
                    };
                    retValue.Add(tt);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetTotalTpsChartAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// TPS 차트 데이터 가져오기
    /// </summary>
    public List<TestResultTps> GetTpsChart(string transaction, int granularity)
    {
        var retValue = new List<TestResultTps>();

        try
        {
            // An empty transaction gives an empty list without querying; the finally block still
            // calls CloseConnection on that path.
            if (!string.IsNullOrEmpty(transaction))
            {
                // Uses the same bucketing and per-second rate as GetTotalTpsChart but splits it by
                // event name and drops names ending in :PLAY, :BUFFERING, :DOWNLOAD or :LAG. The
                // single ? placeholder takes the transaction filter.
                var statement = "SELECT     ROUND(Sum([acount]) / " + granularity.ToString() + ",2) AS [SumGAll],    " + granularity.ToString() + " AS [Interval - Acount],    [describe id] AS [Acount - Describe ID],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu],    [event name] AS [event_name],    [transaction end status] As [transaction_end_status] FROM       ((event_meter        INNER JOIN event_map            ON ( event_meter.[event id] = event_map.[event id] ))        INNER JOIN transactionendstatus            ON ( event_meter.[status1] = transactionendstatus.[status1] )) WHERE      (( [event type] = 'Transaction' ))        AND (( [transaction end status] = 'Pass' ))        AND ( NOT ( ( [event name] LIKE '%:PLAY' )            OR ( [event name] LIKE '%:BUFFERING' )            OR ( [event name] LIKE '%:DOWNLOAD' )            OR ( [event name] LIKE '%:LAG' ) ) )       AND [event name] like ? GROUP  BY     [describe id],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\"),    [event name],    [transaction end status] ORDER  BY     [event name],    [transaction end status],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

                _logger.LogInformation("GetTpsChartAsync statement : {statement}", statement);

                _mdbContext.OpenConnection();

                OleDbCommand cmd = new OleDbCommand(statement);
                cmd.Connection = _mdbContext.Connection;
                // OLE DB binds parameters by position, so the name is ignored and this value fills
                // the only ?. Wrapping it in % makes the filter a substring match, so "Login" also
                // matches "Login_Submit".
                cmd.Parameters.AddWithValue("@transaction", "%" + transaction + "%");

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TestResultTps tt = new TestResultTps();
                        {
                            tt.Event_Name = reader["event_name"].ToString();
                            // Rows arrive ordered by event name and then bucket, so each
                            // transaction's series is contiguous in the list.
                            tt.Tps = float.Parse(reader["SumGAll"].ToString());
                            tt.ExecDate = reader["Granu"].ToString();
                        };
                        retValue.Add(tt);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetTpsChartAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// RT 차트 데이터 가져오기
    /// </summary>
    public List<TestResultRt> GetRtChart(string transaction, int granularity)
    {
        var retValue = new List<TestResultRt>();

        try
        {
            if (!string.IsNullOrEmpty(transaction))
            {
                // Response time excludes think time, and each bucket's value is a weighted
                // average, Sum((value - think time) * acount) / Sum(acount). Example: rows of 1.2
                // with acount 3 and 0.8 with acount 1 give (3.6 + 0.8) / 4 = 1.10. Buckets, suffix
                // exclusions and the Pass filter match GetTpsChart.
                var statement = "SELECT     ROUND(Sum((( [value] - [think time] )) * ( [acount] )) / Sum([acount]),2) AS [Response_Time],    ROUND(Min(( [value] - [think time] )),2) AS [Minimum - Response_Time],    ROUND(Max(( [value] - [think time] )),2) AS [Maxsimum - Response_Time],    Sum([acount]) AS [Count of - Response_Time],    ROUND(Sum(( [acount] ) * (( [value] - [think time] )) * (( [value] - [think time] ))),2)  AS [SSqr - Response_Time],    [describe id] AS [Response_Time - Describe ID],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu],    [event name] AS [event_name] FROM       ((event_meter        INNER JOIN event_map            ON ( event_meter.[event id] = event_map.[event id] ))        INNER JOIN transactionendstatus            ON ( event_meter.[status1] = transactionendstatus.[status1] )) WHERE      (( [event type] = 'Transaction' ))        AND (( [transaction end status] = 'Pass' ))        AND ( NOT ( ( [event name] LIKE '%:PLAY' )            OR ( [event name] LIKE '%:BUFFERING' )            OR ( [event name] LIKE '%:DOWNLOAD' )            OR ( [event name] LIKE '%:LAG' ) ) )" +
                    "     AND [event name] like ? GROUP  BY     [describe id],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\"),    [event name] ORDER  BY     [event name],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

                _logger.LogInformation("GetRtChartAsync statement : {statement}", statement);

                _mdbContext.OpenConnection();

                OleDbCommand cmd = new OleDbCommand(statement);
                cmd.Connection = _mdbContext.Connection;
                // Same positional substring filter as in GetTpsChart.
                cmd.Parameters.AddWithValue("@transaction", "%" + transaction + "%");

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TestResultRt tt = new TestResultRt();
                        {
                            tt.Event_Name = reader["event_name"].ToString();
                            tt.ResponseTime = float.Parse(reader["Response_Time"].ToString());
                            tt.ExecDate = reader["Granu"].ToString();
                        };
                        retValue.Add(tt);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetRtChartAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// RT Detail 차트 데이터 가져오기
    /// </summary>
    public List<TestResultRt> GetRtDetailChart(string transaction)
    {
        var retValue = new List<TestResultRt>();

        try
        {
            if (!string.IsNullOrEmpty(transaction))
            {
                // Unlike the bucketed charts, returns one row per transaction event and keeps
                // every end status, not just Pass; the status text becomes ResponseCode. Response
                // time is value minus think time, rounded to two places, and rows are sorted by
                // the formatted end-time label.
                var statement = "SELECT FORMAT(DateAdd(\"s\", [End Time], \"1970-1-1\"), \"HH:MM:SS\") AS [execTime],  ROUND(([value] - [Think Time]),2) AS [response_Time],   [event name] AS [event_name],  [transaction end status] AS [responseCode] FROM       ((event_meter          INNER JOIN event_map ON ( event_meter.[event id] = event_map.[event id] ))            INNER JOIN transactionendstatus ON ( event_meter.[status1] = transactionendstatus.[status1] ))           WHERE      (( [event type] = 'Transaction' ))                AND ( NOT ( ( [event name] LIKE '%:PLAY' )            OR ( [event name] LIKE '%:BUFFERING' )            OR ( [event name] LIKE '%:DOWNLOAD' )            OR ( [event name] LIKE '%:LAG' ) ) )           AND [event name] like ?          ORDER  BY  FORMAT(DateAdd(\"s\", [End Time], \"1970-1-1\"), \"HH:MM:SS\")";

                _logger.LogInformation("GetRtDetailChart statement : {statement}", statement);

                _mdbContext.OpenConnection();

                OleDbCommand cmd = new OleDbCommand(statement);
                cmd.Connection = _mdbContext.Connection;
                // Nothing is aggregated, so a transaction with many events produces a row for each
                // of them.
                cmd.Parameters.AddWithValue("@transaction", "%" + transaction + "%");

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TestResultRt tt = new TestResultRt();
                        {
                            tt.Event_Name = reader["event_name"].ToString();
                            tt.ResponseTime = float.Parse(reader["response_Time"].ToString());
                            tt.ExecDate = reader["execTime"].ToString();
                            tt.ResponseCode = reader["responseCode"].ToString();
                        };
                        retValue.Add(tt);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetRtDetailChart Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        
        return retValue;
    }

    /// <summary>
    /// User!! 차트 데이터 가져오기
    /// </summary>
    public List<TestResultUser> GetUserChart(int granularity)
    {
        var retValue = new List<TestResultUser>();

        try
        {
            // Counts only VuserEvent_Meter rows with InOut Flag 1, a VUser ID of 0 or more and
            // status 2 or 4. RUN_T and QUIT_T are running totals built by joining each end time to
            // every end time at or before it (T2.ETime <= T1.ETime); RUN_T counts status-2 entries
            // and QUIT_T status-4 entries, and RunningVusers is RUN_T's total. The outer query
            // joins these totals back to each matching meter row by end time, so an end time with
            // several entries yields several rows.
            var statement = " SELECT FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 )))) + 0 ), \"1970-1-1\"), \"HH:MM:SS\") AS ElapsedTimeInSeconds,        M.[VUser ID] AS VuserID ,       M.[VUser Status ID] AS StatusID ,  (SELECT S.[Vuser Status Name] AS StatusName FROM VuserStatus AS S  WHERE M.[VUser Status ID] = S.[Vuser Status ID] ) AS STATUS,         RUN_T.SUM_CNT, QUIT_T.SUM_CNT, RUN_T.SUM_CNT AS RunningVusers         FROM VuserEvent_Meter AS M, ( SELECT T1.ETIME, T1.StatusID, SUM(T2.CNT) AS SUM_CNT FROM ( SELECT V1.[End Time] as ETime, V1.[VUser Status ID] AS StatusID, COUNT(*) AS CNT       FROM VuserEvent_Meter V1       WHERE V1.[InOut Flag]=1       AND V1.[VUser ID]>=0       AND V1.[VUser Status ID] In (2,4)         GROUP BY V1.[End Time] , V1.[VUser Status ID]         ) T1, ( SELECT V2.[End Time] as ETime, V2.[VUser Status ID] AS StatusID, SUM(IIF(StatusID=2,1,0)) AS CNT           FROM VuserEvent_Meter V2           WHERE V2.[InOut Flag]=1           AND V2.[VUser ID]>=0           AND V2.[VUser Status ID] In (2,4)         GROUP BY V2.[End Time], V2.[VUser Status ID]         ) T2 WHERE T2.ETime <= T1.ETime GROUP BY T1.ETIME, T1.StatusID                ) RUN_T,( SELECT T1.ETIME, T1.StatusID, SUM(IIF(T1.StatusID=4, T2.CNT,0)) AS SUM_CNT FROM ( SELECT V1.[End Time] as ETime,   V1.[VUser Status ID] AS StatusID,   COUNT(*) AS CNT           FROM VuserEvent_Meter V1           WHERE V1.[InOut Flag]=1           AND V1.[VUser ID]>=0           AND V1.[VUser Status ID] In (2,4)         GROUP BY V1.[End Time] , V1.[VUser Status ID]         ) T1, ( SELECT V2.[End Time] as ETime,   V2.[VUser Status ID] AS StatusID,   SUM(IIF(StatusID=4,1,0)) AS CNT           FROM VuserEvent_Meter V2           WHERE V2.[InOut Flag]=1           AND V2.[VUser ID]>=0           AND V2.[VUser Status ID] In (2,4)         GROUP BY V2.[End Time], V2.[VUser Status ID]         ) T2 WHERE T2.ETime <= T1.ETime GROUP BY T1.ETIME, T1.StatusID                ) QUIT_T WHERE M.[End Time] = RUN_T.ETIME  AND M.[End Time] = QUIT_T.ETIME       AND (((M.[VUser ID])>=0)       AND ((M.[VUser Status ID]) In (2,4))       AND ((M.[InOut Flag])=1))       ORDER BY M.[End Time]";

            _logger.LogInformation("GetUserChartAsync statement : {statement}", statement);

            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultUser tr = new TestResultUser();
                    {
                        // long.Parse needs a whole number; an empty value would throw and be
                        // rethrown.
                        tr.RunningVusers = long.Parse(reader["RunningVusers"].ToString());
                        tr.ExecDate = reader["ElapsedTimeInSeconds"].ToString();
                    };
                    retValue.Add(tr);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetUserChartAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// HPS 차트 데이터 가져오기
    ///  http_2xx Hit/Sec (HPS) per Interval(=Granularity)
    /// </summary>
    public List<TestResultHps> GetHpsChart(int granularity)
    {
        var retValue = new List<TestResultHps>();

        try
        {
            // Hits per second: Sum(value * acount) in the bucket divided by granularity, across
            // all web events except the one the subquery finds by the event name Throughput.
            // Example with granularity 10: 400 hits in a bucket give 40.00. Buckets and labels
            // match GetTotalTpsChart.
            var statement = "SELECT     ROUND(Sum([value] * [acount]) / " + granularity.ToString() + ",2) AS [SumGAll],    " + granularity.ToString() + " AS [Interval - Value],    [describe id] AS [Value - Describe ID],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu],    'Hits' AS EventName FROM       (webevent_meter        INNER JOIN event_map            ON ( webevent_meter.[event id] = event_map.[event id] )) WHERE      ( [webevent_meter].[event id] <> (SELECT [Event ID] FROM Event_map WHERE [Event Name] = 'Throughput') ) GROUP  BY     [describe id],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") ORDER  BY     FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

            _logger.LogInformation("GetHpsChart statement : {statement}", statement);

            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultHps tr = new TestResultHps();
                    {
                        tr.Hps = float.Parse(reader["SumGAll"].ToString());
                        tr.ExecDate = reader["Granu"].ToString();
                    };
                    retValue.Add(tr);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetHpsChart Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// Throughput 차트 데이터 가져오기
    ///  Throughput (Throughput/1024/1024/256) per Interval(=Granularity) 
    /// </summary>
    public List<TestResultHps> GetThroughputChart(int granularity)
    {
        var retValue = new List<TestResultHps>();

        try
        {
            // Selects only the Throughput event, divides each value by 1024 twice, weights it by
            // acount, and divides the bucket sum by the fixed 256 instead of by granularity, so
            // unlike the other rate series its scale does not follow the bucket width. The list
            // reuses TestResultHps, with Hps holding the throughput figure.
            var statement = "SELECT     ROUND(Sum([value] / 1024 / 1024 * [acount]) / 256,2) AS [SumGAll],    " + granularity.ToString() + " AS [Interval - Value/1024/1024],    [describe id] AS [Value/1024/1024 - Describe ID],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu],    'Throughput' AS EventName FROM    (webevent_meter        INNER JOIN event_map            ON ( webevent_meter.[event id] = event_map.[event id] )) WHERE    ( [webevent_meter].[event id] = (SELECT [Event ID] FROM Event_map WHERE [Event Name] = 'Throughput') ) GROUP  BY    [describe id],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") ORDER  BY     FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

            _logger.LogInformation("GetThroughputChart statement : {statement}", statement);

            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultHps tr = new TestResultHps();
                    {
                        tr.Hps = float.Parse(reader["SumGAll"].ToString());
                        tr.ExecDate = reader["Granu"].ToString();
                    };
                    retValue.Add(tr);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetThroughputChart Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// EPS 차트 데이터 가져오기
    ///   Errors/Sec (EPS) per Interval(=Granularity)
    /// </summary>
    public List<TestResultHps> GetEpsChart(int granularity)
    {
        var retValue = new List<TestResultHps>();

        try
        {
            // Errors per second from error_meter: Sum(acount) of Error events in the bucket
            // divided by granularity, after the same event-name suffix exclusions as the
            // transaction charts. Buckets with no errors produce no row, so the series has gaps
            // rather than zeros.
            var statement = "SELECT     ROUND(Sum([acount]) / " + granularity.ToString() + ",2) AS [SumGAll],    " + granularity.ToString() + " AS [Interval - Acount],    FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") AS [Granu] FROM       (error_meter        INNER JOIN event_map            ON ( error_meter.[event id] = event_map.[event id] )) WHERE      (( [event type] = 'Error' ))             AND ( NOT ( ( [event name] LIKE '%:PLAY' )            OR ( [event name] LIKE '%:BUFFERING' )            OR ( [event name] LIKE '%:DOWNLOAD' )            OR ( [event name] LIKE '%:LAG' ) ) ) GROUP  BY     FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\") ORDER  BY     FORMAT(DateAdd(\"s\", (((Int(([end time] - 0 ) / " + granularity.ToString() + ")) * " + granularity.ToString() + " ) + 0 ), \"1970-1-1\"), \"hh:nn:ss\")";

            _logger.LogInformation("GetEpsChart statement : {statement}", statement);

            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultHps tr = new TestResultHps();
                    {
                        // The rate goes into Hps because the list reuses TestResultHps.
                        tr.Hps = float.Parse(reader["SumGAll"].ToString());
                        tr.ExecDate = reader["Granu"].ToString();
                    };
                    retValue.Add(tr);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetEpsChart Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// 에러 정보 리스트 가져오기
    /// </summary>
    public List<TestResultErrorList> GetLoadRunnerErrorListAsync()
    {
        _logger.LogInformation("GetLoadRunnerErrorListAsync : Started");

        var retValue = new List<TestResultErrorList>();

        try
        {
            // Returns one row per event name and error message pair, with the total acount as the
            // count, ordered by event name and then message. There is no time bucketing, so the
            // totals cover the whole session.
            var statement = "SELECT     Sum([acount]) AS cnt,    [event name] AS event_name,    [error message] AS message FROM     ((error_meter        INNER JOIN errormessage            ON ( error_meter.[error id] = errormessage.[error id] ))        INNER JOIN event_map            ON ( error_meter.[event id] = event_map.[event id] )) WHERE      (( [event type] = 'Error' )) GROUP  BY     [event name],    [error message] ORDER  BY     [event name],    [error message]";

            _logger.LogInformation("GetLoadRunnerErrorListAsync Vuser statement : " + statement);

            _mdbContext.OpenConnection();

            OleDbCommand cmd = new OleDbCommand(statement);
            cmd.Connection = _mdbContext.Connection;

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    TestResultErrorList el = new TestResultErrorList();
                    {
                        el.Application = reader["event_name"].ToString(); 
                        el.ResponseCode = reader["event_name"].ToString();
                        el.ResponseMessage = reader["message"].ToString();
                        // Count is kept as the reader's text, so no numeric parsing happens for
                        // it.
                        el.Count = reader["cnt"].ToString();
                    };
                    retValue.Add(el);
                }
            }

            _logger.LogInformation("GetLoadRunnerErrorListAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetLoadRunnerErrorListAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }

        return retValue;
    }

    /// <summary>
    /// 페이지 Breakdown 리스트 가져오기
    /// </summary>
    public List<PageBreakdownList> GetLoadRunnerPageBreakdownAsync(string testName)
    {
        _logger.LogInformation("GetLoadRunnerPageBreakdownAsync : Started");

        var retValue = new List<PageBreakdownList>();

        try
        {
            // Lists component type and name for breakdown entries with status1 equal to 1 from the
            // script whose name contains testName, sorted by weighted average response time,
            // highest first. The Script ID subquery has to yield a single value for the equality
            // test. Quotes in testName are doubled so it stays inside the literal, and a null
            // testName leaves the pattern '%%'.
            var statement = @"SELECT 
                                            Breakdown_map.[Event Type] AS component_Type,
                                            Breakdown_map.[Event Name] AS component_Name
                                            --ROUND(Sum((( [value] - [think time] )) * ( [acount] )) / Sum([acount]),2) AS [response_Time],
                                            --ROUND(AVG([DNS Resolution]),2) AS dns,
                                            --ROUND(AVG([Connection]),2) AS conn,
                                            --ROUND(AVG([Network]),2) AS network,
                                            --ROUND(AVG([Server]),2) AS server,
                                            --ROUND(AVG([First Buffer]),2) AS first_buffer,
                                            --ROUND(AVG([Receive]),2) AS receive,
                                            --ROUND(AVG([Client]),2) AS client,
                                            --ROUND(AVG([Size]),2) AS component_size
                                        FROM Breakdown_meter
                                        INNER JOIN Breakdown_map ON Breakdown_meter.[Event ID] = Breakdown_map.[Event ID]
                                        WHERE status1 = 1
                                        AND Breakdown_meter.[Script ID] = (SELECT [Script ID] FROM Script Where [Script Name] LIKE '%" + testName?.Replace("'", "''") + @"%')
                                        GROUP BY [Event Type], [Event Name]
                                        ORDER BY ROUND(Sum((( [value] - [think time] )) * ( [acount] )) / Sum([acount]),2) DESC";

            _logger.LogInformation("GetLoadRunnerPageBreakdownAsync Vuser statement : " + statement);

            _mdbContext.OpenConnection();

            // GetDataset loads the whole result at once, the first table holds the query rows, and
            // both are disposed when their using blocks end.
            using (DataSet ds = _mdbContext.GetDataset(statement))
            {
                using (DataTable dt = ds.Tables[0])
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            PageBreakdownList el = new PageBreakdownList();
                            {
                                el.ComponentType = dr["component_Type"].ToString();
                                el.ComponentName = dr["component_Name"].ToString();
                                el.ResponseTime = dr["response_Time"].ToString();
                                el.DNS = dr["dns"].ToString();
                                el.Conn = dr["conn"].ToString();
                                el.FirstBuffer = dr["first_buffer"].ToString();
                                el.Receive = dr["receive"].ToString();
                                el.Client = dr["client"].ToString();
                                el.ComponentSize = dr["component_size"].ToString();
                            };
                            retValue.Add(el);
                        }
                    }
                }
            }

            _logger.LogInformation("GetLoadRunnerPageBreakdownAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetLoadRunnerPageBreakdownAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }

        return retValue;
    }

    /// <summary>
    /// HTTP Response Code 차트 데이터 가져오기
    ///  Hit counts by http_response_code (http_2xx,http_3xx,http_4xx,http_5xx)
    /// </summary>
    public List<TestResultHps> GetHttpResponseCodeChart()
    {
        var retValue = new List<TestResultHps>();

        try
        {
            // Totals Sum(value * acount) for each Web event name across the whole session, leaving
            // out the Hits and Throughput events. There is no time bucketing or division by
            // granularity.
            var statement = "SELECT     Sum([value] * [acount]) AS [SumAll],    [event name] AS [event_name] FROM    (webevent_meter        INNER JOIN event_map            ON ( webevent_meter.[event id] = event_map.[event id] )) WHERE      (( [event type] = 'Web' ))        AND ( NOT ( ( [event name] = 'Hits' )            OR ( [event name] = 'Throughput' ) ) ) GROUP  BY     [event name] ORDER  BY     [event name]";

            _logger.LogInformation("GetHttpResponseCodeChart statement : {statement}", statement);

            _mdbContext.OpenConnection();

            using (OleDbCommand cmd = new OleDbCommand(statement))
            {
                cmd.Connection = _mdbContext.Connection;

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TestResultHps tr = new TestResultHps();
                        {
                            tr.Hps = float.Parse(reader["SumAll"].ToString());
                            // ExecDate holds the event name, which serves as the category label
                            // here, and Hps holds the total.
                            tr.ExecDate = reader["event_name"].ToString();
                        }
                        ;
                        retValue.Add(tr);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetHttpResponseCodeChart Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// Transaction 목록 가져오기
    /// </summary>
    public List<string> GetTransactionListByMdb()
    {
        var retValue = new List<string>();

        try
        {
            // Returns every Transaction event name, including those ending in :PLAY and the other
            // suffixes the charts exclude. There is no ORDER BY, so the order is whatever the
            // provider returns.
            var statement = "SELECT [Event Name] AS [Event_Name] FROM EVENT_MAP WHERE [Event Type] = 'Transaction'";

            _logger.LogInformation("GetTransactionListByCsvAsync statement : " + statement);

            _mdbContext.OpenConnection();

            using (OleDbCommand cmd = new OleDbCommand(statement))
            {
                cmd.Connection = _mdbContext.Connection;

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        retValue.Add(reader["Event_Name"].ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetTransactionListByMdb Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }

        return retValue;
    }

    /// <summary>
    /// 서버 목록 가져오기
    /// </summary>
    public List<string> GetServerList()
    {
        var retValue = new List<string>();

        try
        {
            // LIKE without wildcards works as an equality test here, so only a host named exactly
            // localhost is left out.
            var statement = "SELECT [Host Name] AS [Host_Name] FROM Host WHERE [Host Name] not like 'localhost'";

            _logger.LogInformation("RetrieveChart HostName statement : " + statement);

            _mdbContext.OpenConnection();

            using (OleDbCommand cmd = new OleDbCommand(statement))
            {
                cmd.Connection = _mdbContext.Connection;

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        retValue.Add(reader["Host_Name"].ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("RetrieveEventName Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }
        finally
        {
            _mdbContext.CloseConnection();
        }
        

        return retValue;
    }

    /// <summary>
    /// MDB 데이터 DB에 Import
    /// </summary>
    /// <param name="resultList">MDB 결과 목록 (리스트)</param>
    /// <param name="testType">TestType (목표부하, 단위부하)</param>
    public async Task<bool> ImportDBAsync(List<TestResultMdb> resultList, string testId, string testCase, string testType, string fileName, string startTime, string rampUp, string duration)
    {
        _logger.LogInformation("importMDB : Started");

        // FILE_NAME is stored only for a path with single backslashes; a path with a doubled
        // backslash, or with none, such as a forward-slash path, is stored as an empty string.
        string formattedTestResult = string.Empty;
        if (fileName.Contains("\\") && !fileName.Contains("\\\\"))
        {
            formattedTestResult = fileName;
        }

        try
        {
            StringBuilder sbStatement = new StringBuilder();
            int seq = 1;

            var projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

            // PerfTestType.단위부하 rows are named testId_testCase; other types share one name per
            // project and type, projectName_testType.
            string testName = testType == PerfTestType.단위부하.ToString() ? testId + "_" + testCase : projectName + "_" + testType;

            // execDate is the last eight characters of the folder that contains the file's
            // directory. For ...\RUN_A12345678\An_Session1\An_Session1.mdb, DirectoryName ends in
            // An_Session1, the segment before it is RUN_A12345678, and execDate is 12345678.
            // DirectoryName must split on backslashes into at least two parts and that segment
            // must be eight characters or longer, or the indexing or Substring throws.
            FileInfo fileInfo = new FileInfo(fileName);
            var execDateArr = fileInfo.DirectoryName.Split('\\');
            var execDate = execDateArr[execDateArr.Length - 2].Substring(execDateArr[execDateArr.Length - 2].Length - 8, 8);

            // resultList.Count / 1000 is already integer division, so quotient is the number of
            // full batches of 1000, and the loop runs quotient + 1 times to cover a final partial
            // batch. 2500 rows give batches 0-999, 1000-1999 and 2000-2499. With exactly 2000
            // rows, or none, the last pass has no rows and is skipped by the check below, so an
            // empty list inserts nothing and still returns true.
            var quotient = Math.Truncate(Convert.ToDouble(resultList.Count / 1000));
            for (int i = 0; i <= quotient; i++)
            {
                sbStatement.Clear();

                // INSERT IGNORE makes MySQL skip rows that would duplicate a unique key, if the
                // table defines one, instead of failing the whole statement.
                sbStatement.Append("INSERT IGNORE INTO APIRUN_LOADRUN_RESULT(FILE_NAME, TRANSACTION_NAME, DATE, starttime, endtime, mininum, average, maximum, stddev, passcount, failcount, errorrate, tps, objectcount, TestName, ExecDate, TestType, RampUp, Duration)");          

                sbStatement.Append(" VALUES ");

                // The last pass ends at Count; every earlier pass ends at the next multiple of
                // 1000.
                int maxCount = i == quotient ? resultList.Count : 1000 * (i + 1);
                if (maxCount <= 1000 * i)
                {
                    continue;
                }

                for (int j = 1000 * i; j < maxCount; j++)
                {
                    // Per-row placeholders carry the absolute row index j, so their names stay
                    // unique within one command. Values shared by every row, such as @fileName and
                    // @testName, use a single parameter repeated in each tuple. Each tuple ends
                    // with a comma, which TrimEnd removes before execution.
                    sbStatement.Append(" (@fileName"
                        + ", @transactionName" + j
                        + ", @date" + j
                        + ", @startTime"
                        + ", @endTime"
                        + ", @mininum" + j
                        + ", @average" + j
                        + ", @maximum" + j
                        + ", @stddev" + j
                        + ", @passCount" + j
                        + ", @failCount" + j
                        + ", @errorRate" + j
                        + ", @tps" + j
                        + ", @objectCount" + j
                        + ", @testName"
                        + ", @execDate"
                        + ", @testType, @rampUp, @duration)," );

                        seq = j;

                }
                // Each batch opens the connection, runs one multi-row INSERT and closes it. No
                // transaction spans the batches, so rows from earlier batches remain if a later
                // batch fails.
                await _dbContext.OpenConnection();
                using (MySqlCommand command = _dbContext.Connection.CreateCommand())
                {
                    command.CommandText = sbStatement.ToString().TrimEnd(',');
                    command.Parameters.AddWithValue("@fileName", formattedTestResult);
                    command.Parameters.AddWithValue("@startTime", startTime ?? string.Empty);
                    // endtime is the time of the import, taken again for each batch, so batches of
                    // one import can carry slightly different end times.
                    command.Parameters.AddWithValue("@endTime", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                    command.Parameters.AddWithValue("@testName", testName);
                    command.Parameters.AddWithValue("@execDate", execDate);
                    command.Parameters.AddWithValue("@testType", testType ?? string.Empty);
                    command.Parameters.AddWithValue("@rampUp", rampUp);
                    command.Parameters.AddWithValue("@duration", duration);

                    for (int j = 1000 * i; j < maxCount; j++)
                    {
                        // Each value is passed as interpolated text, leaving MySQL to convert it
                        // to the column type; a null property becomes an empty string.
                        command.Parameters.AddWithValue("@transactionName" + j, $"{resultList[j].Transactionname}");
                        command.Parameters.AddWithValue("@date" + j, $"{resultList[j].Date}");
                        command.Parameters.AddWithValue("@mininum" + j, $"{resultList[j].Mininum}");
                        command.Parameters.AddWithValue("@average" + j, $"{resultList[j].Average}");
                        command.Parameters.AddWithValue("@maximum" + j, $"{resultList[j].Maxinum}");
                        command.Parameters.AddWithValue("@stddev" + j, $"{resultList[j].Stdev}");
                        command.Parameters.AddWithValue("@passCount" + j, $"{resultList[j].PassCount}");
                        command.Parameters.AddWithValue("@failCount" + j, $"{resultList[j].FailCount}");
                        command.Parameters.AddWithValue("@errorRate" + j, $"{resultList[j].ErrorPercentage}");
                        command.Parameters.AddWithValue("@tps" + j, $"{resultList[j].Tps}");
                        command.Parameters.AddWithValue("@objectCount" + j, $"{resultList[j].ObjectCount}");
                    }

                    await command.ExecuteNonQueryAsync();
                }

                await _dbContext.CloseConnection();
            }
            _logger.LogInformation("importMDB : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("importMDB Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }

        return true;
    }

    /// <summary>
    /// 생성일에 대한  시나리오  수행시간 Range 구하기
    /// </summary>
    public async Task<TestExecutionTime> GetStartEndTimeforTestResultAsync (string execDate)
    {
        _logger.LogInformation("GetStartEndTimeforTestResultAsync : Started");

        var model = new TestExecutionTime();

        try
        {
            // rampup is starttime plus rampUp seconds, computed by MySQL's DATE_ADD. Every row
            // imported for the execDate is read, and a null execDate is escaped as an empty
            // string.
            var statement = @"SELECT starttime As min, DATE_ADD(starttime, INTERVAL rampUp SECOND) As rampup, endtime As max FROM APIRUN_LOADRUN_RESULT WHERE ExecDate = '" + MySqlHelper.EscapeString(execDate ?? string.Empty) + "'";

            _logger.LogInformation("GetStartEndTimeforTestResult statement : {statement}", statement);

            var dt = await _dbContext.Dt(statement);

            if (dt.Rows.Count > 0)
            {
                // Each row overwrites the model, so the last row returned wins, and with no ORDER
                // BY that is whichever row the server sends last. With no rows the model keeps its
                // defaults.
                foreach (DataRow row in dt.Rows)
                {
                    model.StartTime = row["min"].ToString();
                    model.RampUpTime = row["rampup"].ToString();
                    model.EndTime = row["max"].ToString();
                };
            }

            _logger.LogInformation("GetStartEndTimeforTestResultAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetStartEndTimeforTestResultAsync Error : "
                + (ex.InnerException == null ? ex.Message + "\r\n" + ex.StackTrace : ex.InnerException.Message));

            throw;
        }

        return model;
    }

}
