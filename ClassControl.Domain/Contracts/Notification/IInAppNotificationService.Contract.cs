/*
 * Shows in-app notifications from a title and message or a full InAppNotification, and removes
 * them by tag.
 */
namespace ClassControl.Domain.Contracts.Notification;

public interface IInAppNotificationService
{
    void ShowNotification(string title, string message);
    void ShowNotification(Models.Notification.InAppNotification notification);
    void RemoveNotification(string tag);
}
