/*
 * Shows a modal screen-share request to the student and sends the teacher an acknowledgement,
 * either when the student clicks the share button or automatically after a timeout.
 * ShowDialogAsync builds the dialog, starts StartTimeoutAsync with a fresh cancellation source and
 * then awaits the dialog. The click handler and the timer path each send the ACK through
 * SendAckAsync, run the SignOutWindow native task when focus is off, and close the dialog; only
 * the click also starts publishing through StartScreenSharingAsync. The click handler and the
 * timer share _userClickedShare and _timeoutCts, so after a click the timer skips its ACK. Dispose
 * unregisters the repository callback that the constructor adds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClassControl.Domain.Models;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using ClassControl.Provider;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using Windows.ApplicationModel.Resources;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using Samsung.OneUI.WinUI.Controls;
using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;

namespace ClassControl.UI.Controllers;

/// <summary>
/// Handles the screen share dialog shown to students when teacher sends "ask for screen share".
/// Dialog auto-sends ACK after 5 seconds to signal to display screen sharing notification to teacher.
/// Clicking the button stops the timer and starts screen sharing.
/// </summary>
public class ScreenShareDialogHandler : IDisposable
{
    /// <summary>
    /// Delay in milliseconds before the timer path acknowledges on the student's behalf.
    /// </summary>
    private const int AutoAckTimeoutMs = 5000; // 5 seconds
    
    private readonly ResourceLoader _resourceLoader;
    private readonly IRepository _repository;
    /// <summary>
    /// Allows one ShowDialogAsync at a time. The lock is held across the awaited dialog, so a
    /// second call waits until the first dialog closes and then runs its own checks again.
    /// </summary>
    private readonly SemaphoreSlim _dialogLock = new(1, 1);
    
    /// <summary>
    /// Reset in ShowDialogAsync's finally block, so it also clears after the early returns and
    /// after errors.
    /// </summary>
    private volatile bool _isDialogShowing;
    private OneUIDialog? _dialog;
    private CancellationTokenSource? _timeoutCts;
    private bool _userClickedShare;
    /// <summary>
    /// Kept in fields so the click handler, which is created before the dialog opens, can read them
    /// when it fires.
    /// </summary>
    private string? _pendingOperationId;
    private string? _pendingClassId;
    private string? _deviceControlCallbackId;
    private bool _disposed;

    public ScreenShareDialogHandler()
    {
        _resourceLoader = new ResourceLoader();
        _repository = ServiceProvider.Repository;

        // Register callback to close dialog if class ends
        _deviceControlCallbackId = _repository.AddCallback(
            "ScreenShareDialogHandler_DeviceControl", 
            RepositoryCallbackType.DeviceControlClassChanged,
            OnDeviceControlClassDataChanged);
    }

    /// <summary>
    /// Runs on every class-data change, but acts only when the class id has become null or empty.
    /// The timeout is cancelled first, so no auto-ACK is sent for a class that has ended.
    /// CloseDialog is dispatched to the UI thread because it touches the dialog.
    /// </summary>
    private void OnDeviceControlClassDataChanged(DataChangedEventArgs<object?> e)
    {
        // Close dialog if class is closed
        if (string.IsNullOrEmpty(_repository.GetDeviceControlClassData()?.classId))
        {
            Logger.I("[ScreenShareDialogHandler] Class ended (classId is null), closing dialog");
            _timeoutCts?.Cancel();
            ServiceProvider.DispactcherQueue.DispatchToUIThread(CloseDialog);
        }
    }

    public async Task ShowDialogAsync(Page currentPage)
    {
        await _dialogLock.WaitAsync();
        try
        {
            if (currentPage is null || _isDialogShowing)
            {
                Logger.W("[ScreenShareDialogHandler] ShowDialogAsync skipped - page is null or dialog already showing");
                return;
            }
            // Set before the pending-operation checks, so a call that overlaps this one is refused
            // even while these checks are still running.
            _isDialogShowing = true;

            // Get the operation ID that triggered this dialog
            _pendingOperationId = _repository.GetPendingScreenShareOperationId();
            if (string.IsNullOrEmpty(_pendingOperationId))
            {
                Logger.W("[ScreenShareDialogHandler] No pending screen share operationId found");
                return;
            }

            // Get the class ID for the ACK response
            _pendingClassId = _repository.GetDeviceControlClassData().classId;

            // Verify class is still active before showing dialog
            if (string.IsNullOrEmpty(_pendingClassId))
            {
                Logger.W("[ScreenShareDialogHandler] Class no longer active, skipping screen share dialog");
                // Clears the stale operation id, so a later call does not show a dialog for a
                // class that has ended.
                _repository.ClearPendingScreenShareOperationId();
                return;
            }

            _userClickedShare = false;

            // Close any other open dialogs
            MainWindowDialogService.RequestCloseAllDialogs();

            // Create dialog content without buttons (button is in content)
            var button = new Button
            {
                Content = _resourceLoader.GetString("SCREEN_SHARE"),
                FontSize = (double)Application.Current.Resources["ScreenShareDialogButtonFontSize"],
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                IsEnabled = true,
                Style = (Style)Application.Current.Resources["DialogButtonStyle"],
            };
            // Setting _userClickedShare before cancelling means that, if the delay has already run
            // out, the timer path sees the flag and skips its own ACK. SendAckAsync and
            // StartScreenSharingAsync are started without awaiting. Each one catches and logs its
            // own errors.
            button.Click += async (s, args) =>
            {
                _userClickedShare = true;
                _timeoutCts?.Cancel();

                // Send ACK immediately when user clicks
                SendAckAsync(_pendingOperationId, _pendingClassId);

                // If focus is not active, close the session timer
                var classData = _repository.GetDeviceControlClassData();
                if (classData != null && classData.IsFocusActive == ControlState.Off)
                {
                    // Close session using LockScreen native task
                    var lockScreenTask = ServiceProvider.NativeTaskFactory?.GetNativeTask<WindowOperationOutput>(NativeTaskType.SignOutWindow);
                    if (lockScreenTask != null)
                    {
                        lockScreenTask.Execute(new object(), true);
                    }
                }
                
                // Start screen sharing
                StartScreenSharingAsync();
                
                // Close the dialog
                CloseDialog();
            };

            // Only the content of the returned dialog is used, so the button above is the only
            // action the student sees.
            var messageDialogContent = DialogHelper.CreateMessageDialogContent(
                _resourceLoader.GetString("SCREEN_SHARING_REQUEST"),
                _resourceLoader.GetString("TEACHER_WANTS_SCREEN_SHARE"),
                button);

            // Start 5 second timeout
            _timeoutCts = new CancellationTokenSource();
            // The ids are passed by value, so the timer acknowledges the operation this dialog was
            // opened for, even if the fields change later.
            _ = StartTimeoutAsync(_timeoutCts.Token, _pendingOperationId, _pendingClassId);

            _dialog = new OneUIDialog
            {
                XamlRoot = currentPage.XamlRoot,
                Title = "",
                Content = messageDialogContent.Content, // Only use the content, ignore the dialog buttons
                IsLightDismissEnabled = false,
                Width = (double)Application.Current.Resources["ScreenShareDialogWidth"],
                Height = (double)Application.Current.Resources["ScreenShareDialogHeight"],
                CornerRadius = (CornerRadius)Application.Current.Resources["ScreenShareDialogCornerRadius"],
            };
            _dialog.Position = DialogPosition.Center;
            
            // Blocking wait until dialog is closed
            await _dialog.ShowAsync();
            // When the dialog closes, the timer is cancelled and disposed, and the click flag is
            // reset so the next request starts clean.
            _dialog = null;

            // Cleanup when dialog is closed
            _timeoutCts?.Cancel();
            _timeoutCts?.Dispose();
            _timeoutCts = null;
            _userClickedShare = false;
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[ScreenShareDialogHandler] Error showing dialog: " + ex.Message);
            _dialog = null;
        }
        finally
        {
            _isDialogShowing = false;
            _dialogLock.Release();
        }
    }

    /// <summary>
    /// A cancel from a click, a class end, dialog close or Dispose all end up in the
    /// OperationCanceledException branch, so the log message there does not always mean a click.
    /// </summary>
    private async Task StartTimeoutAsync(CancellationToken cancellationToken, string operationId, string classId)
    {
        try
        {
            await Task.Delay(AutoAckTimeoutMs, cancellationToken);

            // Timer expired - send ACK automatically
            if (!_userClickedShare)
            {
                Logger.I("[ScreenShareDialogHandler] 5s timeout reached, sending ACK automatically");
                SendAckAsync(operationId, classId);

                // If focus is not active, close the session timer
                var classData = _repository.GetDeviceControlClassData();
                if (classData != null && classData.IsFocusActive == ControlState.Off)
                {
                    // Close session using LockScreen native task
                    var lockScreenTask = ServiceProvider.NativeTaskFactory?.GetNativeTask<WindowOperationOutput>(NativeTaskType.SignOutWindow);
                    if (lockScreenTask != null)
                    {
                        lockScreenTask.Execute(new object(), true);
                    }
                }
                
                // Close the dialog on the UI thread
                ServiceProvider.DispactcherQueue.DispatchToUIThread(CloseDialog);
            }
        }
        catch (OperationCanceledException)
        {
            Logger.I("[ScreenShareDialogHandler] Timeout cancelled - user clicked button");
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[ScreenShareDialogHandler] Error in timeout handler: " + ex.Message);
        }
    }

    /// <summary>
    /// The message uses an empty class id when classId is null, and an empty sender id when no
    /// current user is set. The pending operation id is cleared only after the send succeeds. If
    /// the send throws, the id stays in the repository.
    /// </summary>
    private async Task SendAckAsync(string operationId, string classId)
    {
        try
        {
            var ackMessage = new AcknowledgementMessage
            {
                Type = "ACK",
                ClassId = classId ?? string.Empty,
                OperationId = operationId,
                SenderId = _repository.GetCurrentUser()?.Id ?? string.Empty,
                Status = "ACK",
            };

            await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(ackMessage);
            Logger.I("[ScreenShareDialogHandler] ACK sent for operation: " + operationId);

            // Clear pending state after ACK
            _repository.ClearPendingScreenShareOperationId();
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[ScreenShareDialogHandler] Error sending ACK: " + ex.Message);
        }
    }

    /// <summary>
    /// The request state changes to Approved only when PublishStudentScreen returns true. A false
    /// result is only logged.
    /// </summary>
    private async Task StartScreenSharingAsync()
    {
        try
        {
            var result = await ServiceProvider.LiveKitService.PublishStudentScreen();
            Logger.I($"[ScreenShareDialogHandler] Screen share published: {result}");
            if (result)
            {
                _repository.SetAskForShareState(ScreenShareRequestState.Approved);
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[ScreenShareDialogHandler] Error starting screen sharing: " + ex.Message);
        }
    }

    /// <summary>
    /// Sets _dialog to null after hiding it, so further calls from the click, the timer, the
    /// class-end callback or Dispose do nothing.
    /// </summary>
    private void CloseDialog()
    {
        if (_dialog != null)
        {
            _dialog.Hide();
            _dialog = null;
        }
    }

    /// <summary>
    /// The _disposed flag makes repeated calls return at once. The timeout is cancelled before the
    /// dialog closes, so the timer cannot send a late ACK after disposal.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _timeoutCts?.Cancel();
        _timeoutCts?.Dispose();
        _timeoutCts = null;

        CloseDialog();

        // Unregister callback
        if (!string.IsNullOrEmpty(_deviceControlCallbackId))
        {
            _repository.RemoveCallback(_deviceControlCallbackId);
            _deviceControlCallbackId = null;
        }
        Logger.I("[ScreenShareDialogHandler] Disposed - callback unregistered");
    }
}
