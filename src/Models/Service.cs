/*
 * Holds one service entry under a business type and scenario, with its team, developer, priority
 * and automation flag as strings.
 */
using System;

namespace Backend.Models
{
	public class Service
	{
		public Service() { }
		/// <summary>
		/// Sets all twelve properties. Unlike the parameterless form, it overwrites Automation's
		/// "N" with the automation argument, even when that argument is null.
		/// </summary>
		public Service(string id, string type, string bizType, string bizDetail, string scnId, string scnName, string priority, string automation, string team, string developer, string svcId, string svcName)
		{
			this.Id = id;
			this.Type = type;
			this.BizType = bizType;
			this.BizDetail = bizDetail;
			this.ScnId = scnId;
			this.ScnName = scnName;
			this.Priority = priority;
			this.Automation = automation;
			this.Team = team;
			this.Developer = developer;
			this.SvcId = svcId;
			this.SvcName = svcName;
		}
		/// <summary>
		/// New instances start with Id "0" and Automation "N"; the other properties start null.
		/// </summary>
		public string Id { get; set; } = "0";
		public string Type { get; set; }
		public string BizType { get; set; }
		public string BizDetail { get; set; }
		public string ScnId { get; set; }
		public string ScnName { get; set; }
		public string SvcId { get; set; }
		public string SvcName { get; set; }
		public string Team { get; set; }
		public string Developer { get; set; }
		public string Priority { get; set; }
		public string Automation { get; set; } = "N";
	}
}
