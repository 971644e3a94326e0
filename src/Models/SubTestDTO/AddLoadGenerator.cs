/*
 * Registration data for a load generator host: name, IP address, OS, CPU count, memory size,
 * location and status.
 */
namespace Backend.Models.SubTestDTO
{
    public class AddLoadGenerator
    {
        public string HostName { get; set; }
        public string IpAddr { get; set; }
        public string OS { get; set; }
        public string CpuNum { get; set; }
        public string MemorySize { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
    }
}
