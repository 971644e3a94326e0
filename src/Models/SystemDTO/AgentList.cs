/*
 * Wraps a list of Agent records in the Data property.
 */
namespace Backend.Models.SystemDTO;

public class AgentList
{
    public List<Agent> Data { get; set; }
}
