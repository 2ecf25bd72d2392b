using System.Net;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Http.Tasks;
using ClassControl.Tests.External;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Interaction;

[Collection(DataFolderCollection.Name)]
public class HttpTasksTests(InteractionFixture server) : IClassFixture<InteractionFixture>, IDisposable
{
    private readonly TempDataFolder _data = new();

    public void Dispose() => _data.Dispose();

    [Fact]
    public void Factory_ServesEveryTaskType()
    {
        var tasks = InteractionFixture.NewApp().GetRequiredService<IHttpTaskFactory>();
        foreach (var type in Enum.GetValues<HttpTaskType>())
        {
            Assert.NotNull(tasks.GetHttpTask(type));
        }
    }

    [Fact]
    public async Task SignIn_ARefusedCodeStoresNothing_TheAuthUrlsCodeGivesTokensKeptAfterRestart()
    {
        var app = InteractionFixture.NewApp();
        var (tasks, repo) = (app.GetRequiredService<IHttpTaskFactory>(), app.GetRequiredService<IRepository>());
        var (code, state) = await server.AuthorizeAsync(app, "kim@school.test");

        var refused = await tasks.GetHttpTask(HttpTaskType.Login).Execute(InteractionFixture.Grant("not-issued", state));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.False(refused.IsSuccess);
        Assert.Equal("INVALID_GRANT", refused.ErrorResponse!.ErrorCode);
        Assert.Null(repo.GetUserInfo());

        Assert.True((await tasks.GetHttpTask(HttpTaskType.Auth).Execute(InteractionFixture.Grant(code, state))).IsSuccess);
        var user = repo.GetUserInfo();
        Assert.NotNull(user.AccessToken);
        Assert.NotNull(user.RefreshToken);
        Assert.Equal("kim@school.test", user.User!.Email);

        var restarted = InteractionFixture.NewApp().GetRequiredService<IRepository>().GetUserInfo();
        Assert.Equal((user.User.Id, user.AccessToken), (restarted.User!.Id, restarted.AccessToken));
    }

    [Fact]
    public async Task ExpiredAccessToken_IsRenewedOnceForTheCallsItFailed_ARefusedRefreshSignsOut()
    {
        var (tasks, repo, _) = await server.SignInAsync("lee@school.test");
        var oldToken = repo.GetUserInfo().AccessToken;
        await server.TeacherAsync("/tokens/expire");

        // refused together, renewed once: the server takes a refresh token back when it answers it
        var rooms = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => tasks.GetHttpTask(HttpTaskType.Room).Execute()));
        Assert.All(rooms, room => Assert.True(room.IsSuccess));
        Assert.NotEqual(oldToken, repo.GetUserInfo().AccessToken);

        // signed out on the server: the refresh token is refused too, and the program signs out
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Logout).Execute()).IsSuccess);
        repo.NavigateTo(NavigationState.StudentHome);
        Assert.Equal(HttpStatusCode.Unauthorized, (await tasks.GetHttpTask(HttpTaskType.Room).Execute()).StatusCode);
        Assert.Null(repo.GetUserInfo());
        Assert.Equal(NavigationState.Login, repo.GetCurrentState());
        Assert.False(new RefreshTokenTask(repo).HandleRefreshErrorCase(new(HttpStatusCode.InternalServerError, null, "down")));
    }

    [Fact]
    public async Task Rooms_JoinGetListOrderNoticesGroups()
    {
        var (tasks, repo, _) = await server.SignInAsync("park@school.test");
        var math = await server.TeacherAsync("/classrooms", new { name = "Math" });
        var art = await server.TeacherAsync("/classrooms", new { name = "Art" });
        var mathId = (string)math["id"]!;

        var join = await tasks.GetHttpTask(HttpTaskType.JoinClass).Execute(new JoinClassTaskRequest { code = (string)math["participationCode"]! });
        Assert.True(join.IsSuccess);
        var liveKit = repo.GetLivekitTokenData();
        Assert.Equal(mathId, liveKit.ClassroomId);
        Assert.NotNull(liveKit.Token);

        var wrongCode = await tasks.GetHttpTask(HttpTaskType.JoinClass).Execute(new JoinClassTaskRequest { code = "000000" });
        Assert.Equal(HttpStatusCode.NotFound, wrongCode.StatusCode);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetRoomById).Execute(new GetRoomByIdTaskRequest { ClassroomId = mathId })).IsSuccess);
        Assert.Equal("Math", repo.GetRoomById(mathId)!.Name);
        var notJoined = await tasks.GetHttpTask(HttpTaskType.GetRoomById).Execute(new GetRoomByIdTaskRequest { ClassroomId = (string)art["id"]! });
        Assert.Equal(HttpStatusCode.Forbidden, notJoined.StatusCode);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetClassRoomListTask).Execute()).IsSuccess);
        Assert.Equal(Guid.Parse(mathId), Assert.Single(repo.GetAllRooms()).Id);

        var order = new Dictionary<string, int> { [mathId] = 1 };
        Assert.True((await tasks.GetHttpTask(HttpTaskType.SaveRoomOrder).Execute(new SaveRoomOrderRequest { OrderPreferenceMap = order })).IsSuccess);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetRoomOrder).Execute()).IsSuccess);
        Assert.Equal(order, repo.GetRoomOrderPersisted());

        repo.SetDeviceControlClassData(new DeviceControlClassData { classId = mathId });
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Livekit).Execute()).IsSuccess);
        Assert.NotEqual(liveKit.Token, repo.GetLivekitTokenData().Token);

        await server.TeacherAsync($"/classrooms/{mathId}/notices", new { title = "Quiz", content = "Friday" });
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Notices).Execute(mathId)).IsSuccess);
        Assert.Equal("Friday", Assert.Single(repo.GetNoticesForRoom(mathId)!).Content);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.StudentNotices).Execute()).IsSuccess);
        Assert.Equal("Quiz", Assert.Single(Assert.Single(repo.GetAllNotices()).Notices).Title);

        var userId = repo.GetCurrentUser()!.Id;
        await server.TeacherAsync($"/classrooms/{mathId}/groups", new { name = "Team A", studentIds = new[] { userId } });
        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetGroupsByClassroomId).Execute(new GetGroupsByClassroomIdTaskRequest { ClassroomId = mathId })).IsSuccess);
        var group = Assert.Single(repo.GetGroupsForClassroom(mathId));
        Assert.Equal(Guid.Parse(userId!), Assert.Single(group.Students).StudentId);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GET_USER_BY_ID).Execute(new GetUserByIdTaskRequest { UserId = userId! })).IsSuccess);
        Assert.Equal("STUDENT", repo.GetUserDetailById(userId!)!.UserRole);
    }

    [Fact]
    public async Task Device_RegisterPublishDeregister()
    {
        var (tasks, _, _) = await server.SignInAsync("choi@school.test");
        var deviceId = Guid.NewGuid().ToString();

        var register = new RegisterDeviceRequest { DeviceId = deviceId, DeviceType = "WINDOWS", DeviceInfo = "", ChannelUri = "https://wns.test/channel/1" };
        Assert.True((await tasks.GetHttpTask(HttpTaskType.RegisterDevice).Execute(register)).IsSuccess);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.PublishDeviceInfo).Execute(new PublishDeviceInfoRequest { ProductName = "Galaxy Book" })).IsSuccess);

        var seen = await server.TeacherAsync("/devices", method: HttpMethod.Get);
        var device = seen["devices"]!.AsArray().Single(d => (string?)d!["deviceId"] == deviceId)!;
        Assert.Equal("https://wns.test/channel/1", (string?)device["channelUri"]);
        Assert.Contains(seen["deviceInfo"]!.AsObject(), i => (string?)i.Value!["productName"] == "Galaxy Book");

        Assert.True((await tasks.GetHttpTask(HttpTaskType.DeregisterDevice).Execute(deviceId)).IsSuccess);
        Assert.Equal(HttpStatusCode.NotFound, (await tasks.GetHttpTask(HttpTaskType.DeregisterDevice).Execute(deviceId)).StatusCode);
    }
}
