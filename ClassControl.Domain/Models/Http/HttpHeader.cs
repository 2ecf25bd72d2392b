/*
 * Holds well-known header names and content-type values, plus a per-request header map.
 */
using System;
using System.Collections.Generic;

namespace ClassControl.Domain.Models.Http;

public class HttpHeader
{
    public const string KEY_CONTENT_TYPE = "Content-Type";
    public const string KEY_ACCEPT = "Accept";
    public const string KEY_AUTHORIZATION = "Authorization";

    // Value
    public const string CONTENT_TYPE_JSON = "application/json";
    public const string CONTENT_TYPE_FORM_ENCODED = "application/x-www-form-urlencoded";

    public Dictionary<string, string> Headers { get; }

    /// <summary>
    /// A null map is replaced by a case-insensitive one; a supplied map keeps its own key comparer.
    /// </summary>
    public HttpHeader(Dictionary<string, string> headers)
        => Headers = headers ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
