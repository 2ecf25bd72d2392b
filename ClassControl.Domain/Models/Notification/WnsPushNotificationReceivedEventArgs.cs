using System;

namespace ClassControl.Domain.Models.Notification
{
    /// <summary>
    /// Provides data for a received WNS (Windows Notification Service) push notification.
    /// </summary>
    public class WnsPushNotificationReceivedEventArgs : EventArgs
    {
        // Gets or sets the main content of the notification.
        public string Content { get; set; }

        // Gets or sets the type of the notification.
        public string Type { get; set; }

        /// <summary>
        /// Both values are stored as given, without validation, so null can reach these
        /// non-nullable properties.
        /// </summary>
        public WnsPushNotificationReceivedEventArgs(string content, string type)
        {
            Content = content;
            Type = type;
        }
    }
}
