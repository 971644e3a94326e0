/*
 * Describes a scheduled test run: the favorite and service to test, test type, cycle, planned flag
 * and environment, mail recipients, and timing. Timing is given as a schedule string, interval,
 * repeat value and cron expression, all as strings.
 */
namespace Backend.Models.ServiceTestDTO
{
    public class TestSchedule
    {
        public string FavoriteId { get; set; }
        public string FavoriteName { get; set; }
        public string ServiceId { get; set; }
        public string SvcId { get; set; }
        public string TestType { get; set; }
        public string Cycle { get; set; }
        public string Planned { get; set; }
        public string TestEnv { get; set; }
        public string MailTo { get; set; }
        public string ScheduleStr { get; set; }
        public string Interval { get; set; }
        public string Repeated { get; set; }
        public string CronExpression { get; set; }
    }
}
