/*
 * Holds one service test run row: the service's descriptive fields, plus cycle, run date, status,
 * result, iteration and think time, and links to a REST step, a tuning item and a defect status.
 * The constructor sets only the run fields and leaves the descriptive ones null.
 */
using System;

namespace Backend.Models
{
	public class ServiceTest
	{
		public ServiceTest() { }
		/// <summary>
		/// Fills Id, SvcId, Cycle, ExecDate, Status, TestResult, Comment, Iteration,
		/// TestResultEnabled, ThinkTime and RestBuilder_Id. Type through SvcName, Tester, History,
		/// InitYN and the last three link fields stay null.
		/// </summary>
		public ServiceTest(string id, string svcId, string cycle, string execDate, string status, string testResult, string comment, string iteration, Boolean testResultEnabled, string thinkTime, string restBuilder_Id)
		{
			this.Id = id;
			this.SvcId = svcId;
			this.ExecDate = execDate;
			this.Cycle = cycle;
			this.Status = status;
			this.TestResult = testResult;
			this.Comment = comment;
			this.Iteration = iteration;
			this.TestResultEnabled = testResultEnabled;
			this.ThinkTime = thinkTime;
			this.RestBuilder_Id = restBuilder_Id;

		}
		public string Id { get; set; } = "0";
		public string Type { get; set; }
		public string BizType { get; set; }
		public string BizDetail { get; set; }
		public string ScnId { get; set; }
		public string ScnName { get; set; }
		public string Priority { get; set; } 
		public string Automation { get; set; }
		public string Team { get; set; }
		public string Developer { get; set; }
		public string SvcId { get; set; }
		public string SvcName { get; set; }
		public string Cycle { get; set; } = "1";    
		public string ExecDate { get; set; }
		public string Tester { get; set; }
		public string Status { get; set; }
		public string TestResult { get; set; }
		public string Comment { get; set; }
		public string History { get; set; }
		public string InitYN { get; set; }
		public string Iteration { get; set; }
		/// <summary>
		/// A plain bool, so it reads false unless set. Iteration and ThinkTime stay strings and
		/// need parsing before numeric use.
		/// </summary>
		public bool TestResultEnabled { get; set; }
		public string ThinkTime { get; set; }

		public string RestBuilder_Id { get; set; } = "0";
		public string Tuning_Id { get; set; }
		public string Defect_Status { get; set; }
		public string Service_Id { get; set; }
	}
}
