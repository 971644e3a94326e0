/*
 * One history row of a scenario test, with exactly the same members as ServiceTestHistory, all
 * strings without defaults.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ServiceTestDTO
{
    public class ScenarioTestHistory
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
