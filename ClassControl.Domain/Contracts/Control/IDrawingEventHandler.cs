namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 그리기 이벤트를 처리하는 인터페이스
    /// DrawingOverlay 모드에서 발생하는 마우스 이벤트를 처리
    /// Windows에서는 원격제어 엔진(SendInput) 사용으로 yellow 선 그리기
    /// </summary>
    public interface IDrawingEventHandler
    {
        /// <summary>
        /// 그리기 이벤트 발생 시 발생하는 이벤트
        /// </summary>
        event EventHandler<DrawingEventArgs>? DrawingEventRequested;

        /// <summary>
        /// IsDrawingOverlayActive 상태 변경 요청 이벤트
        /// </summary>
        event EventHandler<DrawingStateEventArgs>? DrawingStateRequested;

        /// <summary>
        /// DrawingOverlay 활성화 요청 이벤트 (기본 dll에서 발생)
        /// </summary>
        event EventHandler? ActivateDrawingOverlayRequested;

        /// <summary>
        /// 그리기 이벤트를 처리합니다.
        /// </summary>
        /// <param name="eventType">이벤트 타입 (start, draw, end, undo, redo, clear)</param>
        /// <param name="x">X 좌표</param>
        /// <param name="y">Y 좌표</param>
        /// <param name="color">그리기 색상</param>
        /// <param name="lineWidth">선 두께</param>
        void ProcessDrawingEvent(string eventType, double? x = null, double? y = null, string color = null!, int lineWidth = 3);

        /// <summary>
        /// DrawingOverlay가 활성화되어 있는지 확인합니다.
        /// </summary>
        bool IsDrawingOverlayActive();

        /// <summary>
        /// DrawingOverlay를 활성화합니다.
        /// </summary>
        void ActivateDrawingOverlay();
    }
}
