using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;

namespace ClassControl.Business.UseCase.HttpUseCase;

/// <summary>
/// The caller supplies ClassroomId, and fetchRoomData decides whether the room lookup runs at all.
/// </summary>
public class JoinClassUseCase : HttpUseCase
{
    public JoinClassUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }

    public override async Task<HttpUseCaseResponse> Execute()
    {
        var tasks = new List<Task<HttpTaskResponse>>();
        try
        {
            var joinClassTask = _httpTaskFactory.GetHttpTask(HttpTaskType.JoinClass);
            var request = dataObject as JoinClassUseCaseRequest;
            var joinClassRequest = new JoinClassTaskRequest
            {
                code = request.code
            };
            joinClassTask.SetBodyObject(joinClassRequest);
            // The task is started but not awaited yet, so the join and the room lookup run
            // concurrently. The lookup therefore cannot use anything from the join result.
            tasks.Add(joinClassTask.Execute());
            
            if (request.fetchRoomData)
            {
                var getRoomByIdTask = _httpTaskFactory.GetHttpTask(HttpTaskType.GetRoomById);
                var getRoomRequest = new GetRoomByIdTaskRequest
                {
                    ClassroomId = request.ClassroomId
                };
                getRoomByIdTask.SetBodyObject(getRoomRequest);
                tasks.Add(getRoomByIdTask.Execute());
            }

            var responses = await Task.WhenAll(tasks);

            // Only the join response at index 0 is returned. It is always added first, so the
            // length is at least 1 and the room lookup response is ignored.
            return responses.Length switch
            {
                > 0 => new HttpUseCaseResponse(responses[0].StatusCode, responses[0].Data, responses[0].Error),
                _ => new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, "No response received")
            };
        }
        catch (Exception ex)
        {
            // A payload that is not a JoinClassUseCaseRequest leaves request null, and the
            // resulting exception ends up here.
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
