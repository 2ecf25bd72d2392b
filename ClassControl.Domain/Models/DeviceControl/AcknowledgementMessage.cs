using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl;

/// <summary>
/// Acknowledgement that the student sends back over the WebSocket for a teacher operation.
/// </summary>
public class AcknowledgementMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = string.Empty;

    [JsonPropertyName("classId")]
    public string ClassId { get; set; } = string.Empty;

    [JsonPropertyName("operationId")]
    public string OperationId { get; set; } = string.Empty;

    [JsonPropertyName("senderId")]
    public string SenderId { get; set; } = string.Empty;

    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;
}
