/*
 * Immutable pair of a status code and optional raw response text, both set by the constructor.
 */
using System.Net;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Domain.Models.Http
{
    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; }
        public string? data { get; }

        public HttpResponse(HttpStatusCode statusCode, string? data = null)
        {
            StatusCode = statusCode;
            this.data = data;
        }
    }
}
