namespace ClassControl.Domain.Contracts.Application
{
    /// <summary>
    /// 타이머 서비스 팩토리 인터페이스
    /// </summary>
    public interface ITimerServiceFactory
    {
        /// <summary>
        /// 일반 타이머 생성
        /// </summary>
        /// <returns>생성된 타이머</returns>
        ITimerService CreateTimer();

        /// <summary>
        /// 카운트다운 타이머 생성
        /// </summary>
        /// <param name="sessionStartTimeUtc">세션 시작 시간 (UTC)</param>
        /// <param name="duration">지속 시간</param>
        /// <param name="updateInterval">업데이트 간격</param>
        /// <param name="serverUtcNow">서버 현재 시간 (UTC)</param>
        /// <returns>생성된 카운트다운 타이머</returns>
        ICountdownTimerService CreateCountdownTimer(DateTime sessionStartTimeUtc, TimeSpan duration, TimeSpan updateInterval, DateTime? serverUtcNow = null);
    }
}
