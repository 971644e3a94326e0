/*
 * One load profile row: number, test case, user count, TPS and pacing time.
 */
namespace Backend.Models.SubTestDTO
{
    public class LoadProfile
    {
        public string No { get; set; }
        public string TestCase { get; set; }
        public string User { get; set; }
        public string Tps { get; set; }
        public string PacingTime { get; set; }
    }
}
