using System.Diagnostics;

namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Output structure for app launch task (domain)
/// </summary>
public class AppLaunchOutput
{
    /// <summary>
    /// Gets or sets the window handle of the launched application
    /// </summary>
    public IntPtr WindowHandle { get; set; } = IntPtr.Zero;

    /// <summary>
    /// Gets or sets the process ID of the launched application
    /// </summary>
    public int ProcessId { get; set; }

    /// <summary>
    /// Gets or sets the process instance (transient, for immediate use only)
    /// </summary>
    public Process? Process { get; set; }

    /// <summary>
    /// Gets whether the launch was successful
    /// </summary>
    public bool IsSuccess => ProcessId > 0 || WindowHandle != IntPtr.Zero;
}
