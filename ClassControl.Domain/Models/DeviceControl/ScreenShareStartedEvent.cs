/*
 * Payload holding a screen sharer id and a class id as strings. The converter also uses it for
 * screen-share ended and stop events.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class ScreenShareStartedEvent : DeviceControlPayload
    {
        [JsonPropertyName("screenSharerId")]
        public string ScreenSharerId { get; set; } = null!;

        [JsonPropertyName("classId")]
        public string ClassId { get; set; } = null!;
    }
}
