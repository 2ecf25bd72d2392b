/*
 * Payload carrying the onlineParticipants string list, which stays an empty list when the key is
 * absent.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class OnlineParticipantSyncEvent : DeviceControlPayload
    {
        [JsonPropertyName("onlineParticipants")]
        public List<string> OnlineParticipants { get; set; } = new List<string>();
    }
}
