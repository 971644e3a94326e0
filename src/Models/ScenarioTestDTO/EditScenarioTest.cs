/*
 * Holds an edited scenario test case. Unlike the add DTO, validation here requires Type, TestCase,
 * Description and Status, while Tester and ExecDate may be empty.
 */
using static Backend.Helpers.Util;
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.ScenarioTestDTO
{
    public class EditScenarioTest
    {
        /// <summary>
        /// Id starts as "0", so a request without an Id binds to "0" rather than null.
        /// </summary>
        public string Id { get; set; } = "0";
        [Required]
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string TestScenario { get; set; }
        public string Ts_Description { get; set; }
        [Required]
        public string TestCase { get; set; }
        [Required]
        public string Description { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string InterfaceName { get; set; }
        public string Priority { get; set; } = "중";
        public string InterfaceType { get; set; } = "N";
        public string TestType { get; set; } = "단위테스트";
        /// <summary>
        /// Cycle defaults to "1" here but has no default in AddScenarioTest.
        /// </summary>
        public string Cycle { get; set; } = "1";
        public string Tester { get; set; }
        public string TestStep { get; set; }
        public string TestData { get; set; }
        public string ExpectedResult { get; set; }
        public string PlannedDate { get; set; }
        public string ExecDate { get; set; }
        /// <summary>
        /// TestTool appears only in this edit form and defaults to "MANUAL". Automation defaults to
        /// "N" here, rather than the "1" used by the add DTOs.
        /// </summary>
        public string TestTool { get; set; } = "MANUAL";
        public string Automation { get; set; } = "N";
        public string Ts_Status { get; set; } = TestStatus.미수행.ToString();
        [Required]
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string TestResult { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
    }
}
