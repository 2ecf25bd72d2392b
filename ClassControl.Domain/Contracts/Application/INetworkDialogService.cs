namespace ClassControl.Domain.Contracts.Application
{
    /// <summary>
    /// 네트워크 다이얼로그 서비스 인터페이스
    /// 디바이스의 네트워크 연결 상태 관리 및 다이얼로그 표시 담당
    /// NetworkControlService .ConnectionStatusChanged 이벤트 수신
    /// </summary>
    public interface INetworkDialogService
    {
        /// <summary>
        /// 네트워크 모니터링 초기화
        /// NetworkControlService.ConnectionStatusChanged 이벤트 구독
        /// </summary>
        public void InitializeNetworkMonitoring();
    }
}
