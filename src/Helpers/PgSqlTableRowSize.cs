/*
 * Pairs a table's schema and name with its row count as text.
 */
namespace Backend.Helpers
{
    public class PgSqlTableRowSize
    {
        public string TableSchema { get; set; }
        public string TableName { get; set; }
        public string Rows { get; set; }
    }
}
