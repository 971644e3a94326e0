/*
 * One row of a service test listing. Status starts as the TestStatus.mi수행 member name, and Id,
 * Cnt, AvgTime and Service_Id start as "0", so rows lacking these values hold defaults instead of
 * null.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ServiceTestDTO
{
    public class ServiceTestList
    {
        public string Id { get; set; } = "0";
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        public string SvcId { get; set; }
        public string SvcName { get; set; }
        public string Priority { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Status { get; set; } = TestStatus.미수행.ToString();
        public string Automation { get; set; }
        public string Cnt { get; set; } = "0";
        public string ExecDate { get; set; }
        public string AvgTime { get; set; } = "0";
        public string Service_Id { get; set; } = "0";
    }
}
