/*
 * Plain data holders for database status rows: server details, metrics, server variables, users,
 * connections, active sessions and waits, memory sizes, tablespaces, undo segments, redo log
 * switches and table catalogs. Every property is a string, and none of the classes has logic or
 * validation. Counts, sizes, ratios and times therefore stay as text. Code that sums, compares or
 * sorts them must parse them first.
 */
using System;

namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// A single record describing one server. CreateDate, ExpireDate, LimitUser and LimitCpu are
    /// text, so checking them against dates or numbers needs parsing first.
    /// </summary>
    public class TiberoInfo
    {
        public string Version { get; set; }
        public string BuildVer { get; set; }
        public string InstanceName { get; set; }
        public string DbName { get; set; }
        public string Status { get; set; }
        public string NlsCharacterSet { get; set; }
        public string LogMode { get; set; }
        public string CreateDate { get; set; }
        public string CurrentTsn { get; set; }
        public string CkptTsn { get; set; }
        public string Edition { get; set; }
        public string ExpireDate { get; set; }
        public string LimitUser { get; set; }
        public string LimitCpu { get; set; }
    }

    /// <summary>
    /// Connections and MaxConnections are separate strings. A usage share needs both parsed; for
    /// example, 45 of 300 gives 15%.
    /// </summary>
    public class TiberoMetric
    {
        public string Connections { get; set; }
        public string MaxConnections { get; set; }
        public string Throughput { get; set; }
        public string LockHolderCount { get; set; }
        public string CacheHitRatio { get; set; }
        public string SQLLibraryCache { get; set; }
        public string DictionaryCache { get; set; }
        public string SharedCacheFreeSpace { get; set; }
    }

    /// <summary>
    /// A name-value pair; a list of these makes a table of server variables. Nothing here prevents
    /// two entries with the same VariableName.
    /// </summary>
    public class TiberoServerStatus
    {
        public string VariableName { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// AccountStatus and AuthenticationType are free text rather than enums, so matching on them
    /// means comparing exact strings.
    /// </summary>
    public class TiberoUserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Profile { get; set; }
        public string AccountStatus { get; set; }
        public string AuthenticationType { get; set; }
    }

    /// <summary>
    /// One connected session. LogonTime is stored as text, not as a DateTime.
    /// </summary>
    public class TiberoConnectionInfo
    {
        public string SessionInfo { get; set; }
        public string UserName { get; set; }
        public string Status { get; set; }
        public string IpAddr { get; set; }
        public string LogonTime { get; set; }
        public string Program { get; set; }
        public string Pga { get; set; }
        public string WlockWait { get; set; }
        public string SqlId { get; set; }
    }

    public class TiberoActiveSession
    {
        public string Sid { get; set; }
        public string UserName { get; set; }
        public string Object { get; set; }
        public string IpAddr { get; set; }
        public string Status { get; set; }
        public string UsedBlk { get; set; }
        public string Usn { get; set; }
        public string StartTime { get; set; }
        public string TrasactionTime { get; set; }
        public string SqlText { get; set; }
    }

    /// <summary>
    /// User and IP hold the same kinds of values that other types here call UserName and IpAddr.
    /// Copying between these types must map those properties by hand.
    /// </summary>
    public class TiberoActiveSessionWait
    {
        public string Sid { get; set; }
        public string Pid { get; set; }
        public string User { get; set; }
        public string Event { get; set; }
        public string TimeWaited { get; set; }
        public string Timeout { get; set; }
        public string Program { get; set; }
        public string IP { get; set; }
    }

    /// <summary>
    /// Memory sizes for one instance. Each is text in whatever unit the source used, and this class
    /// does not record that unit.
    /// </summary>
    public class TiberoTsm
    {
        public string InstanceId { get; set; }
        public string TiberoSharedMemory { get; set; }
        public string SharedCacheSize { get; set; }
        public string DatabaseBufferSize { get; set; }
        public string DBBlockSize { get; set; }
        public string RedoLogBUfferSize { get; set; }
        public string WorkingProcessMemory { get; set; }
    }

    /// <summary>
    /// Bytes, Used, Free and MaxBytes are text, and so are Percent and Ratio. Nothing here derives
    /// one value from another or keeps them consistent.
    /// </summary>
    public class TiberoTableSpaceList
    {
        public string TablespaceName { get; set; }
        public string Bytes { get; set; }
        public string Used { get; set; }
        public string Percent { get; set; }
        public string Free { get; set; }
        public string Ratio { get; set; }
        public string MaxBytes { get; set; }
    }

    /// <summary>
    /// One undo segment. Extents, RsSize, CurExt, CurSize and Xacts are text, so totals across
    /// segments need each value parsed first.
    /// </summary>
    public class TiberoUndoList
    {
        public string SegmentId { get; set; }
        public string TablespaceName { get; set; }
        public string Status { get; set; }
        public string Extents { get; set; }
        public string RsSize { get; set; }
        public string CurExt { get; set; }
        public string CurSize { get; set; }
        public string Xacts { get; set; }
    }

    /// <summary>
    /// Redo log switch counts of one day (Hourly), one column per hour of the day.
    /// </summary>
    public class TiberoRedoLogList
    {
        /// <summary>
        /// Hourly is the row's label, not a count. A total for the row is the sum of the 24 values
        /// H00 to H23, each parsed first.
        /// </summary>
        public string Hourly { get; set; }
        public string H00 { get; set; }
        public string H01 { get; set; }
        public string H02 { get; set; }
        public string H03 { get; set; }
        public string H04 { get; set; }
        public string H05 { get; set; }
        public string H06 { get; set; }
        public string H07 { get; set; }
        public string H08 { get; set; }
        public string H09 { get; set; }
        public string H10 { get; set; }
        public string H11 { get; set; }
        public string H12 { get; set; }
        public string H13 { get; set; }
        public string H14 { get; set; }
        public string H15 { get; set; }
        public string H16 { get; set; }
        public string H17 { get; set; }
        public string H18 { get; set; }
        public string H19 { get; set; }
        public string H20 { get; set; }
        public string H21 { get; set; }
        public string H22 { get; set; }
        public string H23 { get; set; }
    }

    /// <summary>
    /// One table or view of ALL_TAB_COMMENTS with its comment.
    /// </summary>
    public class TiberoTableList
    {
        public string Owner { get; set; }
        public string TableName { get; set; }
        public string TableType { get; set; }
        /// <summary>
        /// Comments holds the object's comment text, and it can be empty for objects that have
        /// none.
        /// </summary>
        public string Comments { get; set; }
    }

    /// <summary>
    /// One column of ALL_TAB_COLUMNS; every field is kept as text.
    /// </summary>
    public class TiberoTableSchema
    {
        public string Owner { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public string DataLength { get; set; }
        /// <summary>
        /// Nullable holds the source's text value, not a bool.
        /// </summary>
        public string Nullable { get; set; }
        /// <summary>
        /// ColumnId is text, so sorting columns by it as strings puts "10" before "2". Parse it as
        /// a number to keep the real column order.
        /// </summary>
        public string ColumnId { get; set; }
        public string DataDefault { get; set; }
    }
}
