namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 그리기 이벤트를 처리하는 서비스 인터페이스
    /// WebSocket/WebView2를 통해 받은 그리기 이벤트를 DrawingOverlay에 전달
    /// </summary>
    public interface IDrawingEventService
    {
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
        bool IsDrawingOverlayActive { get; }

        /// <summary>
        /// DrawingOverlay를 활성화합니다.
        /// </summary>
        void ActivateDrawingOverlay();
    }
}
