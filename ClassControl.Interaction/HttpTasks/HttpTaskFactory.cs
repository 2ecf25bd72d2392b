using System;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Http;
using ClassControl.Interaction.Http.Tasks;

namespace ClassControl.Interaction.HttpTasks;

public class HttpTaskFactory : IHttpTaskFactory
{
    private readonly IRepository _repository;

    public HttpTaskFactory(IRepository repository)
    {
        _repository = repository;
    }

    public IHttpTask GetHttpTask(HttpTaskType taskType)
    {
        return taskType switch
        {
            HttpTaskType.Login => new LoginTask(_repository),
            HttpTaskType.REFRESH_TOKEN => new RefreshTokenTask(_repository),
            HttpTaskType.GET_AUTH_URL => new GetAuthUrlTask(_repository),
            HttpTaskType.LOGOUT => new LogoutTask(_repository),
            HttpTaskType.REGISTER_DEVICE => new RegisterDeviceTask(_repository),
            HttpTaskType.DEREGISTER_DEVICE => new DeregisterDeviceTask(_repository),
            HttpTaskType.PUSH_DEVICE_INFO => new PublishDeviceInfoTask(_repository),
            HttpTaskType.GET_ROOMS => new RoomsTask(_repository),
            HttpTaskType.GET_ROOM_BY_ID => new GetRoomByIdTask(_repository),
            HttpTaskType.GET_ROOM_ORDER => new GetRoomOrderTask(_repository),
            HttpTaskType.SAVE_ROOM_ORDER => new SaveRoomOrderTask(_repository),
            HttpTaskType.JOIN_CLASS => new JoinClassTask(_repository),
            HttpTaskType.liveKit_Task => new LivekitTask(_repository),
            HttpTaskType.GET_GROUPS_BY_CLASSROOM_ID => new GetGroupsByClassroomIdTask(_repository),
            HttpTaskType.GET_USER_BY_ID => new GetUserByIdTask(_repository),
            HttpTaskType.NOTICE => new NoticesTask(_repository),
            HttpTaskType.STUDENT_NOTICES => new StudentNoticesTask(_repository),
            _ => throw new ArgumentException($"Unsupported task type: {taskType}")
        };
    }
}
