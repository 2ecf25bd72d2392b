/*
 * Applies a screen-share state received by the student device to the repository. When UI updates
 * are requested, it shows a toast for an approval or a rejection. ALLOW clears the
 * teacher-initiated flag and stores ALLOW. DENY stores DISCONNECT and sends the payload back
 * through the device control event service. Any other state is stored unchanged. Payloads of other
 * types return success without any change, and only an exception yields failure.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleScreenShareEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
{
    private readonly IRepository _repository;
    private readonly IToastService _toastService;
    private readonly ISendDeviceControlEventService _sendDeviceControlEventService;

    public HandleScreenShareEvent(
        IRepository repository,
        IToastService toastService,
        ISendDeviceControlEventService sendDeviceControlEventService)
    {
        _repository = repository;
        _toastService = toastService;
        _sendDeviceControlEventService = sendDeviceControlEventService;
    }

    protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
    {
        Logger.I("[CONTROLEVENT] Handling DISCONNECT state event ");

        if (data is ScreenShareStateEvent screenShareStateEvent)
        {

            // Handle state updates (DISCONNECT, FINE_FOR_PIN_OPS, DENY, ALLOW, etc.)
            try
            {
                // The state comes from the typed event, so the switch covers every
                // ScreenShareRequestState value: two explicit cases and the default.
                var state = screenShareStateEvent.EventTypeValue;

                switch (state)
                {
                    case ScreenShareRequestState.ALLOW:
                        if (showUIUpdate)
                        {
                            _toastService.ShowToast("DREAM_SCLS_BODY_REQUEST_APPROVED_SHARING_SCREEN_ING");
                        }
                        // The share is marked as not teacher-initiated before ALLOW is stored.
                        _repository.SetIsTeacherInitiatedShare(false);
                        _repository.SetAskForShareState(ScreenShareRequestState.ALLOW);
                        break;

                    case ScreenShareRequestState.DENY:
                        if (showUIUpdate)
                        {
                            _toastService.ShowToast("DREAM_SCLS_BODY_YOUR_REQUEST_TO_SHARE_YOUR_SCREEN_WAS_REJECTED");
                        }
                        // A denial resets the stored state to DISCONNECT, so this method never
                        // stores DENY.
                        _repository.SetAskForShareState(ScreenShareRequestState.DISCONNECT);
                        // The original payload, which still holds DENY, is sent back unchanged.
                        _sendDeviceControlEventService.SendScreenShareUpdate(data);
                        break;

                    default:
                        _repository.SetAskForShareState(state);
                        break;
                }

                Logger.I($"[CONTROLEVENT] SCREEN_SHARE state event processed successfully - State: {state}");
            }
            catch (Exception ex)
            {
                // The log interpolates the whole event object, not just its state.
                Logger.E(ex, $"[CONTROLEVENT] Error handling SCREEN_SHARE state event - State: {screenShareStateEvent}");
                return new CommonEventOutput(false, ex.Message);
            }
        }

        // Also reached for payloads that are not a ScreenShareStateEvent, which still report
        // success.
        return new CommonEventOutput(true);
    }

}
