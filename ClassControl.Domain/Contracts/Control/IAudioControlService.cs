namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 오디오 제어 서비스 인터페이스
    /// Windows Core Audio API를 활용한 시스템 오디오 음소거 기능 제공
    /// </summary>
    public interface IAudioControlService
    {
        /// <summary>
        /// 현재 오디오 음소거 상태
        /// </summary>
        public bool IsMuted { get; }

        /// <summary>
        /// 교사 제어 모드 여부
        /// </summary>
        public bool IsTeacherControlled { get; }

        /// <summary>
        /// 오디오 음소거 상태 변경 이벤트
        /// </summary>
        public event EventHandler<bool>? AudioMuteStateChanged;

        /// <summary>
        /// 교사 명령에 의한 시스템 오디오 음소거
        /// 악성행위 방지를 위해 외부 마스터 볼륨 변경 감지 시 즉시 차단
        /// </summary>
        public void MuteAllAudio();

        /// <summary>
        /// 오디오 음소거 해제
        /// 업무종료 또는 교사 명령 시 음소거 해제
        /// </summary>
        public void UnmuteAllAudio();

        /// <summary>
        /// 악성행위 방지를 위한 실시간 오디오 모니터링 시작
        /// Windows Vista 이상 Core Audio API IAudioEndpointVolumeCallback 이벤트 기반 감지
        /// </summary>
        /// <param name="teacherControlled">교사 제어 모드 여부</param>
        public void StartAudioMonitoring(bool teacherControlled = true);

        /// <summary>
        /// 실시간 오디오 모니터링 중지
        /// </summary>
        public void StopAudioMonitoring();

        /// <summary>
        /// 오디오 엔드포인트 재탐지
        /// 디바이스 연결/해제 시 수동으로 엔드포인트 재탐지 요청
        /// </summary>
        public void RefreshAudioEndpoints();

        /// <summary>
        /// 현재 제어 중인 엔드포인트 수 (모니터링 지속 로깅용)
        /// </summary>
        public int ControlledEndpointCount { get; }
    }
}
