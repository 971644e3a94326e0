namespace Backend.Helpers
{
    /// <summary>
    /// PgSqlDbLockWait클래스는 데이터 베이스 상세 락 현황 조회를 위한 모델 클래스 입니다.
    /// </summary>
    public class PgSqlDbLockWait
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Each row pairs a blocked session with the session holding the lock it waits on.
        /// </summary>
        public string BlockedPid { get; set; }
        public string BlockedUser { get; set; }
        public string BlockingPid { get; set; }
        public string BlockingUser { get; set; }
        public string BlockedStatement { get; set; }
        public string BlockingStatement { get; set; }
    }
}
