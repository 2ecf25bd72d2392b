/*
 * Builds a list of launchable applications from two sources: shortcuts to executables found by
 * walking the current user's and the all-users Start Menu Programs folders, and entries under
 * registry Uninstall keys. Start Menu results come first, then registry results. A
 * case-insensitive set of target paths, shared across the whole shortcut walk, keeps one
 * executable from being listed twice among shortcuts. Registry entries are not checked against
 * that set, so a program can appear once from each source. Failures in a directory, a shortcut or
 * a registry subkey open are skipped so discovery continues.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using ClassControl.Interaction.Constants;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// 发现Win32应用程序任务
/// </summary>
public class DiscoverWin32AppsTask(IRepository repository) : BaseNativeTask<object, AppDiscoveryOutput>(repository)
{
    /// <summary>
    /// The input object is not read; the output is simply shortcut apps followed by registry apps.
    /// </summary>
    protected override AppDiscoveryOutput ExecuteTask(object data)
    {
        List<AppInfo> applications = [];
        applications.AddRange(GetStartMenuApps());
        applications.AddRange(GetDesktopApps());
        return new AppDiscoveryOutput
        {
            Applications = applications
        };
    }

    #region 开始菜单应用获取

    /// <summary>
    /// 获取开始菜单中的应用程序
    /// </summary>
    private List<AppInfo> GetStartMenuApps()
    {
        var apps = new List<AppInfo>();

        // 系统开始菜单和用户开始菜单路径
        var startMenuPaths = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs")
        };

        // 防止重复添加相同的应用程序，使用HashSet存储已处理的路径
        var processedApps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The per-user folder is walked before the common one, so when both hold a shortcut to the
        // same target, the per-user shortcut's name is the one kept.
        foreach (var path in startMenuPaths)
        {
            if (Directory.Exists(path))
            {
                ProcessStartMenuDirectory(path, processedApps, apps);
            }
        }

        return apps;
    }

    /// <summary>
    /// 递归处理开始菜单文件夹以查找快捷方式
    /// </summary>
    private void ProcessStartMenuDirectory(string directoryPath, HashSet<string> processedApps, List<AppInfo> apps)
    {
        // An exception while listing one directory abandons its remaining files and
        // subdirectories, but apps already added to the shared list stay.
        try
        {
            // 搜索所有快捷方式文件
            foreach (var shortcutFile in Directory.GetFiles(directoryPath, "*.lnk", SearchOption.TopDirectoryOnly))
            {
                apps.AddRange(ProcessShortcutFile(shortcutFile, processedApps));
            }

            // 递归处理子目录
            foreach (var subDir in Directory.GetDirectories(directoryPath))
            {
                ProcessStartMenuDirectory(subDir, processedApps, apps);
            }
        }
        catch (Exception)
        {
            // 忽略无法访问的目录
        }
    }

    /// <summary>
    /// 处理快捷方式文件，查找目标应用程序
    /// </summary>
    private List<AppInfo> ProcessShortcutFile(string shortcutPath, HashSet<string> processedApps)
    {
        var apps = new List<AppInfo>();
        try
        {
            // 使用WScript.Shell解析快捷方式获取目标路径
            var shortcutInfo = ResolveShortcut(shortcutPath);
            // ResolveShortcut returns null on any failure, including a target whose version info
            // cannot be read.
            if (shortcutInfo == null || string.IsNullOrEmpty(shortcutInfo.TargetPath))
                return [];

            // A target already taken from an earlier shortcut is skipped before any name checks
            // run.
            if (processedApps.Contains(shortcutInfo.TargetPath))
                return [];

            // 只处理可执行文件
            if (shortcutInfo.TargetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                // 获取名称
                var name = shortcutInfo.Name ?? shortcutInfo.Description;
                // The target is recorded as processed only after a usable name is found, so a
                // nameless shortcut does not block a later shortcut to the same executable.
                if (string.IsNullOrWhiteSpace(name)) return [];
                // 添加到处理过的应用列表
                processedApps.Add(shortcutInfo.TargetPath);

                // The match needs backslashes on both sides. For example,
                // C:\Windows\System32\notepad.exe is classed as SystemApp, while a path ending in
                // system32.exe is not.
                var isSystemApp = shortcutInfo.TargetPath.Contains("\\system32\\", StringComparison.OrdinalIgnoreCase);

                // 创建应用信息对象
                apps.Add(new AppInfo
                {
                    Name = name,
                    Type = isSystemApp ? AppType.SystemApp : AppType.Desktop,
                    IconPath = shortcutInfo.TargetPath,
                    Path = shortcutInfo.TargetPath,
                    Publisher = shortcutInfo.PublisherName
                });
            }
        }
        catch (Exception)
        {
            // 忽略处理失败的快捷方式
        }
        return apps;
    }

    /// <summary>
    /// 解析Windows快捷方式文件
    /// </summary>
    private ShortcutInfo ResolveShortcut(string shortcutPath)
    {
        try
        {
            // 创建WScript.Shell对象解析快捷方式
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            // Version info is read before the result is built. A null or missing target makes
            // GetVersionInfo throw, so the catch returns null for that shortcut.
            dynamic fileInfo = FileVersionInfo.GetVersionInfo(shortcut.TargetPath?.ToString());

            var result = new ShortcutInfo
            {
                Name = Path.GetFileNameWithoutExtension(shortcutPath),
                TargetPath = shortcut.TargetPath?.ToString(),
                Description = shortcut.Description?.ToString(),
                WorkingDirectory = shortcut.WorkingDirectory?.ToString(),
                PublisherName = fileInfo.CompanyName,
            };

            // 释放COM对象
            Marshal.ReleaseComObject(shortcut);
            Marshal.ReleaseComObject(shell);

            return result;
        }
        catch
        {
            return null;
        }
    }

    #endregion 开始菜单应用获取

    #region 桌面应用（已安装应用）获取

    /// <summary>
    /// 从注册表中获取已安装的桌面应用程序
    /// </summary>
    private List<AppInfo> GetDesktopApps()
    {
        var apps = new List<AppInfo>();

        foreach (var regKey in RegistryConstant.RegistryKeys)
        {
            apps.AddRange(LoadFromRegistry(regKey));
        }

        // This is read in addition to the keys in RegistryConstant. Under LocalMachine,
        // WOW6432Node holds uninstall entries for 32-bit programs on 64-bit Windows.
        apps.AddRange(LoadFromRegistry(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"));

        return apps;
    }

    /// <summary>
    /// 从注册表加载已安装的应用信息
    /// </summary>
    private List<AppInfo> LoadFromRegistry(RegistryKey root, string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall")
    {
        var apps = new List<AppInfo>();

        // A key that is absent yields an empty list rather than an exception.
        using var key = root.OpenSubKey(keyPath);

        if (key == null)
        {
            return [];
        }

        foreach (var subKeyName in key.GetSubKeyNames())
        {
            using var subKey = key.OpenSubKey(subKeyName);
            if (subKey == null) continue;

            var displayName = subKey.GetValue("DisplayName") as string;
            if (string.IsNullOrWhiteSpace(displayName)) continue;

            // A DWORD value boxes as int, so the cast works. A missing value gives null, which
            // compares unequal to 1 and leaves the entry as Desktop.
            var isSystemComponent = (int?)subKey.GetValue("SystemComponent") == 1;

            var displayIcon = subKey.GetValue("DisplayIcon") as string;

            // Entries with a display name but no DisplayIcon are skipped, because the icon path
            // also serves as the app path.
            if (string.IsNullOrWhiteSpace(displayIcon)) continue;

            // 处理DisplayIcon格式不一致的问题
            if (displayIcon.EndsWith(",0"))
            {
                // Only a trailing icon index of zero is stripped. For example, C:\App\app.exe,0
                // becomes C:\App\app.exe, while a value ending in ,1 is kept as is.
                displayIcon = displayIcon[..^2];
            }

            var publisher = subKey.GetValue("Publisher") as string;

            var appType = isSystemComponent ? AppType.SystemApp : AppType.Desktop;

            // Path reuses the cleaned DisplayIcon value, so it points wherever the icon points,
            // which may not be an executable.
            apps.Add(new AppInfo
            {
                Name = displayName,
                Type = appType,
                IconPath = displayIcon,
                Path = displayIcon,
                Publisher = publisher
            });
        }
        return apps;
    }

    #endregion 桌面应用（已安装应用）获取
}
