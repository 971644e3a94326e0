namespace Backend.Models
{
    /// <summary>
    /// A notice of SYSMON.APIRUN_NOTICE. CreatedDate is the date part (yyyy-MM-dd) when listed.
    /// </summary>
    public class Notice
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string CreatedDate { get; set; }
    }
}
