namespace Backend.Helpers.MetricTrend
{
    /// <summary>
    /// Reads project and metric names from a metric CSV file name of the form
    /// "project-METRIC.csv", e.g. OOO-ProjectA-Cpu.csv gives (OOO-ProjectA, Cpu). The metrics
    /// NETWORK-IN and NETWORK-OUT keep their hyphen.
    /// </summary>
    public static class MetricFileNameParser
    {
        private static readonly string[] HyphenatedMetrics = { "NETWORK-IN", "NETWORK-OUT" };

        public static (string projectName, string metricName) Parse(string csvFilePath)
        {
            string name = Path.GetFileNameWithoutExtension(csvFilePath);

            foreach (string metric in HyphenatedMetrics)
            {
                if (name.Length > metric.Length && name.EndsWith("-" + metric, StringComparison.OrdinalIgnoreCase))
                {
                    return (name.Substring(0, name.Length - metric.Length - 1), name.Substring(name.Length - metric.Length));
                }
            }

            int index = name.LastIndexOf('-');
            if (index < 0)
            {
                return (string.Empty, name);
            }
            return (name.Substring(0, index), name.Substring(index + 1));
        }
    }
}
