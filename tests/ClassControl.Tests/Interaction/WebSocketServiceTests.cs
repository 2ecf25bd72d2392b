using ClassControl.Domain.Contracts.Control;
using ClassControl.Tests.External;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Interaction;

[Collection(DataFolderCollection.Name)]
public class WebSocketServiceTests(InteractionFixture server) : IClassFixture<InteractionFixture>, IDisposable
{
    private readonly TempDataFolder _data = new();

    public void Dispose() => _data.Dispose();

    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    [Fact]
    public async Task Socket_ReceivesTeacherEvents_SendsBack_ReconnectsAfterADrop()
    {
        var (_, repo, app) = await server.SignInAsync("yoon@school.test");
        var socket = app.GetRequiredService<IWebSocketService>();
        var userId = repo.GetCurrentUser()!.Id;
        Assert.True((await socket.ConnectAsync()).IsConnected);

        await server.DeliverAsync(userId, """{"type":"LOCK_SCREEN"}""");
        Assert.Equal("""{"type":"LOCK_SCREEN"}""", await socket.MessageReader.ReadAsync().AsTask().WaitAsync(Wait));
        var notice = $"{{\"text\":\"{new string('가', 2000)}\"}}"; // longer than one 4096-byte read
        await server.DeliverAsync(userId, notice);
        Assert.Equal(notice, await socket.MessageReader.ReadAsync().AsTask().WaitAsync(Wait));

        Assert.True(await socket.SendMessageAsync("""{"type":"HAND_RAISE"}"""));
        await Until(async () => (await server.TeacherAsync("/events/received", method: HttpMethod.Get)).AsArray()
            .Any(m => (string?)m!["message"] == """{"type":"HAND_RAISE"}""" && (string?)m["userId"] == userId));

        var closed = new TaskCompletionSource();
        socket.OnConnectionClosed += (_, _) => closed.TrySetResult();
        await server.TeacherAsync("/sockets/drop");
        await closed.Task.WaitAsync(Wait);
        await Until(() => Task.FromResult(socket.IsConnected));

        await server.DeliverAsync(userId, "after reconnect");
        Assert.Equal("after reconnect", await socket.MessageReader.ReadAsync().AsTask().WaitAsync(Wait));
        await socket.DisconnectAsync();
    }

    [Fact]
    public async Task Connect_WithExpiredToken_RefreshesAndConnects()
    {
        var (_, repo, app) = await server.SignInAsync("han@school.test");
        var oldToken = repo.GetUserInfo().AccessToken;
        await server.TeacherAsync("/tokens/expire");
        var socket = app.GetRequiredService<IWebSocketService>();

        Assert.True((await socket.ConnectAsync()).IsConnected);
        Assert.NotEqual(oldToken, repo.GetUserInfo().AccessToken);
        await socket.DisconnectAsync();
    }

    private static async Task Until(Func<Task<bool>> condition)
    {
        var end = DateTime.UtcNow + Wait;
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < end, "condition not met in time");
            await Task.Delay(100);
        }
    }
}
