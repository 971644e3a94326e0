/*
 * Describes a metric trend analysis. It covers the request by project and date range, and the
 * analysis result with per-project CPU, disk and network blocks plus summaries. It also holds
 * internal statistics and the payload sent to a language model. Two serializers are in play:
 * Metrics carries Newtonsoft.Json attributes, while the Llm classes carry System.Text.Json
 * attributes, and each serializer ignores the other's attributes. MetricTrendList pairs a
 * MetricTrendResponse with an id and a creation time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Backend.Models.MetricTrendDTO
{
    public class MetricTrendRequest
    {
        public string ProjectCode { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
    public class Anomaly
    {
        public string timestamp { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// CPU, DISK, NETWORKIN and NETWORKOUT all have the same shape; anomalies here are plain
    /// strings, not Anomaly objects.
    /// </summary>
    public class CPU
    {
        public Overview overview { get; set; }
        public List<string> anomalies { get; set; }
        public string trend { get; set; }
    }

    public class DISK
    {
        public Overview overview { get; set; }
        public List<string> anomalies { get; set; }
        public string trend { get; set; }
    }

    public class Metrics
    {
        public CPU CPU { get; set; }
        public DISK DISK { get; set; }

        /// <summary>
        /// Newtonsoft.Json maps the hyphenated key NETWORK-IN to this property; System.Text.Json
        /// ignores this attribute and would look for NETWORKIN instead. The same holds for
        /// NETWORK-OUT below.
        /// </summary>
        [JsonProperty("NETWORK-IN")]
        public NETWORKIN NETWORKIN { get; set; }

        [JsonProperty("NETWORK-OUT")]
        public NETWORKOUT NETWORKOUT { get; set; }
    }

    public class MetricSummary
    {
        public string general_pattern { get; set; }
        public List<string> risk_factors { get; set; }
        public List<string> recommendations { get; set; }
    }

    public class NETWORKIN
    {
        public Overview overview { get; set; }
        public List<string> anomalies { get; set; }
        public string trend { get; set; }
    }

    public class NETWORKOUT
    {
        public Overview overview { get; set; }
        public List<string> anomalies { get; set; }
        public string trend { get; set; }
    }

    public class OverallSummary
    {
        public string common_trends { get; set; }
        public string global_recommendations { get; set; }
    }

    public class Overview
    {
        public double mean { get; set; }
        public double max { get; set; }
        public double min { get; set; }
        public string missing_rate { get; set; }
        public List<double> weekly_averages { get; set; }
        public List<double> sampled_series { get; set; }
    }

    public class ProjectAnalysis
    {
        public string project_name { get; set; }
        public Metrics metrics { get; set; }
    }

    public class MetricTrendResponse
    {
        public List<ProjectAnalysis> project_analysis { get; set; }
        public MetricSummary metric_summary { get; set; }
        public OverallSummary overall_summary { get; set; }
    }

    public class MetricTrendList
    {
        public string Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public MetricTrendResponse Result { get; set; }
    }


    public class MetricStats
    {
        public double Mean { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public string MissingRate { get; set; }
        /// <summary>
        /// The arrays start empty rather than null, so callers can enumerate them without a null
        /// check as long as nothing assigns null.
        /// </summary>
        public double[] WeeklyAverages { get; set; } = Array.Empty<double>();
        public double[] SampledSeries { get; set; } = Array.Empty<double>();
        public string[] AnomalyTimestamps { get; set; } = Array.Empty<string>();
    }

    public class SummaryResult
    {
        /// <summary>
        /// Created up front so that Overview is never null on a new instance.
        /// </summary>
        public MetricStats Overview { get; set; } = new MetricStats();

        /// <summary>
        /// Server names are compared ignoring case, so web01 and WEB01 reach the same entry. The
        /// comparer belongs to this initial instance; assigning a different dictionary drops it.
        /// </summary>
        public Dictionary<string, MetricStats> ServerMetrics { get; set; }
            = new Dictionary<string, MetricStats>(StringComparer.OrdinalIgnoreCase);
    }


    /// <summary>
    /// Figures of one metric (or one server of it) as sent to the language model, under the
    /// snake_case keys the prompt names.
    /// </summary>
    public class LlmMetricOverview
    {
        [System.Text.Json.Serialization.JsonPropertyName("mean")]
        public double Mean { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("max")]
        public double Max { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("min")]
        public double Min { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("missing_rate")]
        public string MissingRate { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("weekly_averages")]
        public double[] WeeklyAverages { get; set; } = Array.Empty<double>();

        [System.Text.Json.Serialization.JsonPropertyName("sampled_series")]
        public double[] SampledSeries { get; set; } = Array.Empty<double>();
    }


    /// <summary>
    /// One project of the language model payload, its metrics keyed by metric name.
    /// </summary>
    public class LlmProjectNode
    {
        [System.Text.Json.Serialization.JsonPropertyName("project_name")]
        public string ProjectName { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("metrics")]
        public Dictionary<string, LlmMetricNode> Metrics { get; set; } = new Dictionary<string, LlmMetricNode>();
    }


    public class LlmMetricNode
    {
        [System.Text.Json.Serialization.JsonPropertyName("overview")]
        public LlmMetricOverview? Overview { get; set; } = new LlmMetricOverview();

        /// <summary>
        /// Null by default, and with default System.Text.Json options a null value is still written
        /// out as "server_metrics": null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("server_metrics")]
        public Dictionary<string, LlmMetricOverview>? ServerMetrics { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("anomaly_timestamps")]
        public string[]? AnomalyTimestamps { get; set; } = Array.Empty<string>();
    }


    public class LlmRootPayload
    {
        /// <summary>
        /// Resolves to the System.Text.Json attribute, since Newtonsoft.Json has no
        /// JsonPropertyName. The default empty list serializes as "projects": [].
        /// </summary>
        [JsonPropertyName("projects")]
        public List<LlmProjectNode>? Projects { get; set; } = new();
    }
}
