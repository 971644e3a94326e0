/*
 * Carries one defect record as strings, with defaults that a new instance starts from. The long
 * constructor copies its arguments into properties but leaves Id and Severity at their initializer
 * values, while the parameterless one keeps every default. Status starts as the text of
 * Util.TuningStatus.등록됨, so callers compare it with that enum name as a string.
 */
using Backend.Helpers;

namespace Backend.Models
{
    public class Defect
    {
        /// <summary>
        /// Arguments map by name, not by their position in the property list: history goes to
        /// History and defectHistory to Defect_History. Id is never set here, so it stays "0".
        /// </summary>
        public Defect(string tunType, string defectType, string testType, string reviewer, string reviewDate, string description, string submitType, string submitDate, string tuner, string updateType, string updateDate, string responsible, string closeType, string closeDate, string status, string detailType, string comment, string history, string defectHistory, string testId, string jiraKey)
        {
            this.TunType = tunType;
            this.DefectType = defectType;
            this.TestType = testType;
            this.Reviewer = reviewer;
            this.ReviewDate = reviewDate;
            this.Description = description;
            this.SubmitType = submitType;
            this.SubmitDate = submitDate;
            this.Tuner = tuner;
            this.UpdateType = updateType;
            this.UpdateDate = updateDate;
            this.Responsible = responsible;
            this.CloseType = closeType;
            this.CloseDate = closeDate;
            this.Status = status;
            this.DetailType = detailType;
            this.Comment = comment;
            this.Test_Id = testId;
            this.History = history;
            this.Defect_History = defectHistory;
            this.Test_Id = testId;
            this.JiraKey = jiraKey;

        }

        public Defect() { }

        public string Id { get; set; } = "0";
        public string DefectType { get; set; }
        public string TestType { get; set; }
        public string Reviewer { get; set; }
        public string ReviewDate { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// TunType, SubmitType, UpdateType and CloseType all start as "N". The last three sit
        /// beside SubmitDate, UpdateDate and CloseDate, which start null.
        /// </summary>
        public string TunType { get; set; } = "N";
        public string Severity { get; set; } = "중";
        public string SubmitType { get; set; } = "N";
        public string SubmitDate { get; set; }
        public string Tuner { get; set; }
        public string UpdateType { get; set; } = "N";
        public string UpdateDate { get; set; }
        public string Responsible { get; set; }
        public string CloseType { get; set; } = "N";
        public string CloseDate { get; set; }
        /// <summary>
        /// Enum ToString yields the member name, so the stored default text is exactly 등록됨.
        /// </summary>
        public string Status { get; set; } = Util.TuningStatus.등록됨.ToString();
        public string DetailType { get; set; }
        public string Comment { get; set; }
        public string History { get; set; }
        public string Defect_History { get; set; }
        public string Test_Id { get; set; }
        public string JiraKey { get; set; }
    }
}
