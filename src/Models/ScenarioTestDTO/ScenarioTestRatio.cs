/*
 * One status with its count, with the count kept as a string.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ScenarioTestDTO
{
    public class ScenarioTestRatio
    {
        public string Status { get; set; }
        public string Count { get; set; }
    }
}
