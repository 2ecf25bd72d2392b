using System.Net;
using System.Text.Json.Nodes;
using ClassControl.Business.Helpers;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Tests.External;
using ClassControl.Tests.Interaction;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Business;

/// <summary>
/// The HTTP use cases as the program gets them (IHttpUseCaseFactory) against the ClassroomServer stand-in:
/// what they send, what they chain and what lands in the Repository.
/// </summary>
[Collection(DataFolderCollection.Name)]
public class HttpUseCaseTests(InteractionFixture server) : IClassFixture<InteractionFixture>
{
    private static Task<HttpUseCaseResponse> Run(BusinessApp app, HttpUseCaseType type, object? data = null)
    {
        var useCase = app.Services.GetRequiredService<IHttpUseCaseFactory>().GetHttpUseCase(type);
        if (data != null) useCase.SetDataObject(data);
        return useCase.Execute();
    }

    private async Task<JsonNode?> DeviceAsync(string userId) =>
        (await server.TeacherAsync("/devices", method: HttpMethod.Get))["devices"]!.AsArray().SingleOrDefault(d => (string?)d!["userId"] == userId);

    [Fact]
    public async Task Login_StoresTheStudent_RegisterDeviceNeedsTheWnsChannel_LogoutDeregistersThenSignsOut()
    {
        using var app = new BusinessApp(server);
        var (code, state) = await server.AuthorizeAsync(app.Services, "yoon@school.test");

        Assert.True((await Run(app, HttpUseCaseType.Login, InteractionFixture.Grant(code, state))).IsSuccess);
        Assert.Equal("yoon@school.test", app.Repo.GetCurrentUser()!.Email);

        // no WNS channel here (it needs the packaged app): nothing is registered
        Assert.False((await Run(app, HttpUseCaseType.RegisterDevice)).IsSuccess);
        Assert.Null(await DeviceAsync(app.UserId));

        app.SetWnsChannel("https://wns.test/channel/7");
        Assert.True((await Run(app, HttpUseCaseType.RegisterDevice)).IsSuccess);
        var device = await DeviceAsync(app.UserId);
        Assert.Equal(("https://wns.test/channel/7", DeviceIdHelper.GetDeviceId(), "WINDOWS"),
            ((string?)device?["channelUri"], (string?)device?["deviceId"], (string?)device?["deviceType"]));

        Assert.True((await Run(app, HttpUseCaseType.Logout)).IsSuccess);
        Assert.Null(await DeviceAsync(app.UserId));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Run(app, HttpUseCaseType.Rooms)).StatusCode);
    }

    [Fact]
    public async Task JoinClassFromDialog_JoinsByCodeAndFetchesTheRoom_AWrongOrMissingCodeJoinsNothing()
    {
        using var app = await BusinessApp.StartAsync(server);
        var room = await server.TeacherAsync("/classrooms", new { name = "Math" });
        var id = (string)room["id"]!;

        Assert.Equal(HttpStatusCode.BadRequest, (await Run(app, HttpUseCaseType.JoinClassFromDialog, new JoinClassUseCaseRequest { code = "" })).StatusCode);
        var wrong = await Run(app, HttpUseCaseType.JoinClassFromDialog, new JoinClassUseCaseRequest { code = "000000" });
        Assert.Equal(HttpStatusCode.NotFound, wrong.StatusCode);
        Assert.Null(app.Repo.GetRoomById(id));
        Assert.Null(app.Repo.GetLivekitTokenData()?.ClassroomId);

        var joined = await Run(app, HttpUseCaseType.JoinClassFromDialog, new JoinClassUseCaseRequest { code = (string)room["participationCode"]! });
        Assert.True(joined.IsSuccess);
        Assert.Contains(id, joined.Data);
        Assert.Equal("Math", app.Repo.GetRoomById(id)?.Name);
        Assert.Equal(id, app.Repo.GetLivekitTokenData().ClassroomId);
    }

    [Fact]
    public async Task ClassUseCases_FillTheRepository()
    {
        using var app = await BusinessApp.StartAsync(server);
        var member = new JsonArray(new JsonObject { ["studentId"] = app.UserId });
        var room = await server.TeacherAsync("/classrooms", new JsonObject { ["name"] = "Art", ["students"] = member });
        var id = (string)room["id"]!;
        await server.TeacherAsync($"/classrooms/{id}/notices", new { title = "Quiz", content = "Friday" });

        Assert.True((await Run(app, HttpUseCaseType.Rooms)).IsSuccess);
        Assert.Equal(Guid.Parse(id), Assert.Single(app.Repo.GetAllRooms()).Id);

        // the class page's join: the token and the room, fetched together
        var join = new JoinClassUseCaseRequest { code = (string)room["participationCode"]!, ClassroomId = id };
        Assert.True((await Run(app, HttpUseCaseType.JoinClass, join)).IsSuccess);
        var token = app.Repo.GetLivekitTokenData();
        Assert.Equal(id, token.ClassroomId);

        app.Repo.SetDeviceControlClassData(new DeviceControlClassData { classId = id });
        Assert.True((await Run(app, HttpUseCaseType.Livekit)).IsSuccess);
        Assert.NotEqual(token.Token, app.Repo.GetLivekitTokenData().Token);

        Assert.True((await Run(app, HttpUseCaseType.Notices, id)).IsSuccess);
        Assert.Equal("Friday", Assert.Single(app.Repo.GetNoticesForRoom(id)).Content);
        Assert.True((await Run(app, HttpUseCaseType.StudentNotice, app.UserId)).IsSuccess);
        Assert.Equal("Quiz", Assert.Single(Assert.Single(app.Repo.GetAllNotices()).Notices).Title);
    }

    [Fact]
    public async Task PublishDeviceInfo_SendsThisMachinesProductName()
    {
        using var app = await BusinessApp.StartAsync(server);

        var published = await Run(app, HttpUseCaseType.PublishDeviceInfo);

        // the product name comes from WinRT (EasClientDeviceInformation): on Linux the use case fails before sending
        var info = (await server.TeacherAsync("/devices", method: HttpMethod.Get))["deviceInfo"]![app.UserId];
        Assert.Equal(OperatingSystem.IsWindows(), published.IsSuccess);
        Assert.Equal(OperatingSystem.IsWindows(), !string.IsNullOrEmpty((string?)info?["productName"]));
    }
}
