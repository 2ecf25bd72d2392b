/*
 * Adds a nullable class id, read from the JSON field "classId", to the device-control payload.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class AutoJoinClassroomEvent : DeviceControlPayload
    {
        [JsonPropertyName("classId")]
        public string? ClassId { get; set; }
    }
}
