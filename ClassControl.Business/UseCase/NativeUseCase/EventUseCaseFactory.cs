using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Business.UseCase.HttpUseCase;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Contracts.Notification;

namespace ClassControl.Business.UseCase.NativeUseCase;

/// <summary>
/// Factory implementation for creating event use case instances with dependency injection.
/// </summary>
public class EventUseCaseFactory : IEventUseCaseFactory
{
    private readonly IRepository _repository;
    private readonly INativeTaskFactory _nativeTaskFactory;
    private readonly IWebSocketService _webSocketService;
    private readonly IHttpUseCaseFactory _httpUseCaseFactory;
    private readonly IDispactcherQueue _dispactcherQueue;
    private readonly ILiveKitService _liveKitService;
    private readonly IToastService _toastService;
    private readonly IAudioControlService _audioControlService;
    private readonly INativeUseCaseFactory _nativeUseCaseFactory;
    private readonly IOpenAppService _openAppService;
    private readonly IHttpTaskFactory _httpTaskFactory;
    private readonly IKeyboardBlockerService _keyboardBlockerService;
    private readonly IRunningAppEventService _runningAppEventService;
    private readonly IBatteryControlService _batteryControlService;
    private readonly IWindowRestoreService _windowRestoreService;
    private readonly IInAppNotificationService _notificationService;
    private readonly ISendDeviceControlEventService _sendDeviceControlEventService;
    private readonly ILockScreenWindowService _lockScreenWindowService;
    private readonly IForegroundAppService _foregroundAppService;
    private readonly IWindowPolicyService _windowPolicyService;
    private readonly ITitleBarClickBlockerService _titleBarClickBlockerService;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventUseCaseFactory"/> class.
    /// </summary>
    /// <param name="webSocketService">The WebSocket service instance</param>
    /// <param name="httpUseCaseFactory">The HTTP use case factory instance</param>
    /// <param name="repository">The repository instance</param>
    /// <param name="dispactcherQueue">The dispatcher queue instance</param>
    /// <param name="liveKitService">The LiveKit service instance</param>
    /// <param name="toastService">The toast service instance</param>
    /// <param name="audioControlService">The audio control service instance</param>
    /// <param name="nativeUseCaseFactory">The native use case factory instance</param>
    /// <param name="httpTaskFactory">The HTTP task factory instance</param>
    /// <param name="nativeTaskFactory">The native task factory instance</param>
    /// <param name="openAppService">The open app service instance</param>
    /// <param name="keyboardBlockerService">The keyboard blocker service instance</param>
    /// <param name="runningAppEventService">The running app event service instance</param>
    /// <param name="batteryControlService">The battery control service instance</param>
    /// <param name="windowRestoreService">The window restore service instance</param>
    /// <param name="notificationService">The notification service instance</param>
    /// <param name="sendDeviceControlEventService">The send device control event service instance</param>
    /// <param name="lockScreenWindowService">The lock screen window service instance</param>
    /// <param name="foregroundAppService">The foreground app service instance</param>
    /// <param name="windowPolicyService">The window policy service instance</param>
    /// <param name="titleBarClickBlockerService">The title bar click blocker service instance</param>
    public EventUseCaseFactory(IWebSocketService webSocketService, IHttpUseCaseFactory httpUseCaseFactory, IRepository repository
    , IDispactcherQueue dispactcherQueue, ILiveKitService liveKitService, IToastService toastService, IAudioControlService audioControlService
    , INativeUseCaseFactory nativeUseCaseFactory, IHttpTaskFactory httpTaskFactory, INativeTaskFactory nativeTaskFactory, IOpenAppService openAppService,
        IKeyboardBlockerService keyboardBlockerService,
        IRunningAppEventService runningAppEventService,
        IBatteryControlService batteryControlService,
        IWindowRestoreService windowRestoreService,
        IInAppNotificationService notificationService,
        ISendDeviceControlEventService sendDeviceControlEventService,
        ILockScreenWindowService lockScreenWindowService,
        IForegroundAppService foregroundAppService,
        IWindowPolicyService windowPolicyService,
        ITitleBarClickBlockerService titleBarClickBlockerService)
    {
        _foregroundAppService = foregroundAppService;
        _webSocketService = webSocketService;
        _httpUseCaseFactory = httpUseCaseFactory;
        _repository = repository;
        _dispactcherQueue = dispactcherQueue;
        _liveKitService = liveKitService;
        _toastService = toastService;
        _audioControlService = audioControlService;
        _nativeUseCaseFactory = nativeUseCaseFactory;
        _nativeTaskFactory = nativeTaskFactory;
        _openAppService = openAppService;
        _httpTaskFactory = httpTaskFactory;
        _keyboardBlockerService = keyboardBlockerService;
        _runningAppEventService = runningAppEventService;
        _batteryControlService = batteryControlService;
        _windowRestoreService = windowRestoreService;
        _notificationService = notificationService;
        _sendDeviceControlEventService = sendDeviceControlEventService;
        _lockScreenWindowService = lockScreenWindowService;
        _windowPolicyService = windowPolicyService;
        _titleBarClickBlockerService = titleBarClickBlockerService;
    }

    /// <summary>
    /// Creates an event use case instance of the specified type.
    /// </summary>
    /// <param name="useCaseType">The type of event use case to create</param>
    /// <returns>An instance of the requested event use case</returns>
    /// <exception cref="ArgumentException">Thrown when the use case type is not supported</exception>
    IClassControlUseCase<DeviceControlPayload, CommonEventOutput> IEventUseCaseFactory.GetUseCase(EventUseCaseType useCaseType)
    {
        return useCaseType switch
        {
            EventUseCaseType.HandleJoinClassroomEvent => new JoinClassroomEvent(this, _liveKitService, _httpUseCaseFactory, _repository, _dispactcherQueue, _openAppService, _runningAppEventService, _audioControlService, _batteryControlService, _windowRestoreService, _lockScreenWindowService),
            EventUseCaseType.HandleEndClassroomEvent => new EndClassroomEvent(_liveKitService, _repository, _dispactcherQueue, _toastService, _openAppService, _nativeUseCaseFactory, this, _runningAppEventService, _lockScreenWindowService),
            EventUseCaseType.HandleUpdateScreenSharerEvent => new UpdateScreenSharerEvent(_liveKitService, _repository, _toastService, _sendDeviceControlEventService),
            EventUseCaseType.HandleScreenShareEvent => new HandleScreenShareEvent(_repository, _toastService, _sendDeviceControlEventService),
            EventUseCaseType.HandleLeaveEvent => new HandleLeaveEvent(_liveKitService, _repository, _dispactcherQueue, _toastService, this),
            EventUseCaseType.HandleHandRaiseEvent => new HandleHandRaiseEvent(_repository),
            EventUseCaseType.HandleMuteEvent => new HandleMuteEvent(_repository, _audioControlService, _dispactcherQueue, _toastService, _notificationService),
            EventUseCaseType.HandleLockEvent => new HandleLockEvent(_sendDeviceControlEventService, this, _repository, _nativeUseCaseFactory, _dispactcherQueue, _toastService, _keyboardBlockerService, _lockScreenWindowService,_foregroundAppService, _notificationService),
            EventUseCaseType.HandleFocusEvent => new HandleFocusEvent(_sendDeviceControlEventService, _repository, _nativeUseCaseFactory, _toastService, this, _nativeTaskFactory, _lockScreenWindowService, _foregroundAppService),
            EventUseCaseType.HandleNoticeRefreshEvent => new HandleNoticeRefreshEvent(_httpUseCaseFactory),
            EventUseCaseType.HandleStudentClassroomDelActionEvent => new HandleStudentClassroomEvent(_httpTaskFactory),
            EventUseCaseType.HandleStudentClassroomModActionEvent => new HandleStudentClassroomEvent(_httpTaskFactory),
            EventUseCaseType.HandleGroupRefreshEvent => new HandleGroupRefreshEvent(_httpTaskFactory),
            EventUseCaseType.HandleTimerExtendEvent => new HandleTimerExtendEvent(_repository),
            EventUseCaseType.HandleAllowScreenShareEvent => new HandleAllowScreenShareEvent(_repository, _toastService),
            EventUseCaseType.HandleAddClassroomEvent => new AddClassroomEvent(_httpTaskFactory),
            EventUseCaseType.HandleDeleteClassroomEvent => new DeleteClassroomEvent(_repository),
            _ => throw new ArgumentException($"Unsupported event use case type: {useCaseType}")
        };
    }

    /// <summary>
    /// Creates an event use case instance of the specified type with generic type parameters.
    /// </summary>
    /// <param name="useCaseType">The type of event use case to create</param>
    /// <returns>An instance of the requested event use case with the specified generic type</returns>
    /// <exception cref="ArgumentException">Thrown when the use case type is not supported or generic types are invalid</exception>
    IClassControlUseCase<T, CommonEventOutput> IEventUseCaseFactory.GetUseCase<T>(EventUseCaseType useCaseType)
    {
        var result = GetUseCaseInternal(useCaseType);
        if (result is IClassControlUseCase<T, CommonEventOutput> typedResult)
        {
            return typedResult;
        }

        throw new ArgumentException($"Invalid generic types for use case type: {useCaseType}");
    }

    /// <summary>
    /// Internal method to create use case instances for all event types.
    /// </summary>
    /// <param name="useCaseType">The type of event use case to create</param>
    /// <returns>An instance of the requested event use case</returns>
    /// <exception cref="ArgumentException">Thrown when the use case type is not supported</exception>
    private object GetUseCaseInternal(EventUseCaseType useCaseType)
    {
        return useCaseType switch
        {
            EventUseCaseType.HandleOpenUrlEvent => new HandleOpenUrlEvent(_repository, _nativeUseCaseFactory, _dispactcherQueue, _toastService, _keyboardBlockerService),
            EventUseCaseType.HandleCloseUrlEvent => new HandleCloseUrlEvent(_repository, _nativeUseCaseFactory, _dispactcherQueue, _toastService, _keyboardBlockerService),
            EventUseCaseType.HandleOpenAppEvent => new HandleOpenAppEvent(_repository, _nativeUseCaseFactory, _openAppService, _keyboardBlockerService, _dispactcherQueue),
            EventUseCaseType.HandleCloseAppEvent => new HandleCloseAppEvent(_repository, _nativeTaskFactory, _nativeUseCaseFactory, _openAppService, _keyboardBlockerService, _dispactcherQueue, _windowPolicyService, _titleBarClickBlockerService),
            _ => throw new ArgumentException($"Unsupported event use case type: {useCaseType}")
        };
    }
}
