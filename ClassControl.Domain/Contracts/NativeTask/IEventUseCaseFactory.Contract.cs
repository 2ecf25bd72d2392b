/*
 * Picks an event use case by EventUseCaseType, either fixed to DeviceControlPayload input or with
 * a caller-chosen input type; both yield CommonEventOutput.
 */
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Domain.Contracts.NativeTask;

public interface IEventUseCaseFactory
{
    IClassControlUseCase<DeviceControlPayload, CommonEventOutput> GetUseCase(EventUseCaseType useCaseType);
    IClassControlUseCase<T, CommonEventOutput> GetUseCase<T>(EventUseCaseType taskType);
}
