/*
 * JSON model of a class session. It records who started it, its status, its start, actual end and
 * expected end times, whether auto-end is on, and its participants. EndTime is nullable, so an
 * absent endTime leaves it null.
 */
using ClassControl.Domain.Models.Classroom;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.ControlList;

public class Session
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("startedBy")]
    public Guid StartedBy { get; set; }

    [JsonPropertyName("status")]
    public SessionStatus Status { get; set; }

    [JsonPropertyName("startTime")]
    public DateTime StartTime { get; set; }

    [JsonPropertyName("endTime")]
    public DateTime? EndTime { get; set; }

    [JsonPropertyName("expectedEndTime")]
    public DateTime ExpectedEndTime { get; set; }

    [JsonPropertyName("autoEndEnabled")]
    public bool AutoEndEnabled { get; set; }

    [JsonPropertyName("participants")]
    public List<SessionParticipant> Participants { get; set; } = null!;
}
