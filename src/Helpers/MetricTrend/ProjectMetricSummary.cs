/*
 * Holds one project's name and its summaries keyed by metric name; lookups ignore case, so "Cpu"
 * and "cpu" address one entry.
 */
using Backend.Models.MetricTrendDTO;

namespace Backend.Helpers.MetricTrend
{
    public class ProjectMetricSummary
    {
        public string ProjectName { get; set; } = string.Empty;
        public Dictionary<string, SummaryResult> Metrics { get; set; } = new Dictionary<string, SummaryResult>(StringComparer.OrdinalIgnoreCase);
    }
}
