using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Notification;
using ClassControl.Tests.External;
using ClassControl.Tests.Interaction;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Business;

/// <summary>
/// The teacher's side (the ClassroomServer stand-in) sends device-control events over the student's WebSocket;
/// DeviceControlEventService runs the use cases. Native (Win32) steps fail on Linux; where a use case calls one,
/// the test checks the effect the code produces on that path.
/// </summary>
[Collection(DataFolderCollection.Name)]
public class DeviceControlEventTests(InteractionFixture server) : IClassFixture<InteractionFixture>
{
    [Theory]
    [InlineData("CLASS_END", null, false)]
    [InlineData("STUDENT_REMOVED", null, true)]
    [InlineData("DISCONNECT", "Accepted", false)] // the teacher answered the request to leave
    public async Task JoinedClass_JoinsLiveKitAndReports_EndsOnTheTeachersEnd(string endKey, string? endValue, bool roomRemoved)
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();

        Assert.Equal(NavigationState.Classroom, app.Repo.GetCurrentState());
        Assert.Equal(id, (app.Repo.GetCurrentStateData() as Classroom)?.Id.ToString());
        Assert.True(app.Services.GetRequiredService<ILiveKitService>().IsLiveKitRoomConnected());
        Assert.Contains(app.Ui.Calls, c => c.Name == "CreateLockScreenAsync");
        Assert.Contains(app.Ui.Calls, c => c.Name == "RestoreMainWindow");
        // running apps and battery go to the teacher who created the class
        foreach (var key in new[] { "RUNNING_APPS", "BATTERY" })
        {
            var sent = await app.SentOneAsync(m => (string?)m["eventTypeKey"] == key);
            Assert.Equal(teacher, (string?)sent["receiverIds"]![0]);
            Assert.Equal(id, (string?)sent["classId"]);
        }
        Assert.Equal("1", (string?)(await app.SentOneAsync(m => (string?)m["eventTypeKey"] == "BATTERY"))["eventTypeValue"]); // no battery: not critical

        await app.SendAndAckAsync(endKey, endValue, id, teacher);

        Assert.Null(app.Repo.GetDeviceControlClassData().classId);
        Assert.Equal(NavigationState.MAIN, app.Repo.GetCurrentState());
        Assert.False(app.Services.GetRequiredService<ILiveKitService>().IsLiveKitRoomConnected());
        Assert.Contains(app.Ui.Calls, c => c.Name == "ShowToast" && (string?)c.Args[0] == "DREAM_SCLS_BODY_THE_TEACHER_ENDED_THE_CLASS");
        Assert.Equal(roomRemoved, app.Repo.GetRoomById(id) == null);
    }

    [Fact]
    public async Task JoiningAnotherClass_EndsTheFirstWithoutTheTeachersEndOfClassToast()
    {
        using var app = await BusinessApp.StartAsync(server);
        await app.JoinAsync();

        var (second, _) = await app.JoinAsync();

        Assert.Equal(second, app.Repo.GetDeviceControlClassData().classId);
        Assert.DoesNotContain(app.Ui.Calls, c => c.Name == "ShowToast" && (string?)c.Args[0] == "DREAM_SCLS_BODY_THE_TEACHER_ENDED_THE_CLASS");
    }

    [Fact]
    public async Task EndOfAnotherClass_IsIgnored()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, _) = await app.JoinAsync();

        await app.SendAndAckAsync("CLASS_END", classId: Guid.NewGuid().ToString());

        Assert.Equal(id, app.Repo.GetDeviceControlClassData().classId);
    }

    [Fact]
    public async Task Lock_FailsOnLinuxAndIsRolledBack_UnlockLiftsAnAppliedLock()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();

        // the exit-blocking native tasks (registry, Explorer) fail here: the lock window is shown, then closed again
        await app.SendAndAckAsync("LOCK", "ON", id, teacher);
        Assert.Equal(ControlState.OFF, app.Repo.GetDeviceControlClassData().IsScreenLockEnable);
        Assert.Equal(["ShowLockScreenAsync", "CloseLockScreen"], app.Ui.Calls.Select(c => c.Name).Where(n => n.Contains("LockScreen")).TakeLast(2));

        // a lock applied on Windows: unlocking needs no exit block to lift and succeeds here
        app.Repo.SetIsScreenLockEnable(ControlState.ACTIVE);
        await app.SendAndAckAsync("LOCK", "OFF", id, teacher);
        Assert.Equal(ControlState.OFF, app.Repo.GetDeviceControlClassData().IsScreenLockEnable);
        Assert.Equal("CloseLockScreen", app.Ui.Calls.Last(c => c.Name.Contains("LockScreen")).Name);
    }

    [Theory]
    [InlineData("""{"app":"CHROME","url":""}""", true)] // open app
    [InlineData("""{"app":"","url":"https://example.org"}""", false)]
    public async Task Focus_LiftsTheLockAndTellsTheTeacher_FailsOnLinuxAtExitBlocking(string focus, bool opensApp)
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();
        app.Repo.SetIsScreenLockEnable(ControlState.ACTIVE);

        await app.SendAndAckAsync("FOCUS", focus, id, teacher);

        var data = app.Repo.GetDeviceControlClassData();
        Assert.Equal(ControlState.OFF, data.IsScreenLockEnable);
        var lockUpdate = await app.SentOneAsync(m => (string?)m["type"] == "STATE_UPDATE" && (string?)m["payload"]!["eventTypeKey"] == "LOCK");
        Assert.Equal("OFF", (string?)lockUpdate["payload"]!["eventTypeValue"]);
        Assert.Equal(teacher, (string?)lockUpdate["payload"]!["receiverIds"]![0]);
        Assert.Equal(app.UserId, (string?)lockUpdate["payload"]!["senderId"]);
        // BlockExit (registry, Explorer) fails here: focus is rolled back before the app or page opens
        Assert.Equal(ControlState.OFF, data.IsFocusActive);
        Assert.Equal(opensApp, app.Ui.Calls.Any(c => c.Name == "ShowLockScreenAsync" && c.Args[0]!.ToString() == "FocusBackground"));
    }

    [Fact]
    public async Task Unfocus_ClosesTheFocusApp_AndLiftsFocus()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();
        // focus on an app as applied on Windows
        var data = app.Repo.GetDeviceControlClassData();
        data.FocusMode = new() { App = "CHROME" };
        app.Repo.SetDeviceControlClassData(data);
        app.Repo.SetIsFocusEnable(ControlState.ACTIVE);

        await app.SendAndAckAsync("FOCUS", "", id, teacher);

        data = app.Repo.GetDeviceControlClassData();
        Assert.Equal(ControlState.OFF, data.IsFocusActive);
        Assert.False(data.FocusMode!.IsAppData());
        Assert.Equal("CloseLockScreen", app.Ui.Calls.Last(c => c.Name.Contains("LockScreen")).Name); // the focus background
    }

    [Fact]
    public async Task FocusOnAnotherApp_ThatDoesNotOpen_LiftsFocus()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();
        var data = app.Repo.GetDeviceControlClassData();
        data.FocusMode = new() { App = "CHROME" };
        app.Repo.SetDeviceControlClassData(data);
        app.Repo.SetIsFocusEnable(ControlState.ACTIVE);

        await app.SendAndAckAsync("FOCUS", """{"app":"NO SUCH APP","url":""}""", id, teacher);

        data = app.Repo.GetDeviceControlClassData();
        Assert.Equal(ControlState.OFF, data.IsFocusActive);
        Assert.NotEqual("NO SUCH APP", data.FocusMode!.App);
    }

    [Fact]
    public async Task OpenUrl_ShowsTheWebPage_CloseUrlNeedsTheNativeRestore()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();

        await app.SendAndAckAsync("OPEN_URL", classId: id, senderId: teacher, data: "example.org");
        Assert.Equal(NavigationState.WEBVIEW_PAGE, app.Repo.GetCurrentState());
        Assert.Equal("https://example.org", app.Repo.GetCurrentStateData());

        // restoring the window the web page locked is a Win32 step: here the page stays
        await app.SendAndAckAsync("CLOSE_URL", classId: id, senderId: teacher);
        Assert.Equal(NavigationState.WEBVIEW_PAGE, app.Repo.GetCurrentState());
    }

    [Theory]
    [InlineData("MUTE", "ON", nameof(DeviceControlClassData.IsAudioMuted), "True", "MUTE_AUDIO")]
    [InlineData("MUTE", "OFF", nameof(DeviceControlClassData.IsAudioMuted), "False", "UNMUTE_AUDIO")]
    [InlineData("HAND_RAISE", "true", nameof(DeviceControlClassData.IsHandRaised), "True", null)]
    [InlineData("SCREEN_SHARE", "ALLOW", nameof(DeviceControlClassData.AskToShareRequest), "ACCEPTED", "DREAM_SCLS_BODY_REQUEST_APPROVED_SHARING_SCREEN_ING")]
    [InlineData("DISCONNECT", "Rejected", nameof(DeviceControlClassData.AskToLeave), "DENIED", "DREAM_SCLS_BODY_YOUR_REQUEST_TO_LEAVE_THE_CLASS_WAS_REJECTED")]
    public async Task StateEvents_UpdateTheClassData_AndTellTheStudent(string key, string value, string property, string expected, string? shown)
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();

        await app.SendAndAckAsync(key, value, id, teacher);

        var data = app.Repo.GetDeviceControlClassData();
        Assert.Equal(expected, typeof(DeviceControlClassData).GetProperty(property)!.GetValue(data)!.ToString());
        if (shown != null)
            Assert.Contains(app.Ui.Calls, c => c.Args.Any(a => a as string == shown || (a as InAppNotification)?.Tag == shown));
    }

    [Fact]
    public async Task ScreenShare_DenyIsReported_SharerFollowed_AllowAwaitsTheDialogsAck()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();

        await app.SendAndAckAsync("SCREEN_SHARE", "DENY", id, teacher);
        var update = await app.SentOneAsync(m => (string?)m["payload"]?["eventTypeKey"] == "SCREEN_SHARE");
        Assert.Equal("DISCONNECT", (string?)update["payload"]!["eventTypeValue"]);
        // sharing allowed: the state the End-sharing overlay and the end dialog keep it up for
        await app.SendAndAckAsync("SCREEN_SHARE", "ALLOW", id, teacher);
        Assert.Equal(ScreenShareRequestState.ShareStarted, app.Repo.GetAskForShareState());
        Assert.Equal(ScreenShareRequestState.SendingResponse, app.Repo.GetAskForShareState());

        await app.SendAndAckAsync("SCREEN_SHARER_ID", "other-student", id, teacher);
        Assert.Equal("other-student", app.Repo.GetScreenSharer());
        await app.SendAndAckAsync("SCREEN_SHARER_ID", app.UserId, id, teacher);
        Assert.Equal(ScreenShareRequestState.Cancelled, app.Repo.GetDeviceControlClassData().AskToShareRequest);

        await app.SendAsync("ALLOW_SCREEN_SHARE", classId: id, operationId: "op-share", senderId: teacher);
        await BusinessApp.Until(() => app.Repo.GetPendingScreenShareOperationId() == "op-share" && app.Repo.GetDeviceControlClassData().IsTeacherInitiatedShare);
        Assert.DoesNotContain(await app.SentAsync(), m => (string?)m["operationId"] == "op-share");
    }

    [Fact]
    public async Task ClassroomEvents_KeepTheStudentsDataInStep()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();
        var student = new JsonArray(new JsonObject { ["studentId"] = app.UserId });

        await app.SendAndAckAsync("CLASS_EXTEND", "5", id, teacher);
        Assert.Equal(5, app.Repo.GetRoomById(id)!.ClassDurationMinutes);

        await server.TeacherAsync($"/classrooms/{id}/notices", new { title = "Quiz", content = "Friday" });
        await app.SendAndAckAsync("NOTICE_REFRESH", classId: id, senderId: teacher);
        Assert.Equal("Quiz", Assert.Single(app.Repo.GetNoticesForRoom(id)).Title);

        await server.TeacherAsync($"/classrooms/{id}/groups", new { name = "Team A", studentIds = new[] { app.UserId } });
        await app.SendAndAckAsync("GROUP_REFRESH", classId: id, senderId: teacher);
        Assert.Equal("Team A", Assert.Single(app.Repo.GetGroupsForClassroom(id)).Name);

        var added = await server.TeacherAsync("/classrooms", new JsonObject { ["name"] = "Art", ["students"] = student.DeepClone() });
        await app.SendAndAckAsync("CLASSROOM_ADDED", (string)added["id"]!, senderId: teacher);
        Assert.Equal("Art", app.Repo.GetRoomById((string)added["id"]!)?.Name);

        await server.TeacherAsync("/classrooms", new JsonObject { ["id"] = added["id"]!.DeepClone(), ["name"] = "Art 2", ["students"] = student.DeepClone() });
        await app.SendAndAckAsync("CLASSROOM_REFRESH", classId: (string)added["id"]!, senderId: teacher);
        Assert.Equal("Art 2", app.Repo.GetRoomById((string)added["id"]!)?.Name);

        await app.SendAndAckAsync("CLASSROOM_DELETED", (string)added["id"]!, id, teacher); // the event names the deleted room, sent in the joined class
        Assert.Null(app.Repo.GetRoomById((string)added["id"]!));
        Assert.NotNull(app.Repo.GetRoomById(id));
    }

    [Fact]
    public async Task PushPayload_ReachesTheSameHandling_AMalformedMessageIsSkipped()
    {
        using var app = await BusinessApp.StartAsync(server);
        var (id, teacher) = await app.JoinAsync();
        app.Services.GetRequiredService<IWnsNotificationHandlerService>().Initialize();

        await app.SendRawAsync("not a device-control message");
        app.Services.GetRequiredService<IWnsNotificationService>().OnPushNotificationReceived(
            $$"""{"eventTypeKey":"HAND_RAISE","eventTypeValue":"true","senderId":"{{teacher}}","classId":"{{id}}","participationCode":""}""", "raw");
        await BusinessApp.Until(() => app.Repo.GetDeviceControlClassData().IsHandRaised);

        await app.SendAndAckAsync("MUTE", "ON", id, teacher); // the socket is still read
        Assert.True(app.Repo.GetDeviceControlClassData().IsAudioMuted);
    }

    [Fact]
    public async Task UnknownEventKey_IsIgnoredWithoutAnError_TheSocketIsStillRead()
    {
        using var app = await BusinessApp.StartAsync(server);
        using var log = new LogLines();

        await app.SendAsync("NOT_A_KEY_YET", "x", operationId: "op-unknown");
        await app.SendAndAckAsync("MUTE", "ON"); // handled after the unknown key

        Assert.True(app.Repo.GetDeviceControlClassData().IsAudioMuted);
        Assert.Contains(log.Lines, l => l.Contains("No use case for NOT_A_KEY_YET"));
        Assert.DoesNotContain(log.Lines, l => l.Contains("[E]") && l.Contains("DeviceControlEventService"));
        Assert.DoesNotContain(await app.SentAsync(), m => (string?)m["operationId"] == "op-unknown"); // nothing ran: no ACK
    }

    [Fact]
    public async Task UserData_IsFetchedByIdAndKept()
    {
        using var app = await BusinessApp.StartAsync(server);

        var user = await app.Services.GetRequiredService<IUserDataService>().GetUserInfoAsync(app.UserId);

        Assert.Equal("STUDENT", user?.UserRole);
        Assert.Same(user, app.Repo.GetUserDetailById(app.UserId));
    }
}

/// <summary>The Logger's lines while this lives: Logger writes each line to the debug output, which the trace listeners get.</summary>
file sealed class LogLines : TraceListener
{
    private readonly ConcurrentQueue<string> _lines = new();

    public LogLines() => Trace.Listeners.Add(this);

    public List<string> Lines => _lines.ToList();

    public override void Write(string? message) => _lines.Enqueue(message ?? "");

    public override void WriteLine(string? message) => _lines.Enqueue(message ?? "");

    protected override void Dispose(bool disposing)
    {
        Trace.Listeners.Remove(this);
        base.Dispose(disposing);
    }
}
