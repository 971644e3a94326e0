/*
 * Filters for scenario test searches. Unset filters stay null, and OrderBy falls back to the
 * literal "SCENARIO_TEST_ID" when no sort key is given.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ScenarioTestDTO
{
    public class ScenarioTestSearchCriteria
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string TestScenario { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; }
        public string Tester { get; set; }
        public string OrderBy { get; set; } = "SCENARIO_TEST_ID";
        public string Status { get; set; }
    }
}
