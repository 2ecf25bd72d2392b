using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using NAudio.CoreAudioApi;
using System;
using ClassControl.Domain.Contracts.Livekit;

namespace ClassControl.Business.Service
{

    /// <summary>
    /// 오디오 제어 및 모니터링을 담당하는 서비스
    /// 
    /// 주요 기능:
    /// - 오디오 음소거/해제 제어
    /// - 원격 제어 환경에서의 오디오 정책 강제 실행
    /// 
    /// 사용 시나리오:
    /// - 교육 환경: 강사 제어 시 학생들의 오디오 정책 강제 실행
    /// - 보안 환경: 원격 제어 중 오디오 정책 준수 보장
    /// - 원격 지원: 사용자 오디오 상태 실시간 모니터링
    /// 
    /// 기술적 특징:
    /// - NAudio 라이브러리의 AudioEndpointVolume 기반 구현
    /// - 사용자 예외 없는 무조건적 음소거/해제
    /// 
    /// 동작 원리:
    /// - 기본 오디오 장치가 변경되어도 선택한 장치 유지
    /// - 모니터링 시작 시 해당 장치에 강제 설정
    /// - 다른 프로그램에서 변경해도 즉시 재설정
    /// </summary>
    public class AudioControlService : IAudioControlService, IDisposable
    {
        // 실제로 제어할 오디오 장치
        private MMDevice _defaultDevice;

        // AudioEndpointControl의 강제 모드 상태를 관리하기 위이 필요.. (AudioEndpointControl을 override 메서드 안 쓰고..)
        private bool _isMonitoring;

        // 현재 특정 AudioEndpointVolume 볼륨 음소거 상태. (AudioEndpointControl._endpointVolume.Mute)
        private bool _isMuted;

        // AudioEndpointControl.IsForcedMuteActive getter/setter 조종을 위해서 필요..
        private bool _teacherControlled;

        private bool _disposed;

        // 오디오 장치 제어를 위한 개별 컨트롤들
        private readonly List<AudioEndpointControl> _endpointControls;


        /// <summary>
        /// 오디오가 음소거 상태인지 확인
        /// 모든 활성 장치의 음소거 상태를 종합하여 판정
        /// </summary>
        public bool IsMuted
        {
            get
            {
                lock (_lockObject)
                {
                    return _isMuted;
                }
            }
        }

        /// <summary>
        /// 현재 이 시스템이 강사 제어 상태인지 확인
        /// 실제로 강제 모드가 활성화된 경우에만 true 반환
        /// </summary>
        public bool IsTeacherControlled
        {
            get
            {
                lock (_lockObject)
                {
                    return _teacherControlled && _isMonitoring;
                }
            }
        }

        /// <summary>
        /// 오디오 음소거 상태 변경 이벤트
        /// 볼륨 수동 조정 등으로 상태가 바뀔 때 발생
        /// </summary>
        public event EventHandler<bool> AudioMuteStateChanged;

        /// <summary>
        /// 현재 제어 중인 오디오 장치의 개수
        /// </summary>
        public int ControlledEndpointCount
        {
            get
            {
                lock (_lockObject)
                {
                    return _endpointControls.Count;
                }
            }
        }

        private readonly object _lockObject = new object();
        private readonly ILiveKitService? _liveKitService;

        /// <summary>
        /// AudioControlService 생성자
        /// 기본 오디오 장치를 찾아서 제어 컨트롤 생성
        /// </summary>
        public AudioControlService(
            ILiveKitService? liveKitService
        )
        {
            _liveKitService = liveKitService;

            {
                _endpointControls = new List<AudioEndpointControl>();
            }
            
            // Get the default audio device and create its control.
            RefreshAudioEndpoints();
        }

        /// <summary>
        /// 전체 오디오 음소거
        /// 정책 적용을 위한 관리자 음소거 수행
        /// </summary>
        public void MuteAllAudio()
        {
            if (_disposed)
            {
                return;
            }

            lock (_lockObject)
            {
                foreach (var control in _endpointControls)
                {
                    // 절대적인 음소거 상태를 적용. 볼륨도 0으로 설정함..
                    control.ApplyAbsoluteMute();
                }

                // 전체 음소거로 변경
                _isMuted = true;

                // UI 갱신
                AudioMuteStateChanged?.Invoke(this, true);
            }
        }

        /// <summary>
        /// 전체 오디오 음소거 해제
        /// 정책 해제 시 원래 상태로 복원
        /// </summary>
        public void UnmuteAllAudio()
        {
            if (_disposed)
            {
                return;
            }

            lock (_lockObject)
            {
                foreach (var control in _endpointControls)
                {
                    // 전체 음소거 해제 상태를 적용하고, 볼륨도 기존값(_preMuteVolume)을 복원함..
                    control.ReleaseMute();
                }

                // 전체 음소거 해제로 변경
                _isMuted = false;

                // UI 갱신
                AudioMuteStateChanged?.Invoke(this, false);
            }
        }

        /// <summary>
        /// 오디오 모니터링 시작
        /// 강제 모드 설정
        /// </summary>
        public void StartAudioMonitoring(bool teacherControlled)
        {
            if (_disposed)
            {
                return;
            }

            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObject, 100, ref lockTaken);
                if (!lockTaken)
                {
                    ClassControl.Common.Logger.I("[AudioControlService] Could not acquire lock in StartAudioMonitoring, retrying...");
                    return;
                }

                _teacherControlled = teacherControlled;

                foreach (var control in _endpointControls)
                {
                    control.IsForcedMuteActive = _teacherControlled;
                }

                if (_isMonitoring == false)
                {
                    // 모니터링 상태 설정
                    _isMonitoring = true;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// 오디오 모니터링 중지
        /// 강제 모드 해제 (음소거 상태는 유지)
        /// </summary>
        public void StopAudioMonitoring()
        {
            if (_disposed)
            {
                return;
            }

            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObject, 100, ref lockTaken);
                if (!lockTaken)
                {
                    ClassControl.Common.Logger.I("[AudioControlService] Could not acquire lock in StopAudioMonitoring, retrying...");
                    return;
                }

                if (_isMonitoring == false)
                {
                    return;
                }

                foreach (var control in _endpointControls)
                {
                    control.IsForcedMuteActive = false;
                }

                // 모니터링 상태 해제
                _isMonitoring = false;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// 기본 오디오 출력 장치에 대한 제어 컨트롤을 새로 생성
        /// 
        /// 시스템 설정이나 하드웨어 변경시 새로 찾아서 시스템 반영해야함!
        /// </summary>
        public void RefreshAudioEndpoints()
        {
            if (_disposed)
            {
                return;
            }

            lock (_lockObject)
            {
                foreach (var control in _endpointControls)
                {
                    control.Dispose();
                }
                
                _endpointControls.Clear();

                try
                {
                    // 하드웨어 변경 등을 반영하기 위해 기본 장치를 다시 조회
                    _defaultDevice?.Dispose();
                    _defaultDevice = null;
                    InitializeAudioDevice();

                    if (_defaultDevice == null)
                        return;

                    var endpointControl = new AudioEndpointControl(_defaultDevice);

                    // 현재 모니터링 상태에 따라 강제 모드 설정
                    if (_isMonitoring)
                        endpointControl.IsForcedMuteActive = _teacherControlled;

                    // 볼륨 변경 이벤트 핸들러
                    endpointControl.MuteStateChanged += OnEndpointMuteStateChanged;

                    _endpointControls.Add(endpointControl);
                }
                catch (Exception e)
                {
                    ClassControl.Common.Logger.E($"[AudioControlService] Error creating endpoint control: {e.Message}");
                }

                // 전체 음소거 상태 업데이트
                UpdateMuteState();
            }
        }

        /// <summary>
        /// 기본 오디오 출력 장치 초기화
        /// </summary>
        private void InitializeAudioDevice()
        {
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                _defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            }
            catch (Exception ex)
            {
                ClassControl.Common.Logger.E($"[AudioControlService] Error initializing audio device: {ex.Message}");
            }
        }

        /// <summary>
        /// 개별 장치의 볼륨 변경 이벤트 핸들러
        /// </summary>
        private void OnEndpointMuteStateChanged(object? sender, bool isMuted)
        {
            UpdateMuteState();
        }

        /// <summary>
        /// 전체 음소거 상태 업데이트
        /// 모든 활성 장치가 음소거 상태일 때만 전체 음소거로 간주
        /// </summary>
        private void UpdateMuteState()
        {
            if (_disposed)
            {
                return;
            }

            {
                bool allMuted = true;
                for (var i = 0; i < _endpointControls.Count; i++)
                {
                    if (!_endpointControls[i].IsMuted)
                    {
                        allMuted = false;
                    }
                }

                var allEndpointsMuted = _endpointControls.Count > 0 ? allMuted : false;
                if (_isMuted != allEndpointsMuted)
                {
                    _isMuted = allEndpointsMuted;
                    AudioMuteStateChanged?.Invoke(this, allEndpointsMuted);
                }
            }
        }

        // 상태 변경 시 LiveKit Attributes 전송
        private async Task SendAudioStatusViaLiveKitAsync()
        {
            try
            {
                if (_liveKitService == null)
                {
                    ClassControl.Common.Logger.I("[AudioControlService] LiveKitService not available, skipping audio status update");
                    return;
                }

                // 오디오 상태만 LiveKit으로 전송 (isMuted만)
                var attributes = new Dictionary<string, string>
                {
                    { "isMuted", _isMuted.ToString().ToLower() }
                };


                await this._liveKitService.SetLocalAttributesAsync(attributes);
                
                ClassControl.Common.Logger.I($"[AudioControlService] Audio status sent via LiveKit: IsMuted={_isMuted}");
            }
            catch (Exception ex)
            {
                ClassControl.Common.Logger.E($"[AudioControlService] Error sending audio status via LiveKit: {ex.Message}");
            }
        }

        /// <summary>
        /// 리소스 정리 및 서비스 종료
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            
            StopAudioMonitoring();

            lock (_lockObject)
            {
                // 개별 장치 제어 컨트롤 정리
                foreach (var control in _endpointControls)
                {
                    control.Dispose();
                }

                _endpointControls.Clear();

                // 오디오 장치 정리
                _defaultDevice?.Dispose();
                _defaultDevice = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// 개별 오디오 장치 제어를 위한 내부 클래스
        /// 
        /// 기능:
        /// - AudioEndpointVolume 기반의 개별 장치 제어
        /// - 볼륨 변경 이벤트 처리
        /// - 강제 모드 관리
        /// </summary>
        internal class AudioEndpointControl : IDisposable
        {
            private readonly AudioEndpointVolume _endpointVolume;

            private readonly Guid _enforcementContext;

            // _teacherControlled와 차이점. 객체는 다르지만, 이해를 돕기 위해 서로 모니터하며 같은
            // 상태로 맞춰주는 관계로 표현할 수 있음(직관상, 선생님 제어 상태는 오디오 엔드포인트 제어 상태와 일치하는 의미로 받아들일 수 있음)
            private bool _isForcedMuteActive;

            private bool _disposed;

            // 음소거 직전의 볼륨 레벨을 저장하여 해제 시 복원
            private float _preMuteVolume;

            // 음소거 상태 저장 유무 플래그
            private bool _volumeSaved;

            /// <summary>
            /// 볼륨 음소거 상태가 변경되었을 때 발생하는 이벤트
            /// </summary>
            public event EventHandler<bool>? MuteStateChanged;


            // 각 컨트롤 장치의 강제 모드 활성화 상태(open에 대한 refCall일 수 있기 때문에 프로퍼티는 별도로 보유하는 편이 나음
            public bool IsForcedMuteActive
            {
                get => _isForcedMuteActive;
                set
                {
                    if (_isForcedMuteActive != value)
                    {
                        _isForcedMuteActive = value;

                        // 강제 모드가 활성화되면 즉시 절대적인 음소거 상태 적용하도록..바인딩 로직
                        if (value == true)
                        {
                            ApplyAbsoluteMute();
                        }
                    }
                }
            }

            /// <summary>
            /// 현재 오디오 음소거 상태를 조회합니다.
            /// </summary>
            public bool IsMuted
            {
                get => _endpointVolume.Mute;
            }


            public AudioEndpointControl(MMDevice device)
            {
                _enforcementContext = new Guid("F8A5B3C1-2D4E-5678-9ABC-DEF012345678");


                _endpointVolume = device.AudioEndpointVolume;
                
                // 볼륨 등의 변경 이벤트 구독
                _endpointVolume.OnVolumeNotification += AudioEndpointVolume_OnVolumeNotification;
                
                // 초기 상태 설정
                _preMuteVolume = 0.0f;
                _volumeSaved = false;
            }

            /// <summary>
            /// 현재 오디오 볼륨을 음소거 시 0(볼륨 최소)으로 설정
            /// 정책 강제 실행을 위한 강제 마스터 볼륨 설정
            /// </summary>
            public void ApplyAbsoluteMute()
            {
                if (_disposed)
                {
                    return;
                }

                try
                {
                    // 음소거 상태 볼륨 레벨 복구 용도로 이전 볼륨 상태를 저장
                    if (!_volumeSaved && _endpointVolume.MasterVolumeLevelScalar > 0)
                    {
                        _preMuteVolume = _endpointVolume.MasterVolumeLevelScalar;
                        _volumeSaved = true;
                    }

                    _endpointVolume.Mute = true;

                    // 볼륨을 최소 수준으로 설정하여 확실한 음소거 효과
                    _endpointVolume.MasterVolumeLevelScalar = 0.0f;
                }
                catch (Exception ex)
                {
                    ClassControl.Common.Logger.E($"[AudioEndpointControl] Error applying mute: {ex.Message}");
                }
            }

            public void ReleaseMute()
            {
                if (_disposed)
                {
                    return;
                }

                try
                {
                    _endpointVolume.Mute = false;

                    // 볼륨 레벨 복원
                    if (_volumeSaved)
                    {
                        _endpointVolume.MasterVolumeLevelScalar = _preMuteVolume;
                        _volumeSaved = false;
                    }
                }
                catch (Exception ex)
                {
                    ClassControl.Common.Logger.E($"[AudioEndpointControl] Error releasing mute: {ex.Message}");
                }
            }
            

            private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
            {
                // 강제 모드가 활성화되어 있는데 음소거 해제 시 즉시 다시 음소거
                if (_isForcedMuteActive && !data.Muted)
                {
                    // 즉시 다시 음소거
                    Task.Delay(10).ContinueWith(_ =>
                    {
                        try
                        {
                            ApplyAbsoluteMute();
                        }
                        catch
                        {
                            /* 삼키기 */
                        }
                    });
                }

                MuteStateChanged?.Invoke(this, data.Muted);
            }

            public void Dispose()
            {
                if (!_disposed)
                {
                    try
                    {
                        _endpointVolume.OnVolumeNotification -= AudioEndpointVolume_OnVolumeNotification;
                    }
                    catch (Exception)
                    {
                        /* 이벤트 제거 실패는 무시 */
                    }

                    _endpointVolume?.Dispose();
                    _disposed = true;
                }
            }
        }
    }
}
