/*
 * Both methods relay a client's call to every connected client, the sender included, as
 * ReceiveMessage or ReceiveChatNotification.
 */
using Backend.Models.UserDTO;
using Microsoft.AspNetCore.SignalR;


namespace Backend.Hubs;
public class ChatHub : Hub
{
    public async Task SendMessageAsync(ChatMessage message, string userName) => await Clients.All.SendAsync("ReceiveMessage", message, userName);
    public async Task ChatNotificationAsync(string message, string receiverUserId, string senderUserId) => await Clients.All.SendAsync("ReceiveChatNotification", message, receiverUserId, senderUserId);

}
