using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    /// <summary>
    /// Body of the register-device call: the device and its push channel.
    /// </summary>
    public class RegisterDeviceRequest
    {
        [JsonPropertyName("deviceId")]
        public string? DeviceId { get; set; }

        [JsonPropertyName("deviceType")]
        public string? DeviceType { get; set; }

        [JsonPropertyName("deviceInfo")]
        public string? DeviceInfo { get; set; }

        [JsonPropertyName("channelUri")]
        public string? ChannelUri { get; set; }
    }
}
