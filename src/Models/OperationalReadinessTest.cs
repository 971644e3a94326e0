/*
 * Holds one operational readiness test case and its latest run as strings. The full constructor
 * fills the scenario, case, step, plan and result fields, and leaves HostName, HostType and
 * Comment for later assignment. Both statuses start as the name of Util.TestStatus.미수행, and Cycle
 * starts as "1".
 */
using System;
using Backend.Helpers;

namespace Backend.Models
{
	public class OperationalReadinessTest
	{
        /// <summary>
        /// ts_status fills Ts_Status and status fills Status; the two are independent strings, and
        /// each keeps whatever the caller passes, including null.
        /// </summary>
        public OperationalReadinessTest(string id, string type, string bizType, string bizDetail, string testScenario, string ts_Description, string testType, string cycle, string testCase, string description, string plannedDate, string tester, string testStep, string expectedResult, string ts_status, string status, string execDate, string testResult, string history)
		{
			this.Id = id;
			this.Type = type;
			this.TestScenario = testScenario;
			this.Ts_Description = ts_Description;
			this.TestType = testType;
			this.Cycle = cycle;
			this.TestCase = testCase;
			this.Description = description;
			this.PlannedDate = plannedDate;
			this.Tester = tester;
			this.TestStep = testStep;
			this.ExpectedResult = expectedResult;
			this.Ts_Status= ts_status;
			this.Status = status;
			this.ExecDate = execDate;
			this.TestResult = testResult;
			this.History = history;

		}

        /// <summary>
        /// Leaves every property at its initializer: Id "0", Cycle "1", both statuses 미수행, and the
        /// rest null.
        /// </summary>
        public OperationalReadinessTest() { }
        public string Id { get; set; } = "0";
		public string Type { get; set; }
		public string HostName { get; set; }
		public string HostType { get; set; }
		public string TestScenario { get; set; }
		public string Ts_Description { get; set; }
		public string TestType { get; set; }
		public string Cycle { get; set; } = "1";
		public string TestCase { get; set; }
		public string Description { get; set; }
		public string PlannedDate { get; set; }
		public string Tester { get; set; }
		public string TestStep { get; set; }
		public string ExpectedResult { get; set; }
		/// <summary>
		/// Enum ToString gives the member name, so both status strings start as the text 미수행.
		/// </summary>
		public string Ts_Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string ExecDate { get; set; }
		public string TestResult { get; set; }
		public string Comment { get; set; }
		public string History { get; set; }
	}
}
