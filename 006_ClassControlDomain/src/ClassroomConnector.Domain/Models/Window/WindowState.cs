namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// The main window's state, stored before the lock screen takes it over and used to restore it.
/// </summary>
public class WindowState
{
    public IntPtr WindowHandle { get; set; }
}
