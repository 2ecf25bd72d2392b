using System;
using System.Net.Http;
using System.Text.Json;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Interaction.Http.Component
{
    public class HttpRequestBuilder
    {
        private HttpMethod _method;
        private string _url;
        private HttpHeaderBuilder _headerBuilder;
        private string _body;
        private TimeSpan? _timeout;
        private string _contentType;

        /// <summary>
        /// Sets the HTTP method (GET, POST, PUT, PATCH, DELETE)
        /// </summary>
        /// <param name="method">HTTP method</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Method(HttpMethod method)
        {
            _method = method;
            return this;
        }

        /// <summary>
        /// Sets the URL for the HTTP request
        /// </summary>
        /// <param name="url">Target URL</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Url(string url)
        {
            _url = url;
            return this;
        }

        /// <summary>
        /// Sets the HTTP headers builder for the request
        /// </summary>
        /// <param name="headerBuilder">HttpHeaderBuilder instance</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Headers(HttpHeaderBuilder headerBuilder)
        {
            _headerBuilder = headerBuilder;
            return this;
        }

        /// <summary>
        /// Sets the request body content
        /// </summary>
        /// <param name="body">Request body content</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Body(string body)
        {
            _body = body;
            return this;
        }

        /// <summary>
        /// Sets the request timeout
        /// </summary>
        /// <param name="timeout">Timeout duration</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Timeout(TimeSpan timeout)
        {
            _timeout = timeout;
            return this;
        }

        /// <summary>
        /// Sets the request timeout in seconds
        /// </summary>
        /// <param name="timeoutSeconds">Timeout in seconds</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Timeout(int timeoutSeconds)
        {
            _timeout = TimeSpan.FromSeconds(timeoutSeconds);
            return this;
        }

        /// <summary>
        /// Serializes a JSON object to be sent as the request body
        /// </summary>
        /// <param name="jsonObject">Object to serialize as JSON</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder JsonObject(object jsonObject)
        {
            _body = JsonSerializer.Serialize(jsonObject);
            if (_headerBuilder == null)
            {
                _headerBuilder = new HttpHeaderBuilder();
            }

            _headerBuilder.ContentType("application/json");
            _contentType = "application/json";
            return this;
        }

        public HttpRequestBuilder ContentType(string contentType)
        {
            if (_headerBuilder == null)
            {
                _headerBuilder = new HttpHeaderBuilder();
            }
            _headerBuilder.ContentType(contentType);
            _contentType = contentType;
            return this;
        }

        public HttpRequestBuilder Accept(string acceptType)
        {
            if (_headerBuilder == null)
            {
                _headerBuilder = new HttpHeaderBuilder();
            }
            _headerBuilder.Accept(acceptType);
            return this;
        }

        /// <summary>
        /// Sets the Authorization header for the request
        /// </summary>
        /// <param name="authorization">Authorization value (e.g., "Bearer token", "Basic credentials")</param>
        /// <returns>HttpRequestBuilder instance for method chaining</returns>
        public HttpRequestBuilder Authorization(string authorization)
        {
            if (_headerBuilder == null)
            {
                _headerBuilder = new HttpHeaderBuilder();
            }
            _headerBuilder.Authorization(authorization);
            return this;
        }

        /// <summary>
        /// Builds and returns the configured HttpRequest instance
        /// </summary>
        /// <returns>HttpRequest object with all configured properties</returns>
        public HttpRequest Build()
        {
            HttpHeader httpHeader = _headerBuilder?.Build();
            return new HttpRequest(_method, _url, httpHeader, _body, _timeout, _contentType);
        }
    }
}
