using ClassControl.Domain.Contracts.Application;

namespace ClassControl.Domain.Contracts.Application
{
    /// <summary>
    /// 카운트다운 타이머 서비스 인터페이스
    /// </summary>
    public interface ICountdownTimerService : ITimerService, IDisposable
    {
        /// <summary>
        /// 남은 시간
        /// </summary>
        TimeSpan TimeRemaining { get; }

        /// <summary>
        /// 전체 지속 시간
        /// </summary>
        TimeSpan TotalDuration { get; }

        /// <summary>
        /// 인스턴스 ID (디버깅/로깅용)
        /// </summary>
        int InstanceId { get; }

        /// <summary>
        /// 타이머 틱 이벤트 (남은 시간 포함)
        /// </summary>
        event EventHandler<TimeSpan>? TimerTick;

        /// <summary>
        /// 타이머 완료 이벤트
        /// </summary>
        event EventHandler? TimerCompleted;

        /// <summary>
        /// 진행률 변경 이벤트
        /// </summary>
        event EventHandler<double>? ProgressChanged;

        /// <summary>
        /// 타이머 초기화
        /// </summary>
        /// <param name="sessionStartTimeUtc">세션 시작 시간 (UTC)</param>
        /// <param name="duration">지속 시간</param>
        /// <param name="updateInterval">업데이트 간격 (기본값: 1초)</param>
        /// <param name="serverUtcNow">서버 현재 시간 (UTC)</param>
        void Initialize(DateTime sessionStartTimeUtc, TimeSpan duration, TimeSpan updateInterval, DateTime? serverUtcNow = null);

        /// <summary>
        /// 타이머 시작
        /// </summary>
        void Start();

        /// <summary>
        /// 타이머 리셋
        /// </summary>
        void Reset();

        /// <summary>
        /// 세션 시간 연장
        /// </summary>
        /// <param name="extensionMinutes">연장 시간 (분)</param>
        void Extend(int extensionMinutes);

        /// <summary>
        /// 세션 정보 업데이트 (시간 리셋 없이 기존 타이머에 새 데이터 적용)
        /// </summary>
        /// <param name="newStartTimeUtc">새로운 시작 시간 (UTC)</param>
        /// <param name="newDurationMinutes">새로운 지속 시간 (분)</param>
        /// <param name="serverUtcNow">서버 현재 시간 (UTC)</param>
        void Update(DateTime newStartTimeUtc, int newDurationMinutes, DateTime? serverUtcNow = null);
    }
}
