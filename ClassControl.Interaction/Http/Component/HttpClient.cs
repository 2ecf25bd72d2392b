/*
 * Wraps a System.Net.Http.HttpClient whose base URL, timeout and default headers are fixed at
 * construction. SendAsync has CreateHttpRequestMessage turn an HttpRequest into a request message,
 * sends it, reads the body as text and returns the status and body as an HttpResponse. Any
 * exception raised while building, sending or reading is caught and returned as a 500 response
 * instead. Dispose releases the inner client, after which sends fail.
 */
using System;
using ClassControl.Common;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using HttpMethod = System.Net.Http.HttpMethod;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Interaction.Http.Component
{
    public class HttpClient
    {
        private readonly System.Net.Http.HttpClient _client;
        private readonly string _baseUrl;
        private readonly TimeSpan _timeout;
        
        /// <summary>
        /// Gets the base URL for the HTTP client
        /// </summary>
        public string BaseUrl => _baseUrl;
        
        /// <summary>
        /// Gets the timeout duration for HTTP requests
        /// </summary>
        public TimeSpan Timeout => _timeout;

        public HttpClient(string baseUrl = null, TimeSpan? timeout = null, HttpHeader defaultHeaders = null)
        {
            _baseUrl = baseUrl;
            // With no timeout given, the limit is 30 seconds, and it applies to every send through
            // this instance.
            _timeout = timeout ?? TimeSpan.FromSeconds(30);
            
            _client = new System.Net.Http.HttpClient
            {
                Timeout = _timeout
            };
            
            // Add default headers if provided
            if (defaultHeaders?.Headers != null)
            {
                foreach (var header in defaultHeaders.Headers)
                {
                    // TryAddWithoutValidation skips format checks; a header that the
                    // request-header collection refuses, such as Content-Type, returns false and
                    // is dropped silently.
                    _client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
        }

        public async Task<HttpResponse> SendAsync(HttpRequest request)
        {
            try
            {
                var startTime = DateTime.UtcNow;
                
                // Create HTTP request message
                var httpRequestMessage = CreateHttpRequestMessage(request);
                
                Logger.D($"[HTTPClient] request {httpRequestMessage}");
                
                // Send the request
                var httpResponse = await _client.SendAsync(httpRequestMessage);
                
                Logger.D($"[HTTPClient] response {httpRequestMessage}");
                
                // Read response content
                var responseContent = await httpResponse.Content.ReadAsStringAsync();
                // The elapsed time spans message creation, the send and reading the body.
                var responseTime = DateTime.UtcNow - startTime;
                
                // Convert response headers
                var responseHeaders = new Dictionary<string, string>();
                foreach (var header in httpResponse.Headers)
                {
                    responseHeaders[header.Key] = string.Join(", ", header.Value);
                }
                // Content headers are copied second, so a key present in both collections keeps
                // the content value; multiple values are joined, e.g. "a" and "b" become "a, b".
                foreach (var header in httpResponse.Content.Headers)
                {
                    responseHeaders[header.Key] = string.Join(", ", header.Value);
                }
                
                var httpHeader = new HttpHeader(responseHeaders);
                
                // Return our standardized response
                return new HttpResponse(httpResponse.StatusCode, responseContent);
            }
            catch (Exception ex)
            {
                // An HttpClient timeout surfaces as a TaskCanceledException, so a timed-out call
                // also arrives here and reports 500 with "Error: " plus the message.
                return new HttpResponse(HttpStatusCode.InternalServerError,
                    $"Error: {ex.Message}");
            }
        }

        private HttpRequestMessage CreateHttpRequestMessage(HttpRequest request)
        {
            var method = request.Method;
            
            // Construct full URL
            var fullUrl = string.IsNullOrEmpty(_baseUrl) 
                ? request.Url 
                : _baseUrl.TrimEnd('/') + "/" + request.Url.TrimStart('/');
            
            var requestMessage = new HttpRequestMessage(method, fullUrl);
            
            // Add headers
            if (request.Headers?.Headers != null)
            {
                foreach (var header in request.Headers.Headers)
                {
                    // Request headers go through the same unvalidated add, so Content-Type set
                    // here is refused; the body branch below sets the content type instead.
                    requestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            
            // Add content if body is provided
            if (!string.IsNullOrEmpty(request.Body))
            {
                if (request.ContentType == HttpContentType.FormUrlEncoded.ToStringValue())
                {
                    // The body is parsed as a query string and re-encoded, e.g. "a=1&b=2" becomes
                    // the pairs (a,1) and (b,2); every other content type, including none, is sent
                    // as UTF-8 JSON.
                    var formParams = System.Web.HttpUtility.ParseQueryString(request.Body);
                    var list = new List<KeyValuePair<string, string>>();
                    foreach (var key in formParams.AllKeys)
                    {
                        list.Add(new KeyValuePair<string, string>(key, formParams[key]));
                    }
                    requestMessage.Content = new FormUrlEncodedContent(list);
                }
                else
                {
                    requestMessage.Content = new StringContent(
                        request.Body,
                        Encoding.UTF8,
                        "application/json");
                }
            }
            
            return requestMessage;
        }
        
        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
