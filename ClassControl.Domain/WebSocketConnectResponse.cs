using System.Net;

/// <summary>
/// Represents the response from a WebSocket connection attempt.
/// Indicates whether the connection was successful and provides additional error information if needed.
/// </summary>
public class WebSocketConnectResponse
{
    // Gets or sets a value indicating whether the WebSocket connection is successfully established.
    public bool IsConnected;

    // Gets or sets the HTTP status code returned by the server.
    public HttpStatusCode? StatusCode; // status code is returned by server if client receives any error

    // Gets or sets a value indicating whether the final error message is handled by the connection attempt
    public bool IsErrorHandled;

    // Constructor to initialize the properties
    public WebSocketConnectResponse(bool isConnected, HttpStatusCode? statusCode = null, bool isErrorHandled = false)
    {
        // Public fields rather than properties. StatusCode stays null unless one is passed, and
        // IsErrorHandled stays false unless the caller sets it.
        IsConnected = isConnected;
        StatusCode = statusCode;
        IsErrorHandled = isErrorHandled;
    }
}
