namespace ClassControl.Domain.Enums.DeviceControl;

public enum ScreenShareRequestState
{
    DEFAULT,
    REQUESTED,
    ACCEPTED,
    DENIED,

    // States with no counterpart above
    DISCONNECT,
    Cancelled,

    // Names the callers use for the states above
    ALLOW = ACCEPTED,
    Approve = ACCEPTED,
    Approved = ACCEPTED,
    DENY = DENIED,
    Made = REQUESTED,
    Idle = DEFAULT,

    // Names the UI uses for the members above
    None = DEFAULT,
    ShareStarted = ACCEPTED,    // sharing in progress (the End-sharing overlay)
    SendingResponse = ACCEPTED
}
