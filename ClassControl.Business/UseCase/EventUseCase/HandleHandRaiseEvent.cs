/*
 * Records a hand-raise event in the stored device control class data. When the payload is a
 * HandRaiseEvent, its boolean value is written to IsHandRaised by reading the class data from the
 * repository, changing it and saving it back. Other payload types are left untouched and still
 * report success. An exception during the update is logged and returned as a failed output
 * carrying its message.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.UseCase.EventUseCase
{
    public class HandleHandRaiseEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly IRepository _repository;

        public HandleHandRaiseEvent(IRepository repository)
        {
            _repository = repository;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is HandRaiseEvent handRaiseEvent)
            {
                try
                {
                    bool raised = handRaiseEvent.EventTypeValue;
                    Logger.I($"[HandleHandRaiseEvent] RAISE_HAND event - Raised: {raised}");

                    var controlData = _repository.GetDeviceControlClassData();
                    controlData.IsHandRaised = raised;
                    _repository.SetDeviceControlClassData(controlData);
                }
                catch (Exception ex)
                {
                    Logger.E(ex, $"[HandleHandRaiseEvent] Error handling RAISE_HAND event");
                    return new CommonEventOutput(false, ex.Message);
                }
            }

            // Reached both after a successful update and for payloads that are not a
            // HandRaiseEvent.
            return new CommonEventOutput(true);
        }
    }
}
