/*
 * One row of a scenario test listing, combining test case fields with aggregate values. Every
 * member is a string, so counts and times need parsing before any arithmetic.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ScenarioTestDTO
{
    public class ScenarioTestList
    {
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string TestScenario { get; set; }
        public string Ts_Description { get; set; }
        public string Ts_Status { get; set; }
        public string TestCase { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; }
        public string TestTool { get; set; } 
        public string Automation { get; set; }
        public string PlannedDate { get; set; }
        public string Tester { get; set; }
        public string ExecDate { get; set; }
        /// <summary>
        /// Cnt and AvgTime default to "0", so a row with no aggregates still holds "0" rather than
        /// null.
        /// </summary>
        public string Cnt { get; set; } = "0";
        public string AvgTime { get; set; } = "0";
    }
}
