/*
 * One history row of a service test: team, developer, step, execution date, status, average time
 * and result, all as strings.
 */
namespace Backend.Models.ServiceTestDTO
{
    public class ServiceTestHistory
    {
        public string Type { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Step { get; set; }
        public string ExecDate { get; set; }
        public string Status { get; set; }
        public string AvgTime { get; set; }
        public string TestResult { get; set; }
    }
}
