using System.Data;
using Npgsql;
using NLog;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Reads server metrics, sessions and statement statistics of a PostgreSQL server from its own
    /// views (version(), pg_stat_database, pg_statio_user_indexes, pg_stat_activity,
    /// pg_stat_statements). One NpgsqlConnection is shared by all methods; each public query opens
    /// it and closes it in its finally block.
    /// </summary>
    public class PgSqlDbConnectForQuartz : IDisposable
    {
        //Create a private instance of the log object
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        //Disposed flag
        private bool IsDisposed = false;

        public NpgsqlConnection Connection { get; set; }

        #region Constructor
        public PgSqlDbConnectForQuartz(string ipAddr, string port, string userName, string password, string dbName)
        {
            Initialize(ipAddr, port, userName, password, dbName);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Create the connection (not opened yet)
        /// </summary>
        public void Initialize(string ipAddr, string port, string userName, string password, string dbName)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = ipAddr,
                Port = int.Parse(port),
                Username = userName,
                Password = password,
                Database = dbName
            };
            Connection = new NpgsqlConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Open PostgreSQL Connection
        /// </summary>
        public async Task OpenConnection()
        {
            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    await Connection.OpenAsync();
                }
            }
            catch (NpgsqlException ex)
            {
                _logger.Error("OpenConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Close PostgreSQL Connection
        /// </summary>
        public async Task CloseConnection()
        {
            try
            {
                if (Connection != null)
                {
                    await Connection.CloseAsync();
                }
            }
            catch (NpgsqlException ex)
            {
                _logger.Error("CloseConnection Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Get PostgreSQL Version
        /// </summary>
        public async Task<string> GetPgSqlVersionAsync()
        {
            _logger.Debug("GetPgSqlVersion : Started");

            string version = String.Empty;

            await OpenConnection();
            try
            {
                var statement = "SELECT version() AS version";
                _logger.Debug("GetPgSqlVersion statement :" + statement);

                using var dt = await Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    version = dt.Rows[0]["version"].ToString();
                }

                _logger.Debug("GetPgSqlVersion : Ended");
            }
            catch (NpgsqlException ex)
            {
                _logger.Error("GetPgSqlVersion Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return version;
        }

        /// <summary>
        /// Get PostgreSQL metrics. Connections is the number of backends connected to a database,
        /// the hit ratios are percentages (100 while nothing has been read; the cache hit ratio as
        /// whole-number text, as the usage summaries parse it), and Throughput (transactions),
        /// DeadLockCreationRate (deadlocks), SessionLogicalRead (blocks found in the buffer cache)
        /// and Iops (blocks read from disk) are counts per second over a one-second interval.
        /// </summary>
        public async Task<PgSqlMetric> GetPgSqlMetricAsync()
        {
            _logger.Debug("GetPgSqlMetricAsync : Started");

            var pgSqlMetric = new PgSqlMetric();

            await OpenConnection();
            try
            {
                var statement = "SELECT SUM(numbackends) AS connections," +
                                " SUM(xact_commit + xact_rollback) AS xacts," +
                                " SUM(deadlocks) AS deadlocks, SUM(blks_hit) AS hits, SUM(blks_read) AS reads," +
                                " COALESCE(ROUND(100.0 * SUM(blks_hit) / NULLIF(SUM(blks_hit) + SUM(blks_read), 0)), 100) AS cache_hit_ratio" +
                                " FROM pg_stat_database";
                _logger.Debug("GetPgSqlMetricAsync statement :" + statement);

                long xacts, deadlocks, hits, reads;
                using (var dt = await Dt(statement))
                {
                    pgSqlMetric.Connections = Convert.ToInt64(dt.Rows[0]["connections"]).ToString();
                    pgSqlMetric.CacheHitRatio = dt.Rows[0]["cache_hit_ratio"].ToString();
                    xacts = Convert.ToInt64(dt.Rows[0]["xacts"]);
                    deadlocks = Convert.ToInt64(dt.Rows[0]["deadlocks"]);
                    hits = Convert.ToInt64(dt.Rows[0]["hits"]);
                    reads = Convert.ToInt64(dt.Rows[0]["reads"]);
                }

                statement = "SELECT setting FROM pg_settings WHERE name = 'max_connections'";
                _logger.Debug("GetPgSqlMetricAsync maxConnections statement :" + statement);
                using (var dt = await Dt(statement))
                {
                    pgSqlMetric.MaxConnections = dt.Rows[0]["setting"].ToString();
                }

                statement = "SELECT COALESCE(ROUND(100.0 * SUM(idx_blks_hit) / NULLIF(SUM(idx_blks_hit) + SUM(idx_blks_read), 0), 2), 100) AS index_hit_ratio" +
                            " FROM pg_statio_user_indexes";
                _logger.Debug("GetPgSqlMetricAsync indexHitRatio statement :" + statement);
                using (var dt = await Dt(statement))
                {
                    pgSqlMetric.IndexHitRatio = dt.Rows[0]["index_hit_ratio"].ToString();
                }

                // The cumulative counters are read again one second later; the differences are
                // the per-second figures.
                await Task.Delay(1000);
                statement = "SELECT SUM(xact_commit + xact_rollback) AS xacts, SUM(deadlocks) AS deadlocks, SUM(blks_hit) AS hits, SUM(blks_read) AS reads FROM pg_stat_database";
                _logger.Debug("GetPgSqlMetricAsync statement :" + statement);
                using (var dt = await Dt(statement))
                {
                    pgSqlMetric.Throughput = (Convert.ToInt64(dt.Rows[0]["xacts"]) - xacts).ToString();
                    pgSqlMetric.DeadLockCreationRate = (Convert.ToInt64(dt.Rows[0]["deadlocks"]) - deadlocks).ToString();
                    pgSqlMetric.SessionLogicalRead = (Convert.ToInt64(dt.Rows[0]["hits"]) - hits).ToString();
                    pgSqlMetric.Iops = (Convert.ToInt64(dt.Rows[0]["reads"]) - reads).ToString();
                }

                _logger.Debug("GetPgSqlMetricAsync : Ended");
            }
            catch (NpgsqlException ex)
            {
                _logger.Error("GetPgSqlMetricAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return pgSqlMetric;
        }

        /// <summary>
        /// Get the sessions of pg_stat_activity, without background processes and this session.
        /// Time is how long a session has been in its current state; the longest comes first.
        /// </summary>
        public async Task<List<PgSqlStatActivity>> GetPgSqlStatActivityListAsync()
        {
            _logger.Debug("GetPgSqlStatActivityListAsync : Started");

            var statActivityList = new List<PgSqlStatActivity>();

            await OpenConnection();
            try
            {
                var statement = "SELECT pid," +
                                " usename," +
                                " datname," +
                                " HOST(client_addr) AS client_addr," +
                                " application_name," +
                                " DATE_TRUNC('second', NOW() - state_change)::text AS time," +
                                " TO_CHAR(backend_start, 'YYYY-MM-DD HH24:MI:SS') AS backend_start," +
                                " backend_type," +
                                " state," +
                                " TO_CHAR(state_change, 'YYYY-MM-DD HH24:MI:SS') AS state_change," +
                                " query" +
                                " FROM pg_stat_activity" +
                                " WHERE state IS NOT NULL" +
                                " AND pid <> pg_backend_pid()" +
                                " ORDER BY state_change";
                _logger.Debug("GetPgSqlStatActivityListAsync statement :" + statement);

                using var dt = await Dt(statement);
                foreach (DataRow row in dt.Rows)
                {
                    var statActivity = new PgSqlStatActivity();
                    statActivity.ProcessId = row["pid"].ToString();
                    statActivity.UserName = row["usename"].ToString();
                    statActivity.DatabaseName = row["datname"].ToString();
                    statActivity.ClientAddress = row["client_addr"].ToString();
                    statActivity.ApplicationName = row["application_name"].ToString();
                    statActivity.Time = row["time"].ToString();
                    statActivity.BackendStart = row["backend_start"].ToString();
                    statActivity.BackendType = row["backend_type"].ToString();
                    statActivity.State = row["state"].ToString();
                    statActivity.StateChange = row["state_change"].ToString();
                    statActivity.Query = row["query"].ToString();
                    statActivityList.Add(statActivity);
                }

                _logger.Debug("GetPgSqlStatActivityListAsync : Ended");
            }
            catch (NpgsqlException ex)
            {
                _logger.Error("GetPgSqlStatActivityListAsync Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return statActivityList;
        }

        /// <summary>
        /// Get the 20 statements of pg_stat_statements with the highest average execution time
        /// </summary>
        public async Task<List<PgSqlStatStatement>> GetPgSqlStatStatementListAsync()
        {
            return await GetPgSqlStatStatementsAsync("GetPgSqlStatStatementListAsync", "mean");
        }

        /// <summary>
        /// Get the 20 statements of pg_stat_statements with the highest total execution time
        /// </summary>
        public async Task<List<PgSqlStatStatement>> GetPgStatStatementHistoryAsync()
        {
            return await GetPgSqlStatStatementsAsync("GetPgStatStatementHistoryAsync", "total");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Run a statement on the open connection and return its rows
        /// </summary>
        private async Task<DataTable> Dt(string statement)
        {
            var dt = new DataTable();
            using (var command = new NpgsqlCommand(statement, Connection))
            using (var mdr = await command.ExecuteReaderAsync())
            {
                dt.Load(mdr);
            }
            return dt;
        }

        /// <summary>
        /// Read pg_stat_statements (times in seconds), largest first by the given timing column.
        /// Before PostgreSQL 13 the timing columns are named *_time instead of *_exec_time.
        /// </summary>
        private async Task<List<PgSqlStatStatement>> GetPgSqlStatStatementsAsync(string caller, string orderBy)
        {
            _logger.Debug(caller + " : Started");

            var statStatementList = new List<PgSqlStatStatement>();

            await OpenConnection();
            try
            {
                var suffix = Connection.PostgreSqlVersion.Major >= 13 ? "_exec_time" : "_time";
                var statement = "SELECT d.datname," +
                                " s.calls," +
                                " s.rows," +
                                " ROUND((s.total" + suffix + " / 1000)::numeric, 3) AS total_secs," +
                                " ROUND((s.mean" + suffix + " / 1000)::numeric, 3) AS average_secs," +
                                " ROUND((s.min" + suffix + " / 1000)::numeric, 3) AS min_secs," +
                                " ROUND((s.max" + suffix + " / 1000)::numeric, 3) AS max_secs," +
                                " ROUND((s.stddev" + suffix + " / 1000)::numeric, 3) AS stddev_secs," +
                                " s.query" +
                                " FROM pg_stat_statements s" +
                                " LEFT JOIN pg_database d ON d.oid = s.dbid" +
                                " ORDER BY s." + orderBy + suffix + " DESC" +
                                " LIMIT 20";
                _logger.Debug(caller + " statement :" + statement);

                using var dt = await Dt(statement);
                foreach (DataRow row in dt.Rows)
                {
                    var statStatement = new PgSqlStatStatement();
                    statStatement.DatName = row["datname"].ToString();
                    statStatement.Calls = row["calls"].ToString();
                    statStatement.Rows = row["rows"].ToString();
                    statStatement.TotalSecs = row["total_secs"].ToString();
                    statStatement.AverageSecs = row["average_secs"].ToString();
                    statStatement.MinSecs = row["min_secs"].ToString();
                    statStatement.MaxSecs = row["max_secs"].ToString();
                    statStatement.StdDevSecs = row["stddev_secs"].ToString();
                    statStatement.Query = row["query"].ToString();
                    statStatementList.Add(statStatement);
                }

                _logger.Debug(caller + " : Ended");
            }
            catch (NpgsqlException ex)
            {
                _logger.Error(caller + " Error : " + (ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            finally
            {
                await CloseConnection();
            }

            return statStatementList;
        }

        #endregion

        #region Dispose Method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                Connection?.Dispose();
            }

            IsDisposed = true;
        }
        #endregion
    }
}
