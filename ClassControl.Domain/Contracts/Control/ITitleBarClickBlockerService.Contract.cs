/*
 * Blocks title bar clicks for a given window handle and process until StopBlocking is called.
 */
using System;

namespace ClassControl.Domain.Contracts.Control;

public interface ITitleBarClickBlockerService
{
    void StartBlocking(IntPtr targetWindowHandle, int processId);
    void StopBlocking();
}
