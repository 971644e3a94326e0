/*
 * Result counts of a test run (passed, failed, skipped, xpassed, xfailed, error, rerun) kept as
 * strings. OverallElapsedTime is the one float member, so it is the only value usable as a number
 * without parsing.
 */
namespace Backend.Models.ScenarioTestDTO
{
    public class SeleniumResponse
    {
        public string ExecTime { get; set; }
        public string Passed { get; set; }
        public string Failed { get; set; }
        public string Skipped { get; set; }
        public string Xpassed { get; set; }
        public string Xfailed { get; set; }
        public string Error { get; set; }
        public string Rerun { get; set; }
        public string OverallStatus { get; set; }
        public float OverallElapsedTime { get; set; }
    }
}
