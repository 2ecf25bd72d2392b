/*
 * Opens an app on the student device in response to an open-app command. The command's name is
 * parsed to an app type and mapped to a package id through AppUtils. That id is matched against
 * the cached app list, with a fresh discovery when the cache is empty. A launch that yields a
 * window gets the lock screen use case applied to it. Without a window, an already running
 * instance is raised and locked instead. Keyboard blocking starts on the UI thread only after a
 * launch that reports a positive process id.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Business.Utils;
using ClassControl.Domain.Models;
using ClassControl.Domain.Contracts.Dispatcher;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleOpenAppEvent : BaseEvent<AppInfo, CommonEventOutput>
{
    private readonly INativeUseCaseFactory _nativeUseCaseFactory;
    private readonly IOpenAppService _openAppService;
    private readonly IKeyboardBlockerService _keyboardBlockerService;
    private readonly IDispactcherQueue _dispactcherQueue;

    /// <summary>
    /// Win32 call used to bring an already running app's window to the front.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    public HandleOpenAppEvent(
        IRepository repository,
        INativeUseCaseFactory nativeUseCaseFactory,
        IOpenAppService openAppService,
        IKeyboardBlockerService keyboardBlockerService,
        IDispactcherQueue dispactcherQueue)
    {
        _nativeUseCaseFactory = nativeUseCaseFactory;
        _openAppService = openAppService;
        _keyboardBlockerService = keyboardBlockerService;
        _dispactcherQueue = dispactcherQueue;
    }

    /// <summary>
    /// Success means either a launch with a positive process id or an existing window that was
    /// raised. Every other path returns failure, including unknown names, an empty app list and no
    /// matching app.
    /// </summary>
    protected override async Task<CommonEventOutput> ExecuteEvent(AppInfo appInfo, bool showUIUpdate)
    {
        try
        {
            // get the app id from the name
            var deviceControlOpenApptype = Enum.TryParse<DeviceControlOpenAppType>(appInfo.Name, out var result) ? result: 0;
            var openAppPackageId = AppUtils.GetAppPackageId(deviceControlOpenApptype);

            //cache the student package id once so teacher can send false package id on  RAISE Hand or SEND message event

            _openAppService.SetOpenAppInFocus(openAppPackageId);

            // This check runs after SetOpenAppInFocus, so a rejected command has already replaced
            // the focused package id.
            if (deviceControlOpenApptype == DeviceControlOpenAppType.UNKNOWN || string.IsNullOrEmpty(openAppPackageId))
            {
                return new CommonEventOutput(false);
            }

            // Get cached apps first
            var allApps = _openAppService.GetCachedApps();
            Logger.I($"[CONTROLEVENT] GetCachedApps returned: {allApps?.Length ?? 0} apps");

            // An empty cache triggers one discovery; if that also finds nothing, the next check
            // ends the event.
            if (allApps == null || allApps.Length == 0)
            {
                Logger.I("[CONTROLEVENT] No cached apps found, discovering now...");
                allApps = await _openAppService.DiscoverAllAppsAsync();
                Logger.I($"[CONTROLEVENT] Discovery completed: {allApps?.Length ?? 0} apps found");
            }

            if (allApps == null || allApps.Length == 0)
            {
                Logger.W("[CONTROLEVENT] No apps found on student device");
                return new CommonEventOutput(false);
            }

            // The AppId is compared with the package id, ignoring case. The "== true" test treats
            // apps with a null AppId as non-matches, and the first match wins.
            var matchingApp = allApps.FirstOrDefault(app => 
                app.AppId?.Equals(openAppPackageId, StringComparison.OrdinalIgnoreCase) == true);

            if (matchingApp == null)
            {
                Logger.W($"[CONTROLEVENT] App with appId '{appInfo.Name}' not found on student device");
                return new CommonEventOutput(false);
            }

                        // Ensure URL is preserved from the incoming command (not from cached app)
                        if (!string.IsNullOrEmpty(appInfo.Url))
                        {
                            // Only a non-empty URL from the command replaces the matched app's
                            // Url; otherwise the existing value is used for the launch.
                            matchingApp.Url = appInfo.Url;
                        }

                        Logger.I($"[CONTROLEVENT] Found matching app: {matchingApp.Name} (AppId: {matchingApp.AppId})");

            // Launch the app using our OpenAppService
            var launchResult = await _openAppService.LaunchAppAsync(matchingApp);
            
            Logger.I($"[CONTROLEVENT] Launch result - ProcessId: {launchResult.ProcessId}, WindowHandle: {launchResult.WindowHandle}, IsSuccess: {launchResult.IsSuccess}");
            // Apply existing lock screen functionality
            if (launchResult.WindowHandle != IntPtr.Zero)
            {
                Logger.I($"[CONTROLEVENT] Applying lock screen to window handle: {launchResult.WindowHandle}");
                
                var lockScreenUseCase = _nativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.LockScreen);
                var lockScreenInput = new NativeUseCaseCommonInput(appInfo.Name, launchResult.WindowHandle);
                var lockScreenResult = await lockScreenUseCase.Execute(lockScreenInput);
                
                Logger.I($"[CONTROLEVENT] Lock screen result - IsSuccess: {lockScreenResult.IsSuccess}, Error: {lockScreenResult.ErrorMessage}");
            }
            else
            {
                // App is already running — bring its window to the front
                IntPtr ExistingHwnd = await _openAppService.GetRunningAppHandleAsync(openAppPackageId);
                // With no window from the launch, the handle of a running instance is looked up by
                // package id. If one exists, it is raised, locked and raised again, and success
                // returns without the process id check or keyboard blocking.
                if (ExistingHwnd != IntPtr.Zero)
                {
                    SetForegroundWindow(ExistingHwnd);
                    var focusUseCase = _nativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.LockScreen);
                    // This input carries only the handle, not the app name used on the launch
                    // path.
                    var focusInput = new NativeUseCaseCommonInput(ExistingHwnd);
                    await focusUseCase.Execute(focusInput);
                    SetForegroundWindow(ExistingHwnd);
                    return new CommonEventOutput(true);
                }
                // Reached when neither the launch nor a running instance gave a window. Flow still
                // goes on to the process id check, so a launch with a process id but no window can
                // still succeed.
                Logger.W("[CONTROLEVENT] Window handle is zero, cannot apply lock screen");
            }

            if (launchResult.ProcessId > 0)
            {
                Logger.I($"[CONTROLEVENT] App '{matchingApp.Name}' launched successfully with ProcessId: {launchResult.ProcessId}");
                Logger.I($"[CONTROLEVENT] OPEN_APP_ACCEPTED event sent to teacher: ");

                // Keyboard blocking is handed to the dispatcher for the UI thread, and this method
                // does not wait on it before returning success.
                _dispactcherQueue.DispatchToUIThread(() =>
                {
                    _keyboardBlockerService.startKeyboarBlocking();
                });

                return new CommonEventOutput(true);
            }
            else
            {
                Logger.W($"[CONTROLEVENT] Failed to launch app '{matchingApp.Name}' - ProcessId is 0");
                return new CommonEventOutput(false);
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[CONTROLEVENT] Error handling OPEN_URL event: {ex.Message}");
            return new CommonEventOutput(false, ex.Message);
        }
    }
}
