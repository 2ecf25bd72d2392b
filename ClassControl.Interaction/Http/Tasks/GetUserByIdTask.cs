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
/// HTTP task to fetch a user's details (GetUserByIdTaskRequest) into the repository's user cache.
/// Endpoint: GET /api/v1/users/{userId}
/// </summary>
public class GetUserByIdTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        var userId = (bodyDataObject as GetUserByIdTaskRequest).UserId;

        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/users/{userId}")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var userDetail = JsonSerializer.Deserialize<UserDetailResponse>(response.Data);
                if (userDetail != null)
                {
                    _repository.SetUserDetailById((bodyDataObject as GetUserByIdTaskRequest).UserId, userDetail);
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[GetUserByIdTask] Error parsing user response: {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }
}
