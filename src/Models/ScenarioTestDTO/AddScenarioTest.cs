/*
 * Holds one scenario test case from a request, with the same members, defaults and Required marks
 * as AddOperationalReadinessTest. All values are strings, and TestStatus comes in through the
 * static import.
 */
using static Backend.Helpers.Util;
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.ScenarioTestDTO
{
    public class AddScenarioTest
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string TestScenario { get; set; }
        public string Ts_Description { get; set; } 
        public string TestCase { get; set; } 
        public string Description { get; set; } 
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string InterfaceName { get; set; }
        /// <summary>
        /// Priority, InterfaceType, TestType and Automation start from fixed literals, so fields a
        /// request omits keep these literals instead of null.
        /// </summary>
        public string Priority { get; set; } = "중";
        public string InterfaceType { get; set; } = "N";
        public string TestType { get; set; } = "단위테스트";
        /// <summary>
        /// Tester and ExecDate are Required, so validation rejects null, empty or whitespace-only
        /// text.
        /// </summary>
        [Required]
        public string Tester { get; set; }
        public string TestStep { get; set; }
        public string TestData { get; set; }
        public string ExpectedResult { get; set; }
        public string Cycle { get; set; }
        public string PlannedDate { get; set; }
        [Required]
        public string ExecDate { get; set; }
        public string Automation { get; set; } = "1";
        /// <summary>
        /// Ts_Status and Status start as the member name of TestStatus.미수행.
        /// </summary>
        public string Ts_Status { get; set; } = TestStatus.미수행.ToString();
        [Required]
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string TestResult { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
    }
}
