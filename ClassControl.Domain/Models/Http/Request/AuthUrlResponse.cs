/*
 * Holds the authorization URL read from the JSON field "authorization_url".
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class AuthUrlResponse
    {
        [JsonPropertyName("authorization_url")]
        public string? AuthorizationUrl { get; set; }
    }
}
