using System;
using System.Collections.Generic;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Interaction.Http.Component
{
    /// <summary>
    /// Collects header values. Nothing is checked or combined until Build, so the setters can be
    /// called in any order and repeated; the last value wins.
    /// </summary>
    public class HttpHeaderBuilder
    {
        private const string KEY_CONTENT_TYPE = "Content-Type";
        private const string KEY_ACCEPT = "Accept";
        private const string KEY_AUTHORIZATION = "Authorization";
        private const string CONTENT_TYPE_JSON = "application/json";
        
        private string _contentType;
        private string _accept;
        private string _authorization;
        private Dictionary<string, string> _customHeaders;

        /// <summary>
        /// Sets the Content-Type header for the HTTP request
        /// </summary>
        /// <param name="contentType">Content type (e.g., "application/json", "application/xml")</param>
        /// <returns>HttpHeaderBuilder instance for method chaining</returns>
        public HttpHeaderBuilder ContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }

        /// <summary>
        /// Sets the Accept header for the HTTP request
        /// </summary>
        /// <param name="accept">Accepted content type</param>
        /// <returns>HttpHeaderBuilder instance for method chaining</returns>
        public HttpHeaderBuilder Accept(string accept)
        {
            _accept = accept;
            return this;
        }

        /// <summary>
        /// Sets the Authorization header for the HTTP request
        /// </summary>
        /// <param name="authorization">Authorization value (e.g., "Bearer token", "Basic credentials")</param>
        /// <returns>HttpHeaderBuilder instance for method chaining</returns>
        public HttpHeaderBuilder Authorization(string authorization)
        {
            _authorization = authorization;
            return this;
        }


        /// <summary>
        /// Adds a custom header to the HTTP request
        /// </summary>
        /// <param name="key">Header name</param>
        /// <param name="value">Header value</param>
        /// <returns>HttpHeaderBuilder instance for method chaining</returns>
        public HttpHeaderBuilder AddHeader(string key, string value)
        {
            // Null, empty or whitespace names are dropped without error. Values are not checked,
            // so null or empty values are kept.
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Case-insensitive, so "x-id" followed by "X-Id" leaves one entry holding the
                // later value.
                _customHeaders ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _customHeaders[key] = value;
            }
            return this;
        }

        /// <summary>
        /// Builds and returns the HTTP headers as a HttpHeader object
        /// </summary>
        /// <returns>HTTP headers as HttpHeader object</returns>
        public HttpHeader Build()
        {
            // Case-insensitive like HTTP header names, so later writes below replace earlier ones
            // whatever their casing.
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            // Add Content-Type header
            if (!string.IsNullOrEmpty(_contentType))
            {
                headers[KEY_CONTENT_TYPE] = _contentType;
            }
            
            // Add Accept header
            if (!string.IsNullOrEmpty(_accept))
            {
                headers[KEY_ACCEPT] = _accept;
            }
            
            // Add Authorization header
            if (!string.IsNullOrEmpty(_authorization))
            {
                headers[KEY_AUTHORIZATION] = _authorization;
            }
            
            // Add custom headers
            if (_customHeaders != null)
            {
                // Custom headers are copied last, so AddHeader("content-type", ...) overrides
                // ContentType(...), Accept or Authorization.
                foreach (var kvp in _customHeaders)
                {
                    headers[kvp.Key] = kvp.Value;
                }
            }
            
            return new HttpHeader(headers);
        }
    }
}
