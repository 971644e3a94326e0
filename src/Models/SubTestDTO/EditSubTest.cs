/*
 * Holds an edited sub-test record with target and actual TPS and response times, execution counts
 * and ten per-server values. Numeric-looking members are strings defaulting to "0", so an omitted
 * value binds as "0".
 */
using static Backend.Helpers.Util;

namespace Backend.Models.SubTestDTO
{
    public class EditSubTest
    {
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string TestCase { get; set; }
        /// <summary>
        /// Cycle starts at "1" and Status at the TestStatus.미수행 member name.
        /// </summary>
        public string Cycle { get; set; } = "1";
        public string TransactionName { get; set; } 
        public string ExecDate { get; set; }
        public string Comment { get; set; }
        public string Status { get; set; } = TestStatus.미수행.ToString();
        /// <summary>
        /// TpsRate, RtRate and ExecutedRate are plain strings, and nothing in this type derives
        /// them from the targets and actuals.
        /// </summary>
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
        public string TestComment { get; set; }
        public string ExecutedRate { get; set; } = "0";
        /// <summary>
        /// Server1 to Server10 are fixed slots, so a value for an eleventh server has no member to
        /// bind to.
        /// </summary>
        public string Server1 { get; set; } = "0";
        public string Server2 { get; set; } = "0";
        public string Server3 { get; set; } = "0";
        public string Server4 { get; set; } = "0";
        public string Server5 { get; set; } = "0";
        public string Server6 { get; set; } = "0";
        public string Server7 { get; set; } = "0";
        public string Server8 { get; set; } = "0";
        public string Server9 { get; set; } = "0";
        public string Server10 { get; set; } = "0";
    }
}
