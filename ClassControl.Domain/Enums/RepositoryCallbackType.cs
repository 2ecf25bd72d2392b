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
    SCREEN_SHARE_DIALOG,
    /* one classroom updated (Repository.SetRoomById) */
    SingleClassroomUpdate,

    /* the names callers use */
    ClassroomData = ALL_ROOMS,
    UserData = USER_INFO,
    WindowState = WINDOW_STATE,
    LivekitTokenData = LIVEKIT_TOKEN,
    NavigationState = NAVIGATION_STATE,
    AppData = APP_INFO,
    NoticeData = STUDENT_NOTICES,
    DeviceControlClassData = DEVICE_CONTROL_CLASS_DATA,
    GroupData = GROUPS,
    /* the pending screen share the teacher allowed: shows the screen share dialog */
    ScreenShareStarted = SCREEN_SHARE_DIALOG,
    DeviceControlEvents = DEVICE_CONTROL_CLASS_DATA,

    // Names the UI uses for the members above
    ArrayRoom = ALL_ROOMS,
    RoomsDataChanged = ALL_ROOMS,
    Room = ALL_ROOMS,
    ArrayNotices = STUDENT_NOTICES,
    StudentHomeNotices = STUDENT_NOTICES,
    ArrayGroups = GROUPS,
    ActiveStudentEntity = SingleClassroomUpdate,
    BoolDResetTimer = DEVICE_CONTROL_CLASS_DATA,
    DeviceControlClass = DEVICE_CONTROL_CLASS_DATA,
    DeviceControlClassChanged = DEVICE_CONTROL_CLASS_DATA,
    DeviceControlData = DEVICE_CONTROL_CLASS_DATA,
    CALLBACK_TYPE_SHOW_SCREEN_SHARE_DIALOG = SCREEN_SHARE_DIALOG,
    LivekitAccessToken = LIVEKIT_TOKEN,
    User = USER_INFO
}
