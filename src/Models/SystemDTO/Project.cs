/*
 * Describes one project. ProjectCode is an int and ApiToken a non-nullable string; all other
 * fields, CreateTime included, are nullable strings.
 */
namespace Backend.Models.SystemDTO;

public class Project
{
    public int ProjectCode { get; set; }
    public string? ProjectName { get; set; }
    public string? CreateTime { get; set; }
    public string? Status { get; set; }
    public string? ProductType { get; set; }
    public string? Platform { get; set; }
    public string ApiToken { get; set; }
}
