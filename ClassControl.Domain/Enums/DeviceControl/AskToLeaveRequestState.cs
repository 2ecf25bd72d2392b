namespace ClassControl.Domain.Enums.DeviceControl;

public enum AskToLeaveRequestState
{
    DEFAULT,
    REQUESTED,
    ACCEPTED,
    DENIED,
    TEACHER_DISCONNECT,

    // Names the callers use for the states above
    Accepted = ACCEPTED,
    Rejected = DENIED,
    Made = REQUESTED,
    Leaved = TEACHER_DISCONNECT
}
