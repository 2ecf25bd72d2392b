using ClassControl.Domain.Enums;
using ClassControl.UI.View.Focus;
using ClassControl.UI.View.Lock;
using Microsoft.UI.Windowing;
using WinUIEx;

namespace ClassControl.UI.View.Home.Components;

/// <summary>
/// 잠금 화면(LockScreenPage) 또는 집중 모드 배경(FocusBackgroundPage)을 화면 전체에 띄우는 창
/// </summary>
public sealed partial class LockScreenChildWindow : WindowEx
{
    public LockScreenChildWindow()
    {
        InitializeComponent();
    }

    public void ShowState(LockNavigationState state)
    {
        var pageType = state == LockNavigationState.FocusBackground ? typeof(FocusBackgroundPage) : typeof(LockScreenPage);
        if (LockFrame.CurrentSourcePageType != pageType)
        {
            LockFrame.Navigate(pageType);
        }

        AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
        Activate();
    }
}
