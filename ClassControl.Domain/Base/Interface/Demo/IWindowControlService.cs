namespace ClassControl.Base.Interface.Demo
{
    /// <summary>
    /// 윈도우 제어 서비스 인터페이스
    /// 창 관리 및 제어 기능 제공
    /// </summary>
    public interface IWindowControlService
    {
        /// <summary>
        /// 현재 포커스된 윈도우의 핸들을 반환합니다.
        /// </summary>
        /// <returns>윈도우 핸들 (실패 시 IntPtr.Zero)</returns>
        IntPtr GetCurrentWindowHandle();

        /// <summary>
        /// UniversalWindow 포그라운드 핸들을 반환합니다.
        /// DesktopWindow 서브클래스(업무종료, 실행기 등)는 GetForegroundWindow가
        /// 데스크톱 윈도우를 반환하므로, EnumWindows로 으로 대체 탐색.
        /// </summary>
        IntPtr GetCurrentApplicationWindowHandle();

        /// <summary>
        /// 윈도우를 전체화면 모드로 설정합니다.
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool MakeFullScreen(IntPtr windowHandle);

        /// <summary>
        /// 윈도우를 키오스크 모드로 설정합니다.
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool ApplyKioskMode(IntPtr windowHandle);

        /// <summary>
        /// 윈도우에서 creation window 없애기
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool RemoveWindowChrome(IntPtr windowHandle);

        /// <summary>
        /// 윈도우를 최상위로 고정합니다.
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool PinToTop(IntPtr windowHandle);

        /// <summary>
        /// 윈도우 고정 해제
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool UnpinFromTop(IntPtr windowHandle);

        /// <summary>
        /// 교사 LockScreen UI 요소들에 잠금 화면 효과를 적용합니다.
        /// 버튼 비활성화와 반투명 오버레이를 통해 UI 변경을 방지합니다.
        /// </summary>
        /// <returns>성공 여부</returns>
        bool ApplyLockScreenEffects();

        /// <summary>
        /// 윈도우 복원
        /// </summary>
        /// <param name="windowHandle">대상 윈도우 핸들</param>
        /// <returns>성공 여부</returns>
        bool RestoreWindow(IntPtr windowHandle);
    }
}
