/*
 * Declares eighteen plain data classes whose only members are auto-implemented `string?`
 * properties with public getters and setters. None has a constructor, method, validation or
 * reference to another class, so every property starts as null and numbers, dates, sizes and flags
 * are all carried as text. Names such as SQL_ID, SNAP_ID and PLAN_HASH_VALUE recur across classes
 * only as repeated strings, so relating rows of different classes means comparing text. Classes
 * whose names end in List each hold one row, not a collection. Any arithmetic, sorting or date
 * handling belongs to the code that reads these values, and it must parse them first.
 */
namespace Backend.Helpers.Quartz
{
    /// <summary>
    /// Ten string properties. NAME and DbName are two independent properties, so assigning one
    /// leaves the other null, and nothing checks that they agree.
    /// </summary>
    public class OracleInfo
    {
        public string? DBID { get; set; }
        public string? NAME { get; set; }
        public string? LOG_MODE { get; set; }
        public string? DbName { get; set; }
        public string? PLATFORM_NAME { get; set; }
        public string? INSTANCE_NUMBER { get; set; }
        public string? HOST_NAME { get; set; }
        public string? VERSION { get; set; }
        /// <summary>
        /// Kept as text rather than DateTime, so its format is whatever the assigner supplied;
        /// parse it with that known format before any date arithmetic.
        /// </summary>
        public string? STARTUP_TIME { get; set; }
        public string? DATABASE_STATUS { get; set; }

    }
    /// <summary>
    /// Nine values in PascalCase, unlike the upper-case names used by most other classes. Because
    /// they are strings, an ordinal comparison of Connections "9" with MaxConnections "10" puts
    /// "10" first; parse both to numbers first, after which 9 of 10 gives 90 percent.
    /// </summary>
    public class OracleMetric
    {
        public string? Connections { get; set; }
        public string? MaxConnections { get; set; }
        public string? Throughput { get; set; }
        public string? LockHolderCount { get; set; }
        /// <summary>
        /// No range or unit is enforced here, so readers must know the scale the assigner used.
        /// Both null and empty need handling before double.Parse, which throws on either.
        /// </summary>
        public string? CacheHitRatio { get; set; }
        public string? SessionLogicalRead { get; set; }
        public string? DictionaryCache { get; set; }
        public string? Iops { get; set; }
        public string? BytesPerSecond { get; set; }
    }
    /// <summary>
    /// A generic two-property name/value pair, so a list of these can carry any number of settings
    /// without a property per setting. Nothing prevents two instances in one list from sharing a
    /// VariableName.
    /// </summary>
    public class OracleServerStatus
    {
        public string? VariableName { get; set; }
        public string? Value { get; set; }
    }
    /// <summary>
    /// Thirteen strings. SNAP_ID, SQL_ID and PLAN_HASH_VALUE also appear in OracleAwrStatistics,
    /// but only as matching strings, so joining the two compares text, where " 42" and "42" differ.
    /// </summary>
    public class OracleAwrList
    {
        /// <summary>
        /// The begin and end times are independent strings; nothing orders them or checks that the
        /// begin time precedes the end time.
        /// </summary>
        public string? SNAP_BEGIN_TIME { get; set; }
        public string? SNAP_END_TIME { get; set; }
        public string? SNAP_ID { get; set; }
        public string? DELTA_MIN { get; set; }
        public string? DBNAME { get; set; }
        public string? DBID { get; set; }
        public string? INST_ID { get; set; }
        public string? SQL_ID { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        public string? DBUSER { get; set; }
        public string? MODULE { get; set; }
        public string? EXECUTIONS { get; set; }
        public string? ELAP_TM { get; set; }
    }
    /// <summary>
    /// Shares names such as SNAP_ID, SQL_ID and MODULE with OracleAwrList but neither inherits from
    /// nor contains it, so changing one class's properties leaves the other untouched. Values
    /// ending in _AVG are stored as given; the class does no arithmetic, so no division or rounding
    /// happens here.
    /// </summary>
    public class OracleAwrStatistics
    {
        public string? GB { get; set; }
        public string? SNAP_ID { get; set; }
        public string? SNAP_BEGIN_TIME { get; set; }
        public string? SNAP_END_TIME { get; set; }
        public string? DELTA_MIN { get; set; }
        public string? INST_ID { get; set; }
        public string? SQL_ID { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        /// <summary>
        /// An unbounded string, so long text is held whole with no truncation in this class.
        /// </summary>
        public string? SQLTEXT { get; set; }       
        public string? SQL_PROFILE { get; set; }
        public string? OPTIMIZER_MODE { get; set; }
        public string? MODULE { get; set; }
        public string? ACTION { get; set; }
        public string? EXECUTIONS_DELTA { get; set; }
        public string? BUFFER_GETS_AVG { get; set; }
        public string? DISK_READS_AVG { get; set; }
        public string? SQL_CACHE_HIT_RATIO { get; set; }
        public string? CPU_TIME_AVG { get; set; }
        public string? ELAPSED_TIME_AVG { get; set; }
        public string? WAIT_RATIO { get; set; }
        public string? ROWS_PROCESSED_AVG { get; set; }
        public string? PX_SERVERS_EXE_AVG { get; set; }
        public string? DIRECT_WRITES_AVG { get; set; }
        public string? APWAIT_AVG { get; set; }
        public string? CCWAIT_AVG { get; set; }
        public string? CLWAIT_AVG { get; set; }
        public string? IOWAIT_AVG { get; set; }
        public string? PLSEXEC_TIME_AVG { get; set; }
        public string? JAVEXEC_TIME_AVG { get; set; }
        public string? IO_INTERCONNECT_DELTA_AVG { get; set; }
        public string? IO_OFFLOAD_ELIG_DELTA_AVG { get; set; }
        public string? IO_OFFLOAD_RETURN_DELTA_AVG { get; set; }
        public string? PARSING_SCHEMA_NAME { get; set; }

    }

   

    /// <summary>
    /// Fifteen string properties. Dates such as LOCK_DATE and EXPIRY_DATE are text; a null there
    /// cannot tell an absent value from one never assigned.
    /// </summary>
    public class OracleUserInfo
    {
        public string? USERNAME { get; set; }
        public string? USER_ID { get; set; }
        public string? PASSWORD { get; set; }
        public string? ACCOUNT_STATUS { get; set; }
        public string? LOCK_DATE { get; set; }
        public string? EXPIRY_DATE { get; set; }
        public string? DEFAULT_TABLESPACE { get; set; }
        public string? TEMPORARY_TABLESPACE { get; set; }
        public string? CREATED { get; set; }
        public string? PROFILE { get; set; }
        public string? INITIAL_RSRC_CONSUMER_GROUP { get; set; }
        public string? EXTERNAL_NAME { get; set; }
        public string? PASSWORD_VERSIONS { get; set; }
        public string? EDITIONS_ENABLED { get; set; }
        public string? AUTHENTICATION_TYPE { get; set; }
    }
    /// <summary>
    /// Seven strings. SID is text, so sorting a list by it ordinally places "100" before "20"
    /// unless the reader parses it.
    /// </summary>
    public class OracleConnectionInfo
    {
        public string? SID { get; set; }
        public string? STATUS { get; set; }
        public string? PROCESS { get; set; }
        public string? SCHEMANAME { get; set; }
        public string? OSUSER { get; set; }
        /// <summary>
        /// Held as one string with no length limit or splitting.
        /// </summary>
        public string? SQL_TEXT { get; set; }
        public string? PROGRAM { get; set; }

    }
    /// <summary>
    /// Thirty-seven strings. PARAM1, PARAM2 and PARAM3 sit beside P1, P2 and P3 as six separate
    /// properties, with no link enforced between them.
    /// </summary>
    public class OracleActiveSession
    {
        public string? INST_ID { get; set; }
        public string? SPID { get; set; }
        public string? PID { get; set; }
        public string? SID { get; set; }
        public string? SERIAL { get; set; }
        public string? DBUSER { get; set; }
        public string? CUSER { get; set; }
        public string? CPID { get; set; }
        public string? EVENT { get; set; }
        public string? LAST_CALL { get; set; }
        public string? WAIT { get; set; }
        public string? STATE { get; set; }
        public string? SEGTYPE { get; set; }
        /// <summary>
        /// Sizes are strings, so summing across sessions needs parsing: "12.5" and "3" must become
        /// 12.5 and 3 before adding to 15.5. With the current culture, a decimal comma or point
        /// changes how "12.5" parses.
        /// </summary>
        public string? SORT_MB { get; set; }
        public string? PGA_MB { get; set; }
        public string? SQL_ID { get; set; }
        public string? HASH_VALUE { get; set; }
        public string? CHILD { get; set; }
        public string? PREV_SQL_ID { get; set; }
        public string? STATUS { get; set; }
        public string? MACHINE { get; set; }
        public string? SERVICE_NAME { get; set; }
        public string? PROGRAM { get; set; }
        public string? MODULE { get; set; }
        public string? ACTION { get; set; }
        public string? TYPE { get; set; }
        public string? BLOCKER { get; set; }
        public string? LOGON { get; set; }
        public string? PQ_STATUS { get; set; }
        public string? PDML_STATUS { get; set; }
        public string? PDDL_STATUS { get; set; }
        public string? PARAM1 { get; set; }
        public string? P1 { get; set; }
        public string? PARAM2 { get; set; }
        public string? P2 { get; set; }
        public string? PARAM3 { get; set; }
        public string? P3 { get; set; }
    }


    /// <summary>
    /// USED_PCT is its own string and is not computed from SIZE_MB and FREE_MB. SIZE_MB "100",
    /// FREE_MB "25" and USED_PCT "75" agree only if the assigner made them agree.
    /// </summary>
    public class OracleTableSpaceList
    {
        public string? TABLESPACE_NAME { get; set; }
        public string? FILE_NAME { get; set; }
        public string? SIZE_MB { get; set; }
        public string? FREE_MB { get; set; }
        public string? MAX_SIZE_MB { get;set; }
        public string? MAX_FREE_MB { get; set; }
        public string? USED_PCT { get; set; }
        

    }
    /// <summary>
    /// Eight PascalCase strings with shortened names such as PRead, PWrite and TIo. As elsewhere,
    /// all values are text, so any total or average needs parsing first.
    /// </summary>
    public class OracleDiskIOList
    {
        public string? TablespaceName { get; set; }
        public string? FileName { get; set; }
        public string? PhyRds { get; set; }
        public string? PhyWrts { get; set; }
        public string? PRead { get; set; }
        public string? PWrite { get; set; }
        public string? TIo { get; set; }
        public string? AvgTime { get; set; }
    }

    /// <summary>
    /// Many lines are written as `string ?NAME`. The space is insignificant, so these have the same
    /// nullable string type as `string? NAME`.
    /// </summary>
    public class OracleTableInfo
    {
        public string? OWNER { get; set; }
        public string ?TABLE_NAME { get; set; }
        public string ?TABLESPACE_NAME { get; set; }
        public string? COMMENTS { get; set; }
        public string ?SEGMENT_TYPE { get; set; }
        /// <summary>
        /// SIZE_MB and SIZE_GB are stored separately and never derived from each other. Values such
        /// as "2048" and "2" match only because the assigner set both.
        /// </summary>
        public string ?SIZE_MB { get; set; }
        public string? SIZE_GB { get; set; }
        public string ?NUM_ROWS { get; set; }
        public string? BLOCKS { get; set; }
        public string? EMPTY_BLOCKS { get; set; }
        public string ?CHAIN_CNT { get; set; }
        public string ?AVG_ROW_LEN { get; set; }
        public string ?LAST_ANALYZED { get; set; }
        public string ?BUFFER_POOL { get; set; }
        public string ?ROW_MOVEMENT { get; set; }
        public string ?PARTITIONED { get; set; }
        public string ?COMPRESSION { get; set; }
        public string ?LOGGING { get; set; }
        public string ?TEMPORARY { get; set; }
        public string ?STATTYPE_LOCKED { get; set; }
        public string ?DEGREE { get; set; }
        public string ?INI_TRANS { get; set; }
        public string? MAX_TRANS { get; set; }
    }
    /// <summary>
    /// Eighteen string properties. Flags such as NULLABLE, HIDDEN_COLUMN and VIRTUAL_COLUMN are
    /// text, not bool, so readers must compare against the exact strings the assigner used.
    /// </summary>
    public class OracleTableSchema
    {
        public string? NAME { get; set; }
        public string? DATA_TYPE { get; set; }
        /// <summary>
        /// Null means no value was assigned, while an empty string is a separate, assigned value. A
        /// check that tests only for null treats the two differently.
        /// </summary>
        public string ?DATA_DEFAULT { get; set; }
        public string ?DISTINCT { get; set; }
        public string? COMMENTS { get; set; }
        public string ?HISTOGRAM { get; set; }
        public string ?DENSITY { get; set; }
        public string ?NULLABLE { get; set; }
        public string? NUM_NULLS { get; set; }
        public string? BUCKETS { get; set; }
        public string ?LAST_ANALYZED { get; set; }
        public string ?GLOBAL_STATS { get; set; }
        public string ?USER_STATS { get; set; }
        public string ?AVG_COL_LEN { get; set; }
        public string ?DATA_PRECISION { get; set; }
        public string ?DATA_SCALE { get; set; }
        public string ?HIDDEN_COLUMN { get; set; }
        public string? VIRTUAL_COLUMN { get; set; }
    }

    /// <summary>
    /// Twenty-five strings. COLUMN_LIST is a single string rather than a collection, so any
    /// splitting into separate names is left to the reader.
    /// </summary>
    public class OracleIndexSchema
    {
        public string? OWNER { get; set; }
        public string? INDEX_NAME { get; set; }
        public string? BLEVEL { get; set; }
        public string? COLUMN_LIST { get; set; }
        public string? TABLESPACE_NAME { get; set; }
        public string? INDEX_TYPE { get; set; }
        public string? TABLE_OWNER { get; set; }
        public string? TABLE_NAME { get; set; }
        public string? TABLE_TYPE { get; set; }
        public string? UNIQUENESS { get; set; }
        public string? STATUS { get; set; }
        public string? SIZE_MB { get; set; }
        public string? NUM_ROWS { get; set; }
        public string? CLUSTERING_FACTOR { get; set; }
        public string? DISTINCT_KEYS { get; set; }
        public string? LEAF_BLOCKS { get; set; }
        public string? COMPRESSION { get; set; }
        public string? DEGREE { get; set; }
        public string? BUFFER_POOL { get; set; }
        public string? LAST_ANALYZED { get; set; }
        public string? PARTITIONED { get; set; }
        public string? CREATED { get; set; }
        public string? D { get; set; }
        public string? D3 { get; set; }
        public string? D4 { get; set; }
    }
    /// <summary>
    /// Thirteen strings. Instances hold no references to one another, so any ordering or nesting of
    /// a list of them exists only in the list's order and the string values.
    /// </summary>
    public class OracleSqlPlanView
    {
        public string? PID { get; set; }
        public string? ID { get; set; }
        public string? PLAN_STR { get; set; }
        public string? RUNTIME_STATS { get; set; }
        public string? ACCESS_PREDICATES { get; set; }
        public string? FILTER_PREDICATES { get; set; }
        public string? SQL_PROFILE { get; set; }
        public string? SQL_ID { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        public string? CHILD_NUMBER { get; set; }
        public string? TIMESTAMP { get; set; }
        public string? OPERATION { get; set; }
        public string? OBJECT_NAME { get; set; }
    }

    /// <summary>
    /// Close to OracleActiveSession but a separate class. It uses P1TEXT, P2TEXT and P3TEXT where
    /// that class uses PARAM1, PARAM2 and PARAM3, and it adds SAMPLE_TIME, CMD, TOP_SQL_ID,
    /// WAIT_CLASS and SESSION_TYPE. With no shared base type, code copying between the two must
    /// name each property.
    /// </summary>
    public class OracleActiveSessionHistory
    {
        public string? INST_ID { get; set; }
        /// <summary>
        /// A text timestamp. Sorting a list chronologically by this string works only if every
        /// value uses one fixed-width format with the most significant part first.
        /// </summary>
        public string? SAMPLE_TIME { get; set; }
        public string? SID { get; set; }
        public string? SERIAL { get; set; }
        public string? DBUSER { get; set; }
        public string? CMD { get; set; }
        public string? EVENT { get; set; }
        public string? PGA_MB { get; set; }
        public string? SORT_MB { get; set; }
        public string? PROGRAM { get; set; }
        public string? MODULE { get; set; }
        public string? ACTION { get; set; }
        public string? MACHINE { get; set; }
        public string? SQL_ID { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        public string? LAST_CALL { get; set; }
        public string? WAIT { get; set; }
        public string? TOP_SQL_ID { get; set; }
        public string? BLOCKER { get; set; }
        public string? WAIT_CLASS { get; set; }
        public string? SESSION_TYPE { get; set; }

        public string? P1TEXT { get; set; }

        public string? P1 { get; set; }
        public string? P2TEXT { get; set; }
        public string? P2 { get; set; }
        public string? P3TEXT { get; set; }
        public string? P3 { get; set; }
    }

    /// <summary>
    /// Six PascalCase strings. Sid and Serial are separate properties, and nothing combines them
    /// into one key.
    /// </summary>
    public class OracleDbLockWait
    {
        public string? Sid { get; set; }
        public string? Serial { get; set; }
        public string? UserName { get; set; }
        public string? ObjectOwner { get; set; }
        public string? ObjectName { get; set; }
        public string? OsUserName { get; set; }
    }
    /// <summary>
    /// The widest class, with ninety-two strings. BUFFER_GETS, BUFFER_GETS_AVG and
    /// BUFFER_GETS_PER_ROW are three independent properties, and the class derives none from
    /// another, so a reader wanting them consistent must check them itself.
    /// </summary>
    public class OracleSqlStatistics
    {
        public string? GB { get; set; }
        public string? SQL_TEXT { get; set; }
        /// <summary>
        /// Held alongside SQL_TEXT as a separate string; assigning one does not assign the other.
        /// </summary>
        public string? SQL_FULLTEXT { get; set; }
        public string? SQL_ID { get; set; }
        public string? CHILD_NUMBER { get; set; }
        public string? OLD_HASH_VALUE { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        public string? SQL_PROFILE { get; set; }
        public string? SQL_PATCH { get; set; }
        public string? SQL_PLAN_BASELINE { get; set; }
        public string? MODULE { get; set; }
        public string? PLSQL_NAME { get; set; }
        public string? PROGRAM_LINE { get; set; }
        public string? DO_ID { get; set; }
        public string? FIRST_LOAD_TIME { get; set; }
        public string? LOADED_VERSIONS { get; set; }
        public string? LAST_LOAD_TIME { get; set; }
        public string? LAST_ACTIVE_TIME { get; set; }
        public string? EXECUTIONS { get; set; }
        /// <summary>
        /// Stored as given; no rate is computed here, so an elapsed time of zero causes no division
        /// error in this class.
        /// </summary>
        public string? EXEC_PER_SECOND { get; set; }
        public string? BUFFER_GETS_AVG { get; set; }
        public string? BUFFER_GETS_PER_ROW { get; set; }
        public string? DISK_READS_AVG { get; set; }
        public string? SQL_CACHE_HIT_RATIO { get; set; }
        public string? CPU_TIME_AVG { get; set; }
        public string? ELAPSED_TIME_AVG { get; set; }
        public string? WAIT_RATIO { get; set; }
        public string? PX_SERVER_EXECS_AVG { get; set; }
        public string? ROWS_PROCESSED_AVG { get; set; }
        public string? APPLICATION_WAIT_TIME { get; set; }
        public string? CONCURRENCY_WAIT_TIME { get; set; }
        public string? CLUSTER_WAIT_TIME { get; set; }
        public string? USER_IO_WAIT_TIME { get; set; }
        public string? PLSQL_EXEC_TIME { get; set; }
        public string? JAVA_EXEC_TIME { get; set; }
        public string? CMD { get; set; }
        public string? IS_BIND_SENSITIVE { get; set; }
        public string? IS_BIND_AWARE { get; set; }
        public string? IS_SHAREABLE { get; set; }
        public string? IO_CELL_OFFLOAD_ELIGIBLE_AVG { get; set; }
        public string? IO_CELL_OFFLOAD_RETURNED_AVG { get; set; }
        public string? IO_INTERCONNECT_AVG { get; set; }
        public string? LOCKED_TOTAL { get; set; }
        public string? PINNED_TOTAL { get; set; }
        public string? BUFFER_GETS { get; set; }
        public string? DISK_READS { get; set; }
        public string? CPU_TIME { get; set; }
        public string? ELAPSED_TIME { get; set; }
        public string? ROWS_PROCESSED { get; set; }
        public string? INVALIDATIONS { get; set; }
        public string? PARSE_CALLS { get; set; }
        public string? DIRECT_WRITES { get; set; }
        public string? IO_CELL_OFFLOAD_ELIGIBLE_BYTES { get; set; }
        public string? IO_CELL_OFFLOAD_RETURNED_BYTES { get; set; }
        public string? IO_CELL_UNCOMPRESSED_BYTES { get; set; }
        public string? IO_INTERCONNECT_BYTES { get; set; }
        public string? PX_SERVERS_EXECUTIONS { get; set; }
        public string? END_OF_FETCH_COUNT { get; set; }
        public string? USERS_EXECUTING { get; set; }
        public string? LOADS { get; set; }
        public string? FETCHES { get; set; }
        public string? FETCHES_AVG { get; set; }
        public string? SORTS { get; set; }
        public string? OPTIMIZER_MODE { get; set; }
        public string? OPTIMIZER_COST { get; set; }
        public string? OPTIMIZER_ENV_HASH_VALUE { get; set; }
        public string? PARSING_USER_ID { get; set; }
        public string? PARSING_SCHEMA_ID { get; set; }
        public string? PARSING_SCHEMA_NAME { get; set; }
        public string? KEPT_VERSIONS { get; set; }
        public string? ADDRESS { get; set; }
        public string? TYPE_CHK_HEAP { get; set; }
        public string? PROGRAM_ID { get; set; }
        public string? SERVICE { get; set; }
        public string? SERVICE_HASH { get; set; }
        public string? MODULE_HASH { get; set; }
        public string? ACTION { get; set; }
        public string? ACTION_HASH { get; set; }
        public string? SERIALIZABLE_ABORTS { get; set; }
        public string? PERSISTENT_MEMRUNTIME_MEM { get; set; }
        public string? OPEN_VERSIONS { get; set; }
        public string? USERS_OPENING { get; set; }
        public string? OUTLINE_CATEGORY { get; set; }
        public string? OUTLINE_SID { get; set; }
        public string? CHILD_ADDRESS { get; set; }
        public string? SQLTYPE { get; set; }
        public string? REMOTE { get; set; }
        public string? OBJECT_STATUS { get; set; }
        /// <summary>
        /// Any code referring to this property must use this exact spelling.
        /// </summary>
        public string? LITERAL_HASH_VALUEIS_OBSOLETE { get; set; }
        public string? CHILD_LATCH { get; set; }
        public string? FORCE_MATCHING_SIGNATURE { get; set; }
        public string? BIND_DATA { get; set; }
    }
    /// <summary>
    /// Twelve strings. Despite the List in its name, this is a single object and not a collection,
    /// so a set of rows needs a List&lt;OracleSqlDetailList&gt; or similar.
    /// </summary>
    public class OracleSqlDetailList  
    {
        public string? PRJ_NM { get; set; }
        public string? TASK_NM { get; set; }
        public string? TASK_GB { get; set; }
        public string? EXEC_NM { get; set; }
        public string? SQL_ID { get; set; }
        public string? PLAN_HASH_VALUE { get; set; }
        public string? CNO { get; set; }
        public string? CHILD_NUMBER { get; set; }
        public string? DBUSER { get; set; }
        public string? MODULE { get; set; }
        public string? LAST_ACTIVE_TIME { get; set; }
        public string? CAPTURE_ID { get; set; }

    }
}
