using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to sign in: exchanges the grant the caller sets (e.g. grant_type=sa_auth_code with the
/// Samsung Account code and state) for the user's tokens, and keeps them in the repository.
/// Endpoint: POST /auth/v1/token (form, client Basic token)
/// </summary>
public class LoginTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        // the caller's object (anonymous, snake_case members) becomes the form fields
        var fields = JsonSerializer.Deserialize<Dictionary<string, string>>(JsonSerializer.Serialize(bodyDataObject));

        return new HttpRequestBuilder()
            .Method(HttpMethod.Post)
            .Url($"{ServerConstants.AuthBaseUrl}/auth/v1/token")
            .Authorization($"Basic {ServerConstants.BasicToken}")
            .ContentType(HttpContentType.FormUrlEncoded.ToStringValue())
            .Body(string.Join("&", fields.Select(f => $"{f.Key}={Uri.EscapeDataString(f.Value ?? "")}")))
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var userInfo = JsonSerializer.Deserialize<UserInfo>(response.Data);
                if (userInfo?.AccessToken != null)
                {
                    _repository.ReinitializeDatabaseForUser(userInfo); // the user's databases first: SetUserInfo keeps the user there
                    _repository.SetUserInfo(userInfo);
                    Logger.I($"[LoginTask] signed in user {Logger.MaskId(userInfo.User?.Id)}");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[LoginTask] Error parsing login response: {ex.Message}");
            }
        }
        else
        {
            Logger.E($"[LoginTask] Login failed. Status: {response.StatusCode}, ErrorCode: {response.ErrorResponse?.ErrorCode}");
        }
        return Task.CompletedTask;
    }
}
