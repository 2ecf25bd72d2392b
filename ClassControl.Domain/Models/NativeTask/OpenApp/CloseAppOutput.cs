namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Domain model for close application output
/// </summary>
public class CloseAppOutput
{
    /// <summary>
    /// Gets or sets whether the application was successfully closed
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets any error message if the operation failed
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
}
