
namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Output structure for app discovery task (domain)
/// </summary>
public class AppDiscoveryOutput
{
    /// <summary>
    /// Gets or sets the discovered applications
    /// </summary>
    public List<AppInfo> Applications { get; set; } = new();
}
