using System.Net.Http;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to fetch the Samsung Account sign-in page URL (with its state and redirect_uri); the caller reads it.
/// Endpoint: GET /auth/v1/authorization-url
/// </summary>
public class GetAuthUrlTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.AuthBaseUrl}/auth/v1/authorization-url")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (!response.IsSuccess)
        {
            Logger.E($"[GetAuthUrlTask] Failed to fetch auth URL. Status: {response.StatusCode}");
        }
        return Task.CompletedTask;
    }
}
