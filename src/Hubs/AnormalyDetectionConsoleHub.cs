/*
 * Hub that maps each client's "username" query value to its connection id while connected. It
 * broadcasts anomaly-detection console text to all clients through a static method that takes an
 * IHubContext, so code outside a hub call can use it.
 */
using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;

namespace Backend.Hubs;
public class AnormalyDetectionConsoleHub : Hub
{
    private static ConcurrentDictionary<string, string> userConnections = new();

    public override Task OnConnectedAsync()
    {
        var username = Context.GetHttpContext().Request.Query["username"];
        // A reconnect under the same username overwrites the older connection id.
        userConnections[username] = Context.ConnectionId;

        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        var username = Context.GetHttpContext().Request.Query["username"];
        userConnections.TryRemove(username, out _);

        return base.OnDisconnectedAsync(exception);
    }
    public static async Task RunAnormalyDetectionAsync(IHubContext<AnormalyDetectionConsoleHub> hubContext, string apmProjectConsole)
    {
        await hubContext.Clients.All.SendAsync("AbnormalyDetection", apmProjectConsole);
    }
}
