/*
 * Shapes the request body for creating a new issue, plus a few fragments of issue responses.
 * Creating an AddIssue builds AddFields, which in turn creates the project, issue type, priority
 * and label list. Callers can therefore set nested values such as fields.project.key at once,
 * without null checks. The property names are lowercase, so a serializer that keeps names as
 * written emits them as the JSON keys.
 */
using System.Collections.Generic;

namespace Backend.Models.JiraDTO
{
    public class AddIssue
    {
        public AddFields fields { get; set; }
        
        public AddIssue()
        {
            fields = new AddFields();
        }
    }

    public class AddFields
    {
        public AddProject project { get; set; }
        public string summary { get; set; }
        public string description { get; set; }
        public IssueType issuetype { get; set; }
        public AddPriority priority { get; set; }
        public List<object> labels { get; set; }
        public string defectno { get; set; }
        public string defecttype { get; set; }
        public string testyype { get; set; }
        public string reviewer { get; set; }
        public string reviewdate { get; set; }
        /// <summary>
        /// Typed as object so it can carry a string, a date or null; if nothing sets it, it stays
        /// null.
        /// </summary>
        public object duedate { get; set; }
        
        public AddFields()
        {
            project = new AddProject();
            issuetype = new IssueType();
            priority = new AddPriority();
            labels = new List<object>();
        }
    }

    public class AddProject
    {
        public string key { get; set; }
    }

    public class IssueType
    {
        public string name { get; set; }
    }

    public class AddPriority
    {
        public string id { get; set; }
    }


    public class Aggregateprogress
    {
        public int progress { get; set; }
        public int total { get; set; }
    }

    public class Issuerestriction
    {
        public Issuerestrictions issuerestrictions { get; set; }
        public bool shouldDisplay { get; set; }
    }

    /// <summary>
    /// Has no members, so any properties inside this JSON object are dropped when it is
    /// deserialized into this class.
    /// </summary>
    public class Issuerestrictions
    {
    }

    public class NonEditableReason
    {
        public string reason { get; set; }
        public string message { get; set; }
    }

    public class Progress
    {
        public int progress { get; set; }
        public int total { get; set; }
    }
}
