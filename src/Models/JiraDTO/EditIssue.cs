using System.Collections.Generic;

namespace Backend.Models.JiraDTO
{
    /// <summary>
    /// An issue as read back from the issue tracker. Custom field ids are renamed to the
    /// placeholder keys (defectno, defecttype, testyype, cycle, reviewer, reviewdate) before
    /// binding, so lower-case names match the JSON keys.
    /// </summary>
    public class EditIssue
    {
        public string id { get; set; }
        public string key { get; set; }
        public string self { get; set; }
        public EditFields fields { get; set; }
    }

    public class EditFields
    {
        public string summary { get; set; }
        public string description { get; set; }
        public IssueType issuetype { get; set; }
        public AddPriority priority { get; set; }
        public List<object> labels { get; set; }
        public object duedate { get; set; }
        public string defectno { get; set; }
        public string defecttype { get; set; }
        public string testyype { get; set; }
        public string cycle { get; set; }
        public string reviewer { get; set; }
        public string reviewdate { get; set; }
        public Progress progress { get; set; }
        public Aggregateprogress aggregateprogress { get; set; }
        public Issuerestriction issuerestriction { get; set; }
        public Timetracking timetracking { get; set; }
    }
}
