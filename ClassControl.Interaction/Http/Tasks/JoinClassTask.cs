using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to join a class with its participation code (JoinClassTaskRequest); keeps the LiveKit
/// room and token of the answer (JoinClassResponse) in the repository.
/// Endpoint: POST /api/v1/classrooms/join
/// </summary>
public class JoinClassTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Post)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/classrooms/join")
            .JsonObject(bodyDataObject as JoinClassTaskRequest)
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var joinClassResponse = JsonSerializer.Deserialize<JoinClassResponse>(response.Data);
                if (joinClassResponse != null)
                {
                    _repository.SetLivekitTokenData(joinClassResponse);
                    Logger.I($"[JoinClassTask] joined class {Logger.MaskId(joinClassResponse.ClassroomId)}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[JoinClassTask] Error parsing join class response: {ex.Message}");
            }
        }
        else
        {
            Logger.E($"[JoinClassTask] Failed to join class. Status: {response.StatusCode}, ErrorCode: {response.ErrorResponse?.ErrorCode}");
        }
        return Task.CompletedTask;
    }
}
