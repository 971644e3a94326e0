/*
 * Empty SignalR hub with no methods or overrides of its own.
 */
using Microsoft.AspNetCore.SignalR;

namespace Backend.Hubs;

public class NotificationHub : Hub
{
}
