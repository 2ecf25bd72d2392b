namespace ClassControl.Domain.Enums.DeviceControl;

public enum AskToLeaveRequestState
{
    DEFAULT,
    REQUESTED,
    ACCEPTED,
    DENIED,
    TEACHER_DISCONNECT
}
