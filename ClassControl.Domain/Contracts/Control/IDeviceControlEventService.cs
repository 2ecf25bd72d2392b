using System;
using System.Threading.Tasks;

namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 장치 제어 이벤트 서비스 인터페이스
    /// </summary>
    public interface IDeviceControlEventService : IDisposable
    {
        /// <summary>
        /// 장치 제어 초기화
        /// </summary>
        void InitializeAsync();

        /// <summary>
        /// 장치 제어 종료
        /// </summary>
        Task ReleaseDeviceControlsAsync();

    }
}
