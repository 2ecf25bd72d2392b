namespace ClassControl.Domain.Enums.Notification;

public enum NotificationActionType
{
    Clicked,
    Action,
    Dismiss
}
