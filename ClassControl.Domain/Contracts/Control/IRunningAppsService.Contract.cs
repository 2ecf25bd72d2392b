/*
 * Tracks running apps between StartTracking and StopTracking, raising RunningAppsChanged and
 * exposing the list read-only.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Control;
public interface IRunningAppsService : IDisposable
{
    void StartTracking();
    void StopTracking();
    event EventHandler<RunningAppsChangedEventArgs>? RunningAppsChanged;
    IReadOnlyList<RunningAppInfo> GetAllRunningApps();
}
