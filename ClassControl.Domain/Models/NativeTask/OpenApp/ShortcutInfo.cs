namespace ClassControl.Domain.Models.NativeTask.OpenApp;

/// <summary>
/// Shortcut information structure
/// </summary>
public class ShortcutInfo
{
    /// <summary>
    /// Gets or sets the display name for the application
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the full path to the target executable
    /// </summary>
    public string? TargetPath { get; set; }

    /// <summary>
    /// Gets or sets the description/comment
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the working directory
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Gets or sets the publisher/company name
    /// </summary>
    public string? PublisherName { get; set; }
}
