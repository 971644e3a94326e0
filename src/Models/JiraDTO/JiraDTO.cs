/*
 * Shapes for a field-definition listing from the issue tracker: FieldDetail nests a Scope, which
 * nests a FieldProject that holds only an id.
 */
using System.Collections.Generic;

namespace Backend.Models.JiraDTO
{
    /// <summary>
    /// Timetracking declares no properties, so an instance carries no data.
    /// </summary>
    public class Timetracking
    {
        public Timetracking()
        {
        }
    }
    public class FieldProject
    {
        public string id { get; set; }
        public FieldProject()
        {
        }
    }
    public class Scope
    {
        public string type { get; set; }
        public FieldProject project { get; set; }
        public Scope()
        {
        }
    }
    /// <summary>
    /// One field definition as listed by the issue tracker's field API; lower-case names match
    /// its JSON keys.
    /// </summary>
    public class FieldDetail
    {
        public string id { get; set; }
        public string key { get; set; }
        public string name { get; set; }
        public bool custom { get; set; }
        public bool orderable { get; set; }
        public bool navigable { get; set; }
        public bool searchable { get; set; }
        /// <summary>
        /// clauseNames has no initializer, so it stays null when it is not set.
        /// </summary>
        public List<string> clauseNames { get; set; }
        public Scope scope { get; set; }
        public FieldDetail()
        {
        }
    }
}
