using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Notification
{
    /// <summary>
    /// Represents the payload data for a WNS (Windows Notification Service) push notification.
    /// </summary>
    public class WnsPushPayload
    {
        // Gets or sets the key identifying the event type.
        [JsonPropertyName("eventTypeKey")]
        public string EventTypeKey { get; set; } = string.Empty;

        // Gets or sets the value identifying the event type.
        [JsonPropertyName("eventTypeValue")]
        public string EventTypeValue { get; set; } = string.Empty;

        // Gets or sets the ID of the sender of the notification.
        [JsonPropertyName("senderId")]
        public string SenderId { get; set; } = string.Empty;

        // Gets or sets the class ID associated with the notification.
        [JsonPropertyName("classId")]
        public string ClassId { get; set; } = string.Empty;

        // Gets or sets the participation code related to the notification.
        [JsonPropertyName("participationCode")]
        public string ParticipationCode { get; set; } = string.Empty;
    }
}
