/*
 * Closes an app named by a DeviceControlOpenAppType string. The name is parsed and mapped to a
 * package id, which is used to look up the opened window handle and process id. The window is then
 * brought to the front, its window policies are restored, title-bar blocking stops, and the native
 * CLOSE_APP task runs on a thread-pool thread. On success, the app is dropped from the opened-app
 * list and keyboard blocking stops on the UI thread. Unknown ids fail, and apps that are not open
 * count as success.
 */
using ClassControl.Business.Utils;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using System.Runtime.InteropServices;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class HandleCloseAppEvent : BaseEvent<string, CommonEventOutput>
    {
        private readonly INativeTaskFactory _nativeTaskFactory;
        private readonly INativeUseCaseFactory _nativeUseCaseFactory;
        private readonly IOpenAppService _openAppService;
        private readonly IKeyboardBlockerService _keyboardBlockerService;
        private readonly IDispactcherQueue _dispactcherQueue;
        private readonly IWindowPolicyService _windowPolicyService;
        private readonly ITitleBarClickBlockerService _titleBarClickBlockerService;

        public HandleCloseAppEvent(
            IRepository repository,
            INativeTaskFactory nativeTaskFactory,
            INativeUseCaseFactory nativeUseCaseFactory,
            IOpenAppService openAppService,
            IKeyboardBlockerService keyboardBlockerService,
            IDispactcherQueue dispactcherQueue,
            IWindowPolicyService windowPolicyService,
            ITitleBarClickBlockerService titleBarClickBlockerService)
        {
            _nativeTaskFactory = nativeTaskFactory;
            _nativeUseCaseFactory = nativeUseCaseFactory;
            _openAppService = openAppService;
            _keyboardBlockerService = keyboardBlockerService;
            _dispactcherQueue = dispactcherQueue;
            _windowPolicyService = windowPolicyService;
            _titleBarClickBlockerService = titleBarClickBlockerService;
        }

        /// <summary>
        /// Focus is cleared before validation, so even a rejected or not-open app id leaves no app
        /// in focus.
        /// </summary>
        protected override async Task<CommonEventOutput> ExecuteEvent(string appId, bool showUIUpdate)
        {
            try
            {
                _openAppService.SetOpenAppInFocus("");

                // Convert appId to DeviceControlOpenAppType and get app info
                DeviceControlOpenAppType appType = Enum.TryParse<DeviceControlOpenAppType>(appId, out var parsedType) ? parsedType : DeviceControlOpenAppType.UNKNOWN;
                string appName = AppUtils.GetAppPackageId(appType);
                if (appType == DeviceControlOpenAppType.UNKNOWN || string.IsNullOrEmpty(appName))
                {
                    return new CommonEventOutput(false);
                }

                // Get the opened window handle and process ID for this app
                var appInfo = _openAppService.GetOpenedAppInfo(appName);
                // A missing entry or a zero handle means there is nothing to close, so this
                // reports success.
                if (appInfo == null || appInfo.Value.Item1 == IntPtr.Zero)
                {
                    // App not opened, nothing to close - return success
                    Logger.W($"[CONTROLEVENT] No window handle found for app with appId: {appId}");
                    return new CommonEventOutput(true);
                }

                IntPtr windowHandle = appInfo.Value.Item1;
                int processId = appInfo.Value.Item2;
                Logger.I($"[CONTROLEVENT] Found window handle {windowHandle} and ProcessId {processId} for app {appId}");

                var closeInput = new CloseAppInput
                {
                    AppId = appId,
                    WindowHandle = windowHandle,
                    ProcessId = processId
                };

            
                // Zero handles returned above, so at this point this branch always runs and the
                // app window is brought to the front before closing.
                if (windowHandle != IntPtr.Zero)
                {
                    var bringToFrontUseCase = _nativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.GET_FOCUS);
                    await bringToFrontUseCase.Execute(new NativeUseCaseCommonInput(windowHandle), true);
                }

                // Restore window policies before closing the app
                IntPtr hWnd = windowHandle;
                _windowPolicyService.RestoreWindowPolicies(hWnd);
                // The process id is taken from the live window, not from the stored ProcessId; if
                // the window is already gone the call yields 0 and tracking removal is skipped.
                _ = GetWindowThreadProcessId(hWnd, out uint pid);
                if (pid != 0) _windowPolicyService.RemoveWindowPolicyTracking((int)pid);

                // Stop title bar click blocking
                _titleBarClickBlockerService.StopBlocking();

                var closeTask = _nativeTaskFactory.GetNativeTask<CloseAppInput, CloseAppOutput>(NativeTaskType.CLOSE_APP);
                // Task.Run moves the native close off the calling thread so a slow shutdown does
                // not block it.
                var closeResult = await Task.Run(() => closeTask.Execute(closeInput, false));

                if (closeResult.Success)
                {
                    // The entry is removed by the enum-name appId, while the lookup above used the
                    // package id from AppUtils.
                    _openAppService.RemoveOpenedApp(appId);

                    // Keyboard blocking is stopped on the UI thread and only after a successful
                    // close.
                    _dispactcherQueue.DispatchToUIThread(() =>
                    {
                        _keyboardBlockerService.stopKeyboarBlocking();
                    });
                }
                else
                {
                    // On failure the app stays in the opened list, and no error message is
                    // returned to the caller.
                    Logger.W($"[CONTROLEVENT] Failed to close app '{appId}': {closeResult.ErrorMessage}");
                    return new CommonEventOutput(false);
                }

            }
            catch (Exception ex)
            {
                Logger.E(ex, $"[HandleCloseAppEvent] Error handling event: {ex.Message}");
                return new CommonEventOutput(false, ex.Message); // Return error message
            }

            return new CommonEventOutput(true);
        }

        /// <summary>
        /// Stops keyboard blocking directly on the calling thread, without the UI dispatch used
        /// after a successful close.
        /// </summary>
        private void StopKeyboardBlocking()
        {
            _keyboardBlockerService.stopKeyboarBlocking();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 call that returns the window's thread id and writes the owning process id to the
        /// out parameter, or 0 for an invalid window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    }
}
