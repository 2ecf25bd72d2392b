using System;
using System.Threading.Tasks;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Enums;
using ClassControl.UI.View.Home.Components;
using WinRT.Interop;

namespace ClassControl.CommonUtils.Locking;

/// <summary>
/// 잠금 화면/집중 모드 배경 창(LockScreenChildWindow)을 만들고 보여 주고 닫습니다.
/// 비즈니스 계층은 어느 스레드에서나 부르므로 창 작업은 메인 창의 UI 스레드에서 합니다.
/// </summary>
public class LockScreenWindowService : ILockScreenWindowService
{
    private LockScreenChildWindow? _lockWindow;
    private IntPtr _lockWindowHandle = IntPtr.Zero;

    public Task<bool> ShowLockScreenAsync(LockNavigationState state)
    {
        return RunOnUIThread(() =>
        {
            GetOrCreateWindow().ShowState(state);
            Logger.I($"[LockScreenWindowService] Lock screen shown: {state}");
            return true;
        });
    }

    public Task<bool> CreateLockScreenAsync(LockNavigationState state)
    {
        // 수업 참여 시 미리 만들어 두고(숨김) 잠금 요청 때 바로 보여 줍니다.
        return RunOnUIThread(() =>
        {
            GetOrCreateWindow();
            Logger.I($"[LockScreenWindowService] Lock screen created: {state}");
            return true;
        });
    }

    public void CloseLockScreen()
    {
        _ = RunOnUIThread(() =>
        {
            if (_lockWindow == null)
            {
                return false;
            }

            _lockWindow.Close();
            _lockWindow = null;
            _lockWindowHandle = IntPtr.Zero;
            Logger.I("[LockScreenWindowService] Lock screen closed");
            return true;
        });
    }

    public IntPtr GetMainWindowHandle()
    {
        var mainWindow = App.MainWindowRef;
        return mainWindow == null ? IntPtr.Zero : WindowNative.GetWindowHandle(mainWindow);
    }

    public IntPtr GetLockScreenWindowHandle() => _lockWindowHandle;

    private LockScreenChildWindow GetOrCreateWindow()
    {
        if (_lockWindow == null)
        {
            _lockWindow = new LockScreenChildWindow();
            _lockWindowHandle = WindowNative.GetWindowHandle(_lockWindow);
        }
        return _lockWindow;
    }

    private static Task<bool> RunOnUIThread(Func<bool> action)
    {
        var dispatcherQueue = App.MainWindowRef?.DispatcherQueue;
        if (dispatcherQueue == null)
        {
            Logger.E("[LockScreenWindowService] No UI thread to run on");
            return Task.FromResult(false);
        }

        var completion = new TaskCompletionSource<bool>();
        void Run()
        {
            try
            {
                completion.SetResult(action());
            }
            catch (Exception ex)
            {
                Logger.E($"[LockScreenWindowService] {ex.Message}");
                completion.SetResult(false);
            }
        }

        if (dispatcherQueue.HasThreadAccess)
        {
            Run();
        }
        else if (!dispatcherQueue.TryEnqueue(Run))
        {
            completion.SetResult(false);
        }
        return completion.Task;
    }
}
