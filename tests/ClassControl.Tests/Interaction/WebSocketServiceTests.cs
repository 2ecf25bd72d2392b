using ClassControl.Interaction;
using Xunit;

namespace ClassControl.Tests.Interaction;

[Collection("ClassroomServer")]
public class WebSocketServiceTests(InteractionFixture server)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    [Fact]
    public async Task Socket_ReceivesTeacherEvents_SendsBack_ReconnectsAfterADrop()
    {
        var (_, repo) = await server.SignInAsync("yoon@school.test");
        var socket = new WebSocketService(repo.AsRepository, null);
        Assert.True((await socket.ConnectAsync()).IsConnected);

        await server.TeacherAsync($"/events?userId={repo.User!.User!.Id}", """{"type":"LOCK_SCREEN"}""");
        Assert.Equal("""{"type":"LOCK_SCREEN"}""", await socket.MessageReader.ReadAsync().AsTask().WaitAsync(Wait));

        Assert.True(await socket.SendMessageAsync("""{"type":"HAND_RAISE"}"""));
        await Until(async () => (await server.TeacherAsync("/events/received", method: HttpMethod.Get)).AsArray()
            .Any(m => (string?)m!["message"] == """{"type":"HAND_RAISE"}""" && (string?)m["userId"] == repo.User.User.Id));

        var closed = new TaskCompletionSource();
        socket.OnConnectionClosed += (_, _) => closed.TrySetResult();
        await server.TeacherAsync("/sockets/drop");
        await closed.Task.WaitAsync(Wait);
        await Until(() => Task.FromResult(socket.IsConnected));

        await server.TeacherAsync($"/events?userId={repo.User.User.Id}", "after reconnect");
        Assert.Equal("after reconnect", await socket.MessageReader.ReadAsync().AsTask().WaitAsync(Wait));
        await socket.DisconnectAsync();
    }

    [Fact]
    public async Task Connect_WithExpiredToken_RefreshesAndConnects()
    {
        var (_, repo) = await server.SignInAsync("han@school.test");
        var oldToken = repo.User!.AccessToken;
        await server.TeacherAsync("/tokens/expire");
        var socket = new WebSocketService(repo.AsRepository, null);

        Assert.True((await socket.ConnectAsync()).IsConnected);
        Assert.NotEqual(oldToken, repo.User.AccessToken);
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
