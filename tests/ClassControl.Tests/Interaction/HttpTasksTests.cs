using System.Net;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Http.Tasks;
using Xunit;

namespace ClassControl.Tests.Interaction;

[Collection("ClassroomServer")]
public class HttpTasksTests(InteractionFixture server)
{
    [Fact]
    public void Factory_ServesEveryTaskType()
    {
        var (tasks, _) = server.NewApp();
        foreach (var type in Enum.GetValues<HttpTaskType>())
        {
            Assert.NotNull(tasks.GetHttpTask(type));
        }
    }

    [Fact]
    public async Task SignIn_CodeFromTheAuthUrlGivesTokens_AUsedCodeIsRefused()
    {
        var (tasks, repo) = server.NewApp();
        var (code, state) = await server.AuthorizeAsync(tasks, "kim@school.test");

        var login = await tasks.GetHttpTask(HttpTaskType.Auth).Execute(InteractionFixture.Grant(code, state));

        Assert.True(login.IsSuccess);
        Assert.NotNull(repo.User!.AccessToken);
        Assert.NotNull(repo.User.RefreshToken);
        Assert.Equal("kim@school.test", repo.User.User!.Email);

        var (other, otherRepo) = server.NewApp();
        var again = await other.GetHttpTask(HttpTaskType.Login).Execute(InteractionFixture.Grant(code, state));

        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.False(again.IsSuccess);
        Assert.Equal("INVALID_GRANT", again.ErrorResponse!.ErrorCode);
        Assert.Null(otherRepo.Last("SetUserInfo"));
    }

    [Fact]
    public async Task ExpiredAccessToken_IsRefreshed_ARevokedRefreshTokenSignsOut()
    {
        var (tasks, repo) = await server.SignInAsync("lee@school.test");
        var oldToken = repo.User!.AccessToken;
        await server.TeacherAsync("/tokens/expire");
        Assert.Equal(HttpStatusCode.Unauthorized, (await tasks.GetHttpTask(HttpTaskType.Room).Execute()).StatusCode);

        var refresh = new RefreshTokenTask(repo.AsRepository);
        Assert.True((await refresh.Execute()).IsSuccess);
        Assert.NotEqual(oldToken, repo.User.AccessToken);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Room).Execute()).IsSuccess);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.Logout).Execute()).IsSuccess);
        Assert.Equal(HttpStatusCode.Unauthorized, (await tasks.GetHttpTask(HttpTaskType.Room).Execute()).StatusCode);
        var refused = await refresh.Execute();
        Assert.True(refresh.HandleRefreshErrorCase(refused));
        Assert.Null(repo.User);
        Assert.Equal(NavigationState.Login, repo.Last("ClearHistoryAndNavigateTo")![0]);
        Assert.False(refresh.HandleRefreshErrorCase(new(HttpStatusCode.InternalServerError, null, "down")));
    }

    [Fact]
    public async Task Rooms_JoinListGetOrderNoticesGroups()
    {
        var (tasks, repo) = await server.SignInAsync("park@school.test");
        var math = await server.TeacherAsync("/classrooms", new { name = "Math" });
        var art = await server.TeacherAsync("/classrooms", new { name = "Art" });
        var mathId = (string)math["id"]!;

        var join = await tasks.GetHttpTask(HttpTaskType.JoinClass).Execute(new JoinClassTaskRequest { code = (string)math["participationCode"]! });
        Assert.True(join.IsSuccess);
        var liveKit = (JoinClassResponse)repo.Last("SetLivekitTokenData")![0]!;
        Assert.Equal(mathId, liveKit.ClassroomId);
        Assert.NotNull(liveKit.Token);

        var wrongCode = await tasks.GetHttpTask(HttpTaskType.JoinClass).Execute(new JoinClassTaskRequest { code = "000000" });
        Assert.Equal(HttpStatusCode.NotFound, wrongCode.StatusCode);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetClassRoomListTask).Execute()).IsSuccess);
        var rooms = (Classroom[])repo.Last("SetAllRooms")![0]!;
        Assert.Equal("Math", Assert.Single(rooms).Name);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetRoomById).Execute(new GetRoomByIdTaskRequest { ClassroomId = mathId })).IsSuccess);
        Assert.Equal(mathId, repo.Last("SetRoomById")![0]);
        var notJoined = await tasks.GetHttpTask(HttpTaskType.GetRoomById).Execute(new GetRoomByIdTaskRequest { ClassroomId = (string)art["id"]! });
        Assert.Equal(HttpStatusCode.Forbidden, notJoined.StatusCode);

        var order = new Dictionary<string, int> { [mathId] = 1 };
        Assert.True((await tasks.GetHttpTask(HttpTaskType.SaveRoomOrder).Execute(new SaveRoomOrderRequest { OrderPreferenceMap = order })).IsSuccess);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetRoomOrder).Execute()).IsSuccess);
        Assert.Equal(order, repo.Last("SaveRoomOrderPersisted")![0]);

        repo.ClassData.classId = mathId;
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Livekit).Execute()).IsSuccess);
        Assert.NotEqual(liveKit.Token, ((JoinClassResponse)repo.Last("SetLivekitTokenData")![0]!).Token);

        await server.TeacherAsync($"/classrooms/{mathId}/notices", new { title = "Quiz", content = "Friday" });
        Assert.True((await tasks.GetHttpTask(HttpTaskType.StudentNotices).Execute()).IsSuccess);
        var notices = Assert.Single((ClassroomNotices[])repo.Last("SetAllNotices")![0]!);
        Assert.Equal("Quiz", Assert.Single(notices.Notices).Title);
        Assert.True((await tasks.GetHttpTask(HttpTaskType.Notices).Execute(mathId)).IsSuccess);
        Assert.Equal("Friday", Assert.Single((Notice[])repo.Last("SetNoticesForRoom")![1]!).Content);

        var userId = repo.User!.User!.Id;
        await server.TeacherAsync($"/classrooms/{mathId}/groups", new { name = "Team A", studentIds = new[] { userId } });
        Assert.True((await tasks.GetHttpTask(HttpTaskType.GetGroupsByClassroomId).Execute(new GetGroupsByClassroomIdTaskRequest { ClassroomId = mathId })).IsSuccess);
        var group = Assert.Single((Group[])repo.Last("SetGroupsForClassroom")![1]!);
        Assert.Equal(Guid.Parse(userId!), Assert.Single(group.Students).StudentId);

        Assert.True((await tasks.GetHttpTask(HttpTaskType.GET_USER_BY_ID).Execute(new GetUserByIdTaskRequest { UserId = userId! })).IsSuccess);
        Assert.Equal("STUDENT", ((UserDetailResponse)repo.Last("SetUserDetailById")![1]!).UserRole);
    }

    [Fact]
    public async Task Device_RegisterPublishDeregister()
    {
        var (tasks, _) = await server.SignInAsync("choi@school.test");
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
