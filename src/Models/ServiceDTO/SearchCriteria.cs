/*
 * Service search filters, with OrderBy defaulting to "SERVICE_ID". This is a separate type from
 * ReportDTO.SearchCriteria despite the shared class name, so a file importing both namespaces must
 * qualify it.
 */
namespace Backend.Models.ServiceDTO
{
    public class SearchCriteria
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string SvcId { get; set; }
        public string OrderBy { get; set; } = "SERVICE_ID";
    }
}
