/*
 * Smtp, Slack and Line notification settings. The enabled flags are strings, not booleans, and
 * string and String name the same type, so the mixed spelling changes nothing.
 */
namespace Backend.Models.SystemDTO
{
    public class NotificationSetting
    {
        public string  SmtpServer { get; set; }
        public string  SmtpPort { get; set; }
        public string  SmtpUserName { get; set; }
        public string  SmtpPassword { get; set; }
        public string  SmtpEnabled { get; set; }
        public String  SlackEnabled { get; set; }
        public String  SlackUrl { get; set; }
        public String  SlackChannel { get; set; }
        public String  LineEnabled { get; set; }
        public String  LineToken { get; set; }
    }
}
