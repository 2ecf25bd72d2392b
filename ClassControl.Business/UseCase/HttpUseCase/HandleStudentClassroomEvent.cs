/*
 * Refreshes the classroom data for the class id in a device control payload. It runs the
 * GetRoomById HTTP task with a request built from that id. An empty or missing id skips the call
 * and still returns success, and an exception is logged and returned as failure with its message.
 */
using System.Net;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http.Request;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleStudentClassroomEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
{
    private readonly IHttpTaskFactory _httpTaskFactory;

    public HandleStudentClassroomEvent(IHttpTaskFactory httpTaskFactory)
    {
        _httpTaskFactory = httpTaskFactory;
    }

    protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
    {
        try
        {
            string? classroomId = data.ClassId;
            
            if (!string.IsNullOrEmpty(classroomId))
            {
                // Refresh classroom data by calling GetRoomByIdTask
                var getRoomByIdRequest = new GetRoomByIdTaskRequest 
                { 
                    ClassroomId = classroomId 
                };
                
                var httpTask = _httpTaskFactory.GetHttpTask(HttpTaskType.GetRoomById);
                // The task's result is awaited but not inspected, so the event reports success
                // whenever Execute finishes without throwing.
                await httpTask.Execute(getRoomByIdRequest);
                
                // This line is logged only after the request has completed.
                Logger.I($"[HandleStudentClassroomEvent] Refreshing classroom data for class {Logger.MaskId(classroomId)}");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[HandleStudentClassroomEvent] Error handling student/classroom refresh event");
            // Failure still carries HttpStatusCode.OK, as success does, so callers must read the
            // flag.
            return new CommonEventOutput(false, ex.Message, HttpStatusCode.OK, null);
        }

        return new CommonEventOutput(true, null, HttpStatusCode.OK, null);
    }
}
