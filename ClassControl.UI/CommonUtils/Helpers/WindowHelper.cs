using System;
using ClassControl.Common;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using WinUIEx;

namespace ClassControl.CommonUtils.Helpers;

/// <summary>
/// 메인 창 크기/위치와 복원을 돕는 클래스
/// </summary>
public static class WindowHelper
{
    // 화면 작업 영역에 대한 창 크기 비율
    private const double WindowSizeRatio = 0.8;

    /// <summary>
    /// 창이 놓인 디스플레이의 작업 영역 크기에 맞춰 창 크기를 정하고 가운데에 둡니다.
    /// </summary>
    public static void SetWindowSizeBasedOnResolution(Window window)
    {
        try
        {
            var appWindow = window.AppWindow;
            var workArea = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary).WorkArea;
            int width = (int)(workArea.Width * WindowSizeRatio);
            int height = (int)(workArea.Height * WindowSizeRatio);
            appWindow.MoveAndResize(new Windows.Graphics.RectInt32(
                workArea.X + (workArea.Width - width) / 2,
                workArea.Y + (workArea.Height - height) / 2,
                width, height));
        }
        catch (Exception ex)
        {
            Logger.E($"[WindowHelper] SetWindowSizeBasedOnResolution failed: {ex.Message}");
        }
    }

    /// <summary>
    /// 숨겨지거나 최소화된 메인 창을 다시 보여 주고 앞으로 가져옵니다.
    /// </summary>
    public static void RestoreMainWindow()
    {
        var window = App.MainWindowRef;
        if (window == null)
        {
            Logger.W("[WindowHelper] RestoreMainWindow: no main window");
            return;
        }

        window.DispatcherQueue.TryEnqueue(() =>
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        });
    }
}
