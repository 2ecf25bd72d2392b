using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using System;
using System.Text.Json;
using System.Threading.Tasks;


namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class JoinClassroomEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private IOpenAppService openAppService;
        private IAudioControlService audioControlService;
        private IBatteryControlService batteryControlService;
        private ILockScreenWindowService lockScreenWindowService;
        private readonly IRepository _repository;
        private readonly IHttpUseCaseFactory _httpUseCaseFactory;
        private readonly IEventUseCaseFactory _eventUseCaseFactory;
        private readonly IDispactcherQueue _dispactcherQueue;
        private readonly ILiveKitService _liveKitService;
        private readonly IRunningAppEventService _runningAppEventService;
        private readonly IWindowRestoreService _windowRestoreService;
        private readonly ILockScreenWindowService _lockScreenWindowService;

        public JoinClassroomEvent(IEventUseCaseFactory eventUseCaseFactory, ILiveKitService liveKitService, IHttpUseCaseFactory httpUseCaseFactory,
           IRepository repository, IDispactcherQueue dispactcherQueue, IOpenAppService openAppService, IRunningAppEventService runningAppEventService,
           IAudioControlService audioControlService, IBatteryControlService batteryControlService, IWindowRestoreService windowRestoreService, ILockScreenWindowService lockScreenWindowService)
        {
            this.openAppService = openAppService;
            this.audioControlService = audioControlService;
            this.batteryControlService = batteryControlService;
            this.lockScreenWindowService = lockScreenWindowService;

            _repository = repository;
            _httpUseCaseFactory = httpUseCaseFactory;
            _eventUseCaseFactory = eventUseCaseFactory;
            _dispactcherQueue = dispactcherQueue;
            _liveKitService = liveKitService;
            _runningAppEventService = runningAppEventService;
            _windowRestoreService = windowRestoreService;
            _lockScreenWindowService = lockScreenWindowService;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            //stop running stuff
            DeviceControlClassData deviceControlClassData = _repository.GetDeviceControlClassData();

            if (!string.IsNullOrEmpty(deviceControlClassData.classId))
            {
                DeviceControlPayload deviceControl = new DeviceControlPayload
                {
                    EventTypeKeyString = DeviceControlEventType.CLASS.ToString(),
                    ClassId = deviceControlClassData.classId,
                };
                 await _eventUseCaseFactory.GetUseCase(EventUseCaseType.KILL_RUNNING_PROCESS).Execute(deviceControl, false);
            }

            Logger.I("[CONTROLEVENT] Handling AUTO_JOIN_CLASSROOM event for sender");
            var joinClassHttpUseCase = _httpUseCaseFactory.GetHttpUseCase(HttpUseCaseType.JoinClassFromDialog);
            if (data is JoinClassEvent joinClassEvent)
            {
                var request = new JoinClassUseCaseRequest
                {
                    code = joinClassEvent.EventTypeValue
                };
                joinClassHttpUseCase.SetDataObject(request);
            }

            HttpUseCaseResponse response = await joinClassHttpUseCase.Execute();

            if (response.IsSuccess)
            {
                _repository.clearDeviceControlClassDate();
                await _liveKitService.ExitLiveKitRoom();

                JoinClassResponse joinClassResponse = JsonSerializer.Deserialize<JoinClassResponse>(response.Data);
                var room = _repository.GetRoomById(joinClassResponse.ClassroomId);

                if (!string.IsNullOrEmpty(joinClassResponse?.ClassroomId))
                {
                    //set class in global variable
                    ClassStateTracker.SetClassInProgress(joinClassResponse.ClassroomId);

                    DeviceControlClassData controlClassData = _repository.GetDeviceControlClassData();
                    controlClassData.classId = joinClassResponse.ClassroomId;  // since we have not gotten ControlClass payload so save explicitely
                    _repository.SetDeviceControlClassData(controlClassData);
                }

                _dispactcherQueue.DispatchToUIThread(() =>
                {
                    _repository.NavigateTo(NavigationState.Classroom, room);
                });
                JoinClassResponse classResponse = _repository.GetLivekitTokenData();
                if (classResponse.Token != null)
                {
                    await JoinLivekitAsync(classResponse);
                    CreateLockScreen();
                    openAppService.DiscoverAllAppsAsync();
                    audioControlService.StartAudioMonitoring();
                    batteryControlService.StartMonitoring();
                    _runningAppEventService.OnClassRoomStarted();
                }
                Logger.I("[CONTROLEVENT] Handling AUTO_JOIN_CLASSROOM event : SUCCESS");

                _windowRestoreService.RestoreMainWindow();
                return new CommonEventOutput(true, null, response.StatusCode, null);
            }
            else
            {
                Logger.W($"[CONTROLEVENT] Handling AUTO_JOIN_CLASSROOM event : FAIL {response.Error} ErrorCode: {response.ErrorResponse?.ErrorCode}");
                return new CommonEventOutput(false, response.Error, response.StatusCode, response.ErrorResponse?.ErrorCode);
            }
        }

        private async Task JoinLivekitAsync(JoinClassResponse classResponse)
        {
            var joined = await _liveKitService.JoinRoomAsync(classResponse.Url!, classResponse.Token!);
            var pslive = await _liveKitService.PublishStudentScreen();

            Logger.I($"[CONTROLEVENT] Join Livekit : {joined} {pslive}");
        }

        private async Task CreateLockScreen()
        {
            _lockScreenWindowService.CreateLockScreenAsync(LockNavigationState.classRoom);
        }
    }
}
