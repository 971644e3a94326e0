/*
 * Computes hourly monitoring figures for each endlessly repeating Quartz job in the 'serviceTest'
 * group and writes them as rows into that job's own database. UpdateMonitoringStatistics first
 * reads the JOB_DATA of every such job and parses three values out of each. It then fans out one
 * INSERT per comma-separated service entry. All reads and inserts share one connection, command
 * and transaction, so the insert loop can start only after the job reader has been read to the end
 * and closed.
 */
using Backend.Helpers;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using MySql.Data.MySqlClient;
using System.Data;

namespace Backend.Repositories
{

    public partial class QuartzRepository : IQuartzRepository
    {
        /// <summary>
        /// Returns true once every insert has been committed, or when no matching jobs exist; any
        /// failure is logged, rolled back and rethrown, so callers never see false.
        /// </summary>
        public async Task<bool> UpdateMonitoringStatistics(string connectionString)
        {

            _logger.Info("UpdateMonitoringStatistics : Started");

            // The three lists stay index-aligned: entry i of each comes from the same job row, and
            // the insert loop looks them up by that shared index.
            List<string> lstDatabase = new List<string>();
            List<string> lstServicedescription = new List<string>();
            List<string> lstSvcid = new List<string>();


            MySqlDbConnectForQuartz mySql = new MySqlDbConnectForQuartz(connectionString);

            using (mySql)
            {
                await mySql.OpenConnection();

                using (MySqlCommand command = mySql.Connection.CreateCommand())
                {
                    MySqlTransaction transaction = await mySql.Connection.BeginTransactionAsync() as MySqlTransaction;

                    using (transaction)
                    {
                        try
                        {
                            try
                            {
                                command.Connection = mySql.Connection;
                                command.Transaction = transaction;

                                // REPEAT_COUNT = -1 limits the rows to jobs whose simple trigger
                                // repeats without end.
                                command.CommandText = @"SELECT CONVERT(JOB_DATA using utf8) AS JOB_DATA FROM sysmon.QRTZ_JOB_DETAILS A INNER JOIN sysmon.QRTZ_SIMPLE_TRIGGERS B ON A.JOB_NAME = B.TRIGGER_NAME WHERE A.JOB_GROUP = 'serviceTest' AND JOB_NAME NOT IN ('UpdateServiceTestHistorySummary') AND B.REPEAT_COUNT = -1";

                                _logger.Info("UpdateMonitoringStatistics statement : " + command.CommandText);

                                using (var queryReader1 = await command.ExecuteReaderAsync())
                                {
                                    while (await queryReader1.ReadAsync())
                                    {
                                        // Each value is the text between the first pair of double
                                        // quotes in the 2nd, 5th and 6th colon-separated pieces,
                                        // e.g. a piece "abc", splits on '"' into ["", "abc", ...]
                                        // giving abc; a shorter JOB_DATA throws
                                        // IndexOutOfRangeException, which rolls everything back.
                                        string[] values = queryReader1["JOB_DATA"].ToString().Split(':');
                                        lstDatabase.Add(values[1].ToString().Split('"')[1]);
                                        lstServicedescription.Add(values[4].ToString().Split('"')[1]);
                                        lstSvcid.Add(values[5].ToString().Split('"')[1]);
                                    }
                                    await queryReader1.CloseAsync();
                                }

                                // With no jobs the transaction is never committed, but nothing was
                                // written either.
                                if ((lstServicedescription.Count) > 0)
                                {

                                    foreach (var itemServicedescription in lstServicedescription.Select((value, index) => new { value, index }))
                                    {
                                        // Each comma-separated entry becomes one @serviceId, and
                                        // its position index1 picks the matching entry from the
                                        // same job's SVCID list.
                                        foreach (var itemSvcid in itemServicedescription.value.Split(',').Select((value1, index1) => new { value1, index1 }))
                                        {
                                            // The database key is appended directly, so
                                            // connectionString must already end in a way that lets
                                            // it parse as a new key.
                                            string connectionString1 = $@"{connectionString}database={lstDatabase[itemServicedescription.index]}";

                                            List<AlertSetting> lstAlertSetting = await GetAlertSettingAsync(connectionString1, false);
                                            var responseWaning = 0;
                                            var responseCritical = 0;
                                            if (lstAlertSetting.Count > 0)
                                            {
                                                // Only RESPONSE_TIME settings are used; if several
                                                // exist the last one wins, and if none exist both
                                                // thresholds stay 0, so no row earns APDEX credit.
                                                foreach (var item in lstAlertSetting)
                                                {
                                                    if (item.AlertName == "RESPONSE_TIME")
                                                    {
                                                        // Non-numeric threshold text throws FormatException,
                                                        // which aborts and rolls back the whole run.
                                                        responseWaning = Int32.Parse(item.AlertWarning);
                                                        responseCritical = Int32.Parse(item.AlertCritical);
                                                    }
                                                }
                                            }

                                            // Backtick quoting with doubled inner backticks lets
                                            // the database name, which cannot be a parameter, be
                                            // embedded as an identifier.
                                            string database = "`" + lstDatabase[itemServicedescription.index].Replace("`", "``") + "`";

                                            // All three subqueries read APIRUN_PERF_DATA rows for
                                            // this svcid in the current hour; APDEX counts a row
                                            // as 1 below the warning threshold and 0.5 between the
                                            // thresholds, so with warning 1000 and critical 3000
                                            // the avgtimes 500, 2000 and 4000 sum to 1.5 over a
                                            // count of 3.
                                            command.CommandText = $"INSERT INTO {database}.APIRUN_MONITOR(  SERVICE_ID, SVCID, EXEC_DATE, RESPONSE_TIME, AVAILABILITY, APDEX, CREATED_DATE ) VALUES(@serviceId ,@svcId,@execDate, "
                                                                + $"(SELECT ROUND(IFNULL(AVG(avgtime),0),0) FROM {database}.APIRUN_PERF_DATA WHERE svcid = @svcId AND execdate LIKE @execHour), "
                                                                + $"(SELECT ROUND(SUM(CASE WHEN status = @status THEN 1 ELSE 0 END) / IFNULL(COUNT(svcid),0),0)*100 FROM {database}.APIRUN_PERF_DATA WHERE svcid = @svcId AND execdate LIKE @execHour), "
                                                                + $"(SELECT ROUND((SUM(CASE WHEN avgtime > 0 AND avgtime < @responseWarning THEN 1 ELSE 0 END) + SUM(CASE WHEN avgtime > @responseWarning AND avgtime < @responseCritical THEN 0.5 ELSE 0 END))/ IFNULL(COUNT(svcid),0),0) FROM {database}.APIRUN_PERF_DATA  WHERE svcid = @svcId AND execdate LIKE @execHour),"
                                                                + "@createdDate)";

                                            // The same command object is reused for every insert,
                                            // so the previous iteration's parameters must be
                                            // removed before adding them again.
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@serviceId", itemSvcid.value1);
                                            command.Parameters.AddWithValue("@svcId", lstSvcid[itemServicedescription.index].Split(',')[itemSvcid.index1]);
                                            command.Parameters.AddWithValue("@execDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                                            // Formatting to the hour plus '%' makes LIKE match
                                            // every execdate string that starts with the current
                                            // date and hour.
                                            command.Parameters.AddWithValue("@execHour", String.Format("{0:yyyy-MM-dd HH}", DateTime.Now) + "%");
                                            // Availability counts rows whose status text equals
                                            // the name of this enum member.
                                            command.Parameters.AddWithValue("@status", Util.TestStatus.성공.ToString());
                                            command.Parameters.AddWithValue("@responseWarning", responseWaning);
                                            command.Parameters.AddWithValue("@responseCritical", responseCritical);
                                            command.Parameters.AddWithValue("@createdDate", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));

                                            _logger.Info("UpdateMonitoringStatistics statement1 : " + command.CommandText);

                                            await command.ExecuteNonQueryAsync();

                                        }
                                    }

                                    await transaction.CommitAsync();
                                }
                            }
                            catch (Exception e)
                            {
                                // Because + binds tighter than ??, an inner exception logs only
                                // its message, otherwise the outer message and stack trace are
                                // logged.
                                _logger.Error("UpdateMonitoringStatistics Error : " + (e.InnerException?.Message ?? e.Message + "\r\n" + e.StackTrace));

                                await transaction.RollbackAsync();

                                // Rethrowing after rollback lets the caller see the failure
                                // instead of the true return value.
                                throw;
                            }
                        }
                        finally
                        {
                            // Runs on success and failure alike, so the connection is closed even
                            // when the rollback path rethrows.
                            await mySql.CloseConnection();
                        }
                    }
                }
            }

            return true;
            
        }
    }
}
