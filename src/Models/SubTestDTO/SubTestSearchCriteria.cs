/*
 * Sub-test search filters with OrderBy defaulting to "TEST_ID". The other filters stay null unless
 * set.
 */
namespace Backend.Models.SubTestDTO
{
    public class SubTestSearchCriteria
    {
        public string Type { get; set; }
        public string TestCase { get; set; }
        public string OrderBy { get; set; } = "TEST_ID";
        public string Status { get; set; }
    }
}
