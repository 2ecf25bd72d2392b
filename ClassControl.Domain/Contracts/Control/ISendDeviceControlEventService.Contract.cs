/*
 * Sends device control events: any event object through the generic method, focus, lock and
 * screen-share updates from a DeviceControlPayload, and a clear-state event from a ConnectedEvent.
 */
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Domain.Contracts.Control;

public interface ISendDeviceControlEventService : IDisposable
{
    public Task SendDeviceControlEventAsync<T>(T eventObject);
    Task SendFocusUpdate(DeviceControlPayload payload);
    Task SendLockUpdate(DeviceControlPayload payload);
    Task SendScreenShareUpdate(DeviceControlPayload payload);
    Task SendClearStateEventAsync(ConnectedEvent connectedEvent);
}
