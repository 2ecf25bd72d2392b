using ClassControl.Domain.Models;
using System.Threading.Tasks;

namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 포인터 이벤트 기반 제스처 인식기 인터페이스
    /// Windows UI 포인터 시스템에서 다중 터치 제스처를 검출하고 판정
    /// </summary>
    public interface IGestureRecognizer
    {
        /// <summary>
        /// 포인터 이벤트 데이터를 처리하고 제스처를 인식합니다.
        /// </summary>
        /// <param name="eventData">UI 레이어에서 전달된 포인터 이벤트 데이터</param>
        /// <returns>비동기 작업</returns>
        Task ProcessPointerEventAsync(PointerEventData eventData);

        /// <summary>
        /// 모든 포인터 상태를 리셋합니다.
        /// </summary>
        /// <returns>비동기 작업</returns>
        Task ResetAsync();
    }
}
