/*
 * Payload that reads its URL from the JSON "data" field and is empty when that field is absent.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl;

public class OpenUrlEvent : DeviceControlPayload
{
    [JsonPropertyName("data")]
    public string Url { get; set; } = string.Empty;
}
