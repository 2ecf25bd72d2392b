using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction;
using ClassControl.Stubs;
using Database;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Interaction;

/// <summary>
/// Starts the ClassroomServer stand-in on loopback and points ServerConstants at it
/// (CLASSCONTROL_SERVER_URL); builds the program's services and signs students in through them.
/// Its users set the process-wide settings, so they run in the data-folder collection, one at a time.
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

    /// <summary>
    /// The services as App.InitializeDatabaseAndInteractionServices registers them, over the data folder the
    /// test set (CLASSCONTROL_DATA_DIR); a second call over the same folder is a restart of the program.
    /// </summary>
    public static IServiceProvider NewApp() => new ServiceCollection()
        .AddDatabaseRepository()
        .AddInteractionServices()
        .AddSingleton<INetworkControlService, NetworkUp>()
        .BuildServiceProvider();

    /// <summary>What the login page does: fetch the auth URL, open it, take code and state from the redirect.</summary>
    public async Task<(string Code, string State)> AuthorizeAsync(IServiceProvider app, string student)
    {
        var response = await app.GetRequiredService<IHttpTaskFactory>().GetHttpTask(HttpTaskType.GetAuthUrl).Execute();
        return await SignInPageAsync(JsonSerializer.Deserialize<AuthUrlResponse>(response.Data!)!.AuthorizationUrl, student);
    }

    /// <summary>The login page's web view: opens the auth URL, takes code and state from the redirect.</summary>
    public async Task<(string Code, string State)> SignInPageAsync(string url, string student)
    {
        var redirect = await _browser.GetAsync($"{url}&login_hint={student}");
        var query = HttpUtility.ParseQueryString(redirect.Headers.Location!.Query);
        return (query["code"]!, query["state"]!);
    }

    public static object Grant(string code, string state) =>
        new { grant_type = "sa_auth_code", sa_auth_code = code, sa_auth_state = state, device_type = "windows" };

    public async Task<(IHttpTaskFactory Tasks, IRepository Repo, IServiceProvider App)> SignInAsync(string student)
    {
        var app = NewApp();
        var tasks = app.GetRequiredService<IHttpTaskFactory>();
        var (code, state) = await AuthorizeAsync(app, student);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Auth).Execute(Grant(code, state))).IsSuccess);
        return (tasks, app.GetRequiredService<IRepository>(), app);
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

    /// <summary>The teacher's side sends a message to the student's socket, again until it was delivered:
    /// a socket that has just connected is registered at the stand-in a moment later.</summary>
    public Task DeliverAsync(string userId, string message) =>
        Business.BusinessApp.UntilAsync(async () => (int)(await TeacherAsync($"/events?userId={userId}", message))["delivered"]! > 0);
}

/// <summary>The data folder (CLASSCONTROL_DATA_DIR) for one test: a fresh one, deleted after, or the given one, kept.</summary>
public sealed class TempDataFolder : IDisposable
{
    private readonly string _path;
    private readonly bool _keep;

    public TempDataFolder() : this(Directory.CreateTempSubdirectory("classcontrol-it-").FullName, keep: false) { }

    public TempDataFolder(string path, bool keep = true)
    {
        (_path, _keep) = (path, keep);
        Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", _path);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", null);
        if (_keep) return;
        try { Directory.Delete(_path, true); } catch (IOException) { /* the stores keep their files open on Windows */ }
    }
}

/// <summary>
/// INetworkControlService test double for the one service AddInteractionServices needs from Business
/// (WebSocketService takes it); Business's NetworkControlService is not in the solution yet. The network stays up.
/// </summary>
public sealed class NetworkUp : INetworkControlService
{
    public bool IsConnected => true;
    public string ConnectionType => "Ethernet";
    public event EventHandler ConnectionStatusChanged { add { } remove { } }
    public void RefreshConnectionStatus() { }
    public void StartMonitoring() { }
    public void StopMonitoring() { }
    public string getNetworkConnectionTypeEvent() => "";
}
