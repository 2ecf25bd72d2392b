/*
 * Custom System.Text.Json converter for DeviceControlEvent messages shaped as an object with a
 * "type" string and a "payload" object. Reading parses the whole value, records the raw type, and
 * then chooses the concrete payload class. That choice is made first by the top-level type and,
 * for every other type, by the payload's own eventTypeKey. Each branch deserializes the payload's
 * raw text again with the same options and falls back to an empty instance when that yields null.
 * Writing always emits type STATE_UPDATE, with the payload written under its runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.DeviceControl;

namespace ClassControl.Domain.Models.DeviceControl;

public class DeviceControlEventConverter : JsonConverter<DeviceControlEvent>
{
    public override DeviceControlEvent Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var controlEvent = new DeviceControlEvent();
        // ParseValue consumes the whole current JSON value from the reader, as a converter's Read
        // must. The document stays alive until the payload has been deserialized from its raw
        // text.
        using (var doc = JsonDocument.ParseValue(ref reader))
        {
            var root = doc.RootElement;

            string type = string.Empty;
            // A missing "type" leaves EventTypeString unset and type empty. An empty type fails to
            // parse, becomes Unknown and falls into the default branch.
            if (root.TryGetProperty("type", out var typeEl))
            {
                type = typeEl.GetString() ?? string.Empty;
                controlEvent.EventTypeString = type;
            }

            // When there is no "payload" property, the event is returned with Payload left at its
            // default.
            if (root.TryGetProperty("payload", out var payloadEl))
            {
                DeviceControlPayload? payload;
                // The match against DeviceControlType ignores case, so "connected" selects
                // CONNECTED; a name that matches nothing becomes Unknown.
                var eventTypeEnum = Enum.TryParse<DeviceControlType>(type, true, out var parsedType) ? parsedType : DeviceControlType.Unknown;
                switch (eventTypeEnum)
                {
                    // Connection events and user-state responses share the ConnectedEvent payload
                    // shape.
                    case DeviceControlType.CONNECTED:
                    case DeviceControlType.GET_USER_STATE_RESPONSE:
                        payload = JsonSerializer.Deserialize<ConnectedEvent>(payloadEl.GetRawText(), options) ?? new ConnectedEvent();
                        break;
                    case DeviceControlType.ONLINE_PARTICIPANT_SYNC:
                        payload = JsonSerializer.Deserialize<OnlineParticipantSyncEvent>(payloadEl.GetRawText(), options) ?? new OnlineParticipantSyncEvent();
                        break;
                    // Every other top-level type, Unknown included, is resolved from the payload's
                    // eventTypeKey. A missing or null key is passed on as an empty string.
                    default:
                        var eventTypeKey = string.Empty;
                        if(payloadEl.TryGetProperty("eventTypeKey", out var eventTypeKeyEl))
                        {
                            eventTypeKey = eventTypeKeyEl.GetString() ?? string.Empty;
                        }

                        var eventType = DeviceControlEventTypeConverter.FromString(eventTypeKey);
                        // Several keys share one class: both join keys use JoinClassEvent, and the
                        // screen-share started, ended and stop keys all use
                        // ScreenShareStartedEvent. Any other key falls back to the base
                        // DeviceControlPayload, so only base fields are read.
                        payload = eventType switch
                        {
                            DeviceControlEventType.AUTO_JOIN_CLASSROOM => JsonSerializer.Deserialize<JoinClassEvent>(payloadEl.GetRawText(), options) ?? new JoinClassEvent(),
                            DeviceControlEventType.CONNECT_STUDENT => JsonSerializer.Deserialize<JoinClassEvent>(payloadEl.GetRawText(), options) ?? new JoinClassEvent(),
                            DeviceControlEventType.SCREEN_SHARE_STARTED => JsonSerializer.Deserialize<ScreenShareStartedEvent>(payloadEl.GetRawText(), options) ?? new ScreenShareStartedEvent(),
                            DeviceControlEventType.SCREEN_SHARE_ENDED => JsonSerializer.Deserialize<ScreenShareStartedEvent>(payloadEl.GetRawText(), options) ?? new ScreenShareStartedEvent(),
                            DeviceControlEventType.SCREEN_SHARE_STOP => JsonSerializer.Deserialize<ScreenShareStartedEvent>(payloadEl.GetRawText(), options) ?? new ScreenShareStartedEvent(),
                            DeviceControlEventType.REGISTER => JsonSerializer.Deserialize<RegisterEvent>(payloadEl.GetRawText(), options) ?? new RegisterEvent(),
                            DeviceControlEventType.OPEN_URL => JsonSerializer.Deserialize<OpenUrlEvent>(payloadEl.GetRawText(), options) ?? new OpenUrlEvent(),
                            DeviceControlEventType.FOCUS => JsonSerializer.Deserialize<FocusEvent>(payloadEl.GetRawText(), options) ?? new FocusEvent(),
                            DeviceControlEventType.MUTE => JsonSerializer.Deserialize<MuteEvent>(payloadEl.GetRawText(), options) ?? new MuteEvent(),
                            DeviceControlEventType.LOCK => JsonSerializer.Deserialize<LockEvent>(payloadEl.GetRawText(), options) ?? new LockEvent(),
                            DeviceControlEventType.HAND_RAISE => JsonSerializer.Deserialize<HandRaiseEvent>(payloadEl.GetRawText(), options) ?? new HandRaiseEvent(),
                            DeviceControlEventType.SCREEN_SHARE => JsonSerializer.Deserialize<ScreenShareStateEvent>(payloadEl.GetRawText(), options) ?? new ScreenShareStateEvent(),
                            DeviceControlEventType.SCREEN_SHARER_ID => JsonSerializer.Deserialize<ScreenSharerEvent>(payloadEl.GetRawText(), options) ?? new ScreenSharerEvent(),
                            DeviceControlEventType.CLASS_EXTEND => JsonSerializer.Deserialize<StringEvent>(payloadEl.GetRawText(), options) ?? new StringEvent(),
                            DeviceControlEventType.DISCONNECT => JsonSerializer.Deserialize<LeaveRequestEvent>(payloadEl.GetRawText(), options) ?? new LeaveRequestEvent(),
                            DeviceControlEventType.CLASSROOM_ADDED => JsonSerializer.Deserialize<ClassroomAddedEvent>(payloadEl.GetRawText(), options) ?? new ClassroomAddedEvent(),
                            DeviceControlEventType.CLASSROOM_DELETED => JsonSerializer.Deserialize<ClassroomDeleteEvent>(payloadEl.GetRawText(), options) ?? new ClassroomDeleteEvent(),
                            _ => JsonSerializer.Deserialize<DeviceControlPayload>(payloadEl.GetRawText(), options) ?? new DeviceControlPayload()
                        };
                        break;
                }
                controlEvent.Payload = payload;
            }
        }
        return controlEvent;
    }

    /// <summary>
    /// Ignores value.EventTypeString. The payload is serialized by its runtime type, so subclass
    /// fields are written; serializing by the declared base type would omit them.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DeviceControlEvent value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("type", "STATE_UPDATE");
        writer.WritePropertyName("payload");
        JsonSerializer.Serialize(writer, value.Payload, value.Payload.GetType(), options);
        writer.WriteEndObject();
    }
}
