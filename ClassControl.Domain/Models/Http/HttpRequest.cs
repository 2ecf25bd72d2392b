/*
 * Immutable description of an outgoing HTTP request, filled once by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ClassControl.Domain.Models.Http;

public class HttpRequest
{
    public HttpMethod Method { get; }
    public string Url { get; }
    public HttpHeader Headers { get; }
    public string? Body { get; }
    public string ContentType { get; }
    public TimeSpan Timeout { get; }

    public HttpRequest(
        HttpMethod method,
        string url,
        HttpHeader? headers = null,
        string? body = null,
        TimeSpan? timeout = null,
        string contentType = "")
    {
        Method = method;
        // Url is required and throws when null; missing headers become an empty map, the timeout
        // defaults to 30 seconds and the content type to an empty string.
        Url = url ?? throw new ArgumentNullException(nameof(url));
        Headers = headers ?? new HttpHeader(new Dictionary<string, string>());
        Body = body;
        Timeout = timeout ?? TimeSpan.FromSeconds(30);
        ContentType = contentType;
    }
}
