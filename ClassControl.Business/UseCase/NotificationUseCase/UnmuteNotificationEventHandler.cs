using ClassControl.Domain.Models.Notification;

namespace ClassControl.Business.UseCase.NotificationUseCase
{
    /// <summary>
    /// Notification handler for audio unmute events
    /// </summary>
    public class UnmuteNotificationEventHandler : BaseNotificationEventHandler
    {
        /// <inheritdoc />
        public override string Tag => "UNMUTE_AUDIO";
    }
}
