/*
 * Handles a classroom-added device control payload by fetching that room through the GetRoomById
 * HTTP task, and reports the task's success flag and error in a CommonEventOutput. Payloads of any
 * other subtype, and any thrown exception, produce a failed output instead.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http.Request;
using System.Net;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class AddClassroomEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private IHttpTaskFactory _httpTaskFactory;

        public AddClassroomEvent(IHttpTaskFactory httpTaskFactory)
        {
            _httpTaskFactory = httpTaskFactory;
        }

        protected override async Task<CommonEventOutput>ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is ClassroomAddedEvent classroomAdded)
            {
                try
                {
                    Logger.I($"[AddClassroomEvent] new class added");
                    // The event's EventTypeValue carries the classroom id used for the room
                    // lookup.
                    var request = new GetRoomByIdTaskRequest() { ClassroomId = classroomAdded.EventTypeValue };
                    var response = await _httpTaskFactory.GetHttpTask(HttpTaskType.GetRoomById).Execute(request);
                    Logger.I($"[AddClassroomEvent] new class added response : {response.StatusCode} {response.Error}");
                    return new(response.IsSuccess, response.Error, HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    Logger.E(ex, $"[AddClassroomEvent] Error handling AddClassroomEvent event: {ex.Message}");
                }
            }

            // Reached for payloads that are not a ClassroomAddedEvent and after a caught
            // exception; the error is null here, so an exception message is only logged, not
            // returned.
            return new(false, null, HttpStatusCode.OK);
        }
    }
}
