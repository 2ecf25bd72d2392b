/*
 * Base payload with one string eventTypeValue. The empty subclasses below add no fields and exist
 * as distinct types that can be chosen per event key.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl;

public class StringEvent : DeviceControlPayload
{
    [JsonPropertyName("eventTypeValue")]
    public string EventTypeValue { get; set; } = null!;
}

public class ScreenSharerEvent : StringEvent
{ }

public class JoinClassEvent : StringEvent
{ }

public class ExtendTimerEvent : StringEvent
{ }

public class ClassroomAddedEvent : StringEvent
{ }

public class ClassroomDeleteEvent : StringEvent
{ }
