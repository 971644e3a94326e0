/*
 * Reads and writes the settings columns of the APIRUN_PROJECT row with PROJECT_ID 1 (Jira,
 * notification, tool, project type and environment URLs) through the injected database connection.
 * It also drops a project's schema and folder. SQL text is built by concatenation, and string
 * values pass through EscapeSqlValue or ToSqlScalar first. Each method logs its start and end, and
 * on failure logs the error and rethrows. The connection's ProjectName is shared, mutable state:
 * several methods set it to a project name, to "systemdb" or to empty, and later calls on the same
 * connection run with whatever value was left.
 */
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Models.SystemDTO;
using Microsoft.Extensions.Caching.Memory;

namespace Backend.Repositories
{
	/// <summary>
	/// Represents a repository for system-related data access.
	/// </summary>
	public partial class SystemRepository : ISystemRepository
	{
		private readonly ILogger<SystemRepository> _logger;

		/// <summary>
		/// Shared by every method here; its ProjectName is reassigned in DeleteProjectAsync,
		/// GetProjectAllListAsync and GetEnvironmentAsync, and the Dt and NonQueryAsync calls run
		/// under whatever value it currently holds.
		/// </summary>
		private readonly IMySqldbConnect _dbContext;

		private readonly IUserOption _userOption;

		private readonly IHttpContextAccessor _httpContextAccessor;

		private readonly IWebHostEnvironment _webHostEnvironment;

		private readonly IWhatapClient _whatapClient;

		private readonly IMemoryCache _memoryCache;

		public SystemRepository(ILogger<SystemRepository> logger, IMySqldbConnect dbContext, IUserOption userOption, IHttpContextAccessor httpContextAccessor, IWebHostEnvironment webHostEnvironment, IWhatapClient whatapClient, IMemoryCache memoryCache)
		{
			_logger = logger;
			_dbContext = dbContext;
			_userOption = userOption;
			_httpContextAccessor = httpContextAccessor;
			_webHostEnvironment = webHostEnvironment;
			_whatapClient = whatapClient;
			_memoryCache = memoryCache;
		}

		/// <summary>
		/// Makes text fit inside a single-quoted SQL literal by doubling backslashes and single
		/// quotes, e.g. O'Neil\x becomes O''Neil\\x. A null input returns null, which concatenates
		/// as nothing, so a null property is written as ''.
		/// </summary>
		private static string? EscapeSqlValue(string? value)
		{
			return value?.Replace("\\", "\\\\").Replace("'", "''");
		}

		/// <summary>
		/// Chooses how a text value is written into SQL. Input is trimmed, so "  42 " becomes 42
		/// and "+7" becomes 7. "true" in any letter case becomes TRUE, and "1" stays the number 1
		/// because the integer test runs first. Anything else, including a number too large for
		/// long, becomes an escaped quoted literal; null or blank gives ''.
		/// </summary>
		private static string ToSqlScalar(string? value)
		{
			string text = value?.Trim() ?? string.Empty;
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
			{
				return number.ToString(CultureInfo.InvariantCulture);
			}
			if (bool.TryParse(text, out bool flag))
			{
				return flag ? "TRUE" : "FALSE";
			}
			return "'" + EscapeSqlValue(text) + "'";
		}

		/// <summary>
		/// The result is true whether or not the drop reports success, so callers see failure only
		/// as a rethrown exception.
		/// </summary>
		async Task<bool> ISystemRepository.DeleteProjectAsync(string projectName)
		{
			try
			{
				// The folder path is resolved while ProjectName names the project being deleted,
				// so GetProjectFolderPath runs under that name.
				_dbContext.ProjectName = projectName;
				string projectFolderPath = GetProjectFolderPath();
				// The name is switched to "systemdb" only after the path is known and before the
				// schema is dropped.
				_dbContext.ProjectName = "systemdb";
				if (await _dbContext.DropSchemaAsync(projectName))
				{
					// Files are removed only after the schema drop returns true. If it returns
					// false, the folder is left in place.
					FileMgmt.DeleteProject(projectFolderPath, projectName);
					return true;
				}
			}
			catch (Exception ex)
			{
				// When an inner exception exists, only its message is logged; otherwise the outer
				// message and stack trace are logged. throw; keeps the original stack for the
				// caller.
				_logger.LogError("DeleteProject Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return true;
		}

		/// <summary>
		/// With no matching row, the defaults of a new JiraSetting are returned. With several rows,
		/// the last row's values win.
		/// </summary>
		async Task<JiraSetting> ISystemRepository.GetJiraSettingAsync()
		{
			_logger.LogInformation("GetJiraSettingAsync : Started");
			JiraSetting model = new JiraSetting();
			try
			{
				string query = "SELECT  " +
					"JIRA_SERVER, " +
					"JIRA_PORT, " +
					"JIRA_PROJECT, " +
					"JIRA_ISSUE_TYPE, " +
					"JIRA_MAPPING, " +
					"JIRA_USER_NAME, " +
					"JIRA_PASSWORD, " +
					"JIRA_ENABLED FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

				_logger.LogInformation("GetJiraSettingAsync statement : " + query);
				using (DataTable dataTable = await _dbContext.Dt(query))
				{
					if (dataTable.Rows.Count > 0)
					{
						foreach (DataRow row in dataTable.Rows)
						{
							model.JiraServer = row["JIRA_SERVER"].ToString();
							// JIRA_PORT is the only column parsed here. A NULL column gives an
							// empty string, and int.Parse then throws FormatException, which is
							// logged and rethrown.
							model.JiraPort = int.Parse(row["JIRA_PORT"].ToString()!);
							model.JiraProject = row["JIRA_PROJECT"].ToString();
							model.JiraIssueType = row["JIRA_ISSUE_TYPE"].ToString();
							model.JiraMapping = row["JIRA_MAPPING"].ToString();
							model.JiraUserName = row["JIRA_USER_NAME"].ToString();
							model.JiraPassword = row["JIRA_PASSWORD"].ToString();
							model.JiraEnabled = row["JIRA_ENABLED"].ToString();
						}
					}
				}
				_logger.LogInformation("GetJiraSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("GetJiraSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return model;
		}

		/// <summary>
		/// The name is cleared only when GetProjectList succeeds. If it throws, ProjectName stays
		/// "systemdb" for later calls.
		/// </summary>
		async Task<List<string>> ISystemRepository.GetProjectAllListAsync(string customer)
		{
			_logger.LogInformation("GetProjectAllListAsync : Started");
			List<string> projectList = new List<string>();
			try
			{
				_dbContext.ProjectName = "systemdb";
				projectList = await _dbContext.GetProjectList(customer);
				_dbContext.ProjectName = string.Empty;
			}
			catch (Exception error)
			{
				_logger.LogError("GetProjectAllListAsync Error : " + ((error.InnerException == null) ? (error.Message + "\r\n" + error.StackTrace) : error.InnerException!.Message));
				throw;
			}
			_logger.LogInformation("GetProjectAllListAsync : Ended");
			return projectList;
		}

		/// <summary>
		/// Every column is copied as text; a NULL column becomes an empty string.
		/// </summary>
		async Task<ProjectSetting> ISystemRepository.GetProjectSettingAsync()
		{
			_logger.LogInformation("GetProjectSettingAsync : Started");
			ProjectSetting model = new ProjectSetting();
			try
			{
				string query = "SELECT TYPE, TEST_TYPE, FT_DEFECT_TYPE, PT_DEFECT_TYPE, FT_DETAIL_TYPE, PT_DETAIL_TYPE FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

				_logger.LogInformation("GetProjectSettingAsync statement : " + query);
				using (DataTable dataTable = await _dbContext.Dt(query))
				{
					if (dataTable.Rows.Count > 0)
					{
						foreach (DataRow row in dataTable.Rows)
						{
							model.Type = row["TYPE"].ToString();
							model.FtDefType = row["FT_DEFECT_TYPE"].ToString();
							model.PtDefType = row["PT_DEFECT_TYPE"].ToString();
							model.TestType = row["TEST_TYPE"].ToString();
							model.FtDetailType = row["FT_DETAIL_TYPE"].ToString();
							model.PtDetailType = row["PT_DETAIL_TYPE"].ToString();
						}
					}
				}
				_logger.LogInformation("GetProjectSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("GetProjectSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return model;
		}

		async Task<NotificationSetting> ISystemRepository.GetNotificationSettingAsync()
		{
			_logger.LogInformation("GetNotificationSettingAsync : Started");
			NotificationSetting model = new NotificationSetting();
			try
			{
				string query = "SELECT  " +
					"SMTP_SERVER, " +
					"SMTP_PORT, " +
					"SMTP_USER_NAME, " +
					"SMTP_PASSWORD, " +
					"SMTP_ENABLED, " +
					"SLACK_ENABLED, " +
					"SLACK_URL, " +
					"SLACK_CHANNEL, " +
					"LINE_ENABLED, " +
					"LINE_TOKEN FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

				_logger.LogInformation("GetNotificationSettingAsync statement : " + query);
				using (DataTable dataTable = await _dbContext.Dt(query))
				{
					if (dataTable.Rows.Count > 0)
					{
						foreach (DataRow row in dataTable.Rows)
						{
							model.SmtpServer = row["SMTP_SERVER"].ToString();
							// The port stays text here. UpdateNotificationSettingAsync writes it
							// back through ToSqlScalar, so "587" is stored as the number 587.
							model.SmtpPort = row["SMTP_PORT"].ToString();
							model.SmtpUserName = row["SMTP_USER_NAME"].ToString();
							model.SmtpPassword = row["SMTP_PASSWORD"].ToString();
							model.SmtpEnabled = row["SMTP_ENABLED"].ToString();
							model.SlackEnabled = row["SLACK_ENABLED"].ToString();
							model.SlackUrl = row["SLACK_URL"].ToString();
							model.SlackChannel = row["SLACK_CHANNEL"].ToString();
							model.LineEnabled = row["LINE_ENABLED"].ToString();
							model.LineToken = row["LINE_TOKEN"].ToString();
						}
					}
				}
				_logger.LogInformation("GetNotificationSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("GetNotificationSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return model;
		}

		public async Task<ToolSetting> GetToolSettingAsync()
		{
			_logger.LogInformation("GetToolSettingAsync : Started");
			ToolSetting model = new ToolSetting();
			try
			{
				string query = "SELECT  " +
					"TEST_TOOL, " +
					"INFLUXDB_URL, " +
					"INFLUXDB_TOKEN, " +
					"TEST_TOOL_PATH, " +
					"TEST_TOOL_OS, " +
					"GRAFANA_URL, " +
					"MONITORING, " +
					"WHATAP_URL, " +
					"WHATAP_TOKEN, " +
					"WHATAP_PROJECT_CODE FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

				_logger.LogInformation("GetToolSettingAsync statement : " + query);
				using (DataTable dataTable = await _dbContext.Dt(query))
				{
					if (dataTable.Rows.Count > 0)
					{
						foreach (DataRow row in dataTable.Rows)
						{
							model.TestTool = row["TEST_TOOL"].ToString();
							model.InfluxDbUrl = row["INFLUXDB_URL"].ToString();
							model.InfluxDbToken = row["INFLUXDB_TOKEN"].ToString();
							// The stored TEST_TOOL_PATH is used only on a Windows host whose tool
							// is "JM". Any other case, for example a Linux host with a stored
							// Windows path, gets the fixed path below.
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
				_logger.LogInformation("GetToolSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("GetToolSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return model;
		}

		async Task<bool> ISystemRepository.UpdateJiraSettingAsync(JiraSetting model)
		{
			_logger.LogInformation("UpdateJiraSetting : Started");
			bool status = false;
			try
			{
				// JiraPort is an int, so it is concatenated without quotes or escaping.
				// JiraEnabled goes through ToSqlScalar, so "true" is written as TRUE.
				string query = "UPDATE APIRUN_PROJECT SET " +
					"JIRA_ENABLED = " + ToSqlScalar(model.JiraEnabled) + ", " +
					"JIRA_SERVER = '" + EscapeSqlValue(model.JiraServer) + "', " +
					"JIRA_PORT = " + model.JiraPort + ", " +
					"JIRA_PROJECT = '" + EscapeSqlValue(model.JiraProject) + "', " +
					"JIRA_ISSUE_TYPE = '" + EscapeSqlValue(model.JiraIssueType) + "', " +
					"JIRA_MAPPING = '" + EscapeSqlValue(model.JiraMapping) + "', " +
					"JIRA_USER_NAME = '" + EscapeSqlValue(model.JiraUserName) + "', " +
					"JIRA_PASSWORD = '" + EscapeSqlValue(model.JiraPassword) + "' WHERE PROJECT_ID = 1";

				// Only a fixed summary is logged, because the statement carries the Jira password.
				_logger.LogInformation("UpdateJiraSetting statement : UPDATE APIRUN_PROJECT (credentials omitted)");
				// Status becomes true only when exactly one row is affected. Zero rows, e.g. no
				// PROJECT_ID 1 row, leaves it false.
				if (await _dbContext.NonQueryAsync(query) == 1)
				{
					status = true;
				}
				_logger.LogInformation("UpdateJiraSetting : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateJiraSetting Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return status;
		}

		async Task<bool> ISystemRepository.UpdateNotificationSettingAsync(NotificationSetting model)
		{
			_logger.LogInformation("UpdateNotificationSettingAsync : Started");
			try
			{
				// The enabled flags and the port go through ToSqlScalar, so "True" becomes TRUE
				// and "25" becomes 25. Any other text is quoted.
				string query = "UPDATE APIRUN_PROJECT SET " +
					"SMTP_ENABLED = " + ToSqlScalar(model.SmtpEnabled) + ", " +
					"SMTP_SERVER = '" + EscapeSqlValue(model.SmtpServer) + "', " +
					"SMTP_PORT = " + ToSqlScalar(model.SmtpPort) + ", " +
					"SMTP_USER_NAME = '" + EscapeSqlValue(model.SmtpUserName) + "', " +
					"SMTP_PASSWORD = '" + EscapeSqlValue(model.SmtpPassword) + "', " +
					"SLACK_ENABLED = " + ToSqlScalar(model.SlackEnabled) + ", " +
					"SLACK_URL = '" + EscapeSqlValue(model.SlackUrl) + "', " +
					"SLACK_CHANNEL = '" + EscapeSqlValue(model.SlackChannel) + "', " +
					"LINE_ENABLED = " + ToSqlScalar(model.LineEnabled) + ", " +
					"LINE_TOKEN = '" + EscapeSqlValue(model.LineToken) + "' WHERE PROJECT_ID = 1";

				_logger.LogInformation("UpdateNotificationSettingAsync statement : UPDATE APIRUN_PROJECT (credentials omitted)");
				await _dbContext.NonQueryAsync(query);
				_logger.LogInformation("UpdateNotificationSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateNotificationSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			// True is returned regardless of how many rows the update touched.
			return true;
		}

		async Task<bool> ISystemRepository.UpdateToolSettingAsync(ToolSetting model)
		{
			_logger.LogInformation("UpdateToolSettingAsync : Started");
			// This step runs before the try block and changes the caller's model. A null
			// TestToolPath throws NullReferenceException here without being logged.
			if (model.TestToolPath.Contains("\\") && !model.TestToolPath.Contains("\\\\"))
			{
				// This doubles single backslashes when the path holds no doubled pair, e.g.
				// C:\jmeter becomes C:\\jmeter.
				model.TestToolPath = model.TestToolPath.Replace("\\", "\\\\");
			}
			try
			{
				string query = "UPDATE APIRUN_PROJECT SET " +
					"TEST_TOOL = '" + EscapeSqlValue(model.TestTool) + "', " +
					"TEST_TOOL_PATH = '" + EscapeSqlValue(model.TestToolPath.Replace("\\\\", "\\")) + "', " +
					"TEST_TOOL_OS = '" + EscapeSqlValue(model.TestToolOs) + "', " +
					"INFLUXDB_URL = '" + EscapeSqlValue(model.InfluxDbUrl) + "', " +
					"INFLUXDB_TOKEN = '" + EscapeSqlValue(model.InfluxDbToken) + "', " +
					"GRAFANA_URL = '" + EscapeSqlValue(model.GrafanaUrl) + "', " +
					"MONITORING = '" + EscapeSqlValue(model.Monitoring) + "', " +
					"WHATAP_URL = '" + EscapeSqlValue(model.WhatapUrl) + "', " +
					"WHATAP_PROJECT_CODE = '" + EscapeSqlValue(model.WhatapProjectCode) + "', " +
					"WHATAP_TOKEN = '" + EscapeSqlValue(model.WhatapToken) + "' WHERE PROJECT_ID = 1";

				_logger.LogInformation("UpdateToolSettingAsync statement : UPDATE APIRUN_PROJECT (credentials omitted)");
				await _dbContext.NonQueryAsync(query);
				_logger.LogInformation("UpdateToolSettingAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateToolSettingAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			return true;
		}

		/// <summary>
		/// This is a synchronous wrapper. On Windows it blocks on GetProjectFolderPathAsync, and on
		/// Linux it returns the fixed /testmanager/project. On any other OS it returns an empty
		/// string.
		/// </summary>
		public string GetProjectFolderPath()
		{
			_logger.LogInformation("GetProjectFolderPathAsync : Started");
			string projectPath = string.Empty;
			try
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					// The async lookup runs on a thread-pool thread and .Result blocks until it
					// ends. An exception there arrives wrapped in AggregateException, so the catch
					// logs the inner message.
					projectPath = Task.Run(async () => await GetProjectFolderPathAsync()).Result;
				}
				else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				{
					projectPath = Path.Combine("/testmanager", "project");
				}
				_logger.LogInformation("GetProjectFolderPathAsync : Ended");
				return projectPath;
			}
			catch (Exception ex)
			{
				_logger.LogError("GetProjectFolderPathAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
		}

		async Task<bool> ISystemRepository.UpdateProjectSettingAsync(ProjectSetting model)
		{
			_logger.LogInformation("UpdateProjectAsync : Started");
			try
			{
				string statement = "UPDATE APIRUN_PROJECT SET " +
					"TYPE = '" + EscapeSqlValue(model.Type) + "', " +
					"FT_DEFECT_TYPE = '" + EscapeSqlValue(model.FtDefType) + "', " +
					"PT_DEFECT_TYPE = '" + EscapeSqlValue(model.PtDefType) + "', " +
					"TEST_TYPE = '" + EscapeSqlValue(model.TestType) + "', " +
					"FT_DETAIL_TYPE = '" + EscapeSqlValue(model.FtDetailType) + "', " +
					"PT_DETAIL_TYPE = '" + EscapeSqlValue(model.PtDetailType) + "' WHERE PROJECT_ID = 1";

				// The full statement is logged here because it holds only type fields, unlike the
				// credential-bearing updates.
				_logger.LogInformation("UpdateProjectAsync statement : " + statement);
				await _dbContext.NonQueryAsync(statement);
				_logger.LogInformation("UpdateProjectAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateProjectAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException!.Message));
				throw;
			}
			// True is returned regardless of rows affected; only an exception reports failure.
			return true;
		}

		async Task<EnvironmentInfo> ISystemRepository.GetEnvironmentAsync()
		{
			_logger.LogInformation("GetEnvironmentAsync : Started");
			EnvironmentInfo model = new EnvironmentInfo();
			try
			{
				string query = "SELECT DEV_URL, STG_URL, PRD_URL FROM APIRUN_PROJECT WHERE PROJECT_ID = 1";

				// This uses a structured log template with a named placeholder, unlike the
				// concatenated messages elsewhere.
				_logger.LogInformation("RetrieveEnvironmentInfo statement : {statement}", query);
				using DataTable dataTable = await _dbContext.Dt(query);
				if (dataTable.Rows.Count > 0)
				{
					foreach (DataRow row in dataTable.Rows)
					{
						// TrimEnd removes every trailing slash, so a stored value ending in
						// "/api//" is returned ending in "/api". A NULL column becomes an empty
						// string.
						model.DevUrl = row["DEV_URL"].ToString().TrimEnd('/');
						model.StgUrl = row["STG_URL"].ToString().TrimEnd('/');
						model.PrdUrl = row["PRD_URL"].ToString().TrimEnd('/');
					}
				}
				// ProjectName is cleared only after a successful read. On an exception it keeps
				// whatever value it held before.
				_dbContext.ProjectName = string.Empty;
				_logger.LogInformation("GetEnvironmentAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("GetEnvironmentAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException.Message));
				throw;
			}
			return model;
		}

		async Task<bool> ISystemRepository.UpdateEnvironmentAsync(EnvironmentInfo model)
		{
			_logger.LogInformation("UpdateEnvironmentAsync : Started");
			try
			{
				// Trailing slashes are also trimmed on write, so stored URLs never end in '/'. A
				// null URL property throws NullReferenceException inside the try, and it is logged
				// and rethrown.
				string statement = "UPDATE APIRUN_PROJECT SET " +
					"DEV_URL = '" + EscapeSqlValue(model.DevUrl.ToString().TrimEnd('/')) + "', " +
					"STG_URL = '" + EscapeSqlValue(model.StgUrl.ToString().TrimEnd('/')) + "', " +
					"PRD_URL = '" + EscapeSqlValue(model.PrdUrl.ToString().TrimEnd('/')) + "' WHERE PROJECT_ID = 1";

				_logger.LogInformation("UpdateEnvironmentAsync statement : " + statement);
				await _dbContext.NonQueryAsync(statement);
				_logger.LogInformation("UpdateEnvironmentAsync : Ended");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateEnvironmentAsync Error : " + ((ex.InnerException == null) ? (ex.Message + "\r\n" + ex.StackTrace) : ex.InnerException.Message));
				throw;
			}
			// True is returned regardless of rows affected; an update that matches no row still
			// reports success.
			return true;
		}
	}
}
