/*
 * Returns the handler for a NotificationEventType; Mute and MUTE_AUDIO share a value.
 */
using ClassControl.Domain.Enums.Notification;

namespace ClassControl.Domain.Contracts.Notification;

public interface INotificationHandlerFactory
{
    INotificationEventHandler GetHandler(NotificationEventType type);
}
