/*
 * Status view of a load generator host, with the project and tester using it and its start and end
 * times. CpuUsage and MemoryUsage default to "0" when not supplied.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.SubTestDTO
{
    public class LoadGenerator
    {
        public string HostName { get; set; }
        public string IpAddr { get; set; }
        public string OS { get; set; }
        public string CpuNum { get; set; }
        public string MemorySize { get; set; }
        public string ProjectName { get; set; }
        public string Tester { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
        public string CpuUsage { get; set; } = "0";
        public string MemoryUsage { get; set; } = "0";
    }
}
