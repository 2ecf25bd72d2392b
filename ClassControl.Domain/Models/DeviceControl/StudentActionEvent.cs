/*
 * JSON message model whose type defaults to STUDENT_UPDATE. It identifies the sender, class and
 * participation code and carries an event key-value pair, optional operation and target user ids,
 * and a list of receiver ids.
 */
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.DeviceControl;

namespace ClassControl.Domain.Models.DeviceControl
{
    public class StudentActionEvent
    {
        [JsonPropertyName("type")]
        public string Type { get; set; } = "STUDENT_UPDATE";

        [JsonPropertyName("senderId")]
        public string SenderId { get; set; } = string.Empty;

        [JsonPropertyName("classId")]
        public string ClassId { get; set; } = string.Empty;

        /// <summary>
        /// OperationId and TargetUserId are nullable and stay null unless set. The other strings
        /// default to empty, and ReceiverIds defaults to an empty list.
        /// </summary>
        [JsonPropertyName("operationId")]
        public string? OperationId { get; set; }
        [JsonPropertyName("participationCode")]
        public string ParticipationCode { get; set; } = string.Empty;

        [JsonPropertyName("eventTypeKey")]
        public string EventTypeKey { get; set; } = string.Empty;

        [JsonPropertyName("eventTypeValue")]
        public string EventTypeValue { get; set; } = string.Empty;

        [JsonPropertyName("targetUserId")]
        public string? TargetUserId { get; set; }

        [JsonPropertyName("receiverIds")]
        public List<string> ReceiverIds { get; set; } = new List<string>();
    }
}
