namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// Output model for window handle operations
/// </summary>
public class WindowHandleOutput
{
    /// <summary>
    /// The retrieved window handle
    /// </summary>
    public nint WindowHandle { get; set; }

    /// <summary>
    /// Whether the operation was successful
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Error message if operation failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Whether the window handle is valid
    /// </summary>
    public bool IsValidHandle => WindowHandle != nint.Zero;

    /// <summary>
    /// Create a successful output
    /// </summary>
    public static WindowHandleOutput Success(nint windowHandle)
    {
        // The handle is not checked here, so IsValidHandle can be false on a successful output.
        return new WindowHandleOutput
        {
            WindowHandle = windowHandle,
            IsSuccess = true
        };
    }

    /// <summary>
    /// Create a failed output
    /// </summary>
    public static WindowHandleOutput Failure(string errorMessage)
    {
        // A failure always carries a zero handle, so IsValidHandle is false.
        return new WindowHandleOutput
        {
            WindowHandle = nint.Zero,
            IsSuccess = false,
            ErrorMessage = errorMessage
        };
    }
}
