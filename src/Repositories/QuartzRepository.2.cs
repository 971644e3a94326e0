/*
 * Reads project settings and test results from MySQL and collects CPU usage from test agents and
 * from InfluxDB. Most methods open a MySqlDbConnectForQuartz for the call, build a SQL string, and
 * map the resulting DataTable into a model or a string. On failure they log the inner exception's
 * message, or the message plus stack trace when there is no inner exception, and then rethrow.
 * UpdateAgentCpuUsage chains the agent helpers: it probes each agent with
 * GetAgenServiceStatusAsync, reads its usage with GetAgentUsage and writes the value back inside a
 * per-project transaction. GetCpuUsageAsync takes the InfluxDB address and token from
 * GetToolSetting.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Quartz;
using Backend.Models;
using Backend.Models.SystemDTO;
using Backend.Models.SubTestDTO;


using MySql.Data.MySqlClient;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Builds a "startTime=…;endTime=…" string from the first row of the JMeter result summary,
        /// for example "startTime=2024-01-01 10:00:00;endTime=2024-01-01 10:05:00". Returns an
        /// empty string when the summary has no rows.
        /// </summary>
        public async Task<string> GetJMeterTestPeriod(
            string connectionString,
            string projectName,
            string testId,
            string testCase,
            string testType,
            string fileName)
        {
            StringBuilder period = new();

            try
            {
                // The DataTable is disposed when the block ends, so only the two string values are
                // kept from it.
                using (DataTable summary = await GetJMeterTestResultSummary(connectionString, projectName, testId, testCase, testType, "0", fileName))
                {
                    if (summary.Rows.Count != 0)
                    {
                        // Only the first row is read; any later rows in the summary are ignored.
                        DataRow first = summary.Rows[0];

                        period.Append("startTime=");
                        period.Append(first["startTime"].ToString());
                        period.Append(';');
                        period.Append("endTime=");
                        period.Append(first["endTime"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Because ?? binds more loosely than +, the stack trace is appended only when
                // there is no inner exception; otherwise only the inner message is logged.
                _logger.Error("GetJMeterTestPeriod Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return period.ToString();
        }

        /// <summary>
        /// Lists sub-test results for one cycle, optionally narrowed by exact type and by a
        /// substring of the test case. An aggregate row is appended before the rows are mapped to
        /// SubTestList models, and an empty list is returned when nothing matches.
        /// </summary>
        public async Task<List<SubTestList>> ListByCriteriaAsync(
            string connectionString,
            string testType,
            string type,
            string testCase,
            int cycle)
        {
            _logger.Info("GetSubTestList : Started");

            List<SubTestList> modelList = new();

            // The sub-test table, its key column and the prefix of the target columns on
            // APIRUN_TEST all vary with testType, so the same query shape serves every test type.
            string tableName = Util.GetSubTestTableName(testType);
            string primaryKey = Util.GetSubTestPrimaryKey(testType);
            string columnPrefix = Util.GetSubTestColumnName(testType);

            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // APIRUN_TEST (A) holds the targets and B holds the per-cycle actuals. Only
                    // tests with usetype 'Y' are included. The cycle is an int, so it is
                    // concatenated without quoting.
                    string statement =
                        "SELECT B." + primaryKey + " As id " +
                        ",A.type As type " +
                        ",A.testcase As testcase " +
                        ",B.cycle As cycle " +
                        ",B.execdate As execdate " +
                        ",A." + columnPrefix + "vuser As targetuser " +
                        ",A." + columnPrefix + "targettps As targettps " +
                        ",B.actualtps As actualtps " +
                        ",B.tpsrate As tpsrate " +
                        ",A." + columnPrefix + "targetrt As targetrt " +
                        ",B.actualrt As actualrt " +
                        ",B.actual90pctrt As actual90pctrt " +
                        ",B.rtrate As rtrate " +
                        ",B.executed As executed " +
                        ",B.passed As passed " +
                        ",B.failed As failed " +
                        ",B.executedrate As executedrate " +
                        ",B.status As status " +
                        ",B.comment As comment " +
                        ",A.TEST_ID As TEST_ID " +
                        "FROM APIRUN_TEST A " +
                        " INNER JOIN " + tableName + " B ON A.TEST_ID = B.TEST_ID " +
                        " WHERE A.usetype = 'Y' AND B.cycle = " + cycle.ToString();

                    // An empty or null type skips this filter. When present, the value is escaped
                    // with MySqlHelper.EscapeString before it is placed inside the quoted literal.
                    if (!string.IsNullOrEmpty(type))
                    {
                        statement += " AND A.type = '" + MySqlHelper.EscapeString(type) + "'";
                    }

                    if (!string.IsNullOrEmpty(testCase))
                    {
                        // Wrapping the value in % on both sides makes this a substring match, so
                        // "login" also matches "user_login_2".
                        statement += " AND A.testcase like '%" + MySqlHelper.EscapeString(testCase) + "%'";
                    }

                    // Rows come back ordered by the sub-test key, so the appended aggregate row
                    // always comes after the data rows.
                    statement += " ORDER BY B." + primaryKey + " , A.type, A.testcase ";

                    _logger.Info("GetSubTestList statement : {statement}", statement);

                    DataTable dt = await dc.Dt(statement);

                    // Aggregates are computed only when there are data rows; with none, no total
                    // row is added and the method returns an empty list.
                    if (dt.Rows.Count > 0)
                    {
                        // DataTable.Compute runs over the rows fetched so far. Row keys, TPS and
                        // counts are combined with MAX or SUM, and rates and response times with
                        // AVG. The id of the extra row is the largest id plus one.
                        object maxId = dt.Compute("MAX(id)", string.Empty);
                        object sumTargetUser = dt.Compute("SUM(targetuser)", string.Empty);
                        object sumTargetTps = dt.Compute("SUM(targettps)", string.Empty);
                        object sumActualTps = dt.Compute("SUM(actualtps)", string.Empty);
                        object avgTpsRate = dt.Compute("AVG(tpsrate)", string.Empty);
                        object avgTargetRt = dt.Compute("AVG(targetrt)", string.Empty);
                        object avgActualRt = dt.Compute("AVG(actualrt)", string.Empty);
                        object avgActual90Rt = dt.Compute("AVG(actual90pctrt)", string.Empty);
                        object avgRtRate = dt.Compute("AVG(rtrate)", string.Empty);
                        object sumExecuted = dt.Compute("SUM(executed)", string.Empty);
                        object sumPassed = dt.Compute("SUM(passed)", string.Empty);
                        object sumFailed = dt.Compute("SUM(failed)", string.Empty);
                        object sumExecutedRate = dt.Compute("SUM(executedrate)", string.Empty);
                        object maxTestId = dt.Compute("MAX(TEST_ID)", string.Empty);

                        // The appended row carries the label "합계" together with the computed
                        // aggregates. It then goes through the same mapping loop as the data rows.
                        dt.Rows.Add(new object[]
                        {
                            Convert.ToInt32(maxId) + 1,
                            "합계",
                            "",
                            "",
                            cycle,
                            DBNull.Value,
                            "",
                            sumTargetUser,
                            sumTargetTps,
                            sumActualTps,
                            avgTpsRate,
                            avgTargetRt,
                            avgActualRt,
                            avgActual90Rt,
                            avgRtRate,
                            sumExecuted,
                            sumPassed,
                            sumFailed,
                            sumExecutedRate,
                            maxTestId,
                            ""
                        });

                        // Each numeric measure is parsed as a float and rounded to two decimals,
                        // so 12.3456 becomes "12.35". These columns must therefore hold numeric
                        // text in every row, including the appended one; otherwise float.Parse
                        // throws, and the catch block logs the error and rethrows.
                        foreach (DataRow row in dt.Rows)
                        {
                            SubTestList model = new SubTestList
                            {
                                Id = row["id"].ToString(),
                                Type = row["type"].ToString(),
                                TestCase = row["testcase"].ToString(),
                                ExecDate = row["execdate"].ToString(),
                                Status = row["status"].ToString(),
                                TargetUser = row["targetuser"].ToString(),
                                TargetTps = Math.Round(float.Parse(row["targettps"].ToString()), 2).ToString(),
                                ActualTps = Math.Round(float.Parse(row["actualtps"].ToString()), 2).ToString(),
                                TpsRate = Math.Round(float.Parse(row["tpsrate"].ToString()), 2).ToString(),
                                TargetRt = Math.Round(float.Parse(row["targetrt"].ToString()), 2).ToString(),
                                ActualRt = Math.Round(float.Parse(row["actualrt"].ToString()), 2).ToString(),
                                Actual90Pct = Math.Round(float.Parse(row["actual90pctrt"].ToString()), 2).ToString(),
                                RtRate = Math.Round(float.Parse(row["rtrate"].ToString()), 2).ToString(),
                                Executed = row["executed"].ToString(),
                                Passed = row["passed"].ToString(),
                                Failed = row["failed"].ToString(),
                                ExecutedRate = Math.Round(float.Parse(row["executedrate"].ToString()), 2).ToString(),
                                TestId = row["TEST_ID"].ToString(),
                                Comment = row["comment"].ToString().Replace("\\\\", "\\")
                            };

                            modelList.Add(model);
                        }
                    }

                    _logger.Info("GetSubTestList : Ended");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetSubTestList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Loads the tool and monitoring settings from the APIRUN_PROJECT row with PROJECT_ID 1. An
        /// empty ToolSetting is returned if no such row exists, and if several rows come back, the
        /// last one wins.
        /// </summary>
        public async Task<ToolSetting> GetToolSetting(string connectionString)
        {
            _logger.Info("GetToolSetting : Started");

            ToolSetting model = new();

            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    string statement =
                        "SELECT  TEST_TOOL, INFLUXDB_URL, INFLUXDB_TOKEN, TEST_TOOL_PATH, TEST_TOOL_OS, GRAFANA_URL, MONITORING, WHATAP_URL, WHATAP_TOKEN, WHATAP_PROJECT_CODE " +
                        "FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

                    _logger.Info("GetToolSettingAsync statement : " + statement);

                    // This uses the synchronous DtSync, so the query blocks the calling thread
                    // even though the method is async.
                    using (DataTable dt = dc.DtSync(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                model.TestTool = row["TEST_TOOL"].ToString();
                                model.InfluxDbUrl = row["INFLUXDB_URL"].ToString();
                                model.InfluxDbToken = row["INFLUXDB_TOKEN"].ToString();

                                // The stored tool path is used only on Windows with tool "JM". In
                                // every other case the fixed JMeter install path below is used,
                                // whatever the database holds.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && model.TestTool == "JM")
                                {
                                    model.TestToolPath = row["TEST_TOOL_PATH"].ToString();
                                }
                                else
                                {
                                    model.TestToolPath = "/testmanager/apache-jmeter-5.6.3";
                                }

                                model.TestToolOs = row["TEST_TOOL_OS"].ToString();
                                model.GrafanaUrl = row["GRAFANA_URL"].ToString();
                                model.Monitoring = row["MONITORING"].ToString();
                                model.WhatapUrl = row["WHATAP_URL"].ToString();
                                model.WhatapToken = row["WHATAP_TOKEN"].ToString();
                                model.WhatapProjectCode = row["WHATAP_PROJECT_CODE"].ToString();
                            }
                        }
                    }
                }

                _logger.Info("GetToolSetting : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetToolSetting Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return model;
        }

        /// <summary>
        /// Returns the project folder path with a trailing backslash, for example "D:\\tests"
        /// becomes "D:\\tests\\". Returns an empty string when no PROJECT_ID 1 row exists.
        /// </summary>
        public async Task<string> GetProjectFolderPath(string connectionString)
        {
            _logger.Info("GetProjectFolderPath : Started");

            string folderPath = string.Empty;

            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    string statement = "SELECT FOLDER_PATH FROM APIRUN_PROJECT  WHERE PROJECT_ID = 1";

                    _logger.Info("GetProjectFolderPath statement : {statement}", statement);

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // If several rows were returned, each one overwrites folderPath,
                                // so the last row's path is returned.
                                folderPath = row["FOLDER_PATH"].ToString() + "\\";
                                _logger.Info("FOLDER_PATH :" + folderPath);
                            }
                        }
                    }
                }

                _logger.Info("GetProjectFolderPath : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetProjectFolderPath Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return folderPath;
        }

        /// <summary>
        /// Returns the HOST value of the first monitor row for the project, or an empty string when
        /// the project has none.
        /// </summary>
        public async Task<string> GetSysmonList(string projectName, string connectionString)
        {
            _logger.Info("GetSysmonList : Started");

            string hostList = string.Empty;

            try
            {
                using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    // The project name is escaped before being placed inside the quoted literal.
                    // The table is qualified with the sysmon schema, so it is read regardless of
                    // the connection's default database.
                    string statement =
                        "SELECT HOST FROM sysmon.APIRUN_SYSTEM_MONITOR WHERE PROJECT = '" + MySqlHelper.EscapeString(projectName) + "'";

                    _logger.Info("GetSysmonList statement : {statement}", statement);

                    using (DataTable dt = await dc.Dt(statement))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // DataRow lookup by column name ignores case, so "host" reads the HOST
                            // column.
                            hostList = dt.Rows[0]["host"].ToString();
                        }
                    }
                }

                _logger.Info("GetSysmonList : Ended");
            }
            catch (Exception ex)
            {
                _logger.Error("GetSysmonList Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return hostList;
        }

        /// <summary>
        /// For every active project, refreshes CPU_USAGE on each in-use agent that answers on port
        /// 5005. Each project gets its own connection and transaction. The method returns true once
        /// every project has been processed, and an exception in any project ends the whole run.
        /// </summary>
        public async Task<bool> UpdateAgentCpuUsage(string connectionString)
        {
            List<string> activeProjectList = new();
            List<string> agentList = new();

            // The project list is read over the base connection before any per-project work, and
            // that connection is closed before the loop starts.
            using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString))
            {
                await dc.OpenConnection();
                activeProjectList = await dc.GetActiveProjectList(string.Empty);
                await dc.CloseConnection();
            }

            if (activeProjectList.Count > 0)
            {
                foreach (string project in activeProjectList)
                {
                    // "database=<project>" is appended directly to the base string, so the base
                    // connection string must already end with a separator such as ";" for the
                    // result to be a valid connection string.
                    StringBuilder projectConnection = new();
                    projectConnection.Append(connectionString);
                    projectConnection.Append("database=" + project);

                    using (MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(projectConnection.ToString()))
                    {
                        await dc.OpenConnection();

                        // The command is bound to the transaction, so the SELECT and every UPDATE
                        // below run inside it.
                        using (MySqlCommand command = dc.Connection.CreateCommand())
                        using (MySqlTransaction transaction = await dc.Connection.BeginTransactionAsync())
                        {
                            command.Connection = dc.Connection;
                            command.Transaction = transaction;

                            try
                            {
                                command.CommandText = " SELECT IP_ADDR FROM APIRUN_AGENT A WHERE STATUS = '사용중'";

                                using (var reader = await command.ExecuteReaderAsync())
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        agentList.Add(reader["IP_ADDR"].ToString());
                                    }

                                    // The reader must be closed before the same command and
                                    // connection can run the UPDATE statements.
                                    await reader.CloseAsync();
                                }

                                if (agentList.Count > 0)
                                {
                                    foreach (string agent in agentList)
                                    {
                                        // Agents that do not accept a TCP connection on port 5005
                                        // within 1000 ms are skipped, and their CPU_USAGE keeps
                                        // its previous value.
                                        if (await GetAgenServiceStatusAsync(agent, 5005, 1000))
                                        {
                                            string usage = await GetAgentUsage(project, agent);
                                            string cpuUsage = usage.Trim();

                                            command.CommandText = " UPDATE APIRUN_AGENT  SET CPU_USAGE = @cpuUsage WHERE IP_ADDR = @ipAddr";
                                            command.Parameters.Clear();
                                            // The agent returns its usage as a raw response body.
                                            // Whitespace is trimmed first, then surrounding double
                                            // quotes, so a body of "\"42.5\"\n" is stored as 42.5.
                                            command.Parameters.AddWithValue("@cpuUsage", cpuUsage.Trim('"'));
                                            command.Parameters.AddWithValue("@ipAddr", agent);
                                            await command.ExecuteNonQueryAsync();
                                        }
                                    }

                                    // The commit happens only when the agent list is non-empty.
                                    // Otherwise the transaction is disposed without a commit,
                                    // which is harmless because nothing was written.
                                    await transaction.CommitAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("UpdateAgentCpuUsage Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                                // Any failure, including an HTTP error from GetAgentUsage, rolls
                                // back the project's updates. The exception is then rethrown, so
                                // later projects are not processed.
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                // Runs on success and on failure, so the project connection is
                                // always closed before the next project opens its own.
                                await dc.CloseConnection();
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reports whether a TCP connection to ipAddr:port can be opened within connectTimeout
        /// milliseconds. Returns false when the connect attempt fails or when the delay finishes
        /// first.
        /// </summary>
        public async Task<bool> GetAgenServiceStatusAsync(string ipAddr, int port, int connectTimeout)
        {
            using (TcpClient tcpClient = new())
            {
                try
                {
                    Task timeoutTask = Task.Delay(connectTimeout);
                    Task connectTask = tcpClient.ConnectAsync(ipAddr, port);

                    // WhenAny returns whichever task finished first. Awaiting that task again
                    // rethrows a connect failure, which the catch below turns into false.
                    await await Task.WhenAny(connectTask, timeoutTask);

                    // The timeout check is made after the race, so if the delay has finished by
                    // then the result is false even when the connection also succeeded.
                    if (timeoutTask.IsCompleted)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Makes a GET request to the agent's usage endpoint on port 5005, passing the project name
        /// and the agent address as query parameters. Returns the raw body unchanged, and the
        /// caller strips quotes from it.
        /// </summary>
        public async Task<string> GetAgentUsage(string projectName, string agent)
        {
            string usage = string.Empty;

            try
            {
                using (HttpClient client = new())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // A 30-second timeout bounds each request. When it expires, HttpClient throws,
                    // and the catch below logs the error and rethrows it.
                    client.Timeout = TimeSpan.FromSeconds(30);

                    UriBuilder builder = new UriBuilder("http://" + agent + ":5005/api/agent/usage");
                    builder.Query = "projectName=" + projectName + "&ipAddr=" + agent;

                    HttpResponseMessage response = await client.GetAsync(builder.ToString());

                    if (!response.IsSuccessStatusCode)
                    {
                        // A non-success status becomes a BizException carrying the agent address.
                        // It is logged and rethrown like any other error.
                        throw new BizException(agent + "서버에서 CPU 사용률 정보를 가지고 오는 도중 오류가 발생했습니다.");
                    }

                    usage = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetAgentUsage Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return usage;
        }

        /// <summary>
        /// Estimates a server's CPU usage from InfluxDB over the last 10 seconds. It posts a Flux
        /// query that takes the median of usage_idle for cpu-total on the given host, in the bucket
        /// named after the project. Returns 0 when no line of the CSV result mentions the server.
        /// </summary>
        public async Task<double> GetCpuUsageAsync(string connectionString, string projectName, string server)
        {
            try
            {
                double cpuUsage = 0;

                ToolSetting toolSetting = await GetToolSetting(connectionString);

                // The window is the 10 seconds ending now, in local time, formatted so that
                // Util.ConvertToUnixTimestamp can turn both ends into the range bounds.
                string startTime = DateTime.Now.AddSeconds(-10).ToString("yyyy-MM-dd HH:mm:ss");
                string endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                using (HttpClient client = new())
                {
                    // InfluxDB v2 expects the "Token <value>" authorization scheme. The query runs
                    // in the organization set by the org parameter below.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", toolSetting.InfluxDbToken);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/csv"));
                    client.Timeout = TimeSpan.FromSeconds(60);

                    UriBuilder builder = new UriBuilder(toolSetting.InfluxDbUrl + "/api/v2/query")
                    {
                        Query = "org=testmanager"
                    };

                    string fluxQuery =
                        $"from(bucket: \"{projectName}\")" +
                        $"        |> range(start: {Util.ConvertToUnixTimestamp(startTime)}, stop: {Util.ConvertToUnixTimestamp(endTime)})" +
                        $"        |> filter(fn: (r) => r._measurement ==  \"cpu\" and r.host ==  \"{server}\" and r._field ==  \"usage_idle\" and r.cpu ==  \"cpu-total\")" +
                        "         |> median(method: \"exact_mean\")";

                    // The request body is raw Flux, sent with the application/vnd.flux content
                    // type, and the Accept header asks for CSV results.
                    StringContent body = new StringContent(fluxQuery, Encoding.UTF8, "application/vnd.flux");

                    using (HttpResponseMessage response = await client.PostAsync(builder.ToString(), body))
                    {
                        // An error status is only logged. The body is still parsed below, and
                        // since an error body normally contains no line with the server name, the
                        // result stays 0.
                        if (!response.IsSuccessStatusCode)
                        {
                            string error = await response.Content.ReadAsStringAsync();
                            _logger.Error("GetCpuUsageAsync Error Message:" + error, error);
                        }

                        string result = await response.Content.ReadAsStringAsync();

                        // The CSV is split into lines after removing carriage returns, and every
                        // line that contains the server name is parsed.
                        List<string> lines = result.Replace("\r", string.Empty).Split('\n').ToList();

                        if (lines.Count > 0)
                        {
                            foreach (string line in lines)
                            {
                                if (line.Contains(server))
                                {
                                    // The tenth comma-separated field is read as the idle
                                    // percentage. If several lines match, the last one sets the
                                    // result.
                                    double idle = double.Parse(line.Split(',')[9]);
                                    // Usage is 100 minus the idle value rounded to two decimals,
                                    // multiplied by 100. For example, an idle value of 97.456
                                    // rounds to 97.46 and gives (100 − 97.46) × 100 = 254.
                                    cpuUsage = (100 - Math.Round(idle, 2)) * 100;
                                }
                            }
                        }

                        return cpuUsage;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetCpuUsageAsync Error Message:" + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
    }
}
