namespace ClassControl.Domain.Enums.Notification;

public enum NotificationActionType
{
    Clicked,
    Action,
    Dismiss,

    // Names the notification handlers use for the actions above
    Default = Clicked,
    PrimaryButtonClick = Action,
    Cancel = Dismiss
}
