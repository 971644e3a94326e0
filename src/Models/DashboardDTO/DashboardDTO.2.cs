/*
 * Plain data shapes for dashboard results, with no behavior: summaries, chart points, history rows
 * and to-do entries for service tests, sub tests, defects and tunings. Summary and to-do rows keep
 * their counts and rates as strings, so any formatting or parsing is left to whoever fills or
 * reads them. Chart and history rows use int counts instead.
 */
using System;

namespace Backend.Models.DashboardDTO
{
    /// <summary>
    /// One summary row per Type and BizType. The Mcp, Cp and Etc groups each repeat the same Total,
    /// 8, 38, 3, NoRun and Ratio columns, all as strings.
    /// </summary>
    public class ServicePerfDashBoardSummary
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string Total { get; set; }
        public string McpTotal { get; set; }
        public string Mcp8 { get; set; }
        public string Mcp38 { get; set; }
        public string Mcp3 { get; set; }
        public string McpNoRun { get; set; }
        public string McpRatio { get; set; }
        public string CpTotal { get; set; }
        public string Cp8 { get; set; }
        public string Cp38 { get; set; }
        public string Cp3 { get; set; }
        public string CpNoRun { get; set; }
        public string CpRatio { get; set; }
        public string EtcTotal { get; set; }
        public string Etc8 { get; set; }
        public string Etc38 { get; set; }
        public string Etc3 { get; set; }
        public string EtcNoRun { get; set; }
        public string EtcRatio { get; set; }
    }

    /// <summary>
    /// Holds one chart point per Priority. PassRate is a whole-number int, unlike the string rates
    /// in the summary rows.
    /// </summary>
    public class ServiceTestChart
    {
        public string Priority { get; set; }
        public int PassRate { get; set; }
    }

    /// <summary>
    /// One history row per Type and ExecDate. All counts, along with Executed_Rate and Pass_Rate,
    /// are ints.
    /// </summary>
    public class ServiceTestHistorySummary
    {
        public string Type { get; set; }
        public string ExecDate { get; set; }
        public int Total { get; set; }
        public int NoRun { get; set; }
        public int Exclude { get; set; }
        public int Pass { get; set; }
        public int Fail { get; set; }
        public int Executed { get; set; }
        public int Executed_Rate { get; set; }
        public int Pass_Rate { get; set; }
    }

    /// <summary>
    /// One histogram bucket, pairing an AvgTime with a GradeCount; both are strings.
    /// </summary>
    public class ServiceTestRTHistogram
    {
        public string AvgTime { get; set; }
        public string GradeCount { get; set; }
    }

    /// <summary>
    /// Pairs an AvgTime with its Percentile, both stored as strings.
    /// </summary>
    public class ServiceTestRTPercentile
    {
        public string AvgTime { get; set; }
        public string Percentile { get; set; }
    }

    /// <summary>
    /// One progress point per ExecDate, with AvgTime, MaxTime, SqlTime, FetchTime, ExtTime and
    /// CpuTime as strings. StatList repeats the same time columns per SvcId.
    /// </summary>
    public class ServiceTestRTProgress
    {
        public string ExecDate { get; set; }
        public string AvgTime { get; set; }
        public string MaxTime { get; set; }
        public string SqlTime { get; set; }
        public string FetchTime { get; set; }
        public string ExtTime { get; set; }
        public string CpuTime { get; set; }
    }

    /// <summary>
    /// A to-do entry that carries both SvcInfo_Id and SvcId, with PlannedDate and Status as
    /// strings. SubTestToDoList and TuningToDoList follow the same pattern.
    /// </summary>
    public class ServiceTestTodoList
    {
        public string TestType { get; set; }
        public string SvcInfo_Id { get; set; }
        public string Type { get; set; }
        public string Priority { get; set; }
        public string SvcId { get; set; }
        public string SvcName { get; set; }
        public string PlannedDate { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Holds a Cnt per Severity. No ratio is stored, so a share must be computed from the counts;
    /// for example, 3 of 12 gives 25%.
    /// </summary>
    public class SeverityRatio
    {
        public string Severity { get; set; }
        public int Cnt { get; set; }
    }

    /// <summary>
    /// A summary row per Type, BizType and TestCase. It compares TotalTargetTps with TotalActualTps
    /// and AverageTargetRt with AverageActualRt, each with its own rate, plus execution counts; all
    /// values are strings.
    /// </summary>
    public class SstDashBoardSummary
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string TestCase { get; set; }
        public string Status { get; set; }
        public string TotalTargetTps { get; set; }
        public string TotalActualTps { get; set; }
        public string TpsRate { get; set; }
        public string AverageTargetRt { get; set; }
        public string AverageActualRt { get; set; }
        public string AverageActual90Pct { get; set; }
        public string RtRate { get; set; }
        public string Executed { get; set; }
        public string Passed { get; set; }
        public string Failed { get; set; }
        public string ExecutionRate { get; set; }
    }

    /// <summary>
    /// Per-SvcId statistics: Cnt, Ratio and SqlNum alongside the time columns, all as strings.
    /// </summary>
    public class StatList
    {
        public string SvcId { get; set; }
        public string Cnt { get; set; }
        public string Ratio { get; set; }
        public string AvgTime { get; set; }
        public string MaxTime { get; set; }
        public string SqlNum { get; set; }
        public string SqlTime { get; set; }
        public string FetchTime { get; set; }
        public string ExtTime { get; set; }
        public string CpuTime { get; set; }
    }

    /// <summary>
    /// Three int counts for a chart. Their total is not stored and must be summed by the reader.
    /// </summary>
    public class SubTestDashboardChart
    {
        public int PassCount { get; set; }
        public int FailCount { get; set; }
        public int NoRunCount { get; set; }
    }

    /// <summary>
    /// A to-do entry for a sub test, identified by TestInfo_Id, with Cycle and RegressionType as
    /// strings.
    /// </summary>
    public class SubTestToDoList
    {
        public string TestType { get; set; }
        public string TestInfo_Id { get; set; }
        public string Type { get; set; }
        public string TestCase { get; set; }
        public string TransactionName { get; set; }
        public string Cycle { get; set; }
        public string PlannedDate { get; set; }
        public string RegressionType { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Holds an int Cnt for each Team and Status pair.
    /// </summary>
    public class TeamStatus
    {
        public string Team { get; set; }
        public string Status { get; set; }
        public int Cnt { get; set; }
    }

    /// <summary>
    /// A row per Type, TestScenario and TestCase. It holds test outcomes with PassRate, plus defect
    /// counts from New through Closed with DefectRate, all as strings.
    /// </summary>
    public class TestDashboardSummary
    {
        public string Type { get; set; }
        public string TestScenario { get; set; }
        public string TestCase { get; set; }
        public string TestTotal { get; set; }
        public string Passed { get; set; }
        public string Failed { get; set; }
        public string NoRun { get; set; }
        public string PassRate { get; set; }
        public string DefectTotal { get; set; }
        public string New { get; set; }
        public string Open { get; set; }
        public string UnderGuide { get; set; }
        public string InProgress { get; set; }
        public string Fixed { get; set; }
        public string Closed { get; set; }
        public string DefectRate { get; set; }
    }

    /// <summary>
    /// Holds an int Cnt for each BizType and Status pair, for charting.
    /// </summary>
    public class TuningChart
    {
        public string BizType { get; set; }
        public string Status { get; set; }
        public int Cnt { get; set; }
    }

    /// <summary>
    /// Tuning summary per Type and BizType. It holds status counts with FixedRate and ClosedRate,
    /// and DefectSum split over ten DefType columns, all as strings.
    /// </summary>
    public class TuningDashboard
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string Count { get; set; }
        public string StatusSum { get; set; }
        public string New { get; set; }
        public string Open { get; set; }
        public string ReOpen { get; set; }
        public string InProgress { get; set; }
        public string Fixed { get; set; }
        public string FixedRate { get; set; }
        public string Closed { get; set; }
        public string ClosedRate { get; set; }
        public string DefectSum { get; set; }
        public string DefType1 { get; set; }
        public string DefType2 { get; set; }
        public string DefType3 { get; set; }
        public string DefType4 { get; set; }
        public string DefType5 { get; set; }
        public string DefType6 { get; set; }
        public string DefType7 { get; set; }
        public string DefType8 { get; set; }
        public string DefType9 { get; set; }
        public string DefType10 { get; set; }
    }

    /// <summary>
    /// A history row per Type, TestType, Cycle and ExecDate, with counts and rates as ints. Reopen
    /// and In_Progress are spelled differently from ReOpen and InProgress in TuningDashboard.
    /// </summary>
    public class TuningHistorySummary
    {
        public string Type { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; }
        public string ExecDate { get; set; }
        public int Total { get; set; }
        public int New { get; set; }
        public int Reopen { get; set; }
        public int Open { get; set; }
        public int In_Progress { get; set; }
        public int Fixed { get; set; }
        public int FixedRate { get; set; }
        public int Closed { get; set; }
        public int ClosedRate { get; set; }
    }

    /// <summary>
    /// Holds an int Cnt for each DefType.
    /// </summary>
    public class TuningRatio
    {
        public string DefType { get; set; }
        public int Cnt { get; set; }
    }

    /// <summary>
    /// A to-do entry for a tuning item, identified by Tuning_Id, with reviewer, responsible and
    /// date fields as strings.
    /// </summary>
    public class TuningToDoList
    {
        public string Tuning_Id { get; set; }
        public string TestType { get; set; }
        public string Type { get; set; }
        public string SvcId { get; set; }
        public string DefType { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Responsible { get; set; }
        public string Status { get; set; }
    }
}
