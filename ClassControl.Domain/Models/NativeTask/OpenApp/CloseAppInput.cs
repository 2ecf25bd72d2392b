namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Domain model for close application input
/// </summary>
public class CloseAppInput
{
    /// <summary>
    /// Gets or sets the application identifier
    /// </summary>
    public string AppId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the window handle of the application to close (if known)
    /// </summary>
    public IntPtr WindowHandle { get; set; }

    /// <summary>
    /// Gets or sets the process ID of the application to close (if known)
    /// </summary>
    public int ProcessId { get; set; }
}
