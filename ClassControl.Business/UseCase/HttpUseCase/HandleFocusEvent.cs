/*
 * Handles a focus event by moving the device's focus state among not active, in progress and
 * active, so that one app or URL is kept in front. ExecuteEvent reads the stored control data,
 * sets focus to in progress, and then picks a path from the earlier focus state: start focus, stop
 * focus, or switch to a new target. The helpers open or close the target through event use cases,
 * add or remove an exit hook through native use cases, and show or close a full-screen background
 * window. When focus succeeds, a short timer calls TrySetForeground a few more times. The stored
 * FocusMode is replaced only at the end, so every removal step still sees the earlier target.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using System.Net;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Business.UseCase.EventUseCase;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    /// <summary>
    /// Takes a DeviceControlPayload and handles only the FocusEvent subtype; any other payload
    /// returns a failed output.
    /// </summary>
    public class HandleFocusEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private ISendDeviceControlEventService _sendDeviceControlEventService;
        private IRepository irepository;
        private INativeUseCaseFactory NativeUseCaseFactory;
        private IEventUseCaseFactory eventUseCaseFactory;
        private ILockScreenWindowService _lockScreenWindowService;
        private IForegroundAppService _foregroundAppService;
        private readonly INativeTask<object, WindowOperationOutput> _minimizeAppsTask;
        /// <summary>
        /// Created by StartFocusRetryTimer and disposed by StopFocusRetryTimer; it is null while no
        /// retry is pending.
        /// </summary>
        private Timer? _focusRetryTimer;
        /// <summary>
        /// Counts the TrySetForeground calls made since the timer last started;
        /// StartFocusRetryTimer sets it back to zero.
        /// </summary>
        private int _focusRetryCount = 0;
        private const int FOCUS_RETRY_MAX_ATTEMPTS = 2;
        private const int FOCUS_RETRY_INTERVAL_MS = 1000;

        public HandleFocusEvent(ISendDeviceControlEventService sendDeviceControlEventService, IRepository repository, INativeUseCaseFactory nativeUseCaseFactory, IToastService toastService, IEventUseCaseFactory eventUseCaseFactory, INativeTaskFactory nativeTaskFactory, ILockScreenWindowService lockScreenWindowService, IForegroundAppService foregroundAppService)
        {
            _sendDeviceControlEventService = sendDeviceControlEventService;
            irepository = repository;
            NativeUseCaseFactory = nativeUseCaseFactory;
            this.eventUseCaseFactory = eventUseCaseFactory;
            _lockScreenWindowService = lockScreenWindowService;
            _foregroundAppService = foregroundAppService;
            // Resolved once here from the native task factory for the MINIMIZE_APPS task type.
            _minimizeAppsTask = nativeTaskFactory.GetNativeTask<WindowOperationOutput>(NativeTaskType.MINIMIZE_APPS);
        }

        /// <summary>
        /// Every result uses HttpStatusCode.OK, so callers must read IsSuccess to tell success from
        /// failure. The focus state is set to IN_PROGRESS before any work starts, and each return
        /// path then writes a final state.
        /// </summary>
        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {

            if (data is FocusEvent focusEvent)
            {
                var controlDatas = irepository.GetDeviceControlClassData();
                // Read before the state is set to IN_PROGRESS, so the switch below uses the state
                // the device had before this event.
                var prevFocusState = controlDatas.IsFocusActive;

                try
                {
                    // Log input parameters
                    var appName = focusEvent.EventTypeValue.App;
                    var url = focusEvent.EventTypeValue.Url;
                    // An event with no app and no URL means stop focus. For example, App "" and
                    // Url null give true.
                    var isUnfocusEvent = string.IsNullOrEmpty(appName) && string.IsNullOrEmpty(url);

                    Logger.I($"[HandleFocusEvent] Execute started - App: '{appName}', Url: '{url}', PrevFocusState: {prevFocusState}, IsUnfocusEvent: {isUnfocusEvent}");

                    // While a screen lock is still being applied, the event is dropped and the
                    // focus state is left as it was.
                    if (controlDatas.IsScreenLockEnable == ControlState.IN_PROGRESS)
                    {
                        Logger.W("[HandleFocusEvent] lock is in progress ignore");
                        return new CommonEventOutput(false, null, HttpStatusCode.OK, null);
                    }

                    // An active screen lock is cleared before focus starts. The lock screen
                    // service that shows the lock also hosts the focus background, so closing that
                    // window is how the lock is removed.
                    if (controlDatas.IsScreenLockEnable == ControlState.ACTIVE)
                    {
                        irepository.SetIsScreenLockEnable(ControlState.NOT_ACTIVE);
                        RemoveFocusBackground();
                        await _sendDeviceControlEventService.SendLockUpdate(focusEvent);
                    }

                    // Any other event that arrives while this stays IN_PROGRESS will land in the
                    // default case below.
                    irepository.SetIsFocusEnable(ControlState.IN_PROGRESS);
                    Logger.I("[HandleFocusEvent] Focus state set to IN_PROGRESS");

                    List<Task<CommonEventOutput>> tasks;

                    switch (prevFocusState)
                    {
                        case ControlState.NOT_ACTIVE:
                            // A stop request while nothing is focused does nothing and counts as
                            // success.
                            if (isUnfocusEvent)
                            {
                                Logger.W("[HandleFocusEvent] already not active!");
                                irepository.SetIsFocusEnable(ControlState.NOT_ACTIVE); // Reset state since we're not doing anything
                                return new CommonEventOutput(true, null, HttpStatusCode.OK, null);
                            }

                            // NOT ACTIVE -> SHOW: Proceed with FOCUS process
                            Logger.I("[HandleFocusEvent] NOT_ACTIVE -> focus: applying focus lock and block");
                            tasks = new List<Task<CommonEventOutput>>();

                            // Create focus background if needed
                            if (focusEvent.EventTypeValue.IsAppData())
                            {
                                // The background window is shown only for app targets, behind the
                                // app that is about to open.
                                await CreateFocusBackground();
                            }

                            // The exit hook is applied before the target opens. If the hook fails,
                            // nothing is opened.
                            var blockResult = await ApplyFocusBlock(focusEvent);
                            if (!blockResult.IsSuccess)
                            {
                                Logger.E("[HandleFocusEvent] Failed to block task : " + blockResult.ErrorMessage);
                                // These rollback calls are not awaited, so the state is set to
                                // NOT_ACTIVE at once.
                                RemoveFocusBlock(focusEvent);
                                RemoveFocusBackground();
                                irepository.SetIsFocusEnable(ControlState.NOT_ACTIVE);
                                return new CommonEventOutput(blockResult.IsSuccess, null, HttpStatusCode.OK, null);
                            }
                            // The list holds just the open step, so Task.WhenAll below waits on
                            // that single task.
                            tasks.Add(ApplyFocusLock(focusEvent));

                            var results = await Task.WhenAll(tasks);
                            foreach (var result in results)
                            {
                                if (!result.IsSuccess)
                                {
                                    Logger.E("[HandleFocusEvent] Failed to focus task : " + result.ErrorMessage);
                                    //invalid lock and block and background because focus action fail
                                    Logger.I("[HandleFocusEvent] Rolling back - removing focus lock and block");
                                    // If opening fails, every focus step is undone and the state
                                    // goes back to NOT_ACTIVE.
                                    RemoveFocusBlock(focusEvent);
                                    RemoveFocusLock(focusEvent);
                                    RemoveFocusBackground();
                                    irepository.SetIsFocusEnable(ControlState.NOT_ACTIVE);
                                    return result;
                                }
                            }

                            Logger.I("[HandleFocusEvent] Focus applied successfully, setting state to ACTIVE");
                            // The retry timer starts only after the target opened without error.
                            StartFocusRetryTimer();
                            irepository.SetIsFocusEnable(ControlState.ACTIVE);
                            break;

                        // App and Url are compared with ==, so a null Url and an empty Url count
                        // as different targets.
                        case ControlState.ACTIVE:
                            // Check if it is same focus
                            if (controlDatas.FocusMode.App == focusEvent.EventTypeValue.App &&
                                controlDatas.FocusMode.Url == focusEvent.EventTypeValue.Url)
                            {
                                Logger.W("[HandleFocusEvent] already active for this app!");
                                // The stored target has not changed, so the state returns to
                                // ACTIVE.
                                irepository.SetIsFocusEnable(ControlState.ACTIVE); // Reset state since we're not doing anything
                                return new CommonEventOutput(true, null, HttpStatusCode.OK, null);
                            }

                            // ACTIVE -> NOT ACTIVE: Need to unfocus (either unfocus event or different app focus)
                            if (isUnfocusEvent)
                            {
                                Logger.I("[HandleFocusEvent] ACTIVE -> unfocus: removing focus lock and block");
                                // Each removal starts as soon as it is called, so the three steps
                                // run at the same time, and WhenAll waits for all of them.
                                tasks = new List<Task<CommonEventOutput>>();
                                tasks.Add(RemoveFocusLock(focusEvent));
                                // The stored FocusMode decides this, because a stop request has no
                                // app of its own.
                                if (controlDatas.FocusMode.IsAppData())
                                {
                                    tasks.Add(RemoveFocusBackground());
                                }
                                tasks.Add(RemoveFocusBlock(focusEvent));

                                // On success, FocusMode is later set to this empty target, so a
                                // later RemoveFocusLock will close nothing.
                                var unfocusResults = await Task.WhenAll(tasks);
                                foreach (var result in unfocusResults)
                                {
                                    if (!result.IsSuccess)
                                    {
                                        Logger.E("[HandleFocusEvent] Failed to unfocus task : " + result.ErrorMessage);
                                        // Steps that already succeeded are not undone. Focus is
                                        // only marked ACTIVE again.
                                        irepository.SetIsFocusEnable(ControlState.ACTIVE); // Revert to ACTIVE on failure
                                        return result;
                                    }
                                }
                                Logger.I("[HandleFocusEvent] Unfocus completed successfully, setting state to NOT_ACTIVE");
                                irepository.SetIsFocusEnable(ControlState.NOT_ACTIVE);
                            }
                            else
                            {
                                // Different app focus while already focused - unfocus and then focus to new app
                                Logger.I("[HandleFocusEvent] ACTIVE -> switch app: removing old focus lock, applying new focus lock");
                                // RemoveFocusLock closes the target stored in the repository,
                                // which is still the old one, not the one in focusEvent.
                                var closeResult = await RemoveFocusLock(focusEvent); // remove old app
                                if (!closeResult.IsSuccess)
                                {
                                    Logger.E("[HandleFocusEvent] Failed to close old focus app : " + closeResult.ErrorMessage);
                                    irepository.SetIsFocusEnable(ControlState.ACTIVE); // Revert to ACTIVE on failure
                                    return closeResult;
                                }
                                // The background changes only when the target kind changes. If
                                // both old and new targets are apps, the current window stays.
                                if (controlDatas.FocusMode.IsAppData())
                                {
                                    if (!focusEvent.EventTypeValue.IsAppData())
                                        RemoveFocusBackground();
                                }
                                else
                                {
                                    if (focusEvent.EventTypeValue.IsAppData())
                                        await CreateFocusBackground();
                                }

                                // The exit hook from the first focus stays in place, so only the
                                // target is opened again.
                                var openResult = await ApplyFocusLock(focusEvent); // apply new app
                                if (!openResult.IsSuccess)
                                {
                                    Logger.E("[HandleFocusEvent] Failed to focus task : " + openResult.ErrorMessage);
                                    // If opening fails, focus ends fully: the hook and background
                                    // are removed, and FocusMode keeps the closed app.
                                    RemoveFocusBlock(focusEvent);
                                    RemoveFocusBackground();
                                    irepository.SetIsFocusEnable(ControlState.NOT_ACTIVE);
                                    return openResult;
                                }
                                StartFocusRetryTimer();
                                irepository.SetIsFocusEnable(ControlState.ACTIVE);
                            }
                            break;

                        // This covers IN_PROGRESS or any other value, such as when an earlier
                        // event has not finished. The earlier state is written back in place of
                        // the IN_PROGRESS set above.
                        default:
                            Logger.W($"[HandleFocusEvent] previous Focus state invalid {controlDatas.IsFocusActive}");
                            irepository.SetIsFocusEnable(prevFocusState); // Restore previous state
                            return new CommonEventOutput(false, null, HttpStatusCode.OK, null);
                    }

                    // Update device control data with focus info
                    controlDatas.FocusMode = focusEvent.EventTypeValue;
                    irepository.SetDeviceControlClassData(controlDatas);
                    Logger.I($"[HandleFocusEvent] Execute completed successfully - FocusMode updated to App: '{focusEvent.EventTypeValue.App}', Url: '{focusEvent.EventTypeValue.Url}'");

                    return new CommonEventOutput(true, null, HttpStatusCode.OK, null);
                }
                catch (Exception ex)
                {
                    Logger.E("[HandleFocusEvent] Error handling FOCUS event " + ex.Message);
                    // Steps that ran before the exception are not undone. Only the focus state
                    // flag is restored.
                    irepository.SetIsFocusEnable(prevFocusState); // Restore previous state on error

                    return new CommonEventOutput(false, ex.Message, HttpStatusCode.OK, null);
                }
            }
            else
            {
                Logger.W("[HandleFocusEvent] Data is not a FocusEvent, ignoring");
                return new CommonEventOutput(false, null, HttpStatusCode.OK, null);
            }
        }

        /// <summary>
        /// An app takes priority over a URL. If both are set, the URL goes to OPEN_APP inside
        /// AppInfo and OPEN_URL is not called. If neither is set, it returns success without
        /// opening anything.
        /// </summary>
        public async Task<CommonEventOutput> ApplyFocusLock(FocusEvent data)
        {
            if (!string.IsNullOrEmpty(data.EventTypeValue.App))
            {
                Logger.I($"[HandleFocusEvent] ApplyFocusLock - opening app: '{data.EventTypeValue.App}', Url: '{data.EventTypeValue.Url}'");
                var appInfo = (!string.IsNullOrEmpty(data.EventTypeValue.Url))
                    ? new AppInfo { Name = data.EventTypeValue.App, Url = data.EventTypeValue.Url }
                    : new AppInfo { Name = data.EventTypeValue.App };
                Logger.I($"[HandleFocusEvent] Launching OPEN_APP use case for app: '{appInfo.Name}'");

                // The two true flags are passed straight to the use case. ConfigureAwait(false)
                // lets the rest of the method run without the captured context.
                var openAppOutput = await eventUseCaseFactory.GetUseCase<AppInfo>(EventUseCaseType.OPEN_APP)
                    .Execute(appInfo, true, true)
                    .ConfigureAwait(false);
                if(!openAppOutput.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] OPEN_APP failed: {openAppOutput.ErrorMessage}");
                    return openAppOutput;
                }
                else
                {
                    Logger.I("[HandleFocusEvent] OPEN_APP completed successfully");
                }
            }
            else if (!string.IsNullOrEmpty(data.EventTypeValue.Url))
            {
                Logger.I($"[HandleFocusEvent] ApplyFocusLock - opening URL: '{data.EventTypeValue.Url}'");
                // Used only when App is empty, so the URL opens on its own.
                var processInfo = await eventUseCaseFactory.GetUseCase<string>(EventUseCaseType.OPEN_URL).Execute(data.EventTypeValue.Url, true, true);
                if (!processInfo.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] OPEN_URL failed: {processInfo.ErrorMessage}");
                    return processInfo;
                }
                else
                {
                    Logger.I($"[HandleFocusEvent] OPEN_URL completed successfully");
                }
            }
            else
            {
                // This case still returns success, so an empty target does not undo the focus.
                Logger.W($"[HandleFocusEvent] ApplyFocusLock - no app or url specified, nothing to open");
            }

            return new CommonEventOutput(true, null, HttpStatusCode.OK);
        }

        /// <summary>
        /// Passes the focus app name, which may be empty for URL focus, to the HOOK_ON_EXIT_APP
        /// native use case. The native output's success flag and error message are copied into a
        /// CommonEventOutput.
        /// </summary>
        public async Task<CommonEventOutput> ApplyFocusBlock(FocusEvent data)
        {
            Logger.I($"[HandleFocusEvent] ApplyFocusBlock - blocking exit for app: '{data.EventTypeValue.App}'");
            var result = await NativeUseCaseFactory.GetUseCase<object, NativeUseCaseOutput>(ClassControlUseCaseType.HOOK_ON_EXIT_APP)
                                                   .Execute(data.EventTypeValue.App, true).ConfigureAwait(false);

            Logger.I($"[HandleFocusEvent] ApplyFocusBlock result - IsSuccess: {result.IsSuccess}, Error: {result.ErrorMessage}");

            // Convert NativeUseCaseOutput to CommonEventOutput
            return new CommonEventOutput(result.IsSuccess, result.ErrorMessage, HttpStatusCode.OK);
        }

        /// <summary>
        /// Calls HOOK_ALLOW_EXIT_APP with an empty WindowOperationInput, so whatever exit hook is
        /// in place is lifted, whatever the event holds.
        /// </summary>
        public async Task<CommonEventOutput> RemoveFocusBlock(FocusEvent data)
        {
            Logger.I($"[HandleFocusEvent] RemoveFocusBlock - allowing exit (removing block)");

            var result = await NativeUseCaseFactory.GetUseCase<WindowOperationInput, NativeUseCaseOutput>(ClassControlUseCaseType.HOOK_ALLOW_EXIT_APP)
                                                  .Execute(new WindowOperationInput(), true);

            Logger.I($"[HandleFocusEvent] RemoveFocusBlock result - IsSuccess: {result.IsSuccess}, Error: {result.ErrorMessage}");

            // Convert NativeUseCaseOutput to CommonEventOutput
            return new CommonEventOutput(result.IsSuccess, result.ErrorMessage, HttpStatusCode.OK);
        }

        /// <summary>
        /// Works from the FocusMode stored in the repository, not from the event passed in, so it
        /// closes what is focused now. A null FocusMode returns success.
        /// </summary>
        public async Task<CommonEventOutput> RemoveFocusLock(FocusEvent data)
        {
            var focusData = irepository.GetDeviceControlClassData().FocusMode;
            if (focusData is null)
            {
                Logger.W("[HandleFocusEvent] RemoveFocusLock - no existing focus data, nothing to remove");
                return new CommonEventOutput(true, null, HttpStatusCode.OK);
            }

            Logger.I($"[HandleFocusEvent] RemoveFocusLock - removing focus for App: '{focusData.App}', Url: '{focusData.Url}'");

            // As when opening, the app takes priority. A URL target is closed only when no app
            // name is stored.
            if (!string.IsNullOrEmpty(focusData.App))
            {
                Logger.I($"[HandleFocusEvent] Closing app: '{focusData.App}'");
                var processOut = await eventUseCaseFactory.GetUseCase<string>(EventUseCaseType.CLOSE_APP).Execute(focusData.App, true, true);

                if (!processOut.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] CLOSE_APP failed: {processOut.ErrorMessage}");
                    return processOut;
                }

                Logger.I($"[HandleFocusEvent] CLOSE_APP completed successfully");
            }
            else if (!string.IsNullOrEmpty(focusData.Url))
            {
                Logger.I("[HandleFocusEvent] Closing URL focus");
                // CLOSE_URL is given null because it takes no target value.
                var processOut = await eventUseCaseFactory.GetUseCase<object>(EventUseCaseType.CLOSE_URL).Execute(null, true, true);
                if (!processOut.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] CLOSE_URL failed: {processOut.ErrorMessage}");
                    return processOut;
                }
                Logger.I($"[HandleFocusEvent] CLOSE_URL completed successfully");
            }
            return new CommonEventOutput(true, null, HttpStatusCode.OK);
        }

        #region focusBackground
        /// <summary>
        /// Shows the lock screen window in the FOCUS_HOST state and gives its handle to the
        /// foreground service as the focus background. If the handle is zero, no window is
        /// registered, but the result still follows ShowLockScreenAsync.
        /// </summary>
        private async Task<CommonEventOutput> CreateFocusBackground()
        {
            try
            {
                var ret = await _lockScreenWindowService.ShowLockScreenAsync(LockNavigationState.FOCUS_HOST);
                var hwnd = _lockScreenWindowService.GetLockScreenWindowHandle();
                if (hwnd != IntPtr.Zero)
                {
                    _foregroundAppService.SetFocusBackgroundWindow(hwnd);
                    Logger.I($"[HandleFocusEvent] FocusBackground HWND registered: {hwnd}");
                }
                return new CommonEventOutput(ret, null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Logger.I("[HandleFocusEvent] ApplyFocusLock - exception in background " + ex.ToString());
                // An exception becomes a failed output carrying the full exception text, so the
                // caller does not see a throw.
                return new CommonEventOutput(false, ex.ToString(), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Runs without awaiting anything and always reports success. It is called both to drop the
        /// focus background and to close an active screen lock, since both use the same window.
        /// </summary>
        private async Task<CommonEventOutput> RemoveFocusBackground()
        {
            Logger.I($"[HandleFocusEvent] RemoveFocusLock - closing white focus window");

            // Clear the HWND and close the background window
            _foregroundAppService.ClearFocusBackgroundWindow();
            // The handle is cleared first, so the foreground service stops using the window before
            // it closes.
            _lockScreenWindowService.CloseLockScreen();

            return new CommonEventOutput(true, null, HttpStatusCode.OK);
        }
        #endregion focusBackground

        #region focus retry

        /// <summary>
        /// Starts a retry timer that periodically tries to bring the focus app to foreground.
        /// </summary>
        private void StartFocusRetryTimer()
        {
            // Any earlier timer is disposed first, so only one retry timer runs at a time for this
            // handler.
            StopFocusRetryTimer();
            _focusRetryCount = 0;
            // The first tick fires after 1000 ms and then every 1000 ms. The callback runs on a
            // thread pool thread, apart from the caller of ExecuteEvent.
            _focusRetryTimer = new Timer(OnFocusRetryTick, null, FOCUS_RETRY_INTERVAL_MS, FOCUS_RETRY_INTERVAL_MS);
            Logger.I("[HandleFocusEvent] Focus retry timer started");
        }

        /// <summary>
        /// Called by timer every 1 second to retry bringing focus app to foreground.
        /// Stops after FOCUS_RETRY_MAX_ATTEMPTS.
        /// </summary>
        private void OnFocusRetryTick(object? state)
        {
            // With a maximum of 2, the ticks at about 1 s and 2 s each call TrySetForeground, and
            // the tick at about 3 s stops the timer, so there are always exactly two attempts.
            if (_focusRetryCount >= FOCUS_RETRY_MAX_ATTEMPTS)
            {
                StopFocusRetryTimer();
                Logger.I($"[HandleFocusEvent] Focus retry timer completed after {_focusRetryCount} attempts");
                return;
            }

            _focusRetryCount++;
            // The result is only logged. A failed attempt does not change the count or stop the
            // retries.
            var result = _foregroundAppService.TrySetForeground();
            Logger.I($"[HandleFocusEvent] Focus retry {_focusRetryCount}/{FOCUS_RETRY_MAX_ATTEMPTS} - TrySetForeground: {result}");
        }

        /// <summary>
        /// Stops the focus retry timer if running.
        /// </summary>
        private void StopFocusRetryTimer()
        {
            if (_focusRetryTimer != null)
            {
                // Setting the field to null after Dispose lets a later StartFocusRetryTimer or
                // tick see that no timer is running.
                _focusRetryTimer.Dispose();
                _focusRetryTimer = null;
            }
        }
        #endregion focus retry

    }
}
