/*
 * Pass, fail and no-run counts for one execution date, each held as a string.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ScenarioTestDTO
{
    public class ScenarioTestTrend
    {
        public string ExecDate { get; set; }
        public string PassCount { get; set; }
        public string FailCount { get; set; }
        public string NoRunCount { get; set; }
    }
}
