/*
 * Sends running-app events, reacts to classroom start and end, exposes the current running apps,
 * and must be disposed.
 */
using ClassControl.Domain.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClassControl.Domain.Contracts.Control;

public interface IRunningAppEventService : IDisposable
{
    Task SendRunningAppsEventAsync();
    void OnClassRoomStarted();
    void OnClassRoomEnded();
    IReadOnlyList<RunningAppInfo> GetAllRunningApps();
}
