/*
 * Connection and inventory record for one host: login credentials, database login and collected
 * system details, all held as strings.
 */
namespace Backend.Models.SystemDTO;

public class Host
{
    public string? Type { get; set; }

    /// <summary>
    /// HostName, IpAddr, Port, UserName, Password and Active are non-nullable but have no
    /// initializer, so a new Host holds null in them until assigned.
    /// </summary>
    public string HostName { get; set; }

    public string IpAddr { get; set; }

    public string? Alias { get; set; }

    public string Port { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string? DbUserName { get; set; }

    public string? DbPassword { get; set; }

    public string? DbName { get; set; }

    public string? KeyFile { get; set; }

    public string? OSVersion { get; set; }

    public string? CpuNum { get; set; }

    public string? MemorySize { get; set; }

    public string? DiskInfo { get; set; }

    public string? NetworkInfo { get; set; }

    public string? ServicePort { get; set; }

    public string? ServiceList { get; set; }

    public string? SysCtlInfo { get; set; }

    public string Active { get; set; }
}
