using ClassControl.Common;

namespace ClassControl.CommonUtils.Tray;

/// <summary>
/// 트레이로 내려간(숨겨진) 메인 창을 맡습니다. App이 메인 창을 만든 뒤 하나 만듭니다.
/// 숨겨진 창은 앱을 다시 실행하면(Program.OnActivated → MainWindow.RestoreFromTray) 돌아옵니다;
/// 알림 영역 아이콘 자체는 아직 없습니다.
/// </summary>
public class TrayService
{
    private readonly MainWindow _window;

    public TrayService(MainWindow window)
    {
        _window = window;
        Logger.I("[TrayService] Created for the main window");
    }
}
