/*
 * Shows a message as a snack bar through the OneUI service, attached to the main window's XAML
 * root. The message is shown either directly or by posting the work onto the window's dispatcher
 * queue and awaiting it. Blank messages are ignored, and exceptions are swallowed in both paths.
 */
using Samsung.OneUI.WinUI.Controls.DialogsAndFlyouts.SnackBar;
using Samsung.OneUI.WinUI.Controls.DialogsAndFlyouts;
using System;
using System.Threading.Tasks;

namespace ClassControl.Common.Toast
{
    public static class ToastHelper
    {
        /// <summary>
        /// 显示Toast消息
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="duration">显示时长，默认为Short(4秒)</param>
        public static void ShowToast(string message, SnackBarDuration duration = SnackBarDuration.Short)
        {
            // Null, empty or whitespace-only text returns without showing anything.
            if (string.IsNullOrWhiteSpace(message))
                return;

            try
            {
                // If MainWindow.Current or its Content is null, the null-conditional chain passes
                // a null root instead of throwing.
                SnackBarService.Instance.Show(
                    message: message,
                    title: "", // 不显示标题，只显示消息内容
                    isCloseButtonVisible: false, // 不显示关闭按钮
                    duration: duration,
                    targetAppRoot: MainWindow.Current?.Content?.XamlRoot
                );
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 异步显示Toast消息（确保不阻塞UI线程）
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="duration">显示时长，默认为Short(4秒)</param>
        public static async Task ShowToastAsync(string message, SnackBarDuration duration = SnackBarDuration.Short)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;
            try
            {
                // Completes once the queued show attempt has run, so awaiting callers resume only
                // after it.
                var done = new TaskCompletionSource<bool>();
                var queue = MainWindow.Current?.DispatcherQueue;
                if (queue == null || !queue.TryEnqueue(() =>
                {
                    try
                    {
                        ShowToast(message, duration);
                    }
                    finally
                    {
                        // The finally block completes the task even if the show call throws, so
                        // the await cannot hang.
                        done.TrySetResult(true);
                    }
                }))
                {
                    // With no queue, or if the enqueue is refused, the task completes at once
                    // without showing anything.
                    done.TrySetResult(true);
                }
                await done.Task;
            }
            catch (Exception)
            {
            }
        }
    }
}
