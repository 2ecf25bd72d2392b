/*
 * Dispatches actions to the UI thread; the Try form returns a bool.
 */
using System;

namespace ClassControl.Domain.Contracts.Dispatcher;

public interface IDispactcherQueue
{
    void DispatchToUIThread(Action action);
    bool IsUIThread { get; }
    bool TryDispatchToUIThread(Action action);
}
