/*
 * Reacts to the answer to a leave-class request. An accepted or completed leave hands off to the
 * disconnect use case taken from the event use-case factory. A rejection shows a toast and records
 * the rejected state. After the switch, the repository's ask-to-leave state is set to the incoming
 * value. Payloads that are not a LeaveRequestEvent report success without action, and exceptions
 * are logged and returned as a failure with their message.
 */
using ClassControl.Common;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.UseCase.EventUseCase
{
    public class HandleLeaveEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly IRepository _repository;
        private readonly IToastService _toastService;
        private readonly IEventUseCaseFactory _eventUseCaseFactory;

        public HandleLeaveEvent(
            ILiveKitService liveKitService,
            IRepository repository,
            IDispactcherQueue dispactcherQueue,
            IToastService toastService,
            IEventUseCaseFactory eventUseCaseFactory)
        {
            _repository = repository;
            _toastService = toastService;
            _eventUseCaseFactory = eventUseCaseFactory;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is LeaveRequestEvent leaveEvent)
            {
                try
                {
                    var state = leaveEvent.EventTypeValue;
                    switch (state)
                    {
                        case AskToLeaveRequestState.Accepted:
                        case AskToLeaveRequestState.Leaved:
                            // The payload is passed on unchanged, so the disconnect use case
                            // receives the LeaveRequestEvent itself; if it throws, the catch below
                            // returns before the ask-to-leave state is stored.
                            await _eventUseCaseFactory.GetUseCase(EventUseCaseType.HANDLE_DISCONNECT).Execute(data);
                            break;
                        case AskToLeaveRequestState.Rejected:
                            _toastService.ShowToast("DREAM_SCLS_BODY_YOUR_REQUEST_TO_LEAVE_THE_CLASS_WAS_REJECTED");
                            _repository.SetAskToLeaveState(AskToLeaveRequestState.Rejected);
                            break;
                    }
                    // Runs for every state, including values the switch does not handle. For
                    // Rejected it writes the same value that was just set.
                    _repository.SetAskToLeaveState(state);
                }
                catch (Exception ex)
                {
                    Logger.E(ex, $"[CONTROLEVENT] Error handling DISCONNECT state event - State: {data}");
                    return new CommonEventOutput(false, ex.Message);
                }
            }

            return new CommonEventOutput(true);
        }
    }
}
