using ClassControl.Common;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Enums.Notification;
using ClassControl.Domain.Models.Notification;

namespace ClassControl.Business.UseCase.NotificationUseCase
{
    /// <summary>
    /// Base implementation for notification event handlers
    /// </summary>
    public abstract class BaseNotificationEventHandler : INotificationEventHandler
    {
        /// <inheritdoc />
        public abstract string Tag { get; }

        /// <inheritdoc />
        public void Execute(InAppNotification notification, NotificationActionType actionType)
        {
            try
            {
                switch (actionType)
                {
                    case NotificationActionType.Default:
                        OnActivated(notification);
                        break;
                    case NotificationActionType.Cancel:
                        OnCancel(notification);
                        break;
                    case NotificationActionType.PrimaryButtonClick:
                        OnPrimaryButtonClick(notification);
                        break;
                    default:
                        OnActivated(notification);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[NotificationHandler] Error executing Tag='{Tag}': {ex.Message}");
            }
        }

        /// <inheritdoc />
        public virtual void OnActivated(InAppNotification notification)
        {
            // Default implementation - override in derived classes
        }

        /// <inheritdoc />
        public virtual void OnCancel(InAppNotification notification)
        {
            // Default implementation - override in derived classes
        }

        /// <inheritdoc />
        public virtual void OnPrimaryButtonClick(InAppNotification notification)
        {
            // Default implementation - override in derived classes
        }

        /// <inheritdoc />
        public virtual void OnSecondaryButtonClick(InAppNotification notification)
        {
            // Default implementation - override in derived classes
        }
    }
}
