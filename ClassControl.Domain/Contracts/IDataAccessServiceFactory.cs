using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts
{
    /// <summary>
    /// IDataAccessService 팩토리 인터페이스
    /// Background 스레드에서도 안전하게 ViewModel별 DataAccessService를 생성
    /// </summary>
    public interface IDataAccessServiceFactory
    {
        /// <summary>
        /// 지정된 타입의 IDataAccessService 인스턴스 생성
        /// </summary>
        /// <typeparam name="T">데이터 타입</typeparam>
        /// <param name="serviceType">생성할 서비스 타입</param>
        /// <param name="connectionString">연결 문자열 (DataAccessServiceType.WebSocket인 경우만 사용)</param>
        /// <returns>생성된 IDataAccessService 인스턴스</returns>
        IDataAccessService<T> CreateDataAccessService<T>(DataAccessServiceType serviceType, string? connectionString = null);

        /// <summary>
        /// 지정된 타입이 지원되는지 확인
        /// </summary>
        bool IsSupported(DataAccessServiceType serviceType);
    }
}
