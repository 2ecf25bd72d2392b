namespace ClassControl.Domain.Enums.Notification;

public enum NotificationEventType
{
    MUTE_AUDIO,
    UNMUTE_AUDIO
}
