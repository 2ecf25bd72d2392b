/*
 * Defines the device-control message envelope: a type string plus a payload carrying sender,
 * receivers, class, operation and timestamp. Strings from the wire are kept as they are and turned
 * into enums only when read, falling back to Unknown when parsing fails. The timestamp accepts
 * either a JSON number or a numeric string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.DeviceControl;

namespace ClassControl.Domain.Models.DeviceControl
{
    /// <summary>
    /// Reading and writing go through the named converter instead of the default property mapping.
    /// </summary>
    [JsonConverter(typeof(DeviceControlEventConverter))]
    public class DeviceControlEvent
    {
        [JsonPropertyName("type")]
        public string? EventTypeString { get; set; }

        /// <summary>
        /// Parsed case-insensitively on every read; null, or a name that matches no member, gives
        /// Unknown.
        /// </summary>
        [JsonIgnore]
        public DeviceControlType EventType => Enum.TryParse<DeviceControlType>(EventTypeString, true, out var result)
            ? result
            : DeviceControlType.Unknown;

        [JsonPropertyName("payload")]
        public DeviceControlPayload Payload { get; set; } = new();
    }

    public class DeviceControlPayload
    {
        [JsonPropertyName("eventTypeKey")]
        public string? EventTypeKeyString { get; set; }

        [JsonIgnore]
        public DeviceControlEventType EventTypeKey => DeviceControlEventTypeConverter.FromString(EventTypeKeyString ?? string.Empty);

        private long _timestamp;

        [JsonPropertyName("timestamp")]
        public JsonElement TimestampJson
        {
            set
            {
                if (value.ValueKind == JsonValueKind.String)
                {
                    if (long.TryParse(value.GetString(), out var parsed))
                    {
                        _timestamp = parsed;
                    }
                }
                else if (value.ValueKind == JsonValueKind.Number)
                {
                    _timestamp = value.GetInt64();
                }
            }
        }

        [JsonIgnore]
        public long Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        [JsonPropertyName("senderId")]
        public string SenderId { get; set; } = string.Empty;

        [JsonPropertyName("receiverIds")]
        public List<string> ReceiverIds { get; set; } = new();

        [JsonPropertyName("participationCode")]
        public string ParticipationCode { get; set; } = string.Empty;

        [JsonPropertyName("classId")]
        public string ClassId { get; set; } = string.Empty;

        [JsonPropertyName("operationId")]
        public string OperationId { get; set; } = string.Empty;
    }

    public static class DeviceControlEventTypeConverter
    {
        public static DeviceControlEventType FromString(string eventType)
        {
            return Enum.TryParse<DeviceControlEventType>(eventType, true, out var result)
                ? result
                : DeviceControlEventType.Unknown;
        }

        public static string ToString(DeviceControlEventType eventType)
        {
            return eventType.ToString();
        }
    }
}
