using ClassControl.Domain.Enums;
using System;

namespace ClassControl.Domain.Models
{
    /// <summary>
    /// Name is required, so every object initializer must set it.
    /// </summary>
    public class AppInfo
    {
        public required string Name { get; set; }
        public string? Path { get; set; }
        public AppType Type { get; set; }
        public string? IconPath { get; set; }

        // Properties for App identification
        public string? PackageFamilyName { get; set; } // Specific for UWP
        public string? AppUserModelId { get; set; } // Specific for UWP
        public string? ProcessName { get; set; } // Process name (without .exe)

        public string? Publisher { get; set; } // Publisher or Company

        public string? Version { get; set; } // Application version

        public string? Url { get; set; } // For URL type applications

        /// <summary>
        /// Gets a unique identifier for this app based on type.
        /// UWP: Uses PackageFamilyName or Name, Win32: Uses Name + Publisher, or just Name
        /// </summary>
        public string AppId
        {
            get
            {
                // Only the two UWP types key on the package family name; every other type, URL
                // included, takes the Win32 branch.
                if (Type == AppType.MicrosoftStoreUWP || Type == AppType.UWP)
                {
                    // Only a null PackageFamilyName falls back to Name; an empty string is
                    // returned as is.
                    return PackageFamilyName ?? Name;
                }
                else // Win32
                {
                    // For example, Name "Editor" with Publisher "Pub" gives "Editor|Pub", while a
                    // null or empty Publisher gives just "Editor".
                    return string.IsNullOrEmpty(Publisher) ? Name : $"{Name}|{Publisher}";
                }
            }
        }
    }

    /// <summary>
    /// Represents application information with match score details
    /// </summary>
    public class AppMatchInfo : AppInfo
    {
        /// <summary>
        /// Gets or sets the fuzzy matching score for this app
        /// </summary>
        public double? MatchScore { get; set; }

        /// <summary>
        /// Creates an AppMatchInfo from an AppInfo instance
        /// </summary>
        public static AppMatchInfo FromAppInfo(AppInfo appInfo, double? matchScore = null)
        {
            if (appInfo == null)
                throw new ArgumentNullException(nameof(appInfo), "AppInfo cannot be null");

            // Every property is copied by hand, so a new AppInfo property must also be added here
            // or it is dropped.
            return new AppMatchInfo
            {
                Name = appInfo.Name,
                Path = appInfo.Path,
                Type = appInfo.Type,
                IconPath = appInfo.IconPath,
                PackageFamilyName = appInfo.PackageFamilyName,
                AppUserModelId = appInfo.AppUserModelId,
                ProcessName = appInfo.ProcessName,
                Publisher = appInfo.Publisher,
                Version = appInfo.Version,
                Url = appInfo.Url,
                MatchScore = matchScore
            };
        }
    }

}
