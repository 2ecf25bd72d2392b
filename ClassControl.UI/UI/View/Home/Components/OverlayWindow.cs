using System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace ClassControl.UI.View.Home.Components;

/// <summary>
/// 작은 떠 있는 창(예: EndSharingWindow)의 기반 클래스.
/// 타이틀바 없이 항상 위에, 작업 표시줄에 안 보이게, 화면 작업 영역의 아래쪽 가운데에 놓입니다.
/// </summary>
public class OverlayWindow : Window
{
    public IntPtr WindowHandle => WindowNative.GetWindowHandle(this);

    /// <summary>
    /// 창 크기를 정하고, 창의 아래 끝이 작업 영역 아래에서 yOffset만큼 위에 오도록 가운데에 둡니다.
    /// </summary>
    /// <param name="width">창 너비 (픽셀)</param>
    /// <param name="height">창 높이 (픽셀)</param>
    /// <param name="anchorHeight">작업 영역 아래 끝에서 창 위쪽까지 잡을 높이 (보통 창 높이)</param>
    /// <param name="yOffset">작업 영역 아래 끝과의 간격</param>
    /// <param name="fallback">창이 놓일 디스플레이를 찾지 못할 때 쓸 디스플레이</param>
    protected void ConfigureOverlayWindow(int width, int height, int anchorHeight, int yOffset, DisplayAreaFallback fallback)
    {
        var presenter = OverlappedPresenter.Create();
        presenter.IsAlwaysOnTop = true;
        presenter.IsResizable = false;
        presenter.IsMinimizable = false;
        presenter.IsMaximizable = false;
        presenter.SetBorderAndTitleBar(false, false);
        AppWindow.SetPresenter(presenter);
        AppWindow.IsShownInSwitchers = false;

        var workArea = DisplayArea.GetFromWindowId(AppWindow.Id, fallback).WorkArea;
        int x = workArea.X + (workArea.Width - width) / 2;
        int y = workArea.Y + workArea.Height - anchorHeight - yOffset;
        AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, width, height));
    }

    protected void ShowOverlay()
    {
        AppWindow.Show(false);
    }

    /// <summary>
    /// 창을 (deltaX, deltaY)만큼 옮깁니다 (드래그).
    /// </summary>
    protected void MoveWindow(int deltaX, int deltaY)
    {
        var position = AppWindow.Position;
        AppWindow.Move(new Windows.Graphics.PointInt32(position.X + deltaX, position.Y + deltaY));
    }
}
