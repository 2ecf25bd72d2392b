/*
 * Handles WNS notifications, with an Initialize call and a Dispose call.
 */
namespace ClassControl.Domain.Contracts.Control;

public interface IWnsNotificationHandlerService
{
    void Initialize();
    void Dispose();
}
