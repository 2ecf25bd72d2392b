namespace ClassControl.Domain.Models.NativeTask.LockScreen;

/// <summary>
/// Output model for window operations (hide/unhide)
/// </summary>
public class WindowOperationOutput
{
    /// <summary>
    /// Whether the operation was successful
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Error message if operation failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Additional information about the operation
    /// </summary>
    public string? AdditionalInfo { get; set; }

    /// <summary>
    /// Create a successful output
    /// </summary>
    public static WindowOperationOutput Success(string? additionalInfo = null)
    {
        // ErrorMessage stays null on success.
        return new WindowOperationOutput
        {
            IsSuccess = true,
            AdditionalInfo = additionalInfo
        };
    }

    /// <summary>
    /// Create a failed output
    /// </summary>
    public static WindowOperationOutput Failure(string errorMessage)
    {
        // A null message is stored as given, so test IsSuccess instead of ErrorMessage.
        // AdditionalInfo stays null on failure.
        return new WindowOperationOutput
        {
            IsSuccess = false,
            ErrorMessage = errorMessage
        };
    }
}
