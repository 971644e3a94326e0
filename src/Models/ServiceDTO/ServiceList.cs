/*
 * One row of a service listing: the same identity fields as AddService plus an Id. Every member is
 * a string with no default, so absent values stay null.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ServiceDTO
{
    public class ServiceList
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string SvcId { get; set; }
        public string SvcName { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Priority { get; set; }
        public string Automation { get; set; }
    }
}
