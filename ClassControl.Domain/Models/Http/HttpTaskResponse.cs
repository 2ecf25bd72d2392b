/*
 * Wraps an HTTP outcome as status, body and error text; for 4xx or 5xx responses it also tries to
 * parse the body into a structured error. The use-case variant adds nothing.
 */
using System.Net;
using System.Text.Json;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Domain.Models.Http;

public class HttpTaskResponse
{
    public HttpStatusCode StatusCode { get; set; }
    public string? Data { get; set; }

    public string? Error { get; set; }

    public HttpErrorResponse? ErrorResponse { get; set; }
    // Helper property for quick error checking
    public bool HasError => !string.IsNullOrEmpty(Error);
    /// <summary>
    /// Needs both no error text and a 2xx code: 204 with no error is success, while 200 with error
    /// text, or 500 without it, is not.
    /// </summary>
    public bool IsSuccess => !HasError && ((int)StatusCode >= 200 && (int)StatusCode < 300);

    public HttpTaskResponse(HttpStatusCode statusCode, string? data = null, string? error = null)
    {
        StatusCode = statusCode;
        Data = data;
        Error = error;

        // Automatically deserialize error response if this is an error
        if ((int)statusCode >= 400 && !string.IsNullOrEmpty(data))
        {
            try
            {
                ErrorResponse = JsonSerializer.Deserialize<HttpErrorResponse>(data);
            }
            catch
            {
                // Ignore deserialization errors, ErrorResponse remains null
            }
        }
    }
}

public class HttpUseCaseResponse : HttpTaskResponse
{
    public HttpUseCaseResponse(HttpStatusCode statusCode, string? data = null, string? error = null)
    : base(statusCode, data, error) { }
}
