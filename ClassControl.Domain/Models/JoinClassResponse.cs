using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Answer of the join-class call: the LiveKit room and the token to enter it.
    /// </summary>
    public class JoinClassResponse
    {
        [JsonPropertyName("classroomId")]
        public string? ClassroomId { get; set; }

        [JsonPropertyName("token")]
        public string? Token { get; set; }

        [JsonPropertyName("url")]
        public string? Url { get; set; }

        [JsonPropertyName("roomName")]
        public string? roomName { get; set; }
    }
}
