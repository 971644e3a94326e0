/*
 * Four ordered priority levels; default numeric values run from Low as 0 to Critical as 3.
 */
namespace Backend.Models.ExceptionAnalyzerDTO
{
    public enum Priority
    {
        Low,
        Medium,
        High,
        Critical
    }
}
