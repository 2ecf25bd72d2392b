/*
 * JSON wrapper whose "content" array deserializes into a list of Classroom.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Classroom;

public class ClassroomsResponse
{
    [JsonPropertyName("content")]
    public List<Classroom> Content { get; set; } = null!;
}
