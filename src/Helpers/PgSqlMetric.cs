/*
 * Carries database metric values as strings: connection counts and ratio, cache and index hit
 * ratios, throughput, deadlock rate, logical reads and IOPS.
 */
namespace Backend.Helpers
{
    public class PgSqlMetric
    {
        public string Connections { get; set; }
        public string MaxConnections { get; set; }
        public string ConnectionRatio { get; set; }
        public string CacheHitRatio { get; set; }
        public string IndexHitRatio { get; set; }
        public string Throughput { get; set; }
        public string DeadLockCreationRate { get; set; }
        public string SessionLogicalRead { get; set; }
        public string Iops { get; set; }
    }
}
