/*
 * Row shapes for load test results: execution times, error counts, per-event response time, TPS
 * and virtual-user series, a per-label summary, and response-time histogram and percentile
 * buckets. Several class names repeat ones in Backend.Models.LoadRunnerDTO, so code that imports
 * both namespaces has to qualify them.
 */
using System.Reflection.PortableExecutable;

namespace Backend.Models.JmeterDTO
{
    public class TestExecutionTime
    {
        public string StartTime { get; set; }
        public string RampUpTime { get; set; }
        public string EndTime { get; set; }
    }

    public class TestResultErrorList
    {
        public string Application { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string Count { get; set; }
    }

    public class TestResultRt
    {
        public string Event_Name { get; set; }
        /// <summary>
        /// A whole number here, while the class of the same name in the LoadRunnerDTO namespace
        /// uses float.
        /// </summary>
        public int ResponseTime { get; set; }
        public string ExecDate { get; set; }
    }

    public class TestResultTotalTps
    {
        public float TotalTps { get; set; }
        public string ExecDate { get; set; }
    }

    public class TestResultTps
    {
        public string Event_Name { get; set; }
        public float Tps { get; set; } 
        public string ExecDate { get; set; }
    }

    public class TestResultUser
    {
        public string Event_Name { get; set; }
        /// <summary>
        /// Declared nullable, unlike the other text fields, so a row may carry no agent at all.
        /// </summary>
        public string? Agent { get; set; }
        public long RunningVusers { get; set; }
        public string ExecDate { get; set; }
    }

    /// <summary>
    /// One summary row per label of a JMeter run; all figures are kept as text.
    /// </summary>
    public class TestResultSummary
    {
        public string Label { get; set; }
        public string Executed { get; set; }
        public string Passed { get; set; }
        public string Failed { get; set; }
        public string Average { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string Tps { get; set; }
        public string User { get; set; }
        public string ExecDate { get; set; }
    }

    public class TestRTHistogram
    {
        /// <summary>
        /// Both histogram values are text, so parse them before sorting or summing; string order
        /// puts "10" before "9".
        /// </summary>
        public string AvgTime { get; set; }
        public string GradeCount { get; set; }
    }

    public class TestRTPercentile
    {
        /// <summary>
        /// Here AvgTime is an int and Percentile is text, the reverse of the histogram row, whose
        /// values are both text.
        /// </summary>
        public int AvgTime { get; set; }
        public string Percentile { get; set; }
    }
}
