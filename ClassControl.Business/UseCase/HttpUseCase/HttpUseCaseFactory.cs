using System;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Enums.Http;

namespace ClassControl.Business.UseCase.HttpUseCase;

/// <summary>
/// Builds a new use case on every call, so a payload set on one instance never carries over into
/// another request.
/// </summary>
public class HttpUseCaseFactory : IHttpUseCaseFactory
{
    private readonly IHttpTaskFactory _httpTaskFactory;
    private readonly IWnsNotificationService _wnsNotificationService;

    public HttpUseCaseFactory(IHttpTaskFactory httpTaskFactory, IWnsNotificationService wnsNotificationService)
    {
        _httpTaskFactory = httpTaskFactory ?? throw new ArgumentNullException(nameof(httpTaskFactory));
        _wnsNotificationService = wnsNotificationService ?? throw new ArgumentNullException(nameof(wnsNotificationService));
    }

    /// <summary>
    /// Only RegisterDevice gets the notification service; the others need just the task factory.
    /// Any HttpUseCaseType value without an arm throws ArgumentException, so a new enum member
    /// needs a matching case here.
    /// </summary>
    public IHttpUseCase GetHttpUseCase(HttpUseCaseType taskType)
    {
        return taskType switch
        {
            HttpUseCaseType.Login => new LoginUseCase(_httpTaskFactory),
            HttpUseCaseType.Rooms => new RoomsUseCase(_httpTaskFactory),
            HttpUseCaseType.Livekit => new LivekitUseCase(_httpTaskFactory),
            HttpUseCaseType.Notices => new NoticesUseCase(_httpTaskFactory),
            HttpUseCaseType.StudentNotice => new StudentNoticeUseCase(_httpTaskFactory),
            HttpUseCaseType.Logout => new LogoutUseCase(_httpTaskFactory),
            HttpUseCaseType.JoinClass => new JoinClassUseCase(_httpTaskFactory),
            HttpUseCaseType.JoinClassFromDialog => new JoinClassFromDialogUseCase(_httpTaskFactory),
            HttpUseCaseType.PublishDeviceInfo => new PublishDeviceInfoUseCase(_httpTaskFactory),
            HttpUseCaseType.RegisterDevice => new RegisterDeviceUseCase(_httpTaskFactory, _wnsNotificationService),
            _ => throw new ArgumentException($"Unsupported task type: {taskType}")
        };
    }
}
