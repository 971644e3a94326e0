/*
 * Gathers one round of usage metrics for a monitored host and stores them in the MySQL database
 * reached through connectionString. hostType chooses the source: an SshHandler session for Linux,
 * WindowsAgent calls for Windows, and only a direct database connection for the two RDS types. On
 * Linux and Windows, each entry of the semicolon-separated serviceList can fill a per-service
 * status string and append encoded JSON session data to a shared StringBuilder; on Linux, k8s and
 * docker entries also write their own tables. Each of the four paths then inserts an
 * APIRUN_HOST_USAGE row and inserts or updates APIRUN_HOST_USAGE_DETAIL in one transaction.
 */
using MySql.Data.MySqlClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Newtonsoft.Json;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Adapter overload: it reorders the arguments into the full overload's parameter order and
        /// passes null for datafileDir, recoveryDir, diskCount, byPassYn and timeZoneYn. Calling it
        /// behaves exactly like calling the full overload with those five set to null.
        /// </summary>
        public Task<bool> SaveHostUsageAsync(string connectionString, string webRootPath, string startDate, string endDate, string hostType, string ipAddr, string port, string alias, string userName, string password, string dbUserName, string dbPassword, string dbName, string keyFile, string servicePort, string serviceList)
            => SaveHostUsageAsync(hostType, alias, ipAddr, port, serviceList, servicePort, userName, password, keyFile, dbUserName, dbPassword, dbName, connectionString, null, null, null, null, startDate, endDate, null);

        /// <summary>
        /// Dispatches on the exact, case-sensitive hostType string. A value that matches none of
        /// the four branches skips straight to the return. "N/A" marks an absent keyFile,
        /// serviceList, dbUserName or dbPassword. startDate and endDate are read only on the mysql
        /// paths, where they bound the statement-digest query.
        /// </summary>
        public async Task<bool> SaveHostUsageAsync(string hostType, string alias, string ipAddr, string port, string serviceList, string servicePort, string userName, string password, string keyFile, string dbUserName, string dbPassword, string dbName, string connectionString, string datafileDir, string recoveryDir, string diskCount, string byPassYn, string startDate, string endDate, string timeZoneYn)
        {
            bool result = true;

            _logger.Debug("SaveHostUsageAsync : Started");

            // This try wraps every path. The inner transaction blocks log, roll back and rethrow
            // into it, and its catch logs once more without rethrowing, so no exception leaves the
            // method.
            try
            {
                // Linux path. Every host and service reading is taken over one SSH session. The
                // session stays open through the service loop and the first network read, and is
                // closed before the final database write.
                if (hostType == "Linux")
                {
                    using (SshHandler ssh = new SshHandler())
                    {
                        // A keyFile of "N/A" means password login: an empty key path is passed to
                        // Connect, and any other value is passed through as the key file. If
                        // Connect throws, the outer catch logs the error and nothing is written
                        // for this host.
                        if (keyFile == "N/A")
                        {
                            ssh.Connect(ipAddr, port, userName, password, string.Empty);
                            _logger.Debug($"SaveHostUsageAsync Connect : {ipAddr} {userName}");
                        }
                        else
                        {
                            ssh.Connect(ipAddr, port, userName, password, keyFile);
                            _logger.Debug($"SaveHostUsageAsync Connect : {ipAddr} {userName} {keyFile}");
                        }

                        // The host-level readings are taken before any service is examined and are
                        // stored as returned, without parsing here. cpuUtil, loadAvg and memUtil
                        // become columns of the usage row. cpuDetail goes to the detail row.
                        var cpuUtil = ssh.GetCpuUtilization();
                        var loadAvg = ssh.GetLoadAverage();

                        var cpuDetail = ssh.GetCpuDetail();
                        var memUtil = ssh.GetMemoryUtilization();

                        // GetDiskUtilization takes the device name read just before it, so these
                        // two calls must stay in this order. diskUtil goes to the usage row and
                        // diskFreeSize to the detail row.
                        var diskDevName = ssh.GetDiskDeviceName();
                        var diskUtil = ssh.GetDiskUtilization(diskDevName);
                        var diskFreeSize = ssh.GetDiskUsage();

                        // Each status stays an empty string unless its service is listed and
                        // parsed. Empty strings rather than NULL are bound for the remaining
                        // services, so the equality tests in the usage insert's NOT EXISTS guard
                        // can still match them.
                        string apacheStatus = string.Empty;
                        string nginxStatus = string.Empty;
                        string mySqlStatus = string.Empty;
                        string pgSqlStatus = string.Empty;
                        string tiberoStatus = string.Empty;
                        string oracleStatus = string.Empty;

                        // sb gathers one encoded JSON line for each database service collected
                        // (mysql, postgresql, tibero, oracle). Its whole text becomes
                        // ACTIVE_SESSION_DETAIL in the detail row, and it stays empty when no
                        // database service is collected.
                        StringBuilder sb = new StringBuilder();
                        // Entries are matched exactly and case-sensitively after a split on ';'
                        // with no trimming. So "apache;nginx" runs both branches, while "apache;
                        // nginx" skips nginx because of the leading space. Unknown or empty
                        // entries are ignored. The database branches also need dbUserName and
                        // dbPassword to differ from "N/A"; otherwise the entry matches no branch
                        // and is ignored.
                        if (serviceList != "N/A")
                        {
                            var arrList = serviceList.Split(';');
                            for (var i = 0; i < arrList.Length; i++)
                            {
                                var svcName = arrList[i];

                                if (svcName == "apache")
                                {
                                    List<string> apacheBytesPerSec = new List<string>(),
                                        apacheReqPerSec = new List<string>(),
                                        apacheTotalWorkers = new List<string>(),
                                        apacheBusyWorkers = new List<string>(),
                                        apacheIdleWorkers = new List<string>(),
                                        apacheConnTotal = new List<string>();

                                    /* Apache Status 얻기 */
                                    var serverStatusResult = ssh.GetApacheStatus(servicePort);
                                    // This break leaves the whole service loop, not just the
                                    // apache branch, so services listed after apache are skipped.
                                    // Collection still goes on to the network sampling and the
                                    // database write, with apacheStatus left empty.
                                    if (!serverStatusResult.Contains("ReqPerSec"))
                                    {
                                        _logger.Error("Apache 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    // Only lines containing ':' are parsed, and each takes the
                                    // text after its first colon. ReqPerSec is tested first, so a
                                    // line matching it is never counted under another key. Worker
                                    // counts are summed over all matching lines. The other keys
                                    // keep every value, but only the first value of each is used
                                    // below.
                                    var linesList = serverStatusResult.Split('\n').ToList();
                                    if (linesList.Count > 0)
                                    {
                                        var busyWork = 0;
                                        var idleWork = 0;
                                        foreach (var line in linesList)
                                        {
                                            if (!line.Contains(":"))
                                            {
                                                continue;
                                            }

                                            if (line.Contains("ReqPerSec"))
                                            {
                                                apacheReqPerSec.Add(line.Split(':')[1].Trim());
                                            }
                                            else if (line.Contains("IdleWorkers"))
                                            {
                                                // int.Parse throws on a non-integer worker value.
                                                // The exception reaches the outer catch and ends the
                                                // run before any database write.
                                                idleWork += int.Parse(line.Split(':')[1].Trim());
                                            }
                                            else if (line.Contains("BusyWorkers"))
                                            {
                                                busyWork += int.Parse(line.Split(':')[1].Trim());
                                            }
                                            else if (line.Contains("BytesPerSec"))
                                            {
                                                apacheBytesPerSec.Add(line.Split(':')[1].Trim());
                                            }
                                            else if (line.Contains("ConnsTotal"))
                                            {
                                                apacheConnTotal.Add(line.Split(':')[1].Trim());
                                            }
                                        }

                                        // The worker totals are added once, after the loop.
                                        // Example: "BusyWorkers: 3" and "IdleWorkers: 7" give busy
                                        // "3", idle "7" and total "10".
                                        apacheIdleWorkers.Add(idleWork.ToString());
                                        apacheBusyWorkers.Add(busyWork.ToString());
                                        apacheTotalWorkers.Add((idleWork + busyWork).ToString());
                                    }

                                    // The field order is ReqPerSec; ConnsTotal; total workers;
                                    // busy; idle; BytesPerSec. Each [0] throws if its key never
                                    // appeared, which aborts the whole run through the outer
                                    // catch. Example: values 1.5, 12, 10, 3, 7 and 2048 give
                                    // "1.5;12;10;3;7;2048".
                                    var apacheStatusStr = new StringBuilder();
                                    apacheStatusStr.Append(apacheReqPerSec[0]);
                                    apacheStatusStr.Append(";");
                                    apacheStatusStr.Append(apacheConnTotal[0]);
                                    apacheStatusStr.Append(";");
                                    apacheStatusStr.Append(apacheTotalWorkers[0]);
                                    apacheStatusStr.Append(";");
                                    apacheStatusStr.Append(apacheBusyWorkers[0]);
                                    apacheStatusStr.Append(";");
                                    apacheStatusStr.Append(apacheIdleWorkers[0]);
                                    apacheStatusStr.Append(";");
                                    apacheStatusStr.Append(apacheBytesPerSec[0]);

                                    // TrimEnd removes only ';' characters at the very end. Nothing
                                    // is appended after BytesPerSec, so it changes the result only
                                    // when that value itself ends in ';'.
                                    apacheStatus = apacheStatusStr.ToString().TrimEnd(';');
                                }
                                else if (svcName == "nginx")
                                {
                                    // The prev and cur values hold the three counters read from
                                    // the line two below "Active connections". The lists collect
                                    // one entry per match, but only the first entry of each list
                                    // is written out.
                                    float prevHandled = 0, curHandled = 0;
                                    int prevActive = 0, prevAccept = 0, curActive = 0, curAccept = 0;
                                    List<string> nginxResult = new List<string>(),
                                    reqPerSec = new List<string>(),
                                    nginxAccept = new List<string>(),
                                    nginxRequests = new List<string>(),
                                    nginxHandled = new List<string>(),
                                    nginxReading = new List<string>(),
                                    nginxWriting = new List<string>(),
                                    nginxWaiting = new List<string>();

                                    /* active connection 읽어오기 */
                                    var serverStatusResult = ssh.GetNginxStatus(servicePort);
                                    // As with apache, break leaves the service loop, so later
                                    // services are skipped. The network sample and the database
                                    // write still run, with nginxStatus left empty.
                                    if (!serverStatusResult.Contains("Active connections"))
                                    {
                                        _logger.Error("Nginx 서버 현황 정보가 없습니다.");
                                        break;
                                    }

                                    var linesList = serverStatusResult.Split('\n').ToList();
                                    // An index loop is used because the counter line is read at
                                    // idx + 2. If "Active connection" sits on one of the last two
                                    // lines, that access throws and the outer catch ends the run.
                                    for (var idx = 0; idx < linesList.Count; idx++)
                                    {
                                        if (!linesList[idx].Contains(":"))
                                        {
                                            continue;
                                        }

                                        if (linesList[idx].Contains("Active connection"))
                                        {
                                            // reqPerSec takes the trimmed text after the colon on
                                            // the Active connections line. The counter line is
                                            // split on single spaces and must begin with one
                                            // space. Example: " 10 10 20 " splits to "", "10",
                                            // "10", "20", "", giving curAccept 10, curActive 10
                                            // and curHandled 20.
                                            reqPerSec.Add(linesList[idx].Split(':')[1].Trim());
                                            curAccept = int.Parse(linesList[idx + 2].Split(' ')[1].Trim());
                                            curActive = int.Parse(linesList[idx + 2].Split(' ')[2].Trim());
                                            curHandled = int.Parse(linesList[idx + 2].Split(' ')[3].Trim());

                                            // On the first match, prev is set equal to cur before
                                            // the differences are taken. Every delta is therefore
                                            // 0 and the rate is "0.00". Only a later match in the
                                            // same text yields non-zero deltas against the match
                                            // before it. The rate is the handled delta divided by
                                            // 15, with two decimals.
                                            if (nginxAccept.Count == 0)
                                            {
                                                prevAccept = curAccept;
                                                prevActive = curActive;
                                                prevHandled = curHandled;

                                                nginxAccept.Add((curAccept - prevAccept).ToString());
                                                nginxRequests.Add((curActive - prevActive).ToString());
                                                nginxHandled.Add((curHandled - prevHandled).ToString());
                                                nginxResult.Add(((curHandled - prevHandled) / 15f).ToString("F2"));
                                            }
                                            else
                                            {
                                                nginxAccept.Add((curAccept - prevAccept).ToString());
                                                nginxRequests.Add((curActive - prevActive).ToString());
                                                nginxHandled.Add((curHandled - prevHandled).ToString());
                                                nginxResult.Add(((curHandled - prevHandled) / 15f).ToString("F2"));

                                                prevAccept = curAccept;
                                                prevActive = curActive;
                                                prevHandled = curHandled;
                                            }
                                        }
                                        else if (linesList[idx].Contains("Reading"))
                                        {
                                            // For a line such as "Reading: 0 Writing: 1 Waiting:
                                            // 1", Split(':') gives "Reading", " 0 Writing", " 1
                                            // Waiting" and " 1". Splitting pieces 1 to 3 on spaces
                                            // and taking index 1 yields "0", "1" and "1". A line
                                            // with fewer than three colons throws.
                                            nginxReading.Add(linesList[idx].Split(':')[1].Split(' ')[1].Trim());
                                            nginxWriting.Add(linesList[idx].Split(':')[2].Split(' ')[1].Trim());
                                            nginxWaiting.Add(linesList[idx].Split(':')[3].Split(' ')[1].Trim());
                                        }
                                    }

                                    // The field order is rate; active-connections text; accept
                                    // delta; second-counter delta; handled delta; reading;
                                    // writing; waiting. A missing Reading line makes
                                    // nginxReading[0] throw. The ';' appended last is removed by
                                    // TrimEnd.
                                    var nginxStatusStr = new StringBuilder();
                                    nginxStatusStr.Append(nginxResult[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(reqPerSec[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxAccept[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxRequests[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxHandled[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxReading[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxWriting[0]);
                                    nginxStatusStr.Append(";");
                                    nginxStatusStr.Append(nginxWaiting[0]);
                                    nginxStatusStr.Append(";");

                                    nginxStatus = nginxStatusStr.ToString().TrimEnd(';');
                                }
                                else if (svcName == "mysql" && dbUserName != "N/A" && dbPassword != "N/A")
                                {
                                    // Two global-status samples are taken on separate connections.
                                    // The prev values come from the first sample and the cur
                                    // values from the second. Rates are the counter differences
                                    // divided by the UpTime difference.
                                    float mPrevQuery = 0, mCurQuery = 0;
                                    int mPrevUpTime = 0, mCurUpTime = 0, mUpTime = 0;
                                    float mInnoPrevReadReq = 0, mInnoCurReadReq = 0, mPrevDiskRead = 0, mCurDiskRead = 0;
                                    int mCurMaxConnections = 0, mCurThreadConnected = 0, mPrevLockHold = 0, mCurLockHold = 0;
                                    string mQueryPerSec = string.Empty, mSession = string.Empty, mUpTimeLock = string.Empty, mCacheHit = string.Empty, mySqlConnectionString;

                                    // The connection goes to ipAddr with port 3306 fixed in the
                                    // string. The port argument, used for SSH above, is not
                                    // applied here.
                                    mySqlConnectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";

                                    using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                                    {
                                        /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                                        var dbVersion = await dbConnector.GetMySqlVersionAsync();

                                        /* MySql Status 이력 가져오기 */
                                        var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                                        // First sample. ThreadsConnected and MaxConnections are
                                        // also read here, but the second sample overwrites them
                                        // before use. Each Parse throws on a non-numeric field,
                                        // which ends the run through the outer catch.
                                        mPrevQuery = float.Parse(lMetric.Question);
                                        mPrevLockHold = int.Parse(lMetric.LockHolderCount);
                                        mPrevUpTime = int.Parse(lMetric.UpTime);

                                        mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                                        mCurMaxConnections = int.Parse(lMetric.MaxConnections);

                                        mInnoPrevReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                                        mPrevDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);
                                    }

                                    // The pause blocks the thread for about one millisecond. The
                                    // two UpTime readings can therefore be equal, and the guard
                                    // below then divides by 1.
                                    Thread.Sleep(1);

                                    // The second sample uses a fresh connector. lAgent labels this
                                    // service's JSON tuple, for example "[mysql STATISTICS]".
                                    using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                                    {
                                        var lAgent = $"[{svcName} STATISTICS]";

                                        /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                                        var dbVersion = await dbConnector.GetMySqlVersionAsync();

                                        /* MySql Status 변화량 구하기. */
                                        var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                                        mCurQuery = float.Parse(lMetric.Question);
                                        mCurLockHold = int.Parse(lMetric.LockHolderCount);
                                        mCurUpTime = int.Parse(lMetric.UpTime);
                                        mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                                        mCurMaxConnections = int.Parse(lMetric.MaxConnections);
                                        mInnoCurReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                                        mCurDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);

                                        // A zero UpTime difference is replaced by 1, which avoids
                                        // division by zero. Example: Question 1000 then 1010, with
                                        // UpTime 500 both times, gives mUpTime 1 and mQueryPerSec
                                        // "10.00". With UpTime 500 then 502, it gives "5.00".
                                        mUpTime = mCurUpTime - mPrevUpTime == 0 ? 1 : mCurUpTime - mPrevUpTime;

                                        mQueryPerSec = ((mCurQuery - mPrevQuery) / mUpTime).ToString("F2");
                                        mSession = mCurThreadConnected.ToString();
                                        // mUpTimeLock is the plain change in LockHolderCount
                                        // between the two samples, not divided by time, and it can
                                        // be negative.
                                        mUpTimeLock = (mCurLockHold - mPrevLockHold).ToString();

                                        // The hit ratio guards its divisor in the same way.
                                        // Example: read requests 2000 then 2100 and disk reads 50
                                        // then 55 give 100 - 100 * 5 / 100 = 95, written as "95".
                                        // With no new requests and no new disk reads, the result
                                        // is 100.
                                        var mCheckZero = mInnoCurReadReq - mInnoPrevReadReq == 0 ? 1 : mInnoCurReadReq - mInnoPrevReadReq;
                                        mCacheHit = (100 - 100 * (mCurDiskRead - mPrevDiskRead) / mCheckZero).ToString("F0");

                                        // The status layout is queries per second; threads
                                        // connected; max connections; lock-holder change; cache
                                        // hit; read-request delta per UpTime unit; disk-read delta
                                        // per UpTime unit. The last two use F0, so fractions are
                                        // rounded to whole numbers.
                                        StringBuilder sbMySqlReportData = new StringBuilder();
                                        sbMySqlReportData.Append(mQueryPerSec);
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(mSession);
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(mCurMaxConnections);
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(mUpTimeLock);
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(mCacheHit);
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(((mInnoCurReadReq - mInnoPrevReadReq) / mUpTime).ToString("F0"));
                                        sbMySqlReportData.Append(";");
                                        sbMySqlReportData.Append(((mCurDiskRead - mPrevDiskRead) / mUpTime).ToString("F0"));
                                        sbMySqlReportData.Append(";");

                                        mySqlStatus = sbMySqlReportData.ToString().TrimEnd(';');

                                        /* MySql SHOW FULL PROCESSLIST 조회하기 */
                                        var processInfo = await dbConnector.GetMySqlProcessListAsync(dbVersion);

                                        /* MySql SELECT TIMEDIFF(now(), utc_timestamp) system 조회하기 */
                                        var timeDiffInfo = await dbConnector.GetMySqlTimeZoneListAsync();

                                        /* MySql 성능 분석를 위한 EVENT_STATEMENTS_SUMMARY_BY_DIGEST 테이블 조회, EVENT_STATEMENTS_HISTORY 느린쿼리 조회 */
                                        string eTimeSystem = timeDiffInfo[0].System;
                                        // startDate and endDate are parsed with Convert.ToDateTime
                                        // under the current culture. They are converted to UTC as
                                        // if they were local times, because ToUniversalTime treats
                                        // an Unspecified kind as local. A parse failure throws and
                                        // aborts the run.
                                        var startStatementTime = Convert.ToDateTime(startDate).ToUniversalTime();
                                        var endStatementTime = Convert.ToDateTime(endDate).ToUniversalTime();

                                        // The UTC window is moved by a fixed offset picked from
                                        // the server's zone abbreviation in timeDiffInfo[0]. An
                                        // empty list throws. Example: a window starting 03:00 UTC
                                        // becomes 12:00 for KST, and 22:00 of the previous day for
                                        // EST. Any abbreviation not listed leaves the window in
                                        // UTC.
                                        switch (eTimeSystem)
                                        {
                                            case ("CAT"):
                                                startStatementTime = startStatementTime.AddHours(2);
                                                endStatementTime = endStatementTime.AddHours(2);
                                                break;
                                            case ("EDT"):
                                                startStatementTime = startStatementTime.AddHours(-4);
                                                endStatementTime = endStatementTime.AddHours(-4);
                                                break;
                                            case ("EST"):
                                                startStatementTime = startStatementTime.AddHours(-5);
                                                endStatementTime = endStatementTime.AddHours(-5);
                                                break;
                                            case ("PST"):
                                                startStatementTime = startStatementTime.AddHours(-8);
                                                endStatementTime = endStatementTime.AddHours(-8);
                                                break;
                                            case ("KST"):
                                                startStatementTime = startStatementTime.AddHours(9);
                                                endStatementTime = endStatementTime.AddHours(9);
                                                break;
                                        }

                                        // The shifted bounds are passed as yyyy-MM-dd HH:mm:ss
                                        // text to the digest query. The history query takes no
                                        // window.
                                        var eventStatementSummaryByDigestList = await dbConnector.GetEventStatementSummaryByDigestAsync(dbVersion, $"{startStatementTime:yyyy-MM-dd HH:mm:ss}", $"{endStatementTime:yyyy-MM-dd HH:mm:ss}");
                                        var eventStatementsHistoryList = await dbConnector.GetEventStatementsHistoryAsync();

                                        // The four parts are serialized together. Json.NET writes
                                        // a Tuple as an object with keys Item1 to Item4, holding
                                        // the label, process list, digest summary and statement
                                        // history. The encoded text is appended to sb as one line.
                                        var SaveData = new Tuple<string, List<MySqlProcessList>, List<EventStatementSummaryByDigest>, List<EventStatementsHistory>>(lAgent, processInfo, eventStatementSummaryByDigestList, eventStatementsHistoryList);
                                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                    }
                                }
                                else if (svcName == "postgresql" && dbUserName != "N/A" && dbPassword != "N/A")
                                {
                                    // The PostgreSQL connector takes ipAddr, port, dbUserName,
                                    // dbPassword and dbName straight from the arguments. Disposal
                                    // at the end of the block releases it.
                                    using (var dbConnector = new PgSqlDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                                    {
                                        var lAgent = $"[{svcName} STATISTICS]";

                                        // Task.Run(...).Result blocks until the metric query
                                        // finishes. A failure surfaces as an AggregateException,
                                        // and the outer catch then logs the message of its inner
                                        // exception.
                                        var lMetric = Task.Run(() => dbConnector.GetPgSqlMetricAsync()).Result;

                                        StringBuilder sbPgSqlReportData = new StringBuilder();
                                        // The order is connections; max connections; cache hit
                                        // ratio; index hit ratio; throughput; deadlock creation
                                        // rate; session logical reads; IOPS. Each value is
                                        // formatted by its own ToString, and the trailing ';' is
                                        // then trimmed.
                                        sbPgSqlReportData.Append(lMetric.Connections);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.MaxConnections);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.CacheHitRatio);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.IndexHitRatio);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.Throughput);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.DeadLockCreationRate);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.SessionLogicalRead);
                                        sbPgSqlReportData.Append(";");
                                        sbPgSqlReportData.Append(lMetric.Iops);
                                        sbPgSqlReportData.Append(";");

                                        pgSqlStatus = sbPgSqlReportData.ToString().TrimEnd(';');

                                        // The activity list and the statement list are fetched one
                                        // after the other, each blocking. They are stored with the
                                        // label as Item1 to Item3 of one JSON line.
                                        var psActivity = Task.Run(() => dbConnector.GetPgSqlStatActivityListAsync()).Result;
                                        var pssStatement = Task.Run(() => dbConnector.GetPgSqlStatStatementListAsync()).Result;
                                        var SaveData = new Tuple<string, List<PgSqlStatActivity>, List<PgSqlStatStatement>>(lAgent, psActivity, pssStatement);
                                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                    }

                                }
                                else if (svcName == "tibero" && dbUserName != "N/A" && dbPassword != "N/A")
                                {
                                    // The Tibero branch awaits its calls directly. Its status
                                    // order is connections; max connections; throughput; lock
                                    // holders; cache hit ratio; SQL library cache; dictionary
                                    // cache; shared cache free space.
                                    using (var dbConnector = new TiberoDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                                    {
                                        var lAgent = $"[{svcName} STATISTICS]";
                                        var ldbMetric = await dbConnector.GetTiberoMetricAsync();

                                        var lDbMetric = ldbMetric;
                                        StringBuilder sbTiberoReportData = new StringBuilder();
                                        sbTiberoReportData.Append(lDbMetric.Connections);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.MaxConnections);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.Throughput);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.LockHolderCount);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.CacheHitRatio);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.SQLLibraryCache);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.DictionaryCache);
                                        sbTiberoReportData.Append(";");
                                        sbTiberoReportData.Append(lDbMetric.SharedCacheFreeSpace);
                                        sbTiberoReportData.Append(";");

                                        tiberoStatus = sbTiberoReportData.ToString().TrimEnd(';');

                                        // The active sessions and their history are fetched in
                                        // turn and stored with the label as Item1 to Item3 of one
                                        // encoded JSON line in sb.
                                        var tsList = await dbConnector.GetTiberoActiveSessionListAsync();
                                        var tsHistoryList = await dbConnector.GetTiberoActiveSessionHistoryAsync();

                                        var SaveData = new Tuple<string, List<TiberoActiveSession>, List<TiberoActiveSessionHistory>>(lAgent, tsList, tsHistoryList);
                                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                    }
                                }
                                else if (svcName == "oracle" && dbUserName != "N/A" && dbPassword != "N/A")
                                {
                                    // Oracle collection exists only in the Linux path. Its status
                                    // has nine fields: session logical reads, IOPS and bytes per
                                    // second follow the dictionary cache, after the same first
                                    // five fields as Tibero.
                                    using (var dbConnector = new OracleDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                                    {
                                        var lAgent = $"[{svcName} STATISTICS]";
                                        var lMetric = await dbConnector.GetOracleMetricAsync();

                                        var lDbMetric = lMetric;
                                        StringBuilder sbOracleReportData = new StringBuilder();
                                        sbOracleReportData.Append(lDbMetric.Connections);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.MaxConnections);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.Throughput);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.LockHolderCount);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.CacheHitRatio);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.DictionaryCache);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.SessionLogicalRead);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.Iops);
                                        sbOracleReportData.Append(";");
                                        sbOracleReportData.Append(lDbMetric.BytesPerSecond);
                                        sbOracleReportData.Append(";");

                                        oracleStatus = sbOracleReportData.ToString().TrimEnd(';');

                                        var tsList = await dbConnector.GetOracleActiveSessionListAsync();
                                        // No history list is fetched for Oracle. Item3 of the
                                        // tuple is null and is serialized as null.
                                        var SaveData = new Tuple<string, List<OracleActiveSession>, List<OracleActiveSessionHistory>>(lAgent, tsList, null);
                                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                    }
                                }
                                else if (svcName == "k8s")
                                {
                                    // All Kubernetes readings come over the same SSH session.
                                    // GetK8sNodeInfo needs the spec from GetK8sNodeSpecInfo, and
                                    // GetK8sTopPodInfo needs podInfo, so these calls must keep
                                    // their order.
                                    var nodeSpec = ssh.GetK8sNodeSpecInfo();
                                    var nodeInfo = ssh.GetK8sNodeInfo(nodeSpec);
                                    var podInfo = ssh.GetK8sPodInfo();
                                    var deployInfo = ssh.GetK8sDeploymentInfo();
                                    var nodeTop = ssh.GetK8sTopNodeInfo();
                                    var podTop = ssh.GetK8sTopPodInfo(podInfo);

                                    // The k8s rows go to the monitoring database in their own
                                    // transaction, committed before the host usage row is written.
                                    // A failure rolls back every k8s row of this run and is
                                    // rethrown. The outer catch then ends the run, so no usage row
                                    // is written.
                                    using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                                    {
                                        await dbConnector.OpenConnection();

                                        // One command is reused for every statement and bound to
                                        // the transaction below. Parameters.Clear before each
                                        // statement keeps earlier values from carrying into the
                                        // next one.
                                        using var command = dbConnector.Connection.CreateCommand();
                                        using (var transaction = await dbConnector.Connection.BeginTransactionAsync())
                                        {
                                            try
                                            {
                                                command.Connection = dbConnector.Connection;
                                                command.Transaction = transaction;

                                                if (nodeInfo.Count > 0)
                                                {
                                                    // Nodes are inserted or updated by NAME. A SELECT
                                                    // sets isDuplicated when any row already has this
                                                    // name, and then either an UPDATE of all rows with
                                                    // that name or an INSERT follows. isDuplicated is
                                                    // reset for each node, so one match does not carry
                                                    // over to the next.
                                                    bool isDuplicated = false;

                                                    foreach (var item in nodeInfo)
                                                    {
                                                        isDuplicated = false;
                                                        command.Parameters.Clear();
                                                        command.CommandText = "SELECT K8S_NODE_ID FROM APIRUN_K8S_NODE " + " WHERE NAME = @name";
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");

                                                        using (var reader = await command.ExecuteReaderAsync())
                                                        {
                                                            while (await reader.ReadAsync())
                                                            {
                                                                isDuplicated = true;
                                                            }

                                                            // The reader is closed before the command is reused,
                                                            // because the connection can hold only one open
                                                            // reader at a time.
                                                            await reader.CloseAsync();
                                                        }

                                                        command.Parameters.Clear();
                                                        if (isDuplicated)
                                                        {
                                                            // UPDATED_DATE and CREATED_DATE take the application
                                                            // server's local date without a time part, written
                                                            // into the SQL text. All other values are parameters
                                                            // added after this if/else.
                                                            command.CommandText = "UPDATE APIRUN_K8S_NODE SET" +
                                                                " NAME = @name" +
                                                                ", ROLE = @role" +
                                                                ", STATUS = @status" +
                                                                ", OS_VERSION = @osVersion" +
                                                                ", CPU_CAPACITY = @cpuCapacity" +
                                                                ", MEMORY_CAPACITY = @memoryCapacity" +
                                                                $", UPDATED_DATE = '{DateTime.Now:yyyy-MM-dd}'" +
                                                                " WHERE NAME = @name";
                                                        }
                                                        else
                                                        {
                                                            command.CommandText = "INSERT INTO APIRUN_K8S_NODE" +
                                                                "(NAME, ROLE, STATUS, OS_VERSION, CPU_CAPACITY," +
                                                                "MEMORY_CAPACITY, CREATED_DATE) VALUES(" +
                                                                " @name" +
                                                                ",@role" +
                                                                ",@status" +
                                                                ",@osVersion" +
                                                                ",@cpuCapacity" +
                                                                ",@memoryCapacity" +
                                                                $",'{DateTime.Now:yyyy-MM-dd}')";
                                                        }
                                                        // One parameter set serves both the UPDATE and the
                                                        // INSERT, since both use the same six names.
                                                        // item.Roles is stored in ROLE.
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        command.Parameters.AddWithValue("@role", item.Roles);
                                                        command.Parameters.AddWithValue("@status", item.Status);
                                                        command.Parameters.AddWithValue("@osVersion", item.OSVersion);
                                                        command.Parameters.AddWithValue("@cpuCapacity", item.CpuCapacity);
                                                        command.Parameters.AddWithValue("@memoryCapacity", item.MemoryCapacity);
                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                        await command.ExecuteNonQueryAsync();
                                                    }
                                                }

                                                // Pods follow the same insert-or-update-by-NAME
                                                // pattern, with namespace, node, image, status, and
                                                // CPU and memory requests and limits. The name alone
                                                // decides the match, so two pods with the same name
                                                // in different namespaces map to the same row.
                                                if (podInfo.Count > 0)
                                                {
                                                    bool isDuplicated = false;

                                                    foreach (var item in podInfo)
                                                    {
                                                        isDuplicated = false;
                                                        command.Parameters.Clear();
                                                        command.CommandText = "SELECT K8S_POD_ID FROM APIRUN_K8S_POD " + " WHERE NAME = @name";
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");

                                                        using (var reader = await command.ExecuteReaderAsync())
                                                        {
                                                            while (await reader.ReadAsync())
                                                            {
                                                                isDuplicated = true;
                                                            }

                                                            await reader.CloseAsync();
                                                        }

                                                        command.Parameters.Clear();
                                                        if (isDuplicated)
                                                        {
                                                            command.CommandText = "UPDATE APIRUN_K8S_POD SET" +
                                                                " NAMESPACE = @nameSpace" +
                                                                ", NODE = @node" +
                                                                ", NAME = @name" +
                                                                ", IMAGE = @image" +
                                                                ", STATUS = @status" +
                                                                ", CPU_REQUEST = @cpuRequest" +
                                                                ", CPU_LIMIT = @cpuLimit" +
                                                                ", MEMORY_REQUEST = @memoryRequest" +
                                                                ", MEMORY_LIMIT = @memoryLimit" +
                                                                $", UPDATED_DATE = '{DateTime.Now:yyyy-MM-dd}' WHERE NAME = @name";
                                                        }
                                                        else
                                                        {
                                                            command.CommandText = "INSERT INTO APIRUN_K8S_POD" +
                                                                "(NAMESPACE, NODE, NAME, IMAGE, STATUS, CPU_REQUEST, CPU_LIMIT," +
                                                                "MEMORY_REQUEST, MEMORY_LIMIT, CREATED_DATE) VALUES(" +
                                                                " @nameSpace" +
                                                                ",@node" +
                                                                ",@name" +
                                                                ",@image" +
                                                                ",@status" +
                                                                ",@cpuRequest" +
                                                                ",@cpuLimit" +
                                                                ",@memoryRequest" +
                                                                ",@memoryLimit" +
                                                                $",'{DateTime.Now:yyyy-MM-dd}')";
                                                        }
                                                        command.Parameters.AddWithValue("@nameSpace", item.NameSpace);
                                                        command.Parameters.AddWithValue("@node", item.Node);
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        command.Parameters.AddWithValue("@image", item.Image);
                                                        command.Parameters.AddWithValue("@status", item.Status);
                                                        command.Parameters.AddWithValue("@cpuRequest", item.CpuRequest);
                                                        command.Parameters.AddWithValue("@cpuLimit", item.CpuLimit);
                                                        command.Parameters.AddWithValue("@memoryRequest", item.MemoryRequest);
                                                        command.Parameters.AddWithValue("@memoryLimit", item.MemoryLimit);
                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                        await command.ExecuteNonQueryAsync();
                                                    }
                                                }

                                                // Node top readings are always inserted, one row per
                                                // node per run, with no duplicate check. EXEC_DATE
                                                // and CREATED_DATE both get the local timestamp to
                                                // the second.
                                                if (nodeTop.Count > 0)
                                                {
                                                    foreach (var item in nodeTop)
                                                    {
                                                        command.Parameters.Clear();
                                                        command.CommandText = "INSERT INTO APIRUN_K8S_TOP_NODE(" +
                                                            " NAME,CPU_CORE,CPU_USAGE,MEMORY_BYTES,MEMORY_USAGE,EXEC_DATE,CREATED_DATE" +
                                                            ") VALUES(" +
                                                            "@name" +
                                                            ",@cpuCore" +
                                                            ",@cpuUsage" +
                                                            ",@memoryBytes" +
                                                            ",@memoryUsage" +
                                                            $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                                            $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}')";
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        command.Parameters.AddWithValue("@cpuCore", item.CpuCore);
                                                        command.Parameters.AddWithValue("@cpuUsage", item.CpuUsage);
                                                        command.Parameters.AddWithValue("@memoryBytes", item.MemoryBytes);
                                                        command.Parameters.AddWithValue("@memoryUsage", item.MemoryUsage);

                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                        await command.ExecuteNonQueryAsync();
                                                    }
                                                }

                                                // Pod top readings are appended as new rows on each
                                                // run, in the same way as node top readings.
                                                if (podTop.Count > 0)
                                                {
                                                    foreach (var item in podTop)
                                                    {
                                                        command.Parameters.Clear();
                                                        command.CommandText = "INSERT INTO APIRUN_K8S_TOP_POD(" +
                                                            " NAMESPACE, NODE, NAME,CPU_USAGE,MEMORY_USAGE,EXEC_DATE,CREATED_DATE" +
                                                            ") VALUES(" +
                                                            "@nameSpace" +
                                                            ",@node" +
                                                            ",@name" +
                                                            ",@cpuUsage" +
                                                            ",@memoryUsage" +
                                                            $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                                            $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}')";
                                                        command.Parameters.AddWithValue("@nameSpace", item.NameSpace);
                                                        command.Parameters.AddWithValue("@node", item.Node);
                                                        command.Parameters.AddWithValue("@name", item.Name);
                                                        command.Parameters.AddWithValue("@cpuUsage", item.CpuUsage);
                                                        command.Parameters.AddWithValue("@memoryUsage", item.MemoryUsage);

                                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                        await command.ExecuteNonQueryAsync();
                                                    }
                                                }
                                                // Empty lists skip their blocks, so a run with
                                                // nothing to write still commits an empty
                                                // transaction.
                                                _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                await transaction.CommitAsync();
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger.Error($"SaveHostUsage Error : {ex.Message}");
                                                await transaction.RollbackAsync();
                                                throw;
                                            }
                                            finally
                                            {
                                                // finally closes the connection after either commit
                                                // or rollback. The enclosing using then disposes the
                                                // connector.
                                                await dbConnector.CloseConnection();
                                            }
                                        }

                                    }
                                }
                                else if (svcName == "docker")
                                {
                                    // Docker stats are read over SSH first. The monitoring
                                    // connection is opened only when at least one container was
                                    // returned.
                                    var containerUsage = ssh.GetDockerStatsNoStream();
                                    using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                                    {
                                        if (containerUsage.Count > 0)
                                        {
                                            await dbConnector.OpenConnection();
                                            try
                                            {
                                                // Docker rows are written without a transaction.
                                                // Rows inserted before a failure stay in the table,
                                                // while the exception still reaches the outer catch
                                                // and ends the run.
                                                using var command = dbConnector.Connection.CreateCommand();
                                                foreach (var item in containerUsage)
                                                {
                                                    command.Parameters.Clear();
                                                    // INSERT ... SELECT ... FROM DUAL WHERE NOT EXISTS
                                                    // adds a row only if no row already has the same
                                                    // host, container, name, limits, usage and
                                                    // EXEC_DATE. EXEC_DATE is the current second, so
                                                    // this suppresses only an identical reading taken
                                                    // within the same second.
                                                    command.CommandText = "INSERT INTO APIRUN_DOCKER_CONTAINER(" +
                                                        " HOSTNAME, CONTAINER_ID, NAME,CPU_LIMIT,CPU_USAGE,MEMORY_LIMIT,MEMORY_USAGE,EXEC_DATE,CREATED_DATE" +
                                                        ") SELECT " +
                                                        "@hostName" +
                                                        ",@containerId" +
                                                        ",@name" +
                                                        ",@cpuLimit" +
                                                        ",@cpuUsage" +
                                                        ",@memoryLimit" +
                                                        ",@memoryUsage" +
                                                        $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                                        $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                                        " FROM DUAL WHERE NOT EXISTS (" +
                                                        " SELECT HOSTNAME,  CONTAINER_ID, NAME, CPU_LIMIT, CPU_USAGE, MEMORY_LIMIT, MEMORY_USAGE, EXEC_DATE, CREATED_DATE" +
                                                        " FROM APIRUN_DOCKER_CONTAINER " +
                                                        " WHERE HOSTNAME = @hostName AND CONTAINER_ID = @containerId AND NAME = @name" +
                                                        " AND CPU_LIMIT = @cpuLimit AND CPU_USAGE = @cpuUsage " +
                                                        " AND MEMORY_LIMIT = @memoryLimit AND MEMORY_USAGE = @memoryUsage" +
                                                        $" AND EXEC_DATE = '{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                                        " )";
                                                    command.Parameters.AddWithValue("@hostName", item.HostName);
                                                    command.Parameters.AddWithValue("@containerId", item.ContainerId);
                                                    command.Parameters.AddWithValue("@name", item.Name);
                                                    command.Parameters.AddWithValue("@cpuLimit", item.CpuLimit);
                                                    command.Parameters.AddWithValue("@cpuUsage", item.CpuUsage);
                                                    command.Parameters.AddWithValue("@memoryLimit", item.MemoryLimit);
                                                    command.Parameters.AddWithValue("@memoryUsage", item.MemoryUsage);

                                                    _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                                    await command.ExecuteNonQueryAsync();
                                                }
                                            }
                                            finally
                                            {
                                                await dbConnector.CloseConnection();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                            // Network usage is sampled after the service loop, including when a
                            // service branch left the loop early. networkUtil is expected to hold
                            // two lines of "received;sent" counters.
                            var networkDeviceName = ssh.GetNetworkDeviceName();
                            _logger.Debug($"SaveHostUsageAsync networkDeviceName : {networkDeviceName}");

                            var networkUtil = ssh.GetNetworkUtilization(networkDeviceName);
                            _logger.Debug($"SaveHostUsageAsync networkUtil : {networkUtil}");

                            var networkList = networkUtil.Split('\n').ToList();
                            // The SSH session is closed here because everything after this point
                            // parses text already read or writes to the monitoring database. The
                            // using block disposes it afterwards.
                            ssh.Close();

                            // networkList[1] throws if the text has no second line, and
                            // firstData[1] throws if a line has no ';'. Either case aborts the run
                            // before the database write.
                            var firstData = networkList[0].Split(';');
                            var firstReceivedBytes = firstData[0];
                            var firstSendBytes = firstData[1];
                            _logger.Debug($"SaveHostUsageAsync first revByte : {firstReceivedBytes} first sendByte : {firstSendBytes}");

                            var secondData = networkList[1].Split(';');
                            var secondReceivedBytes = secondData[0];
                            var secondSendBytes = secondData[1];
                            _logger.Debug($"SaveHostUsageAsync second revByte : {secondReceivedBytes} second sendByte : {secondSendBytes}");

                            // Each figure is the second counter minus the first, not divided by
                            // any interval. Example: "1000;500" followed by "3000;900" gives
                            // networkUsage "2000;400". float.Parse uses the current culture.
                            var receivedBytesPerMiliSec = float.Parse(secondReceivedBytes) - float.Parse(firstReceivedBytes);
                            var sendBytesPerMiliSec = float.Parse(secondSendBytes) - float.Parse(firstSendBytes);

                            var networkUsage = receivedBytesPerMiliSec.ToString("F0") + ";" + sendBytesPerMiliSec.ToString("F0");
                            _logger.Debug($"SaveHostUsageAsync networkUsage : {networkUsage}");

                            // The usage row and the detail row share one transaction, so both are
                            // stored or neither is.
                            using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                            {
                                await dbConnector.OpenConnection();

                                using var command = dbConnector.Connection.CreateCommand();
                                using (var transaction = await dbConnector.Connection.BeginTransactionAsync())
                                {
                                    try
                                    {
                                        command.Connection = dbConnector.Connection;
                                        command.Transaction = transaction;

                                        command.Parameters.Clear();
                                        // The HOST_ID subquery matches both IP_ADDR and ALIAS and
                                        // must return at most one row, or MySQL rejects the
                                        // statement. The NOT EXISTS guard skips the insert when a
                                        // row with the same values and the same EXEC_DATE second
                                        // already exists; its WHERE clause also compares
                                        // ORACLE_STATUS.
                                        command.CommandText = "INSERT INTO " +
                                            "APIRUN_HOST_USAGE(" +
                                            "HOST_ID, CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, ORACLE_STATUS, EXEC_DATE" +
                                            ") SELECT " +
                                            "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr AND ALIAS = @alias)" +
                                            ",@cpuUtil" +
                                            ",@loadAvg" +
                                            ",@memUtil" +
                                            ",@diskUtil" +
                                            ",@networkUsage" +
                                            ",@apacheStatus" +
                                            ",@nginxStatus" +
                                            ",@mySqlStatus" +
                                            ",@pgSqlStatus" +
                                            ",@tiberoStatus" +
                                            ",@oracleStatus" +
                                            $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                            " FROM DUAL WHERE NOT EXISTS (" +
                                            " SELECT HOST_ID,  CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                            " FROM APIRUN_HOST_USAGE " +
                                            " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr AND ALIAS = @alias) AND CPU_USAGE = @cpuUtil AND LOAD_AVERAGE = @loadAvg" +
                                            " AND MEMORY_USAGE = @memUtil AND DISK_USAGE = @diskUtil AND NETWORK_USAGE = @networkUsage" +
                                            " AND APACHE_STATUS = @apacheStatus AND NGINX_STATUS = @nginxStatus AND MYSQL_STATUS = @mySqlStatus" +
                                            " AND PGSQL_STATUS = @pgSqlStatus AND TIBERO_STATUS = @tiberoStatus AND ORACLE_STATUS = @oracleStatus" +
                                            $" AND EXEC_DATE = '{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                            " )";
                                        // Every status is bound as a parameter, empty ones
                                        // included. A service that was not listed, or that broke
                                        // out of the loop, therefore stores an empty string.
                                        command.Parameters.AddWithValue("@ipAddr", ipAddr);
                                        command.Parameters.AddWithValue("@alias", alias);
                                        command.Parameters.AddWithValue("@cpuUtil", cpuUtil);
                                        command.Parameters.AddWithValue("@loadAvg", loadAvg);
                                        command.Parameters.AddWithValue("@memUtil", memUtil);
                                        command.Parameters.AddWithValue("@diskUtil", diskUtil);
                                        command.Parameters.AddWithValue("@networkUsage", networkUsage);
                                        command.Parameters.AddWithValue("@apacheStatus", apacheStatus);
                                        command.Parameters.AddWithValue("@nginxStatus", nginxStatus);
                                        command.Parameters.AddWithValue("@mySqlStatus", mySqlStatus);
                                        command.Parameters.AddWithValue("@pgSqlStatus", pgSqlStatus);
                                        command.Parameters.AddWithValue("@tiberoStatus", tiberoStatus);
                                        command.Parameters.AddWithValue("@oracleStatus", oracleStatus);

                                        _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                        await command.ExecuteNonQueryAsync();

                                        // The detail table holds one row per host, and this lookup
                                        // decides between UPDATE and INSERT. Unlike the usage
                                        // insert, the HOST_ID subquery here matches on IP_ADDR
                                        // alone.
                                        var isDuplicated = false; // 동일한 호스트인지 검증
                                        command.Parameters.Clear();
                                        command.CommandText = "SELECT HOST_ID FROM APIRUN_HOST_USAGE_DETAIL " +
                                            " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                        // Parameters are not cleared after this lookup. @ipAddr
                                        // stays bound for the UPDATE or INSERT below, which adds
                                        // only the three detail values.
                                        command.Parameters.AddWithValue("@ipAddr", ipAddr);

                                        using (var reader = await command.ExecuteReaderAsync())
                                        {
                                            while (await reader.ReadAsync())
                                            {
                                                isDuplicated = true;
                                            }

                                            await reader.CloseAsync();
                                        }

                                        if (isDuplicated)
                                        {
                                            command.CommandText = "UPDATE APIRUN_HOST_USAGE_DETAIL SET " +
                                                "CPU_DETAIL = @cpuDetail, DISK_FREE = @diskFree, ACTIVE_SESSION_DETAIL = @activeSessionDetail" +
                                                " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                        }
                                        else
                                        {
                                            command.CommandText = "INSERT INTO APIRUN_HOST_USAGE_DETAIL(" +
                                                "HOST_ID, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL" +
                                                ") VALUES( " +
                                                "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                                ",@cpuDetail,@diskFree,@activeSessionDetail)";
                                        }
                                        command.Parameters.AddWithValue("@cpuDetail", cpuDetail);
                                        command.Parameters.AddWithValue("@diskFree", diskFreeSize);
                                        // sb holds one line for each database service that
                                        // produced session data. An empty builder writes an empty
                                        // string, and on update this replaces any earlier session
                                        // detail.
                                        command.Parameters.AddWithValue("@activeSessionDetail", sb.ToString());

                                        _logger.Debug($"SaveHostUsage Statement : {command.CommandText}");

                                        /* 등록, 수정 시 일련의 과정 처리 Start ~ End */
                                        await command.ExecuteNonQueryAsync();
                                        // Committing only after the detail statement makes the
                                        // usage insert and the detail change visible together.
                                        await transaction.CommitAsync();
                                        /* End */
                                    }
                                    catch (Exception ex)
                                    {
                                        // The error is logged, the transaction rolled back and the
                                        // exception rethrown. The outer catch logs it again and
                                        // ends the run.
                                        _logger.Error($"SaveHostUsage Error:{ex.Message}");
                                        await transaction.RollbackAsync();
                                        throw;
                                    }
                                    finally
                                    {
                                        // This runs after commit and after rollback alike.
                                        await dbConnector.CloseConnection();
                                    }
                                }
                            }
                    }
                }
                else if (hostType == "Windows")
                {
                    // Windows readings come from WindowsAgent calls keyed only by ipAddr; port,
                    // userName, password and keyFile are not used on this path. Each
                    // Task.Run(...).Result blocks until the agent replies.
                    var windowsAgent = new WindowsAgent();
                    // The first CPU call is a reachability check: a null or empty reply throws
                    // BizException, which the outer catch logs, ending the run. CPU utilization is
                    // then requested again for the stored value.
                    var agentResponse = Task.Run(() => windowsAgent.GetCpuUtilizationAsync(ipAddr)).Result;
                    if (string.IsNullOrEmpty(agentResponse))
                        throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");

                    var cpuUtil = Task.Run(() => windowsAgent.GetCpuUtilizationAsync(ipAddr)).Result;
                    var loadAvg = Task.Run(() => windowsAgent.GetLoadAverageAsync(ipAddr)).Result;
                    var cpuDetail = Task.Run(() => windowsAgent.GetCpuDetailAsync(ipAddr)).Result;
                    var memUtil = Task.Run(() => windowsAgent.GetMemoryUtilizationAsync(ipAddr)).Result;
                    var diskDevName = Task.Run(() => windowsAgent.GetDiskDeviceNameAsync(ipAddr)).Result;
                    var diskUtil = Task.Run(() => windowsAgent.GetDiskUtilizationAsync(ipAddr)).Result;
                    var diskFreeSize = Task.Run(() => windowsAgent.GetDiskUsageAsync(ipAddr)).Result;

                    // There is no oracle status here. The loop below has no oracle, k8s or docker
                    // branch, so those entries are ignored on Windows.
                    string apacheStatus = string.Empty;
                    string nginxStatus = string.Empty;
                    string mySqlStatus = string.Empty;
                    string pgSqlStatus = string.Empty;
                    string tiberoStatus = string.Empty;

                    StringBuilder sb = new StringBuilder();
                    if (serviceList != "N/A")
                    {
                        /* serviceList 에 'A;B;C' 형태로 서비스명이 넘어옴. */
                        var arrList = serviceList.Split(';');
                        // The service branches mirror the Linux ones, with agent calls in place of
                        // SSH and the same parsing rules. break again leaves the whole loop.
                        for (var i = 0; i < arrList.Length; i++)
                        {
                            var svcName = arrList[i];
                            if (svcName == "apache")
                            {
                                List<string> apacheBytesPerSec = new List<string>(),
                                    apacheReqPerSec = new List<string>(),
                                    apacheTotalWorkers = new List<string>(),
                                    apacheBusyWorkers = new List<string>(),
                                    apacheIdleWorkers = new List<string>(),
                                    apacheConnTotal = new List<string>();

                                /* Apache Status 얻기 */
                                var serverStatusResult = Task.Run(() => windowsAgent.GetApacheStatus(ipAddr + ":" + servicePort)).Result;
                                // A reply without "ReqPerSec" logs an error and breaks out of the
                                // service loop, which skips the services listed after apache.
                                if (!serverStatusResult.Contains("ReqPerSec"))
                                {
                                    _logger.Error("Apache 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                var linesList = serverStatusResult.Split('\n').ToList();
                                if (linesList.Count > 0)
                                {
                                    var busyWork = 0;
                                    var idleWork = 0;
                                    // Parsing is the same as on Linux: the text after the first
                                    // colon is taken, workers are summed, and the first value of
                                    // each other key is used.
                                    foreach (var line in linesList)
                                    {
                                        if (!line.Contains(":"))
                                            continue;

                                        if (line.Contains("ReqPerSec"))
                                        {
                                            apacheReqPerSec.Add(line.Split(':')[1].Trim());
                                        }
                                        else if (line.Contains("IdleWorkers"))
                                        {
                                            idleWork += int.Parse(line.Split(':')[1].Trim());
                                        }
                                        else if (line.Contains("BusyWorkers"))
                                        {
                                            busyWork += int.Parse(line.Split(':')[1].Trim());
                                        }
                                        else if (line.Contains("BytesPerSec"))
                                        {
                                            apacheBytesPerSec.Add(line.Split(':')[1].Trim());
                                        }
                                        else if (line.Contains("ConnsTotal"))
                                        {
                                            apacheConnTotal.Add(line.Split(':')[1].Trim());
                                        }
                                    }

                                    apacheIdleWorkers.Add(idleWork.ToString());
                                    apacheBusyWorkers.Add(busyWork.ToString());
                                    apacheTotalWorkers.Add((idleWork + busyWork).ToString());
                                }

                                var apacheStatusStr = new StringBuilder();
                                apacheStatusStr.Append(apacheReqPerSec[0]);
                                apacheStatusStr.Append(";");
                                apacheStatusStr.Append(apacheConnTotal[0]);
                                apacheStatusStr.Append(";");
                                apacheStatusStr.Append(apacheTotalWorkers[0]);
                                apacheStatusStr.Append(";");
                                apacheStatusStr.Append(apacheBusyWorkers[0]);
                                apacheStatusStr.Append(";");
                                apacheStatusStr.Append(apacheIdleWorkers[0]);
                                apacheStatusStr.Append(";");
                                apacheStatusStr.Append(apacheBytesPerSec[0]);

                                // apacheStatus is stored without TrimEnd. No trailing ';' is
                                // appended, so the layout matches the Linux result unless the
                                // BytesPerSec text itself ends in ';'.
                                apacheStatus = apacheStatusStr.ToString();
                            }
                            else if (svcName == "nginx")
                            {
                                float prevHandled = 0, curHandled = 0;
                                int prevActive = 0, prevAccept = 0, curActive = 0, curAccept = 0;
                                List<string> nginxResult = new List<string>(),
                                reqPerSec = new List<string>(),
                                nginxAccept = new List<string>(),
                                nginxRequests = new List<string>(),
                                nginxHandled = new List<string>(),
                                nginxReading = new List<string>(),
                                nginxWriting = new List<string>(),
                                nginxWaiting = new List<string>();

                                /* active connection 읽어오기 */
                                var serverStatusResult = Task.Run(() => windowsAgent.GetNginxStatus(ipAddr + ":" + servicePort)).Result;
                                // The nginx status comes from the agent in the same host:port
                                // form. It must contain "Active connections", or the loop is left.
                                if (!serverStatusResult.Contains("Active connections"))
                                {
                                    _logger.Error("Nginx 서버 현황 정보가 없습니다.");
                                    break;
                                }

                                var linesList = serverStatusResult.Split('\n').ToList();
                                // Parsing is the same as on Linux: counters at idx + 2, the
                                // reading, writing and waiting values from the line containing
                                // "Reading", and zero deltas on the first match.
                                for (var idx = 0; idx < linesList.Count; idx++)
                                {
                                    if (!linesList[idx].Contains(":"))
                                        continue;

                                    if (linesList[idx].Contains("Active connection"))
                                    {
                                        reqPerSec.Add(linesList[idx].Split(':')[1].Trim());
                                        curAccept = int.Parse(linesList[idx + 2].Split(' ')[1].Trim());
                                        curActive = int.Parse(linesList[idx + 2].Split(' ')[2].Trim());
                                        curHandled = int.Parse(linesList[idx + 2].Split(' ')[3].Trim());

                                        if (nginxAccept.Count == 0)
                                        {
                                            prevAccept = curAccept;
                                            prevActive = curActive;
                                            prevHandled = curHandled;

                                            nginxAccept.Add((curAccept - prevAccept).ToString());
                                            nginxRequests.Add((curActive - prevActive).ToString());
                                            nginxHandled.Add((curHandled - prevHandled).ToString());
                                            nginxResult.Add(((curHandled - prevHandled) / 15f).ToString("F2"));
                                        }
                                        else
                                        {
                                            nginxAccept.Add((curAccept - prevAccept).ToString());
                                            nginxRequests.Add((curActive - prevActive).ToString());
                                            nginxHandled.Add((curHandled - prevHandled).ToString());
                                            nginxResult.Add(((curHandled - prevHandled) / 15f).ToString("F2"));

                                            prevAccept = curAccept;
                                            prevActive = curActive;
                                            prevHandled = curHandled;
                                        }
                                    }
                                    else if (linesList[idx].Contains("Reading"))
                                    {
                                        nginxReading.Add(linesList[idx].Split(':')[1].Split(' ')[1].Trim());
                                        nginxWriting.Add(linesList[idx].Split(':')[2].Split(' ')[1].Trim());
                                        nginxWaiting.Add(linesList[idx].Split(':')[3].Split(' ')[1].Trim());
                                    }
                                }

                                // This builds the same eight-field layout as the Linux nginx
                                // status, with the trailing ';' trimmed.
                                var nginxStatusStr = new StringBuilder();
                                nginxStatusStr.Append(nginxResult[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(reqPerSec[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxAccept[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxRequests[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxHandled[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxReading[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxWriting[0]);
                                nginxStatusStr.Append(";");
                                nginxStatusStr.Append(nginxWaiting[0]);
                                nginxStatusStr.Append(";");

                                nginxStatus = nginxStatusStr.ToString().TrimEnd(';');
                            }
                            else if (svcName == "mysql" && dbUserName != "N/A" && dbPassword != "N/A")
                            {
                                // The MySQL statistics are collected exactly as in the Linux mysql
                                // branch: two global-status samples, their differences, and a JSON
                                // line in sb.
                                float mPrevQuery = 0, mCurQuery = 0;
                                int mPrevUpTime = 0, mCurUpTime = 0, mUpTime = 0;
                                float mInnoPrevReadReq = 0, mInnoCurReadReq = 0, mPrevDiskRead = 0, mCurDiskRead = 0;
                                int mCurMaxConnections = 0, mCurThreadConnected = 0, mPrevLockHold = 0, mCurLockHold = 0;
                                string mQueryPerSec = string.Empty, mSession = string.Empty, mUpTimeLock = string.Empty, mCacheHit = string.Empty, mySqlConnectionString;

                                // MySQL is reached directly at ipAddr on port 3306, independently
                                // of the Windows agent.
                                mySqlConnectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";

                                using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                                {
                                    /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                                    var dbVersion = await dbConnector.GetMySqlVersionAsync();

                                    /* MySql Status 이력 가져오기 */
                                    var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                                    // This is the first of the two samples. The rate and hit-ratio
                                    // arithmetic below repeats the Linux branch unchanged.
                                    mPrevQuery = float.Parse(lMetric.Question);
                                    mPrevLockHold = int.Parse(lMetric.LockHolderCount);
                                    mPrevUpTime = int.Parse(lMetric.UpTime);

                                    mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                                    mCurMaxConnections = int.Parse(lMetric.MaxConnections);

                                    mInnoPrevReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                                    mPrevDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);
                                }

                                // A pause of about one millisecond separates the samples. Equal
                                // UpTime readings fall back to a divisor of 1 below.
                                Thread.Sleep(1);

                                using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                                {
                                    var lAgent = $"[{svcName} STATISTICS]";

                                    /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                                    var dbVersion = await dbConnector.GetMySqlVersionAsync();

                                    /* MySql Status 변화량 구하기. */
                                    var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                                    mCurQuery = float.Parse(lMetric.Question);
                                    mCurLockHold = int.Parse(lMetric.LockHolderCount);
                                    mCurUpTime = int.Parse(lMetric.UpTime);
                                    mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                                    mCurMaxConnections = int.Parse(lMetric.MaxConnections);
                                    mInnoCurReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                                    mCurDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);

                                    // Example: UpTime 100 then 103 and Question 90 then 120 give
                                    // mUpTime 3 and mQueryPerSec "10.00".
                                    mUpTime = mCurUpTime - mPrevUpTime == 0 ? 1 : mCurUpTime - mPrevUpTime;

                                    mQueryPerSec = ((mCurQuery - mPrevQuery) / mUpTime).ToString("F2");
                                    mSession = mCurThreadConnected.ToString();
                                    mUpTimeLock = (mCurLockHold - mPrevLockHold).ToString();

                                    // Read requests 500 then 500 with no change in disk reads give
                                    // mCheckZero 1 and mCacheHit "100". Requests rising by 400 and
                                    // disk reads by 20 give 100 - 5 = "95".
                                    var mCheckZero = mInnoCurReadReq - mInnoPrevReadReq == 0 ? 1 : mInnoCurReadReq - mInnoPrevReadReq;
                                    mCacheHit = (100 - 100 * (mCurDiskRead - mPrevDiskRead) / mCheckZero).ToString("F0");

                                    StringBuilder sbMySqlReportData = new StringBuilder();
                                    sbMySqlReportData.Append(mQueryPerSec);
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(mSession);
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(mCurMaxConnections);
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(mUpTimeLock);
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(mCacheHit);
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(((mInnoCurReadReq - mInnoPrevReadReq) / mUpTime).ToString("F0"));
                                    sbMySqlReportData.Append(";");
                                    sbMySqlReportData.Append(((mCurDiskRead - mPrevDiskRead) / mUpTime).ToString("F0"));
                                    sbMySqlReportData.Append(";");

                                    // Seven fields in the same order as on Linux, with the
                                    // trailing ';' removed.
                                    mySqlStatus = sbMySqlReportData.ToString().TrimEnd(';');

                                    /* MySql SHOW FULL PROCESSLIST 조회하기 */
                                    var processInfo = await dbConnector.GetMySqlProcessListAsync(dbVersion);

                                    /* MySql SELECT TIMEDIFF(now(), utc_timestamp) system 조회하기 */
                                    var timeDiffInfo = await dbConnector.GetMySqlTimeZoneListAsync();

                                    /* MySql 성능 분석를 위한 EVENT_STATEMENTS_SUMMARY_BY_DIGEST 테이블 조회, EVENT_STATEMENTS_HISTORY 느린쿼리 조회 */
                                    string eTimeSystem = timeDiffInfo[0].System;
                                    // The statement window is converted to UTC and shifted by the
                                    // server's zone abbreviation, as in the Linux branch.
                                    var startStatementTime = Convert.ToDateTime(startDate).ToUniversalTime();
                                    var endStatementTime = Convert.ToDateTime(endDate).ToUniversalTime();
                                    switch (eTimeSystem)
                                    {
                                        case ("CAT"):
                                            startStatementTime = startStatementTime.AddHours(2);
                                            endStatementTime = endStatementTime.AddHours(2);
                                            break;
                                        case ("EDT"):
                                            startStatementTime = startStatementTime.AddHours(-4);
                                            endStatementTime = endStatementTime.AddHours(-4);
                                            break;
                                        case ("EST"):
                                            startStatementTime = startStatementTime.AddHours(-5);
                                            endStatementTime = endStatementTime.AddHours(-5);
                                            break;
                                        case ("PST"):
                                            startStatementTime = startStatementTime.AddHours(-8);
                                            endStatementTime = endStatementTime.AddHours(-8);
                                            break;
                                        case ("KST"):
                                            startStatementTime = startStatementTime.AddHours(9);
                                            endStatementTime = endStatementTime.AddHours(9);
                                            break;
                                    }

                                    var eventStatementSummaryByDigestList = await dbConnector.GetEventStatementSummaryByDigestAsync(dbVersion, $"{startStatementTime:yyyy-MM-dd HH:mm:ss}", $"{endStatementTime:yyyy-MM-dd HH:mm:ss}");
                                    var eventStatementsHistoryList = await dbConnector.GetEventStatementsHistoryAsync();

                                    // The mysql JSON tuple is built as on Linux and appended to sb
                                    // as one line.
                                    var SaveData = new Tuple<string, List<MySqlProcessList>, List<EventStatementSummaryByDigest>, List<EventStatementsHistory>>(lAgent, processInfo, eventStatementSummaryByDigestList, eventStatementsHistoryList);
                                    var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                    sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                }
                            }
                            else if (svcName == "postgresql" && dbUserName != "N/A" && dbPassword != "N/A")
                            {
                                // PostgreSQL and Tibero are read directly, with the same
                                // connectors and field orders as on Linux.
                                using (var dbConnector = new PgSqlDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                                {
                                    var lAgent = $"[{svcName} STATISTICS]";

                                    // This is a blocking Result again; a failure arrives wrapped
                                    // in AggregateException.
                                    var lMetric = Task.Run(() => dbConnector.GetPgSqlMetricAsync()).Result;

                                    StringBuilder sbPgSqlReportData = new StringBuilder();
                                    sbPgSqlReportData.Append(lMetric.Connections);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.MaxConnections);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.CacheHitRatio);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.IndexHitRatio);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.Throughput);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.DeadLockCreationRate);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.SessionLogicalRead);
                                    sbPgSqlReportData.Append(";");
                                    sbPgSqlReportData.Append(lMetric.Iops);
                                    sbPgSqlReportData.Append(";");

                                    pgSqlStatus = sbPgSqlReportData.ToString().TrimEnd(';');

                                    var psActivity = Task.Run(() => dbConnector.GetPgSqlStatActivityListAsync()).Result;
                                    var pssStatement = Task.Run(() => dbConnector.GetPgSqlStatStatementListAsync()).Result;
                                    var SaveData = new Tuple<string, List<PgSqlStatActivity>, List<PgSqlStatStatement>>(lAgent, psActivity, pssStatement);
                                    var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                    sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                }
                            }
                            else if (svcName == "tibero" && dbUserName != "N/A" && dbPassword != "N/A")
                            {
                                // The Tibero session lists are appended to sb as on Linux. This
                                // path has no Oracle counterpart.
                                using (var dbConnector = new TiberoDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                                {
                                    var lAgent = $"[{svcName} STATISTICS]";
                                    var ldbMetric = await dbConnector.GetTiberoMetricAsync();

                                    var lDbMetric = ldbMetric;
                                    StringBuilder sbTiberoReportData = new StringBuilder();
                                    sbTiberoReportData.Append(lDbMetric.Connections);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.MaxConnections);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.Throughput);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.LockHolderCount);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.CacheHitRatio);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.SQLLibraryCache);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.DictionaryCache);
                                    sbTiberoReportData.Append(";");
                                    sbTiberoReportData.Append(lDbMetric.SharedCacheFreeSpace);
                                    sbTiberoReportData.Append(";");

                                    tiberoStatus = sbTiberoReportData.ToString().TrimEnd(';');

                                    var tsList = await dbConnector.GetTiberoActiveSessionListAsync();
                                    var tsHistoryList = await dbConnector.GetTiberoActiveSessionHistoryAsync();

                                    var SaveData = new Tuple<string, List<TiberoActiveSession>, List<TiberoActiveSessionHistory>>(lAgent, tsList, tsHistoryList);
                                    var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                                    sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                                }
                            }
                        }
                    }

                    // The device name is passed to the utilization call, so the two calls must
                    // stay in this order. Unlike Linux, the agent's utilization text is stored
                    // unchanged, without two-sample parsing.
                    var networkDeviceName = Task.Run(() => windowsAgent.GetNetworkDeviceNameAsync(ipAddr)).Result;
                    _logger.Debug($"SaveHostUsage networkDeviceName : {networkDeviceName}");

                    var networkUtil = Task.Run(() => windowsAgent.GetNetworkUtilizationAsync(ipAddr, networkDeviceName)).Result;
                    _logger.Debug($"SaveHostUsage networkUsage : {networkUtil}");

                    // As on Linux, the usage write and the detail write share a single
                    // transaction.
                    using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                    {
                        await dbConnector.OpenConnection();

                        using var command = dbConnector.Connection.CreateCommand();
                        using (var transaction = await dbConnector.Connection.BeginTransactionAsync())
                        {
                            try
                            {
                                command.Connection = dbConnector.Connection;
                                command.Transaction = transaction;

                                command.Parameters.Clear();
                                // HOST_ID is found by IP_ADDR alone here. Neither the column list
                                // nor the NOT EXISTS guard includes ORACLE_STATUS. The
                                // NETWORK_USAGE value is bound under the name @networkUtil.
                                command.CommandText = "INSERT INTO " +
                                    "APIRUN_HOST_USAGE(" +
                                    "HOST_ID, CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    ") SELECT " +
                                    "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                    ",@cpuUtil" +
                                    ",@loadAvg" +
                                    ",@memUtil" +
                                    ",@diskUtil" +
                                    ",@networkUtil" +
                                    ",@apacheStatus" +
                                    ",@nginxStatus" +
                                    ",@mySqlStatus" +
                                    ",@pgSqlStatus" +
                                    ",@tiberoStatus" +
                                    $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " FROM DUAL WHERE NOT EXISTS (" +
                                    " SELECT HOST_ID,  CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    " FROM APIRUN_HOST_USAGE " +
                                    " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr) AND CPU_USAGE = @cpuUtil AND LOAD_AVERAGE = @loadAvg" +
                                    " AND MEMORY_USAGE = @memUtil AND DISK_USAGE = @diskUtil AND NETWORK_USAGE = @networkUtil" +
                                    " AND APACHE_STATUS = @apacheStatus AND NGINX_STATUS = @nginxStatus AND MYSQL_STATUS = @mySqlStatus" +
                                    " AND PGSQL_STATUS = @pgSqlStatus AND TIBERO_STATUS = @tiberoStatus" +
                                    $" AND EXEC_DATE = '{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " )";
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);
                                command.Parameters.AddWithValue("@cpuUtil", cpuUtil);
                                command.Parameters.AddWithValue("@loadAvg", loadAvg);
                                command.Parameters.AddWithValue("@memUtil", memUtil);
                                command.Parameters.AddWithValue("@diskUtil", diskUtil);
                                command.Parameters.AddWithValue("@networkUtil", networkUtil);
                                command.Parameters.AddWithValue("@apacheStatus", apacheStatus);
                                command.Parameters.AddWithValue("@nginxStatus", nginxStatus);
                                command.Parameters.AddWithValue("@mySqlStatus", mySqlStatus);
                                command.Parameters.AddWithValue("@pgSqlStatus", pgSqlStatus);
                                command.Parameters.AddWithValue("@tiberoStatus", tiberoStatus);
                                _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();

                                // The detail row is inserted or updated as on Linux: @ipAddr stays
                                // bound after the lookup and is reused by the chosen statement.
                                var isDuplicated = false;
                                command.Parameters.Clear();
                                command.CommandText = "SELECT HOST_ID FROM APIRUN_HOST_USAGE_DETAIL " +
                                    " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);

                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        isDuplicated = true;
                                    }

                                    await reader.CloseAsync();
                                }

                                if (isDuplicated)
                                {
                                    command.CommandText = "UPDATE APIRUN_HOST_USAGE_DETAIL SET" +
                                        " CPU_DETAIL = @cpuDetail, DISK_FREE = @diskFree, ACTIVE_SESSION_DETAIL = @activeSessionDetail" +
                                        " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                }
                                else
                                {
                                    command.CommandText = "INSERT INTO APIRUN_HOST_USAGE_DETAIL(" +
                                        "HOST_ID, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL" +
                                        ") VALUES( " +
                                        "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                        ",@cpuDetail,@diskFree,@activeSessionDetail)";
                                }
                                command.Parameters.AddWithValue("@cpuDetail", cpuDetail);
                                command.Parameters.AddWithValue("@diskFree", diskFreeSize);
                                // Only the database services write into sb, so it is empty when
                                // serviceList names none of mysql, postgresql or tibero.
                                command.Parameters.AddWithValue("@activeSessionDetail", sb.ToString());

                                _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");

                                /* 등록, 수정 시 일련의 과정 처리 Start ~ End */
                                await command.ExecuteNonQueryAsync();
                                // Commit makes both writes visible together. On failure the catch
                                // rolls back and rethrows to the outer catch.
                                await transaction.CommitAsync();
                                /* End */
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"SaveHstUsage Error : " + ex.Message);
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                await dbConnector.CloseConnection();
                            }
                        }
                    }
                }
                else if (hostType == "RDS for MySQL")
                {
                    // RDS for MySQL has no SSH or agent. Only MySQL metrics are collected, with
                    // the same two-sample arithmetic as the mysql service branch and a fixed label
                    // "[mysql STATISTICS]".
                    float mPrevQuery = 0, mCurQuery = 0;
                    int mPrevUpTime = 0, mCurUpTime = 0, mUpTime = 0;
                    float mInnoPrevReadReq = 0, mInnoCurReadReq = 0, mPrevDiskRead = 0, mCurDiskRead = 0;
                    int mCurMaxConnections = 0, mCurThreadConnected = 0, mPrevLockHold = 0, mCurLockHold = 0;
                    string mQueryPerSec = string.Empty, mSession = string.Empty, mUpTimeLock = string.Empty, mCacheHit = string.Empty, mySqlStatus = string.Empty;
                    StringBuilder sb = new StringBuilder();

                    // ipAddr is the database endpoint here, again on port 3306, with dbUserName
                    // and dbPassword as given.
                    var mySqlConnectionString = $"server={ipAddr};port=3306;Charset=utf8;ssl-mode=DISABLED;user={dbUserName};password={dbPassword}";

                    using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                    {
                        /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                        var dbVersion = await dbConnector.GetMySqlVersionAsync();

                        /* MySql Status 이력 가져오기 */
                        var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                        // First sample. ThreadsConnected and MaxConnections are replaced by the
                        // second sample before use.
                        mPrevQuery = float.Parse(lMetric.Question);
                        mPrevLockHold = int.Parse(lMetric.LockHolderCount);
                        mPrevUpTime = int.Parse(lMetric.UpTime);

                        mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                        mCurMaxConnections = int.Parse(lMetric.MaxConnections);

                        mInnoPrevReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                        mPrevDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);
                    }

                    // A pause of about one millisecond separates the two samples.
                    Thread.Sleep(1);

                    using (var dbConnector = new MySqlDbConnectForQuartz(mySqlConnectionString))
                    {
                        var lAgent = "[mysql STATISTICS]";

                        /* MySql Version Info 을 조회하여 하위버전 체크하기. */
                        var dbVersion = await dbConnector.GetMySqlVersionAsync();

                        /* MySql Status 변화량 구하기. */
                        var lMetric = await dbConnector.GetMySqlGlobalStatusAsync(dbVersion);
                        mCurQuery = float.Parse(lMetric.Question);
                        mCurLockHold = int.Parse(lMetric.LockHolderCount);
                        mCurUpTime = int.Parse(lMetric.UpTime);
                        mCurThreadConnected = int.Parse(lMetric.ThreadsConnected);
                        mCurMaxConnections = int.Parse(lMetric.MaxConnections);
                        mInnoCurReadReq = float.Parse(lMetric.Innodb_buffer_pool_read_requests);
                        mCurDiskRead = float.Parse(lMetric.Innodb_buffer_pool_reads);

                        // The zero-difference guard works as before: equal UpTime readings give a
                        // divisor of 1.
                        mUpTime = mCurUpTime - mPrevUpTime == 0 ? 1 : mCurUpTime - mPrevUpTime;

                        mQueryPerSec = ((mCurQuery - mPrevQuery) / mUpTime).ToString("F2");
                        mSession = mCurThreadConnected.ToString();
                        mUpTimeLock = (mCurLockHold - mPrevLockHold).ToString();

                        var mCheckZero = mInnoCurReadReq - mInnoPrevReadReq == 0 ? 1 : mInnoCurReadReq - mInnoPrevReadReq;
                        // The cache hit uses the same formula, 100 - 100 * disk-read delta /
                        // request delta, with a zero request delta replaced by 1.
                        mCacheHit = (100 - 100 * (mCurDiskRead - mPrevDiskRead) / mCheckZero).ToString("F0");

                        StringBuilder sbMySqlReportData = new StringBuilder();
                        sbMySqlReportData.Append(mQueryPerSec);
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(mSession);
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(mCurMaxConnections);
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(mUpTimeLock);
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(mCacheHit);
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(((mInnoCurReadReq - mInnoPrevReadReq) / mUpTime).ToString("F0"));
                        sbMySqlReportData.Append(";");
                        sbMySqlReportData.Append(((mCurDiskRead - mPrevDiskRead) / mUpTime).ToString("F0"));
                        sbMySqlReportData.Append(";");

                        // mySqlStatus is the only status this path computes.
                        mySqlStatus = sbMySqlReportData.ToString().TrimEnd(';');

                        /* MySql SHOW FULL PROCESSLIST 조회하기 */
                        var processInfo = await dbConnector.GetMySqlProcessListAsync(dbVersion);

                        /* MySql SELECT TIMEDIFF(now(), utc_timestamp) system 조회하기 */
                        var timeDiffInfo = await dbConnector.GetMySqlTimeZoneListAsync();

                        /* MySql 성능 분석를 위한 EVENT_STATEMENTS_SUMMARY_BY_DIGEST 테이블 조회, EVENT_STATEMENTS_HISTORY 느린쿼리 조회 */
                        string eTimeSystem = timeDiffInfo[0].System;
                        // The digest window is built from startDate and endDate with the same UTC
                        // conversion and zone shift as in the service branches.
                        var startStatementTime = Convert.ToDateTime(startDate).ToUniversalTime();
                        var endStatementTime = Convert.ToDateTime(endDate).ToUniversalTime();
                        switch (eTimeSystem)
                        {
                            case ("CAT"):
                                startStatementTime = startStatementTime.AddHours(2);
                                endStatementTime = endStatementTime.AddHours(2);
                                break;
                            case ("EDT"):
                                startStatementTime = startStatementTime.AddHours(-4);
                                endStatementTime = endStatementTime.AddHours(-4);
                                break;
                            case ("EST"):
                                startStatementTime = startStatementTime.AddHours(-5);
                                endStatementTime = endStatementTime.AddHours(-5);
                                break;
                            case ("PST"):
                                startStatementTime = startStatementTime.AddHours(-8);
                                endStatementTime = endStatementTime.AddHours(-8);
                                break;
                            case ("KST"):
                                startStatementTime = startStatementTime.AddHours(9);
                                endStatementTime = endStatementTime.AddHours(9);
                                break;
                        }

                        var eventStatementSummaryByDigestList = await dbConnector.GetEventStatementSummaryByDigestAsync(dbVersion, $"{startStatementTime:yyyy-MM-dd HH:mm:ss}", $"{endStatementTime:yyyy-MM-dd HH:mm:ss}");
                        var eventStatementsHistoryList = await dbConnector.GetEventStatementsHistoryAsync();

                        // This is the only line sb receives on this path.
                        var SaveData = new Tuple<string, List<MySqlProcessList>, List<EventStatementSummaryByDigest>, List<EventStatementsHistory>>(lAgent, processInfo, eventStatementSummaryByDigestList, eventStatementsHistoryList);
                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                    }

                    using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                    {
                        await dbConnector.OpenConnection();

                        using var command = dbConnector.Connection.CreateCommand();
                        using (var transaction = await dbConnector.Connection.BeginTransactionAsync())
                        {
                            try
                            {
                                command.Connection = dbConnector.Connection;
                                command.Transaction = transaction;

                                command.Parameters.Clear();
                                // Every column except HOST_ID, MYSQL_STATUS and EXEC_DATE gets
                                // '0', because $",'{0}'" interpolates the integer 0 and produces
                                // ,'0'. The NOT EXISTS guard also compares those columns with '0',
                                // so a second run within the same second with the same status
                                // inserts nothing. HOST_ID is matched on IP_ADDR alone.
                                command.CommandText = "INSERT INTO " +
                                    "APIRUN_HOST_USAGE(" +
                                    "HOST_ID, CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    ") SELECT " +
                                    "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    ",@mySqlStatus" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " FROM DUAL WHERE NOT EXISTS (" +
                                    " SELECT HOST_ID,  CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    " FROM APIRUN_HOST_USAGE " +
                                    $" WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr) AND CPU_USAGE = '{0}' AND LOAD_AVERAGE = '{0}'" +
                                    $" AND MEMORY_USAGE = '{0}' AND DISK_USAGE = '{0}' AND NETWORK_USAGE = '{0}'" +
                                    $" AND APACHE_STATUS = '{0}' AND NGINX_STATUS = '{0}' AND MYSQL_STATUS = @mySqlStatus" +
                                    $" AND PGSQL_STATUS = '{0}' AND TIBERO_STATUS = '{0}'" +
                                    $" AND EXEC_DATE = '{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " )";
                                // Only @ipAddr and @mySqlStatus are bound; every other value is
                                // text in the statement.
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);
                                command.Parameters.AddWithValue("@mySqlStatus", mySqlStatus);
                                _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();

                                // If a detail row exists for the host, CPU_DETAIL and DISK_FREE
                                // are overwritten with '0' and ACTIVE_SESSION_DETAIL with the
                                // mysql JSON line. Otherwise a row with those values is inserted.
                                var isDuplicated = false;
                                command.Parameters.Clear();
                                command.CommandText = "SELECT HOST_ID FROM APIRUN_HOST_USAGE_DETAIL " +
                                    " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);

                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        isDuplicated = true;
                                    }

                                    await reader.CloseAsync();
                                }

                                if (isDuplicated)
                                {
                                    command.CommandText = "UPDATE APIRUN_HOST_USAGE_DETAIL SET" +
                                        $" CPU_DETAIL = '{0}', DISK_FREE = '{0}', ACTIVE_SESSION_DETAIL = @activeSessionDetail" +
                                        " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                }
                                else
                                {
                                    command.CommandText = "INSERT INTO APIRUN_HOST_USAGE_DETAIL(" +
                                        "HOST_ID, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL" +
                                        ") VALUES( " +
                                        "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                        $",'{0}','{0}',@activeSessionDetail)";
                                }
                                // @ipAddr from the lookup remains bound, so only the session
                                // detail is added here.
                                command.Parameters.AddWithValue("@activeSessionDetail", sb.ToString());

                                _logger.Debug($"SaveHostUsage Statement : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();
                                await transaction.CommitAsync();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"SaveHostUsage Error : {ex.Message})");
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                await dbConnector.CloseConnection();
                            }
                        }
                    }
                }
                else if (hostType == "RDS for PostgreSQL")
                {
                    // RDS for PostgreSQL collects only the PostgreSQL metric and session lists
                    // through PgSqlDbConnectForQuartz, using the port and dbName arguments.
                    var pgSqlStatus = string.Empty;
                    StringBuilder sb = new StringBuilder();

                    using (var dbConnector = new PgSqlDbConnectForQuartz(ipAddr, port, dbUserName, dbPassword, dbName))
                    {
                        var lAgent = $"[postgresql STATISTICS]";

                        // These are blocking Task.Run(...).Result calls, as in the service
                        // branches, and the eight-field status order matches them.
                        var lMetric = Task.Run(() => dbConnector.GetPgSqlMetricAsync()).Result;
                        var lDbMetric = lMetric;
                        StringBuilder sbPgSqlReportData = new StringBuilder();
                        sbPgSqlReportData.Append(lDbMetric.Connections);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.MaxConnections);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.CacheHitRatio);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.IndexHitRatio);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.Throughput);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.DeadLockCreationRate);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.SessionLogicalRead);
                        sbPgSqlReportData.Append(";");
                        sbPgSqlReportData.Append(lDbMetric.Iops);
                        sbPgSqlReportData.Append(";");

                        pgSqlStatus = sbPgSqlReportData.ToString().TrimEnd(';');

                        // The activity and statement lists form the only JSON line in sb on this
                        // path.
                        var psActivity = Task.Run(() => dbConnector.GetPgSqlStatActivityListAsync()).Result;
                        var pssStatement = Task.Run(() => dbConnector.GetPgSqlStatStatementListAsync()).Result;
                        var SaveData = new Tuple<string, List<PgSqlStatActivity>, List<PgSqlStatStatement>>(lAgent, psActivity, pssStatement);
                        var jsonStr = JsonConvert.SerializeObject(SaveData, Formatting.Indented);
                        sb.AppendLine(Util.EncodeMessageToBase64(jsonStr));
                    }

                    using (var dbConnector = new MySqlDbConnectForQuartz(connectionString))
                    {
                        await dbConnector.OpenConnection();

                        using var command = dbConnector.Connection.CreateCommand();
                        using (var transaction = await dbConnector.Connection.BeginTransactionAsync())
                        {
                            try
                            {
                                command.Connection = dbConnector.Connection;
                                command.Transaction = transaction;

                                command.Parameters.Clear();
                                // All columns except HOST_ID, PGSQL_STATUS and EXEC_DATE get '0',
                                // MYSQL_STATUS included. The NOT EXISTS guard mirrors this, and
                                // HOST_ID is found by IP_ADDR alone.
                                command.CommandText = "INSERT INTO " +
                                    "APIRUN_HOST_USAGE(" +
                                    "HOST_ID, CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    ") SELECT " +
                                    "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    $",'{0}'" +
                                    ",@pgSqlStatus" +
                                    $",'{0}'" +
                                    $",'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " FROM DUAL WHERE NOT EXISTS (" +
                                    " SELECT HOST_ID,  CPU_USAGE, LOAD_AVERAGE, MEMORY_USAGE, DISK_USAGE, NETWORK_USAGE, APACHE_STATUS, NGINX_STATUS, MYSQL_STATUS, PGSQL_STATUS, TIBERO_STATUS, EXEC_DATE" +
                                    " FROM APIRUN_HOST_USAGE " +
                                    $" WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr) AND CPU_USAGE = '{0}' AND LOAD_AVERAGE = '{0}'" +
                                    $" AND MEMORY_USAGE = '{0}' AND DISK_USAGE = '{0}' AND NETWORK_USAGE = '{0}'" +
                                    $" AND APACHE_STATUS = '{0}' AND NGINX_STATUS = '{0}' AND MYSQL_STATUS = '{0}'" +
                                    $" AND PGSQL_STATUS = @pgSqlStatus AND TIBERO_STATUS = '{0}'" +
                                    $" AND EXEC_DATE = '{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" +
                                    " )";
                                // Only @ipAddr and @pgSqlStatus are bound for this insert.
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);
                                command.Parameters.AddWithValue("@pgSqlStatus", pgSqlStatus);
                                _logger.Debug($"SaveHstUsage Statement : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();

                                var isDuplicated = false;
                                command.Parameters.Clear();
                                command.CommandText = "SELECT HOST_ID FROM APIRUN_HOST_USAGE_DETAIL " +
                                    " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                command.Parameters.AddWithValue("@ipAddr", ipAddr);

                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        isDuplicated = true;
                                    }

                                    await reader.CloseAsync();
                                }

                                // Existing detail rows get '0' for CPU_DETAIL and DISK_FREE and
                                // the PostgreSQL JSON line as the session detail.
                                if (isDuplicated)
                                {
                                    command.CommandText = "UPDATE APIRUN_HOST_USAGE_DETAIL SET" +
                                        $" CPU_DETAIL = '{0}', DISK_FREE = '{0}', ACTIVE_SESSION_DETAIL = @activeSessionDetail" +
                                        " WHERE HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)";
                                }
                                else
                                {
                                    command.CommandText = "INSERT INTO APIRUN_HOST_USAGE_DETAIL(" +
                                        "HOST_ID, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL" +
                                        ") VALUES( " +
                                        "(SELECT HOST_ID FROM APIRUN_HOST WHERE IP_ADDR = @ipAddr)" +
                                        $",'{0}','{0}',@activeSessionDetail)";
                                }
                                command.Parameters.AddWithValue("@activeSessionDetail", sb.ToString());

                                _logger.Debug($"SaveHostUsage Statement : {command.CommandText}");
                                await command.ExecuteNonQueryAsync();
                                await transaction.CommitAsync();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"SaveHostUsage Error : {ex.Message}");
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                await dbConnector.CloseConnection();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // This catch receives every exception from any path, including those rethrown
                // after a rollback and the Windows reachability BizException. Because ?? binds
                // more loosely than +, it logs the inner exception's message when there is one,
                // such as from a blocking Result. Otherwise it logs the outer message followed by
                // CR LF and the stack trace. Nothing is rethrown.
                _logger.Error($"SaveHostUsageAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
            }

            // result is never reassigned, so true comes back after success and after a logged
            // failure alike; callers can learn of a failure only from the log.
            return result;
        }
    }
}
