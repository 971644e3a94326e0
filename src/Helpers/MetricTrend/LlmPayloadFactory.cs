/*
 * Builds the LLM prompt payload from per-project metric summaries and serializes it as JSON text.
 * ToLlmPayload walks each project, then each metric's SummaryResult, copying the overview
 * statistics and any per-server statistics into LlmProjectNode and LlmMetricNode objects under one
 * LlmRootPayload. ToJsonString then turns that tree into indented JSON. The two methods share no
 * state, so the payload can be adjusted between the calls.
 */
using Backend.Models.MetricTrendDTO;
using System.Text.Json;

namespace Backend.Helpers.MetricTrend
{
    public static class LlmPayloadFactory
    {
        // Project list to LlmRootPayload
        public static LlmRootPayload ToLlmPayload(IEnumerable<ProjectMetricSummary> projects)
        {
            // Projects are appended in the order the input sequence yields them, so the JSON lists
            // them in that order.
            var root = new LlmRootPayload();

            foreach (var project in projects)
            {
                var projectNode = new LlmProjectNode
                {
                    ProjectName = project.ProjectName
                };

                // project.Metrics: Dictionary<string, SummaryResult>
                foreach (var metricKvp in project.Metrics)
                {
                    string metricName = metricKvp.Key;
                    SummaryResult summary = metricKvp.Value;

                    // Anomaly timestamps are taken only from the overview and placed on the metric
                    // node; the per-server entries built below carry no anomaly list.
                    MetricStats overview = summary.Overview; // MetricStats

                    var metricNode = new LlmMetricNode
                    {
                        Overview = new LlmMetricOverview
                        {
                            Mean = overview.Mean,
                            Max = overview.Max,
                            Min = overview.Min,
                            MissingRate = overview.MissingRate,
                            WeeklyAverages = overview.WeeklyAverages,
                            SampledSeries = overview.SampledSeries
                        },
                        AnomalyTimestamps = overview.AnomalyTimestamps
                    };

                    // serverMetrics: Dictionary<string, MetricStats>
                    if (summary.ServerMetrics is { Count: > 0 })
                    {
                        // The dictionary is created only when the summary has at least one server
                        // entry, so a null or empty ServerMetrics leaves that property at the
                        // node's initial value. Keys compare case-insensitively, so server names
                        // that differ only by case end up in one entry and the later one wins.
                        metricNode.ServerMetrics = new Dictionary<string, LlmMetricOverview>(StringComparer.OrdinalIgnoreCase);

                        foreach (var srvKvp in summary.ServerMetrics)
                        {
                            string serverName = srvKvp.Key;
                            MetricStats s = srvKvp.Value;

                            metricNode.ServerMetrics[serverName] = new LlmMetricOverview
                            {
                                Mean = s.Mean,
                                Max = s.Max,
                                Min = s.Min,
                                MissingRate = s.MissingRate,
                                WeeklyAverages = s.WeeklyAverages,
                                SampledSeries = s.SampledSeries
                            };
                        }
                    }

                    // Assignment by key replaces any node already stored under the same metric
                    // name instead of throwing.
                    projectNode.Metrics[metricName] = metricNode;
                }

                root.Projects.Add(projectNode);
            }

            return root;
        }

        // LLM Prompt JsonString
        public static string ToJsonString(LlmRootPayload payload)
        {
            // get prompt format json from LlmRootPayload
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = null,
                WriteIndented = true
            };
            // A null naming policy writes property names exactly as they are declared in the
            // payload types. Indentation makes the prompt text readable, and new options are built
            // on every call.
            return JsonSerializer.Serialize(payload, jsonOptions);
        }
    }
}
