/*
 * Settings records. JiraSetting holds server, port, project, credentials and an enabled flag as
 * text. NotificationSchedule describes a report mailing by test type, cycle, recipients, interval
 * and cron expression.
 */
namespace Backend.Models.SystemDTO;

public class JiraSetting
{
    public string JiraServer { get; set; }

    public int JiraPort { get; set; }

    public string JiraProject { get; set; }

    public string JiraIssueType { get; set; }

    public string JiraMapping { get; set; }

    public string JiraUserName { get; set; }

    public string JiraPassword { get; set; }

    public string JiraEnabled { get; set; }
}

public class NotificationSchedule
{
    /// <summary>
    /// ReportName defaults to a fixed Korean literal when the caller supplies none.
    /// </summary>
    public string ReportName { get; set; } = "종합상황판";

    public string? TestType { get; set; }

    public string? Cycle { get; set; }

    public string? Planned { get; set; }

    public string? MailTo { get; set; }

    public string? ScheduleStr { get; set; }

    public string? Interval { get; set; }

    public string? Repeated { get; set; }

    public string? CronExpression { get;set; }
}
