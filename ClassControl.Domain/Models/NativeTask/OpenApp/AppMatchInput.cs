namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Input structure for app matching task (domain)
/// </summary>
public class AppMatchInput
{
    /// <summary>
    /// Gets or sets the app name to match
    /// </summary>
    public string AppName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of installed apps to search from
    /// </summary>
    public List<AppInfo> InstalledApps { get; set; } = new();
}
