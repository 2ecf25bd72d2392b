namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Output structure for app matching task (domain)
/// </summary>
public class AppMatchOutput
{
    /// <summary>
    /// Gets or sets the best matching application
    /// </summary>
    public AppMatchInfo? BestMatch { get; set; }
}
