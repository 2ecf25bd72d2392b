/*
 * Handles one kind of in-app notification, identified by Tag: Execute takes the action type, and
 * separate methods cover activation, cancel and the primary and secondary buttons.
 */
using ClassControl.Domain.Enums.Notification;
using ClassControl.Domain.Models.Notification;

namespace ClassControl.Domain.Contracts.Notification;

public interface INotificationEventHandler
{
    string Tag { get; }
    void Execute(InAppNotification notification, NotificationActionType actionType);
    void OnActivated(InAppNotification notification);
    void OnCancel(InAppNotification notification);
    void OnPrimaryButtonClick(InAppNotification notification);
    void OnSecondaryButtonClick(InAppNotification notification);
}
