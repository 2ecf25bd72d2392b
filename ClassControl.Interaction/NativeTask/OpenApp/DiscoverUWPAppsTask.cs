using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using Windows.Management.Deployment;

namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// Discovers the packaged (UWP / MSIX) apps installed for the current user, one AppInfo per Start-menu entry
/// </summary>
public class DiscoverUWPAppsTask(IRepository repository) : BaseNativeTask<object, AppDiscoveryOutput>(repository)
{
    protected override AppDiscoveryOutput ExecuteTask(object data)
    {
        var applications = new List<AppInfo>();
        var packageManager = new PackageManager();

        // An empty user SID means the current user
        foreach (var package in packageManager.FindPackagesForUser(string.Empty))
        {
            try
            {
                if (package.IsFramework || package.IsResourcePackage)
                {
                    continue;
                }

                var version = package.Id.Version;
                foreach (var entry in package.GetAppListEntries())
                {
                    applications.Add(new AppInfo
                    {
                        Name = entry.DisplayInfo.DisplayName,
                        Type = AppType.UWP,
                        Path = $"shell:AppsFolder\\{entry.AppUserModelId}",
                        AppUserModelId = entry.AppUserModelId,
                        PackageFamilyName = package.Id.FamilyName,
                        Publisher = package.PublisherDisplayName,
                        Version = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}"
                    });
                }
            }
            catch (Exception ex)
            {
                // Skip packages whose entries cannot be read
                Logger.W($"DiscoverUWPAppsTask: Skipping package {package.Id.FullName}: {ex.Message}");
            }
        }

        return new AppDiscoveryOutput
        {
            Applications = applications
        };
    }
}
