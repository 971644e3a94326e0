/*
 * Pairs a test case with its Cnt, both held as nullable strings.
 */
namespace Backend.Models.TestDTO;

public class ApplicationRatio
{
    public string? TestCase { get;set; }

    public string? Cnt { get;set; }
}
