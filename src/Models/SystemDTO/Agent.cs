/*
 * Holds one agent's host IP, its Oname and whether it is active.
 */
namespace Backend.Models.SystemDTO;

public class Agent
{
    public string Host_ip { get; set; }

    public string Oname { get; set; }

    public bool Active { get; set; }
}
