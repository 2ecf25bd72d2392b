/*
 * Routes an InAppNotification to the handler for its event type. It parses the Tag as a
 * NotificationEventType and fetches the matching handler from NotificationHandlerFactory. It then
 * runs Execute with the given action type, logging failures instead of throwing.
 */
using System;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Enums.Notification;
using ClassControl.Domain.Models.Notification;
using static ClassControl.Provider.ServiceProvider;

namespace ClassControl.CommonUtils.Notification
{
    /// <summary>
    /// 通知事件分发器
    /// 负责将通知路由到对应的处理器
    /// 使用Tag作为类型标识符 - NotificationEventType
    /// </summary>
    public class NotificationEventDispatcher
    {
        /// <summary>
        /// 分发通知到对应的处理器
        /// </summary>
        public void Dispatch(InAppNotification notification, NotificationActionType actionType)
        {
            // A null notification or empty Tag is ignored without any log entry.
            if (notification == null || string.IsNullOrEmpty(notification.Tag))
                return;

            // 解析 Tag 为枚举
            if (!Enum.TryParse<NotificationEventType>(notification.Tag, out var eventType))
            {
                // An unknown Tag is logged as a warning and not dispatched. The parse is
                // case-sensitive and accepts numeric strings.
                Common.Logger.W(
                    $"[NotificationEventDispatcher] Unknown Tag='{notification.Tag}'");
                return;
            }

            try
            {
                // An ArgumentException from either GetHandler or Execute ends up in the
                // missing-handler branch below.
                var handler = NotificationHandlerFactory.GetHandler(eventType);
                handler.Execute(notification, actionType);
            }
            catch (ArgumentException)
            {
                // 处理器未找到
                Common.Logger.W(
                    $"[NotificationEventDispatcher] No handler for type={eventType}");
            }
            catch (Exception ex)
            {
                // Every other handler failure is logged, never rethrown.
                Common.Logger.E($"[NotificationEventDispatcher] Error: {ex.Message}");
            }
        }
    }
}
