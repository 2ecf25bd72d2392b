using ClassControl.Domain.Models.Notification;

namespace ClassControl.Business.UseCase.NotificationUseCase
{
    /// <summary>
    /// Notification handler for audio mute events
    /// </summary>
    public class MuteNotificationEventHandler : BaseNotificationEventHandler
    {
        /// <inheritdoc />
        public override string Tag => "MUTE_AUDIO";
    }
}
