/*
 * A trimmed sub-test row with target users, TPS and pacing time plus Test_Id. No member has a
 * default.
 */
namespace Backend.Models.SubTestDTO
{
    public class SubTestListForMerge
    {
        public string Id { get; set; } 
        public string Type { get; set; }
        public string TestCase { get; set; }
        public string TargetUser { get; set; }
        public string TargetTps { get; set; }
        public string PacingTime { get; set; }
        public string Status { get; set; }
        public string Test_Id { get; set; }
    }
}
