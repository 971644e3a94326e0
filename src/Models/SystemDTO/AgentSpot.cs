/*
 * Carries one Pcode's agent snapshot. Pcode is the only int; every other field, such as agent
 * counts, Tps, Cpu, the thread pool and Dbconn counts and the Act counts, is a nullable string
 * rather than a number.
 */
namespace Backend.Models.SystemDTO;

public class AgentSpot
{
    public int Pcode { get; set; }
    public string? Act_agent { get; set; }
    public string? Inact_agent { get; set; }
    public string? Host { get; set; }
    public string? Cpucore { get; set; }
    public string? Txcount { get; set; }
    public string? Tps { get; set; }
    public string? User { get; set; }
    public string? Actx { get; set; }
    public string? Rtime { get; set; }
    public string? Cpu { get; set; }
    public string? Threadpool_Active { get; set; }
    public string? Threadpool_Queue { get; set; }
    public string? Dbconn_Total { get; set; }
    public string? Dbconn_Act { get; set; }
    public string? Dbconn_Idle { get; set; }
    public string? Act_Method { get; set; }
    public string? Act_Sql { get; set; }
    public string? Act_Httpc { get; set; }
    public string? Act_Dbc { get; set; }
    public string? Act_Socket { get; set; }
    public string? Apdex { get; set; }
}
