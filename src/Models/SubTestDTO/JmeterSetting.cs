/*
 * Load settings for one test case: virtual users, TPS, pacing, ramp-up, step count, duration
 * timings and the on-sample-error choice. TestType defaults to the "단위부하" literal, and all values
 * are strings.
 */
namespace Backend.Models.SubTestDTO
{
    public class JmeterSetting
    {
        public string TestId { get; set; }
        public string TestCase { get; set; }
        public string Vuser { get; set; }
        public string Tps { get; set; }
        public string PacingTime { get; set; }
        public string OnSampleError { get; set; }
        public string RampUp { get; set; }
        public string StepCount { get; set; }
        public string Duration { get; set; }
        public string DurationDelayTime { get; set; }
        public string DurationMeasureTime { get; set; }
        public string TestType { get; set; } = "단위부하";
        public string FullName { get; set; }
    }
}
