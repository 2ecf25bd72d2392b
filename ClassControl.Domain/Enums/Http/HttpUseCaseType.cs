namespace ClassControl.Domain.Enums.Http;

public enum HttpUseCaseType
{
    LOGIN,
    GET_ROOMS,
    LIVEKIT_TOKEN,
    NOTICE,
    STUDENT_NOTICES,
    LOGOUT,
    JOIN_CLASS,
    JOIN_CLASS_FROM_DIALOG,
    PUBLISH_DEVICE_INFO,
    REGISTER_DEVICE,

    // Names the use-case factory and the callers use for the members above
    Login = LOGIN,
    Rooms = GET_ROOMS,
    Livekit = LIVEKIT_TOKEN,
    Notices = NOTICE,
    GetNotices = NOTICE,
    GetClassNotices = NOTICE,
    StudentNotice = STUDENT_NOTICES,
    Logout = LOGOUT,
    JoinClass = JOIN_CLASS,
    JoinClassFromDialog = JOIN_CLASS_FROM_DIALOG,
    PublishDeviceInfo = PUBLISH_DEVICE_INFO,
    RegisterDevice = REGISTER_DEVICE,

    // Names the UI uses for the members above
    Official = LOGOUT,
    CheckRoomInfoOnAppStart = GET_ROOMS,
    Invoke = REGISTER_DEVICE,
    UpdateAdminActivityAsync = PUBLISH_DEVICE_INFO
}
