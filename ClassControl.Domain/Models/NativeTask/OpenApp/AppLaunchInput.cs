namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Input structure for app launch task (domain)
/// </summary>
public class AppLaunchInput
{
    /// <summary>
    /// Gets or sets the application to launch
    /// </summary>
    public AppInfo? App { get; set; }
}
