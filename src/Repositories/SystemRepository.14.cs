/*
 * Reads host inventory and Whatap monitoring figures for the repository: active host rows come
 * from a MySQL table, stored server summaries are read back as JSON, and live server and APM
 * figures are fetched through the shared _whatapClient. Each live method reads the tool setting,
 * points _whatapClient at the configured Whatap URL, takes the project list from the memory cache
 * key "WhatapProjectInfoList", and calls the client synchronously once per project. For SMS
 * projects, CPU history is gathered per active server and reduced to one rounded average and
 * several maxima. The live methods log errors and return whatever they built; the host and
 * stored-summary reads log and rethrow.
 */
using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models;
using Backend.Models.SystemDTO;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Quartz;
using System.Data;
using System.Text;

namespace Backend.Repositories;

public partial class SystemRepository : ISystemRepository
{
    /// <summary>
    /// This function is used to GetHostListAsync.
    /// </summary>
    public async Task<List<Backend.Models.SystemDTO.Host>> GetHostListAsync(string connectionString)
    {
        // Returns every APIRUN_HOST row whose ACTIVE flag is 'Y' as a Host model, with each column
        // copied as a string; an empty result gives an empty list, not null.
        _logger.LogDebug("GetHostListAsync : Started");
        List<Backend.Models.SystemDTO.Host> modelList = new();
        // Uses its own connection built from the caller's connection string rather than the shared
        // _dbContext, so hosts can be read from any database the caller names.
        using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString)) // Host DB Connection
        {
            try
            {
                string statement = @"SELECT TYPE, HOSTNAME, IP_ADDR, PORT, ALIAS, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, OS_VERSION, CPU_NUM, MEMORY_SIZE, DISK_INFO, NETWORK_INFO, SERVICE_PORT, SERVICE_LIST, ACTIVE, KEYFILE FROM APIRUN_HOST WHERE ACTIVE = 'Y'";
                _logger.LogDebug("GetHostListAsync statement : {statement}", statement);
                using (DataTable dt = await dc.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Backend.Models.SystemDTO.Host model = new();
                            model.Type = row["TYPE"].ToString();
                            model.HostName = row["HOSTNAME"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.Port = row["PORT"].ToString();
                            model.Alias = row["ALIAS"].ToString();
                            model.UserName = row["USERNAME"].ToString();
                            model.Password = row["PASSWORD"].ToString();
                            model.DbUserName = row["DB_USERNAME"].ToString();
                            model.DbPassword = row["DB_PASSWORD"].ToString();
                            model.OSVersion = row["OS_VERSION"].ToString();
                            model.CpuNum = row["CPU_NUM"].ToString();
                            model.MemorySize = row["MEMORY_SIZE"].ToString();
                            model.DiskInfo = row["DISK_INFO"].ToString();
                            model.NetworkInfo = row["NETWORK_INFO"].ToString();
                            model.ServicePort = row["SERVICE_PORT"].ToString();
                            // SERVICE_LIST is stored with semicolons but exposed with commas, e.g.
                            // "80;443;3306" becomes "80,443,3306".
                            model.ServiceList = row["SERVICE_LIST"].ToString().Replace(";", ",");
                            model.Active = row["ACTIVE"].ToString();
                            model.KeyFile = row["KEYFILE"].ToString();
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogDebug("GetHostListAsync : Ended");
            }
            catch (Exception ex)
            {
                // Because of operator precedence, this logs only the inner exception's message
                // when there is one, and otherwise the outer message followed by its stack trace.
                _logger.LogError("GetHostListAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        return modelList;
    }


    /// <summary>
    /// Builds one usage summary per Whatap SMS project from the last six seconds of server
    /// statistics; projects whose server info is null, or whose servers yield no statistics, are
    /// left out of the result.
    /// </summary>
    public List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummary(string connectionString)
    {
        List<WhatApServerUsageSummary> modelList = new();
        List<ServerStatistics> cpuList = new();
        List<float> avgCpuUsageList = new();
        List<float> maxCpuUsageList = new();
        List<float> maxMemoryUsageList = new();
        List<float> inNetUsageList = new();
        List<float> outNetUsageList = new();
        // Both bounds use local time in the format the client is given, e.g. at 10:00:06 the
        // window is "… 10:00:00" to "… 10:00:06".
        string startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddSeconds(-6));
        string endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
        try
        {
            var tool = GetToolSetting(connectionString);
            if (tool.Monitoring == "Whatap")
            {
                // _whatapClient is shared state, so its URL must be set here before any client
                // call below.
                _whatapClient.WhatApUrl = tool.WhatapUrl;
                // When this key is absent the out value is null, so the Data access below throws
                // into the catch and the method returns an empty list.
                _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList projectList);
                // serverFilterList keeps the value read here; on a miss it stays null for this
                // whole call, so no server is filtered out until a later call finds the cached
                // entry.
                var isExistsSmsServerFilter = _memoryCache.TryGetValue("whatap-sms-filter", out List<ServerFilter>? serverFilterList);
                if (!isExistsSmsServerFilter)
                {
                    var tsvk = LoadWhatapServerFilterAsync(connectionString);
                    // With a one-day sliding and a one-day absolute expiry, the entry is dropped
                    // at most a day after it was set no matter how often it is read; the size of
                    // 1024 counts against any size limit set on the cache.
                    var cacheOption = new MemoryCacheEntryOptions()
                                                .SetSize(1024L)
                                                .SetSlidingExpiration(TimeSpan.FromDays(1))
                                                .SetAbsoluteExpiration(TimeSpan.FromDays(1));
                    _memoryCache!.Set("whatap-sms-filter", tsvk, cacheOption);
                }
                if (projectList.Data.Count > 0)
                {
                    foreach (Project project in projectList.Data)
                    {
                        // Cleared per project so statistics from the previous project never feed
                        // this project's averages.
                        cpuList.Clear();
                        if (project.ProductType == "SMS")
                        {
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                            // Task.Run(...).Result blocks this thread until the call finishes; a
                            // failure surfaces as an AggregateException, which is why the catch
                            // logs InnerException first.
                            ServerList serverList = Task.Run(async () => await _whatapClient.GetServerInfo(project.ApiToken, project.ProjectCode.ToString())).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                            if (serverList == null)
                                continue;

                            WhatApServerUsageSummary model = new();
                            model.ProjectCode = serverList.Pcode.ToString();
                            model.Name = serverList.Pname;
                            model.Timezone = serverList.Timezone.ToString();
                            model.RegionName = serverList.RegionName;
                            // Count is the number of active servers in the project, whether or not
                            // they later pass the filter or return statistics.
                            model.Count = serverList.Values.Count > 0 ? int.Parse(serverList.Values.Where(x => x.IsActive).Count().ToString()) : 0;
                            foreach (var server in serverList.Values)
                            {
                                // Only active servers whose listing belongs to the project being
                                // processed are queried.
                                if (server.IsActive && serverList.Pcode == project.ProjectCode)
                                {
                                    // A server is skipped when any filter entry for this project
                                    // code has a Filter string that does not occur in the server
                                    // name, e.g. Filter "web" skips "db01" but keeps "web01".
                                    if (serverFilterList != null != false
                                        && serverFilterList!.Any(data => server.Oname.Contains(data.Filter) == false && serverList.Pcode.ToString() == data.Pcode)
                                        )
                                    {
                                        continue;
                                    }
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                                    var statisticsData = Task.Run(async () => await _whatapClient.GetServerCpuUsageHistory(project.ApiToken, startDate, endDate, server.Oid, serverList.Pcode.ToString())).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                                    // A server with no statistics or an empty servers array adds
                                    // nothing and is not counted in the averages below.
                                    if (statisticsData == null || statisticsData.servers.Count == 0)
                                    {
                                        continue;
                                    }

                                    // The project code is stamped on the statistics so the
                                    // reduction loop below can match it against the project.
                                    statisticsData.Pcode = int.Parse(model.ProjectCode);
                                    cpuList.Add(statisticsData);
                                    model.ServerCpuUsageListHistoryList.Add(statisticsData);
                                }
                            }

                            // The five sample lists are reused across projects, so they are
                            // cleared before each project's reduction.
                            if (cpuList.Count > 0)
                            {
                                avgCpuUsageList.Clear();
                                maxCpuUsageList.Clear();
                                maxMemoryUsageList.Clear();
                                inNetUsageList.Clear();
                                outNetUsageList.Clear();
                                foreach (ServerStatistics statisticsData in cpuList)
                                {
                                    if (statisticsData.Pcode == project.ProjectCode)
                                    {
                                        // Only the first entry of each response's servers array is
                                        // read; every time sample in it adds one value to each
                                        // list.
                                        foreach (var data in statisticsData.servers[0].timeData)
                                        {
                                            // Each sample is rounded to a whole number before
                                            // being stored, e.g. 37.6 becomes "38" and then 38.
                                            avgCpuUsageList.Add(float.Parse(data.cpu_avg.ToString("F0")));
                                            maxCpuUsageList.Add(float.Parse(data.cpu_max.ToString("F0")));
                                            maxMemoryUsageList.Add(float.Parse(data.memory_pused.ToString("F0")));
                                            // Traffic is divided by 1024 twice, scaled by
                                            // 8.388608, then rounded, e.g. 1048576 gives 8.388608
                                            // and then 8.
                                            inNetUsageList.Add(float.Parse((data.trafficIn / 1024.0 / 1024.0 * 8.388608).ToString("F0")));
                                            outNetUsageList.Add(float.Parse((data.trafficOut / 1024.0 / 1024.0 * 8.388608).ToString("F0")));
                                        }
                                    }
                                }
                                // The average is taken over already-rounded samples and rounded
                                // again with Math.Round's default to-even rule, e.g. samples 30
                                // and 43 average 36.5 and give 36.
                                model.AvgCpuUsage = avgCpuUsageList.Count > 0 ? double.Parse(Math.Round(avgCpuUsageList.Average()).ToString("F0")) : 0;
                                model.MaxCpuUsage = maxCpuUsageList.Count > 0 ? double.Parse(Math.Round(maxCpuUsageList.Max()).ToString("F0")) : 0;
                                model.MaxMemoryUsage = maxMemoryUsageList.Count > 0 ? double.Parse(Math.Round(maxMemoryUsageList.Max()).ToString("F0")) : 0;
                                // Traffic maxima are kept as whole-number strings, and "0" when
                                // there were no samples.
                                model.MaxTrafficInUsage = inNetUsageList.Count > 0 ? Math.Round(inNetUsageList.Max()).ToString("F0") : "0";
                                model.MaxTrafficOutUsage = outNetUsageList.Count > 0 ? Math.Round(outNetUsageList.Max()).ToString("F0") : "0";
                                modelList.Add(model);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so callers receive the summaries completed
            // before the failure.
            _logger.LogError("GetRealTimeWhatApServerUsageSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
        }
        return modelList;
    }

    /// <summary>
    /// Finds the first active project database whose tool setting is Whatap and builds one-minute
    /// SMS summaries for it; Timestamp is set on each summary.
    /// </summary>
    public List<WhatApServerUsageSummary> GetRealTimeWhatApServerUsageSummaryAll()
    {
        List<WhatApServerUsageSummary> modelList = new();
        List<ServerStatistics> cpuList = new();
        List<float> avgCpuUsageList = new();
        List<float> maxCpuUsageList = new();
        List<float> maxMemoryUsageList = new();
        List<float> inNetUsageList = new();
        List<float> outNetUsageList = new();
        // The window here is the last minute instead of the last six seconds used by the
        // per-connection variant.
        string startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMinutes(-1));
        string endDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

        try
        {
            List<string> projectList = new();
            // The "systemdb" connection string is the base that each project database name is
            // appended to below.
            var systemConnString = _userOption.GetConnectionSettings("systemdb");
            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(systemConnString))
            {
                // The connection is opened and closed synchronously around the single project-list
                // query.
                dc.OpenConnectionSync();
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                // Each returned entry is used as a database name when building the per-project
                // connection string.
                projectList = Task.Run(async () => await dc.GetActiveProjectList(string.Empty)).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                dc.CloseConnectionSync();
            }
            if (projectList.Count > 0)
            {
                foreach (var databaseName in projectList)
                {
                    StringBuilder connectionString = new StringBuilder();
                    connectionString.Append(systemConnString);
                    // The name is appended directly with no separator, so the base connection
                    // string must already end in one for the result to parse.
                    connectionString.Append("database=" + databaseName);
                    var tool = GetToolSetting(connectionString.ToString());
                    if (tool.Monitoring == "Whatap")
                    {
                        _whatapClient.WhatApUrl = tool.WhatapUrl;
                        // The project list comes from the same cache key for every database; the
                        // database only decides the tool setting and the filters.
                        _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList projectListHistory);
                        if (projectListHistory.Data.Count > 0)
                        {
                            foreach (Project projectHistory in projectListHistory.Data)
                            {
                                cpuList.Clear();
                                if (projectHistory.ProductType == "SMS")
                                {
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                                    // Filters are loaded fresh for each SMS project here, and this
                                    // method does not place them in the cache.
                                    List<ServerFilter>? serverFilterList = Task.Run(async () => await LoadWhatapServerFilterAsync(connectionString.ToString())).Result;
                                    ServerList serverListHistory = Task.Run(async () => await _whatapClient.GetServerInfo(projectHistory.ApiToken, projectHistory.ProjectCode.ToString())).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                                    if (serverListHistory == null)
                                        continue;
                                    WhatApServerUsageSummary modelHistory = new();
                                    modelHistory.ProjectCode = serverListHistory.Pcode.ToString();
                                    modelHistory.Name = serverListHistory.Pname;
                                    modelHistory.Timezone = serverListHistory.Timezone.ToString();
                                    modelHistory.RegionName = serverListHistory.RegionName;
                                    // Unlike the six-second variant, Count only includes active
                                    // servers whose OsStatus is "ok".
                                    modelHistory.Count = serverListHistory.Values.Count > 0 ? int.Parse(serverListHistory.Values.Where(x => x.IsActive && x.OsStatus == "ok").Count().ToString()) : 0;
                                    foreach (var server in serverListHistory.Values)
                                    {
                                        if (server.IsActive && serverListHistory.Pcode == projectHistory.ProjectCode)
                                        {
                                            // Each Filter is split on commas; a server is skipped
                                            // when, for some entry with this project code, none of
                                            // the parts occur in its name, e.g. "web,api" skips
                                            // "db01" but keeps "api02".
                                            if (serverFilterList != null != false
                                                && serverFilterList!.Any(data => data.Filter.Split(',').All(data1 => server.Oname.Contains(data1) == false) && serverListHistory.Pcode.ToString() == data.Pcode)
                                                )
                                            {
                                                continue;
                                            }
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                                            var statisticsData = Task.Run(async () => await _whatapClient.GetServerCpuUsageHistory(projectHistory.ApiToken, startDate, endDate, server.Oid, serverListHistory.Pcode.ToString())).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                                            if (statisticsData == null || statisticsData.servers.Count == 0)
                                            {
                                                continue;
                                            }

                                            statisticsData.Pcode = int.Parse(modelHistory.ProjectCode);
                                            cpuList.Add(statisticsData);
                                            modelHistory.ServerCpuUsageListHistoryList.Add(statisticsData);
                                        }
                                    }

                                    if (cpuList.Count > 0)
                                    {
                                        avgCpuUsageList.Clear();
                                        maxCpuUsageList.Clear();
                                        maxMemoryUsageList.Clear();
                                        inNetUsageList.Clear();
                                        outNetUsageList.Clear();
                                        foreach (ServerStatistics statisticsData in cpuList)
                                        {
                                            if (statisticsData.Pcode == projectHistory.ProjectCode)
                                            {
                                                // As above, only the first servers entry of each
                                                // response is sampled.
                                                foreach (var data in statisticsData.servers[0].timeData)
                                                {
                                                    avgCpuUsageList.Add(float.Parse(data.cpu_avg.ToString("F0")));
                                                    maxCpuUsageList.Add(float.Parse(data.cpu_max.ToString("F0")));
                                                    maxMemoryUsageList.Add(float.Parse(data.memory_pused.ToString("F0")));
                                                    inNetUsageList.Add(float.Parse((data.trafficIn / 1024.0 / 1024.0 * 8.388608).ToString("F0")));
                                                    outNetUsageList.Add(float.Parse((data.trafficOut / 1024.0 / 1024.0 * 8.388608).ToString("F0")));
                                                }
                                            }
                                        }
                                        modelHistory.AvgCpuUsage = avgCpuUsageList.Count > 0 ? double.Parse(Math.Round(avgCpuUsageList.Average()).ToString("F0")) : 0;
                                        modelHistory.MaxCpuUsage = maxCpuUsageList.Count > 0 ? double.Parse(Math.Round(maxCpuUsageList.Max()).ToString("F0")) : 0;
                                        modelHistory.MaxMemoryUsage = maxMemoryUsageList.Count > 0 ? double.Parse(Math.Round(maxMemoryUsageList.Max()).ToString("F0")) : 0;
                                        modelHistory.MaxTrafficInUsage = inNetUsageList.Count > 0 ? Math.Round(inNetUsageList.Max()).ToString("F0") : "0";
                                        modelHistory.MaxTrafficOutUsage = outNetUsageList.Count > 0 ? Math.Round(outNetUsageList.Max()).ToString("F0") : "0";
                                        // Timestamp records when the summary was built, in local
                                        // time.
                                        modelHistory.Timestamp = DateTime.Now;
                                        modelList.Add(modelHistory);
                                    }
                                }
                            }
                            // Processing stops after the first database whose tool setting is
                            // Whatap, so any later databases in the list are not examined.
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // As in the other variant, errors are logged and the partial list is returned.
            _logger.LogError("GetRealTimeWhatApServerUsageSummaryAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
        }
        return modelList;
    }

    /// <summary>
    /// This function is used to GetWhatApServerUsageSummary.
    /// </summary>
    public async Task<List<WhatApServerUsageSummary>> GetWhatApServerUsageSummaryAsync(string execDate, string testName, string testType)
    {
        // Reads one stored summary set for an execution date and test type from APIRUN_WHATAP_SMS
        // and deserializes its DATA column; with no row the empty list is returned, and with
        // several rows only the first is used.
        _logger.LogInformation("GetWhatApServerUsageSummaryAsync : Started");

        // Initialize the output.
        List<WhatApServerUsageSummary> modelList = new();

        // The filter values have backslashes doubled before single quotes are doubled, so e.g.
        // O'Brien becomes O''Brien inside the literal and a trailing backslash cannot escape the
        // closing quote.
        try
        {
            // Prepare the select statement.
            string statement = "SELECT DATA FROM APIRUN_WHATAP_SMS WHERE 1 = 1 AND EXECDATE = '" + execDate?.Replace("\\", "\\\\").Replace("'", "''") + "' AND TESTTYPE = '" + testType?.Replace("\\", "\\\\").Replace("'", "''") + "'";

            // Log the statement.
            _logger.LogInformation("GetWhatApServerUsageSummaryAsync statement : " + statement);

            // Execute the SQL statement.
            using (DataTable dt = await _dbContext.Dt(statement))
            {
                // Check for rows.
                if (dt.Rows.Count > 0)
                {
                    // Deserialize the data.
                    modelList = JsonConvert.DeserializeObject<List<WhatApServerUsageSummary>>(dt.Rows[0]["DATA"].ToString());
                }
            }

            // Log the result.
            _logger.LogInformation("GetWhatApServerUsageSummaryAsync : Ended");
        }
        catch (Exception ex)
        {
            // Log the error.
            _logger.LogError("GetWhatApServerUsageSummaryAsync Error : " + ex.Message);

            // Propagate the error.
            throw;
        }

        // Return the result.
        return modelList;
    }

    /// <summary>
    /// Builds one live summary per Whatap APM project from the client's spot detail; a project
    /// whose detail is null is left out.
    /// </summary>
    public List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringList(string connectionString)
    {
        List<WhatApApmUsageSummary> modelList = new();

        _logger.LogInformation("GetRealTimeWhatapApmMonitoringList started");

        try
        {
            // When the monitoring tool is not Whatap, no call is made and the empty list is
            // returned.
            var tool = GetToolSetting(connectionString);
            if (tool.Monitoring == "Whatap")
            {
                _whatapClient.WhatApUrl = tool.WhatapUrl;
                // As in the server summaries, a missing cache entry leaves projectList null, and
                // the exception ends in the catch with an empty list.
                _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList projectList);
                if (projectList.Data.Count > 0)
                {
                    foreach (Project project in projectList.Data)
                    {
                        if (project.ProductType == "APM")
                        {
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
                            // The model is created before the detail request, but it is only added
                            // once a non-null detail is returned.
                            WhatApApmUsageSummary model = new WhatApApmUsageSummary();
                            model.ProjectCode = project.ProjectCode.ToString();
                            model.ProjectName = project.ProjectName;
                            var whatapSpotDetail = Task.Run(async () => await _whatapClient.GetApmSpotDetail(project.ApiToken, project.ProjectCode.ToString())).Result;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits
                            if (whatapSpotDetail == null)
                                continue;
                            // Missing text fields become "0" and missing numeric fields become 0,
                            // so the dashboard always gets a value.
                            model.ActiveAgent = string.IsNullOrEmpty(whatapSpotDetail.act_agent) ? "0" : whatapSpotDetail.act_agent;
                            model.Host = string.IsNullOrEmpty(whatapSpotDetail.host) ? "0" : whatapSpotDetail.host;
                            // CPU keeps two decimals, e.g. "12.3456" becomes 12.35, while TPS and
                            // response time below are rounded to whole numbers.
                            model.CpuUsage = string.IsNullOrEmpty(whatapSpotDetail.cpu) ? 0 : Math.Round(float.Parse(whatapSpotDetail.cpu), 2);
                            model.ActiveUser = string.IsNullOrEmpty(whatapSpotDetail.user) ? 0 : int.Parse(whatapSpotDetail.user);
                            model.Tps = string.IsNullOrEmpty(whatapSpotDetail.tps) ? 0 : Math.Round(float.Parse(whatapSpotDetail.tps));
                            model.Rt = string.IsNullOrEmpty(whatapSpotDetail.rtime) ? 0 : Math.Round(float.Parse(whatapSpotDetail.rtime));
                            // ExecDate holds only the local time of day when the sample was taken,
                            // e.g. "14:05:09".
                            model.ExecDate = string.Format("{0:HH:mm:ss}", DateTime.Now);
                            // The project's API token is carried on each model with the figures.
                            model.ApiToken = project.ApiToken;
                            // These fields must be integer text; a value such as "3.5" throws, and
                            // the catch then returns only the projects finished before it.
                            model.ThreadPoolActive = string.IsNullOrEmpty(whatapSpotDetail.threadpool_active) ? 0 : int.Parse(whatapSpotDetail.threadpool_active);
                            model.ThreadPoolQueue = string.IsNullOrEmpty(whatapSpotDetail.threadpool_queue) ? 0 : int.Parse(whatapSpotDetail.threadpool_queue);
                            model.DbConnTotal = string.IsNullOrEmpty(whatapSpotDetail.dbconn_total) ? 0 : int.Parse(whatapSpotDetail.dbconn_total);
                            model.DbConnActive = string.IsNullOrEmpty(whatapSpotDetail.dbconn_act) ? 0 : int.Parse(whatapSpotDetail.dbconn_act);
                            model.DbConnIdle = string.IsNullOrEmpty(whatapSpotDetail.dbconn_idle) ? 0 : int.Parse(whatapSpotDetail.dbconn_idle);
                            modelList.Add(model);
                        }
                    }
                }
            }
            _logger.LogInformation("GetRealTimeWhatapApmMonitoringList ended");
        }

        catch (Exception ex)
        {
            // Only the message is logged and the exception is not rethrown, so callers get the
            // partial list.
            _logger.LogError("GetRealTimeWhatapApmMonitoringList Error : " + ex.Message);
        }
        return modelList;
    }
}
