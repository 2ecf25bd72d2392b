using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class SaveRoomOrderRequest
    {
        /// <summary>
        /// Classroom ID to order preference mapping
        /// </summary>
        [JsonPropertyName("orderPreferenceMap")]
        public Dictionary<string, int> OrderPreferenceMap { get; set; } = new();

        /// <summary>
        /// Timestamp in ISO 8601 format
        /// </summary>
        [JsonPropertyName("timestamp")]
        public string Timestamp { get; set; } = DateTime.UtcNow.ToString("o");
    }
}
