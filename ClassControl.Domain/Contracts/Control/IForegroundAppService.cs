using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 포그라운드 윈도우 앱 모니터링을 관리하는 서비스 인터페이스
    /// </summary>
    public interface IForegroundAppService : IDisposable
    {
        /// <summary>
        /// 포그라운드 윈도우 모니터링을 시작합니다.
        /// </summary>
        void StartMonitoring();

        /// <summary>
        /// 포그라운드 윈도우 모니터링을 중지합니다.
        /// </summary>
        void StopMonitoring();

        /// <summary>
        /// 포그라운드 윈도우가 변경될 때 발생하는 이벤트
        /// </summary>
        event EventHandler<ForegroundAppChangedEventArgs>? ForegroundAppChanged;

        /// <summary>
        /// 현재 포그라운드 윈도우 정보를 반환합니다.
        /// </summary>
        /// <returns>현재 포그라운드 윈도우 정보</returns>
        ForegroundAppInfo GetCurrentForegroundApp();

        /// <summary>
        /// 지정된 윈도우를 포커스 락 대상으로 설정합니다
        /// </summary>
        /// <param name="hwnd">포커스할 윈도우 핸들</param>
        /// <param name="appName">앱 이름 (로깅용)</param>
        void SetFocusLock(IntPtr hwnd, string appName);

        /// <summary>
        /// 백그라운드 윈도우를 강제 유지 리스트에 등록합니다.
        /// 워치독 루프에서 SetWindowPos(HWND_TOPMOST) + ShowWindow(SW_SHOWNOACTIVATE)로
        /// 매 1.5초마다 앞쪽으로 강제 복귀시킵니다.
        /// </summary>
        /// <param name="hwnd">강제 유지할 백그라운드 윈도우 핸들</param>
        void SetFocusBackgroundWindow(IntPtr hwnd);

        /// <summary>
        /// 백그라운드 윈도우 강제 유지 리스트를 초기화합니다.
        /// </summary>
        void ClearFocusBackgroundWindow();

        /// <summary>
        /// 포커스 타겟 윈도우를 SetForegroundWindow()로 직접 이동을 시도합니다.
        /// </summary>
        /// <returns>이동 성공 여부</returns>
        bool TrySetForeground();
    }
}
