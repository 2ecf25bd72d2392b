/*
 * JSON pair of an app and a url, both empty by default. A non-empty app takes precedence, so IsUrl
 * is true only when app is empty and url is not.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.DeviceControl;

public class FocusData
{
    [JsonPropertyName("app")]
    public string App { get; set; } = string.Empty;

    [JsonPropertyName("url")]
    public string Url { get; set; } = string.Empty;

    public bool IsAppData()
    {
        return !string.IsNullOrEmpty(App);
    }

    public bool IsUrl()
    {
        return !IsAppData() && !string.IsNullOrEmpty(Url);
    }
}
