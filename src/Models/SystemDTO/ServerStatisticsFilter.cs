/*
 * Defines per-server time-series statistics for a Pcode and a ServerFilter pairing a Pcode with
 * filter text. Each ServerStatistic holds TimeDatum points with usage, traffic, CPU and memory
 * values.
 */
namespace Backend.Models.SystemDTO;

public class ServerStatistics
{
    public int Pcode { get; set; }

    public List<ServerStatistic> servers { get; set; } = new List<ServerStatistic>();
}

public class ServerFilter
{
    /// <summary>
    /// Pcode is a string here, while ServerStatistics and the other DTOs use int.
    /// </summary>
    public string Pcode { get; set; }

    public string Filter { get; set; }
}

public class ServerStatistic
{
    public string oname { get; set; }

    public int oid { get; set; }

    public List<TimeDatum> timeData { get; set; } = new List<TimeDatum>();
}

public class TimeDatum
{
    public double usedPercent { get; set; }

    public double trafficIn { get; set; }

    public double trafficOut { get; set; }

    public double cpu_max { get; set; }

    public long time { get; set; }

    public int counter { get; set; }

    public double memory_pused { get; set; }

    public double cpu_avg { get; set; }
}
