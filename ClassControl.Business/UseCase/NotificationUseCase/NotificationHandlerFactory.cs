using System;
using ClassControl.Business.UseCase.NotificationUseCase;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Notification;

namespace ClassControl.Business.UseCase.NotificationUseCase
{
    /// <summary>
    /// Factory for creating notification event handlers based on type
    /// </summary>
    public class NotificationHandlerFactory : INotificationHandlerFactory
    {
        private readonly IRepository _repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationHandlerFactory"/> class.
        /// </summary>
        /// <param name="repository">The repository instance</param>
        public NotificationHandlerFactory(IRepository repository)
        {
            _repository = repository;
        }

        /// <inheritdoc />
        public INotificationEventHandler GetHandler(NotificationEventType type)
        {
            return type switch
            {
                NotificationEventType.Mute => new MuteNotificationEventHandler(),
                NotificationEventType.Unmute => new UnmuteNotificationEventHandler(),
                _ => throw new ArgumentException($"Unsupported notification type: {type}")
            };
        }
    }
}
