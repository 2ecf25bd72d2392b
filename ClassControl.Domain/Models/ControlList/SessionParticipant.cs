/*
 * JSON model of one session participant, with a ClassroomStatus and join and leave times. LeftAt
 * is not nullable, so an absent leftAt leaves DateTime.MinValue.
 */
using ClassControl.Domain.Enums.Classroom;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.ControlList;

public class SessionParticipant
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("participantId")]
    public Guid ParticipantId { get; set; }

    [JsonPropertyName("status")]
    public ClassroomStatus Status { get; set; }

    [JsonPropertyName("joinedAt")]
    public DateTime JoinedAt { get; set; }

    [JsonPropertyName("leftAt")]
    public DateTime LeftAt { get; set; }
}
