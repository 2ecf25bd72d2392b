namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 디스플레이 제어 서비스 인터페이스
    /// 듀얼모니터 시 학생 모니터에만 실행창이 표시되도록 제어
    /// SetDisplayConfig API를 사용하여 교사 모니터는 PC 화면 전용, 학생 모니터는 확장/복제로 설정
    /// </summary>
    public interface IDisplayControlService
    {
        /// <summary>
        /// 교사 모니터를 "PC 화면 전용" 모드로, 학생 모니터를 확장/복제 모드로 설정
        /// </summary>
        public void SetDisplayToPcOnly();

        /// <summary>
        /// SendMassage용 winow 훅 초기화
        /// 화면 변경 시 SetDisplayToPcOnly() 자동 호출
        /// </summary>
        public void Initialize();  

        /// <summary>
        /// 훅을 초기화합니다.
        /// </summary>
        /// <param name="window">윈도우 인스턴스 (MainWindow 또는 호환 가능한 타입)</param>
        public void InitializeHook(object window);  
    }
}
