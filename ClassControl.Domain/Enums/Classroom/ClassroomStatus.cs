/*
 * Classroom lifecycle status, written to JSON as a name rather than a number by
 * JsonStringEnumConverter.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Enums.Classroom;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ClassroomStatus
{
    [JsonPropertyName("CREATED")] Created,
    [JsonPropertyName("INPROGRESS")] InProgress,
    [JsonPropertyName("FINISHED")] Finished
}
