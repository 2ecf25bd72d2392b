namespace ClassControl.Domain.Enums;

/// <summary>
/// Identifies the source that triggered a status refresh request.
/// </summary>
public enum RefreshSource
{
    /// <summary>
    /// Refresh was triggered by the underlying WebSocket reconnection flow after transient connectivity loss.
    /// </summary>
    NetworkReconnect,

    /// <summary>
    /// Refresh was triggered when the host application was launched from the system tray.
    /// </summary>
    TrayLaunch,

    // Names the UI uses for the members above
    RefreshSourceClassLaunch = TrayLaunch
}
