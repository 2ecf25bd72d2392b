/*
 * Turns a payload's textual flag into a bool; hand-raise, mute and lock events reuse this parsing
 * and add no fields of their own.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class BooleanEvent : DeviceControlPayload
    {
        [JsonPropertyName("eventTypeValue")]
        public string? EventTypeValueString { get; set; }

        [JsonIgnore]
        public bool EventTypeValue
        {
            get
            {
                if (string.IsNullOrEmpty(EventTypeValueString))
                    return false;

                // Matches ON, TRUE, YES or 1 ignoring case, so "on" is true, while "off", "2" or a
                // missing value is false.
                return EventTypeValueString.Equals("ON", StringComparison.OrdinalIgnoreCase)
                    || EventTypeValueString.Equals("TRUE", StringComparison.OrdinalIgnoreCase)
                    || EventTypeValueString.Equals("YES", StringComparison.OrdinalIgnoreCase)
                    || EventTypeValueString.Equals("1", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class HandRaiseEvent : BooleanEvent { }

    public class MuteEvent : BooleanEvent { }

    public class LockEvent : BooleanEvent { }
}
