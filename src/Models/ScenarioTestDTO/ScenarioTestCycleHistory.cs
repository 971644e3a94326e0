/*
 * One cycle entry of a scenario test's history. Id starts at "0", Cycle at "1" and Status at the
 * TestStatus.미수행 member name.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ScenarioTestDTO
{
    public class ScenarioTestCycleHistory
    {
        public string Id { get; set; } = "0";
        public string Cycle { get; set; } = "1";
        public string PlannedDate { get; set; }
        public string ExecDate { get; set; }
        public string Tester { get; set; }
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string TestResult { get; set; }
    }
}
