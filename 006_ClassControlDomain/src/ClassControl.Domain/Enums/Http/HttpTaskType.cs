namespace ClassControl.Domain.Enums.Http;

public enum HttpTaskType
{
    Login,
    REFRESH_TOKEN,
    GET_ROOMS,
    GET_ROOM_BY_ID,
    liveKit_Task,
    NOTICE,
    STUDENT_NOTICES,
    LOGOUT,
    JOIN_CLASS,
    GET_GROUPS_BY_CLASSROOM_ID,
    GET_AUTH_URL,
    GET_USER_BY_ID,
    SAVE_ROOM_ORDER,
    GET_ROOM_ORDER,
    PUSH_DEVICE_INFO,
    REGISTER_DEVICE,
    DEREGISTER_DEVICE
}
