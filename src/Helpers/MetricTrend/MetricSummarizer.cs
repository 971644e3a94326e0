/*
 * Condenses one metric CSV into a SummaryResult. The first column holds timestamps and each
 * remaining column holds one server's readings. Columns for time and for storage, loopback and
 * Hyper-V entries are dropped. The overall statistics come from the row-by-row average across the
 * remaining columns, and each column with at least one number gets its own statistics.
 * BuildMetricStats turns a numeric series into rounded mean, max, min, three segment averages, a
 * down-sampled series and anomaly timestamps; the anomalies come from DetectAnomaliesHybrid. Two
 * further detectors with other flagging rules sit alongside it.
 */
using Backend.Models.MetricTrendDTO;
using CsvHelper;
using System.Globalization;

namespace Backend.Helpers.MetricTrend
{
    public class MetricSummarizer
    {
        public SummaryResult SummarizeCsvForAnalysis(string filePath)
        {
            // 1. Load and parse CSV
            using var reader = new StreamReader(filePath);
            using var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false);

            // CsvHelper needs a Read before ReadHeader. This first Read lands on the header row,
            // and the later Read loop then starts at the first data row.
            csv.Read();             // move to first data row
            csv.ReadHeader();
            // headers[0] is taken as the timestamp column whatever it is called, and Skip(1) below
            // keeps it out of the server columns. The name filters compare "time" and "timestamp"
            // after lower-casing, but the Contains checks are case-sensitive.
            var headers = csv.HeaderRecord;

            // Ignore time and storage columns
            var serverColumns = headers.Skip(1)
                                       .Where(k => k.ToLower() != "time"
                                                   && k.ToLower() != "timestamp"
                                                   && !k.Contains("/boot")
                                                   && !k.Contains("/var")
                                                   && !k.Contains("/testmanager")
                                                   && !k.Contains("- lo")
                                                   && !k.Contains("Hyper-V")).ToArray();
            // Each row keeps every column, dropped ones included, as text keyed by header, so the
            // whole file sits in memory before any parsing.
            var rows = new List<Dictionary<string, string>>();
            while (csv.Read())
            {
                var row = new Dictionary<string, string>();
                foreach (var column in headers)
                    row[column] = csv.GetField(column);
                rows.Add(row);
            }

            // Parse per-server values, preserving null/invalid as double.NaN
            var perServerValues = new Dictionary<string, List<double>>();
            foreach (var server in serverColumns)
                perServerValues[server] = new List<double>();

            var timestamps = new List<string>();
            foreach (var row in rows)
            {
                // A timestamp is recorded for every row, so its index matches the row index and
                // not the index in any filtered series.
                timestamps.Add(row[headers[0]]);
                foreach (var server in serverColumns)
                {
                    // NumberStyles.Any with the invariant culture accepts forms such as "1,234.5",
                    // "-3" or "1e3". An empty or non-numeric cell becomes NaN, so each server list
                    // stays index-aligned with timestamps.
                    if (double.TryParse(row[server], NumberStyles.Any, CultureInfo.InvariantCulture, out var v))
                        perServerValues[server].Add(v);
                    else
                        perServerValues[server].Add(double.NaN); // preserve a placeholder for missing
                }
            }

            // Determine active columns (columns having at least one non-NaN value)
            var activeColumns = serverColumns.Where(s => perServerValues[s].Any(v => !double.IsNaN(v))).ToList();
            // This path is taken when the file has no data rows or no kept column holds a parsable
            // number. The result reports "100%" missing with zeros and empty collections rather
            // than nulls.
            if (!activeColumns.Any())
            {
                // no valid data in any server column
                return new SummaryResult
                {
                    Overview = new MetricStats
                    {
                        Mean = 0,
                        Max = 0,
                        Min = 0,
                        MissingRate = "100%",
                        WeeklyAverages = new double[3],
                        SampledSeries = Array.Empty<double>(),
                        AnomalyTimestamps = Array.Empty<string>()
                    },
                    ServerMetrics = new Dictionary<string, MetricStats>()
                };
            }

            // Compute per-active-column arrays (valid-only)
            var perActiveValidValues = new Dictionary<string, List<double>>();
            foreach (var col in activeColumns)
            {
                // These lists drop NaN, so they are shorter than timestamps whenever a server has
                // gaps.
                perActiveValidValues[col] = perServerValues[col].Where(v => !double.IsNaN(v)).ToList();
            }

            // Compute overall missing summary across active columns only (ignore storage columns)
            int totalCells = activeColumns.Count * rows.Count;
            int missingCells = 0;
            foreach (var col in activeColumns)
            {
                missingCells += perServerValues[col].Count(v => double.IsNaN(v));
            }
            double missingRateValue = totalCells > 0 ? (double)missingCells / totalCells : 0.0;
            string overallMissingRateString = (missingRateValue * 100).ToString("0.##") + "%";

            // Build overall average series (average across active columns, skip timestamps with no values)
            var overallAvgSeries = new List<double>();
            for (int t = 0; t < rows.Count; t++)
            {
                // At row t, values 10, NaN and 20 average to 15. A row where every active column
                // is NaN adds nothing, so this series can be shorter than timestamps.
                var validAtT = activeColumns
                    .Select(s => perServerValues[s][t])
                    .Where(v => !double.IsNaN(v))
                    .ToList();

                if (validAtT.Any()) // 유효한 값이 하나라도 있을 때만 추가
                {
                    overallAvgSeries.Add(validAtT.Average());
                }
            }

            // Build overall metric stats
            var overall = BuildMetricStats(overallAvgSeries, timestamps, overallMissingRateString);

            // Build per-active-column stats (only for activeColumns)
            var serverMetrics = new Dictionary<string, MetricStats>();
            // The null passes through BuildMetricStats unchanged whenever the server has values,
            // so each per-server MissingRate ends up null.
            foreach (var key in activeColumns)
            {
                // For each server, the missing rate is not applicable in this context,
                // as we already filtered out columns with no data.
                serverMetrics[key] = BuildMetricStats(perActiveValidValues[key], timestamps, null);
            }

            return new SummaryResult
            {
                Overview = overall,
                ServerMetrics = serverMetrics
            };
        }

        /// <summary>
        /// Rounding to two decimals is applied only to the stored outputs; the anomaly detection
        /// runs on the unrounded values.
        /// </summary>
        private MetricStats BuildMetricStats(List<double> values, List<string> timestamps, string missingRate)
        {
            var stats = new MetricStats();

            // The empty path is the only place a null missingRate is replaced, here with "0%".
            if (values.Count == 0)
            {
                stats.Mean = 0;
                stats.Max = 0;
                stats.Min = 0;
                stats.MissingRate = missingRate ?? "0%";
                stats.WeeklyAverages = new double[3];
                stats.SampledSeries = Array.Empty<double>();
                stats.AnomalyTimestamps = Array.Empty<string>();
                return stats;
            }

            double mean = values.Average();
            double max = values.Max();
            double min = values.Min();

            int total = values.Count;
            // The series is cut into three runs of total/3 values in order. For example, 10 values
            // give a segment of 3, averaging indexes 0–2, 3–5 and 6–8, so index 9 falls in none of
            // them. With 2 values the segment is 1, giving the two values and 0 for the third run.
            int segment = Math.Max(1, total / 3);
            var weekly = new double[3];
            for (int w = 0; w < 3; w++)
            {
                var part = values.Skip(w * segment).Take(segment).ToList();
                weekly[w] = part.Any() ? part.Average() : 0.0;
            }

            // --- sampledSeries: 시점의 시간 간격에 관계없이 최대 길이가 maxLen는 값만 추출,
            int maxLen = 250;
            // Every stride-th value is kept, starting at index 0. For example, 600 values give a
            // stride of 2 and keep 300 values, while 249 values give a stride of 1 and keep all of
            // them.
            int stride = Math.Max(1, total / maxLen);
            var sampled = new List<double>();
            for (int i = 0; i < total; i += stride)
                sampled.Add(values[i]);

            // anomalies
            // Level Shift 감지 (장기 추세)
            var anomalies = DetectAnomaliesHybrid(values, timestamps);

            stats.Mean = Math.Round(mean, 2);
            stats.Max = Math.Round(max, 2);
            stats.Min = Math.Round(min, 2);
            stats.MissingRate = missingRate;
            stats.WeeklyAverages = weekly.Select(x => Math.Round(x, 2)).ToArray();
            stats.SampledSeries = sampled.Select(x => Math.Round(x, 2)).ToArray();
            stats.AnomalyTimestamps = anomalies.ToArray();

            return stats;
        }

        /// <summary>
        /// A value is flagged when it lies at least 2 population standard deviations from the given
        /// mean; with mean 50 and std 5, anything at or beyond 40 or 60 is flagged. Fewer than two
        /// values or zero spread return an empty list. When timestamps run short, a label of the
        /// form index:i is used.
        /// </summary>
        private List<string> DetectAnomalies(List<double> values, List<string> timestamps, double mean)
        {
            var result = new List<string>();
            if (values.Count < 2) return result;

            double variance = values.Select(v => Math.Pow(v - mean, 2)).Average();
            double std = Math.Sqrt(variance);
            if (std <= 0.0) return result;

            for (int i = 0; i < values.Count; i++)
            {
                double z = Math.Abs((values[i] - mean) / std);
                if (z >= 2.0)
                {
                    // timestamps should be parallel to values; if caller didn't pass, use index string
                    string ts = (i < timestamps.Count) ? timestamps[i] : $"index:{i}";
                    result.Add(ts);
                }
            }
            return result;
        }

        /// <summary>
        /// EWMA 기반 멀티포인트 이상치 감지
        /// </summary>
        /// <param name="values">시계열 데이터</param>
        /// <param name="timestamps">시간 정보</param>
        /// <param name="alpha">EWMA 감응 계수 (0~1), 낮을수록 완만</param>
        /// <param name="L">EWMA 허용 계수, 2~3 권장</param>
        /// <returns>이상치로 판정된 timestamps</returns>
        private List<string> DetectAnomalies_EWMA(List<double> values, List<string> timestamps, double alpha = 0.2, double L = 3.0)
        {
            var result = new List<string>();
            // At least five values are required, and zero spread also returns an empty list.
            if (values.Count < 5) return result; // 최소 길이 확보

            // 통계 기준 재계산
            double mean = values.Average();
            double variance = values.Select(v => Math.Pow(v - mean, 2)).Average();
            double std = Math.Sqrt(variance);
            if (std <= 0.0) return result;

            // EWMA 추세
            double ewma = mean;

            for (int i = 0; i < values.Count; i++)
            {
                double val = values[i];

                // ----------------------------
                // 1) EWMA 업데이트
                // ----------------------------
                ewma = alpha * val + (1 - alpha) * ewma;

                // EWMA 허용 범위
                double sigmaEwma = std * Math.Sqrt(alpha / (2 - alpha));
                // The band is centred on the overall mean with half-width L·std·√(α/(2−α)). With
                // the defaults that is 3·std·√(0.2/1.8), exactly one std, so any value more than
                // one population std from the mean is flagged.
                bool outInEWMA = (val > (mean + L * sigmaEwma)) || (val < (mean - L * sigmaEwma));

                if (outInEWMA)
                {
                    string ts = (i < timestamps.Count) ? timestamps[i] : $"index:{i}";
                    result.Add(ts);
                }
            }
            return result;
        }

        /// <summary>
        /// A point is flagged only when two tests pass at the same step. The band test uses
        /// half-width L·std·√(α/(2−α)), which with the defaults is about 0.64 std around the
        /// overall mean. The CUSUM test accumulates excess beyond mean ± cusumDrift, measured in
        /// the metric's own units, and trips above cusumThreshold.
        /// </summary>
        private List<string> DetectAnomaliesHybrid(List<double> values, List<string> timestamps, double alpha = 0.05, double L = 4.0, double cusumDrift = 1.0, double cusumThreshold = 10.0)
        {
            var labels = new List<string>();
            // timestamps is read at the same index as values, so it must be at least as long as
            // values.
            if (values.Count < 5) return labels;
            double mean = values.Average();
            double std = Math.Sqrt(values.Select(v => Math.Pow(v - mean, 2)).Average());
            if (std <= 0) return labels;

            double ewma = mean;
            double posCusum = 0.0, negCusum = 0.0;
            for (int i = 0; i < values.Count; i++)
            {
                double x = values[i];

                // 1) EWMA Contol Chart
                ewma = alpha * x + (1 - alpha) * ewma;
                double sigmaEwma = std * Math.Sqrt(alpha / (2 - alpha));
                bool ewmaOut = (x > mean + L * sigmaEwma) || (x < mean - L * sigmaEwma);

                // 2) CUSUM Control Chart
                posCusum = Math.Max(0, posCusum + (x - mean - cusumDrift));
                negCusum = Math.Max(0, negCusum + (mean - x - cusumDrift));

                bool cusumOut = (posCusum > cusumThreshold || negCusum > cusumThreshold);

                // final Level Shift
                if (ewmaOut && cusumOut)
                {
                    labels.Add(timestamps[i]);
                    // Both sums restart from zero after a flag, so a lasting shift has to build up
                    // past the threshold again before the next point is flagged.
                    posCusum = negCusum = 0;
                }
            }
            return labels;
        }
    }
}
