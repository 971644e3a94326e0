/*
 * A count of tests in one status on one execution date, all held as strings.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.ServiceTestDTO
{
    public class ServiceTestTrend
    {
        public string ExecDate { get; set; }
        public string Status { get; set; }
        public string Count { get; set; }
    }
}
