/*
 * Ends device control for a class when its end (or a student removal) arrives, and only acts if
 * the payload's class is the one currently under control. It hides the lock screen first. It then
 * undoes screen lock and focus mode through other event and native use cases, and clears the
 * stored device-control class data. If the student also joined that class's LiveKit room, it
 * clears the tracked class state, leaves the room, signals the class end and drops the token. It
 * can then show a toast and navigate to the main screen on the UI thread. Exceptions become a
 * failed output carrying the message instead of propagating.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class EndClassroomEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly ILiveKitService _liveKitService;
        private readonly IRepository _repository;
        private readonly IDispactcherQueue _dispactcherQueue;
        private readonly IToastService _toastService;
        private readonly IOpenAppService _openAppService;
        private readonly INativeUseCaseFactory _nativeUseCaseFactory;
        private readonly IEventUseCaseFactory _eventUseCaseFactory;
        private readonly IRunningAppEventService _runningAppEventService;
        private readonly ILockScreenWindowService _lockScreenWindowService;

        public EndClassroomEvent(
            ILiveKitService liveKitService,
            IRepository repository,
            IDispactcherQueue dispactcherQueue,
            IToastService toastService,
            IOpenAppService openAppService,
            INativeUseCaseFactory nativeUseCaseFactory,
            IEventUseCaseFactory eventUseCaseFactory,
            IRunningAppEventService runningAppEventService,
            ILockScreenWindowService lockScreenWindowService)
        {
            _liveKitService = liveKitService;
            _repository = repository;
            _dispactcherQueue = dispactcherQueue;
            _toastService = toastService;
            _openAppService = openAppService;
            _nativeUseCaseFactory = nativeUseCaseFactory;
            _eventUseCaseFactory = eventUseCaseFactory;
            _runningAppEventService = runningAppEventService;
            _lockScreenWindowService = lockScreenWindowService;
        }

        /// <summary>
        /// Both "nothing to do" cases return success, not failure: payload ClassId "A" with stored
        /// classId "B" returns true after the optional room removal, and a matching class the
        /// student never joined returns true after device-control cleanup.
        /// </summary>
        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            try
            {
                // Handle student removal event
                if (data.EventTypeKey == DeviceControlEventType.STUDENT_REMOVED)
                {
                    Logger.I($"[EndClassroomEvent] Student removed from class: {Logger.MaskId(data.ClassId)}");
                    // The removal runs before the in-progress check, so the room is dropped even
                    // when the event is then ignored as belonging to another class.
                    _repository.RemoveRoomById(data.ClassId);
                }

                var deviceControlClassData = _repository.GetDeviceControlClassData();
                if (deviceControlClassData.classId != data.ClassId)
                {
                    Logger.W($"[EndClassroomEvent] Ignore class is not in progress");
                    return new CommonEventOutput(true);
                }

                // Immediately hide lock screen when CLASS_END is received
                _ = HideLockScreen();

                // Any state other than OFF enters the teardown, so it runs when either screen lock
                // or focus mode is on.
                if (deviceControlClassData?.IsScreenLockEnable != ControlState.OFF ||
                    deviceControlClassData?.IsFocusActive != ControlState.OFF)
                {
                    // Unlock screen during class end
                    if (deviceControlClassData?.IsScreenLockEnable != ControlState.OFF)
                    {
                        // An unlock is expressed as a SCREEN_LOCK event whose value string is
                        // "OFF", reusing the lock use case rather than calling the native layer
                        // directly.
                        var lockEvent = new LockEvent() { ClassId = data.ClassId, SenderId = data.SenderId };
                        lockEvent.EventTypeValueString = "OFF";
                        var result = await _eventUseCaseFactory
                            .GetUseCase(EventUseCaseType.SCREEN_LOCK)
                            .Execute(lockEvent, true, true);

                        // A failed unlock is only logged; class end continues so the remaining
                        // cleanup still happens.
                        if (!result.IsSuccess)
                        {
                            Logger.E($"[EndClassroomEvent] Failed to unlock screen during class end: {result.ErrorMessage}");
                        }
                    }

                    if (deviceControlClassData?.IsFocusActive != ControlState.OFF)
                    {
                        // The focus marker is cleared before the focused app and browser are
                        // closed.
                        _openAppService.SetOpenAppInFocus("");
                        if (!string.IsNullOrEmpty(deviceControlClassData.FocusMode?.App))
                        {
                            await _eventUseCaseFactory.GetUseCase<string>(EventUseCaseType.CLOSE_APP)
                                .Execute(deviceControlClassData.FocusMode.App, true, true);
                        }

                        // A URL focus target is torn down by closing the browser as a whole, which
                        // is why the input is null rather than the URL.
                        if (!string.IsNullOrEmpty(deviceControlClassData.FocusMode?.Url))
                        {
                            await _eventUseCaseFactory.GetUseCase<object>(EventUseCaseType.CLOSE_BROWSER)
                                .Execute(null, true, true);
                        }
                    }

                    // Unlock PC if locked
                    if (deviceControlClassData?.IsScreenLockEnable == ControlState.OFF &&
                        deviceControlClassData?.IsFocusActive != ControlState.OFF)
                    {
                        await _nativeUseCaseFactory
                            .GetUseCase<WindowOperationInput, NativeUseCaseOutput>(ClassControlUseCaseType.CLOSE_LOCK_SCREEN)
                            .Execute(new WindowOperationInput(), true);
                    }
                }

                // Cleared only after every read of the class data above, and before the LiveKit
                // check, so it also happens for students who never joined the room.
                _repository.clearDeviceControlClassDate();

                // Check if student is a joined participant of the class ending
                var liveKitData = _repository.GetLivekitTokenData();

                // A missing token, or a token for another classroom, means there is no room to
                // leave, so this returns success.
                if (liveKitData == null || liveKitData.ClassroomId != data.ClassId)
                {
                    Logger.W($"[EndClassroomEvent] class not joined...");
                    return new CommonEventOutput(true);
                }

                // Clear ClassStateTracker immediately so updates arriving during disconnect
                // are not mistakenly cached as the current class state.
                ClassStateTracker.ClearClassState();

                // Student is participant, disconnect and navigate
                await _liveKitService.ExitLiveKitRoom();

                // Notify that the class ended (for state tracking)
                _runningAppEventService.OnClassRoomEnded();

                _repository.ClearLivekitTokenData();

                // Update UI if needed
                if (showUIUpdate)
                {
                    // Toast and navigation touch UI state and are marshalled to the UI thread;
                    // with showUIUpdate false the class still ends silently.
                    _dispactcherQueue.DispatchToUIThread(() =>
                    {
                        _toastService.ShowToast("DREAM_SCLS_BODY_THE_TEACHER_ENDED_THE_CLASS");
                        _repository.ClearHistoryAndNavigateTo(NavigationState.MAIN);
                    });
                }

                return new CommonEventOutput(true);
            }
            catch (Exception ex)
            {
                Logger.E(ex, $"[EndClassroomEvent] Error handling CLASS_END event: {ex.Message}");
                return new CommonEventOutput(false, ex.Message);
            }
        }

        /// <summary>
        /// Contains no await, so CloseLockScreen runs synchronously on the caller's thread and the
        /// returned task is already complete when it comes back.
        /// </summary>
        private async Task HideLockScreen()
        {
            _lockScreenWindowService.CloseLockScreen();
        }

        /// <summary>
        /// Show the class-ended toast and navigate to the main screen
        /// </summary>
        private void HandleUnexpectedClassEnd()
        {
            _toastService.ShowToast("DREAM_SCLS_BODY_THE_TEACHER_ENDED_THE_CLASS");
            _repository.ClearHistoryAndNavigateTo(NavigationState.MAIN);
        }
    }
}
