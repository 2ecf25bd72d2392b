/*
 * Selects an HTTP task for IHttpTaskFactory: the first block holds distinct values 0 to 16, and
 * every later name is an alias of one of them.
 */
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
    DEREGISTER_DEVICE,

    // Spellings the callers use for the members above
    Auth = Login,
    GetAuthUrl = GET_AUTH_URL,
    Logout = LOGOUT,
    RegisterDevice = REGISTER_DEVICE,
    DeregisterDevice = DEREGISTER_DEVICE,
    PublishDeviceInfo = PUSH_DEVICE_INFO,
    JoinClass = JOIN_CLASS,
    Livekit = liveKit_Task,
    /// <summary>
    /// Room, GetClassRoomListTask and GetJoinedClassroomIds all equal GET_ROOMS (2), so they select
    /// the same task, and ToString on any of them can print another of these names.
    /// </summary>
    Room = GET_ROOMS,
    GetClassRoomListTask = GET_ROOMS,
    GetJoinedClassroomIds = GET_ROOMS,
    GetRoomById = GET_ROOM_BY_ID,
    GetRoomOrder = GET_ROOM_ORDER,
    SaveRoomOrder = SAVE_ROOM_ORDER,
    GetGroupsByClassroomId = GET_GROUPS_BY_CLASSROOM_ID,
    Notices = NOTICE,
    /// <summary>
    /// StudentNotice and StudentNotices both equal STUDENT_NOTICES (6).
    /// </summary>
    StudentNotice = STUDENT_NOTICES,
    StudentNotices = STUDENT_NOTICES
}
