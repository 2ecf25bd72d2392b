/*
 * Turns InAppNotification objects into Windows toast notifications and routes activations back
 * into the app. ShowNotification queues the work onto the main window's dispatcher. There,
 * ShowNotificationInternal resolves the message as a possible resource key, escapes the texts, and
 * builds toast XML whose launch and button arguments take the form "kind:tag:actionData". When a
 * toast is activated, ParseToastArguments splits that string apart again. The main window is then
 * activated, and the rebuilt notification is dispatched on the UI thread to the handler chosen by
 * parsing the Tag as a NotificationEventType. The Tag is therefore both the toast history key used
 * by RemoveNotification and the handler selector.
 */
using System;
using Microsoft.UI.Dispatching;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using WinUIEx;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Enums.Notification;
using ClassControl.Domain.Models.Notification;

namespace ClassControl.CommonUtils.Notification
{
    /// <summary>
    /// 应用内通知服务实现（优化版）
    /// 使用Domain层定义的模型和枚举
    /// </summary>
    public class InAppNotificationService : IInAppNotificationService
    {
        /// <summary>
        /// Tag, ActionData and button texts keep their defaults, so the resulting toast has no
        /// buttons.
        /// </summary>
        public void ShowNotification(string title, string message)
        {
            // 简化调用：直接构建 InAppNotification 对象并调用完整版本
            ShowNotification(new InAppNotification { Title = title, Message = message });
        }

        public void ShowNotification(InAppNotification notification)
        {
            // A null notification is logged as a warning and dropped rather than thrown.
            if (notification == null)
            {
                Common.Logger.W("[InAppNotificationService] Cannot show null notification");
                return;
            }

            // Without a main window there is no dispatcher to run on, so nothing is shown.
            var mainWindow = App.MainWindowRef;
            if (mainWindow != null)
            {
                // The toast is built later on the UI thread, so this method returns before the
                // toast appears, and errors in building it are only logged.
                if (!mainWindow.DispatcherQueue.TryEnqueue(() =>
                {
                    ShowNotificationInternal(notification);
                }))
                {
                    Common.Logger.E(
                        $"[InAppNotificationService] Failed to enqueue notification to dispatcher queue. Tag='{notification.Tag}', Message='{notification.Message}'. Retrying...");
                    // The retry happens exactly once, 50 ms later, from a thread-pool
                    // continuation. If the second TryEnqueue also fails, the notification is
                    // logged and lost.
                    System.Threading.Tasks.Task.Delay(50).ContinueWith(_ =>
                    {
                        if (!mainWindow.DispatcherQueue.TryEnqueue(() =>
                        {
                            ShowNotificationInternal(notification);
                        }))
                        {
                            Common.Logger.E(
                                $"[InAppNotificationService] Notification enqueue failed after retry: Tag='{notification.Tag}'");
                        }
                    });
                }
            }
            else
            {
                Common.Logger.W(
                    "[InAppNotificationService] MainWindow is null, cannot show notification");
            }
        }

        /// <summary>
        /// This clears a toast with this tag from the Windows notification history. A null or empty
        /// tag is ignored, and platform errors are logged instead of thrown.
        /// </summary>
        public void RemoveNotification(string tag)
        {
            try
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    ToastNotificationManager.History.Remove(tag);
                }
            }
            catch (Exception ex)
            {
                Common.Logger.E($"[InAppNotificationService] Error removing notification: {ex.Message}");
            }
        }

        private void ShowNotificationInternal(InAppNotification notification)
        {
            try
            {
                // 如果Message是资源键，解析为实际文本
                var title = notification.Title;
                // Only the message goes through resource lookup; the title is shown as given.
                var message = ResolveResourceString(notification.Message);

                // SecurityElement.Escape turns &, <, >, " and ' into entities, which matters
                // because the attributes below are quoted with apostrophes. It returns null for
                // null input, hence the fallback to empty.
                var escapedTitle = System.Security.SecurityElement.Escape(title) ?? string.Empty;
                var escapedMessage = System.Security.SecurityElement.Escape(message) ?? string.Empty;
                var escapedActionData = System.Security.SecurityElement.Escape(notification.ActionData) ?? string.Empty;

                // 构建按钮XML
                var actionsXml = BuildActionsXml(notification, escapedActionData);

                // 构建Toast XML
                // Launch参数格式: "clicked:tag:actionData" (冒号分隔)
                // 处理clicked事件 - 被动传递，只负责解析和转发
                var toastXml = $@"
                <toast launch='clicked:{notification.Tag}:{escapedActionData}'>
                    <visual>
                        <binding template='ToastGeneric'>";

                // Empty lines are left out. With both title and message empty, the binding holds
                // no text elements.
                if (!string.IsNullOrEmpty(escapedTitle))
                {
                    toastXml += $"<text>{escapedTitle}</text>";
                }
                if (!string.IsNullOrEmpty(escapedMessage))
                {
                    toastXml += $"<text>{escapedMessage}</text>";
                }

                toastXml += @"
                        </binding>
                    </visual>
                    " + actionsXml + @"
                </toast>";

                // Malformed XML makes LoadXml throw; the catch below logs the exception, and the
                // toast is not shown.
                var doc = new XmlDocument();
                doc.LoadXml(toastXml);

                // Setting the toast's Tag is what lets RemoveNotification later find this toast in
                // the history.
                var toast = new ToastNotification(doc)
                {
                    Tag = notification.Tag
                };

                // Handlers are attached to each toast instance. Only Activated leads to dispatch,
                // while Failed just logs.
                toast.Activated += OnToastActivated;
                toast.Dismissed += OnToastDismissed;
                toast.Failed += OnToastFailed;

                var notifier = ToastNotificationManager.CreateToastNotifier();
                notifier.Show(toast);

                // The log line uses the unescaped title.
                Common.Logger.I(
                    $"[InAppNotificationService] Shown: Tag='{notification.Tag}', Title='{title}'");
            }
            catch (Exception ex)
            {
                // The caller is never told that showing failed.
                Common.Logger.E($"[InAppNotificationService] Error showing notification: {ex.Message}");
            }
        }

        /// <summary>
        /// 解析资源字符串
        /// 如果传入的是资源键，从ResourceManager获取实际文本
        /// 如果传入的是普通文本，直接返回
        /// </summary>
        private string ResolveResourceString(string potentialKey)
        {
            // Null becomes empty, and an empty string is returned as is.
            if (string.IsNullOrEmpty(potentialKey))
                return potentialKey ?? string.Empty;

            try
            {
                // An empty lookup result means the text is not a key. For example, plain "Class
                // over" is returned unchanged when no resource has that name, and also when
                // GetString throws.
                var resolved = ResourceHelper.GetString(potentialKey);
                return !string.IsNullOrEmpty(resolved) ? resolved : potentialKey;
            }
            catch
            {
                // 如果解析失败，返回原始字符串
                return potentialKey;
            }
        }

        /// <summary>
        /// The actionData argument arrives already escaped by the caller. If neither button text is
        /// set, no actions element is emitted.
        /// </summary>
        private string BuildActionsXml(InAppNotification notification, string actionData)
        {
            if (string.IsNullOrEmpty(notification.ActionButtonText) &&
                string.IsNullOrEmpty(notification.DismissButtonText))
            {
                return string.Empty;
            }

            // When both are present, the action button is written before the dismiss button.
            var actionsXml = "<actions>";

            // 操作按钮
            if (!string.IsNullOrEmpty(notification.ActionButtonText))
            {
                var escapedContent = System.Security.SecurityElement.Escape(notification.ActionButtonText);
                // 格式: action:tag:actionData
                actionsXml +=
                    $"<action content='{escapedContent}' arguments='action:{notification.Tag}:{actionData}' />";
            }

            // 关闭按钮
            if (!string.IsNullOrEmpty(notification.DismissButtonText))
            {
                var escapedContent = System.Security.SecurityElement.Escape(notification.DismissButtonText);
                // 格式: dismiss:tag:actionData
                actionsXml +=
                    $"<action content='{escapedContent}' arguments='dismiss:{notification.Tag}:{actionData}' />";
            }

            actionsXml += "</actions>";
            return actionsXml;
        }

        /// <summary>
        /// This handles clicks on both the toast body and its buttons. The arguments come in as an
        /// untyped object.
        /// </summary>
        private void OnToastActivated(ToastNotification sender, object args)
        {
            try
            {
                // The tag comes back null when the arguments are empty or contain no colon.
                var (actionType, tag, actionData) = ParseToastArguments(args);

                if (string.IsNullOrEmpty(tag))
                {
                    Common.Logger.W("[InAppNotificationService] No Tag in arguments, cannot dispatch");
                    return;
                }

                // The handler sees only Tag and ActionData; the title, message and button texts
                // are not recovered from the toast.
                var notification = new InAppNotification
                {
                    Tag = tag,
                    ActionData = actionData
                };

                // Activating the window and running the handler are queued to the main window's
                // dispatcher. If there is no main window, the activation is silently ignored.
                var mainWindow = App.MainWindowRef;
                if (mainWindow != null)
                {
                    mainWindow.DispatcherQueue.TryEnqueue(() =>
                    {
                        try
                        {
                            // The window is brought forward before the handler runs, so any UI the
                            // handler opens is visible.
                            mainWindow.Activate();
                            DispatchNotification(notification, actionType);
                        }
                        catch (Exception ex)
                        {
                            Common.Logger.E($"[InAppNotificationService] Error handling click: {ex.Message}");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Common.Logger.E($"[InAppNotificationService] Error in OnToastActivated: {ex.Message}");
            }
        }

        /// <summary>
        /// 将通知分发到对应的处理器
        /// </summary>
        private void DispatchNotification(InAppNotification notification, NotificationActionType actionType)
        {
            // The routing steps here are the same as in NotificationEventDispatcher.Dispatch.
            if (notification == null || string.IsNullOrEmpty(notification.Tag))
                return;

            // This parse is case-sensitive, and Enum.TryParse also accepts numeric text. For
            // example, a Tag of "0" maps to the enum member whose value is zero.
            if (!Enum.TryParse<NotificationEventType>(notification.Tag, out var eventType))
            {
                Common.Logger.W(
                    $"[InAppNotificationService] Unknown Tag='{notification.Tag}'");
                return;
            }

            try
            {
                // Any ArgumentException, whether from GetHandler or from Execute, is logged below
                // as a missing handler.
                var handler = Provider.ServiceProvider.NotificationHandlerFactory.GetHandler(eventType);
                handler.Execute(notification, actionType);
            }
            catch (ArgumentException)
            {
                Common.Logger.W(
                    $"[InAppNotificationService] No handler for type={eventType}");
            }
            catch (Exception ex)
            {
                Common.Logger.E($"[InAppNotificationService] Dispatch error: {ex.Message}");
            }
        }

        private (NotificationActionType actionType, string tag, string actionData) ParseToastArguments(object args)
        {
            try
            {
                // For a body click, Arguments holds the toast's launch string; for a button, it
                // holds that button's arguments attribute. The XML parser has already unescaped
                // any entities, so actionData is back to its raw text.
                string arguments = (args is ToastActivatedEventArgs toastArgs)
                    ? toastArgs.Arguments ?? string.Empty
                    : args?.ToString() ?? string.Empty;

                // Empty arguments produce a null tag, which the caller drops.
                if (string.IsNullOrEmpty(arguments))
                    return (default, null, null);

                // 格式: clicked:tag:actionData 或 action/dismiss:tag:actionData
                var parts = arguments.Split(':');
                // Without at least one colon there is no tag segment, so nothing is dispatched.
                if (parts.Length < 2)
                    return (default, null, null);

                NotificationActionType actionType = default;
                // The prefix ("clicked", "action" or "dismiss") is parsed ignoring case. An
                // unrecognised prefix leaves actionType at the enum's default value.
                if (Enum.TryParse<NotificationActionType>(parts[0], true, out var type))
                {
                    actionType = type;
                }

                // The tag is exactly the text between the first and second colons.
                var tag = parts[1];
                // Later colons belong to actionData. For example, "action:Tag1:a:b" splits into
                // four parts and yields tag "Tag1" and actionData "a:b".
                var actionData = parts.Length > 2 ? string.Join(":", parts, 2, parts.Length - 2) : string.Empty;
                return (actionType, tag, actionData);
            }
            catch (Exception ex)
            {
                Common.Logger.E($"[InAppNotificationService] Error parsing args: {ex.Message}");
            }

            // This is reached only after an exception, and callers treat it like empty arguments.
            return (default, null, null);
        }

        /// <summary>
        /// No handler runs when a toast is dismissed.
        /// </summary>
        private void OnToastDismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
            // 不需要处理关闭事件
        }

        /// <summary>
        /// A failed toast is only logged with its error code. Nothing retries it, and the original
        /// caller is not told.
        /// </summary>
        private void OnToastFailed(ToastNotification sender, ToastFailedEventArgs args)
        {
            Common.Logger.E(
                $"[InAppNotificationService] Toast failed: {args.ErrorCode}");
        }
    }
}
