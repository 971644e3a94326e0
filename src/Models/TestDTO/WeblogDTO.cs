/*
 * Web-log records: individual requests, hourly counts, and per-test-case summary rows with peak
 * day and hour. Every value is held as a nullable string.
 */
namespace Backend.Models.TestDTO;

public class Weblog
{
    public string? IpAddr { get; set; }

    public string? Application { get; set; }

    public string? CreatedDate { get; set; }

    public string? SendByte { get; set; }

    public string? ResponseTime { get; set; }

    public string? ResponseCode { get; set; }
}

public class HourStatistics
{
    public string? Hour { get; set; }

    public string? Count { get; set; }
}

public class WeblogSummary
{
    public string? No { get; set; }

    public string? PeakDay { get; set; }

    public string? PeakHour { get; set; }

    public string? TestCase { get; set; }

    public string? Count { get; set; }

    public string? Rate { get; set; }

    /// <summary>
    /// Rate and AccmulatedRate are strings, so ordering or summing them requires parsing first; as
    /// text, "9.5" sorts after "10.2".
    /// </summary>
    public string? AccmulatedRate { get; set; }

    public string? AvgTime { get; set; }

    public string? MaxTime { get; set; }
}
