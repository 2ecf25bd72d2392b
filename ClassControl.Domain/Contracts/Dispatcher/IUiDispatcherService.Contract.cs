/*
 * Declares the same UI-thread dispatch members as IDispactcherQueue.
 */
using System;

namespace ClassControl.Domain.Contracts.Dispatcher;

public interface IUiDispatcherService
{
    void DispatchToUIThread(Action action);
    bool IsUIThread { get; }
    bool TryDispatchToUIThread(Action action);
}
