using ClassControl.Domain.Models.Notification;
using ClassControl.Interaction;
using Xunit;

namespace ClassControl.Tests.Interaction;

public class WnsNotificationServiceTests
{
    [Theory]
    [InlineData("{\"eventType\":\"LOCK_SCREEN\",\"classId\":\"c1\"}", true)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void RawPayload_ReachesTheSubscribers_UnlessEmpty(string? content, bool delivered)
    {
        var service = new WnsNotificationService();
        var received = new List<WnsPushNotificationReceivedEventArgs>();
        service.PushNotificationReceived += (_, args) => received.Add(args);

        service.OnPushNotificationReceived(content!, "raw");

        if (delivered)
        {
            var args = Assert.Single(received);
            Assert.Equal(content, args.Content);
            Assert.Equal("raw", args.Type);
        }
        else
        {
            Assert.Empty(received);
        }
    }
}
