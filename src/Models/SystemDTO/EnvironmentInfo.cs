/*
 * Three nullable URL strings, one each for Dev, Stg and Prd.
 */
namespace Backend.Models.SystemDTO;

public class EnvironmentInfo
{
    public string? DevUrl { get; set; }

    public string? StgUrl { get; set; }  

    public string? PrdUrl { get; set; }
}
