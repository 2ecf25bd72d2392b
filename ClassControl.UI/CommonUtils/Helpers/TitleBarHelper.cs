using Microsoft.UI;
using Microsoft.UI.Xaml;

namespace ClassControl.CommonUtils.Helpers;

/// <summary>
/// 타이틀바 캡션 버튼(최소화/최대화/닫기) 색을 시스템 테마에 맞춥니다.
/// </summary>
public static class TitleBarHelper
{
    public static void ApplySystemThemeToCaptionButtons(Window window, UIElement titleBar)
    {
        var titleBarElement = titleBar as FrameworkElement;
        var theme = titleBarElement?.ActualTheme ?? ElementTheme.Default;
        if (theme == ElementTheme.Default)
        {
            theme = Application.Current.RequestedTheme == ApplicationTheme.Dark ? ElementTheme.Dark : ElementTheme.Light;
        }

        var appTitleBar = window.AppWindow.TitleBar;
        var foreground = theme == ElementTheme.Dark ? Colors.White : Colors.Black;
        appTitleBar.ButtonForegroundColor = foreground;
        appTitleBar.ButtonHoverForegroundColor = foreground;
        appTitleBar.ButtonBackgroundColor = Colors.Transparent;
        appTitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
    }
}
