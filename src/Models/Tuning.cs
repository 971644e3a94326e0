/*
 * Holds one tuning item: its classification, status and review, the responsible team, planned and
 * actual dates, analysis text, and links to a test, a scenario test and a Jira issue. The long
 * constructor sets every property except Severity and Defect_Analysis, which stay null. A new item
 * starts with TunType, UpdateType and CloseType "N", Cycle "1", Test_Id "0", and Status as the 등록됨
 * name from Util.TuningStatus.
 */
using Backend.Helpers;

namespace Backend.Models
{
    public class Tuning
    {
        /// <summary>
        /// All arguments are strings and map by name, so scenario_Test_Id fills Scenario_Test_Id
        /// and jiraKey fills JiraKey. A swapped pair of arguments would still compile.
        /// </summary>
        public Tuning(string id, string tunType, string defectType, string testType, string cycle, string status, string reviewer, string reviewDate, string description, string team, string responsible, string plannedStartDate, string plannedEndDate, string updateType, string updateDate, string closeType, string closeDate, string detailType, string comment, string history, string test_Id, string scenario_Test_Id,string jiraKey )
        {
            this.Id = id;
            this.TunType = tunType;
            this.DefectType = defectType;
            this.TestType = testType;
            this.Cycle = cycle;
            this.Status = status;
            this.Reviewer = reviewer;
            this.ReviewDate = reviewDate;
            this.Description = description;
            this.Team = team;
            this.Responsible = responsible;
            this.PlannedStartDate = plannedStartDate;
            this.PlannedEndDate = plannedEndDate;
            this.UpdateType = updateType;
            this.UpdateDate = updateDate;
            this.CloseType = closeType;
            this.CloseDate = closeDate;
            this.DetailType = detailType;
            this.Comment = comment;
            this.History = history;
            this.Test_Id = test_Id;
            this.Scenario_Test_Id = scenario_Test_Id;
            this.JiraKey = jiraKey;
        }
        /// <summary>
        /// Keeps all initializers; Scenario_Test_Id and JiraKey stay null.
        /// </summary>
        public Tuning() { }
        public string Id { get; set; } = "0";
        public string TunType { get; set; } = "N";
        public string DefectType { get; set; }
        public string Severity { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; } = "1";
        public string UpdateType { get; set; } = "N";
        public string CloseType { get; set; } = "N";
        /// <summary>
        /// Enum ToString gives the member name, so this is the text 등록됨, the same default Defect
        /// uses.
        /// </summary>
        public string Status { get; set; } = Util.TuningStatus.등록됨.ToString();
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Description { get; set; }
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
        /// <summary>
        /// Test_Id starts at "0" while Scenario_Test_Id has no default, so an unlinked item shows
        /// "0" for one and null for the other.
        /// </summary>
        public string Test_Id { get; set; } = "0";
        public string Scenario_Test_Id { get; set; }
        public string JiraKey { get; set; }
    }
}
