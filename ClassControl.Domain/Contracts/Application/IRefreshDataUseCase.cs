using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts.Application
{

    /// <summary>
    /// 데이터 새로고침 usecase 인터페이스
    /// 서버에서 최신 데이터를 가져와 최종적으로 저장-> 저장이벤트 발행-> 이벤트 구독 데이터 관리자가 최신 데이터 적용
    /// </summary>
    public interface IRefreshDataUseCase
    {
        /// <summary>
        /// 서버에서 데이터 가져오기
        /// Domain의 GetRefreshDataUseCase 호출 및 데이터 키 생성
        /// </summary>
        /// <param name="source">새로고침 요청 소스</param>
        /// <returns>비동기 작업</returns>
        Task RefreshDataAsync(RefreshSource source);
    }
}
