namespace Backend.Helpers.Quartz
{
    public class MySqlMetric
    {
        public string? AbortedConnects { get; set; }
        public string? Connections { get; set; }
        public string? MaxUsedConnections { get; set; }
        public string? MaxConnections { get; set; }
        public string? ThreadsConnected { get; set; }
        public string? SlowQueries { get; set; }
        public string? Question { get; set; }
        public string? Queries { get; set; }
        public string? UpTime { get; set; }
        public string? Innodb_buffer_pool_read_requests { get; set; }
        public string? Innodb_buffer_pool_reads { get; set; }
        public string? Innodb_page_read { get; set; }
        public string? Innodb_pages_written { get; set; }
        public string? Innodb_dblwr_writes { get; set; }
        public string? Innodb_buffer_pool_pages_flushed { get; set; }
        public string? LockHolderCount { get; set; }
        public string? Iops { get; set; }
        public string? BytesPerSecond { get; set; }
    }

    public class MySqlServerStatus
    {
        public string? VariableName { get; set; }
        public string? Value { get; set; }
    }
    public class MySqlUserInfo
    {
        public string? User { get; set; }
        public string? Host { get; set; }
    }
    public class MySqlTimeZone
    {
        public string? Global { get; set; }
        public string? Session { get; set; }
        public string? System { get; set; }
    }
    public class EventStatementSummaryByDigest
    {
        public string? SchemaName { get; set; }
        public string? Query { get; set; }
        public string? FullScan { get; set; }
        public string? ExecCount { get; set; }
        public string? ErrCount { get; set; }
        public string? WarnCount { get; set; }
        public string? ExecTimeTotal { get; set; }
        public string? ExecTimeMax { get; set; }
        public string? ExecTimeAvgMs { get; set; }
        public string? RowSent { get; set; }
        public string? RowSentAvg { get; set; }
        public string? RowsScanned { get; set; }
        public string? Digest { get; set; }
        public string? Ratio { get; set; }

    }
    public class EventStatementsHistory
    {
        public string? Gubun { get; set; }
        public string? CurrentSchema { get; set; }
        public string? LockTime { get; set; }
        public string? EventName { get; set; }
        public string? SqlText { get; set; }
        public string? ExecutionTime { get; set; }
    }
    public class HotIOStatistics
    {
        public string? TableName { get; set; }
        public string? IndexName { get; set; }
        public string? ReadCount { get; set; }
        public string? ReadTimeSeconds { get; set; }
        public string? WriteCount { get; set; }
        public string? WriteTimeSeconds { get; set; }

    }
    public class GlobalWaitEventStatistics
    {
        public string? EventName { get; set; }
        public string? TotalWaits { get; set; }
        public string? TotalWaitTime { get; set; }
        public string? MaxWaitTime { get; set; }
        public string? AvgWaitTime { get; set; }
    }
    public class DBUsageStatistics
    {
        public string? Engine { get; set; }
        public string? TableCount { get; set; }
        public string? TableRows { get; set; }
        public string? TotalData { get; set; }
        public string? TotalIndex { get; set; }
        public string? TotalSize { get; set; }
        public string? IndexFrac { get; set; }

    }
    public class InnoDbLockWait
    {
        public string? WaitingTrxId { get; set; }
        public string? WaitingPid { get; set; }
        public string? WaitingQuery { get; set; }
        public string? WaitAgeSecs { get; set; }
        public string? BlockingTrxId { get; set; }
        public string? BlockingPid { get; set; }
        public string? BlocingQuery { get; set; }
    }
    public class InnoDbTrx
    {
        public string? TrxId { get; set; }
        public string? TrxState { get; set; }
        public string? TrxStarted { get; set; }
        public string? TrxRequestedLockId { get; set; }
        public string? TrxWaitStarted { get; set; }
        public string? TrxWeight { get; set; }
        public string? TrxMySqlThreadId { get; set; }
        public string? TrxQuery { get; set; }
    }

    /// <summary>
    /// One row of an EXPLAIN result; Partitions and Filtered stay empty for MariaDB.
    /// </summary>
    public class MySqlExecPlan
    {
        public string? Id { get; set; }
        public string? SelectType { get; set; }
        public string? Table { get; set; }
        public string? Partitions { get; set; }
        public string? Type { get; set; }
        public string? PossibleKeys { get; set; }
        public string? Key { get; set; }
        public string? KeyLen { get; set; }
        public string? Ref { get; set; }
        public string? Rows { get; set; }
        public string? Filtered { get; set; }
        public string? Extra { get; set; }
    }

    /// <summary>
    /// One foreground thread of performance_schema.threads with its current wait event; ThreadOsId is not set for MariaDB.
    /// </summary>
    public class MySqlProcessList
    {
        public string? Id { get; set; }
        public string? User { get; set; }
        public string? Host { get; set; }
        public string? Db { get; set; }
        public string? Time { get; set; }
        public string? State { get; set; }
        public string? Info { get; set; }
        public string? ThreadOsId { get; set; }
        public string? EventName { get; set; }
        public string? AvgWaitTime { get; set; }
    }

    /// <summary>
    /// One row of SHOW PROCESSLIST.
    /// </summary>
    public class MySqlConnectionInfo
    {
        public string? Id { get; set; }
        public string? User { get; set; }
        public string? Host { get; set; }
        public string? Db { get; set; }
        public string? Command { get; set; }
        public string? Time { get; set; }
        public string? State { get; set; }
        public string? Info { get; set; }
    }
}
