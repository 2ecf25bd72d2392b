/*
 * Result of a native use case: a success flag plus an optional error message that defaults to
 * null.
 */
namespace ClassControl.Domain.Models.ClassControl;

public class NativeUseCaseOutput
{
    public bool IsSuccess { get; set; }

    public string? ErrorMessage { get; set; }

    public NativeUseCaseOutput(bool isSuccess, string? errorMessage = null)
    {
        IsSuccess = isSuccess;
        ErrorMessage = errorMessage;
    }
}
