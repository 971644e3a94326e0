/*
 * Gathers monitoring data in four ways: live Whatap APM snapshots for the projects held in the
 * memory cache, averaged and time-bucketed APM rows read from APIRUN_WHATAP_APM, live CPU, load,
 * memory, disk and network readings from hosts over SSH or a Windows agent, and Whatap SMS filter
 * rows. Two pieces of state are shared. The Whatap client's base URL is set from tool settings
 * before any Whatap call, and the cached "WhatapProjectInfoList" supplies project codes and API
 * tokens. The real-time methods block on async calls, log failures and return whatever rows they
 * collected. The async methods log and rethrow. ToSqlDateTime normalizes caller dates before they
 * are placed in SQL.
 */
using Backend.Helpers;
using Microsoft.Extensions.Caching.Memory;
using System.Data;
using System.Text;
using Backend.Helpers.Integration;
using Backend.Models.SystemDTO;
using Backend.Helpers.Quartz;
using Backend.Helpers.Exceptions;
using System.Diagnostics;
using System.Data.Common;
using System.Globalization;

namespace Backend.Repositories
{
    /// <summary>
    /// 시스템 관련 RepositoryImpl 클래스
    /// 2023-09-26
    /// </summary>
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// 실시간 Whatap APM 모니터링 리스트 전체 가져오기
        /// 2025-03-13
        /// </summary>
        /// <returns></returns>
        public List<WhatApApmUsageSummary> GetRealTimeWhatapApmMonitoringListAll()
        {
            // The list is created before the try so that rows built before a failure are still
            // returned, because the catch below logs and does not rethrow.
            List<WhatApApmUsageSummary> usageSummaryList = new List<WhatApApmUsageSummary>();
            try
            {
                _logger.LogDebug($"GetRealTimeWhatapApmMonitoringList started");
               
                // Both bounds are local time and cover the last five minutes. A call at 10:07:30
                // gives 10:02:30 to 10:07:30. Every exception history request below uses this
                // window.
                string startDate = $"{DateTime.Now.AddMinutes(-5):yyyy-MM-dd HH:mm:ss}";
                string endDate = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                List<string> projectList = new List<string>();
                // The systemdb connection string is used twice: as is for the active project list,
                // and with a database name appended for each project's tool settings.
                string connectionString = _userOption.GetConnectionSettings("systemdb");
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    dc.OpenConnectionSync();
                    // Task.Run(...).Result blocks this thread until the query finishes, and a
                    // failure surfaces as an AggregateException that the outer catch logs.
                    projectList = Task.Run(async () => await dc.GetActiveProjectList(string.Empty)).Result;
                    dc.CloseConnectionSync();
                }

                // 프로젝트 리스트가 존재한다면
                if (projectList.Count > 0)
                {
                    foreach (string project in projectList)
                    {
                        StringBuilder sb2 = new StringBuilder();
                        sb2.Append(connectionString);
                        // The project name is appended with no separator of its own, so the
                        // systemdb connection string must already end in one, such as ';', for the
                        // result to name that project's database.
                        sb2.Append(@"database=" + project.ToString());

                        ToolSetting toolSetting = GetToolSetting(sb2.ToString());

                        // Only a project whose Monitoring setting is exactly "Whatap"
                        // (case-sensitive) starts the APM collection. Other projects are passed
                        // over.
                        if (toolSetting.Monitoring == "Whatap")
                        {
                            // The shared client's base URL is set from this project's settings
                            // before the spot detail and exception history calls, so those calls
                            // go to this URL.
                            _whatapClient.WhatApUrl = toolSetting.WhatapUrl;

                            // The Whatap project list is read from the memory cache under the same
                            // key GetWhatApApmUsageSummaryAsync uses. Each entry carries a code, a
                            // name, a product type and an API token.
                            _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList? projectInfoList);


                            if (projectInfoList.Data.Count > 0)
                            {
                                foreach (Project pj in projectInfoList.Data)
                                {
                                    // Only cached entries whose product type is exactly "APM"
                                    // produce a row.
                                    if (pj.ProductType == "APM")
                                    {
                                        WhatApApmUsageSummary model = new WhatApApmUsageSummary();
                                        model.ProjectCode = pj.ProjectCode.ToString();
                                        model.ProjectName = pj.ProjectName;

                                        //실시간 Apm 모니터링 리스트 가져오기
                                        WhatapSpotDetail? spotDetail = Task.Run(async () => await _whatapClient.GetApmSpotDetail(pj.ApiToken, pj.ProjectCode.ToString())).Result;
                                        // A project with no spot detail is skipped entirely. It
                                        // gets no row and no exception count request.
                                        if (spotDetail == null)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // Agent and host counts are kept as text, and empty
                                            // values become "0".
                                            model.ActiveAgent = string.IsNullOrEmpty(spotDetail.act_agent) ? "0" : spotDetail.act_agent;
                                            model.Host = string.IsNullOrEmpty(spotDetail.host) ? "0" : spotDetail.host;
                                            // Empty text becomes 0. Otherwise float.Parse uses the
                                            // current culture and Math.Round keeps two decimals,
                                            // so "12.3456" gives 12.35. Non-numeric text throws
                                            // and ends the whole run through the outer catch.
                                            model.CpuUsage = string.IsNullOrEmpty(spotDetail.cpu) ? 0 : Math.Round(float.Parse(spotDetail.cpu), 2);
                                            model.ActiveUser = string.IsNullOrEmpty(spotDetail.user) ? 0 : Int32.Parse(spotDetail.user);
                                            // Tps and Rt round to whole numbers using Math.Round's
                                            // default to-even rule: "47.6" gives 48 and "2.5"
                                            // gives 2.
                                            model.Tps = string.IsNullOrEmpty(spotDetail.tps) ? 0 : Math.Round(float.Parse(spotDetail.tps));
                                            model.Rt = string.IsNullOrEmpty(spotDetail.rtime) ? 0 : Math.Round(float.Parse(spotDetail.rtime));
                                            // ExecDate keeps only the local time of day. The
                                            // Timestamp set below carries the full DateTime.
                                            model.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                            model.ApiToken = pj.ApiToken;
                                        }

                                        //예외건수 가져오기
                                        WhatApExceptionHistory? exceptionList = Task.Run(async () => await _whatapClient.GetApmExceptionHistory(pj.ApiToken, startDate, endDate, pj.ProjectCode.ToString())).Result;
                                        // When the history call returns null, ExceptionCount keeps
                                        // its default.
                                        if (exceptionList != null)
                                        {
                                            model.ExceptionCount = exceptionList == null ? 0 : exceptionList.total;
                                        }

                                        // 타임스탬프 추가
                                        model.Timestamp = DateTime.Now;

                                        // 쓰레드풀 및 DB 연결풀 정보 추가
                                        model.ThreadPoolActive = string.IsNullOrEmpty(spotDetail.threadpool_active) ? 0 : float.Parse(spotDetail.threadpool_active);
                                        model.ThreadPoolQueue = string.IsNullOrEmpty(spotDetail.threadpool_queue) ? 0 : float.Parse(spotDetail.threadpool_queue);
                                        model.DbConnTotal = string.IsNullOrEmpty(spotDetail.dbconn_total) ? 0 : float.Parse(spotDetail.dbconn_total);
                                        model.DbConnActive = string.IsNullOrEmpty(spotDetail.dbconn_act) ? 0 : float.Parse(spotDetail.dbconn_act);
                                        model.DbConnIdle = string.IsNullOrEmpty(spotDetail.dbconn_idle) ? 0 : float.Parse(spotDetail.dbconn_idle);

                                        // Each APM project adds one row.
                                        usageSummaryList.Add(model);
                                    }
                                }
                            }
                            // The break ends the outer project loop after the first project
                            // configured for Whatap, so the cached APM list is turned into rows at
                            // most once per call.
                            break;
                        }
                    }
                }
                _logger.LogDebug($"GetRealTimeWhatapApmMonitoringList ended");
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is swallowed, and the caller receives
                // the rows built before the failure.
                _logger.LogError("GetRealTimeWhatapApmMonitoringList Error : " + ex.Message);
            }
            return usageSummaryList;
        }

        /// <summary>
        /// Whatap Apm 사용률 요약 가져오기 
        /// 2023-09-26
        /// </summary>
        /// <returns></returns>
        public async Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageSummaryAsync(string startDate, string endDate)
        {
            _logger.LogInformation($"GetWhatApApmUsageSummaryAsync : Started");

            List<WhatApApmUsageSummary> modelList = new List<WhatApApmUsageSummary>();

            //Whatap 환경설정
            ToolSetting toolSetting = await GetToolSettingAsync();
            // The URL is set before the query because the per-row exception history calls below
            // depend on it.
            _whatapClient.WhatApUrl = toolSetting.WhatapUrl;

            // Whatap 프로젝트 리스트 조회
            _memoryCache.TryGetValue("WhatapProjectInfoList", out ProjectList? projectList);

            try
            {
                // Both bounds are converted to yyyy-MM-dd HH:mm:ss, so only a formatted date is
                // placed in the SQL. Unparseable input throws, is logged and is rethrown.
                string execStartDate = ToSqlDateTime(startDate);
                string execEndDate = ToSqlDateTime(endDate);
                // BETWEEN includes both ends, and one averaged row is returned per project.
                // ROUND(...,0) makes each average whole: cpu samples 30, 40 and 41 average 37, so
                // the Math.Round(..., 2) calls below leave the value unchanged.
                string statement = $@" SELECT  project_code, project_name, ROUND(AVG(active_agent),0) AS active_agent, ROUND(AVG(host),0) AS host, ROUND(AVG(cpu_usage),0) AS cpu_usage, ROUND(AVG(active_user),0) AS active_user, ROUND(AVG(tps),0) AS tps, ROUND(AVG(rt),0) AS rt, ROUND(AVG(threadpool_active),0) AS threadpool_active, ROUND(AVG(threadpool_queue),0) AS threadpool_queue, ROUND(AVG(dbpool_total),0) AS dbpool_total, ROUND(AVG(dbpool_active),0) AS dbpool_active, ROUND(AVG(dbpool_idle),0) AS dbpool_idle FROM APIRUN_WHATAP_APM A  WHERE EXEC_DATE BETWEEN '{execStartDate}' AND '{execEndDate}' GROUP BY project_code, project_name";
                _logger.LogInformation($"GetWhatApApmUsageSummaryAsync statement : {statement}");

                // Dt runs the statement on the injected context. The using disposes the table once
                // every row has been copied into models.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if(dt.Rows.Count > 0)
                    {
                        foreach(DataRow dr in dt.Rows)
                        {
                            WhatApApmUsageSummary model = new WhatApApmUsageSummary();
                            model.ProjectCode = dr["project_code"].ToString();
                            model.ProjectName = dr["project_name"].ToString();
                            model.ActiveAgent = dr["active_agent"].ToString();
                            model.Host = dr["host"].ToString();
                            model.CpuUsage = Math.Round(float.Parse(dr["cpu_usage"].ToString()), 2);
                            // A NULL average reads as an empty string, which Int32.Parse rejects,
                            // and the method then logs and rethrows.
                            model.ActiveUser = Int32.Parse(dr["active_user"].ToString());
                            model.Tps = Math.Round(float.Parse(dr["tps"].ToString()),2);
                            // Each row is next matched to the cached Whatap project by numeric
                            // code to get its API token. The exception history is then requested
                            // with the caller's original startDate and endDate strings, not the
                            // normalized ones.
                            model.Rt = Math.Round(float.Parse(dr["rt"].ToString()), 2);

                            //Whatap API Key 가져오기
                            Project project = projectList.Data.Find(x => x.ProjectCode == Int32.Parse(model.ProjectCode));
                            //예외건수 가져오기
                            WhatApExceptionHistory exceptionList = await _whatapClient.GetApmExceptionHistory(project.ApiToken, startDate, endDate, model.ProjectCode);
                            // A null history leaves ExceptionCount at its default.
                            if (exceptionList != null)
                            {
                                model.ExceptionCount = exceptionList == null ? 0 : exceptionList.total;
                            }

                            // 쓰레드풀 및 DB 연결풀 정보 추가
                            model.ThreadPoolActive = string.IsNullOrEmpty(dr["threadpool_active"].ToString()) ? 0 : float.Parse(dr["threadpool_active"].ToString());
                            // The pool columns are the only ones guarded against NULL, which reads
                            // as an empty string; those values default to 0.
                            model.ThreadPoolQueue = string.IsNullOrEmpty(dr["threadpool_queue"].ToString()) ? 0 : float.Parse(dr["threadpool_queue"].ToString());
                            model.DbConnTotal = string.IsNullOrEmpty(dr["dbpool_total"].ToString()) ? 0 : float.Parse(dr["dbpool_total"].ToString());
                            model.DbConnActive = string.IsNullOrEmpty(dr["dbpool_active"].ToString()) ? 0 : float.Parse(dr["dbpool_active"].ToString());
                            model.DbConnIdle = string.IsNullOrEmpty(dr["dbpool_idle"].ToString()) ? 0 : float.Parse(dr["dbpool_idle"].ToString());

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetWhatApApmUsageSummaryAsync : Ended");
            } catch(Exception ex)
            {
                _logger.LogError($"GetWhatApApmUsageSummaryAsync Error : " + ex.Message);
                // Unlike the real-time method, this one rethrows after logging, so callers get the
                // failure instead of a partial list.
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// Whatap Apm 사용률 차트 가져오기 
        /// 2023-09-26
        /// </summary>
        /// <returns></returns>
        public async Task<List<WhatApApmUsageSummary>> GetWhatApApmUsageChartAsync(string projectCode, string startDate, string endDate)
        {
            _logger.LogInformation($"GetWhatApApmUsageChartAsync : Started");

            List<WhatApApmUsageSummary> modelList = new List<WhatApApmUsageSummary>();

            // The span between the raw inputs selects the grouping below. Convert.ToDateTime runs
            // before the try, so an unparseable date throws without the error log below.
            TimeSpan timeDiff = Convert.ToDateTime(endDate) - Convert.ToDateTime(startDate);
            string statement = string.Empty;

            try
            {
                string execStartDate = ToSqlDateTime(startDate);
                string execEndDate = ToSqlDateTime(endDate);
                // Parsing the code as an int means only a number reaches the SQL filter.
                // Non-numeric text throws FormatException, which is logged and rethrown.
                int projectCodeValue = int.Parse(projectCode);

                #region 1. statement
                // 30분 이하일 때 분 단위 조회
                if(timeDiff.TotalMinutes <= 30)
                {
                    // A span of 30 minutes or less returns each stored sample without aggregation,
                    // labelled HH:mm:ss. A negative span, where end is before start, also lands
                    // here and matches no rows.
                    statement = $@" SELECT  project_code, project_name, active_agent AS active_agent, host AS host, active_agent AS active_agent, cpu_usage AS cpu_usage, active_user AS active_user, tps AS tps, rt AS rt, DATE_FORMAT(EXEC_DATE, '%H:%i:%s') AS execTime FROM APIRUN_WHATAP_APM A  WHERE EXEC_DATE BETWEEN '{execStartDate}' AND '{execEndDate}' AND project_code = {projectCodeValue}";
                }
                // 30분 초과 ~ 1시간 이하 30초 단위 조회
                else if(timeDiff.TotalMinutes > 30 && timeDiff.TotalHours <= 1)
                {
                    // A span over 30 minutes and up to exactly one hour averages the samples per
                    // minute, labelled HH:mm, so 60 minutes gives up to 61 points. Exactly 60
                    // minutes falls in this branch, which leaves the next one for spans over an
                    // hour.
                    statement = $@" SELECT  project_code, project_name, ROUND(AVG(active_agent),0) AS active_agent, ROUND(AVG(host),0) AS host, ROUND(AVG(active_agent),0) AS active_agent, ROUND(AVG(cpu_usage),0) AS cpu_usage, ROUND(AVG(active_user),0) AS active_user, ROUND(AVG(tps),0) AS tps, ROUND(AVG(rt),0) AS rt, DATE_FORMAT(EXEC_DATE, '%H:%i') AS execTime FROM APIRUN_WHATAP_APM A  WHERE EXEC_DATE BETWEEN '{execStartDate}' AND '{execEndDate}' AND project_code = {projectCodeValue} GROUP BY DATE_FORMAT(EXEC_DATE, '%H:%i')";
                }
                // 1 시간 이상 
                else if (timeDiff.TotalHours >= 1)
                {
                    // Longer spans average per hour, labelled MM-dd HH. A 10:00 to 13:00 span
                    // touches hours 10 through 13, giving up to four points.
                    statement = $@" SELECT  project_code, project_name, ROUND(AVG(active_agent),0) AS active_agent, ROUND(AVG(host),0) AS host, ROUND(AVG(active_agent),0) AS active_agent, ROUND(AVG(cpu_usage),0) AS cpu_usage, ROUND(AVG(active_user),0) AS active_user, ROUND(AVG(tps),0) AS tps, ROUND(AVG(rt),0) AS rt, DATE_FORMAT(EXEC_DATE, '%m-%d %H') AS execTime FROM APIRUN_WHATAP_APM A  WHERE EXEC_DATE BETWEEN '{execStartDate}' AND '{execEndDate}' AND project_code = {projectCodeValue} GROUP BY DATE_FORMAT(EXEC_DATE, '%m-%d %H')";
                }
                #endregion

                _logger.LogInformation($"GetWhatApApmUsageChartAsync statement : {statement}");

                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            WhatApApmUsageSummary model = new WhatApApmUsageSummary();
                            model.ProjectCode = dr["project_code"].ToString();
                            model.ProjectName = dr["project_name"].ToString();
                            model.ActiveAgent = dr["active_agent"].ToString();
                            model.Host = dr["host"].ToString();
                            model.CpuUsage = Math.Round(float.Parse(dr["cpu_usage"].ToString()), 2);
                            model.ActiveUser = Int32.Parse(dr["active_user"].ToString());
                            model.Tps = Math.Round(float.Parse(dr["tps"].ToString()), 2);
                            model.Rt = Math.Round(float.Parse(dr["rt"].ToString()), 2);
                            // ExecDate holds the bucket label produced by the chosen DATE_FORMAT,
                            // so rows stay in bucket order as the database returns them.
                            model.ExecDate = dr["execTime"].ToString();

                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation($"GetWhatApApmUsageChartAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError($"GetWhatApApmUsageChartAsync Error : " + ex.Message);
                // The error is logged and rethrown, so callers see no partial chart data.
                throw;
            }
            return modelList;
        }

        /// <summary>
        /// The text is parsed with Convert.ToDateTime under the current culture and written back in
        /// a fixed invariant format: a value read as 9:03 in the morning becomes "... 09:03:00".
        /// Unparseable text throws FormatException.
        /// </summary>
        private static string ToSqlDateTime(string value)
        {
            return Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 사용률 Host Agent 모니터링 리스트 가져오기
        /// 2024-01-24
        /// </summary>
        /// <returns></returns>
        public List<HostUsageSummary> GetRealTimeHostUsageSummaryAll()
        {
            // The list is created before the try so that hosts read before a failure are returned,
            // because the catch below only logs.
            List<HostUsageSummary> list = new List<HostUsageSummary>();

            try
            {
                List<string> projectList = new List<string>();
                string connectionString = _userOption.GetConnectionSettings("systemdb");
               
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    dc.OpenConnectionSync();
                    // 프로젝트 리스트 조회
                    projectList = Task.Run(async () => await dc.GetActiveProjectList(string.Empty)).Result;
                    // The connection is closed inside the using, before any per-project work
                    // starts.
                    dc.CloseConnectionSync();
                }

                // 프로젝트 리스트가 존재한다면
                if (projectList.Count > 0)
                {
                    foreach (string project in projectList)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(connectionString);
                        sb.Append(@"database=" + project.ToString());
                        
                        // Settings and hosts both come from the project database named by the
                        // built connection string. Host loading blocks on its async call.
                        ToolSetting toolSetting = GetToolSetting(sb.ToString());
                        List<Models.SystemDTO.Host> hostList = Task.Run(async () => await GetHostListAsync(sb.ToString())).Result;

                        // Only projects whose Monitoring setting is exactly "SSH" and that have at
                        // least one host are polled.
                        if (toolSetting.Monitoring != "SSH" || hostList.Count == 0)
                        {
                            continue;
                        }

                        // These two accumulators are reset for each Linux host below and hold the
                        // summed disk figures.
                        float totalSent = 0;
                        float totalReceived = 0;

                        //StringBuilder 초기
                        StringBuilder sb2 = new StringBuilder();

                        // Windows Agent 헬퍼 생성
                        WindowsAgent windowsAgent = new WindowsAgent();

                        // Each host gets one HostUsageSummary. A host whose type matches neither
                        // Linux nor Windows still adds an empty summary at the end of the loop.
                        foreach (Models.SystemDTO.Host host in hostList)
                        {
                            //여러 서버
                            HostUsageSummary sm = new HostUsageSummary();
                            // Linux 서버일 경우
                            if (host.Type == EnumUtil.HostType.Linux.ToString())
                            {
                                // The using disposes the SSH session even when a command or parse
                                // below throws.
                                using (SshHandler ssh = new SshHandler())
                                {                                   
                                    bool isConnect = false;

                                    // KeyFile 이 없을 경우에는 패스워드로 연결
                                    if (string.IsNullOrEmpty(host.KeyFile))
                                    {
                                        // With no key file, the connection uses the password and
                                        // an empty key path.
                                        isConnect = ssh.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                                        if (!isConnect)
                                        {
                                            // A failed connection throws BizException, which ends
                                            // the whole run. The outer catch logs it and returns
                                            // only the hosts gathered so far.
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }
                                    else
                                    {
                                        // wwwroot 하위경로 입력
                                        string keyFile = host.KeyFile;
                                        // Only the last segment of a backslash path is kept:
                                        // "C:\keys\a.pem" becomes "a.pem". That name is then
                                        // looked up under wwwroot/download/attachment/<project>/.
                                        if (keyFile.Contains("\\"))
                                        {
                                            string[] pathParts = keyFile.Split('\\');
                                            keyFile = pathParts[pathParts.Length - 1];
                                        }
                                        string keyFileFullPath = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "attachment", project, keyFile);

                                        isConnect = ssh.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFileFullPath);
                                        if (!isConnect)
                                        {
                                            throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
                                        }
                                    }
                                    sm.ProjectName = project;
                                    sm.Type = host.Type;
                                    sm.HostName = host.HostName;
                                    sm.IpAddr = host.IpAddr;
                                    sm.Alias = host.Alias;
                                    sm.ExecDate = $"{DateTime.Now:HH:mm:ss}";
                                        
                                    // CPU 사용율
                                    string cpuData = ssh.GetCpuUtilization();
                                    // CPU output is read as "user;system;total;wait". "12;5;20;3"
                                    // gives Total 20, User 12, System 5, Wait 3 and CpuUsageTotal
                                    // "20(<cpu info>)". Each field must be an integer.
                                    sm.CpuUsageTotal = cpuData.Split(';')[2] +"("+ ssh.GetCpuInfo()+")";
                                    sm.Total = int.Parse(cpuData.Split(';')[2]);
                                    sm.User = int.Parse(cpuData.Split(';')[0]);
                                    sm.System = int.Parse(cpuData.Split(';')[1]);
                                    sm.Wait = int.Parse(cpuData.Split(';')[3]);
                                       
                                    // 부하 평균 1min / 5min / 15min
                                    string loadAverage = ssh.GetLoadAverage();
                                    // Load averages arrive as "1min;5min;15min" and are parsed as
                                    // doubles in the current culture.
                                    sm.OneMin = Double.Parse(loadAverage.Split(';')[0]);
                                    sm.FiveMin = Double.Parse(loadAverage.Split(';')[1]);
                                    sm.FiteenMin = Double.Parse(loadAverage.Split(';')[2]);
                                        
                                    // Memory 사용율  
                                    sm.MemoryUsage = double.Parse(ssh.GetMemoryUtilization());
                                    // The text form combines the parsed percentage with the memory
                                    // info string, giving "value(info)".
                                    sm.MemoryUsageTotal = sm.MemoryUsage.ToString() + "("+ ssh.GetMemoryInfo()+")";
                                       
                                    // Disk 사용율 ( Used / All )
                                    string diskDevName = ssh.GetDiskDeviceName();
                                    // Disk output is a comma-separated list of ';'-separated
                                    // entries, and the second and third fields are summed across
                                    // entries. "a;10;100,b;5;50" gives DiskUsage "15/150".
                                    List<string> diskList = ssh.GetDiskUtilization(diskDevName).Split(',').ToList();
                                    totalSent = 0;
                                    totalReceived = 0;
                                    foreach(string disk in diskList)
                                    {
                                        totalSent += float.Parse(disk.Split(';')[1]);
                                        totalReceived += float.Parse(disk.Split(';')[2]);
                                    }     
                                    sm.DiskUsage = totalSent.ToString() + "/" + totalReceived.ToString();
 
                                    // NetWork 사용율 ( TX / RX )
                                    string netDevName = ssh.GetNetworkDeviceName().TrimEnd(':');
                                    // The device name has a trailing ':' trimmed off. The output
                                    // must hold two newline-separated "a;b" samples, or the
                                    // indexing below throws.
                                    string netOutput = ssh.GetNetworkUtilization(netDevName);
                                    List<string> parts = netOutput.Split('\n').ToList();
                                    // The session is closed once every command has run. The
                                    // parsing below uses only the captured text.
                                    ssh.Close();
                                    
                                    string[] nettx01 = parts[0].Split(';');
                                    string tx01 = nettx01[0];
                                    string rx01 = nettx01[1];
                                    string[] nettx02 = parts[1].Split(';');
                                    string tx02 = nettx02[0];
                                    string rx02 = nettx02[1];

                                    // Each value is the second sample minus the first.
                                    // "1000;2000\n1500;2600" gives rx 500 and tx 600, and F0 drops
                                    // decimals, so NetWorkUsage is "500/600".
                                    float rx = float.Parse(tx02) - float.Parse(tx01);
                                    float tx = float.Parse(rx02) - float.Parse(rx01);
                                    
                                    sm.NetWorkUsage = rx.ToString("F0") + "/" + tx.ToString("F0");        
                                }
                            }
                            else if (host.Type == EnumUtil.HostType.Windows.ToString())
                            {
                                // 네트워크 가용성 체크 (윈도우즈 에이전트 먼저 체크 후 로직 중단 및 오류메세지 출력)
                                string hostName = Task.Run(async () => await windowsAgent.GetHostNameAsync(host.IpAddr)).Result;
                                // The hostname request doubles as the reachability check. An empty
                                // answer throws BizException and ends the run, just like a failed
                                // SSH connection.
                                if(string.IsNullOrEmpty(hostName))
                                {
                                    throw new BizException("서버 연결도중에 오류가 발생했습니다. 에이전트가 수행중인지 확인하시기 바랍니다.");
                                }

                                sm.ProjectName = project;
                                sm.Type = host.Type;
                                sm.HostName = host.HostName;
                                sm.IpAddr = host.IpAddr;
                                sm.Alias = host.Alias;
                                sm.ExecDate = $"{DateTime.Now:HH:mm:ss}";

                                // CPU 사용율
                                string cpuUtilization = Task.Run(async () => await windowsAgent.GetCpuUtilizationAsync(host.IpAddr)).Result;
                                string cpuInfo = Task.Run(async () => await windowsAgent.GetCpuInfoAsync(host.IpAddr)).Result;
                                // The agent's CPU string uses the same "user;system;total;wait"
                                // order as the Linux path.
                                sm.CpuUsageTotal = cpuUtilization.Split(';')[2] + "(" + cpuInfo + ")";
                                sm.Total = int.Parse(cpuUtilization.Split(';')[2]);
                                sm.User = int.Parse(cpuUtilization.Split(';')[0]);
                                sm.System = int.Parse(cpuUtilization.Split(';')[1]);
                                sm.Wait = int.Parse(cpuUtilization.Split(';')[3]);
                                        
                                // 부하 평균 1min / 5min / 15min
                                string loadAverage = Task.Run(async () => await windowsAgent.GetLoadAverageAsync(host.IpAddr)).Result;
                                // Unlike the Linux path, Windows load averages go through
                                // int.Parse, so a decimal answer throws and ends the run.
                                sm.OneMin = int.Parse(loadAverage.Split(';')[0]);
                                sm.FiveMin = int.Parse(loadAverage.Split(';')[1]);
                                sm.FiteenMin = int.Parse(loadAverage.Split(';')[2]);
                                        
                                // Memory 사용율   
                                sm.MemoryUsage = double.Parse(Task.Run(async () => await windowsAgent.GetMemoryUtilizationAsync(host.IpAddr)).Result);
                                string memoryInfo = Task.Run(async () => await windowsAgent.GetMemoryInfoAsync(host.IpAddr)).Result;
                                sm.MemoryUsageTotal = sm.MemoryUsage.ToString() + "(" + memoryInfo + ")";

                                // Disk 사용율 ( Used / All )
                                string diskDevName = Task.Run(async () => await windowsAgent.GetDiskDeviceNameAsync(host.IpAddr)).Result; 
                                // The agent's disk usage string is stored as returned, without the
                                // summing done for Linux.
                                sm.DiskUsage = Task.Run(async () => await windowsAgent.GetDiskUtilizationAsync(host.IpAddr, diskDevName)).Result;

                                // PORT 체크에 따른 NetWork 사용율 ( TX / RX )
                                // ServicePort 있을 경우
                                if (!string.IsNullOrEmpty(host.ServicePort))
                                {
                                    // ServicePort is ';'-separated. Each port is probed with a
                                    // timeout argument of 1000, and "port;state," is appended to
                                    // sb2, so "80;443" adds two entries. sb2 is created once per
                                    // project, so entries from several Windows hosts accumulate.
                                    // An empty segment, such as one from a trailing ';', makes
                                    // int.Parse throw.
                                    string[] servicePorts = host.ServicePort.Split(';');
                                    for (int i = 0; i < servicePorts.Length; i++)
                                    {
                                        string port = servicePorts[i];
                                        sb2.Append(port);
                                        sb2.Append(';');
                                        int state = Task.Run(async () => await Util.GetConnectionStatusAsync(host.IpAddr, int.Parse(port), 1000)).Result ? 
                                            (int)EnumUtil.WindowsHostPortState.Ok : (int)EnumUtil.WindowsHostPortState.Fail;         
                                        sb2.Append(state);
                                        sb2.Append(',');
                                    }
                                }   
                                // The agent's network string is stored as returned.
                                sm.NetWorkUsage = Task.Run(async () => await windowsAgent.GetNetworkUtilizationAsync(host.IpAddr, diskDevName)).Result;                        
                            }
                            // A summary is added for every host, including one whose type matched
                            // neither branch.
                            list.Add(sm);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, the stack trace is appended only when there is
                // no inner exception. Otherwise only the inner message is logged, for example from
                // the AggregateException raised by a blocked Task.Run.
                _logger.LogError($"GetRealTimeHostUsageSummary Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
            }
            return list;
        }

        /// <summary>
        /// Whatap 서버 필터 가져오기
        /// 2025-03-19
        /// </summary>
        /// <returns></returns>
        public async Task<List<ServerFilter>> LoadWhatapServerFilterAsync(string connectionString)
        {
            _logger.LogInformation($"LoadWhatapServerFilterAsync : Started");

            List<ServerFilter> serverFilterList = new List<ServerFilter>();
            try
            {
                // The caller supplies the connection string, so the filters come from whichever
                // database it names. The query runs synchronously through DtSync, even though the
                // method is async.
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // The statement has no WHERE clause, so every filter row is read and becomes
                    // one ServerFilter, in the order the database returns them.
                    string statement = "SELECT PCODE, FILTER FROM APIRUN_WHATAP_SMS_FILTER";
                    _logger.LogDebug("GetWhatapServerFilterFromDb statement : " + statement);

                    using (DataTable dt = dc.DtSync(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                ServerFilter serverFilter = new ServerFilter();
                                // Both columns are copied as text, and a NULL value reads as an
                                // empty string.
                                serverFilter.Pcode = dr["PCODE"].ToString();
                                serverFilter.Filter = dr["FILTER"].ToString();
                                serverFilterList.Add(serverFilter);
                            }
                        }
                    }
                }
                _logger.LogInformation($"LoadWhatapServerFilterAsync : Ended");
            }
            catch (Exception  ex)
            {
                _logger.LogError($"LoadWhatapServerFilterAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // The error is logged and rethrown, so callers see no partial filter list.
                throw;
            }
            // An empty table yields an empty list, not null.
            return serverFilterList;
        }
    }
}
