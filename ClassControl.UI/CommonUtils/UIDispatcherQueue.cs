using System;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Dispatcher;
using Microsoft.UI.Dispatching;

namespace ClassControl.CommonUtils;

/// <summary>
/// 비즈니스 계층과 뷰모델이 어느 스레드에서나 UI 작업을 넘기는 큐입니다.
/// 메인 창(MainWindow)의 UI 스레드 DispatcherQueue에 작업을 넣습니다. App이 DI 싱글톤으로 등록합니다.
/// </summary>
public class UIDispatcherQueue : IDispactcherQueue
{
    private DispatcherQueue? _dispatcherQueue;

    // 메인 창은 생성자 첫 줄에서 MainWindow.Current가 되므로, 그 뒤의 모든 요청은 메인 창의 큐로 갑니다.
    private DispatcherQueue? Queue => _dispatcherQueue ??= MainWindow.Current?.DispatcherQueue;

    public bool IsUIThread => Queue?.HasThreadAccess ?? false;

    public void DispatchToUIThread(Action action)
    {
        if (!TryDispatchToUIThread(action))
        {
            Logger.W("[UIDispatcherQueue] Could not dispatch to the UI thread: no main window queue");
        }
    }

    public bool TryDispatchToUIThread(Action action)
    {
        var queue = Queue;
        return queue != null && queue.TryEnqueue(() => action());
    }
}
