using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Contracts.Control;

namespace ClassControl.CommonUtils.Background;

/// <summary>
/// 비즈니스 계층(수업 참여 등)이 백그라운드의 메인 창을 다시 보여 줄 때 씁니다.
/// </summary>
public class WindowRestoreService : IWindowRestoreService
{
    public void RestoreMainWindow() => WindowHelper.RestoreMainWindow();
}
