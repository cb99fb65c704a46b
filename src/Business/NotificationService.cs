/*
 * Relays every MessageSent event to that user's SignalR connections as a ReceiveNotification call
 * carrying the message text.
 */
using Microsoft.AspNetCore.SignalR;
using GALREVAN.NotificationMessaging.Business;

namespace GALREVAN.NotificationService.Business;
public interface INotificationService
{
    Task ClearOldNotificationsAsync(Guid applicationId);
}

public class UserNotificationHub : Hub
{
}

public static class NotificationEventHandlers
{
    public static void ConfigureNotificationEventHandlers(this IApplicationBuilder app)
    {
        IHubContext<UserNotificationHub> hubContext = app.ApplicationServices.GetRequiredService<IHubContext<UserNotificationHub>>();
        // Each call adds another subscriber, so calling this twice would deliver every message
        // twice.
        MessagingJobService.MessageSent += (userId, message) => hubContext.Clients.User(userId).SendAsync("ReceiveNotification", message);
    }
}
