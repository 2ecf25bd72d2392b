/*
 * Leave-request payload that keeps eventTypeValue as raw text and exposes it as an
 * AskToLeaveRequestState on each read.
 */
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.DeviceControl;


namespace ClassControl.Domain.Models.DeviceControl;

public class LeaveRequestEvent : DeviceControlPayload
{
    [JsonPropertyName("eventTypeValue")]
    public string? EventTypeValueString { get; set; }

    [JsonIgnore]
    public AskToLeaveRequestState EventTypeValue
    {
        // Null, empty or unrecognised text maps to DEFAULT. Parsing ignores case, so "default" and
        // "DEFAULT" give the same value.
        get
        {
            if (string.IsNullOrEmpty(EventTypeValueString))
            {
                return AskToLeaveRequestState.DEFAULT;
            }

            if (Enum.TryParse<AskToLeaveRequestState>(EventTypeValueString, true, out var result))
            {
                return result;
            }

            return AskToLeaveRequestState.DEFAULT;
        }
    }
}
