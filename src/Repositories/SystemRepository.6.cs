/*
 * Builds three summaries of monitored hosts for a date range: per-host resource usage, database
 * service metrics and web server metrics. Each public method first passes both bounds through
 * SqlDateLiteral, splices them into a MySQL statement that joins APIRUN_HOST with
 * APIRUN_HOST_USAGE, runs it through _dbContext.Dt, and maps each returned row onto a DTO. Numbers
 * are pulled out of semicolon-separated status columns with nested SUBSTRING_INDEX calls. The host
 * summary runs a second query for disk figures and merges them into the list built by the first by
 * matching host names, so the two queries must run in that order. Every method logs its statement,
 * and on error logs the message and rethrows the original exception.
 */
using Backend.Models.SystemDTO;
using System.Data;
using System.Linq;
using Backend.Helpers;

namespace Backend.Repositories
{
    public partial class SystemRepository : ISystemRepository
    {
        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it returns the value only when every
        /// character is a digit or one of '-', ':', '.', '/', space or 'T', and an empty string if
        /// any other character appears. A value made only of digits, dashes, colons and spaces
        /// passes through, while one containing a quote comes back empty, and that empty text is
        /// what the callers then splice between the quotes of the BETWEEN clause.
        /// </summary>
        private static string SqlDateLiteral(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // All tests every character, and one disallowed character rejects the whole string
            // instead of stripping that character, so the output is either the exact input or
            // empty.
            return value.All(c => (c >= '0' && c <= '9') || "-:./ T".IndexOf(c) >= 0) ? value : string.Empty;
        }

        #region == Host Summary
        /// <summary>
        /// Returns one HostUsageSummary per Linux or Windows host that has samples in the range.
        /// CPU, load, memory and network figures are averaged over those samples, and disk
        /// read/write comes from the latest sample in the range. The list is empty, not null, when
        /// no host matches.
        /// </summary>
        public async Task<List<HostUsageSummary>> GetHostUsageSummaryAsync(string startDate, string endDate)
        {
            try{

                List<HostUsageSummary> serverSummaryList = new List<HostUsageSummary>();
                // Running sums for one host's disk read and write, reset before each matching host
                // in the disk step.
                float diskRead = 0;
                float diskWrite = 0;

                // Both bounds are filtered before concatenation, and a rejected bound becomes
                // empty text inside the BETWEEN literal of both queries.
                startDate = SqlDateLiteral(startDate);
                endDate = SqlDateLiteral(endDate);

               // Each SUBSTRING_INDEX pair picks one field from a semicolon-separated column: the
               // inner call keeps the leading fields for a positive count or the trailing ones for
               // a negative count, and the outer call keeps the first of those. For a CPU_USAGE of
               // "12;4;16;2" this gives user 12 (first), sys 4 (third from last), total 16 (second
               // from last) and wait 2 (last). LOAD_AVERAGE "1;2;3" gives one 1, five 2 and
               // fifteen 3. CPU_USAGE becomes text such as "16(8)", with CPU_NUM in brackets.
               string statement = " SELECT TYPE, HOSTNAME, IP_ADDR, " +
                             "CONCAT(ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)),0),'(',A.CPU_NUM,')') AS CPU_USAGE, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';', 1),';',1)),0)  AS user, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-3),';',1)),0)  AS sys, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-2),';',1)),0)  AS total, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(CPU_USAGE, ';',-1),';',1)),0)  AS wait, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(LOAD_AVERAGE, ';', 1),';',1)),0)  AS one, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(LOAD_AVERAGE, ';',-2),';',1)),0)  AS five, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(LOAD_AVERAGE, ';',-1),';',1)),0)  AS fifteen, " +
                             "CONCAT(ROUND(AVG(MEMORY_USAGE),0),'(',A.MEMORY_SIZE,')') AS MEMORY_USAGE, ROUND(AVG(MEMORY_USAGE) OVER(), 0) AS MEMORY_USAGE1, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(NETWORK_USAGE, ';',1),';',1)),0) AS RX, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(NETWORK_USAGE, ';',-1),';',1)),0) AS TX, " +
                             "DATE_FORMAT(EXEC_DATE, '%H:%i:%s') As execTime " +
                             "FROM APIRUN_HOST A " + 
                             "INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                             "WHERE TYPE IN ('Linux', 'Windows') " +
                             "AND (A.HOST_ID, EXEC_DATE) IN ( " +
                             "       SELECT HOST_ID, EXEC_DATE FROM APIRUN_HOST_USAGE " +  
                             "       WHERE EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' "+
                             "   ) GROUP BY TYPE, HOSTNAME, IP_ADDR ";

                _logger.LogDebug("GetHostUsageSummaryAsync statement : " + statement);  
                // GROUP BY TYPE, HOSTNAME, IP_ADDR makes each row one host, and the tuple IN
                // subquery has limited its samples to EXEC_DATE values between the two bounds
                // inclusive, which AVG and ROUND(...,0) reduce to whole numbers.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    // When the query returns no rows, the loop is skipped and the list stays
                    // empty, which in turn makes the disk merge below a no-op.
                    if(dt.Rows.Count > 0)
                    {          
                        foreach (DataRow row in dt.Rows)
                        {
                            HostUsageSummary model = new HostUsageSummary();
                            
                            model.Type = row["TYPE"].ToString();
                            model.HostName = row["HOSTNAME"].ToString();
                            model.IpAddr = row["IP_ADDR"].ToString();
                            model.CpuUsageTotal = row["CPU_USAGE"].ToString();
                            // int.Parse reads the rounded averages. A NULL average arrives as an
                            // empty string from DBNull.ToString() and throws FormatException,
                            // which ends the whole call through the catch below.
                            model.Total = int.Parse(row["total"].ToString());
                            model.User = int.Parse(row["user"].ToString());
                            model.System = int.Parse(row["sys"].ToString());
                            model.Wait = int.Parse(row["wait"].ToString());
                            model.OneMin = int.Parse(row["one"].ToString());
                            model.FiveMin = int.Parse(row["five"].ToString());
                            model.FiteenMin = int.Parse(row["fifteen"].ToString());
                            model.MemoryUsageTotal = row["MEMORY_USAGE"].ToString();
                            // MEMORY_USAGE1 comes from a window AVG(...) OVER() rather than from
                            // the grouped AVG embedded in the MEMORY_USAGE text, and it is parsed
                            // as a double.
                            model.MemoryUsage = double.Parse(row["MEMORY_USAGE1"].ToString());
                            // Network is shown as "RX/TX", so averages of 120 and 45 give
                            // "120/45".
                            model.NetWorkUsage = row["RX"].ToString() + "/" + row["TX"].ToString();
                            // The SQL alias is execTime, and DataRow lookup by column name falls
                            // back to a case-insensitive match, so "exectime" finds it.
                            model.ExecDate = row["exectime"].ToString();

                            serverSummaryList.Add(model);
                        }
                    }
                }

                // For each host, MAX(EXEC_DATE) within the range selects only its latest sample,
                // so disk figures are a snapshot rather than an average. This query must run after
                // the first loop because it only fills DiskUsage on entries already in
                // serverSummaryList.
                statement = " SELECT TYPE, HOSTNAME, DISK_USAGE " +
                               "FROM APIRUN_HOST A " + 
                               "INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                               "WHERE TYPE IN ('Linux', 'Windows') " +
                               "AND (A.HOST_ID, EXEC_DATE) IN ( " +
                               "        SELECT HOST_ID, MAX(EXEC_DATE) FROM APIRUN_HOST_USAGE " +  
                               "        WHERE EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' " +
                               "        GROUP BY HOST_ID " +
                               "    ) ";

                _logger.LogDebug("GetHostUsageSummaryAsync statement1 : " + statement);  
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if(dt.Rows.Count > 0)
                    {          
                        foreach (DataRow row in dt.Rows)
                        {
                            // Every list entry whose HostName equals this row's HOSTNAME is
                            // updated. Hosts with no disk row keep whatever DiskUsage the model
                            // starts with.
                            foreach(HostUsageSummary host in serverSummaryList)
                            {
                                if(row["HOSTNAME"].ToString() == host.HostName)
                                {
                                    // Reset on each match so that sums from a previous host don't
                                    // carry over.
                                    diskRead = 0;
                                    diskWrite = 0;
                                    // DISK_USAGE is a comma-separated list of entries, each itself
                                    // semicolon-separated. Fields 1 and 2 of each entry are summed
                                    // as read and write.
                                    List<string> diskUsageList = row["DISK_USAGE"].ToString().Split(',').ToList();

                                    if (diskUsageList.Count > 0)
                                    {
                                        foreach(var item in diskUsageList)
                                        {
                                            // For "sda;10;4,sdb;2.5;1", read sums to 10 + 2.5 =
                                            // 12.5 and write to 4 + 1 = 5. An entry with fewer
                                            // than three fields throws IndexOutOfRangeException,
                                            // and so does the single empty entry that an empty
                                            // DISK_USAGE splits into. float.Parse uses the current
                                            // culture's decimal separator.
                                            diskRead += float.Parse(item.Split(';')[1]);  
                                            diskWrite += float.Parse(item.Split(';')[2]); 
                                        }
                                    }

                                    // Stored as "read/write" through float.ToString(), so the
                                    // example above gives "12.5/5".
                                    host.DiskUsage =  diskRead.ToString() + "/" + diskWrite.ToString();
                                } 
                            }                         
                        }
                    }
                }     
                return serverSummaryList;
            } catch (Exception ex)
            {
                // Logs only the inner exception's message when there is one, and otherwise the
                // message plus stack trace. The bare throw rethrows the original exception with
                // its stack intact.
                _logger.LogError("GetHostUsageSummaryAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        #endregion

        #region == DB Summary
        /// <summary>
        /// Returns one DbUsageSummary per host and database service in the range, for rows whose
        /// SERVICE_LIST is exactly mysql, postgresql, tibero or oracle. Unlike the host and web
        /// summaries, these status fields are not wrapped in AVG, so the grouped row carries split
        /// values from a stored status string rather than averages.
        /// </summary>
        public async Task<List<DbUsageSummary>> GetDbUsageSummaryAsync(string startDate, string endDate)
        {
            try{

                List<DbUsageSummary> dbSummaryList = new List<DbUsageSummary>();

                startDate = SqlDateLiteral(startDate);
                endDate = SqlDateLiteral(endDate);

                // The negative counts fix each engine's field positions from the end of its
                // string. For a seven-field MYSQL_STATUS, the first field and -6 through -1 name
                // fields one to seven in order. PGSQL_STATUS is read the same way as eight fields,
                // TIBERO_STATUS as ten and ORACLE_STATUS as nine. Every row selects all four
                // engines' columns, and only the branch matching SERVICE_LIST reads them.
                string statement = " SELECT TYPE, HOSTNAME, IP_ADDR, SERVICE_LIST,  " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',1),';',1) AS MYSQL_THROUGHPUT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-6),';',1) AS MYSQL_ACTIVE_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-5),';',1) AS MYSQL_MAX_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-4),';',1) AS MYSQL_LOCK_HOLDER, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-3),';',1) AS MYSQL_CACHE_HIT_RATIO, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-2),';',1) AS MYSQL_LOGICAL_READ, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(MYSQL_STATUS, ';',-1),';',1) AS MYSQL_IOPS, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',1),';',1) AS PGSQL_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-7),';',1) AS PGSQL_MAX_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-6),';',1) AS PGSQL_CACHE_HIT_RATIO, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-5),';',1) AS PGSQL_INDEX_HIT_RATIO, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-4),';',1) AS PGSQL_THROUGHPUT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-3),';',1) AS PGSQL_DEADLOCK_CREATION_RATE, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-2),';',1) AS PGSQL_LOGICAL_READ, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(PGSQL_STATUS, ';',-1),';',1) AS PGSQL_IOPS, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',1),';',1) AS TIBERO_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-9),';',1) AS TIBERO_MAX_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-8),';',1) AS TIBERO_THROUGHPUT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-7),';',1) AS TIBERO_LOCK_HOLDER_COUNT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-6),';',1) AS TIBERO_CACHE_HIT_RATIO, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-5),';',1) AS TIBERO_SQL_LIBRARY_CACHE, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-4),';',1) AS TIBERO_DICTIONARY_CACHE, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-3),';',1) AS TIBERO_SHARED_CACHE_FREE_SPACE, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-2),';',1) AS TIBERO_LOGICAL_READ, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(TIBERO_STATUS, ';',-1),';',1) AS TIBERO_IOPS, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',1),';',1) AS ORACLE_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-8),';',1) AS ORACLE_MAX_CONNECTION, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-7),';',1) AS ORACLE_THROUGHPUT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-6),';',1) AS ORACLE_LOCK_HOLDER_COUNT, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-5),';',1) AS ORACLE_CACHE_HIT_RATIO, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-4),';',1) AS ORACLE_DICTIONARY_CACHE, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-3),';',1) AS ORACLE_SESSION_LOGICAL_READ, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-2),';',1) AS ORACLE_IOPS, " +
                                   "SUBSTRING_INDEX(SUBSTRING_INDEX(ORACLE_STATUS, ';',-1),';',1) AS ORACLE_BYTES_PER_SECOND " +
                                   "FROM APIRUN_HOST A " + 
                                   "INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                                   "WHERE SERVICE_LIST IN ('mysql', 'postgresql', 'tibero','oracle') " +
                                   "AND (A.HOST_ID, EXEC_DATE) IN ( " +
                                   "       SELECT HOST_ID, EXEC_DATE FROM APIRUN_HOST_USAGE " +  
                                   "       WHERE EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' "+
                                   "   ) GROUP BY TYPE, HOSTNAME, IP_ADDR, SERVICE_LIST";                           

                _logger.LogInformation("GetDbUsageSummaryAsync statement : " + statement);  
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if(dt.Rows.Count > 0)
                    {          
                        foreach (DataRow row in dt.Rows)
                        {
                            DbUsageSummary dbSummary = new DbUsageSummary();
                            
                            // The WHERE clause admits only the four exact service names, so one
                            // branch runs per row. A row matching none of them would not be added
                            // to the list.
                            if(row["SERVICE_LIST"].ToString().Contains("mysql")){

                                dbSummary.Type = row["TYPE"].ToString();
                                dbSummary.HostName = row["HOSTNAME"].ToString();
                                dbSummary.QueryPerSecond = float.Parse(row["MYSQL_THROUGHPUT"].ToString());
                                dbSummary.ActiveConnection = int.Parse(row["MYSQL_ACTIVE_CONNECTION"].ToString());
                                dbSummary.MaxConnection = int.Parse(row["MYSQL_MAX_CONNECTION"].ToString());
                                dbSummary.CacheHitRatio = float.Parse(row["MYSQL_CACHE_HIT_RATIO"].ToString());
                                dbSummary.LockHolderCount = int.Parse(row["MYSQL_LOCK_HOLDER"].ToString());
                                // This status rule is shared by all four engines: the cache hit
                                // ratio parsed as an int gives "Poor" below 90, so 85 is Poor and
                                // 90 is Good. The ratio is parsed twice, as a float for
                                // CacheHitRatio and as an int here, and int.Parse throws
                                // FormatException on text with a decimal point.
                                dbSummary.Status = int.Parse(row["MYSQL_CACHE_HIT_RATIO"].ToString()) < 90 ? "Poor" : "Good";
                                dbSummary.SessionLogicalRead = float.Parse(row["MYSQL_LOGICAL_READ"].ToString());
                                dbSummary.Iops = float.Parse(row["MYSQL_IOPS"].ToString());
                                dbSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                dbSummaryList.Add(dbSummary);

                            } else if (row["SERVICE_LIST"].ToString().Contains("postgresql")){

                                dbSummary.Type = row["TYPE"].ToString();
                                dbSummary.HostName = row["HOSTNAME"].ToString();
                                dbSummary.QueryPerSecond = float.Parse(row["PGSQL_THROUGHPUT"].ToString());
                                // For PostgreSQL, the first field of PGSQL_STATUS is the
                                // connection count, which is used as ActiveConnection.
                                dbSummary.ActiveConnection = int.Parse(row["PGSQL_CONNECTION"].ToString());
                                dbSummary.MaxConnection = int.Parse(row["PGSQL_MAX_CONNECTION"].ToString());
                                dbSummary.CacheHitRatio = float.Parse(row["PGSQL_CACHE_HIT_RATIO"].ToString());
                                // IndexHitRatio is set only in this branch, and the other engines
                                // leave it at its default.
                                dbSummary.IndexHitRatio = float.Parse(row["PGSQL_INDEX_HIT_RATIO"].ToString());
                                // The PostgreSQL columns selected include no lock-holder field, so
                                // LockHolderCount is filled from the deadlock-creation field.
                                dbSummary.LockHolderCount = int.Parse(row["PGSQL_DEADLOCK_CREATION_RATE"].ToString());
                                dbSummary.Status = int.Parse(row["PGSQL_CACHE_HIT_RATIO"].ToString()) < 90 ? "Poor" : "Good";
                                dbSummary.SessionLogicalRead = float.Parse(row["PGSQL_LOGICAL_READ"].ToString());
                                dbSummary.Iops = float.Parse(row["PGSQL_IOPS"].ToString());
                                dbSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                dbSummaryList.Add(dbSummary);

                            }else if (row["SERVICE_LIST"].ToString().Contains("tibero")){

                                dbSummary.Type = row["TYPE"].ToString();
                                dbSummary.HostName = row["HOSTNAME"].ToString();
                                dbSummary.QueryPerSecond = float.Parse(row["TIBERO_THROUGHPUT"].ToString());
                                dbSummary.ActiveConnection = int.Parse(row["TIBERO_CONNECTION"].ToString());
                                dbSummary.MaxConnection = int.Parse(row["TIBERO_MAX_CONNECTION"].ToString());
                                dbSummary.CacheHitRatio = float.Parse(row["TIBERO_CACHE_HIT_RATIO"].ToString());
                                // libraryHitRatio is filled only for Tibero, from the SQL library
                                // cache field.
                                dbSummary.libraryHitRatio = float.Parse(row["TIBERO_SQL_LIBRARY_CACHE"].ToString());
                                dbSummary.LockHolderCount = int.Parse(row["TIBERO_LOCK_HOLDER_COUNT"].ToString());
                                dbSummary.Status = int.Parse(row["TIBERO_CACHE_HIT_RATIO"].ToString()) < 90 ? "Poor" : "Good";
                                dbSummary.SessionLogicalRead = float.Parse(row["TIBERO_LOGICAL_READ"].ToString());
                                dbSummary.Iops = float.Parse(row["TIBERO_IOPS"].ToString());
                                dbSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                dbSummaryList.Add(dbSummary);

                            }else if (row["SERVICE_LIST"].ToString().Contains("oracle")){

                                dbSummary.Type = row["TYPE"].ToString();
                                dbSummary.HostName = row["HOSTNAME"].ToString();
                                dbSummary.QueryPerSecond = float.Parse(row["ORACLE_THROUGHPUT"].ToString());
                                dbSummary.ActiveConnection = int.Parse(row["ORACLE_CONNECTION"].ToString());
                                dbSummary.MaxConnection = int.Parse(row["ORACLE_MAX_CONNECTION"].ToString());
                                dbSummary.CacheHitRatio = float.Parse(row["ORACLE_CACHE_HIT_RATIO"].ToString());
                                dbSummary.LockHolderCount = int.Parse(row["ORACLE_LOCK_HOLDER_COUNT"].ToString());
                                dbSummary.Status = int.Parse(row["ORACLE_CACHE_HIT_RATIO"].ToString()) < 90 ? "Poor" : "Good";
                                dbSummary.SessionLogicalRead = float.Parse(row["ORACLE_SESSION_LOGICAL_READ"].ToString());
                                dbSummary.Iops = float.Parse(row["ORACLE_IOPS"].ToString());
                                // BytesPerSecond is set only for Oracle, from the last field of
                                // ORACLE_STATUS.
                                dbSummary.BytesPerSecond = float.Parse(row["ORACLE_BYTES_PER_SECOND"].ToString());
                                dbSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                dbSummaryList.Add(dbSummary);
                            }
                        }
                    }
                }
            return dbSummaryList;

            } catch (Exception ex)
            {
                _logger.LogError("GetDbUsageSummaryAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        #endregion

        #region == Web Summary
        /// <summary>
        /// Returns one WebUsageSummary per host and web service, for a SERVICE_LIST of exactly
        /// apache or nginx, with samples in the range. As in the host summary, figures are averaged
        /// over the range and rounded to whole numbers before parsing.
        /// </summary>
        public async Task<List<WebUsageSummary>> GetWebUsageSummaryAsync(string startDate, string endDate)
        {
            try{

                List<WebUsageSummary> webSummaryList = new List<WebUsageSummary>();

                startDate = SqlDateLiteral(startDate);
                endDate = SqlDateLiteral(endDate);

                // For Apache, the first field plus five counted from the end map a six-field
                // APACHE_STATUS in order. Nginx uses only the first, seventh-from-last and last
                // fields of NGINX_STATUS, which for an eight-field value are fields one, two and
                // eight.
                string statement = " SELECT TYPE, HOSTNAME, IP_ADDR, SERVICE_LIST, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',1),';',1)),0) AS APACHE_RPS, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',-5),';',1)),0) AS APACHE_CONNECTION_TOTAL, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',-4),';',1)),0) AS APACHE_TOTAL_WORKER, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',-3),';',1)),0) AS APACHE_BUSY_WORKER, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',-2),';',1)),0) AS APACHE_IDLE_WORKER, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(APACHE_STATUS, ';',-1),';',1)),0) AS APACHE_BYTES_PER_SECOND, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(NGINX_STATUS, ';',1),';',1)),0) AS NGINX_RPS, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(NGINX_STATUS, ';',-7),';',1)),0) AS NGINX_ACTIVE_LIST, " +
                             "ROUND(AVG(SUBSTRING_INDEX(SUBSTRING_INDEX(NGINX_STATUS, ';',-1),';',1)),0) AS NGINX_WAITING_LIST " +
                             "FROM APIRUN_HOST A " + 
                             "INNER JOIN APIRUN_HOST_USAGE B ON A.HOST_ID = B.HOST_ID " +
                             "WHERE SERVICE_LIST IN ('apache','nginx') " +
                             "AND (A.HOST_ID, EXEC_DATE) IN ( " +
                             "       SELECT HOST_ID, EXEC_DATE FROM APIRUN_HOST_USAGE " +  
                             "       WHERE EXEC_DATE BETWEEN '" + startDate + "' AND '" + endDate + "' "+
                             "   ) GROUP BY TYPE, HOSTNAME, IP_ADDR, SERVICE_LIST";                             

                _logger.LogInformation("GetWebUsageSummaryAsync statement : " + statement);  
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if(dt.Rows.Count > 0)
                    {          
                        foreach (DataRow row in dt.Rows)
                        {
                            WebUsageSummary webSummary = new WebUsageSummary();
                            
                            // Only the Apache branch sets ConnectionTotal and BytePerSecond, and
                            // the nginx branch leaves them at their defaults.
                            if(row["SERVICE_LIST"].ToString().Contains("apache")){

                                webSummary.Type = row["TYPE"].ToString();
                                webSummary.HostName = row["HOSTNAME"].ToString();
                                webSummary.RequestPerSecond = float.Parse(row["APACHE_RPS"].ToString());
                                webSummary.ConnectionTotal = int.Parse(row["APACHE_CONNECTION_TOTAL"].ToString());
                                webSummary.BusyWorker =  int.Parse(row["APACHE_BUSY_WORKER"].ToString());
                                webSummary.IdleWorker =  int.Parse(row["APACHE_IDLE_WORKER"].ToString());
                                webSummary.BytePerSecond = double.Parse(row["APACHE_BYTES_PER_SECOND"].ToString());
                                // Apache is judged by spare capacity: fewer than 5 idle workers
                                // gives "Poor", so 4 idle is Poor and 5 is Good.
                                webSummary.Status = int.Parse(row["APACHE_IDLE_WORKER"].ToString()) < 5 ? "Poor" : "Good";
                                webSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                webSummaryList.Add(webSummary);

                            } else if (row["SERVICE_LIST"].ToString().Contains("nginx")){
                                webSummary.Type = row["TYPE"].ToString();
                                webSummary.HostName = row["HOSTNAME"].ToString();
                                webSummary.RequestPerSecond = float.Parse(row["NGINX_RPS"].ToString());
                                // For nginx, BusyWorker and IdleWorker hold the active and waiting
                                // figures.
                                webSummary.BusyWorker =  int.Parse(row["NGINX_ACTIVE_LIST"].ToString());
                                webSummary.IdleWorker =  int.Parse(row["NGINX_WAITING_LIST"].ToString());
                                // Nginx uses the opposite comparison: more than 5 waiting gives
                                // "Poor", so 6 is Poor and 5 is Good.
                                webSummary.Status = int.Parse(row["NGINX_WAITING_LIST"].ToString()) > 5 ? "Poor" : "Good";
                                webSummary.ServiceList = row["SERVICE_LIST"].ToString();
                                webSummaryList.Add(webSummary);

                            }
                        }
                    }
                }
            return webSummaryList;

            } catch (Exception ex)
            {
                _logger.LogError("GetWebUsageSummaryAsync Error : " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
        #endregion
    }
}
