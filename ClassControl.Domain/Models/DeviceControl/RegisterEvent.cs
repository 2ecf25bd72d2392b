/*
 * Register payload carrying the userState string array, which is null when the key is absent.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class RegisterEvent : DeviceControlPayload
    {
        [JsonPropertyName("userState")]
        public string[] UserState { get; set; } = null!;
    }
}
