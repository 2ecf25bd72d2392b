namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// Battery 제어 서비스 인터페이스
    /// WMI를 사용하여 Battery 레벨 (0-5)을 계산하고 변경 시 이벤트 발송
    /// </summary>
    public interface IBatteryControlService
    {
        /// <summary>
        /// 현재 Battery stage (0-5)
        /// </summary>
        public int CurrentStage { get; }

        /// <summary>
        /// Battery stage 변경 이벤트
        /// </summary>
        public event EventHandler<BatteryStageChangedEventArgs>? StageChanged;

        /// <summary>
        /// Battery 모니터링 시작
        /// WMI polling 방식으로 지정된 간격마다 배터리 stage 확인
        /// </summary>
        public void StartMonitoring();

        /// <summary>
        /// Battery 모니터링 중지
        /// </summary>
        public void StopMonitoring();
    }
}
