/*
 * Declares app discovery, caching and launch: discovery yields AppInfo arrays for UWP, Win32 or
 * both, the cache keeps those arrays between calls, and launched apps are tracked by app id for
 * window handle and process id lookups.
 */
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.NativeTask.OpenApp;

namespace ClassControl.Domain.Contracts.Control;

public interface IOpenAppService
{
    Task<AppInfo[]> DiscoverAllAppsAsync();
    Task<AppInfo[]> DiscoverUWPAppsAsync();
    Task<AppInfo[]> DiscoverWin32AppsAsync();
    AppInfo GetApp(string id);
    Task<AppLaunchOutput> LaunchAppAsync(AppInfo app);
    AppInfo[] GetCachedApps();
    bool HasCachedApps();
    void ClearCachedApps();
    void SetOpenAppInFocus(string appId);
    Task<IntPtr> GetRunningAppHandleAsync(string openAppPackageId);
    IntPtr? GetOpenedAppHandle(string appId);
    int? GetOpenedAppProcessId(string appId);
    (IntPtr hWnd, int processId)? GetOpenedAppInfo(string appId);
    void RemoveOpenedApp(string appId);
}
