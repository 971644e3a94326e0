/*
 * Holds one test case definition with its business type, scenario, team and load targets as
 * strings. Four groups of load fields, prefixed Sst, Ct, St and Et, each hold Vuser, TargetTps,
 * TargetRt and PacingTime, and all of them default to "0". The long constructor sets every
 * property except Automation, which keeps "N".
 */
using System;

namespace Backend.Models
{
	public class Test
	{
		public Test() { }
		/// <summary>
		/// Takes 33 strings in property-list order, without Automation. Because every argument is a
		/// string, swapping two adjacent arguments still compiles and stores the values in the
		/// wrong fields.
		/// </summary>
		public Test(string id, string type, string bizType, string bizDetail, string scnId, string scnName, string testcase, string priority, string useType, string sstOnly, string team, string developer, string comment, string asIsCnt,string targetCnt, string asIsRate, string targetRate, string sstVuser, string sstTargetTps, string sstTargetRt, string sstPacingTime, string ctVuser, string ctTargetTps, string ctTargetRt, string ctPacingTime, string stVuser, string stTargetTps, string stTargetRt, string stPacingTime, string etVuser, string etTargetTps, string etTargetRt, string etPacingTime)
		{
			this.Id = id;
			this.Type = type;
			this.BizType = bizType;
			this.BizDetail = bizDetail;
			this.ScnId = scnId;
			this.ScnName = scnName;
			this.TestCase = testcase;
			this.Priority = priority; 
			this.UseType = useType;
			this.SstOnly = sstOnly;
			this.Team = team;
			this.Developer = developer;
			this.Comment = comment;
			this.AsIsCnt = asIsCnt;
			this.TargetCnt = targetCnt;
			this.AsIsRate = asIsRate;
			this.TargetRate = targetRate;
			this.SstVuser = sstVuser;
			this.SstTargetTps = sstTargetTps;
			this.SstTargetRt = sstTargetRt;
			this.SstPacingTime = sstPacingTime;
			this.CtVuser = ctVuser;
			this.CtTargetTps = ctTargetTps;
			this.CtTargetRt = ctTargetRt;
			this.CtPacingTime = ctPacingTime;
			this.StVuser = stVuser;
			this.StTargetTps = stTargetTps;
			this.StTargetRt = stTargetRt;
			this.StPacingTime = stPacingTime;
			this.EtVuser = etVuser;
			this.EtTargetTps = etTargetTps;
			this.EtTargetRt = etTargetRt;
			this.EtPacingTime = etPacingTime;			
		}
		/// <summary>
		/// Id starts at "0", and UseType and Automation start at "N"; the text fields start null.
		/// </summary>
		public string Id { get; set; } = "0";
		public string Type { get; set; }
		public string BizType { get; set; }
		public string BizDetail { get; set; }
		public string ScnId { get; set; }
		public string ScnName { get; set; }
		public string TestCase { get; set; }
		public string Priority { get; set; }
		public string UseType { get; set; } = "N";
		public string Automation { get; set; } = "N";
		public string SstOnly { get; set; }
		public string Team { get; set; }
		public string Developer { get; set; }
		public string Comment { get; set; }
		/// <summary>
		/// Counts and rates are kept as strings defaulting to "0", so an unset value parses to zero
		/// rather than failing on null.
		/// </summary>
		public string AsIsCnt { get; set; } = "0";
		public string TargetCnt { get; set; } = "0";
		public string AsIsRate { get; set; } = "0";
		public string TargetRate { get; set; } = "0";
		/// <summary>
		/// The same four-field shape repeats for Sst, Ct, St and Et. Adding a group means four new
		/// properties and four more constructor parameters.
		/// </summary>
		public string SstVuser { get; set; } = "0";
		public string SstTargetTps { get; set; } = "0";
		public string SstTargetRt { get; set; } = "0";
		public string SstPacingTime { get; set; } = "0";
		public string CtVuser { get; set; } = "0";
		public string CtTargetTps { get; set; } = "0";
		public string CtTargetRt { get; set; } = "0";
		public string CtPacingTime { get; set; } = "0";
		public string StVuser { get; set; } = "0";
		public string StTargetTps { get; set; } = "0";
		public string StTargetRt { get; set; } = "0";
		public string StPacingTime { get; set; } = "0";
		public string EtVuser { get; set; } = "0";
		public string EtTargetTps { get; set; } = "0";
		public string EtTargetRt { get; set; } = "0";
		public string EtPacingTime { get; set; } = "0";
	}
}
