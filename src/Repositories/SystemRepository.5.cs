/*
 * Keeps host rows in APIRUN_HOST in step with the real machines and reads service configuration
 * from remote hosts over SSH. UpdateHostAsync picks a path from the monitoring mode and host type.
 * Linux hosts under SSH are queried live, their row is rewritten, and matching kernel, Apache,
 * Nginx or Tomcat parameters go into APIRUN_HOST_SETTING. Telegraf, RDS and Tibero hosts are
 * written from the submitted values, and Windows hosts are queried through an agent. All writes
 * share the _dbContext connection inside one transaction, and the connection is closed in finally;
 * the Get...Async readers look a host up by IP, open one SSH session and return its raw text.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Integration;
using Backend.Models.SystemDTO;
using MySql.Data.MySqlClient;
using System.Xml;
using Host = Backend.Models.SystemDTO.Host;

namespace Backend.Repositories;

public partial class SystemRepository : ISystemRepository
{
	/// <summary>
	/// Every value is bound as its string form, so numbers and flags such as Port or Active reach
	/// MySQL as text and depend on the server's conversion; Convert.ToString turns a null object
	/// into an empty string, so null fields are written as empty text rather than NULL.
	/// </summary>
	private static void AddParameter(MySqlCommand command, string name, object value)
	{
		command.Parameters.AddWithValue(name, Convert.ToString(value));
	}

	/// <summary>
	/// Returns true whenever it finishes; failures surface only as exceptions. A Linux host whose
	/// monitoring is not "SSH", or a type matching no branch, executes nothing and just commits an
	/// empty transaction.
	/// </summary>
	public async Task<bool> UpdateHostAsync(Host host, string monitoring)
	{
		_logger.LogInformation($"{nameof(UpdateHostAsync)} : Started");
		// Each setting string stays empty unless its service is read below, and each insert block
		// later runs only for a non-empty string, so an empty value means that service was
		// skipped.
		string statement = string.Empty;
		string apacheSetting = string.Empty;
		string nginxSetting = string.Empty;
		string tomcatSetting = string.Empty;
		string mysqlSetting = string.Empty;
		string mariadbSetting = string.Empty;
		string postgresqlSetting = string.Empty;

		// Opened before the command is created; the finally block closes it, so each call opens
		// and closes the shared connection exactly once.
		await _dbContext.OpenConnection();
		using (var command = _dbContext.Connection.CreateCommand())
		{
			// Every statement of the chosen branch commits together at CommitAsync; if anything
			// throws first, the transaction is disposed uncommitted and rolled back, undoing the
			// row update and any setting deletes or inserts.
			using (var myTrans = await _dbContext.Connection.BeginTransactionAsync())
			{
				command.Connection = _dbContext.Connection;
				command.Transaction = myTrans;
				try
				{
					// Only this branch talks to the machine itself; the hardware columns come from
					// live output, not from the submitted Host.
					if (monitoring == "SSH" && host.Type == "Linux")	//리눅스에 대해서만 SSH 설정시 하드웨어 정보 변경
					{
						using (SshHandler sshHandler = new SshHandler())
						{
							// Without a stored key file the connection is made with an empty key
							// path and the stored password.
							if (string.IsNullOrEmpty(host.KeyFile))
							{
                                sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                            }
                            else
                            {
                                // The stored KeyFile may be a full Windows path; only its last
                                // segment is kept and resolved under the web root, e.g.
                                // "C:\keys\web01.ppk" becomes "web01.ppk" and then
                                // WebRootPath/download/ppk/web01.ppk. Path.GetFileName also drops
                                // any forward-slash directories.
                                var fileName = host.KeyFile;
                                if (fileName.Contains(@"\"))
                                {
                                    var fileNameArr = fileName.Split(@"\");
                                    fileName = fileNameArr[fileNameArr.Length - 1];
                                }
                                fileName = Path.GetFileName(fileName);
                                var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                                sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                            }
                            // All of these reads use the one open session, and their results are
                            // stored as returned text with no parsing.
                            string hostName = sshHandler.GetHostName();
							string osVersion = sshHandler.GetOsVersion();
							string cpuInfo = sshHandler.GetCpuInfo();
							string memoryInfo = sshHandler.GetMemoryInfo();
							string diskInfo = sshHandler.GetDiskDeviceName();
							string networkInfo = sshHandler.GetNetworkDeviceName();
							string sysctlInfo = sshHandler.GetSysctlInfo();

							// The else-if chain reads at most one service, in the order apache,
							// nginx, tomcat, mysql, postgresql; e.g. ServiceList "nginx,mysql"
							// reads only nginx. Contains is a substring test, so any entry
							// containing the word matches.
							if (host.ServiceList.Contains("apache"))
							{
								apacheSetting = sshHandler.GetApacheMpmSetting();

							} else if (host.ServiceList.Contains("nginx"))
							{
								nginxSetting = sshHandler.GetNginxSetting();

                            }
                            else if (host.ServiceList.Contains("tomcat"))
                            {
                                tomcatSetting = sshHandler.GetTomcatSetting();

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

							// The session ends before any database work; everything after uses
							// only the strings gathered above.
							sshHandler.Close();

							// The row is found by IP_ADDR, so the address itself cannot be changed
							// here; an IP with no row affects zero rows without raising an error.
							statement = "UPDATE APIRUN_HOST SET TYPE = @TYPE ,HOSTNAME = @HOSTNAME ,ALIAS = @ALIAS ,PORT = @PORT ,USERNAME = @USERNAME ,PASSWORD = @PASSWORD ,DB_USERNAME = @DB_USERNAME ,DB_PASSWORD = @DB_PASSWORD ,DB_NAME = @DB_NAME ,KEYFILE = @KEYFILE ,OS_VERSION = @OS_VERSION ,CPU_NUM = @CPU_NUM ,MEMORY_SIZE = @MEMORY_SIZE ,DISK_INFO = @DISK_INFO ,NETWORK_INFO = @NETWORK_INFO ,SERVICE_PORT = @SERVICE_PORT ,SERVICE_LIST = @SERVICE_LIST ,ACTIVE = @ACTIVE ,UPDATED_DATE = @UPDATED_DATE WHERE IP_ADDR = @IP_ADDR";
							command.CommandText = statement;
							command.Parameters.Clear();
							AddParameter(command, "@TYPE", host.Type);
							AddParameter(command, "@HOSTNAME", hostName);
							AddParameter(command, "@ALIAS", host.Alias);
							AddParameter(command, "@PORT", host.Port);
							AddParameter(command, "@USERNAME", host.UserName);
							AddParameter(command, "@PASSWORD", host.Password);
							AddParameter(command, "@DB_USERNAME", host.DbUserName);
							AddParameter(command, "@DB_PASSWORD", host.DbPassword);
							AddParameter(command, "@DB_NAME", host.DbName);
							AddParameter(command, "@KEYFILE", host.KeyFile);
							AddParameter(command, "@OS_VERSION", osVersion);
							AddParameter(command, "@CPU_NUM", cpuInfo);
							AddParameter(command, "@MEMORY_SIZE", memoryInfo);
							AddParameter(command, "@DISK_INFO", diskInfo);
							AddParameter(command, "@NETWORK_INFO", networkInfo);
							AddParameter(command, "@SERVICE_PORT", host.ServicePort);
							// The comma-separated service list is stored with semicolons, e.g.
							// "apache,mysql" becomes "apache;mysql".
							AddParameter(command, "@SERVICE_LIST", host.ServiceList.Replace(",", ";"));
							AddParameter(command, "@ACTIVE", host.Active);
							// Local server time is stored as text in "yyyy-MM-dd HH:mm:ss" form.
							AddParameter(command, "@UPDATED_DATE", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
							AddParameter(command, "@IP_ADDR", host.IpAddr);
							// Only the SQL text is logged; the bound values, including passwords,
							// are not part of it.
							_logger.LogInformation($"{nameof(UpdateHostAsync)} statement : {statement}");
							await command.ExecuteNonQueryAsync();

							// The old settings for this IP, of every TYPE, are deleted only when
							// sysctl output came back. When it is empty, existing rows stay and
							// the Apache, Nginx or Tomcat inserts below are added next to them.
							if (!string.IsNullOrEmpty(sysctlInfo))
							{
								var sysCtlInfoList = sysctlInfo.Split("\n").ToList();

								statement = "DELETE FROM APIRUN_HOST_SETTING  WHERE IP_ADDR = @IP_ADDR";
								command.CommandText = statement;
								command.Parameters.Clear();
								AddParameter(command, "@IP_ADDR", host.IpAddr);
								await command.ExecuteNonQueryAsync();

								// Only KERNEL alert names are candidates; the break means each
								// sysctl line is inserted at most once even if several alert
								// entries match.
								var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "KERNEL").ToList();

								foreach (var item in sysCtlInfoList)
								{
									foreach (var alertSetting in alertSettingList)
									{
										if (alertSetting.AlertType == "KERNEL")
										{
											// The match uses the line's text before its first
											// space, uppercased, while the stored parameter and
											// value come from splitting on ';'. For example
											// "vm.swappiness;\t10" stores PARAMETER
											// "VM.SWAPPINESS" and VALUE "10". A matched line
											// without ';' throws IndexOutOfRangeException, which
											// is not a MySqlException, so it is not logged here
											// and the transaction rolls back.
											if (alertSetting.AlertName == item.Split(" ")[0].ToUpper().TrimEnd())
											{
												statement = $"INSERT INTO {"APIRUN_HOST_SETTING"}(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'KERNEL',@PARAMETER,@VALUE)";
												command.CommandText = statement;
												command.Parameters.Clear();
												AddParameter(command, "@IP_ADDR", host.IpAddr);
												AddParameter(command, "@PARAMETER", item.Split(";")[0].ToUpper().TrimEnd());
												AddParameter(command, "@VALUE", item.Split(";")[1].TrimStart().Replace("\t", " "));
												await command.ExecuteNonQueryAsync();
												break;
											}
										}
									}
								}
							}

							if (!string.IsNullOrEmpty(apacheSetting))
							{
								// Each output line is split into its first word and the rest.
								// Lines with no inner space after trimming are skipped.
								var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "APACHE").ToList();
								var apacheSettingList = apacheSetting.Split("\n").ToList();
								foreach (var item in apacheSettingList)
								{
									if (item.TrimStart().Contains(" "))
									{
										var key = item.TrimStart().Split(" ")[0].ToUpper();
										// The value is everything after the first word and one
										// separator, trimmed; e.g. "MaxRequestWorkers   400" gives
										// key "MAXREQUESTWORKERS" and value "400".
										var value = item.TrimStart().Substring(key.Length + 1, item.TrimStart().Length - key.Length - 1).Trim();
										foreach (var alertSetting in alertSettingList)
										{
											if (alertSetting.AlertType == "APACHE")
											{
												// This comparison splits the untrimmed line, so an
												// indented line yields an empty first token here and
												// matches only a blank alert name; only lines that
												// start at column zero are stored.
												if (alertSetting.AlertName == item.Split(" ")[0].ToUpper().TrimEnd())
												{
													statement = $"INSERT INTO {"APIRUN_HOST_SETTING"}(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'APACHE',@PARAMETER,@VALUE)";
													command.CommandText = statement;
													command.Parameters.Clear();
													AddParameter(command, "@IP_ADDR", host.IpAddr);
													AddParameter(command, "@PARAMETER", key);
													AddParameter(command, "@VALUE", value.Replace("\t", " "));
													await command.ExecuteNonQueryAsync();
													break;
												}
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
										// Key and value are parsed the same way as for Apache,
										// from the line's first word and its remainder.
										var key = item.TrimStart().Split(" ")[0].ToUpper();
										var value = item.TrimStart().Substring(key.Length + 1, item.TrimStart().Length - key.Length - 1).Trim();
										foreach (var alertSetting in alertSettingList)
										{
											if (alertSetting.AlertType == "NGINX")
											{
												// The alert name is compared with the whole line up
												// to its first ';', uppercased and end-trimmed,
												// while the stored parameter is only the first word.
												if (alertSetting.AlertName == item.Split(";")[0].ToUpper().TrimEnd())
												{
													statement = $"INSERT INTO {"APIRUN_HOST_SETTING"}(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`)VALUES (@IP_ADDR,'NGINX',@PARAMETER,@VALUE)";
													command.CommandText = statement;
													command.Parameters.Clear();
													AddParameter(command, "@IP_ADDR", host.IpAddr);
													AddParameter(command, "@PARAMETER", key);
													// The directive's closing semicolon is removed, so
													// "worker_processes 4;" stores the value "4".
													AddParameter(command, "@VALUE", value.Replace("\t", " ").TrimEnd(';'));
													await command.ExecuteNonQueryAsync();
													break;
												}
											}
										}
									}
								}
							}

							if (!string.IsNullOrEmpty(tomcatSetting))
							{
                                var alertSettingList = (await GetAlertSettingAsync(false)).FindAll(x => x.AlertType == "TOMCAT").ToList();
                                // The Tomcat output must be well-formed XML; otherwise LoadXml
                                // throws XmlException and the whole update rolls back.
                                // GetElementsByTagName finds every "Connector" element at any
                                // depth, matched case-sensitively.
                                var xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(tomcatSetting);
                                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Connector");
                                foreach (XmlNode node in xmlNodeList)
                                {
                                    foreach (var alertSetting in alertSettingList)
                                    {
										// A row is written only when the alert name appears as an
										// attribute of that connector, so connectors lacking the
										// attribute add nothing.
										if (node.Attributes[alertSetting.AlertName] != null)
										{
											// The NOT EXISTS guard skips an exact duplicate of IP,
											// type, parameter and value. Two connectors with
											// maxThreads="200" give one row, while "200" and "150"
											// give two rows.
											statement = $@"INSERT INTO {"APIRUN_HOST_SETTING"}(`IP_ADDR`,`TYPE`,`PARAMETER`,`VALUE`) SELECT @IP_ADDR,'TOMCAT',@PARAMETER,@VALUE FROM DUAL WHERE NOT EXISTS (   SELECT IP_ADDR, TYPE, PARAMETER, VALUE    FROM APIRUN_HOST_SETTING    WHERE IP_ADDR = @IP_ADDR   AND TYPE = 'TOMCAT'   AND PARAMETER = @PARAMETER   AND VALUE = @VALUE)";
											command.CommandText = statement;
											command.Parameters.Clear();
											AddParameter(command, "@IP_ADDR", host.IpAddr);
											AddParameter(command, "@PARAMETER", alertSetting.AlertName);
											AddParameter(command, "@VALUE", node.Attributes[alertSetting.AlertName].Value);
											// Runs synchronously on the same transaction, unlike
											// the awaited inserts above.
											command.ExecuteNonQuery();
										}
									}
                                }
							}
						}

					} else if (host.Type == "Telegraf" || host.Type == "RDS for MySQL" || host.Type == "RDS for PostgreSQL" || host.Type == "Tibero")
					{
						// Nothing is read from the machine: every column comes from the submitted
						// Host, and TYPE is not in the SET list, so these hosts keep their stored
						// type.
						statement = "UPDATE APIRUN_HOST SET HOSTNAME = @HOSTNAME ,ALIAS = @ALIAS ,PORT = @PORT ,USERNAME = @USERNAME ,PASSWORD = @PASSWORD ,DB_USERNAME = @DB_USERNAME ,DB_PASSWORD = @DB_PASSWORD ,DB_NAME = @DB_NAME ,KEYFILE = @KEYFILE ,OS_VERSION = @OS_VERSION ,CPU_NUM = @CPU_NUM ,MEMORY_SIZE = @MEMORY_SIZE ,DISK_INFO = @DISK_INFO ,NETWORK_INFO = @NETWORK_INFO ,SERVICE_PORT = @SERVICE_PORT ,SERVICE_LIST = @SERVICE_LIST ,ACTIVE = @ACTIVE ,UPDATED_DATE = @UPDATED_DATE WHERE IP_ADDR = @IP_ADDR";
						command.CommandText = statement;
						command.Parameters.Clear();
						AddParameter(command, "@HOSTNAME", host.HostName);
						AddParameter(command, "@ALIAS", host.Alias);
						AddParameter(command, "@PORT", host.Port);
						AddParameter(command, "@USERNAME", host.UserName);
						AddParameter(command, "@PASSWORD", host.Password);
						AddParameter(command, "@DB_USERNAME", host.DbUserName);
						AddParameter(command, "@DB_PASSWORD", host.DbPassword);
						AddParameter(command, "@DB_NAME", host.DbName);
						AddParameter(command, "@KEYFILE", host.KeyFile);
						AddParameter(command, "@OS_VERSION", host.OSVersion);
						AddParameter(command, "@CPU_NUM", host.CpuNum);
						AddParameter(command, "@MEMORY_SIZE", host.MemorySize);
						AddParameter(command, "@DISK_INFO", host.DiskInfo);
						AddParameter(command, "@NETWORK_INFO", host.NetworkInfo);
						AddParameter(command, "@SERVICE_PORT", host.ServicePort);
						AddParameter(command, "@SERVICE_LIST", host.ServiceList.Replace(",", ";"));
						AddParameter(command, "@ACTIVE", host.Active);
						AddParameter(command, "@UPDATED_DATE", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
						AddParameter(command, "@IP_ADDR", host.IpAddr);
						_logger.LogInformation($"{nameof(UpdateHostAsync)} statement : {statement}");
						await command.ExecuteNonQueryAsync();

					} else if (host.Type == "Windows")
					{
						// The first host-name call only checks that the agent answers; a null or
						// empty reply throws BizException with a connection-failure message, which
						// rolls back and skips the MySqlException log.
						var winAgent = new WindowsAgent();

						var connectStatus = await winAgent.GetHostNameAsync(host.IpAddr);
						if (string.IsNullOrEmpty(connectStatus))
						{
							throw new BizException("서버 연결도중에 오류가 발생했습니다. ");
						}

						// The host name is requested a second time, and each later call goes to
						// the agent separately by IP.
						string hostName = await winAgent.GetHostNameAsync(host.IpAddr);
						string osVersion = await winAgent.GetOsVersionAsync(host.IpAddr);
						string cpuInfo = await winAgent.GetCpuInfoAsync(host.IpAddr);
						string memoryInfo = await winAgent.GetMemoryInfoAsync(host.IpAddr);
						string diskInfo = await winAgent.GetDiskDeviceNameAsync(host.IpAddr);
						string networkInfo = await winAgent.GetNetworkDeviceNameAsync(host.IpAddr);
						statement = "UPDATE APIRUN_HOST SET TYPE = @TYPE ,HOSTNAME = @HOSTNAME ,ALIAS = @ALIAS ,PORT = @PORT ,USERNAME = @USERNAME ,PASSWORD = @PASSWORD ,DB_USERNAME = @DB_USERNAME ,DB_PASSWORD = @DB_PASSWORD ,DB_NAME = @DB_NAME ,OS_VERSION = @OS_VERSION ,KEYFILE = @KEYFILE ,CPU_NUM = @CPU_NUM ,MEMORY_SIZE = @MEMORY_SIZE ,DISK_INFO = @DISK_INFO ,NETWORK_INFO = @NETWORK_INFO ,SERVICE_PORT = @SERVICE_PORT ,SERVICE_LIST = @SERVICE_LIST ,ACTIVE = @ACTIVE ,UPDATED_DATE = @UPDATED_DATE WHERE IP_ADDR = @IP_ADDR";
						command.CommandText = statement;
						command.Parameters.Clear();
						AddParameter(command, "@TYPE", host.Type);
						AddParameter(command, "@HOSTNAME", hostName);
						AddParameter(command, "@ALIAS", host.Alias);
						AddParameter(command, "@PORT", host.Port);
						AddParameter(command, "@USERNAME", host.UserName);
						AddParameter(command, "@PASSWORD", host.Password);
						AddParameter(command, "@DB_USERNAME", host.DbUserName);
						AddParameter(command, "@DB_PASSWORD", host.DbPassword);
						AddParameter(command, "@DB_NAME", host.DbName);
						AddParameter(command, "@OS_VERSION", osVersion);
						AddParameter(command, "@KEYFILE", host.KeyFile);
						AddParameter(command, "@CPU_NUM", cpuInfo);
						// The agent's memory value gets a "G" suffix, e.g. "16" is stored as
						// "16G".
						AddParameter(command, "@MEMORY_SIZE", memoryInfo + "G");
						AddParameter(command, "@DISK_INFO", diskInfo);
						AddParameter(command, "@NETWORK_INFO", networkInfo);
						AddParameter(command, "@SERVICE_PORT", host.ServicePort);
						// Unlike the other two branches, the service list is stored as given, with
						// no comma-to-semicolon change.
						AddParameter(command, "@SERVICE_LIST", host.ServiceList);
						AddParameter(command, "@ACTIVE", host.Active);
						AddParameter(command, "@UPDATED_DATE", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
						AddParameter(command, "@IP_ADDR", host.IpAddr);
						_logger.LogInformation($"{nameof(UpdateHostAsync)} statement : {statement}");
						await command.ExecuteNonQueryAsync();
					}
						// Reached for every branch, including when none matched, so the
						// transaction is always committed on success.
						await myTrans.CommitAsync();

					_logger.LogInformation($"{nameof(UpdateHostAsync)} : Ended");
				}
				catch (MySql.Data.MySqlClient.MySqlException error)
				{
					// Because ?? binds looser than +, the stack trace is logged only when there is
					// no inner exception; otherwise just the inner message is written.
					_logger.LogError($"{nameof(UpdateHostAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
					throw;
				}
				finally
				{
					await _dbContext.CloseConnection();
				}
			}
		}
		// Always true once the transaction committed.
		return true;
	}

	/// <summary>
	/// Removes only the APIRUN_HOST row for the IP; setting rows in APIRUN_HOST_SETTING are not
	/// touched here. Returns true even when no row matched.
	/// </summary>
	public async Task<bool> DeleteHostAsync(string ipAddr)
	{
		_logger.LogInformation("DeleteHost : Started");
        string statement = string.Empty;

        await _dbContext.OpenConnection();
        using (var command = _dbContext.Connection.CreateCommand())
        {
            using (var myTrans = await _dbContext.Connection.BeginTransactionAsync())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;
                try
                {
					statement = "DELETE FROM APIRUN_HOST WHERE IP_ADDR = @IP_ADDR";
					command.CommandText = statement;
					command.Parameters.Clear();
					AddParameter(command, "@IP_ADDR", ipAddr);
					await command.ExecuteNonQueryAsync();
					// Logged after execution, so a failing delete shows up only in the catch log.
					_logger.LogInformation($"{nameof(DeleteHostAsync)} statement : {statement}");

					await myTrans.CommitAsync();

                    _logger.LogInformation($"{nameof(DeleteHostAsync)} : Ended");
                }
                catch (MySql.Data.MySqlClient.MySqlException error)
                {
                    _logger.LogError($"{nameof(DeleteHostAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
                    throw;
                }
                finally
                {
                    // Closes the connection whether the delete committed or threw.
                    await _dbContext.CloseConnection();
                }
            }
        }
		return true;
	}

	/// <summary>
	/// Returns the MySQL process statistics text for one host, or an empty string when the host
	/// list is empty. An IP missing from a non-empty list leaves host null, so the property access
	/// throws; the catch logs and rethrows it.
	/// </summary>
	public async Task<string> GetMySqlPidStatAsync(string ipAddr)
	{
		string result = string.Empty;
        try
        {
            var hostList = await GetHostListAsync(true);
            if (hostList.Count > 0)
			{
				var host = hostList.Find(x => x.IpAddr == ipAddr);

				using (SshHandler sshHandler = new SshHandler())
				{
					// KeyFile is passed to Connect as stored, without the web-root resolution the
					// other readers apply.
					sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, host.KeyFile);
					result = sshHandler.GetPidStatByMySQL();
					sshHandler.Close();
				}
			}
        }
        catch (Exception error)
        {
            // This catch takes every exception type, so SSH and lookup failures are logged before
            // being rethrown.
            _logger.LogError($"{nameof(GetMySqlPidStatAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
            throw;
        }
        return result;
    }

	/// <summary>
	/// Reads the same Apache text that UpdateHostAsync parses, but only returns it raw and writes
	/// nothing to the database.
	/// </summary>
	public async Task<string> GetApacheMpmSettingAsync(string ipAddr)
	{
        string result = string.Empty;
        try
        {
            var hostList = await GetHostListAsync(true);
            if (hostList.Count > 0)
            {
                var host = hostList.Find(x => x.IpAddr == ipAddr);

                using (SshHandler sshHandler = new SshHandler())
                {
                    if (string.IsNullOrEmpty(host.KeyFile))
                    {
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                    }
                    else
                    {
                        // The key path is resolved the same way as in UpdateHostAsync, keeping
                        // only the file name under download/ppk.
                        var fileName = host.KeyFile;
                        if (fileName.Contains(@"\"))
                        {
                            var fileNameArr = fileName.Split(@"\");
                            fileName = fileNameArr[fileNameArr.Length - 1];
                        }
                        fileName = Path.GetFileName(fileName);
                        var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                    }
                    result = sshHandler.GetApacheMpmSetting();
                    sshHandler.Close();
                }
            }
        }
        catch (Exception error)
        {
            _logger.LogError($"{nameof(GetApacheMpmSettingAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
            throw;
        }
        return result;
    }

	/// <summary>
	/// Same lookup and connection steps as the Apache reader; only the command run on the host
	/// differs.
	/// </summary>
	public async Task<string> GetNginxSettingAsync(string ipAddr)
	{
        string result = string.Empty;
        try
        {
            var hostList = await GetHostListAsync(true);
            if (hostList.Count > 0)
            {
                var host = hostList.Find(x => x.IpAddr == ipAddr);

                using (SshHandler sshHandler = new SshHandler())
                {
                    if (string.IsNullOrEmpty(host.KeyFile))
                    {
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                    }
                    else
                    {
                        var fileName = host.KeyFile;
                        if (fileName.Contains(@"\"))
                        {
                            var fileNameArr = fileName.Split(@"\");
                            fileName = fileNameArr[fileNameArr.Length - 1];
                        }
                        fileName = Path.GetFileName(fileName);
                        var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                    }
                    result = sshHandler.GetNginxSetting();
                    sshHandler.Close();
                }
            }
        }
        catch (Exception error)
        {
            _logger.LogError($"{nameof(GetNginxSettingAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
            throw;
        }
        return result;
    }

	/// <summary>
	/// Returns the MySQL settings text. The version check used by UpdateHostAsync is not applied,
	/// so the caller chooses between this and the MariaDB reader.
	/// </summary>
	public async Task<string> GetMySqlSettingAsync(string ipAddr)
	{
        string result = string.Empty;
        try
        {
            var hostList = await GetHostListAsync(true);
            if (hostList.Count > 0)
            {
                var host = hostList.Find(x => x.IpAddr == ipAddr);

                using (SshHandler sshHandler = new SshHandler())
                {
                    if (string.IsNullOrEmpty(host.KeyFile))
                    {
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                    }
                    else
                    {
                        var fileName = host.KeyFile;
                        if (fileName.Contains(@"\"))
                        {
                            var fileNameArr = fileName.Split(@"\");
                            fileName = fileNameArr[fileNameArr.Length - 1];
                        }
                        fileName = Path.GetFileName(fileName);
                        var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                    }
                    result = sshHandler.GetMySqlSetting();
                    sshHandler.Close();
                }
            }
        }
        catch (Exception error)
        {
            _logger.LogError($"{nameof(GetMySqlSettingAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
            throw;
        }
        return result;
    }

	/// <summary>
	/// Same as the MySQL reader but runs the MariaDB settings command; an empty host list gives an
	/// empty string.
	/// </summary>
	public async Task<string> GetMariaDBSettingAsync(string ipAddr)
	{
        string result = string.Empty;
        try
        {
            var hostList = await GetHostListAsync(true);
            if (hostList.Count > 0)
            {
                var host = hostList.Find(x => x.IpAddr == ipAddr);

                using (SshHandler sshHandler = new SshHandler())
                {
                    if (string.IsNullOrEmpty(host.KeyFile))
                    {
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, string.Empty);
                    }
                    else
                    {
                        var fileName = host.KeyFile;
                        if (fileName.Contains(@"\"))
                        {
                            var fileNameArr = fileName.Split(@"\");
                            fileName = fileNameArr[fileNameArr.Length - 1];
                        }
                        fileName = Path.GetFileName(fileName);
                        var keyFile = string.IsNullOrEmpty(host.KeyFile) ? "N/A" : Path.Combine(_webHostEnvironment.WebRootPath, "download", "ppk", fileName);
                        sshHandler.Connect(host.IpAddr, host.Port, host.UserName, host.Password, keyFile);
                    }
                    result = sshHandler.GetMariaDBSetting();
                    sshHandler.Close();
                }
            }
        }
        catch (Exception error)
        {
            _logger.LogError($"{nameof(GetMariaDBSettingAsync)} Error : {(error.InnerException?.Message ?? error.Message + "\r\n" + error.StackTrace)}");
            throw;
        }
        return result;
    }
}
