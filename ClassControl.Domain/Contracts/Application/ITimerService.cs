namespace ClassControl.Domain.Contracts.Application
{
    /// <summary>
    /// 타이머 서비스 인터페이스
    /// </summary>
    public interface ITimerService : IDisposable
    {
        /// <summary>
        /// 타이머 동작 여부
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// 타이머 틱 이벤트
        /// </summary>
        event EventHandler? Tick;

        /// <summary>
        /// 지정된 간격으로 타이머 시작
        /// </summary>
        /// <param name="interval">틱 간격</param>
        void Start(TimeSpan interval);

        /// <summary>
        /// 타이머 중지
        /// </summary>
        void Stop();
    }
}
