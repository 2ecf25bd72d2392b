using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Response
{
    public class GetRoomOrderResponse
    {
        /// <summary>
        /// Classroom ID to order preference mapping
        /// </summary>
        [JsonPropertyName("orderPreferenceMap")]
        public Dictionary<string, int> OrderPreferenceMap { get; set; } = new();
    }
}
