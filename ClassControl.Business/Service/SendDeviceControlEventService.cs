using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Sends the student's events, state updates and acknowledgements to the teacher over the device-control WebSocket.
    /// State updates go as DeviceControlEvent ("STATE_UPDATE" with the payload, see DeviceControlEventConverter.Write).
    /// </summary>
    public class SendDeviceControlEventService : ISendDeviceControlEventService
    {
        private readonly IWebSocketService _webSocketService;
        private readonly IRepository _repository;
        // one message at a time: the socket takes no concurrent sends
        private readonly SemaphoreSlim _sendLock = new(1, 1);

        public SendDeviceControlEventService(IWebSocketService webSocketService, IRepository repository)
        {
            _webSocketService = webSocketService;
            _repository = repository;
        }

        public async Task SendDeviceControlEventAsync<T>(T eventObject)
        {
            var message = JsonSerializer.Serialize(eventObject);
            await _sendLock.WaitAsync();
            try
            {
                if (!await _webSocketService.SendMessageAsync(message))
                {
                    Logger.W($"[SendDeviceControlEventService] {typeof(T).Name} not sent");
                }
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>Tells the teacher who sent <paramref name="payload"/> the student's focus state (FOCUS).</summary>
        public Task SendFocusUpdate(DeviceControlPayload payload)
        {
            var focusMode = _repository.GetDeviceControlClassData().FocusMode ?? new FocusData();
            return SendStateUpdateAsync(new FocusEvent { EventTypeValueString = JsonSerializer.Serialize(focusMode) }, DeviceControlEventType.FOCUS, payload);
        }

        /// <summary>Tells the teacher who sent <paramref name="payload"/> the student's screen lock state (LOCK ON/OFF).</summary>
        public Task SendLockUpdate(DeviceControlPayload payload)
        {
            var locked = _repository.GetDeviceControlClassData().IsScreenLockEnable == ControlState.ACTIVE;
            return SendStateUpdateAsync(new LockEvent { EventTypeValueString = locked ? "ON" : "OFF" }, DeviceControlEventType.LOCK, payload);
        }

        /// <summary>Tells the teacher who sent <paramref name="payload"/> the student's screen share request state (SCREEN_SHARE).</summary>
        public Task SendScreenShareUpdate(DeviceControlPayload payload)
        {
            var state = _repository.GetDeviceControlClassData().AskToShareRequest;
            return SendStateUpdateAsync(new ScreenShareStateEvent { EventTypeValueString = state.ToString() }, DeviceControlEventType.SCREEN_SHARE, payload);
        }

        public Task SendClearStateEventAsync(ConnectedEvent connectedEvent) =>
            SendDeviceControlEventAsync(new DeviceControlEvent { Payload = connectedEvent });

        private Task SendStateUpdateAsync(DeviceControlPayload update, DeviceControlEventType type, DeviceControlPayload source)
        {
            update.EventTypeKeyString = type.ToString();
            update.ClassId = source.ClassId;
            update.SenderId = _repository.GetCurrentUser()?.Id ?? string.Empty;
            update.ReceiverIds = string.IsNullOrEmpty(source.SenderId) ? new List<string>() : new List<string> { source.SenderId };
            update.ParticipationCode = source.ParticipationCode;
            return SendDeviceControlEventAsync(new DeviceControlEvent { Payload = update });
        }

        public void Dispose()
        {
            _sendLock.Dispose();
        }
    }
}
