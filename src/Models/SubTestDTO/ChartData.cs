/*
 * One chart point: a string key paired with a double value.
 */
namespace Backend.Models.SubTestDTO
{
    public class ChartData
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }
}
