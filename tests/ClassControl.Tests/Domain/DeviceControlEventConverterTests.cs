using System.Text.Json;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models.DeviceControl;
using Xunit;

namespace ClassControl.Tests.Domain;

public class DeviceControlEventConverterTests
{
    private static DeviceControlEvent Parse(string type, string key, string value = "ON") =>
        JsonSerializer.Deserialize<DeviceControlEvent>(
            $$$"""{"type":"{{{type}}}","payload":{"eventTypeKey":"{{{key}}}","eventTypeValue":"{{{value}}}","data":"https://example.org","classId":"c1","operationId":"op1","timestamp":"1700"}}""")!;

    [Theory]
    [InlineData("LOCK", typeof(LockEvent))]
    [InlineData("MUTE", typeof(MuteEvent))]
    [InlineData("HAND_RAISE", typeof(HandRaiseEvent))]
    [InlineData("FOCUS", typeof(FocusEvent))]
    [InlineData("OPEN_URL", typeof(OpenUrlEvent))]
    [InlineData("SCREEN_SHARE", typeof(ScreenShareStateEvent))]
    [InlineData("SCREEN_SHARER_ID", typeof(ScreenSharerEvent))]
    [InlineData("SCREEN_SHARE_STARTED", typeof(ScreenShareStartedEvent))]
    [InlineData("AUTO_JOIN_CLASSROOM", typeof(JoinClassEvent))]
    [InlineData("CLASS_EXTEND", typeof(StringEvent))]
    [InlineData("DISCONNECT", typeof(LeaveRequestEvent))]
    [InlineData("CLASSROOM_ADDED", typeof(ClassroomAddedEvent))]
    [InlineData("CLASSROOM_DELETED", typeof(ClassroomDeleteEvent))]
    [InlineData("NOTICE_REFRESH", typeof(DeviceControlPayload))]
    public void TeacherStateUpdate_BecomesItsPayloadType(string key, Type expected)
    {
        var ev = Parse("STATE_UPDATE", key);

        Assert.Equal(DeviceControlType.STATE_UPDATE, ev.EventType);
        Assert.IsType(expected, ev.Payload);
        Assert.Equal(key, ev.Payload.EventTypeKey.ToString());
        Assert.Equal("op1", ev.Payload.OperationId);
        Assert.Equal(1700, ev.Payload.Timestamp);
    }

    [Fact]
    public void PayloadValues_AreReadAsTheEventsDefineThem()
    {
        Assert.True(((LockEvent)Parse("STATE_UPDATE", "LOCK", "on").Payload).EventTypeValue);
        Assert.False(((LockEvent)Parse("STATE_UPDATE", "LOCK", "OFF").Payload).EventTypeValue);
        Assert.Equal("https://example.org", ((OpenUrlEvent)Parse("STATE_UPDATE", "OPEN_URL").Payload).Url);
        Assert.Equal(ScreenShareRequestState.DEFAULT, ((ScreenShareStateEvent)Parse("STATE_UPDATE", "SCREEN_SHARE", "nonsense").Payload).EventTypeValue);
    }

    [Fact]
    public void ConnectedMessage_UsesConnectedPayload()
    {
        var ev = Parse("CONNECTED", "");
        Assert.Equal(DeviceControlType.CONNECTED, ev.EventType);
        Assert.IsType<ConnectedEvent>(ev.Payload);
    }

    [Fact]
    public void UnknownTypeAndKey_FallBackToPlainPayload()
    {
        var ev = Parse("SOMETHING_NEW", "NOT_A_KEY");
        Assert.Equal(DeviceControlType.Unknown, ev.EventType);
        Assert.Equal(DeviceControlEventType.Unknown, ev.Payload.EventTypeKey);
        Assert.IsType<DeviceControlPayload>(ev.Payload);
    }

    [Fact]
    public void MalformedMessage_Throws()
    {
        Assert.ThrowsAny<JsonException>(() => JsonSerializer.Deserialize<DeviceControlEvent>("{\"type\":\"STATE_UPDATE\",\"payload\":"));
    }
}
