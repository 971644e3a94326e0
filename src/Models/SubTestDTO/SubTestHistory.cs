/*
 * One result row for a sub-test label from a given file and execution date: counts, average, min
 * and max, TPS and user count, all as strings.
 */
namespace Backend.Models.SubTestDTO
{
    public class SubTestHistory
    {
        public string ExecDate { get; set; }
        public string FileName { get; set; }
        public string Label { get; set; }
        public string Executed { get; set; }
        public string Passed { get; set; }
        public string Failed { get; set; }
        public string Average { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string Tps { get; set; }
        public string User { get; set; }
    }
}
