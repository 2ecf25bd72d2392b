namespace ClassControl.Domain.Models
{
    /// <summary>
    /// An application that runs, or that has the foreground, on this device.
    /// </summary>
    public class RunningAppInfo
    {
        public string? ProcessName { get; set; }
    }

    /// <summary>
    /// The application that has the foreground.
    /// </summary>
    public class ForegroundAppInfo : RunningAppInfo
    {
    }

    /// <summary>
    /// What changed in the list of running applications.
    /// </summary>
    public enum RunningAppChangeType
    {
        Added,
        Removed
    }

    /// <summary>
    /// A remote-control request received over the LiveKit data channel.
    /// </summary>
    public class RemoteControlRequestData
    {
    }

    /// <summary>
    /// The "data" of a remote-control answer.
    /// </summary>
    public class RemoteControlResponseData
    {
    }

    /// <summary>
    /// A pointer event handed to a gesture recognizer.
    /// </summary>
    public class PointerEventData
    {
    }
}
