namespace Backend.Helpers
{
    /// <summary>
    /// PgSqlVacuum는 각종 PgSql Vacuum 설정 값을 보여주는 클래스 입니다.
    /// </summary>
    public class PgSqlVacuum
    {
        /// <summary>
        /// Together with Relname this identifies the object the vacuum setting row describes.
        /// </summary>
        public string SchemaName { get; set; }
        public string Relname { get; set; }
        public string Unit { get; set; }
        public string ShortDesc { get; set; }
        public string Context { get; set; }
        public string MinVal { get; set; }
        public string MaxVal { get; set; }
    }
}
