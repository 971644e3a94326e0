/*
 * Models operational readiness tests: the editable test case, its per-cycle history, execution
 * history rows, list rows, search criteria and a status trend by date. Ids default to "0", cycles
 * to "1" and statuses to the TestStatus.미수행 name as text. A new object thus carries usable
 * defaults before any value is set.
 */
using System.ComponentModel.DataAnnotations;
using static Backend.Helpers.Util;

namespace Backend.Models.OperationalReadinessTestDTO
{
    public class EditOperationalReadinessTest
    {
        public string Id { get; set; } = "0";
        public string Cycle { get; set; } = "1";
        /// <summary>
        /// Ts_Status is a status separate from Status and is not marked Required, though both start
        /// as the same enum name.
        /// </summary>
        public string Ts_Status { get; set; } = TestStatus.미수행.ToString();
        
        /// <summary>
        /// By default, Required rejects null, empty and whitespace-only strings. Status passes on a
        /// new object thanks to its default, but a client that sends an empty value fails
        /// validation.
        /// </summary>
        [Required]
        public string Status { get; set; } = TestStatus.미수행.ToString();
        /// <summary>
        /// Type, TestCase and Description have no default, so they must be supplied for validation
        /// to pass.
        /// </summary>
        [Required]
        public string Type { get; set; }
        public string HostName { get; set; }
        public string HostType { get; set; }
        public string TestScenario { get; set; }
        public string Ts_Description { get; set; }
        [Required]
        public string TestCase { get; set; }
        [Required]
        public string Description { get; set; }
        public string TestType { get; set; }
        public string Tester { get; set; }
        
        public string TestStep { get; set; }
        public string ExpectedResult { get; set; }
        public string PlannedDate { get; set; }
        public string ExecDate { get; set; }
        public string TestResult { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
    }
    
    public class OperationalReadinessTestCycleHistory
    {
        public string Id { get; set; } = "0";
        public string Cycle { get; set; } = "1";
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string PlannedDate { get; set; }
        public string ExecDate { get; set; }
        public string Tester { get; set; }
        public string TestResult { get; set; }
    }
 
    public class OperationalReadinessTestHistory 
    {
        public string Type { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Step { get; set; }
        public string ExecDate { get; set; }
        public string Status { get; set; }
        public string AvgTime { get; set; }
        public string TestResult { get; set; }
    }
    
    public class OperationalReadinessTestList
    {
        public string Id { get; set; } = "0";
        /// <summary>
        /// The count and average time are text defaulting to "0", so a row with no executions still
        /// shows a value.
        /// </summary>
        public string Cnt { get; set; } = "0";
        public string AvgTime { get; set; } = "0";
        public string Type { get; set; }
        public string HostName { get; set; }
        public string HostType { get; set; }
        public string TestScenario { get; set; }
        public string Ts_Description { get; set; }
        public string Ts_Status { get; set; }
        public string TestCase { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; }
        public string TestTool { get; set; }
        public string PlannedDate { get; set; }
        public string Tester { get; set; }
        public string ExecDate { get; set; }
    }
 
    public class OperationalReadinessTestSearchCriteria
    {
        public string Type { get; set; } 
        public string HostName { get; set; } 
        public string HostType { get; set; } 
        public string TestScenario { get; set; } 
        public string TestType { get; set; } 
        public string Cycle { get; set; } 
        public string Tester { get; set; } 
        public string Status { get; set; } 
        
        /// <summary>
        /// The default sort key as text; any other value given here replaces it as is.
        /// </summary>
        public string OrderBy { get; set; } = "OPERATIONAL_READINESS_TEST_ID";
    }
 
    public class OperationalReadinessTestTrend
    {
        public string ExecDate { get; set; }
        public string Count { get; set; }
        /// <summary>
        /// Each trend row pairs a date and a status with a count held as text.
        /// </summary>
        public string Status { get; set; } = TestStatus.미수행.ToString();
    }
}
