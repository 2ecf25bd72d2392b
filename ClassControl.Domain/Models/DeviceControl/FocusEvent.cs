/*
 * Focus payload whose eventTypeValue arrives as a string holding nested JSON. EventTypeValue
 * parses that string into FocusData on every read.
 */
using System.Text.Json.Serialization;
using ClassControl.Common;

namespace ClassControl.Domain.Models.DeviceControl;

public class FocusEvent : DeviceControlPayload
{
    [JsonPropertyName("eventTypeValue")]
    public string EventTypeValueString { get; set; } = null!;

    [JsonIgnore]
    public FocusData EventTypeValue
    {
        // Returns an empty FocusData when the string is null or empty, when it deserializes to
        // null, or when it is malformed. A parse error is logged rather than thrown.
        get
        {
            if (string.IsNullOrEmpty(EventTypeValueString))
            {
                return new FocusData();
            }
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<FocusData>(EventTypeValueString) ?? new FocusData();
            }
            catch (Exception ex)
            {
                Logger.E("Json deserialize exception " + ex.Message);
                return new FocusData();
            }
        }
    }
}
