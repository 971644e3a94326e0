namespace Backend.Helpers
{
    /// <summary>
    /// PgSqlStatStatement 는 pg_stat_statements view 로부터 조회되는 구문의 성능 현황 Model Class입니다.
    /// </summary>
    public class PgSqlStatStatement
    {
        /// <summary>
        /// Timing columns are in seconds and held as strings, so sorting them compares text, not
        /// numbers.
        /// </summary>
        public string DatName { get; set; }
        public string Calls { get; set; }
        public string Rows { get; set; }
        public string TotalSecs { get; set; }
        public string AverageSecs { get; set; }
        public string MinSecs { get; set; }
        public string MaxSecs { get; set; }
        public string StdDevSecs { get; set; }
        public string Query { get; set; }
    }
}
