using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using System;
using System.Net;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI.Notifications;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class UpdateScreenSharerEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly ILiveKitService _liveKitService;
        private readonly IRepository _repository;
        private readonly ISendDeviceControlEventService _sendDeviceControlEventService;
        public UpdateScreenSharerEvent(
             ILiveKitService liveKitService, IRepository repository, IToastService toastService, ISendDeviceControlEventService sendDeviceControlEventService)
        {
            _liveKitService = liveKitService;
            _repository = repository;
            _sendDeviceControlEventService = sendDeviceControlEventService;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is ScreenSharerEvent screenSharerEvent)
            {
                string? userId = _repository.GetCurrentUser()?.Id;
                string? ssid = _repository.GetScreenSharer();
                bool wantToShare = !string.IsNullOrEmpty(ssid) && userId == ssid;
                if (wantToShare && userId != screenSharerEvent.EventTypeValue)
                {
                    _repository.SetAskForShareState(ScreenShareRequestState.Idle);
                }
                _repository.SetScreenSharer(screenSharerEvent.EventTypeValue);
                if (string.IsNullOrEmpty(screenSharerEvent.EventTypeValue))
                {
                    Logger.I($"[UpdateScreenSharerEvent] Handling SCREEN_SHARER_ID empty stop video view");
                    _liveKitService.StopScreenShareTrackOfParticipant(screenSharerEvent.EventTypeValue);
                    if (_repository.GetDeviceControlClassData().AskToShareRequest == ScreenShareRequestState.Cancelled)
                    {
                        _repository.SetAskForShareState(ScreenShareRequestState.Idle);
                        _sendDeviceControlEventService.SendScreenShareUpdate(data);
                    }
                }
                else if (_repository.GetCurrentUser().Id == screenSharerEvent.EventTypeValue)
                {
                    Logger.I($"[UpdateScreenSharerEvent] Handling SCREEN_SHARER_ID is own , stop video view");
                    _repository.SetAskForShareState(ScreenShareRequestState.Cancelled);
                    _liveKitService.StopScreenShareTrackOfParticipant(screenSharerEvent.EventTypeValue);
                }
                else
                {
                    Logger.I($"[UpdateScreenSharerEvent] Handling SCREEN_SHARER_ID show video view of other");
                    _liveKitService.GetScreenShareTrackOfParticipant(screenSharerEvent.EventTypeValue);
                    if (_repository.GetDeviceControlClassData().AskToShareRequest == ScreenShareRequestState.Cancelled)
                    {
                        _repository.SetAskForShareState(ScreenShareRequestState.Idle);
                        _sendDeviceControlEventService.SendScreenShareUpdate(data);
                    }
                }
            }
            else
            {
                Logger.W($"[UpdateScreenSharerEvent] invalid data received {data}");
            }

            return await Task<CommonEventOutput>.FromResult(new CommonEventOutput(true, null, HttpStatusCode.OK, null));
        }
    }
}
