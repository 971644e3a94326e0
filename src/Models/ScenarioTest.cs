/*
 * Holds one scenario test case with its business, device, plan and run fields, plus a second set
 * of column-named result fields. The long constructor fills the descriptive and status fields;
 * TestTool, Automation, Comment and every upper-case field keep their initializers. New cases
 * start as TestType "단위테스트", TestTool "MANUAL", Automation "N" and Cycle "1", with both statuses
 * set to the 미수행 name from Util.TestStatus. Disposing only flips a private flag, so a using block
 * over an instance releases nothing else.
 */
using System;
using Backend.Helpers;

namespace Backend.Models
{
	public class ScenarioTest : IDisposable
	{
        /// <summary>
        /// Set by the first Dispose(bool) call; later calls see it and return at once.
        /// </summary>
        private bool IsDisposed = false;

        /// <summary>
        /// Arguments are assigned by name, so ts_status goes to Ts_Status and status goes to
        /// Status, even though both properties default to the same text.
        /// </summary>
        public ScenarioTest(string id, string type, string bizType, string bizDetail, string testScenario, string ts_Description, string scnId, string scnName, string priority, string interfaceType, string deviceName, string testType, string cycle, string testCase, string description, string plannedDate, string tester, string testStep, string testData, string expectedResult, string ts_status, string status, string execDate, string testResult, string history)
		{
			this.Id = id;
			this.Type = type;
			this.BizType = bizType;
			this.BizDetail = bizDetail;
			this.TestScenario = testScenario;
			this.Ts_Description = ts_Description;
			this.ScnId = scnId;
			this.ScnName = scnName;
			this.Priority = priority;
			this.InterfaceType = interfaceType;
			this.DeviceName = deviceName;
			this.TestType = testType;
			this.Cycle = cycle;
			this.TestCase = testCase;
			this.Description = description;
			this.PlannedDate = plannedDate;
			this.Tester = tester;
			this.TestStep = testStep;
			this.TestData = testData;
			this.ExpectedResult = expectedResult;
			this.Ts_Status = ts_status;
			this.Status = status;
			this.ExecDate = execDate;
			this.TestResult = testResult;
			this.History = history;

		}

		/// <summary>
		/// Keeps every initializer, for example Id "0" and Cycle "1"; the upper-case fields start
		/// null.
		/// </summary>
		public ScenarioTest() { }
		public string Id { get; set; } = "0";
		public string Type { get; set; }
		public string BizType { get; set; }
		public string BizDetail { get; set; }
		public string TestScenario { get; set; }
		public string Ts_Description { get; set; }
		public string ScnId { get; set; }
		public string ScnName { get; set; }
		public string Priority { get; set; }
		public string InterfaceType { get; set; }
		public string DeviceName { get; set; }
		public string TestType { get; set; } = "단위테스트";
		public string TestTool { get; set; } = "MANUAL";
		public string Automation { get; set; } = "N";
		public string Cycle { get; set; } = "1";
		public string TestCase { get; set; }
		public string Description { get; set; }
		public string PlannedDate { get; set; }
		public string Tester { get; set; }
		public string TestStep { get; set; }
		public string TestData { get; set; }
		public string ExpectedResult { get; set; }
		public string Ts_Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string ExecDate { get; set; }
		public string TestResult { get; set; }
		public string Comment { get; set; }
		public string History { get; set; }
		/// <summary>
		/// Column-named values of one apirun_scenario_test result row, bound as parameters by
		/// Save. A null ACTION_ID stores NULL in action_id.
		/// </summary>
		public string TEST_POSITION { get; set; }
		public string TEST_TYPE { get; set; }
		public string FEATURE { get; set; }
		public string SCENARIO { get; set; }
		public string HW_UPDATER { get; set; }
		public string SW_UPDATER { get; set; }
		public string ACTION_ID { get; set; }
		public string RESULT { get; set; }
		public string TEST_STATE { get; set; }
		public string EXE_LEVEL1 { get; set; }
		public string EXE_LEVEL2 { get; set; }
		public string EXE_LEVEL3 { get; set; }
		public string EXE_LEVEL4 { get; set; }
		public string EXE_LEVEL5 { get; set; }
		public string EXE_LEVEL6 { get; set; }
		public string ATTACHMENT_ID { get; set; }
		public string WRITER { get; set; }
		public string UPDATER { get; set; }
		public string DESCRIPTION { get; set; }
		public string INEFFECTIVE_EVAL_RESULT { get; set; }
		public string TESTCASE_ID { get; set; }
		/// <summary>
		/// Calls the virtual overload with true, then tells the GC not to run a finalizer for this
		/// object, following the standard IDisposable pattern.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Subclasses can override this to free their own state. The base body only records that
		/// disposal happened, whether isDisposing is true or false.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			// Makes repeated Dispose calls no-ops: a second call returns before touching anything.
			if (IsDisposed) return;
			IsDisposed = true;
		}
	}
}
