/*
 * Hub that records each user's connection and broadcasts real-time server monitoring summaries.
 * Hub instances do not live between calls, so the map from the "username" query value to
 * connection id is static and shared by all of them; entries are set on connect and removed on
 * disconnect. GetRealTimeMonitoringSummaryAsync is static and takes an IHubContext, so non-hub
 * code can send all seven lists as one "ServerSummaryMonitoring" message to every client, in
 * parameter order.
 */
using Backend.Models.SystemDTO;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;

namespace Backend.Hubs;
    public class ServerSummaryChartHub : Hub
    {
        private static ConcurrentDictionary<string, string> userConnections = new();

        public override Task OnConnectedAsync()
        {
            var username = Context.GetHttpContext().Request.Query["username"];
            userConnections[username] = Context.ConnectionId;

            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception? exception)
        {
            var username = Context.GetHttpContext().Request.Query["username"];
            userConnections.TryRemove(username, out _);

            return base.OnDisconnectedAsync(exception);
        }
        public static async Task GetRealTimeMonitoringSummaryAsync(IHubContext<ServerSummaryChartHub> hubContext, List<HostUsageSummary> hostUsageSummary, List<DbUsageSummary> dbUsageSummary, List<WebUsageSummary> webUsageSummary, List<WhatApServerUsageSummary> whatApServerUsageSummary, List<WhatApApmUsageSummary> whatApApmUsageSummary, List<HostUsage> hostUsageDetail, List<AlertSummary> alertSummary)
        {
            await hubContext.Clients.All.SendAsync("ServerSummaryMonitoring", hostUsageSummary, dbUsageSummary, webUsageSummary, whatApServerUsageSummary, whatApApmUsageSummary, hostUsageDetail, alertSummary);
        }
    }
