/*
 * Input shape for creating a tuning item, with fields that mirror Tuning. It differs in three
 * ways: Id has no default, TunType starts as "Y" instead of "N", and the issue key is named
 * Jira_Key rather than JiraKey. A copy that matches properties by name will therefore skip the
 * key.
 */
using Microsoft.VisualBasic;
using Backend.Helpers;

namespace Backend.Models.TuningDTO
{
    public class AddTuning
    {
        public string Id { get; set; }
        public string DefectType { get; set; }
        public string Severity { get; set; }
        public string TestType { get; set; }
        public string TunType { get; set; } = "Y";
        public string UpdateType { get; set; } = "N";
        public string CloseType { get; set; } = "N";
        /// <summary>
        /// Status starts as the 등록됨 name, the same as in Tuning.
        /// </summary>
        public string Status { get; set; } = Util.TuningStatus.등록됨.ToString();
        public string Reviewer { get; set; }
        public string Description { get; set; }
        public string ReviewDate { get; set; }
        public string Team { get; set; }
        public string Responsible { get; set; }
        public string PlannedStartDate { get; set; }
        public string PlannedEndDate { get; set; }
        public string UpdateDate { get; set; }
        public string CloseDate { get; set; }
        public string DetailType { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
        public string Defect_Analysis { get; set; }
        public string Test_Id { get; set; }
        public string Jira_Key { get; set; }
    }
}
