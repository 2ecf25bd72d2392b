using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// LockScreen 창 관리 서비스 인터페이스
    /// 동적으로 LockScreen 창을 생성하고 제어합니다.
    /// </summary>
    public interface ILockScreenWindowService
    {
        /// <summary>
        /// LockScreen 창을 생성하고 표시
        /// </summary>
        /// <param name="state">LockScreen 네비게이션 상태</param>
        /// <returns>생성 성공 여부</returns>
        Task<bool> ShowLockScreenAsync(LockNavigationState state);

        /// <summary>
        /// LockScreen 창 생성법
        /// </summary>
        /// <param name="state">LockScreen 네비게이션 상태</param>
        /// <returns>생성 성공 여부</returns>
        Task<bool> CreateLockScreenAsync(LockNavigationState state);

        /// <summary>
        /// LockScreen 창 닫기
        /// </summary>
        void CloseLockScreen();

        /// <summary>
        /// 메인 창 핸들 조회
        /// </summary>
        /// <returns>메인 창 핸들</returns>
        IntPtr GetMainWindowHandle();

        /// <summary>
        /// LockScreen 창 핸들 조회
        /// </summary>
        /// <returns>LockScreen 창 핸들</returns>
        IntPtr GetLockScreenWindowHandle();
    }
}
