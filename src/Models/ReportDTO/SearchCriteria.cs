/*
 * Holds report query filters. Cycle and Period fall back to string literals and Planned to false
 * when a request leaves them out.
 */
namespace Backend.Models.ReportDTO
{
    public class SearchCriteria
    {
        public string Format { get; set; }
        public string ReportName { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; } = "1";
        public bool Planned { get; set; } = false;
        public string ExecDate { get; set; }
        public string Period { get; set; } = "1주";
        public string SvcId { get; set; }
    }
}
