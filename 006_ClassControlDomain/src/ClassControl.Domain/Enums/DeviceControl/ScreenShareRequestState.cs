namespace ClassControl.Domain.Enums.DeviceControl;

public enum ScreenShareRequestState
{
    DEFAULT,
    REQUESTED,
    ACCEPTED,
    DENIED
}
