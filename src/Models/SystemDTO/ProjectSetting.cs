/*
 * Project-level type settings: the overall type and test type, plus definition and detail types
 * for the Ft and Pt categories.
 */
namespace Backend.Models.SystemDTO
{
    public class ProjectSetting
    {
        public string Type { get; set; }
        public string TestType { get; set; }
        public string FtDefType { get; set; }
        public string PtDefType { get; set; }
        public string FtDetailType { get; set; }
        public string PtDetailType { get; set; }
    }
}
