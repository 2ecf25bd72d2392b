namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// The main window's state, stored before the lock screen takes it over and used to restore it.
/// </summary>
public class WindowState
{
    public IntPtr WindowHandle { get; set; }

    /// <summary>
    /// Window style and extended style (GWL_STYLE / GWL_EXSTYLE) before the lock
    /// </summary>
    public long Style { get; set; }
    public long ExStyle { get; set; }

    /// <summary>
    /// Window bounds in screen coordinates before the lock
    /// </summary>
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
