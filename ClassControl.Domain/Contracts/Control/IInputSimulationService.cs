using ClassControl.Domain.Enums.RemoteControl;
using System.Threading.Tasks;

namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 시스템 입력 시뮬레이션 서비스 인터페이스
    /// </summary>
    public interface IInputSimulationService
    {
        /// <summary>
        /// 마우스 이동을 시뮬레이션합니다.
        /// </summary>
        /// <param name="x">X 좌표</param>
        /// <param name="y">Y 좌표</param>
        Task SimulateMouseMove(int x, int y);

        /// <summary>
        /// 마우스 클릭을 시뮬레이션합니다.
        /// </summary>
        /// <param name="button">마우스 버튼</param>
        /// <param name="action">액션</param>
        /// <param name="x">X 좌표</param>
        /// <param name="y">Y 좌표</param>
        Task SimulateMouseClick(MouseButton button, MouseAction action, int x, int y);

        /// <summary>
        /// 키보드 키 다운을 시뮬레이션합니다.
        /// </summary>
        /// <param name="keyCode">키 코드</param>
        Task SimulateKeyDown(int keyCode);

        /// <summary>
        /// 키보드 키 업을 시뮬레이션합니다.
        /// </summary>
        /// <param name="keyCode">키 코드</param>
        Task SimulateKeyUp(int keyCode);

        /// <summary>
        /// 키보드 키 누르기를 시뮬레이션합니다 (keydown + keyup).
        /// </summary>
        /// <param name="keyCode">키 코드</param>
        Task SimulateKeyPress(int keyCode);

        /// <summary>
        /// 마우스 더블클릭을 시뮬레이션합니다.
        /// </summary>
        /// <param name="button">마우스 버튼</param>
        /// <param name="x">X 좌표</param>
        /// <param name="y">Y 좌표</param>
        Task SimulateMouseDoubleClick(MouseButton button, int x, int y);

        /// <summary>
        /// 마우스 휠 스크롤을 시뮬레이션합니다.
        /// </summary>
        /// <param name="deltaX">수평 스크롤 양</param>
        /// <param name="deltaY">수직 스크롤 양</param>
        Task SimulateMouseScroll(int deltaX, int deltaY);

        /// <summary>
        /// 수정자와 함께 키보드 키 다운을 시뮬레이션합니다.
        /// </summary>
        /// <param name="keyCode">키 코드</param>
        /// <param name="modifiers">수정자 키</param>
        Task SimulateKeyDownWithModifiers(int keyCode, KeyModifier modifiers);

        /// <summary>
        /// 수정자와 함께 키보드 키 업을 시뮬레이션합니다.
        /// </summary>
        /// <param name="keyCode">키 코드</param>
        /// <param name="modifiers">수정자 키</param>
        Task SimulateKeyUpWithModifiers(int keyCode, KeyModifier modifiers);

        /// <summary>
        /// 핀치 줌 제스처를 시뮬레이션합니다.
        /// </summary>
        /// <param name="scale">확대/축소 비율</param>
        /// <param name="centerX">중심점 X 좌표</param>
        /// <param name="centerY">중심점 Y 좌표</param>
        Task SimulatePinch(double scale, int centerX, int centerY);

        /// <summary>
        /// 회전 제스처를 시뮬레이션합니다.
        /// </summary>
        /// <param name="rotation">회전 각도</param>
        /// <param name="centerX">중심점 X 좌표</param>
        /// <param name="centerY">중심점 Y 좌표</param>
        Task SimulateRotate(double rotation, int centerX, int centerY);

        /// <summary>
        /// 두 손가락 스크롤을 시뮬레이션합니다.
        /// </summary>
        /// <param name="deltaX">수평 스크롤 양</param>
        /// <param name="deltaY">수직 스크롤 양</param>
        Task SimulateTwoFingerScroll(int deltaX, int deltaY);

        /// <summary>
        /// 모든 입력 상태를 초기화합니다.
        /// </summary>
        Task ResetAllInputs();
    }
}
