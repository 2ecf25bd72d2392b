namespace ClassControl.Domain.Contracts.Application
{
    /// <summary>
    /// 네트워크 연결 상태 변경 이벤트 처리 유서케이스 인터페이스
    /// NetworkStatusChanged 이벤트를 구독하여 네트워크 연결 해제/복구 시 UI 관리
    /// </summary>
    public interface INetworkConnectivityUseCase
    {
        /// <summary>
        /// 네트워크 연결 해제 이벤트 처리
        /// </summary>
        Task OnNetworkDisconnected();

        /// <summary>
        /// 네트워크 연결 복구 이벤트 처리
        /// </summary>
        Task OnNetworkReconnected();

        /// <summary>
        /// 네트워크 상태 변경 버스 구독
        /// </summary>
        void RegisterNetworkListener();

        /// <summary>
        /// 네트워크 상태 변경 버스 구독 해제
        /// </summary>
        void UnregisterNetworkListener();
    }
}
