/*
 * LiveKit connection state: connected, in progress, or not connected.
 */
namespace ClassControl.Domain.Enums.LiveKit;

public enum LiveKitState
{
    CONNECTED,
    IN_PROGRESS,
    NOT_CONNECTED
}
