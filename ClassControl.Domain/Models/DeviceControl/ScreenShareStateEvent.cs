/*
 * Screen-share payload that keeps eventTypeValue as raw text and exposes it as a
 * ScreenShareRequestState on each read.
 */
using ClassControl.Domain.Enums.DeviceControl;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl;

public class ScreenShareStateEvent : DeviceControlPayload
{
    [JsonPropertyName("eventTypeValue")]
    public string? EventTypeValueString { get; set; }

    [JsonIgnore]
    public ScreenShareRequestState EventTypeValue
    {
        // Null, empty or unrecognised text maps to DEFAULT. Parsing ignores case, so any casing of
        // a member name selects that member.
        get
        {
            if (string.IsNullOrEmpty(EventTypeValueString))
            {
                return ScreenShareRequestState.DEFAULT;
            }

            if (Enum.TryParse<ScreenShareRequestState>(EventTypeValueString, true, out var result))
            {
                return result;
            }

            return ScreenShareRequestState.DEFAULT;
        }
    }
}
