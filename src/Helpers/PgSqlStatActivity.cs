namespace Backend.Helpers
{
    /// <summary>
    /// PgSqStatActivity는 Postgresql의 session 별 vertify check 인 pg_stat_activity 에 대한 model class입니다.
    /// </summary>
    public class PgSqlStatActivity
    {
        /// <summary>
        /// Session row from pg_stat_activity; every field is a string, so times and the process id
        /// are not parsed.
        /// </summary>
        public string ProcessId { get; set; }
        public string UserName { get; set; }
        public string DatabaseName { get; set; }
        public string ClientAddress { get; set; }
        public string ApplicationName { get; set; }
        public string Time { get; set; }
        public string BackendStart { get; set; }
        public string BackendType { get; set; }
        public string State { get; set; }
        public string StateChange { get; set; }
        /// <summary>
        /// Text of the session's current or last statement.
        /// </summary>
        public string Query { get; set; }

    }
}
