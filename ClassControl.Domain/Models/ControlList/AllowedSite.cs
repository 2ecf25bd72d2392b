/*
 * JSON record for an allowed site, holding its id, site URL and creation time under camelCase
 * keys.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.ControlList
{
    public class AllowedSite
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("siteUrl")]
        public string SiteUrl { get; set; } = null!;

        [JsonPropertyName("createdAt")]
        public DateTime CreatedAt { get; set; }
    }
}
