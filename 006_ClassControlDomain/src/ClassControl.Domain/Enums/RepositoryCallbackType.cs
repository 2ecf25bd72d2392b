namespace ClassControl.Domain.Enums;

public enum RepositoryCallbackType
{
    ALL_ROOMS,
    USER_INFO,
    WINDOW_STATE,
    LIVEKIT_TOKEN,
    NAVIGATION_STATE,
    APP_INFO,
    STUDENT_NOTICES,
    DEVICE_CONTROL_CLASS_DATA,
    GROUPS,
    TIMER_EXTEND,
    STUDENT_REFRESH,
    SCREEN_SHARE_DIALOG
}
