/*
 * Refreshes the groups of the class named in a device control payload. It runs the
 * GetGroupsByClassroomId HTTP task from the factory with the payload's ClassId as the classroom
 * id. The task's result is not inspected, so the handler reports success once the call completes
 * without throwing.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http.Request;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    /// <summary>
    /// Handles GROUP_REFRESH device control events by fetching the current class's groups.
    /// </summary>
    public class HandleGroupRefreshEvent : ClassControl.Business.UseCase.EventUseCase.BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly IHttpTaskFactory _httpTaskFactory;

        public HandleGroupRefreshEvent(IHttpTaskFactory httpTaskFactory)
        {
            _httpTaskFactory = httpTaskFactory;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            try
            {
                string classroomId = data.ClassId;
                // A null or empty ClassId skips the request but still returns success.
                if (!string.IsNullOrEmpty(classroomId))
                {
                    var request = new GetGroupsByClassroomIdTaskRequest { ClassroomId = classroomId };
                    await _httpTaskFactory.GetHttpTask(HttpTaskType.GetGroupsByClassroomId).Execute(request);
                    Logger.I($"[HandleGroupRefreshEvent] GROUP_REFRESH: Groups refreshed for class {Logger.MaskId(classroomId)}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the factory or the task are logged and turned into a failed
                // output carrying the exception message.
                Logger.E(ex, "[HandleGroupRefreshEvent] Error handling GROUP_REFRESH event");
                return new CommonEventOutput(false, ex.Message);
            }

            return new CommonEventOutput(true);
        }
    }
}
