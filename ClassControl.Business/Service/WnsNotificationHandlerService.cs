using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Models.Notification;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Hands each WNS push payload (a device-control payload, see WnsPushPayload) to the same handling as a
    /// device-control WebSocket message.
    /// </summary>
    public class WnsNotificationHandlerService : IWnsNotificationHandlerService
    {
        private readonly IWnsNotificationService _wnsNotificationService;
        private readonly DeviceControlEventService _deviceControlEventService;
        private bool _initialized;

        public WnsNotificationHandlerService(IWnsNotificationService wnsNotificationService, DeviceControlEventService deviceControlEventService)
        {
            _wnsNotificationService = wnsNotificationService;
            _deviceControlEventService = deviceControlEventService;
        }

        public void Initialize()
        {
            if (_initialized) return;
            _wnsNotificationService.PushNotificationReceived += OnPushNotificationReceived;
            _initialized = true;
            Logger.I("[WnsNotificationHandlerService] initialized");
        }

        private void OnPushNotificationReceived(object? sender, WnsPushNotificationReceivedEventArgs e)
        {
            // a push carries the payload alone; a socket message wraps it with its type (NOTIFY for a notification)
            _ = _deviceControlEventService.HandleMessageAsync($"{{\"type\":\"NOTIFY\",\"payload\":{e.Content}}}");
        }

        public void Dispose()
        {
            if (!_initialized) return;
            _wnsNotificationService.PushNotificationReceived -= OnPushNotificationReceived;
            _initialized = false;
        }
    }
}
