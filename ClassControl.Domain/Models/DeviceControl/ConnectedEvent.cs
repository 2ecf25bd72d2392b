/*
 * Shapes the payload of a connected event: the user's current state and the class policy, both
 * read from nested objects with upper-case keys. Every user-state entry is kept as raw text, so
 * callers must parse flags such as MUTE or LOCK themselves.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class ConnectedEvent : DeviceControlPayload
    {
        [JsonPropertyName("userState")]
        public ConnectedUserState? UserState { get; set; }

        [JsonPropertyName("classPolicy")]
        public ConnectedClassPolicy? ClassPolicy { get; set; }
    }
    public class ConnectedUserState
    {
        [JsonPropertyName("MUTE")]
        public string? Mute { get; set; }

        [JsonPropertyName("HAND_RAISE")]
        public string? HandRaise { get; set; }

        [JsonPropertyName("CLASS_STATUS")]
        public string? ClassStatus { get; set; }

        [JsonPropertyName("FOCUS")]
        public string? Focus { get; set; }

        [JsonPropertyName("FULL_NAME")]
        public string? FullName { get; set; }

        [JsonPropertyName("LOCK")]
        public string? Lock { get; set; }

        [JsonPropertyName("RUNNING_APPS")]
        public string? RunningApps { get; set; }

        [JsonPropertyName("SCREEN_SHARER_ID")]
        public string? ScreenSharerId { get; set; }

        [JsonPropertyName("SCREEN_SHARE")]
        public string? ScreenShare { get; set; }
    }

    public class ConnectedClassPolicy
    {
        /// <summary>
        /// Unlike the user-state MUTE, this binds to bool, so the JSON must hold true or false
        /// rather than a quoted string for default deserialization to succeed.
        /// </summary>
        [JsonPropertyName("MUTE")]
        public bool Mute { get; set; }

        [JsonPropertyName("SCREEN_SHARE")]
        public string? SCREENSHARE { get; set; }

        [JsonPropertyName("SCREEN_SHARER_ID")]
        public string? ScreenSharerId { get; set; }
    }
}
