/*
 * Reads and writes alert records and host settings in a MySQL database. GetCountAsync counts a
 * user's alerts over a time window. SaveAlertStatusAsync marks one alert as read. SaveAlertAsync
 * either checks host usage against the enabled alert thresholds or records one notification for a
 * defect status change. GetHostSettingAsync pairs stored host parameters with recommended values
 * taken from the alert settings. Reads pass SQL text to _dbContext and read back a DataTable.
 * Writes open the shared connection, run in a transaction and close the connection in finally.
 * Each method logs its start, end and errors, then rethrows.
 */
using Backend.Helpers;
using Backend.Models.SystemDTO;
using Host = Backend.Models.SystemDTO.Host;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System.Data;
using static Backend.Helpers.Util;

namespace Backend.Repositories
{
    public partial class SystemRepository: ISystemRepository
    {
        /// <summary>
        /// Counts alert rows for userName created after the start of the chosen period, filtered by
        /// entity type and level. For example, type "DEFECT", level "WARNING" and period "1week"
        /// counts the user's WARNING alerts from the last seven days whose ENTITY_TYPE is neither
        /// HOST nor API. The result comes from a single aggregate row; if the table has no rows the
        /// count stays 0.
        /// </summary>
        public async Task<int> GetCountAsync(string type, string level, string userName, string period)
        {
            _logger.LogInformation("GetCountAsync : Started");

            int count = 0;
            // Only four period values set a start; for any other value the string stays empty and
            // is concatenated into the comparison as is.
            string startDate = string.Empty;

            switch (period)
            {
                case "today":
                    // "today" means the last 24 hours from now, not since midnight: called at
                    // 10:00, the window starts at 10:00 the previous day. The yyyy-MM-dd HH:mm:ss
                    // format matches how CREATED_DATE values are written by SaveAlertAsync.
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-1));
                    break;
                case "1week":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-7));
                    break;
                case "2week":
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddDays(-14));
                    break;
                case "1month":
                    // AddMonths keeps the day of the month and clamps it to the last day of a
                    // shorter month, so the window is not a fixed number of days.
                    startDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMonths(-1));
                    break;
            }

            try
            {
                // startDate is built from the clock in a fixed format and is inserted without
                // escaping. userName, type and level are escaped with MySqlHelper.EscapeString,
                // and a null becomes an empty string before escaping. COUNT(ALERT_ID) counts only
                // rows with a non-null ALERT_ID.
                string strStatement = "SELECT IFNULL(COUNT(ALERT_ID),0) As count FROM APIRUN_ALERT A WHERE CREATED_DATE > '" + startDate + "' AND USERNAME = '" + MySqlHelper.EscapeString(userName ?? string.Empty) + "'";

                // "ALL" adds no entity filter, "DEFECT" excludes the HOST and API types, and any
                // other value must match ENTITY_TYPE exactly.
                if (type == "DEFECT")
                {
                    strStatement = strStatement + " AND ENTITY_TYPE NOT IN ('HOST', 'API')";
                }
                else if (type != "ALL")
                {
                    strStatement = strStatement + " AND ENTITY_TYPE = '" + MySqlHelper.EscapeString(type ?? string.Empty) + "'";
                }
                // The level filter is always applied, so a null or empty level matches only rows
                // whose LEVEL is the empty string.
                strStatement = strStatement + " AND LEVEL = '" + MySqlHelper.EscapeString(level ?? string.Empty) + "'";
              
                _logger.LogInformation("GetCountAsync statement : " + strStatement);

                // The using block disposes the DataTable once the count has been read from it.
                using (DataTable dt = await _dbContext.Dt(strStatement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // int.Parse works on the text form of the aggregate value and would throw
                        // if that text were not an integer.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
  
                _logger.LogInformation("GetCountAsync : Ended");
            }
            catch (Exception ex)
            {
                // When an inner exception exists, only its message is logged; otherwise the outer
                // message and stack trace are logged. The bare throw keeps the original stack for
                // callers.
                _logger.LogError("GetCountAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                throw;
            }

            return count;
        }

        /// <summary>
        /// Sets READTYPE to 'Y' for the alert with the given id inside a transaction. It returns
        /// true whenever no exception escapes. The affected row count is not checked, so an unknown
        /// id also yields true.
        /// </summary>
        public async Task<bool> SaveAlertStatusAsync(string id)
        {
            _logger.LogInformation("SaveAlertStatusAsync : Started");

            // The connection must be open before CreateCommand and BeginTransaction are called on
            // it; the finally block below closes it again.
            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction? myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    // Binding the command to the transaction makes the update part of the work
                    // that Commit makes permanent.
                    command.Transaction = myTrans;

                    try
                    {
                        command.CommandText = "UPDATE APIRUN_ALERT SET READTYPE = 'Y' WHERE ALERT_ID = @id";
                        // id is passed as a parameter rather than concatenated, so its value never
                        // becomes SQL text.
                        command.Parameters.AddWithValue("@id", id);
                        _logger.LogInformation("SaveAlertStatusAsync statement : " + command.CommandText);
                        await command.ExecuteNonQueryAsync();

                        myTrans.Commit();

                        _logger.LogInformation("SaveAlertStatusAsync : Ended");
                    }
                    catch (MySqlException ex)
                    {
                        _logger.LogError("SaveAlertStatusAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                        throw;
                    }
                    finally
                    {
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes alert rows in one of two ways, selected by entityType. "HOST" ignores receiver,
        /// entityKey and status and overwrites alertLevel. It reads the enabled alert settings and,
        /// for each host, evaluates usage averages against their thresholds, inserting an alert
        /// when one is exceeded. Any other entityType inserts a single NORMAL notification for
        /// receiver, with a message chosen by status. Errors are logged, the transaction is rolled
        /// back and the exception is rethrown; the connection is always closed.
        /// </summary>
        public async Task<bool> SaveAlertAsync(string receiver, string alertLevel, string entityType, string entityKey, string status)
        {
            _logger.LogDebug("SaveAlertAsync : Started");

            // Holds the enabled settings. Every threshold below is fetched from this list with
            // Find by AlertName. Find returns null when no setting has that name, and reading a
            // property of that null then throws.
            List<AlertSetting> modelList = new List<AlertSetting>();
            // In the host path, an empty alertMessage means no insert is needed; the value is
            // shared across all hosts and settings.
            string alertMessage = string.Empty;

            await _dbContext.OpenConnection();

            using (MySqlCommand command = _dbContext.Connection.CreateCommand())
            {
                using (MySqlTransaction? myTrans = _dbContext.Connection.BeginTransaction())
                {
                    command.Connection = _dbContext.Connection;
                    command.Transaction = myTrans;

                    try
                    {
                        if (entityType == "HOST")
                        {
                            command.CommandText = "SELECT ALERT_TYPE, ALERT_NAME, ALERT_ENABLED, ALERT_DURATION, ALERT_WARNING, ALERT_CRITICAL, ALERT_HOST_LIST FROM APIRUN_ALERT_SETTING WHERE ALERT_ENABLED = 'Y'";

                            _logger.LogDebug("SaveAlert statement : " + command.CommandText);

                            // The reader runs synchronously and is closed before the same command
                            // is reused. A MySQL connection allows only one open reader at a time.
                            using (MySqlDataReader mdr = command.ExecuteReader())
                            {
                                while (mdr.Read())
                                {
                                    AlertSetting model = new AlertSetting();
                                    model.AlertType = mdr["ALERT_TYPE"].ToString();
                                    model.AlertName = mdr["ALERT_NAME"].ToString();
                                    model.AlertDuration = mdr["ALERT_DURATION"].ToString();
                                    model.AlertWarning = mdr["ALERT_WARNING"].ToString();
                                    model.AlertCritical = mdr["ALERT_CRITICAL"].ToString();
                                    model.AlertHostList = mdr["ALERT_HOST_LIST"].ToString();

                                    modelList.Add(model);
                                }

                                mdr.Close();
                            }

                            if (modelList.Count > 0)
                            {
                                foreach (AlertSetting model in modelList)
                                {
                                    // AlertDuration is parsed as a number of minutes and added to
                                    // now, so a window ending now needs a negative value. For
                                    // example, "-30" at 12:00 gives a start of 11:30 and an end of
                                    // 12:00. A non-numeric duration makes double.Parse throw,
                                    // which leads to a rollback.
                                    string startTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddMinutes(double.Parse(model.AlertDuration)));
                                    string endTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                                    // The host list is fetched again for each enabled setting, so
                                    // every host is evaluated once per setting.
                                    List<Host> hostList = await GetHostListAsync(true);

                                    foreach (Host host in hostList)
                                    {
                                        // The thresholds are concatenated into the SQL as literal
                                        // text, and the host and time window are parameters.
                                        // Settings named CPU_USAGE, RUNQUEUE_LENGTH, MEMORY_USAGE
                                        // and NETWORK_USAGE must exist among the enabled rows, or
                                        // Find throws before any SQL runs. For CPU, the
                                        // second-to-last ';' field is used: "a;b;37;c" gives
                                        // "37;c" and then "37". For the run queue, the first field
                                        // of LOAD_AVERAGE is used; for the network, the first and
                                        // last fields are summed.
                                        command.CommandText = "SELECT HOSTNAME, " +
                                        "CASE WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) < " + modelList.Find(a => a.AlertName == "CPU_USAGE").AlertWarning + " THEN CPU_NORMAL, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) BETWEEN " + modelList.Find(a => a.AlertName == "CPU_USAGE").AlertWarning + "AND " + modelList.Find(a => a.AlertName == "CPU_USAGE").AlertCritical + " THEN CPU_WARNING, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)) > " + modelList.Find(a => a.AlertName == "CPU_USAGE").AlertCritical + " THEN CPU_CRITICAL END AS CPU_ALERT, " +
                                        "CASE WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) < " + modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertWarning + " THEN RUN_QUEUE_NORMAL, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) BETWEEN " + modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertWarning + "AND " + modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertCritical + " THEN RUN_QUEUE_WARNING, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(LOAD_AVERAGE, ';',1)) > " + modelList.Find(a => a.AlertName == "RUNQUEUE_LENGTH").AlertCritical + " THEN RUN_QUQUE_CRITICAL END AS RUN_QUEUE_ALERT, " +
                                        "CASE WHEN AVG(MEMORY_USAGE) < " + modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertWarning + " THEN MEMORY_NORMAL, " +
                                        "     WHEN AVG(MEMORY_USAGE) BETWEEN " + modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertWarning + "AND " + modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertCritical + " THEN MEMORY_WARNING, " +
                                        "     WHEN AVG(MEMORY_USAGE) > " + modelList.Find(a => a.AlertName == "MEMORY_USAGE").AlertCritical + " THEN MEMORY_CRITICAL END AS MEMORY_ALERT, " +
                                        "CASE WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1))) +  < " + modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertWarning + " THEN NETWORK_NORMAL, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1))) +  BETWEEN " + modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertWarning + "AND " + modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertCritical + " THEN NETWORK_WARNING, " +
                                        "     WHEN AVG(SUBSTRING_INDEX(NETWORK_USAGE, ';',1) + SUBSTRING_INDEX(NETWORK_USAGE, ';',-1))) > " + modelList.Find(a => a.AlertName == "NETWORK_USAGE").AlertCritical + " THEN RUN_QUQUE_CRITICAL END AS NETWORK_ALERT, " +
                                        "DISK_FREE, DISK_USAGE, SERVICE_PORT_STATUS, " +
                                        "FROM APIRUN_HOST A  " +
                                       "INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                                       "WHERE EXEC_DATE BETWEEN @startTime AND @endTime " +
                                       "AND HOSTNAME = @hostName " +
                                       "GROUP BY HOSTNAME";
                                        // The command still carries parameters from earlier hosts.
                                        // Clearing them first stops old values or duplicate names
                                        // from reaching this query.
                                        command.Parameters.Clear();
                                        command.Parameters.AddWithValue("@startTime", startTime);
                                        command.Parameters.AddWithValue("@endTime", endTime);
                                        // The window bounds are passed as text in the same
                                        // yyyy-MM-dd HH:mm:ss format used for stored dates.
                                        command.Parameters.AddWithValue("@hostName", host.HostName);

                                        _logger.LogDebug("SaveAlert statement : " + command.CommandText);

                                        using (MySqlDataReader mdr = command.ExecuteReader())
                                        {
                                            while (mdr.Read())
                                            {
                                                // Only the first matching branch applies to each
                                                // row, in this order: CPU, run queue, memory,
                                                // network, disk free, disk usage, service ports. The
                                                // message thresholds are looked up under other
                                                // names, such as CPU_CRITICAL or RUN_QUEUE_WARNING,
                                                // and each must exist among the enabled settings
                                                // when its branch runs.
                                                if (mdr["CPU_ALERT"].ToString() == "CPU_WARNING")
                                                {
                                                    alertLevel = "WARNING";
                                                    alertMessage = "CPU_USAGE exceeds " + modelList.Find(a => a.AlertName == "CPU_USAGE").AlertWarning;
                                                }
                                                else if (mdr["CPU_ALERT"].ToString() == "CPU_CRITICAL")
                                                {
                                                    alertLevel = "CRITICAL";
                                                    alertMessage = "CPU_USAGE exceeds " + modelList.Find(a => a.AlertName == "CPU_CRITICAL").AlertCritical;
                                                }
                                                else if (mdr["RUN_QUEUE_ALERT"].ToString() == "RUN_QUEUE_WARNING")
                                                {
                                                    alertLevel = "WARNING";
                                                    alertMessage = "RUN_QUEUE_USAGE exceeds " + modelList.Find(a => a.AlertName == "RUN_QUEUE_WARNING").AlertWarning;
                                                }
                                                else if (mdr["RUN_QUEUE_ALERT"].ToString() == "RUN_QUEUE_CRITICAL")
                                                {
                                                    alertLevel = "CRITICAL";
                                                    alertMessage = "RUN_QUEUE_USAGE exceeds " + modelList.Find(a => a.AlertName == "RUN_QUEUE_CRITICAL").AlertCritical;
                                                }
                                                else if (mdr["MEMORY_ALERT"].ToString() == "MEMORY_WARNING")
                                                {
                                                    alertLevel = "WARNING";
                                                    alertMessage = "MEMORY_USAGE exceeds " + modelList.Find(a => a.AlertName == "MEMORY_WARNING").AlertWarning;
                                                }
                                                else if (mdr["MEMORY_ALERT"].ToString() == "MEMORY_CRITICAL")
                                                {
                                                    alertLevel = "CRITICAL";
                                                    alertMessage = "MEMORY_USAGE exceeds " + modelList.Find(a => a.AlertName == "MEMORY_CRITICAL").AlertCritical;
                                                }
                                                else if (mdr["NETWORK_ALERT"].ToString() == "NETWORK_WARNING")
                                                {
                                                    alertLevel = "WARNING";
                                                    alertMessage = "NETWORK_USAGE exceeds " + modelList.Find(a => a.AlertName == "NETWORK_WARNING").AlertWarning;
                                                }
                                                else if (mdr["NETWORK_ALERT"].ToString() == "NETWORK_CRITICAL")
                                                {
                                                    alertLevel = "CRITICAL";
                                                    alertMessage = "NETWORK_USAGE exceeds " + modelList.Find(a => a.AlertName == "NETWORK_CRITICAL").AlertCritical;
                                                }
                                                else if (!string.IsNullOrEmpty(mdr["DISK_FREE"].ToString()))
                                                {
                                                    // DISK_FREE holds newline-separated entries of the
                                                    // form name;NN%. Carriage returns are removed before
                                                    // splitting on '\n'. Every entry, including an empty
                                                    // one from a trailing newline, needs a second field,
                                                    // or indexing throws.
                                                    List<string> diskFreeList = mdr["DISK_FREE"].ToString().Replace("\r", string.Empty).Split('\n').ToList<string>();

                                                    foreach (string str in diskFreeList)
                                                    {
                                                        // The percent is compared strictly on both sides.
                                                        // For example, with a warning of 80 and a critical
                                                        // of 90, "/var;85%" gives WARNING, "/var;95%" gives
                                                        // CRITICAL, and exactly 90 matches neither branch. A
                                                        // later entry overwrites an earlier entry's level
                                                        // and message, so the last match wins.
                                                        if (int.Parse(str.Split(';')[1].TrimEnd('%')) > int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_WARNING").AlertWarning) &&
                                                             int.Parse(str.Split(';')[1].TrimEnd('%')) < int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical))
                                                        {
                                                            alertLevel = "WARNING";
                                                            alertMessage = str.Split(';')[0] + " DISK_FREE exceeds " + modelList.Find(a => a.AlertName == "DISK_FREE_WARNING").AlertWarning;
                                                        }
                                                        else if (int.Parse(str.Split(';')[1].TrimEnd('%')) > int.Parse(modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical))
                                                        {
                                                            alertLevel = "CRITICAL";
                                                            alertMessage = str.Split(';')[0] + " DISK_FREE exceeds " + modelList.Find(a => a.AlertName == "DISK_FREE_CRITICAL").AlertCritical;
                                                        }
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(mdr["DISK_USAGE"].ToString()))
                                                {
                                                    // DISK_USAGE entries are separated by commas, and
                                                    // the fourth ';' field is the integer compared. For
                                                    // example, "/data;100;60;75" compares 75 against the
                                                    // DISK_USAGE_WARNING and DISK_USAGE_CRITICAL values.
                                                    List<string> diskUsageList = mdr["DISK_USAGE"].ToString().Split(',').ToList<string>();

                                                    foreach (string str in diskUsageList)
                                                    {
                                                        if (int.Parse(str.Split(';')[3]) > int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_WARNING").AlertWarning) &&
                                                            int.Parse(str.Split(';')[3]) < int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical))
                                                        {
                                                            alertLevel = "WARNING";
                                                            alertMessage = str.Split(';')[0] + " DISK_USAGE exceeds " + modelList.Find(a => a.AlertName == "DISK_USAGE_WARNING").AlertWarning;
                                                        }
                                                        else if (int.Parse(str.Split(';')[3]) > int.Parse(modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical))
                                                        {
                                                            alertLevel = "CRITICAL";
                                                            alertMessage = str.Split(';')[0] + " DISK_USAGE exceeds " + modelList.Find(a => a.AlertName == "DISK_USAGE_CRITICAL").AlertCritical;
                                                        }
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(mdr["SERVICE_PORT_STATUS"].ToString()))
                                                {
                                                    // SERVICE_PORT_STATUS entries have the form
                                                    // name;status. A status of exactly 0 marks that name
                                                    // CRITICAL with a "SERVICE DOWN" message, and any
                                                    // other integer leaves the current alert untouched.
                                                    List<string> servicePortStatusList = mdr["SERVICE_PORT_STATUS"].ToString().Split(',').ToList<string>();

                                                    foreach (string str in servicePortStatusList)
                                                    {
                                                        if (int.Parse(str.Split(';')[1]) == 0)
                                                        {
                                                            alertLevel = "CRITICAL";
                                                            alertMessage = str.Split(';')[0] + " SERVICE DOWN ";
                                                        }
                                                    }
                                                }
                                            }

                                            mdr.Close();
                                        }

                                        // The insert runs only when some branch produced a
                                        // message. ENTITY_TYPE is fixed to 'HOST' and ENTITY_KEY
                                        // is the host name. CREATED_DATE is the local time
                                        // embedded as text, and READTYPE starts as 'N'. Commit is
                                        // called right after this insert.
                                        if (!string.IsNullOrEmpty(alertMessage))
                                        {
                                            command.CommandText = " INSERT INTO APIRUN_ALERT(" +
                                                "  USERNAME, " +
                                                "  LEVEL, ENTITY_TYPE, ENTITY_KEY, DESCRIPTION, " +
                                                "  CREATED_DATE, READTYPE) VALUES (" +
                                                " testmanager, @alertLevel, 'HOST', @entityKey, @alertMessage, " +
                                                "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "', 'N')";
                                            // Clearing removes the window and host parameters of
                                            // the usage query before the insert's own parameters
                                            // are added.
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@alertLevel", alertLevel);
                                            command.Parameters.AddWithValue("@entityKey", host.HostName);
                                            command.Parameters.AddWithValue("@alertMessage", alertMessage);

                                            _logger.LogDebug("SaveAlertAsync statement : " + command.CommandText);

                                            command.ExecuteNonQuery();

                                            myTrans.Commit();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The message is chosen by matching status against the text of three
                            // TuningStatus values, and the first value also embeds receiver. Any
                            // other status leaves alertMessage empty, and the row is still
                            // inserted with an empty DESCRIPTION.
                            if (status == TuningStatus.조치자지정.ToString())
                                alertMessage = $"결함번호({entityKey})가 {receiver}에게 배정되었습니다.";
                            else if (status == TuningStatus.조치완료.ToString())
                            {
                                alertMessage = "결함번호(" + entityKey + ")가 조치되었습니다.";
                            }
                            else if (status == TuningStatus.확인완료.ToString())
                            {
                                alertMessage = "결함번호(" + entityKey + ")가  확인완료되었습니다.";
                            }

                            // LEVEL is fixed to 'NORMAL' and READTYPE to 'N'. The row therefore
                            // counts as unread until SaveAlertStatusAsync sets it to 'Y', and it
                            // is counted by GetCountAsync only when its level filter is "NORMAL".
                            command.CommandText = " INSERT INTO APIRUN_ALERT(" +
                                "  USERNAME, " +
                                "  LEVEL, ENTITY_TYPE, ENTITY_KEY, DESCRIPTION, " +
                                "  CREATED_DATE, READTYPE) VALUES (" +
                                " @receiver, 'NORMAL', @entityType, @entityKey, @alertMessage, " +
                                "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "', 'N')";
                            // No Parameters.Clear is needed here because the command has carried
                            // no parameters on this path.
                            command.Parameters.AddWithValue("@receiver", receiver);
                            command.Parameters.AddWithValue("@entityType", entityType);
                            command.Parameters.AddWithValue("@entityKey", entityKey);
                            command.Parameters.AddWithValue("@alertMessage", alertMessage);

                            _logger.LogInformation("SaveAlert statement : " + command.CommandText);

                            command.ExecuteNonQuery();

                            myTrans.Commit();
                        }

                        _logger.LogDebug("SaveAlertAsync : Ended");
                    }
                    catch (Exception ex)
                    {

                        // Any exception type is logged here, the transaction is rolled back and
                        // the exception is rethrown; the finally block then closes the connection.
                        _logger.LogError("SaveAlertAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));

                        myTrans.Rollback();

                        throw;
                    }
                    finally
                    {
                        //Close Connection
                        await _dbContext.CloseConnection();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the stored host parameters for one IP address, or for all hosts when ipAddr is
        /// null or empty. Each row whose PARAMETER equals an alert setting's AlertName becomes one
        /// HostSetting with a recommendation built from that setting. Rows without a matching
        /// setting are dropped, and an empty table yields an empty list.
        /// </summary>
        public async Task<List<HostSetting>> GetHostSettingAsync(string ipAddr)
        {
            _logger.LogInformation("GetHostSettingAsync : Started");

            var modelList = new List<HostSetting>();
            
            try
            {
                string statement = string.Empty;

                if (!string.IsNullOrEmpty(ipAddr))
                {
                    // The IP address is escaped before being concatenated into the WHERE clause.
                    statement = "SELECT IP_ADDR, TYPE, PARAMETER, VALUE FROM APIRUN_HOST_SETTING WHERE IP_ADDR = '" + MySqlHelper.EscapeString(ipAddr) + "'";
                }
                else
                {
                    statement = "SELECT IP_ADDR, TYPE, PARAMETER, VALUE FROM APIRUN_HOST_SETTING";
                }

                _logger.LogInformation("GetHostSettingAsync statement : " + statement);

                DataTable dt = await _dbContext.Dt(statement);
                
                // The alert settings are loaded once and scanned for every row, so the cost grows
                // with rows times settings.
                List<AlertSetting> alertSetting = await GetAlertSettingAsync(false);

                if(dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // break stops at the first setting with the same name, so each row
                        // produces at most one HostSetting even when names repeat.
                        foreach( AlertSetting item in alertSetting)
                        {
                            if(item.AlertName == row["PARAMETER"].ToString())
                            {
                                HostSetting model = new HostSetting();

                                model.IpAddr = row["IP_ADDR"].ToString();
                                model.Type = row["TYPE"].ToString();
                                model.Parameter = row["PARAMETER"].ToString();
                                model.Value = row["VALUE"].ToString();
                                // For the two TCP memory parameters, the recommendation joins
                                // three values: warning, the fixed 131072 and critical. For
                                // example, 10 and 20 give "10 131072 20". The port range uses
                                // "warning critical", and every other parameter uses the critical
                                // value alone.
                                if (item.AlertName == "NET.IPV4.TCP_RMEM" || item.AlertName == "NET.IPV4.TCP_WMEM")
                                {
                                    model.Recommendation = item.AlertWarning + " 131072 " + item.AlertCritical;
                                } else if (item.AlertName == "NET.IPV4.IP_LOCAL_PORT_RANGE")
                                {
                                    model.Recommendation = item.AlertWarning + " " + item.AlertCritical;
                                }
                                else
                                {
                                    model.Recommendation = item.AlertCritical;
                                }

                                modelList.Add(model);

                                break;
                            }
                        }
                    }
                }
                // This end entry is logged only when the query and the matching completed without
                // an exception.
                _logger.LogInformation("GetHostSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetHostSettingAsync Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                
                throw;
            }

            return modelList;
        }
    }
}
