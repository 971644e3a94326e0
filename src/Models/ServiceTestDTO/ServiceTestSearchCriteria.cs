/*
 * Service test search filters. OrderBy defaults to "SERVICE_TEST_ID" and Automation to "Y", so a
 * request that omits Automation binds "Y" rather than null.
 */
namespace Backend.Models.ServiceTestDTO
{
    public class ServiceTestSearchCriteria
    {
        public string Type { get; set; }
        public string BizType { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string SvcId { get; set; }
        public string OrderBy { get; set; } = "SERVICE_TEST_ID";
        public string Status { get; set; }
        public string Rt { get; set; }
        public string JobId { get; set; }
        public string BuildNo { get; set; }
        public string Automation { get; set; } = "Y";
    }
}
