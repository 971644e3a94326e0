/*
 * Runs a background loop that, every 15 seconds, collects seven real-time monitoring snapshots
 * from ISystemService. It hands them together to
 * ServerSummaryChartHub.GetRealTimeMonitoringSummaryAsync along with the hub context. Each cycle
 * resolves ISystemService from a new DI scope and starts the seven queries concurrently. It waits
 * for all of them before sending anything. An error in a cycle is logged and the loop goes on
 * after the usual delay.
 */
using Backend.Helpers;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;

namespace Backend.Services;

public sealed class ServerMonitoringService : BackgroundService
{
    private readonly IHubContext<ServerSummaryChartHub> _hubContext;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly ILogger<ServerMonitoringService> logger;

    public ServerMonitoringService(
        IHubContext<ServerSummaryChartHub> hubContext,
        IServiceScopeFactory serviceScopeFactory,
        ILogger<ServerMonitoringService> logger)
    {
        _hubContext = hubContext;
        this.serviceScopeFactory = serviceScopeFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Loops until the host signals stoppingToken, so one call of this method lasts for the
    /// service's whole lifetime.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A new scope per cycle means the scoped ISystemService and its dependencies are
                // created fresh and disposed when the cycle ends.
                using (var scope = serviceScopeFactory.CreateScope())
                {
                    var systemService =
                        scope.ServiceProvider.GetRequiredService<ISystemService>();

                    // 병렬로 호출
                    var hostTask = Task.Run(() => systemService.GetRealTimeHostUsageSummaryAll());
                    // Every Task.Run call shares the one systemService instance from this scope,
                    // so its methods run at the same time on thread-pool threads.
                    var dbTask = Task.Run(() => systemService.GetRealTimeDbUsageSummaryAll());
                    var webTask = Task.Run(() => systemService.GetRealTimeWebUsageSummaryAll());
                    var whatapServerTask =
                        Task.Run(() => systemService.GetRealTimeWhatApServerUsageSummaryAll());
                    var whatapApmTask =
                        Task.Run(() => systemService.GetRealTimeWhatapApmMonitoringListAll());
                    var hostDetailTask =
                        Task.Run(() => systemService.GetRealTimeHostUsageDetailAll());

                    // ★ 얼럿도 서버 스트림 안으로 편입
                    var alertTask =
                        Task.Run(() => systemService.GetAlertSummaryAll("ALL", "today", "관리자"));

                    // Also waits for the alert query, which uses the fixed arguments "ALL",
                    // "today" and a fixed role string. If any task faults, WhenAll rethrows, the
                    // catch logs it and nothing is sent for that cycle.
                    await Task.WhenAll(
                        hostTask,
                        dbTask,
                        webTask,
                        whatapServerTask,
                        whatapApmTask,
                        hostDetailTask,
                        alertTask
                    );

                    // Reading .Result does not block here because WhenAll has already completed
                    // every task. The argument order must match the hub method's parameter order.
                    await ServerSummaryChartHub.GetRealTimeMonitoringSummaryAsync(
                        _hubContext,
                        hostTask.Result,
                        dbTask.Result,
                        webTask.Result,
                        whatapServerTask.Result,
                        whatapApmTask.Result,
                        hostDetailTask.Result,
                        alertTask.Result  // ★ 마지막 인자로 얼럿도 같이 보냄
                    );
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the delay, so a failing cycle is simply
                // retried 15 seconds later.
                logger.LogError("ExecuteAsync Error : " + ex.Message);
            }

            // The delay sits outside the try, so cancellation during the wait throws
            // OperationCanceledException out of ExecuteAsync and ends the service.
            await Task.Delay(TimeSpan.FromSeconds(15), stoppingToken);
        }
    }
}
