/*
 * Row shapes for another family of load test results: page component breakdowns, scenario ramp-up
 * and duration settings, execution times, error counts, hits and TPS series, response time and
 * user series, and raw transaction and virtual-user rows. Most values are kept as strings, so
 * callers parse them before doing arithmetic. TestExecutionTime, TestResultErrorList,
 * TestResultRt, TestResultTotalTps, TestResultTps and TestResultUser share their names with
 * classes in Backend.Models.JmeterDTO, so code that imports both namespaces must qualify them.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.LoadRunnerDTO
{
    public class PageBreakdownList
    {
        public string ComponentType { get; set; }
        public string ComponentName { get; set; }
        /// <summary>
        /// Response time and its DNS, connection, first-buffer, receive and client parts are all
        /// text, so any sum of the parts has to parse each one first.
        /// </summary>
        public string ResponseTime { get; set; }
        public string DNS { get; set; }
        public string Conn { get; set; }
        public string FirstBuffer { get; set; }
        public string Receive { get; set; }
        public string Client { get; set; }
        public string ComponentSize { get; set; }
    }

    public class ScenarioRunTimeSetting
    {
        public string RampUp { get; set; }
        public string Duration { get; set; }
    }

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

    public class TestResultHps
    {
        public float Hps { get; set; }
        public string ExecDate { get; set; }
    }

    public class TestResultMdb
    {
        public string Transactionname { get; set; }
        public string Date { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Mininum { get; set; }
        public string Average { get; set; }
        public string Maxinum { get; set; }
        public string Stdev { get; set; }
        public string PassCount { get; set; }
        public string FailCount { get; set; }
        public string ErrorPercentage { get; set; }
        public string Tps { get; set; }
        public string ObjectCount { get; set; }
    }

    public class TestResultRt
    {
        public string Event_Name { get; set; }
        /// <summary>
        /// A float here, with an extra ResponseCode field; the same-named row in JmeterDTO holds
        /// ResponseTime as an int.
        /// </summary>
        public float ResponseTime { get; set; }
        public string ExecDate { get; set; }
        public string ResponseCode { get; set; }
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
        public long RunningVusers { get; set; }
        public string ExecDate { get; set; }
    }

    public class VuserMdb
    {
        /// <summary>
        /// Every field is text, including the elapsed seconds and the user count, whereas
        /// TestResultUser holds RunningVusers as a long.
        /// </summary>
        public string ElapsedTimeInSeconds { get; set; }
        public string VuserID { get; set; }
        public string StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusRun { get; set; }
        public string StatusQuit { get; set; }
        public string RunningVusers { get; set; }
    }
}
