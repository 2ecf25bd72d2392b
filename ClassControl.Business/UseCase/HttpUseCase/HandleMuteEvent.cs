/*
 * Applies a teacher's mute or unmute command to the student device. The requested state is first
 * saved in the repository's device control class data. The audio service then either mutes all
 * audio and starts monitoring, or stops monitoring and unmutes. When the caller asks for UI
 * updates, the opposite notification tag is removed before the new notification is shown, so a
 * mute notice replaces an earlier unmute notice and the reverse. Payloads that are not a MuteEvent
 * return failure without touching state, and exceptions are logged and returned as failure with
 * their message.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Notification;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleMuteEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
{
    private readonly IRepository _repository;
    private readonly IAudioControlService _audioControlService;
    private readonly IInAppNotificationService _notificationService;

    public HandleMuteEvent(
        IRepository repository,
        IAudioControlService audioControlService,
        IDispactcherQueue dispactcherQueue,
        IToastService toastService,
        IInAppNotificationService notificationService)
    {
        _repository = repository;
        _audioControlService = audioControlService;
        _notificationService = notificationService;
    }

    /// <summary>
    /// The showUIUpdate flag only decides whether a notification appears; the saved flag and the
    /// audio changes happen either way.
    /// </summary>
    protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
    {
        if (data is MuteEvent muteEvent)
        {
            try
            {
                bool muteAudio = muteEvent.EventTypeValue;

                Logger.I($"[HandleMuteEvent] event - mute: {muteAudio}, classId: {Logger.MaskId(data.ClassId)}");

                // The class data is read, one flag is changed and it is written back, so its other
                // fields are kept. The flag is saved before the audio calls run, so it already
                // holds the requested value if those calls throw.
                var deviceControlData = _repository.GetDeviceControlClassData();
                deviceControlData.IsAudioMuted = muteAudio;
                _repository.SetDeviceControlClassData(deviceControlData);

                if (muteAudio)
                {
                    // Student should be muted - mute all apps and start enforcement
                    _audioControlService.MuteAllAudio();
                    _audioControlService.StartAudioMonitoring(teacherControlled: true);
                    
                    Logger.I("[HandleMuteEvent] Audio muted successfully for student with enforcement enabled");

                    // Show notification only for Mute/Unmute (disruptive events)
                    if (showUIUpdate)
                    {
                        // Removing UNMUTE_AUDIO first keeps an older unmute notice from sitting
                        // beside the new mute notice.
                        _notificationService.RemoveNotification("UNMUTE_AUDIO");
                        _notificationService.ShowNotification(new InAppNotification
                        {
                            Tag = "MUTE_AUDIO",
                            Message = "DREAM_SCLS_BODY_YOUR_TEACHER_MUTED_YOUR_DEVICE",
                            ActionData = muteEvent.ClassId,
                            DismissButtonText = "OK"
                        });
                    }

                    return new CommonEventOutput(true);
                }
                else
                {
                    // Student should be unmuted - stop enforcement and unmute all apps
                    _audioControlService.StopAudioMonitoring();
                    // Monitoring stops before audio is unmuted, the reverse of the mute branch, so
                    // the enforcement started there is no longer running when audio comes back.
                    _audioControlService.UnmuteAllAudio();
                    
                    Logger.I("[HandleMuteEvent] Audio unmuted successfully for student, enforcement disabled");

                    // Show notification only for Mute/Unmute (disruptive events)
                    if (showUIUpdate)
                    {
                        _notificationService.RemoveNotification("MUTE_AUDIO");
                        _notificationService.ShowNotification(new InAppNotification
                        {
                            Tag = "UNMUTE_AUDIO",
                            Message = "TEACHER_UNMUTED",
                            ActionData = muteEvent.ClassId,
                            DismissButtonText = "OK"
                        });
                    }

                    return new CommonEventOutput(true);
                }
            }
            catch (Exception ex)
            {
                Logger.E(ex, $"[HandleMuteEvent] Error handling MUTE event");
                // Failure carries the exception text, and IsAudioMuted may already have been saved
                // by this point.
                return new CommonEventOutput(false, ex.Message);
            }
        }

        // Reached only when the payload is not a MuteEvent; the failure has no message.
        return new CommonEventOutput(false);
    }
}
