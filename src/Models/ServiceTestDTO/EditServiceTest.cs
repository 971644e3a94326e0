/*
 * Holds an edited service test result together with the service's descriptive fields. Validation
 * requires ExecDate and Status, and Status starts as the TestStatus.미수행 member name, so it passes
 * unless a request clears it.
 */
using static Backend.Helpers.Util;
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.ServiceTestDTO
{
    public class EditServiceTest
    {
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string SvcId { get; set; }
        public string SvcName{ get; set; }
        public string Priority { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Cycle { get; set; }
        [Required]
        public string ExecDate { get; set; }
        public string Tester { get; set; }
        [Required]
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string Automation { get; set; } = "N";
        public string TestResult { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
        /// <summary>
        /// Service_Id and Tuning_Id default to "0", so a request without them binds to "0" rather
        /// than null.
        /// </summary>
        public string Service_Id { get; set; } = "0";
        public string Tuning_Id { get; set; } = "0";
        /// <summary>
        /// Defect_Status has no default and stays null unless supplied.
        /// </summary>
        public string Defect_Status { get; set; }
    }
}
