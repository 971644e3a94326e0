/*
 * Reads host monitoring snapshots and alert data from MySQL, and updates the alert host list. The
 * three host methods run the same host-usage join by hostname and each parses a different stored
 * column: semicolon-separated lines for processes and disks, and a Base64-wrapped JSON tuple for
 * active sessions. The alert methods read alert settings, count unread alerts per entity type
 * within a period window, and page through the alert list. The async methods go through the shared
 * _dbContext, while the synchronous summaries open their own MySqlDbConnectForQuartz connections,
 * one per active project in GetAlertSummaryAll. Every method logs a failure before rethrowing it.
 */
using System.Data;
using System.Text;
using Backend.Helpers;
using Backend.Helpers.Filters;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace Backend.Repositories;

public partial class SystemRepository : ISystemRepository
{
    #region Host
    /// <summary>
    /// Get host process detail
    /// </summary>
    /// <returns></returns>
    public async Task<List<HostProcessDetail>> GetHostProcessDetail(string hostName)
    {
        // Rows from every matching usage record feed this one list, which comes back empty when
        // the host has no usage detail.
        List<HostProcessDetail> hostProcessDetailList = new List<HostProcessDetail>();
        try
        {
            string statement = " SELECT TYPE, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL FROM APIRUN_HOST A ";
            statement += " INNER JOIN APIRUN_HOST_USAGE_DETAIL B ON A.HOST_ID = B.HOST_ID ";
            // The hostname is escaped and inlined into a subquery that resolves HOST_ID, and a
            // null hostName becomes an empty string; when the subquery finds no host, the join
            // returns no rows.
            statement += " WHERE B.HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE HOSTNAME = '" + MySqlHelper.EscapeString(hostName ?? string.Empty) + "')";

            var dt = await _dbContext.Dt(statement);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // TYPE selects the parsing format, and rows of any type other than Linux or
                    // Windows add nothing.
                    if (row["TYPE"].ToString() == "Linux")
                    {
                        // CPU_DETAIL holds one process per newline-separated line, with
                        // semicolon-separated fields inside each line.
                        List<string> cpuDetailList = row["CPU_DETAIL"].ToString().Split('\n').ToList();
                        if (cpuDetailList?.Count > 0)
                        {
                            foreach (string item in cpuDetailList)
                            {
                                // Empty lines, such as the one after a trailing newline, are
                                // skipped, and so is the header; Contains drops any line that has
                                // the header word anywhere in it.
                                if (item.Contains("COMMAND") || string.IsNullOrEmpty(item)) continue;

                                HostProcessDetail hostProcessDetail = new HostProcessDetail();
                                // Fields are read by position: the line "root;1234;12.5;3.1;java"
                                // gives User "root", Pid "1234", CpuUsage "12.5", MemUsage "3.1"
                                // and Program "java". A line with fewer than five fields throws
                                // IndexOutOfRangeException, which the catch logs and rethrows.
                                hostProcessDetail.User = item.Split(';')[0];
                                hostProcessDetail.Pid = item.Split(';')[1];
                                hostProcessDetail.CpuUsage = item.Split(';')[2];
                                hostProcessDetail.MemUsage = item.Split(';')[3];
                                hostProcessDetail.Program = item.Split(';')[4];
                                hostProcessDetailList.Add(hostProcessDetail);
                            }
                        }
                    }
                    else if (row["TYPE"].ToString() == "Windows")
                    {
                        List<string> cpuDetailList = row["CPU_DETAIL"].ToString().Split('\n').ToList();
                        if (cpuDetailList?.Count > 0)
                        {
                            hostProcessDetailList.Clear();
                            foreach (string item in cpuDetailList)
                            {
                                // On Windows rows the header line is recognised by the word "Name"
                                // instead of "COMMAND".
                                if (item.Contains("Name") || string.IsNullOrEmpty(item)) continue;

                                HostProcessDetail hostProcessDetail = new HostProcessDetail();
                                hostProcessDetail.User = item.Split(';')[0];
                                hostProcessDetail.Pid = item.Split(';')[1];
                                hostProcessDetail.CpuUsage = item.Split(';')[2];
                                hostProcessDetail.MemUsage = item.Split(';')[3];
                                hostProcessDetail.Program = item.Split(';')[4];
                                hostProcessDetailList.Add(hostProcessDetail);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Because of operator precedence, ?? applies to the whole concatenation: when an inner
            // exception exists only its message is logged, and otherwise the outer message is
            // logged followed by the stack trace.
            _logger.LogError("GetHostProcessDetail Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
        return hostProcessDetailList;
    }

    /// <summary>
    /// Get host disk free detail
    /// </summary>
    /// <returns></returns>
    public async Task<List<HostDiskFree>> GetHostDiskFreeDetail(string hostName)
    {
        // The query is the same hostname-resolved join as the process lookup, but here only
        // DISK_FREE is parsed.
        List<HostDiskFree> hostDiskFreeList = new List<HostDiskFree>();
        try
        {
            string statement = " SELECT TYPE, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL FROM APIRUN_HOST A ";
            statement += " INNER JOIN APIRUN_HOST_USAGE_DETAIL B ON A.HOST_ID = B.HOST_ID ";
            statement += " WHERE B.HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE HOSTNAME = '" + MySqlHelper.EscapeString(hostName ?? string.Empty) + "')";

            var dt = await _dbContext.Dt(statement);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if (row["TYPE"].ToString() == "Linux")
                    {
                        // DISK_FREE holds one filesystem per line, in the form
                        // FileSystem;Usage;Mounted.
                        List<string> diskFreeList = row["DISK_FREE"].ToString().Split('\n').ToList();
                        if (diskFreeList?.Count > 0)
                        {
                            // Both branches clear the list before filling it, so with several
                            // usage rows the result reflects only the last Linux or Windows row
                            // parsed.
                            hostDiskFreeList.Clear();
                            foreach (string item in diskFreeList)
                            {
                                if (item.Contains("Filesystem") || string.IsNullOrEmpty(item)) continue;

                                HostDiskFree hostDiskFree = new HostDiskFree();
                                // For example, "/dev/sda1;45%;/" gives FileSystem "/dev/sda1",
                                // Usage "45%" and Mounted "/"; a line with fewer than three fields
                                // throws inside the catch.
                                hostDiskFree.FileSystem = item.Split(';')[0];
                                hostDiskFree.Usage = item.Split(';')[1];
                                hostDiskFree.Mounted = item.Split(';')[2];
                                hostDiskFreeList.Add(hostDiskFree);
                            }
                        }
                    }
                    else if (row["TYPE"].ToString() == "Windows")
                    {
                        List<string> diskFreeList = row["DISK_FREE"].ToString().Split('\n').ToList();
                        if (diskFreeList?.Count > 0)
                        {
                            hostDiskFreeList.Clear();
                            foreach (string item in diskFreeList)
                            {
                                // Windows lines are skipped on a "DeviceID" header and carry a
                                // fourth field, which is stored as Comment, so they need at least
                                // four fields.
                                if (item.Contains("DeviceID") || string.IsNullOrEmpty(item)) continue;

                                HostDiskFree hostDiskFree = new HostDiskFree();
                                hostDiskFree.FileSystem = item.Split(';')[0];
                                hostDiskFree.Usage = item.Split(';')[1];
                                hostDiskFree.Mounted = item.Split(';')[2];
                                hostDiskFree.Comment = item.Split(';')[3];
                                hostDiskFreeList.Add(hostDiskFree);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetHostUsageDetailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
        return hostDiskFreeList;
    }

    /// <summary>
    /// Returns the comment as plain text, and the current and historical session lists as separate
    /// Base64-encoded JSON strings, all taken from the single stored ACTIVE_SESSION_DETAIL value.
    /// </summary>
    public async Task<ActiveSessionDetail> GetActiveSessionDetail(string hostName, string alias)
    {
        ActiveSessionDetail activeSessionDetail = new ActiveSessionDetail();
        try
        {
            string statement = " SELECT TYPE, CPU_DETAIL, DISK_FREE, ACTIVE_SESSION_DETAIL FROM APIRUN_HOST A ";
            statement += " INNER JOIN APIRUN_HOST_USAGE_DETAIL B ON A.HOST_ID = B.HOST_ID ";
            statement += " WHERE B.HOST_ID = (SELECT HOST_ID FROM APIRUN_HOST WHERE HOSTNAME = '" + MySqlHelper.EscapeString(hostName ?? string.Empty) + "')";

            var dt = await _dbContext.Dt(statement);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // ACTIVE_SESSION_DETAIL is expected to hold Base64 text of a JSON tuple, and a
                    // database null becomes an empty string through ToString.
                    var result = row["ACTIVE_SESSION_DETAIL"].ToString();
                    
                    //세션정보 디코드 및 JSON -> 객체 형태로 변환
                    var tuple = JsonConvert.DeserializeObject<Tuple<string, List<OracleActiveSession>, List<OracleActiveSessionHistory>>>(Util.DecodeMessageFromBase64(result));

                    // Each row overwrites these properties, so the last row wins; with no rows the
                    // returned object keeps its default property values.
                    activeSessionDetail.Comment = tuple.Item1;
                    // Each list is serialized again and Base64-encoded on its own, so callers
                    // decode the current and historical sessions separately instead of unpacking
                    // the tuple.
                    activeSessionDetail.ActiveSession = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(tuple.Item2));
                    activeSessionDetail.ActiveSessionHistory = Util.EncodeMessageToBase64(JsonConvert.SerializeObject(tuple.Item3));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetHostUsageDetailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }
        return activeSessionDetail;
    }
    #endregion Host

    #region Alert
    /// <summary>
    /// 알림 설정 조회
    /// </summary>
    /// <param name="hostListEnabled"></param>
    /// <returns></returns>
    public async Task<List<AlertSetting>> GetAlertSettingAsync(bool hostListEnabled)
    {
        _logger.LogInformation("GetAlertSettingAsync : Started");
        List<AlertSetting> modelList = new List<AlertSetting>();

        try
        {
            // Column order matters, because the rows below are read by ordinal and not by name.
            string statement = "SELECT " +
                               "ALERT_TYPE, " +
                               "ALERT_NAME, " +
                               "ALERT_ENABLED, " +
                               "ALERT_DURATION, " +
                               "ALERT_WARNING, " +
                               "ALERT_CRITICAL";
                               // ALERT_HOST_LIST is appended last so that it lands at index 6.
                               if (hostListEnabled)
                               {
                                   statement += ", ALERT_HOST_LIST";
                               }
                               statement += " FROM APIRUN_ALERT_SETTING";
            _logger.LogInformation("GetAlertSettingAsync statement : " + statement);

            using (var dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        AlertSetting model = new AlertSetting();
                        // The ordinals follow the SELECT order, from 0 for ALERT_TYPE through 5
                        // for ALERT_CRITICAL.
                        model.AlertType = row[0].ToString();
                        model.AlertName = row[1].ToString();
                        model.AlertEnabled = row[2].ToString();
                        model.AlertDuration = row[3].ToString();
                        model.AlertWarning = row[4].ToString();
                        model.AlertCritical = row[5].ToString();
                        // Index 6 exists only when the column was selected, which is why this read
                        // sits behind the same flag.
                        if (hostListEnabled) model.AlertHostList = row[6].ToString();

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation("GetAlertSettingAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAlertSettingAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return modelList;
    }

    /// <summary>
    /// 알림 설정 저장
    /// </summary>
    /// <param name="hostList"></param>
    /// <returns></returns>
    public async Task<bool> SaveAlertSettingAsync(string hostList)
    {
        _logger.LogInformation("SaveAlertSettingAsync : Started");
        // The connection is opened explicitly because the command and the transaction are created
        // directly on _dbContext.Connection; the finally block closes it again.
        await _dbContext.OpenConnection();
        using (MySqlCommand command = _dbContext.Connection.CreateCommand())
        {
            using (MySqlTransaction myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // There is no WHERE clause, so the same host list is written to every row of
                    // APIRUN_ALERT_SETTING.
                    command.CommandText = "UPDATE APIRUN_ALERT_SETTING SET " +
                                            "ALERT_HOST_LIST = @hostList";
                    // The value is bound as a parameter rather than inlined, and a null hostList
                    // is stored as an empty string.
                    command.Parameters.AddWithValue("@hostList", hostList ?? string.Empty);
                    _logger.LogInformation("SaveAlertSettingAsync statement : " + command.CommandText);
                    command.ExecuteNonQuery();

                    // The commit runs only after the update succeeds; if ExecuteNonQuery throws,
                    // the transaction is disposed without being committed.
                    myTrans.Commit();
                    _logger.LogInformation("SaveAlertSettingAsync : Ended");
                }
                catch (MySqlException ex)
                {
                    // Only MySqlException is logged here; any other exception still closes the
                    // connection in finally, but it propagates without a log entry.
                    _logger.LogError("SaveAlertSettingAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
        }

        // The method only ever returns true, and every failure reaches the caller as an exception.
        return true;
    }

    /// <summary>
    /// 상세보기 테이블 row 데이터를 기간 한정 조회
    /// </summary>
    /// <param name="type"></param>
    /// <param name="period"></param>
    /// <returns></returns>
    public async Task<List<AlertSummary>> GetAlertSummaryAsync(string type, string period, string userName)
    {
        _logger.LogInformation("GetAlertSummaryAsync : Started");
        List<AlertSummary> modelList = new List<AlertSummary>();

        string startDate = string.Empty;
        // period sets the window start relative to local time now; for example, "1week" gives the
        // current time minus 7 days, formatted as yyyy-MM-dd HH:mm:ss.
        switch (period)
        {
            case "today":
                // "today" subtracts a full day, so it is a rolling 24-hour window and not a window
                // that starts at midnight.
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-1));
                break;
            case "1week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));
                break;
            case "2week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-14));
                break;
            case "1month":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMonths(-1));
                break;
        }

        try
        {
            // Each level column counts matching rows per entity type: HOST rows with levels
            // NORMAL, WARNING and WARNING give NORMAL 1, WARNING 2, CRITICAL 0 and TOTAL 3. TOTAL
            // counts any non-null level, including levels other than the three named ones.
            string statement = "SELECT " +
                               "ENTITY_TYPE,  " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'NORMAL' THEN 1 ELSE 0 END),0) AS 'NORMAL', " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'WARNING' THEN 1 ELSE 0 END),0) AS 'WARNING', " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'CRITICAL' THEN 1 ELSE 0 END),0) AS 'CRITICAL', " +
                               "IFNULL(SUM(CASE WHEN LEVEL IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL' " +
                               "FROM APIRUN_ALERT WHERE CREATED_DATE > '" + startDate + "'";

            // As in the list query, DEFECT means the user's own rows of every entity type except
            // HOST and API (defect alerts carry the defect's test type). "ALL" adds no entity filter.
            if(type == "DEFECT")
            {
                statement += " AND USERNAME = '" + MySqlHelper.EscapeString(userName ?? string.Empty) + "' AND ENTITY_TYPE NOT IN ('HOST', 'API')";
            }
            else if (type != "ALL" && type != "DEFECT")
            {
                // Any type other than ALL and DEFECT becomes an exact, escaped match on
                // ENTITY_TYPE.
                statement += " AND ENTITY_TYPE = '" + MySqlHelper.EscapeString(type ?? string.Empty) + "'";
            }                   

            // Only unread alerts (READTYPE 'N') are counted. Grouping returns one row per entity
            // type that has unread alerts in the window, so types without any are left out of the
            // result rather than returned with zeros.
            statement += " AND READTYPE = 'N' GROUP BY ENTITY_TYPE";
            _logger.LogInformation("GetAlertSummaryAsync statement : " + statement);

            using (var dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        AlertSummary model = new AlertSummary();
                        // All counts are returned as strings, exactly as the DataRow values format
                        // them.
                        model.EntityType = row["ENTITY_TYPE"].ToString();
                        model.Normal = row["NORMAL"].ToString();
                        model.Warning = row["WARNING"].ToString();
                        model.Critical = row["CRITICAL"].ToString();
                        model.Total = row["TOTAL"].ToString();

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation("GetAlertSummaryAsync : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAlertSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return modelList;
    }


    /// <summary>
    /// 상세보기 테이블 row 데이터를 기간 한정 조회
    /// </summary>
    /// <param name="type"></param>
    /// <param name="period"></param>
    /// <returns></returns>
    public List<AlertSummary> GetAlertSummary(string connectionString, string type, string period)
    {
        // This variant queries the database named in connectionString. Its DEFECT filter has no
        // user restriction, and every other type, "ALL" included, is turned into an equality
        // filter.
        _logger.LogDebug("GetAlertSummary : Started");
        List<AlertSummary> modelList = new List<AlertSummary>();

        string startDate = string.Empty;
        switch (period)
        {
            case "today":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-1));
                break;
            case "1week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));
                break;
            case "2week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-14));
                break;
            case "1month":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMonths(-1));
                break;
        }

        try
        {
            string statement = "SELECT " +
                               "ENTITY_TYPE,  " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'NORMAL' THEN 1 ELSE 0 END),0) AS 'NORMAL', " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'WARNING' THEN 1 ELSE 0 END),0) AS 'WARNING', " +
                               "IFNULL(SUM(CASE WHEN LEVEL = 'CRITICAL' THEN 1 ELSE 0 END),0) AS 'CRITICAL', " +
                               "IFNULL(SUM(CASE WHEN LEVEL IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL' " +
                               "FROM APIRUN_ALERT WHERE CREATED_DATE > '" + startDate + "'";

            if (type == "DEFECT")
            {
                // Here DEFECT excludes HOST and API alerts across all users.
                statement += " AND ENTITY_TYPE NOT IN ('HOST', 'API')";
            }
            else
            {
                // Every type other than DEFECT, "ALL" included, becomes an exact ENTITY_TYPE
                // match.
                statement += " AND ENTITY_TYPE = '" + MySqlHelper.EscapeString(type ?? string.Empty) + "'";
            }

            statement += " AND READTYPE = 'N' GROUP BY ENTITY_TYPE";
            _logger.LogDebug("GetAlertSummary statement : " + statement);

            // A dedicated connection is built from connectionString instead of _dbContext and
            // queried synchronously, and the using block disposes it afterwards.
            using (MySqlDbConnectForQuartz connection = new MySqlDbConnectForQuartz(connectionString))
            {
                using (var dt = connection.DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            AlertSummary model = new AlertSummary();
                            model.EntityType = row["ENTITY_TYPE"].ToString();
                            model.UserName = row["USERNAME"].ToString();
                            model.Normal = row["NORMAL"].ToString();
                            model.EntityType = row["WARNING"].ToString();
                            model.EntityType = row["CRITICAL"].ToString();
                            model.EntityType = row["TOTAL"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
            }

            _logger.LogDebug("GetAlertSummary : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAlertSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return modelList;
    }

    /// <summary>
    /// 상세보기 테이블 row 데이터를 기간 한정 조회
    /// </summary>
    /// <param name="type"></param>
    /// <param name="period"></param>
    /// <returns></returns>
    public List<AlertSummary> GetAlertSummaryAll(string type, string period, string userName)
    {
        // This method first lists the active projects through the systemdb connection settings,
        // then runs the summary query against each project's database and tags every row with its
        // project.
        _logger.LogDebug("GetAlertSummaryAll : Started");
        List<AlertSummary> modelList = new List<AlertSummary>();

        string startDate = string.Empty;
        switch (period)
        {
            case "today":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-1));
                break;
            case "1week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));
                break;
            case "2week":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-14));
                break;
            case "1month":
                startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMonths(-1));
                break;
        }

        try
        {
            List<string> projectList = new List<string>();

            // The "systemdb" connection settings are used twice: once to list the projects, and
            // again as the prefix of each project's connection string.
            string dbUserName = _userOption.GetConnectionSettings("systemdb");
            using (MySqlDbConnectForQuartz connection = new MySqlDbConnectForQuartz(dbUserName))
            {
                connection.OpenConnectionSync();
                // Task.Run(...).Result blocks the calling thread until the list arrives. Failures
                // come back wrapped in AggregateException, so the catch logs the inner exception's
                // message.
                projectList = Task.Run(async () => await connection.GetActiveProjectList(string.Empty)).Result;
                connection.CloseConnectionSync();
            }
     
            // When there are no active projects, the method returns an empty list.
            if(projectList.Count > 0)
            {
                foreach (string project in projectList)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(dbUserName);
                    // Each project's connection string is the systemdb settings followed by
                    // "database=" and the project name, so the same query runs against that
                    // project's database.
                    sb.Append("database=" + project);

                    string statement = "SELECT " +
                                       "ENTITY_TYPE,  " +
                                       "IFNULL(SUM(CASE WHEN LEVEL = 'NORMAL' THEN 1 ELSE 0 END),0) AS 'NORMAL', " +
                                       "IFNULL(SUM(CASE WHEN LEVEL = 'WARNING' THEN 1 ELSE 0 END),0) AS 'WARNING', " +
                                       "IFNULL(SUM(CASE WHEN LEVEL = 'CRITICAL' THEN 1 ELSE 0 END),0) AS 'CRITICAL', " +
                                       "IFNULL(SUM(CASE WHEN LEVEL IS NOT NULL THEN 1 ELSE 0 END),0) AS 'TOTAL' " +
                                       "FROM APIRUN_ALERT WHERE CREATED_DATE > '" + startDate + "'";

                    if (type == "DEFECT")
                    {
                        // Here DEFECT narrows the count to the given user's rows whose ENTITY_TYPE
                        // is exactly 'DEFECT', while ALL adds no entity filter.
                        statement += " AND USERNAME = '" + MySqlHelper.EscapeString(userName ?? string.Empty) + "' AND ENTITY_TYPE = 'DEFECT'";
                    }
                    else if (type != "ALL" && type != "DEFECT")
                    {
                        statement += " AND ENTITY_TYPE = '" + MySqlHelper.EscapeString(type ?? string.Empty) + "'";
                    }

                    statement += " AND READTYPE = 'N' GROUP BY ENTITY_TYPE";
                    _logger.LogDebug("GetAlertSummaryAll statement : " + statement);

                    // A new connection is created for each project and disposed before the loop
                    // moves to the next one.
                    using (MySqlDbConnectForQuartz connection = new MySqlDbConnectForQuartz(sb.ToString()))
                    {
                        using (var dt = connection.DtSync(statement))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    AlertSummary model = new AlertSummary();
                                    // ProjectName tags each row, so the same entity type can
                                    // appear once for every project.
                                    model.ProjectName = project;
                                    model.EntityType = row["ENTITY_TYPE"].ToString();
                                    model.Normal = row["NORMAL"].ToString();
                                    model.Warning = row["WARNING"].ToString();
                                    model.Critical = row["CRITICAL"].ToString();
                                    model.Total = row["TOTAL"].ToString();

                                    modelList.Add(model);
                                }
                            }
                        }
                    }
                }
            }            

            _logger.LogDebug("GetAlertSummaryAll : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAlertSummaryAll Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return modelList;
    }

    /// <summary>
    /// 알림 목록 조회
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="type"></param>
    /// <param name="level"></param>
    /// <param name="period"></param>
    /// <param name="readType"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public async Task<List<Alert>> GetAlertListAsync(PaginationFilter filter, string type, string level, string userName, string period, string readType, string orderBy)
    {
        _logger.LogInformation("GetAlertListAsync : Started");
        List<Alert> modelList = new List<Alert>();

        try
        {
            int limit = filter.PageSize;
            // PageNumber is 1-based: page 3 with PageSize 20 gives LIMIT 20 OFFSET 40, and page 1
            // gives offset 0.
            int offset = (filter.PageNumber - 1) * filter.PageSize;

            string startDate = string.Empty;
            switch (period)
            {
                case "today":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-1));
                    break;
                case "1week":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));
                    break;
                case "2week":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-14));
                    break;
                case "1month":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMonths(-1));
                    break;
            }

            // The inner query filters and orders the rows, and the outer SELECT applies LIMIT and
            // OFFSET to that ordered set.
            string statement = "SELECT R1.* FROM( " +
                               "SELECT ALERT_ID, " +
                               "USERNAME, " +
                               " LEVEL, " +
                               "ENTITY_TYPE, " +
                               "ENTITY_KEY, " +
                               "DESCRIPTION, " +
                               "CREATED_DATE, " +
                               "READTYPE " +
                               "FROM APIRUN_ALERT WHERE CREATED_DATE > '" + startDate + "'";

            if(type == "DEFECT")
            {
                statement += " AND USERNAME = '" + MySqlHelper.EscapeString(userName ?? string.Empty) + "' AND ENTITY_TYPE NOT IN ('HOST', 'API')";
            }
            else if (type != "ALL" && type != "DEFECT")
            {
                statement += " AND ENTITY_TYPE = '" + MySqlHelper.EscapeString(type ?? string.Empty) + "'";
            }
            // "ALL" skips the read-state filter; any other value, such as "N", must match READTYPE
            // exactly.
            if (readType != "ALL")
            {
                statement += " AND READTYPE = '" + MySqlHelper.EscapeString(readType ?? string.Empty) + "'";
            }

            // orderBy is appended raw further down because it cannot be bound or escaped as a
            // value, so it must pass the column check first. An invalid value throws
            // ArgumentException, which the catch logs and rethrows.
            if (!IsAlertListOrderBy(orderBy))
            {
                throw new ArgumentException("Invalid orderBy value : " + orderBy, nameof(orderBy));
            }

            // LEVEL is always filtered and has no "ALL" case; a null level is matched as an empty
            // string.
            statement += " AND LEVEL = '" + MySqlHelper.EscapeString(level ?? string.Empty) + "'";
            statement += " ORDER BY  " + orderBy + ") R1 LIMIT " + limit + " OFFSET " + offset + "";
            _logger.LogInformation("GetAlertList statement : " + statement);

            using (var dt = await _dbContext.Dt(statement))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        Alert model = new Alert();                        
                        model.UserName = row["USERNAME"].ToString();
                        model.Id = row["ALERT_ID"].ToString();
                        model.Level = row["LEVEL"].ToString();
                        model.EntityType = row["ENTITY_TYPE"].ToString();
                        model.EntityKey = row["ENTITY_KEY"].ToString();
                        model.Description = row["DESCRIPTION"].ToString();
                        // CREATED_DATE is returned in whatever format DataRow.ToString gives for
                        // the stored value.
                        model.CreatedDate = row["CREATED_DATE"].ToString();
                        model.ReadType = row["READTYPE"].ToString();

                        modelList.Add(model);
                    }
                }
            }

            _logger.LogInformation("GetAlertList : Ended");
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAlertList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            throw;
        }

        return modelList;
    }

    /// <summary>
    /// 알림 목록 정렬 조건 확인 (조회 컬럼 + ASC/DESC)
    /// </summary>
    private static bool IsAlertListOrderBy(string orderBy)
    {
        // A null, empty or whitespace-only orderBy is rejected outright.
        if (string.IsNullOrWhiteSpace(orderBy)) return false;

        string[] columns = { "ALERT_ID", "USERNAME", "LEVEL", "ENTITY_TYPE", "ENTITY_KEY", "DESCRIPTION", "CREATED_DATE", "READTYPE" };
        // Each comma-separated term must be one of the selected columns, optionally followed by
        // ASC or DESC, compared case-insensitively. "CREATED_DATE desc, LEVEL" passes;
        // "CREATED_DATE DESC NULLS" fails because it has three parts, and "LEVEL+0" fails the
        // column check.
        foreach (string term in orderBy.Split(','))
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs
            // of spaces, so "  LEVEL   ASC " yields two parts. An empty term, as in
            // "LEVEL,,ALERT_ID", yields zero parts and fails.
            string[] parts = term.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Length > 2) return false;
            if (!columns.Contains(parts[0], StringComparer.OrdinalIgnoreCase)) return false;
            if (parts.Length == 2
                && !parts[1].Equals("ASC", StringComparison.OrdinalIgnoreCase)
                && !parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)) return false;
        }
        // The method reaches true only when every term has passed all three checks.
        return true;
    }
    #endregion
}
