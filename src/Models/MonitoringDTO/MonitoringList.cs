/*
 * Monitoring views keyed by service id. The summary holds float figures that default to 0. The
 * detail and list rows keep response time, availability and Apdex as nullable text, so a missing
 * figure stays null instead of becoming 0.
 */
namespace Backend.Models.MonitoringDTO
{
    public class MonitoringSummary
    {
        public string SvcId { get; set; }
        public float AvgTime { get; set; } = 0;
        public float MaxTime { get; set; } = 0;
        public float Availability { get; set; } = 0;
        public float Apdex { get; set; } = 0;
    }
    
    public class MonitoringDetails
    {
        public string SvcId { get; set; }
        public string ExecDate { get; set; }
        public string? ResponseTime { get; set; }
        public string? Availability { get; set; }
        public string? Apdex { get; set; }
    }
    
    public class MonitoringList
    {
        public string? Type { get; set; }
        public string? BizType { get; set; }
        public string? BizDetail { get; set; }
        /// <summary>
        /// SvcId and SvcName are the only non-nullable text fields of the list row.
        /// </summary>
        public string SvcId { get; set; }
        public string SvcName { get; set; }
        public string? ResponseTime { get; set; }
        public string? Availability { get; set; }
        public string? Apdex { get; set; }
    }
}
