/*
 * Data holders for usage measurements. HostUsage is the composite per-host snapshot: it embeds a
 * web summary, a database summary and an active-session detail, and optionally carries disk,
 * process and free-space lists. The other classes are flat rows for host, database, web,
 * monitoring, worker-node, pod, deployment and container figures. Host, database and web metrics
 * use int and double, while most node, pod and container figures are kept as strings.
 */
namespace Backend.Models.SystemDTO;

public class HostUsage
{
    public string? ProjectName { get; set; }

    public string? ExecDate { get; set; }
    
    public string? Type { get; set; }

    public string? HostName { get; set; }

    public string? IpAddr { get; set; }

    public string? Alias { get; set; }

    /// <summary>
    /// User, System, Wait and Total are ints, so fractional CPU figures cannot be stored here. They
    /// start at zero, as do the double load, memory and network figures below.
    /// </summary>
    public int User { get; set; } = 0;

    public int System { get; set; } = 0;

    public int Wait { get; set; } = 0;

    public int Total { get; set; } = 0;

    public double OneMin { get; set; } = 0;

    public double FiveMin { get; set; } = 0;

    public double FiteenMin { get; set; } = 0;

    public double MemoryUsage { get; set; } = 0;

    /// <summary>
    /// Rx and Tx default to zero, so an unset reading cannot be told apart from a measured zero.
    /// </summary>
    public double Rx { get; set; } = 0;

    public double Tx { get; set; } = 0;

    /// <summary>
    /// DiskUtilizationList, hostProcessDetailList and DiskFreeList start null, not empty, so
    /// readers must check for null before iterating.
    /// </summary>
    public List<HostDiskUtilization>? DiskUtilizationList { get; set; }

    /// <summary>
    /// WebUsageSummary, DbUsageSummary and ActiveSessionDetail are created with each HostUsage, so
    /// they are non-null unless a caller assigns null. A host without web or database figures still
    /// carries an empty summary whose numbers are zero.
    /// </summary>
    public WebUsageSummary WebUsageSummary { get; set; } = new WebUsageSummary();

    public List<HostProcessDetail>? hostProcessDetailList { get; set; }

    public DbUsageSummary DbUsageSummary { get; set; } = new DbUsageSummary();

    public ActiveSessionDetail ActiveSessionDetail { get; set; } = new ActiveSessionDetail();

    public List<HostDiskFree>? DiskFreeList { get; set; }

    public string? ServiceListStatus { get; set; }
}

public class ActiveSessionDetail
{
    public string? Comment { get; set; }

    public string? ActiveSession { get; set; }

    public string? ActiveSessionHistory { get; set; }
}

/// <summary>
/// Flattened per-host row. It keeps numeric CPU, load and memory values next to the string forms
/// CpuUsageTotal and MemoryUsageTotal. This class does not keep the string and numeric forms in
/// step, so updating one leaves the other unchanged.
/// </summary>
public class HostUsageSummary
{
    public string? ProjectName { get; set; }

    public string? Type { get; set; }

    public string? HostName { get; set; }

    public string? IpAddr { get; set; }

    public string? Alias { get; set; }

    public string? ExecDate { get; set; }

    public string? CpuUsageTotal { get; set; }

    public int Total { get; set; } = 0;

    public int User { get; set; } = 0;

    public int System { get; set; } = 0;

    public int Wait { get; set; } = 0;

    public double OneMin { get; set; } = 0;

    public double FiveMin { get; set; } = 0;

    public double FiteenMin { get; set; } = 0;

    public string? MemoryUsageTotal { get; set; }

    public double MemoryUsage { get; set; } = 0;

    public string? DiskUsage { get; set; }

    public string? NetWorkUsage { get; set; }

    public string? ServicePortStatus { get; set; }

    public string? Status { get; set; }
}

/// <summary>
/// Numeric members have no initializer and so start at zero by language default, while identity and
/// status fields start null.
/// </summary>
public class DbUsageSummary
{
    public string? ProjectName { get; set; }

    public string? ExecDate { get; set; }

    public string? Type { get; set; }

    public string? HostName { get; set; }

    public string? IpAddr { get; set; }

    public string? Alias { get; set; }

    public double CpuUsage { get; set; }

    public double MemoryUsage { get; set; }

    public double QueryPerSecond { get; set; }

    public int ActiveConnection { get; set; }

    /// <summary>
    /// ActiveConnection and MaxConnection are both int, so a ratio built from them needs a
    /// floating-point conversion and a zero check on MaxConnection. For example, 30 and 120 divided
    /// as ints give 0, not 0.25.
    /// </summary>
    public int MaxConnection { get; set; }

    public double CacheHitRatio { get; set; }

    public double IndexHitRatio { get; set; }

    public double libraryHitRatio { get; set; }

    public int LockHolderCount { get; set; }

    public double SessionLogicalRead { get; set; }

    public double Iops { get; set; }

    public double BytesPerSecond { get; set; }

    public string? Status { get; set; }

    public string? ServiceList { get; set; }
}

/// <summary>
/// TotalWorker, BusyWorker and IdleWorker are separate ints, and nothing here enforces that busy
/// plus idle equals total.
/// </summary>
public class WebUsageSummary
{
    public string? ProjectName { get; set; }

    public string? ExecDate { get; set; }

    public string? Type { get; set; }

    public string? HostName { get; set; }

    public string? IpAddr { get; set; }

    public string? Alias { get; set; }

    public int ConnectionTotal { get; set; }

    public double RequestPerSecond { get; set; }

    public int TotalWorker { get; set; }

    public int BusyWorker { get; set; }

    public int IdleWorker { get; set; }

    public double BytePerSecond { get; set; }

    public string? Status { get; set; }

    public string? ServiceList { get; set; }

    /// <summary>
    /// ActiveList through WaitingList are int counters despite the List suffix; none of them is a
    /// collection.
    /// </summary>
    public int ActiveList { get; set; }

    public int AcceptList { get; set; }

    public int HandledList { get; set; }

    public int RequestList { get; set; }

    public int ReadingList { get; set; }

    public int WritingList { get; set; }

    public int WaitingList { get; set; }
}

/// <summary>
/// Uses a DateTime Timestamp instead of the string ExecDate used by the other rows. The history
/// list starts empty but is declared nullable, so it can still be set to null.
/// </summary>
public class WhatApServerUsageSummary
{
    public string? ProjectCode { get; set; }

    public string? Name { get; set; }

    public string? Timezone { get; set; }

    public string? RegionName { get; set; }

    public int Count { get; set; }

    public double AvgCpuUsage { get; set; }

    public double MaxCpuUsage { get; set; }

    public double MaxMemoryUsage { get; set; }

    /// <summary>
    /// Traffic, used-percent and CpuDiff values are strings, while the CPU and memory figures above
    /// are doubles.
    /// </summary>
    public string? MaxTrafficInUsage { get; set; }

    public string? MaxTrafficOutUsage { get; set; }

    public string? MaxUsedPercentUsage { get; set; }

    public string? CpuDiff { get; set; }

    public DateTime Timestamp { get; set; }

    public List<ServerStatistics>? ServerCpuUsageListHistoryList { get; set; } = new List<ServerStatistics>();
}

/// <summary>
/// Carries both a string ExecDate and a DateTime Timestamp. The two are independent, and neither is
/// derived from the other.
/// </summary>
public class WhatApApmUsageSummary
{
    public string? ExecDate { get; set; }

    public string? ApiToken { get; set; }

    public string? ProjectCode { get; set; }

    public string? ProjectName { get; set; }

    public string? ActiveAgent { get; set; }

    public string? Host { get; set; }

    public double CpuUsage { get; set; }

    public int ActiveUser { get; set; }

    public double Tps { get; set; }

    public double Rt { get; set; }

    public double ThreadPoolActive { get; set; }

    public double ThreadPoolQueue { get; set; }

    public double DbConnTotal { get; set; }

    public double DbConnActive { get; set; }

    public double DbConnIdle { get; set; }

    public double ExceptionCount { get; set; }

    public DateTime Timestamp { get; set; }
}


/// <summary>
/// ExecDate is initialised with null!, so it holds null until assigned despite its non-nullable
/// type. DeviceName starts as an empty string rather than null.
/// </summary>
public class HostDiskUtilization
{
    public string ExecDate { get; set; } = null!;

    public string DeviceName { get; set; } = string.Empty;

    public double Read { get; set; } = 0;

    public double Write { get; set; } = 0;

    public double BusyRate { get; set; } = 0;
}

/// <summary>
/// Pid, CpuUsage and MemUsage are strings, so sorting them compares text: for example, "9" orders
/// after "10".
/// </summary>
public class HostProcessDetail
{
    public string? User { get; set; }

    public string? Pid { get; set; }

    public string? CpuUsage { get; set; }

    public string? MemUsage { get; set; }

    public string? Program { get; set; }
}

/// <summary>
/// Usage is text as collected, so a threshold check on it needs parsing first.
/// </summary>
public class HostDiskFree
{
    public string? FileSystem { get; set; }

    public string? Usage { get; set; }

    public string? Mounted { get; set; }

    public string? Comment { get; set; }
}

/// <summary>
/// One setting of a host, keyed by IpAddr and Type, with its current Value beside a Recommendation.
/// </summary>
public class HostSetting
{
    public string? IpAddr { get; set; }

    public string? Type { get; set; }

    public string? Parameter { get; set; }

    public string? Value { get; set; }

    public string? Recommendation { get; set; }
}

/// <summary>
/// WorkerNodeDetail repeats all four members of this class and adds Status and Roles. The two are
/// unrelated types, so neither can be assigned to the other.
/// </summary>
public class WorkerNodeSpec
{
    public string? Name { get; set; }

    public string? CpuCapacity { get; set; }

    public string? MemoryCapacity { get; set; }

    public string? OSVersion { get; set; }
}

public class WorkerNodeDetail
{
    public string? Name { get; set; }

    public string? Status { get; set; }

    public string? Roles { get; set; }

    public string? CpuCapacity { get; set; }

    public string? MemoryCapacity { get; set; }

    public string? OSVersion { get; set; }
}

public class WorkerNodeUsage
{
    public string? ExecDate { get; set; }

    public string? Name { get; set; }

    public string? CpuCore { get; set; }

    public string? CpuUsage { get; set; }

    public string? MemoryBytes { get; set; }

    public string? MemoryUsage { get; set; }
}

/// <summary>
/// CPU and memory requests and limits are strings as collected, with units left unparsed.
/// </summary>
public class PodDetail
{
    public string? NameSpace { get; set; }

    public string? Name { get; set; }

    public string? Image { get; set; }

    public string? Status { get; set; }

    public string? CpuRequest { get; set; }

    public string? CpuLimit { get; set; }

    public string? MemoryRequest { get; set; }

    public string? MemoryLimit { get; set; }

    public string? Node { get; set; }
}

public class DeploymentDetail
{
    public string? NameSpace { get; set; }

    public string? Name { get; set; }

    public string? Ready { get; set; }

    public string? UpToDate { get; set; }

    public string? Available { get; set; }

    public string? Age { get; set; }
}

/// <summary>
/// Limits and usage are both strings, so comparing usage to a limit requires parsing each first.
/// </summary>
public class PodUsage
{
    public string? ExecDate { get; set; }

    public string? NameSpace { get; set; }

    public string? Name { get; set; }

    public string? CpuLimit { get; set; }

    public string? CpuUsage { get; set; }

    public string? MemoryLimit { get; set; }

    public string? MemoryUsage { get; set; }

    public string? Node { get; set; }
}

/// <summary>
/// Holds MemoryUsageSize next to MemoryUsage and MemoryLimit, all as strings.
/// </summary>
public class ContainerUsage
{
    public string? ExecDate { get; set; }

    public string? HostName { get; set; }

    public string? ContainerId { get; set; }

    public string? Name { get; set; }

    public string? CpuLimit { get; set; }

    public string? CpuUsage { get; set; }

    public string? MemoryUsageSize { get; set; }

    public string? MemoryLimit { get; set; }

    public string? MemoryUsage { get; set; }
}
