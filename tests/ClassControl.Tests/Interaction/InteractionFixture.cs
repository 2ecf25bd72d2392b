using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.HttpTasks;
using ClassControl.Stubs;
using Xunit;

namespace ClassControl.Tests.Interaction;

[CollectionDefinition("ClassroomServer")]
public class ClassroomServerCollection : ICollectionFixture<InteractionFixture>;

/// <summary>
/// Starts the ClassroomServer stand-in on loopback and points ServerConstants at it
/// (CLASSCONTROL_SERVER_URL); signs students in through the real tasks.
/// </summary>
public sealed class InteractionFixture : IAsyncLifetime
{
    public ClassroomServer Server { get; private set; } = null!;
    private readonly HttpClient _browser = new(new HttpClientHandler { AllowAutoRedirect = false });

    public async Task InitializeAsync()
    {
        Server = await ClassroomServer.StartAsync();
        Environment.SetEnvironmentVariable("CLASSCONTROL_SERVER_URL", Server.BaseUrl);
    }

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("CLASSCONTROL_SERVER_URL", null);
        await Server.DisposeAsync();
    }

    /// <summary>The task factory as AddInteractionServices builds it, over a fresh repository double.</summary>
    public (IHttpTaskFactory Tasks, RepositoryDouble Repo) NewApp()
    {
        var repo = DispatchProxy.Create<IRepository, RepositoryDouble>();
        return (new HttpTaskFactory(repo), (RepositoryDouble)(object)repo);
    }

    /// <summary>What the login page does: fetch the auth URL, open it, take code and state from the redirect.</summary>
    public async Task<(string Code, string State)> AuthorizeAsync(IHttpTaskFactory tasks, string student)
    {
        var response = await tasks.GetHttpTask(HttpTaskType.GetAuthUrl).Execute();
        var url = JsonSerializer.Deserialize<AuthUrlResponse>(response.Data!)!.AuthorizationUrl;
        var redirect = await _browser.GetAsync($"{url}&login_hint={student}");
        var query = HttpUtility.ParseQueryString(redirect.Headers.Location!.Query);
        return (query["code"]!, query["state"]!);
    }

    public static object Grant(string code, string state) =>
        new { grant_type = "sa_auth_code", sa_auth_code = code, sa_auth_state = state, device_type = "windows" };

    public async Task<(IHttpTaskFactory Tasks, RepositoryDouble Repo)> SignInAsync(string student)
    {
        var app = NewApp();
        var (code, state) = await AuthorizeAsync(app.Tasks, student);
        Assert.True((await app.Tasks.GetHttpTask(HttpTaskType.Auth).Execute(Grant(code, state))).IsSuccess);
        return app;
    }

    /// <summary>A call of the teacher's side of the stand-in.</summary>
    public async Task<JsonNode> TeacherAsync(string path, object? body = null, HttpMethod? method = null)
    {
        var request = new HttpRequestMessage(method ?? HttpMethod.Post, Server.BaseUrl + "/teacher" + path)
        {
            Content = body is string text ? new StringContent(text) : JsonContent.Create(body)
        };
        var response = await _browser.SendAsync(request);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}

/// <summary>
/// IRepository test double used until the External part's Repository is in the solution: records every
/// call and keeps the signed-in user so that tokens flow as in the Repository.
/// </summary>
public class RepositoryDouble : DispatchProxy
{
    private readonly List<(string Name, object?[] Args)> _calls = new();
    public UserInfo? User;
    public DeviceControlClassData ClassData = new();
    public IRepository AsRepository => (IRepository)(object)this;

    /// <summary>The arguments of the last call of the named member, or null if it was not called.</summary>
    public object?[]? Last(string name)
    {
        lock (_calls) return _calls.LastOrDefault(c => c.Name == name).Args;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        args ??= [];
        lock (_calls) _calls.Add((method!.Name, args));
        switch (method.Name)
        {
            case "SetUserInfo": User = (UserInfo?)args[0]; break;
            case "ClearUserInfo": User = null; break;
            case "UpdateUserToken":
                var tokens = (RefreshTokenResponse)args[1]!;
                User!.AccessToken = tokens.AccessToken;
                User.RefreshToken = tokens.RefreshToken;
                break;
            case "GetUserInfo": return User;
            case "GetAuthToken": return User?.AccessToken;
            case "GetCurrentUser": return User?.User;
            case "GetDeviceControlClassData": return ClassData;
        }
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
