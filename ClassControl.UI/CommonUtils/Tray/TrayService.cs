using System.Drawing;
using ClassControl.Common;
using H.NotifyIcon.Core;

namespace ClassControl.CommonUtils.Tray;

/// <summary>
/// 트레이로 내려간(숨겨진) 메인 창을 맡습니다. App이 메인 창을 만든 뒤 하나 만듭니다.
/// 숨겨진 창은 앱을 다시 실행하면(Program.OnActivated → MainWindow.RestoreFromTray) 돌아옵니다;
/// 알림 영역 아이콘(H.NotifyIcon)을 클릭해도 같습니다. 아이콘은 앱이 도는 동안 있고 프로세스가 끝날 때 지웁니다.
/// </summary>
public class TrayService
{
    private readonly MainWindow _window;
    private readonly Icon _icon;
    private readonly TrayIcon _trayIcon;

    public TrayService(MainWindow window)
    {
        _window = window;
        _icon = new Icon(Path.Combine(AppContext.BaseDirectory, "Assets/Icons/TrayIcon.ico"));
        _trayIcon = new TrayIcon { Icon = _icon.Handle, ToolTip = window.Title, UseStandardTooltip = true };
        _trayIcon.MessageWindow.MouseEventReceived += (_, e) =>
        {
            if (e.MouseEvent == MouseEvent.IconLeftMouseUp)
            {
                _window.RestoreFromTray();
            }
        };
        _trayIcon.Create();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => _trayIcon.Dispose();
        Logger.I("[TrayService] Created for the main window");
    }
}
