namespace Backend.Models.JiraDTO
{
    /// <summary>
    /// Empty body that serializes to an empty JSON object, so the issue tracker receives the field
    /// without any values in it.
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
    /// <summary>
    /// The type string is passed through unchecked, and project stays null unless the caller sets
    /// it.
    /// </summary>
    public class Scope
    {
        public string type { get; set; }
        public FieldProject project { get; set; }
        public Scope()
        {
        }
    }
}
