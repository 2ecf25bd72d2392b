using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http;
using System.Threading.Tasks;

namespace ClassControl.Business.UseCase.NativeUseCase;

/// <summary>
/// Event handler for TIMER_EXTEND events that extends the classroom timer
/// </summary>
public class HandleTimerExtendEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
{
    private IRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="HandleTimerExtendEvent"/> class
    /// </summary>
    /// <param name="repository">The repository instance for accessing classroom data</param>
    public HandleTimerExtendEvent(IRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Processes the TIMER_EXTEND event
    /// </summary>
    protected override Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
    {
        try
        {
            Logger.I("[CONTROLEVENT] Handling TIMER_EXTEND event");

            // FLOW: HandleTimerExtendEvent — Teacher extends class timer by N minutes
            // Payload: StringEvent with EventTypeValue = extension minutes string
            if (data is StringEvent stringEvent)
            {
                if (int.TryParse(stringEvent.EventTypeValue, out int extensionMinutes) && extensionMinutes > 0)
                {
                    // Trigger the callback with extension minutes
                    _repository.TriggerTimerExtendCallback(stringEvent.ClassId, extensionMinutes);

                    Logger.I($"[CONTROLEVENT] TIMER_EXTEND: Triggered callback with {extensionMinutes} minutes for class {Logger.MaskId(stringEvent.ClassId)}");

                    return Task.FromResult(new CommonEventOutput(true));
                }
                else
                {
                    Logger.W($"[CONTROLEVENT] TIMER_EXTEND: Could not parse extension minutes from EventTypeValue={stringEvent.EventTypeValue}");
                    return Task.FromResult(new CommonEventOutput(false, "Invalid extension minutes value"));
                }
            }
            else
            {
                Logger.W($"[CONTROLEVENT] TIMER_EXTEND: Invalid payload type {data?.GetType().Name}");
                return Task.FromResult(new CommonEventOutput(false, "Invalid payload type"));
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[CONTROLEVENT] Error handling TIMER_EXTEND event");
            return Task.FromResult(new CommonEventOutput(false, ex.Message));
        }
    }
}
