/*
 * Sets up Windows push notifications and exposes the channel URI; OnPushNotificationReceived takes
 * the content and type behind the PushNotificationReceived event.
 */
using ClassControl.Domain.Models.Notification;

namespace ClassControl.Domain.Contracts.Control;

public interface IWnsNotificationService
{
    Task InitializeWnsServiceAsync();
    string ChannelUri { get; }
    event EventHandler<WnsPushNotificationReceivedEventArgs>? PushNotificationReceived;
    void OnPushNotificationReceived(string content, string type);
}
