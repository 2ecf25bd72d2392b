using System.Net.Http;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to sign out on the server (its tokens end there); the caller clears the local data.
/// Endpoint: POST /auth/v1/logout
/// </summary>
public class LogoutTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Post)
            .Url($"{ServerConstants.AuthBaseUrl}/auth/v1/logout")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        Logger.I($"[LogoutTask] Logout status: {response.StatusCode}");
        return Task.CompletedTask;
    }
}
