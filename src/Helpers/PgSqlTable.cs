/*
 * Describes one table by schema and name, with its total, data and external sizes as strings.
 */
namespace Backend.Helpers
{
    public class PgSqlTable
    {
        public string TableSchema { get; set; }
        public string TableName { get; set; }
        public string TotalSize { get; set; }
        public string DataSize { get; set; }
        public string ExternalSize { get; set; }
    }
}
