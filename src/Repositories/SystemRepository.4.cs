/*
 * Holds three data-access members of the system repository: deleting one notice row, reading the
 * project's tool configuration into a ToolSetting, and registering a monitored host.
 * DeleteNoticeAsync and RegisterHostAsync both work through the shared _dbContext connection. Each
 * opens it, runs its statements on one reused command inside one transaction, commits or rolls
 * back, and closes the connection in finally. GetToolSetting instead opens its own connection from
 * the connection string passed in. RegisterHostAsync collects host facts over SSH or a Windows
 * agent, and inserts the host only if its IP address is new. For SSH hosts it also rebuilds that
 * IP's setting rows from remote configuration, filtered by the stored alert settings.
 */
using Backend.Controllers;
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Models;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using MySql.Data.MySqlClient;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;

namespace Backend.Repositories;

public partial class SystemRepository : ISystemRepository
{
    /// <summary>
    /// Deletes the notice whose NOTICE_ID equals id, inside a transaction. It returns true whether
    /// or not a row matched. On any error it rolls back and rethrows, so false is never returned.
    /// </summary>
    public async Task<bool> DeleteNoticeAsync(string id)
    {
        _logger.LogInformation($"DeleteNoticeAsync : Started");
        // ProjectName is set before OpenConnection so the value is in place when the connection
        // opens. The value stays on the shared context after this call.
        _dbContext.ProjectName = "systemdb";
        await _dbContext.OpenConnection();
        using (var command = _dbContext.Connection.CreateCommand())
        {
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                // The command joins myTrans, so the delete is committed or rolled back together
                // with it.
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;
                try
                {
                    command.CommandText = "DELETE FROM SYSMON.APIRUN_NOTICE  WHERE NOTICE_ID = @NOTICE_ID";
                    command.Parameters.AddWithValue("@NOTICE_ID", id);

                    _logger.LogInformation($"DeleteNoticeAsync statement1 : {command.CommandText}");
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();
                    _logger.LogInformation($"DeleteNoticeAsync : Ended");
                }
                catch (Exception ex)
                {
                    // Because ?? binds looser than +, an inner exception's message is logged
                    // alone. Without one, the outer message is logged followed by a newline and
                    // the stack trace.
                    _logger.LogError($"DeleteNoticeAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    // The connection is closed after a commit, after a rollback, and when the
                    // exception is rethrown.
                    await _dbContext.CloseConnection();
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Reads the tool settings from the APIRUN_PROJECT row with PROJECT_ID 1, through a separate
    /// connection built from connectionString rather than the shared context. With no rows, the
    /// default ToolSetting is returned unchanged. Errors are logged and rethrown.
    /// </summary>
    public ToolSetting GetToolSetting(string connectionString)
    {
        _logger.LogDebug($"GetToolSetting : Started");
        ToolSetting userModel = new ToolSetting();
        try
        {
            using (var dbConnection = new Helpers.Quartz.MySqlDbConnectForQuartz(connectionString))
            {
                var statement = "SELECT  TEST_TOOL, INFLUXDB_URL, INFLUXDB_TOKEN, TEST_TOOL_PATH, TEST_TOOL_OS, GRAFANA_URL, MONITORING, WHATAP_URL, WHATAP_TOKEN, WHATAP_PROJECT_CODE FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";
                _logger.LogDebug($"GetToolSetting statement : {statement}");

                using (DataTable dt = dbConnection.DtSync(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Each row overwrites every field, so if several rows came back the last
                        // one would win. Columns are read with ToString, so a database NULL
                        // becomes an empty string.
                        foreach (DataRow dr in dt.Rows)
                        {
                            userModel.TestTool = dr["TEST_TOOL"].ToString();
                            userModel.InfluxDbUrl = dr["INFLUXDB_URL"].ToString();
                            userModel.InfluxDbToken = dr["INFLUXDB_TOKEN"].ToString();
                            // The stored TEST_TOOL_PATH is used only when the server runs on
                            // Windows and TEST_TOOL is "JM". In every other case, including other
                            // tools on Windows, the fixed path below replaces the column value.
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && userModel.TestTool == "JM")
                            {
                                userModel.TestToolPath = dr["TEST_TOOL_PATH"].ToString();
                            }
                            else
                            {
                                userModel.TestToolPath = "/testmanager/apache-jmeter-5.6.3";
                            }
                            userModel.TestToolOs = dr["TEST_TOOL_OS"].ToString();
                            userModel.GrafanaUrl = dr["GRAFANA_URL"].ToString();
                            userModel.Monitoring = dr["MONITORING"].ToString();
                            userModel.WhatapUrl = dr["WHATAP_URL"].ToString();
                            userModel.WhatapToken = dr["WHATAP_TOKEN"].ToString();
                            userModel.WhatapProjectCode = dr["WHATAP_PROJECT_CODE"].ToString();
                        }
                    }
                }
            }
            _logger.LogDebug($"GetToolSetting : Ended");

        }
        catch (Exception ex)
        {
            _logger.LogError($"GetToolSetting Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
            throw;
        }
        return userModel;
    }


    /// <summary>
    /// Records a host in APIRUN_HOST by a route chosen from monitoring and host.Type, all in one
    /// transaction on the shared connection. It returns true after commit. When the non-SSH host
    /// type matches neither branch, nothing is written, yet it still commits and returns true.
    /// </summary>
    public async Task<bool> RegisterHostAsync(Host host, string monitoring)
    {
        _logger.LogInformation($"RegisterHostAsync : Started");


        // The per-service setting strings start empty; each block below writes setting rows only
        // for a string that has been filled.
        string statement = string.Empty;
        string apacheSetting = string.Empty;
        string nginxSetting = string.Empty;
        string tomcatSetting = string.Empty;
        string mysqlSetting = string.Empty;
        string mariadbSetting = string.Empty;
        string postgresqlSetting = string.Empty;

        await _dbContext.OpenConnection();
        using (var command = _dbContext.Connection.CreateCommand())
        {
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                // This local helper captures command and host. It clears the parameters first
                // because one command object is reused for every statement in this method.
                // CREATED_DATE is the server's local time, bound as text in yyyy-MM-dd HH:mm:ss
                // form.
                void SetHostParameters(string hostName, string osVersion, string cpuInfo, string memoryInfo, string diskInfo, string networkInfo)
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@TYPE", $"{host.Type}");
                    command.Parameters.AddWithValue("@HOSTNAME", $"{hostName}");
                    command.Parameters.AddWithValue("@IP_ADDR", $"{host.IpAddr}");
                    command.Parameters.AddWithValue("@ALIAS", $"{host.Alias}");
                    command.Parameters.AddWithValue("@PORT", $"{host.Port}");
                    command.Parameters.AddWithValue("@USERNAME", $"{host.UserName}");
                    command.Parameters.AddWithValue("@PASSWORD", $"{host.Password}");
                    command.Parameters.AddWithValue("@DB_USERNAME", $"{host.DbUserName}");
                    command.Parameters.AddWithValue("@DB_PASSWORD", $"{host.DbPassword}");
                    command.Parameters.AddWithValue("@DB_NAME", $"{host.DbName}");
                    command.Parameters.AddWithValue("@KEYFILE", $"{host.KeyFile}");
                    command.Parameters.AddWithValue("@OS_VERSION", $"{osVersion}");
                    command.Parameters.AddWithValue("@CPU_NUM", $"{cpuInfo}");
                    command.Parameters.AddWithValue("@MEMORY_SIZE", $"{memoryInfo}");
                    command.Parameters.AddWithValue("@DISK_INFO", $"{diskInfo}");
                    command.Parameters.AddWithValue("@NETWORK_INFO", $"{networkInfo}");
                    command.Parameters.AddWithValue("@SERVICE_PORT", $"{host.ServicePort}");
                    command.Parameters.AddWithValue("@SERVICE_LIST", $"{host.ServiceList}");
                    command.Parameters.AddWithValue("@CREATED_DATE", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                }

                // Clears the parameters for the same reason as above, then binds only the three
                // values the setting inserts use, with the IP taken from host.
                void SetSettingParameters(string parameter, string value)
                {
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@IP_ADDR", $"{host.IpAddr}");
                    command.Parameters.AddWithValue("@PARAMETER", $"{parameter}");
                    command.Parameters.AddWithValue("@VALUE", $"{value}");
                }

                try
                {
                    // Only the exact value "SSH" takes the remote-collection path. Any other
                    // value, including null, falls to the branches keyed on host.Type.
                    if (monitoring == "SSH")
                    {
                        #region Set SSH Connection
                        using (var sshHandler = new Backend.Helpers.Integration.SshHandler())
                        {
                            // With no KeyFile, the connection uses the password and passes an
                            // empty key path.
                            if (string.IsNullOrEmpty(host.KeyFile))
                            {
                                sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                            }
                            else
                            {
                                // Only the last backslash-separated segment of KeyFile is kept,
                                // and the key is looked up under the web root. For example
                                // C:\keys\a.ppk becomes WebRootPath/download/ppk/a.ppk. A name
                                // without a backslash is used as is.
                                var fileName = host.KeyFile;
                                if (fileName.Contains(@"\"))
                                {
                                    var fileNameArr = fileName.Split(@"\");
                                    fileName = fileNameArr[fileNameArr.Length - 1];
                                }
                                var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                                sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                            }
                            // All host facts are read before the SSH session is closed below,
                            // because everything stored later comes from these strings.
                            string hostName = sshHandler.GetHostName();
                            string osVersion = sshHandler.GetOsVersion();
                            string cpuInfo = sshHandler.GetCpuInfo();
                            string memoryInfo = sshHandler.GetMemoryInfo();
                            string diskInfo = sshHandler.GetDiskDeviceName();
                            string networkInfo = sshHandler.GetNetworkDeviceName();
                            string sysctlInfo = sshHandler.GetSysctlInfo();

                            // The else-if chain collects settings for at most one service: the
                            // first match in the order apache, nginx, mysql, postgresql. For
                            // example, a ServiceList of "nginx,postgresql" collects only the nginx
                            // settings. Contains is case-sensitive.
                            if (host.ServiceList.Contains("apache"))
                            {
                                apacheSetting = sshHandler.GetApacheMpmSetting();
                            }
                            else if (host.ServiceList.Contains("nginx"))
                            {
                                nginxSetting = sshHandler.GetNginxSetting();
                            }
                            else if (host.ServiceList.Contains("mysql") && sshHandler.GetMySqlVersion().Contains("mysql"))
                            {
                                mysqlSetting = sshHandler.GetMySqlSetting();
                            }
                            else if (host.ServiceList.Contains("mysql") && !sshHandler.GetMySqlVersion().Contains("mysql"))
                            {
                                mariadbSetting = sshHandler.GetMariaDBSetting();
                            }
                            else if (host.ServiceList.Contains("postgresql"))
                            {
                                postgresqlSetting = sshHandler.GetPostgreSqlSetting();
                            }
                            sshHandler.Close();

                            // INSERT … FROM DUAL WHERE NOT EXISTS adds the host only if no row has
                            // the same IP_ADDR. For an IP that is already registered, nothing is
                            // inserted, no error is raised and the method carries on. ACTIVE is
                            // always stored as 'Y'.
                            statement = "INSERT INTO APIRUN_HOST(TYPE,HOSTNAME,IP_ADDR,ALIAS,PORT,USERNAME,PASSWORD,DB_USERNAME,DB_PASSWORD,DB_NAME,KEYFILE,OS_VERSION,CPU_NUM,MEMORY_SIZE,DISK_INFO,NETWORK_INFO,SERVICE_PORT,SERVICE_LIST,ACTIVE,CREATED_DATE) SELECT @TYPE,@HOSTNAME,@IP_ADDR,@ALIAS,@PORT,@USERNAME,@PASSWORD,@DB_USERNAME,@DB_PASSWORD,@DB_NAME,@KEYFILE,@OS_VERSION,@CPU_NUM,@MEMORY_SIZE,@DISK_INFO,@NETWORK_INFO,@SERVICE_PORT,@SERVICE_LIST,'Y',@CREATED_DATE FROM DUAL  WHERE NOT EXISTS ( SELECT HOSTNAME, IP_ADDR, ALIAS, PORT, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, DB_NAME, KEYFILE, OS_VERSION, CPU_NUM, MEMORY_SIZE,DISK_INFO,NETWORK_INFO,SERVICE_PORT,SERVICE_LIST,ACTIVE,CREATED_DATE   FROM APIRUN_HOST    WHERE IP_ADDR = @IP_ADDR)";
                            _logger.LogInformation($"RegisterHostAsync statement :{statement}");
                            command.CommandText = statement;
                            // Trailing commas are trimmed from the device lists, so "sda,sdb," is
                            // stored as "sda,sdb".
                            SetHostParameters(hostName, osVersion, cpuInfo, memoryInfo, diskInfo.TrimEnd(','), networkInfo.TrimEnd(','));
                            await command.ExecuteNonQueryAsync();

                            // Setting rows are refreshed only when the sysctl output is non-empty.
                            // All existing setting rows for this IP, of every type, are deleted
                            // first, so the apache and nginx inserts below also start from an
                            // empty set. When sysctlInfo is empty, old rows remain and later
                            // inserts add to them.
                            if (!string.IsNullOrEmpty(sysctlInfo))
                            {
                                var sysCtlInfoList = sysctlInfo.Split("\n").ToList();
                                statement = "DELETE FROM APIRUN_HOST_SETTING  WHERE IP_ADDR = @IP_ADDR";
                                command.CommandText = statement;
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@IP_ADDR", $"{host.IpAddr}");
                                await command.ExecuteNonQueryAsync();

                                // Only KERNEL alert settings act as the list of kernel parameters
                                // worth storing.
                                var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "KERNEL").ToList();
                                foreach (var item in sysCtlInfoList)
                                {
                                    foreach (var alertSetting in alertSettingList)
                                    {
                                        // A line is kept when its first space-separated token,
                                        // upper-cased, equals an alert name. The stored parameter
                                        // is the text before ';' upper-cased, and the value is the
                                        // text after it. For "net.core.somaxconn ; 4096", both
                                        // sides give NET.CORE.SOMAXCONN and the value is 4096. A
                                        // matching line must contain ';', or the [1] index throws.
                                        if (alertSetting.AlertType == "KERNEL" && alertSetting.AlertName == item.Split(" ")[0].ToUpper().TrimEnd())
                                        {
                                            statement = "INSERT INTO APIRUN_HOST_SETTING(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'KERNEL',@PARAMETER,@VALUE)";
                                            command.CommandText = statement;
                                            SetSettingParameters(item.Split(";")[0].ToUpper().TrimEnd(), item.Split(";")[1].TrimStart().Replace("\t", " "));
                                            await command.ExecuteNonQueryAsync();
                                            // The break stops at the first matching alert setting,
                                            // so each line inserts at most one row.
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(apacheSetting))
                            {
                                var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "APACHE").ToList();
                                var apacheSettingList = apacheSetting.Split("\n").ToList();
                                foreach (var item in apacheSettingList)
                                {
                                    // After leading whitespace is trimmed, a line with no space
                                    // carries no value and is skipped.
                                    if (item.TrimStart().Contains(" "))
                                    {
                                        // The key is the first token of the trimmed line,
                                        // upper-cased. The value is everything after the key and
                                        // one separator, trimmed. For "  MaxRequestWorkers   150",
                                        // the trimmed line is "MaxRequestWorkers   150" and the
                                        // key length is 17. The substring from index 18 is "
                                        // 150", which trims to "150".
                                        var key = item.TrimStart().Split(" ")[0].ToUpper();
                                        var value = item.TrimStart().Substring(key.Length + 1, item.TrimStart().Length - key.Length - 1).Trim();
                                        foreach (var alertSetting in alertSettingList)
                                        {
                                            if (alertSetting.AlertType == "APACHE" && alertSetting.AlertName == item.Split(" ")[0].ToUpper().TrimEnd())
                                            {
                                                statement = "INSERT INTO APIRUN_HOST_SETTING(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'APACHE',@PARAMETER,@VALUE)";
                                                command.CommandText = statement;
                                                // Tabs inside the value become spaces before it is
                                                // stored.
                                                SetSettingParameters(key, value.Replace("\t", " "));
                                                await command.ExecuteNonQueryAsync();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(nginxSetting))
                            {
                                var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "NGINX").ToList();
                                var nginxSettingList = nginxSetting.Split("\n").ToList();
                                foreach (var item in nginxSettingList)
                                {
                                    if (item.TrimStart().Contains(" "))
                                    {
                                        // Uses the same key and value split as the apache block,
                                        // and also drops the directive's trailing ';'. So
                                        // "worker_connections 1024;" is stored as
                                        // WORKER_CONNECTIONS with value 1024.
                                        var key = item.TrimStart().Split(" ")[0].ToUpper();
                                        var value = item.TrimStart().Substring(key.Length + 1, item.TrimStart().Length - key.Length - 1).Trim();
                                        foreach (var alertSetting in alertSettingList)
                                        {
                                            if (alertSetting.AlertType == "NGINX" && alertSetting.AlertName == item.Split(";")[0].ToUpper().TrimEnd())
                                            {
                                                statement = "INSERT INTO APIRUN_HOST_SETTING(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'NGINX',@PARAMETER,@VALUE)";
                                                command.CommandText = statement;
                                                SetSettingParameters(key, value.Replace("\t", " ").TrimEnd(';'));
                                                await command.ExecuteNonQueryAsync();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(tomcatSetting))
                            {
                                var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "TOMCAT").ToList();

                                // The text is parsed as XML, and each Connector element's
                                // attributes are checked against the TOMCAT alert settings.
                                // LoadXml throws XmlException on malformed text, which the
                                // MySqlException handler below does not catch.
                                XmlDocument xml = new XmlDocument();
                                xml.LoadXml(tomcatSetting);
                                XmlNodeList list = xml.GetElementsByTagName("Connector");
                                foreach (XmlNode node in list)
                                {
                                    foreach (var alertSetting in alertSettingList)
                                    {
                                        if (node.Attributes[alertSetting.AlertType] != null)
                                        {
                                            // The NOT EXISTS guard is keyed on IP, type, parameter
                                            // and value. An attribute repeated with the same value
                                            // across Connector elements is stored once, while
                                            // differing values each get their own row.
                                            statement = "INSERT INTO APIRUN_HOST_SETTING(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`) SELECT @IP_ADDR,'TOMCAT',@PARAMETER,@VALUE FROM DUAL WHERE NOT EXISTS (   SELECT IP_ADDR, TYPE, PARAMETER, VALUE    FROM APIRUN_HOST_SETTING    WHERE IP_ADDR = @IP_ADDR   AND TYPE = 'TOMCAT'   AND PARAMETER = @PARAMETER   AND VALUE = @VALUE)";
                                            command.CommandText = statement;
                                            SetSettingParameters(alertSetting.AlertName, node.Attributes[alertSetting.AlertName].Value);
                                            command.ExecuteNonQuery();
                                        }
                                    }

                                }

                            }

                        }
                        #endregion
                    }
                    else
                    {
                        // These hosts are recorded without contacting them. HOSTNAME is set to the
                        // IP address, the OS version comes from the request, and the hardware
                        // fields are left empty.
                        if (monitoring == "Telegraf" || host.Type == "RDS for MySQL" || host.Type == "RDS for PostgreSQL" || host.Type == "Tibero")
                        {
                            statement = "INSERT INTO APIRUN_HOST(TYPE,HOSTNAME,IP_ADDR,ALIAS,PORT,USERNAME,PASSWORD,DB_USERNAME,DB_PASSWORD,DB_NAME,KEYFILE,OS_VERSION,CPU_NUM,MEMORY_SIZE,DISK_INFO,NETWORK_INFO,SERVICE_PORT,SERVICE_LIST,ACTIVE,CREATED_DATE) SELECT @TYPE,@HOSTNAME,@IP_ADDR,@ALIAS,@PORT,@USERNAME,@PASSWORD,@DB_USERNAME,@DB_PASSWORD,@DB_NAME,@KEYFILE,@OS_VERSION,@CPU_NUM,@MEMORY_SIZE,@DISK_INFO,@NETWORK_INFO,@SERVICE_PORT,@SERVICE_LIST,'Y',@CREATED_DATE FROM DUAL  WHERE NOT EXISTS ( SELECT HOSTNAME, IP_ADDR, ALIAS, PORT, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, DB_NAME, KEYFILE, OS_VERSION, CPU_NUM, MEMORY_SIZE,DISK_INFO,NETWORK_INFO,SERVICE_PORT,SERVICE_LIST,ACTIVE,CREATED_DATE   FROM APIRUN_HOST    WHERE IP_ADDR = @IP_ADDR)";
                            _logger.LogInformation($"RegisterHostAsync statement :{statement}");
                            command.CommandText = statement;
                            SetHostParameters(host.IpAddr, host.OSVersion, string.Empty, string.Empty, string.Empty, string.Empty);
                            await command.ExecuteNonQueryAsync();

                        }
                        else if (host.Type == "Windows")
                        {
                            // The first host-name call serves as a connectivity check. An empty
                            // result throws BizException before anything is written for this host.
                            var windowsHandler = new WindowsAgent();
                            var connectStatus = await windowsHandler.GetHostNameAsync(host.IpAddr);
                            if (string.IsNullOrEmpty(connectStatus))
                            {
                                throw new BizException($"서버 연결도중에 오류가 발생했습니다. ");
                            }
                            var hostName = await windowsHandler.GetHostNameAsync(host.IpAddr);
                            var osVersion = await windowsHandler.GetOsVersionAsync(host.IpAddr);
                            var cpuInfo = await windowsHandler.GetCpuInfoAsync(host.IpAddr);
                            var memoryInfo = await windowsHandler.GetMemoryInfoAsync(host.IpAddr);
                            var diskInfo = await windowsHandler.GetDiskDeviceNameAsync(host.IpAddr);
                            var networkInfo = await windowsHandler.GetNetworkDeviceNameAsync(host.IpAddr);
                            statement = "INSERT INTO APIRUN_HOST(TYPE,HOSTNAME,IP_ADDR,ALIAS,PORT,USERNAME,PASSWORD,DB_USERNAME,DB_PASSWORD,DB_NAME,KEYFILE,OS_VERSION,CPU_NUM,MEMORY_SIZE,DISK_INFO,NETWORK_INFO,SERVICE_PORT,SERVICE_LIST,ACTIVE,CREATED_DATE) SELECT @TYPE,@HOSTNAME,@IP_ADDR,@ALIAS,@PORT,@USERNAME,@PASSWORD,@DB_USERNAME,@DB_PASSWORD,@DB_NAME,@KEYFILE,@OS_VERSION,@CPU_NUM,@MEMORY_SIZE,@DISK_INFO,@NETWORK_INFO,@SERVICE_PORT,@SERVICE_LIST,'Y',@CREATED_DATE FROM DUAL  WHERE NOT EXISTS ( SELECT HOSTNAME, IP_ADDR, ALIAS, USERNAME, PASSWORD, DB_USERNAME, DB_PASSWORD, DB_NAME, KEYFILE, OS_VERSION, CPU_NUM,  MEMORY_SIZE, DISK_INFO, NETWORK_INFO, SERVICE_PORT, SERVICE_LIST, ACTIVE, CREATED_DATE   FROM APIRUN_HOST    WHERE IP_ADDR = @IP_ADDR)";
                            _logger.LogInformation($"RegisterHostAsync statement :{statement}");
                            command.CommandText = statement;
                            // Memory gets "G" appended, so "16" is stored as "16G". The same IP
                            // guard as the other host inserts applies.
                            SetHostParameters(hostName, osVersion, cpuInfo, memoryInfo + "G", diskInfo.TrimEnd(','), networkInfo.TrimEnd(','));
                            command.ExecuteNonQuery();
                        }
                    }
                    // Every path that reaches this point commits, including when the guarded
                    // insert added nothing.
                    myTrans.Commit();
                    _logger.LogInformation($"RegisterHostAsync : Ended");
                }
                catch (MySqlException ex)
                {
                    // Only MySqlException is logged and rolled back here. Other exceptions, such
                    // as BizException, leave the method without passing through this handler,
                    // though finally still closes the connection.
                    _logger.LogError($"RegisterHostAsync Error : {ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace}");
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    // The shared connection is closed on every exit from the try, whether after a
                    // commit or a rollback.
                    await _dbContext.CloseConnection();
                }
            }
        }
        return true;
    }
}
