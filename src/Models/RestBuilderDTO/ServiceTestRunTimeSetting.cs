/*
 * Run-time options for a service test, all strings, defaulting to "N", "1" and "1".
 */
namespace Backend.Models.RestBuilderDTO
{
    public class ServiceTestRunTimeSetting
    {
        public string InitYN { get; set; } = "N";
        public string Iteration { get; set; } = "1";
        public string ThinkTime { get; set; } = "1";
    }
}
