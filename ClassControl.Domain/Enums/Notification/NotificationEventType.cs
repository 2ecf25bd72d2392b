namespace ClassControl.Domain.Enums.Notification;

public enum NotificationEventType
{
    MUTE_AUDIO,
    UNMUTE_AUDIO,

    // Names the notification handler factory uses for the events above
    Mute = MUTE_AUDIO,
    Unmute = UNMUTE_AUDIO
}
