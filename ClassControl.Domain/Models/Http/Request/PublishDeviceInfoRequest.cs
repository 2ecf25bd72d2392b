/*
 * Carries the device's product name, sent as the JSON field "productName".
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class PublishDeviceInfoRequest
    {
        [JsonPropertyName("productName")]
        public string? ProductName { get; set; }
    }
}
