using System;
using System.Net.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Interaction.Http.Component
{
    /// <summary>
    /// Fluent builder. Any value never set stays null and is passed to HttpClient unchanged by
    /// Build.
    /// </summary>
    public class HttpClientBuilder
    {
        private string _baseUrl;
        /// <summary>
        /// Null means no timeout was set. A TimeSpan is stored as given, with no range check.
        /// </summary>
        private TimeSpan? _timeout;
        private HttpHeaderBuilder _defaultHeadersBuilder;

        /// <summary>
        /// Sets the base URL for all HTTP requests made with this client
        /// </summary>
        /// <param name="baseUrl">Base URL (e.g., https://api.example.com)</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder BaseUrl(string baseUrl)
        {
            _baseUrl = baseUrl;
            return this;
        }

        /// <summary>
        /// Sets the default timeout for HTTP requests
        /// </summary>
        /// <param name="timeout">Timeout duration</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder Timeout(TimeSpan timeout)
        {
            _timeout = timeout;
            return this;
        }

        /// <summary>
        /// Sets the default timeout for HTTP requests in seconds
        /// </summary>
        /// <param name="timeoutSeconds">Timeout in seconds</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder Timeout(int timeoutSeconds)
        {
            // Whole seconds only. For example, 30 becomes 00:00:30. Zero and negative values are
            // stored as they are.
            _timeout = TimeSpan.FromSeconds(timeoutSeconds);
            return this;
        }

        /// <summary>
        /// Sets the default headers cache for HTTP requests made with this client
        /// </summary>
        /// <param name="headerBuilder">HttpHeaderBuilder instance</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder DefaultHeaders(HttpHeaderBuilder headerBuilder)
        {
            // Replaces any builder that DefaultContentType, DefaultAuthorization or
            // AddCustomHeader created earlier, which drops their values. Call this first when
            // combining them.
            _defaultHeadersBuilder = headerBuilder;
            return this;
        }

        /// <summary>
        /// Sets the default Content-Type for all HTTP requests made with this client
        /// </summary>
        /// <param name="contentType">Content type (e.g., "application/json", "application/xml")</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder DefaultContentType(string contentType)
        {
            // Created lazily so the helper methods work without DefaultHeaders. When a builder was
            // passed in, it is changed in place, so callers sharing that builder see the change
            // too.
            if (_defaultHeadersBuilder == null)
            {
                _defaultHeadersBuilder = new HttpHeaderBuilder();
            }
            _defaultHeadersBuilder.ContentType(contentType);
            return this;
        }

        /// <summary>
        /// Sets the default Authorization header for all HTTP requests made with this client
        /// </summary>
        /// <param name="authorization">Authorization value (e.g., "Bearer token", "Basic credentials")</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder DefaultAuthorization(string authorization)
        {
            if (_defaultHeadersBuilder == null)
            {
                _defaultHeadersBuilder = new HttpHeaderBuilder();
            }
            _defaultHeadersBuilder.Authorization(authorization);
            return this;
        }

        /// <summary>
        /// Adds a custom default header that will be included in all HTTP requests made with this client
        /// </summary>
        /// <param name="key">Header name</param>
        /// <param name="value">Header value</param>
        /// <returns>HttpClientBuilder instance for method chaining</returns>
        public HttpClientBuilder AddCustomHeader(string key, string value)
        {
            if (_defaultHeadersBuilder == null)
            {
                _defaultHeadersBuilder = new HttpHeaderBuilder();
            }
            _defaultHeadersBuilder.AddHeader(key, value);
            return this;
        }

        /// <summary>
        /// Builds and returns the configured HttpClient instance
        /// </summary>
        /// <returns>Configured HttpClient instance</returns>
        public HttpClient Build()
        {
            // Null when no header method was called, so the client then gets no default headers at
            // all.
            HttpHeader defaultHeaders = _defaultHeadersBuilder?.Build();

            // Each Build call makes a new client from the current settings. The builder can be
            // changed and built again.
            return new HttpClient(_baseUrl, _timeout, defaultHeaders);
        }
    }
}
