/*
 * One row of a sub-test listing with target and actual TPS and response times, execution counts
 * and rates. Numeric members default to "0" and Status to the TestStatus.미수행 member name, so empty
 * rows carry these defaults.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.SubTestDTO
{
    public class SubTestList
    {
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string TestCase { get; set; }
        public string TargetUser { get; set; } = "0";
        public string Comment { get; set; }
        public string TargetTps { get; set; } = "0";
        public string ActualTps { get; set; } = "0";
        public string TpsRate { get; set; } = "0";
        public string TargetRt { get; set; } = "0";
        public string ActualRt { get; set; } = "0";
        public string Actual90Pct { get; set; } = "0";
        public string RtRate { get; set; } = "0";
        public string Executed { get; set; } = "0";
        public string Passed { get; set; } = "0";
        public string Failed { get; set; } = "0";
        public string ExecutedRate { get; set; } = "0";
        public string ExecDate { get; set; }
        public string Status { get; set; } = TestStatus.미수행.ToString();
        /// <summary>
        /// TestId is separate from Id and also defaults to "0".
        /// </summary>
        public string TestId { get; set; } = "0";
        public string Description { get; set; }
    }
}
