/*
 * JSON shape that pairs an integer icon id with an integer icon colour id.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Classroom;

public class ClassroomIcon
{
    [JsonPropertyName("iconId")]
    public int IconId { get; set; }

    [JsonPropertyName("iconColorId")]
    public int IconColorId { get; set; }
}
