/*
 * Records one service test execution for a SvcId and cycle, with status, result and comment as
 * strings.
 */
namespace Backend.Models.ServiceTestDTO
{
    public class AddServiceTest
    {
        public string SvcId { get; set; }
        public string Cycle { get; set; }
        public string ExecDate { get; set; }
        public string Status { get; set; }
        public string TestResult { get; set; }
        public string Comment { get; set; }
    }
}
