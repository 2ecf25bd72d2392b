/*
 * JSON record for an allowed app, holding its id, package name and creation time under camelCase
 * keys.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.ControlList;

public class AllowedApp
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("packageName")]
    public string PackageName { get; set; } = null!;

    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }
}
