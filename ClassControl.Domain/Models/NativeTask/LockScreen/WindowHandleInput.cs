namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// Input model for getting window handle
/// </summary>
public class WindowHandleInput
{
    /// <summary>
    /// Whether to use the application's own window
    /// </summary>
    public bool UseApplicationWindow { get; set; } = true;

    /// <summary>
    /// Existing window handle (if provided externally)
    /// </summary>
    public nint ExistingHandle { get; set; } = nint.Zero;
}
