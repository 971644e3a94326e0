/*
 * Polls real-time APM usage for all projects once a minute and keeps up to 40 recent samples per
 * project in a list that lives for the whole service run. Each cycle it scores every project with
 * a full window using an ML.NET SR-CNN spike check on TPS and a stateful EWMA check on CPU and RT.
 * It combines these into a Normal, Warn or Critical level and writes a console text to the SignalR
 * hub. Non-normal projects also get an alert save and an optional Slack message, both started
 * without awaiting.
 */
using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Models.SystemDTO;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.TimeSeries;
using System.Text;
using static Backend.Helpers.Util;

namespace Backend.Services
{
    /// <summary>
    /// APM 프로젝트별 이상 탐지 서비스
    /// SR-CNN + EWMA 이중 탐지 및 경고 레벨 제공
    /// </summary>
    public sealed class AnomalyPredictionService : BackgroundService
    {
        private readonly IHubContext<AnormalyDetectionConsoleHub> _hubContext;
        private readonly IServiceScopeFactory serviceScopeFactory;
        private readonly ILogger<AnomalyPredictionService> logger;

        /// <summary>
        /// One detector instance is shared by all cycles, and its Check calls are keyed by project
        /// code and metric name, so any per-project state it holds carries over from minute to
        /// minute; the "CPU" and "RT" keys here must match the metric names passed to Check.
        /// </summary>
        private readonly MultiMetricEwmaDetector _ewmaDetector = new(
            alpha: 0.2f, 
            k: 3.0f,
            minConsecutive: 2,
            metricMinThresholds: new()
{
            { "CPU", 70f },     // CPU 70% 이상
            { "RT", 500f }      // RT 500ms 이상
});

        public AnomalyPredictionService(
            IHubContext<AnormalyDetectionConsoleHub> hubContext,
            IServiceScopeFactory serviceScopeFactory,
            ILogger<AnomalyPredictionService> logger)
        {
            _hubContext = hubContext;
            this.serviceScopeFactory = serviceScopeFactory;
            this.logger = logger;
        }

        /// <summary>
        /// HostedService 실행 루프
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Declared outside the loop so history accumulates across cycles; only the pruning
            // below bounds its size.
            var whatApApmUsageSummaryList = new List<WhatApApmUsageSummary>();

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // A new scope each cycle resolves a fresh ISystemService, which is disposed
                    // when the iteration ends.
                    using var scope = serviceScopeFactory.CreateScope();
                    var systemService = scope.ServiceProvider.GetRequiredService<ISystemService>();

                    var whatapApmList = Task.Run(() =>
                        systemService.GetRealTimeWhatapApmMonitoringListAll()).Result;

                    // When the fetch returns nothing, the existing history is still scored and
                    // sent, so the console text repeats the last state.
                    if (whatapApmList.Count > 0)
                    {
                        whatApApmUsageSummaryList.AddRange(whatapApmList);
                        // Caps each project at 40 entries by dropping its earliest-inserted
                        // sample; for example, a project at 40 that receives one new row has 41,
                        // the first visit removes one, and later visits see 40. The ToList
                        // snapshot lets the loop remove from the live list while iterating.
                        foreach (var item in whatApApmUsageSummaryList.ToList())
                        {
                            var deleteItem = whatApApmUsageSummaryList.FindAll(x => x.ProjectCode == item.ProjectCode);
                            if (deleteItem.Count > 40)
                                whatApApmUsageSummaryList.Remove(deleteItem[0]);
                        }
                    }

                    string apmConsole = RunApmProjectAnomalyPrediction(systemService, whatApApmUsageSummaryList);

                    await AnormalyDetectionConsoleHub.RunAnormalyDetectionAsync(_hubContext, apmConsole);
                }
                catch (Exception ex)
                {
                    // Any exception inside the cycle, including from the Slack settings parse, is
                    // logged, and the loop waits for the next minute.
                    logger.LogError("ExecuteAsync Error : " + ex.Message);
                }

                // Cancelling the token during the delay throws out of the loop, which ends the
                // service.
                await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
            }
        }

        /// <summary>
        /// ML.NET 예측 모델러
        /// </summary>
        public class SpikePrediction
        {
            /// <summary>
            /// Matches the three-value vector the SR-CNN transform writes to its output column;
            /// element 0 is the anomaly flag.
            /// </summary>
            [VectorType(3)]
            public double[] Prediction { get; set; }
        }

        /// <summary>
        /// 프로젝트별 이상 탐지 (SR-CNN + EWMA)
        /// </summary>
        private string RunApmProjectAnomalyPrediction(ISystemService systemService, List<WhatApApmUsageSummary> whatapApmUsageList)
        {
            // A new context is built on each call, so no fitted model is reused between cycles.
            var mlContext = new MLContext();
            var sb = new StringBuilder();

            var groups = whatapApmUsageList
                .GroupBy(x => x.ProjectCode)
                .Select(x => new { Pcode = x.Key, Item = x.ToList() })
                .ToList();

            foreach (var group in groups)
            {
                string now = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                // Sorting by Timestamp is needed because the history list is in insertion order,
                // not time order.
                var lastItems = TakeLastItems(group.Item.OrderBy(x => x.Timestamp).ToList(), 40);
                var projectName = group.Item[0].ProjectName;

                // Projects with fewer than 40 samples are only reported as still collecting data,
                // and neither the SR-CNN nor the EWMA check runs for them.
                if (lastItems.Count < 40)
                {
                    sb.AppendLine($"[APM][{projectName}({group.Pcode})] {now}  ▷ 데이터 학습중(대상 건수 : {lastItems.Count})");
                    continue;
                }

                sb.AppendLine($"[APM][{projectName}({group.Pcode})] {now}  ▷ 이상 탐지 시작");

                // 최신 값 확보
                var lastItem = lastItems.Last();
                float cpuValue = (float)lastItem.CpuUsage;
                float rtValue = (float)lastItem.Rt;

                // === SR-CNN 탐지 ===
                bool srCnnAnomaly = false;
                try
                {
                    var rawValues = lastItems.Select(x => x.Tps).ToList();
                    // Here lastItems holds exactly 40 rows, so this skips 0 and the series length
                    // equals windowSize 40.
                    var srCnnTps = rawValues.Skip(rawValues.Count - 40).ToList();

                    var srCnnInput = mlContext.Data.LoadFromEnumerable(
                        srCnnTps.Select(v => new { Value = (float)v }));

                    var srCnnEstimator = mlContext.Transforms.DetectAnomalyBySrCnn(
                        outputColumnName: "Prediction",
                        inputColumnName: "Value",
                        windowSize: 40,
                        backAddWindowSize: 5,
                        lookaheadWindowSize: 5,
                        averageingWindowSize: 3,
                        judgementWindowSize: 8,
                        threshold: 0.12f
                    );

                    var srCnnModel = srCnnEstimator.Fit(srCnnInput);
                    var srCnnResults = srCnnModel.Transform(srCnnInput);
                    // The false argument makes the enumerable allocate a new object per row
                    // instead of reusing one.
                    var predictions = mlContext.Data.CreateEnumerable<SpikePrediction>(srCnnResults, false).ToList();

                    // Only the three newest points count, so a spike earlier in the 40-sample
                    // window does not raise the flag.
                    srCnnAnomaly = predictions.TakeLast(3)
                        .Any(p => p.Prediction[0] == 1); // 알람 플래그
                }
                catch (Exception ex)
                {
                    // On failure the SR-CNN flag stays false and the EWMA checks still decide the
                    // level.
                    sb.AppendLine($"[SR-CNN ERROR] {ex.Message}");
                }

                // === EWMA 탐지 ===
                // CPU 체크
                var ewmaCpu = _ewmaDetector.Check(group.Pcode, "CPU", 
                    (float)cpuValue, out var base1, out var sigma1, out var ewmaCpuConsec);
                // RT 체크
                var ewmaRt = _ewmaDetector.Check(group.Pcode, "RT", 
                    (float)rtValue, out var base2, out float sigma2, out var ewmaRtConsec);

                // === 경고 레벨 결정 ===
                var level = DetermineAlertLevel(srCnnAnomaly, ewmaCpu, ewmaCpuConsec, ewmaRt, ewmaRtConsec, 
                    cpuValue, rtValue);

                // Normal projects get a one-line status and skip saving and notifying.
                if (level == AlertLevel.Normal)
                {
                    sb.AppendLine($"[APM][{projectName}] {now} 정상");
                    continue;
                }

                // 경고 레벨별 메시지
                string alertIcon = level == AlertLevel.Critical ? "🔥[CRITICAL]" : "⚠️[WARN]";
                string msg = $"{alertIcon} [{projectName}({group.Pcode})] {now}\n" +
                             $"CPU={cpuValue:F1}% (EWMA c={ewmaCpuConsec}, SR={srCnnAnomaly})\n" +
                             $"RT={rtValue:F1}ms (c={ewmaRtConsec})";

                sb.AppendLine(msg);

                // DB 저장 & 외부 통보
                _ = Task.Run(async () => await systemService.SaveAlertAsync(       
                    "관리자",
                    level == AlertLevel.Critical ? "WHATAP_CRITICAL" : "WHATAP_WARN",
                    "WHATAP_APM",
                    $"{projectName}({group.Pcode})",
                    msg
                    ));

                // Settings are read again for each alerting project in each cycle; SlackEnabled is
                // a numeric string where any nonzero value enables sending.
                var notification = Task.Run(async () => await systemService.GetNotificationSettingAsync()).Result;
                if (Convert.ToBoolean(Int32.Parse(notification.SlackEnabled)))
                {
                    SlackNotifier client = new SlackNotifier(notification.SlackUrl);
                    _ = Task.Run(async () => await client.SendMessageAsync(msg, notification.SlackChannel));
                }
            }

            return sb.ToString();
        }

        private static List<WhatApApmUsageSummary> TakeLastItems(List<WhatApApmUsageSummary> items, int count)
        {
            // Math.Max guards short lists: with 45 items and count 40 it skips 5, with 10 items it
            // skips 0 and returns all 10.
            return items.Skip(Math.Max(0, items.Count - count)).ToList();
        }

        /// <summary>
        /// 경고 레벨 상세 결정
        /// </summary>
        private Util.AlertLevel DetermineAlertLevel(
            bool srCnnAnomaly,
            bool ewmaCpu,
            int ewmaCpuConsec,
            bool ewmaRt,
            int ewmaRtConsec,
            float cpuValue,
            float rtValue)
        {
            // Critical 조건 (우선순위 높음)
            bool isCritical =  
                ewmaCpuConsec >= 3 || 
                ewmaRtConsec >= 3 ||
                (srCnnAnomaly && ewmaCpuConsec >= 2) ||
                cpuValue >= 90 ||
                rtValue >= 1000;

            // Critical wins first: a CPU of 92 or an RT of 1000 is Critical even with no
            // consecutive EWMA hits, and an SR-CNN flag with CPU consecutive count 2 is Critical.
            if (isCritical)
                return Util.AlertLevel.Critical;

            // Warn 조건
            bool isWarn =
                ewmaCpuConsec >= 2 ||
                ewmaRtConsec >= 2 ||
                srCnnAnomaly;

            // Without the Critical conditions, a consecutive count of 2 on either metric or the
            // SR-CNN flag alone gives Warn; for example, ewmaCpuConsec 2 and no SR-CNN flag yields
            // Warn.
            if (isWarn)
                return Util.AlertLevel.Warn;
            return Util.AlertLevel.Normal;
        }

    }

}
