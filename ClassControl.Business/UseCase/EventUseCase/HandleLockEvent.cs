/*
 * Applies a lock or unlock command to the device screen, tracking progress through ControlState
 * values kept in the repository. A lock event is refused while a focus change is in progress. If a
 * focus is already active, it is first removed through RemoveFocusLock, which closes the focused
 * app or URL via use cases from the event factory, and then a focus update is sent. Locking shows
 * the lock window, runs the native lock-all-screens use case and starts keyboard blocking on the
 * UI thread. Unlocking clears the foreground focus lock, hides or un-restricts the main window,
 * closes the lock window and stops keyboard blocking. Failures put the lock state back to a prior
 * value.
 */
using ClassControl.Common;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Enums.Notification;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.NativeTask;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Business.UseCase.EventUseCase
{
    public class HandleLockEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly ISendDeviceControlEventService _sendDeviceControlEventService;
        private readonly IEventUseCaseFactory _eventUseCaseFactory;
        private readonly IRepository _repository;
        private readonly INativeUseCaseFactory _nativeUseCaseFactory;
        private readonly IDispactcherQueue _dispactcherQueue;
        private readonly IKeyboardBlockerService _keyboardBlockerService;
        private readonly ILockScreenWindowService _lockScreenWindowService;
        private readonly IForegroundAppService _foregroundAppService;
        private readonly IInAppNotificationService _notificationService;

        public HandleLockEvent(
            ISendDeviceControlEventService sendDeviceControlEventService,
            IEventUseCaseFactory eventUseCaseFactory,
            IRepository repository,
            INativeUseCaseFactory nativeUseCaseFactory,
            IDispactcherQueue dispactcherQueue,
            IToastService toastService,
            IKeyboardBlockerService keyboardBlockerService,
            ILockScreenWindowService lockScreenWindowService,
            IForegroundAppService foregroundAppService,
            IInAppNotificationService notificationService)
        {
            _sendDeviceControlEventService = sendDeviceControlEventService;
            _eventUseCaseFactory = eventUseCaseFactory;
            _repository = repository;
            _nativeUseCaseFactory = nativeUseCaseFactory;
            _dispactcherQueue = dispactcherQueue;
            _keyboardBlockerService = keyboardBlockerService;
            _lockScreenWindowService = lockScreenWindowService;
            _foregroundAppService = foregroundAppService;
            _notificationService = notificationService;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is LockEvent lockEvent)
            {
                var controlData = _repository.GetDeviceControlClassData();
                // The state before this event is captured up front. The switch below branches on
                // it rather than on the InProgress value set later, and the default branch and the
                // catch block restore it.
                var prevLockEnable = controlData.IsScreenLockEnable;
                try
                {
                    bool locked = lockEvent.EventTypeValue;
                    Logger.I($"[HandleLockEvent] event - locked: {locked}");
                    // A focus change still in progress makes the event fail at once, before the
                    // lock state is touched.
                    if (controlData.IsFocusActive == ControlState.InProgress)
                    {
                        return new CommonEventOutput(false);
                    }
                    else if (controlData.IsFocusActive == ControlState.Done)
                    {
                        //when application focus is enabled 1) need to unfocus first , and then lock teh device
                        var focusEvent = new FocusEvent();
                        // The focus event reuses the lock event's class and sender ids, and this
                        // same object is sent as the focus update once the focus has been removed.
                        focusEvent.ClassId = data.ClassId;
                        focusEvent.SenderId = data.SenderId;
                        var output = await RemoveFocusLock(focusEvent);
                        // If the focus cannot be removed, no lock or unlock is attempted and the
                        // lock state is left as it was.
                        if (!output.IsSuccess)
                        {
                            Logger.E("[HandleLockEvent] not able to unfocus last appliication" + output.ErrorMessage + " ");
                            return new CommonEventOutput(false);
                        }
                        else
                        {
                            // Clears the recorded focus: the focus flag goes back to NotInitiated
                            // and FocusMode is replaced by an empty FocusData before the class
                            // data is saved.
                            _repository.SetIsFocusEnable(ControlState.NotInitiated);
                            controlData.FocusMode = new FocusData();
                            _repository.SetDeviceControlClassData(controlData);
                            await _sendDeviceControlEventService.SendFocusUpdate(focusEvent);
                        }
                    }
                    // Update control state to in progress
                    _repository.SetIsScreenLockEnable(ControlState.InProgress);
                    // An unlock request while nothing is locked, or a lock request while already
                    // locked, puts back the previous state and reports success without further
                    // work.
                    switch (prevLockEnable)
                    {
                        case ControlState.NotInitiated:
                            if(!locked)
                            {
                                Logger.W("[HandleLockEvent] already active screen lock");
                                _repository.SetIsScreenLockEnable(ControlState.NotInitiated);
                                return new CommonEventOutput(true);
                            }
                            // The lock window is shown before the native screen lock runs. If it
                            // cannot be shown, the state returns to NotInitiated and the event
                            // fails.
                            if (!await _lockScreenWindowService.ShowLockScreenAsync(LockNavigationState.Lock))
                            {
                                _repository.SetIsScreenLockEnable(ControlState.NotInitiated);
                                return new CommonEventOutput(false);
                            }
                            // Only one task is collected, but the results are checked in a loop.
                            // Any failed output closes the lock window again, resets the state to
                            // NotInitiated and returns that output's success flag and error.
                            List<Task<NativeUseCaseOutput>> lockTasks = new();
                            var lockAllUseCase = _nativeUseCaseFactory.GetUseCase<object, NativeUseCaseOutput>(ClassControlUseCaseType.LOCK_ALL_SCREENS);
                            lockTasks.Add(lockAllUseCase.Execute(null, true));
                            var lockTasksResult = await Task.WhenAll(lockTasks);
                            foreach (var lockTaskOutput in lockTasksResult)
                            {
                                if (!lockTaskOutput.IsSuccess)
                                {
                                    Logger.E("[HandleLockEvent] Failed to lock task : " + lockTaskOutput.ErrorMessage);
                                    _lockScreenWindowService.CloseLockScreen();
                                    _repository.SetIsScreenLockEnable(ControlState.NotInitiated);
                                    return new CommonEventOutput(lockTaskOutput.IsSuccess, lockTaskOutput.ErrorMessage);
                                }
                            }
                            // The state becomes Done only after every lock task has succeeded.
                            // After that, the MUTE_AUDIO notification is removed and keyboard
                            // blocking is started on the UI thread through the dispatcher.
                            _repository.SetIsScreenLockEnable(ControlState.Done);
                            _notificationService.RemoveNotification("MUTE_AUDIO");
                            _dispactcherQueue.DispatchToUIThread(() => { 
                                _keyboardBlockerService.startKeyboarBlocking();
                            });
                            break;
                        case ControlState.Done:
                            if(locked)
                            {
                                Logger.W("[HandleLockEvent] already active screen lock");
                                _repository.SetIsScreenLockEnable(ControlState.Done);
                                return new CommonEventOutput(true);
                            }
                            // unlock logic
                            _foregroundAppService.SetFocusLock(IntPtr.Zero, string.Empty);
                            // Both use cases are fetched, but only one runs, depending on
                            // IsFocusActive in controlData. The main window is hidden when that
                            // value is not Done; otherwise only the maximize restriction is
                            // cleared.
                            var hideWindowTask = _nativeUseCaseFactory.GetUseCase<WindowOperationInput, NativeUseCaseOutput>(ClassControlUseCaseType.HIDE_MAIN_WINDOW);
                            var clearMaximizeRestrictionTask = _nativeUseCaseFactory.GetUseCase<object, NativeUseCaseOutput>(ClassControlUseCaseType.CLEAR_WINDOW_MAXIMIZE_RESTRICTION);
                            List<Task<NativeUseCaseOutput>> unlockTasks = new();
                            // The main window handle is the target of the hide operation built
                            // just below.
                            var windowHandle = _lockScreenWindowService.GetMainWindowHandle();

                            var inputResetMaximize = new WindowOperationInput { WindowHandle = windowHandle };
                            if (controlData.IsFocusActive != ControlState.Done)
                            {
                                unlockTasks.Add(hideWindowTask.Execute(inputResetMaximize));
                            }
                            else
                            {
                                unlockTasks.Add(clearMaximizeRestrictionTask.Execute(null));
                            }
                            var unlockTasksResult = await Task.WhenAll(unlockTasks);
                            foreach (var unlockTaskOutput in unlockTasksResult)
                            {
                                // A failed unlock task sets the state back to Done and returns its
                                // error, so the lock window is not closed and keyboard blocking is
                                // not stopped.
                                if (!unlockTaskOutput.IsSuccess)
                                {
                                    Logger.E("[HandleLockEvent] Failed to unlock task : " + unlockTaskOutput.ErrorMessage);
                                    _repository.SetIsScreenLockEnable(ControlState.Done);
                                    return new CommonEventOutput(unlockTaskOutput.IsSuccess, unlockTaskOutput.ErrorMessage);
                                }
                            }
                            // Update lock state
                            _repository.SetIsScreenLockEnable(ControlState.NotInitiated);
                            // The lock window is closed and keyboard blocking is stopped only
                            // after every unlock task succeeded and the state was reset to
                            // NotInitiated.
                            _lockScreenWindowService.CloseLockScreen();
                            _dispactcherQueue.DispatchToUIThread(() =>
                            {
                                _keyboardBlockerService.stopKeyboarBlocking();

                            });
                            break;
                        // Any other previous state, such as InProgress left by another lock event,
                        // fails the event and restores that state in place of the InProgress
                        // written above.
                        default:
                            Logger.W("[HandleLockEvent] invalid previous state");
                            _repository.SetIsScreenLockEnable(prevLockEnable);
                            return new CommonEventOutput(false);
                    }
                    return new CommonEventOutput(true);
                }
                catch (Exception ex)
                {
                    Logger.E(ex, "[HandleLockEvent] Error handling event");
                    // An exception thrown after the state was captured restores the previous lock
                    // state and returns the exception message.
                    _repository.SetIsScreenLockEnable(prevLockEnable);
                    return new CommonEventOutput(false, ex.Message);
                }
            }
            // Payloads that are not a LockEvent fail with no message, unlike the other handlers
            // here, which report success in that case.
            return new CommonEventOutput(false, null);
        }

        /// <summary>
        /// Reads FocusMode from the repository rather than from the event, and a null FocusMode
        /// counts as nothing to remove. An app name takes priority: CLOSE_APP runs with it, and
        /// CLOSE_URL_FOCUS runs only when no app is set. A failed close output is returned as is,
        /// which makes the lock handler abort. If neither an app nor a URL is set, the result is
        /// success.
        /// </summary>
        public async Task<CommonEventOutput> RemoveFocusLock(FocusEvent data)
        {
            var lastFocusData = _repository.GetDeviceControlClassData().FocusMode;
            if (lastFocusData == null)
            {
                Logger.W("[HandleFocusEvent] RemoveFocusLock - no existing focus data, nothing to remove");
                return new CommonEventOutput(true);
            }

            Logger.I($"[HandleFocusEvent] RemoveFocusLock - removing focus for App: '{lastFocusData.App}', Url: '{lastFocusData.Url}'");

            // Close the focused app or URL
            if (!string.IsNullOrEmpty(lastFocusData.App))
            {
                Logger.I($"[HandleFocusEvent] Closing app: '{lastFocusData.App}'");
                var closeAppOutput = await _eventUseCaseFactory.GetUseCase<string>(EventUseCaseType.CLOSE_APP)
                    .Execute(lastFocusData.App);
                if (!closeAppOutput.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] CLOSE_APP failed: {closeAppOutput.ErrorMessage}");

                    return closeAppOutput;
                }
                Logger.I("[HandleFocusEvent] CLOSE_APP completed successfully");

            }
            else if (!string.IsNullOrEmpty(lastFocusData.Url))
            {
                Logger.I($"[HandleFocusEvent] Closing URL focus");
                var closeUrlOutput = await _eventUseCaseFactory.GetUseCase<object>(EventUseCaseType.CLOSE_URL_FOCUS)
                    .Execute(null);
                if (!closeUrlOutput.IsSuccess)
                {
                    Logger.E($"[HandleFocusEvent] CLOSE_URL failed: {closeUrlOutput.ErrorMessage}");
                    return closeUrlOutput;
                }
                Logger.I("[HandleFocusEvent] CLOSE_URL completed successfully");

            }
            return new CommonEventOutput(true);
        }
    }
}
