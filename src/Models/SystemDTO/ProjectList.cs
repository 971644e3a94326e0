/*
 * Holds Project records with an account email and a Total count.
 */
namespace Backend.Models.SystemDTO;

public class ProjectList
{
    public List<Project>? Data { get; set; }
    public string? AccountEmail { get; set; }
    public int Total { get; set; }
}
