/*
 * Empty SignalR hub; clients can connect but invoke nothing here.
 */
using Microsoft.AspNetCore.SignalR;


namespace Backend.Hubs;
public class ServerDetailChartHub : Hub
{
}
