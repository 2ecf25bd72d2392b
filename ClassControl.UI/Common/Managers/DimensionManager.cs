using Microsoft.UI.Xaml;

namespace ClassControl.Common.Managers;

/// <summary>
/// 반응형 UI를 위한 창 크기 관리자 (MainWindow가 시작할 때 한 번 초기화합니다)
/// </summary>
public sealed class DimensionManager
{
    public static DimensionManager Instance { get; } = new();

    private Window? _window;

    private DimensionManager() { }

    public void Initialize(Window window)
    {
        _window = window;
        Logger.I("[DimensionManager] Initialized");
    }
}
