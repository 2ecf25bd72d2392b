using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to fetch a new LiveKit room token for the class in progress and keep it in the repository.
/// Endpoint: GET /api/v1/classrooms/{classroomId}/livekit-token
/// </summary>
public class LivekitTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        var classroomId = _repository.GetDeviceControlClassData()?.classId;

        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/classrooms/{classroomId}/livekit-token")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var tokenData = JsonSerializer.Deserialize<JoinClassResponse>(response.Data);
                if (tokenData?.Token != null)
                {
                    _repository.SetLivekitTokenData(tokenData);
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[LivekitTask] Error parsing livekit token response: {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }
}
