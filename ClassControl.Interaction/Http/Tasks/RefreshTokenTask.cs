using System.Net;
using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to get a new access token with the user's refresh token.
/// Endpoint: POST /auth/v1/token (form grant_type=refresh_token, client Basic token)
/// </summary>
public class RefreshTokenTask(IRepository repository) : HttpTask(repository)
{
    // The server takes a refresh token back when it issues the next one: one refresh at a time.
    private static readonly SemaphoreSlim _renewing = new(1, 1);

    /// <summary>
    /// Renews the access token the server refused (refusedToken) once, for every caller it refused: a caller that
    /// waited for another's refresh gets that refresh's token. A refused refresh signs out (HandleRefreshErrorCase).
    /// Returns true when a new access token is stored.
    /// </summary>
    public static async Task<bool> RenewAsync(IRepository repository, string? refusedToken)
    {
        await _renewing.WaitAsync();
        try
        {
            var current = repository.GetAuthToken();
            if (current != refusedToken) return !string.IsNullOrEmpty(current); // renewed meanwhile, or signed out

            var task = new RefreshTokenTask(repository);
            var response = await task.Execute();
            Logger.I($"[RefreshTokenTask] refresh response {(int)response.StatusCode}");
            if (!response.IsSuccess)
            {
                task.HandleRefreshErrorCase(response);
                return false;
            }
            var renewed = repository.GetAuthToken();
            return !string.IsNullOrEmpty(renewed) && renewed != refusedToken;
        }
        finally
        {
            _renewing.Release();
        }
    }

    protected override HttpRequest CreateRequest()
    {
        var refreshToken = _repository.GetUserInfo()?.RefreshToken ?? "";

        return new HttpRequestBuilder()
            .Method(HttpMethod.Post)
            .Url($"{ServerConstants.AuthBaseUrl}/auth/v1/token")
            .Authorization($"Basic {ServerConstants.BasicToken}")
            .ContentType(HttpContentType.FormUrlEncoded.ToStringValue())
            .Body($"grant_type=refresh_token&refresh_token={Uri.EscapeDataString(refreshToken)}")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var tokens = JsonSerializer.Deserialize<RefreshTokenResponse>(response.Data);
                if (tokens?.AccessToken != null)
                {
                    _repository.UpdateUserToken(_repository.GetCurrentUser()?.Id, tokens);
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[RefreshTokenTask] Error parsing refresh response: {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A refresh the server refuses (refresh token expired or revoked) ends the sign-in: the user
    /// info is cleared and the login page shown. Returns true then, false for errors worth a retry.
    /// </summary>
    public bool HandleRefreshErrorCase(HttpTaskResponse response)
    {
        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            Logger.E($"[RefreshTokenTask] refresh refused {response.StatusCode} {response.ErrorResponse?.ErrorCode}, signing out");
            _repository.ClearUserInfo();
            _repository.ClearHistoryAndNavigateTo(NavigationState.Login);
            return true;
        }
        return false;
    }
}
