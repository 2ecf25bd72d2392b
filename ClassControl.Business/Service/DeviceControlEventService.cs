using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Receives the teacher's device-control events (WebSocket messages and, through WnsNotificationHandlerService,
    /// push payloads), runs the matching event use case and acknowledges the teacher's operation.
    /// </summary>
    public class DeviceControlEventService : IDeviceControlEventService
    {
        private readonly IWebSocketService _webSocketService;
        private readonly IEventUseCaseFactory _eventUseCaseFactory;
        private readonly ISendDeviceControlEventService _sendDeviceControlEventService;
        private readonly IRepository _repository;
        private readonly object _lock = new();
        private CancellationTokenSource? _cancellationTokenSource;

        public DeviceControlEventService(IWebSocketService webSocketService, IEventUseCaseFactory eventUseCaseFactory,
            ISendDeviceControlEventService sendDeviceControlEventService, IRepository repository)
        {
            _webSocketService = webSocketService;
            _eventUseCaseFactory = eventUseCaseFactory;
            _sendDeviceControlEventService = sendDeviceControlEventService;
            _repository = repository;
        }

        /// <summary>
        /// Starts reading the socket's messages (once) and connects the socket if a user is signed in and it is not connected.
        /// </summary>
        public void InitializeAsync()
        {
            lock (_lock)
            {
                if (_cancellationTokenSource != null) return;
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                _ = Task.Run(() => ReadMessagesAsync(token));
            }

            if (!_webSocketService.IsConnected && !string.IsNullOrEmpty(_repository.GetAuthToken()))
            {
                _ = _webSocketService.ConnectAsync();
            }
            Logger.I("[DeviceControlEventService] initialized");
        }

        private async Task ReadMessagesAsync(CancellationToken token)
        {
            try
            {
                await foreach (var message in _webSocketService.MessageReader.ReadAllAsync(token))
                {
                    await HandleMessageAsync(message);
                }
            }
            catch (OperationCanceledException)
            {
                // released
            }
        }

        /// <summary>
        /// Handles one device-control message: {"type": ..., "payload": {"eventTypeKey": ..., ...}}.
        /// </summary>
        public async Task HandleMessageAsync(string message)
        {
            try
            {
                var controlEvent = JsonSerializer.Deserialize<DeviceControlEvent>(message);
                if (controlEvent == null) return;

                var payload = controlEvent.Payload;
                Logger.I($"[DeviceControlEventService] {controlEvent.EventTypeString} {payload.EventTypeKeyString} class {Logger.MaskId(payload.ClassId)}");
                var run = RunUseCaseAsync(payload);
                var output = run == null ? null : await run; // null: no use case for this key, nothing to acknowledge
                if (output == null) return;

                if (!output.IsSuccess)
                {
                    Logger.W($"[DeviceControlEventService] {payload.EventTypeKey} failed: {output.ErrorMessage}");
                }

                // ALLOW_SCREEN_SHARE is acknowledged by the screen share dialog once the student answers
                if (!string.IsNullOrEmpty(payload.OperationId) && payload.EventTypeKey != DeviceControlEventType.ALLOW_SCREEN_SHARE)
                {
                    await _sendDeviceControlEventService.SendDeviceControlEventAsync(new AcknowledgementMessage
                    {
                        Type = "ACK",
                        ClassId = payload.ClassId,
                        OperationId = payload.OperationId,
                        SenderId = _repository.GetCurrentUser()?.Id ?? string.Empty,
                        Status = "ACK",
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.E(ex, "[DeviceControlEventService] Error handling device control message");
            }
        }

        /// <summary>Runs the event use case for the payload's event type key; null when no use case handles it.</summary>
        private Task<CommonEventOutput>? RunUseCaseAsync(DeviceControlPayload payload)
        {
            switch (payload.EventTypeKey)
            {
                case DeviceControlEventType.AUTO_JOIN_CLASSROOM:
                case DeviceControlEventType.CONNECT_STUDENT:
                    return Run(EventUseCaseType.HandleJoinClassroomEvent, payload);
                case DeviceControlEventType.CLASS_END:
                case DeviceControlEventType.STUDENT_REMOVED:
                case DeviceControlEventType.DISCONNECT_STUDENT:
                    return Run(EventUseCaseType.HandleEndClassroomEvent, payload);
                case DeviceControlEventType.LOCK:
                    return Run(EventUseCaseType.HandleLockEvent, payload);
                case DeviceControlEventType.FOCUS:
                    return Run(EventUseCaseType.HandleFocusEvent, payload);
                case DeviceControlEventType.OPEN_URL:
                    return _eventUseCaseFactory.GetUseCase<string>(EventUseCaseType.HandleOpenUrlEvent).Execute((payload as OpenUrlEvent)?.Url);
                case DeviceControlEventType.CLOSE_URL:
                    return _eventUseCaseFactory.GetUseCase<object>(EventUseCaseType.HandleCloseUrlEvent).Execute(null);
                case DeviceControlEventType.MUTE:
                    return Run(EventUseCaseType.HandleMuteEvent, payload);
                case DeviceControlEventType.HAND_RAISE:
                    return Run(EventUseCaseType.HandleHandRaiseEvent, payload);
                case DeviceControlEventType.DISCONNECT:
                    return Run(EventUseCaseType.HandleLeaveEvent, payload);
                case DeviceControlEventType.SCREEN_SHARE:
                    return Run(EventUseCaseType.HandleScreenShareEvent, payload);
                case DeviceControlEventType.SCREEN_SHARER_ID:
                    return Run(EventUseCaseType.HandleUpdateScreenSharerEvent, payload);
                case DeviceControlEventType.ALLOW_SCREEN_SHARE:
                    return Run(EventUseCaseType.HandleAllowScreenShareEvent, payload);
                case DeviceControlEventType.CLASS_EXTEND:
                    return Run(EventUseCaseType.HandleTimerExtendEvent, payload);
                case DeviceControlEventType.NOTICE_REFRESH:
                    return Run(EventUseCaseType.HandleNoticeRefreshEvent, payload);
                case DeviceControlEventType.GROUP_REFRESH:
                    return Run(EventUseCaseType.HandleGroupRefreshEvent, payload);
                case DeviceControlEventType.STUDENT_REFRESH:
                    return Run(EventUseCaseType.HandleStudentClassroomDelActionEvent, payload);
                case DeviceControlEventType.CLASSROOM_REFRESH:
                    return Run(EventUseCaseType.HandleStudentClassroomModActionEvent, payload);
                case DeviceControlEventType.CLASSROOM_ADDED:
                    return Run(EventUseCaseType.HandleAddClassroomEvent, payload);
                case DeviceControlEventType.CLASSROOM_DELETED:
                    return Run(EventUseCaseType.HandleDeleteClassroomEvent, payload);
                default:
                    Logger.W($"[DeviceControlEventService] No use case for {payload.EventTypeKeyString}");
                    return null;
            }
        }

        private Task<CommonEventOutput> Run(EventUseCaseType useCaseType, DeviceControlPayload payload) =>
            _eventUseCaseFactory.GetUseCase(useCaseType).Execute(payload);

        /// <summary>
        /// Stops reading the socket and lifts the screen lock and focus mode the teacher applied.
        /// </summary>
        public async Task ReleaseDeviceControlsAsync()
        {
            lock (_lock)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = null;
            }

            var controlData = _repository.GetDeviceControlClassData();
            if (controlData.IsScreenLockEnable != ControlState.OFF)
            {
                await Run(EventUseCaseType.HandleLockEvent, new LockEvent { ClassId = controlData.classId ?? string.Empty, EventTypeValueString = "OFF" });
            }
            if (controlData.IsFocusActive != ControlState.OFF)
            {
                await Run(EventUseCaseType.HandleFocusEvent, new FocusEvent { ClassId = controlData.classId ?? string.Empty });
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = null;
            }
        }
    }
}
