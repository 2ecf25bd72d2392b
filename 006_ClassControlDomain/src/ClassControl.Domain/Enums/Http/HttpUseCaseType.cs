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
    REGISTER_DEVICE
}
