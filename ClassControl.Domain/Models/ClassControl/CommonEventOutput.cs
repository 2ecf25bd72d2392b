/*
 * Carries an operation result: a success flag with optional error text, HTTP status code and error
 * code. The constructor defaults the status to OK and both error fields to null.
 */
using System.Net;

namespace ClassControl.Domain.Models.ClassControl;

public class CommonEventOutput
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public string? ErrorCode { get; set; }

    public CommonEventOutput(bool isSuccess, string? errorMessage = null, HttpStatusCode statusCode = HttpStatusCode.OK, string? errorCode = null)
    {
        IsSuccess = isSuccess;
        ErrorMessage = errorMessage;
        StatusCode = statusCode;
        ErrorCode = errorCode;
    }
}
