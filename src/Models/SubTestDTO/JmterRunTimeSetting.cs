/*
 * Run-time load shape: ramp-up (RamUp), step count and duration, plus three total user counts, all
 * as strings.
 */
namespace Backend.Models.SubTestDTO
{
    public class JmterRunTimeSetting
    {
        public string RamUp { get; set; }
        public string StepCount { get; set; }
        public string Duration { get; set; }
        public string SstTotalUser { get; set; }
        public string CtTotalUser { get; set; }
        public string StTotalUser { get; set; }
    }
}
