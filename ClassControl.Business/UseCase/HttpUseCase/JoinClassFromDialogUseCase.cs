using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace ClassControl.Business.UseCase.HttpUseCase;

/// <summary>
/// Joins by code, then loads the room. Unlike JoinClassUseCase, the classroom id comes from the
/// server's join response, not from the caller.
/// </summary>
public class JoinClassFromDialogUseCase : HttpUseCase
{
    public JoinClassFromDialogUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }

    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {
            // Validate input data
            if (dataObject is not JoinClassUseCaseRequest request || string.IsNullOrEmpty(request.code))
            {
                // A missing payload, a payload of another type, or an empty code is answered
                // locally as BadRequest, with no network call.
                return new HttpUseCaseResponse(HttpStatusCode.BadRequest, null, null);
            }

            // Get the JoinClass task
            var joinClassTask = _httpTaskFactory.GetHttpTask(HttpTaskType.JoinClass);
            if (joinClassTask == null)
            {
                return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, null);
            }

            // Set request data and execute join class task
            var joinClassRequest = new JoinClassTaskRequest
            {
                code = request.code,
            };
            joinClassTask.SetBodyObject(joinClassRequest);
            var response = await joinClassTask.Execute();

            if (!response.IsSuccess)
            {
                // The server's failure status and body are passed on unchanged; Error stays null.
                return new HttpUseCaseResponse(response.StatusCode, response.Data, null);
            }

            var serializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true, // This will handle case-insensitivity
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };

            // Parse response data
            var joinClassResponse = JsonSerializer.Deserialize<JoinClassResponse>(response.Data, serializerOptions);
            // A successful join with no ClassroomId cannot drive the room lookup, so it is
            // reported as InternalServerError.
            if (joinClassResponse == null || string.IsNullOrEmpty(joinClassResponse.ClassroomId))
            {
                return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, null);
            }

            var getRoomByIdTask = _httpTaskFactory.GetHttpTask(HttpTaskType.GetRoomById);
            var getRoomRequest = new GetRoomByIdTaskRequest
            {
                ClassroomId = joinClassResponse.ClassroomId
            };
            getRoomByIdTask.SetBodyObject(getRoomRequest);
            // The room lookup result is discarded, and the caller always gets the join response.
            // An exception from this call still reaches the catch and turns the whole result into
            // InternalServerError.
            await getRoomByIdTask.Execute();
            return new HttpUseCaseResponse(response.StatusCode, response.Data, null);
            
        }
        catch (Exception)
        {
            // The exception message is dropped here, so Error is null.
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, null);
        }
    }
}
