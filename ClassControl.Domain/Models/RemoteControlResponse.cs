/*
 * Defines JSON shapes for a remote control reply and for keyboard modifier flags, with camelCase
 * wire names set through JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models
{
    public class ModifiersObject
    {
        [JsonPropertyName("shiftKey")]
        public bool ShiftKey { get; set; }

        [JsonPropertyName("ctrlKey")]
        public bool CtrlKey { get; set; }

        [JsonPropertyName("altKey")]
        public bool AltKey { get; set; }

        [JsonPropertyName("metaKey")]
        public bool MetaKey { get; set; }
    }

    public class RemoteControlResponse
    {
        /// <summary>
        /// Defaults to the fixed type tag, so a new instance serializes with it unless overwritten.
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; } = "remote-control-response";

        [JsonPropertyName("data")]
        public RemoteControlResponseData Data { get; set; } = new RemoteControlResponseData();
    }
}
