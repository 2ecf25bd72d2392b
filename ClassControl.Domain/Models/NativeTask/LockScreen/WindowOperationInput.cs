namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// Input model for window operations (hide/unhide)
/// </summary>
public class WindowOperationInput
{
    /// <summary>
    /// Window handle to operate on
    /// </summary>
    public nint WindowHandle { get; set; }

    /// <summary>
    /// Check if window handle is valid
    /// </summary>
    public bool IsValid() => WindowHandle != nint.Zero;

    /// <summary>
    /// Additional parameters for the operation
    /// </summary>
    public WindowOperationParameters Parameters { get; set; } = new();
}

/// <summary>
/// Additional parameters for window operations
/// </summary>
public class WindowOperationParameters
{
    /// <summary>
    /// Whether to force the operation even if window doesn't exist
    /// </summary>
    public bool ForceOperation { get; set; } = false;

    /// <summary>
    /// Whether to store original state before hiding
    /// </summary>
    public bool StoreOriginalState { get; set; } = true;

    /// <summary>
    /// Timeout in milliseconds for the operation
    /// </summary>
    public int TimeoutMs { get; set; } = 5000;
}
