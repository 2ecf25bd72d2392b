/*
 * Drives a modal dialog in which a student types an eight-digit class code and joins that class.
 * ShowJoinClassDialogAsync builds the digit boxes and the two buttons, keeps the dialog, digit
 * content, join button and error text block in fields while it is open, and clears them once the
 * dialog closes. Pressing Join, by click or by Enter, puts a spinner in the button and starts
 * ExecuteJoinAsync in the background. On success it closes the dialog, reloads rooms and sends
 * REGISTER and FULL_NAME events to the room creator. On failure it restores the button and shows a
 * localized message via ShowErrorInDialog.
 */
using ClassControl.CommonUtils.Helpers;
using ClassControl.Common;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Provider;
using ClassControl.UI.ViewModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Windows.ApplicationModel.Resources;
using Samsung.OneUI.WinUI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI;

namespace ClassControl.UI.Controllers
{
    /// <summary>
    /// Handler class for managing the Join Class dialog
    /// </summary>
    public class JoinClassDialogHandler
    {
        private readonly Windows.ApplicationModel.Resources.ResourceLoader _resourceLoader;
        private readonly RoomViewModel _roomViewModel;
        /// <summary>
        /// Non-null only while the dialog is open; it blocks a second ShowJoinClassDialogAsync and
        /// is the handle CloseDialog hides.
        /// </summary>
        private OneUIDialog _dialog;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resourceLoader">Resource loader for localization</param>
        /// <param name="roomViewModel">Room view model for refreshing room list</param>
        public JoinClassDialogHandler(Windows.ApplicationModel.Resources.ResourceLoader resourceLoader, RoomViewModel roomViewModel)
        {
            _resourceLoader = resourceLoader;
            _roomViewModel = roomViewModel;
            // The static event keeps this handler reachable. Each close-all request runs
            // CloseDialog even when no dialog is open, and in that case it only resets the fields.
            MainWindowDialogService.CloseAllDialogsRequested += OnCloseAllDialogsRequested;
        }

        private void OnCloseAllDialogsRequested(object sender, EventArgs e)
        {
            Logger.I("[JoinClassDialogHandler] CloseAllDialogsRequested received, closing join class dialog");
            CloseDialog();
        }

        // Localization key constants
        private static readonly string JoinButtonTextKey = "DREAM_SCLS_BUTTON_JOIN_10";
        /// <summary>
        /// Sets both the number of digit boxes and the code length passed to the join use case.
        /// ShowErrorInDialog's focus logic reads the box count rather than this constant.
        /// </summary>
        private const int ClassCodeLength = 8;
        private const string RegisterEventType = "REGISTER";
        private const string FullNameEventTypeKey = "FULL_NAME"; // Key for Full Name student action event

        /// <summary>
        /// These three references are set only while a dialog is shown. ShowErrorInDialog and
        /// OnDialogKeyDown check them for null, so callbacks that arrive after the dialog closes
        /// change nothing.
        /// </summary>
        private DialogHelper.DigitInputDialogContent _digitContent;
        private TextBlock _errorTextBlock;
        private Button _joinButton;

        /// <summary>
        /// Show the join class dialog
        /// </summary>
        /// <param name="page">Page context</param>
        public async Task ShowJoinClassDialogAsync(Microsoft.UI.Xaml.Controls.Page? page)
        {
            // Returns without showing anything when there is no page or a dialog from this handler
            // is already open, so repeated requests cannot stack dialogs.
            if (page == null || _dialog != null) return;

            var closeButton = DialogHelper.CreateDialogButton(_resourceLoader.GetString("DREAM_SCLS_BUTTON_CANCEL_31"), isPrimary: false);
            var joinButton = DialogHelper.CreateDialogButton(_resourceLoader.GetString(JoinButtonTextKey), isPrimary: true);
            // Join starts dimmed at 0.4 opacity. After that, the completeness callback below sets
            // IsEnabled and switches opacity between 1.0 and 0.4.
            joinButton.Opacity = 0.4;

            _digitContent = DialogHelper.CreateDigitInputDialogContent(
                _resourceLoader.GetString("DREAM_SCLS_HEADER_JOIN_NEW_CLASS"),
                _resourceLoader.GetString("DREAM_SCLS_BODY_ENTER_THE_CLASS_CODE_FROM_YOUR_TEACHER"),
                digitCount: ClassCodeLength,
                onCodeCompletenessChanged: (isComplete) =>
                {
                    joinButton.IsEnabled = isComplete;
                    joinButton.Opacity = isComplete ? 1.0 : 0.4;
                },
                primaryButton: joinButton,
                secondaryButton: closeButton
            );

            _errorTextBlock = _digitContent.ErrorTextBlock;
            _joinButton = joinButton;

            closeButton.Click += (s, args) =>
            {
                CloseDialog();
            };

            joinButton.Click += (s, args) =>
            {
                // Reads the code before the button content is replaced. If the digit content is
                // already gone, an empty string goes on, and the duplicate check treats it as not
                // a duplicate.
                var passCode = _digitContent?.GetCode() ?? string.Empty;
                // Show progress ring in join button
                var originalJoinText = _resourceLoader.GetString(JoinButtonTextKey);
                joinButton.Content = new Viewbox
                {
                    Width = 24,
                    Height = 24,
                    Child = new ProgressCircleIndeterminate
                    {
                        Size = ProgressCircleSize.Tiny
                    }
                };
                joinButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                joinButton.VerticalContentAlignment = VerticalAlignment.Center;
                // Disabling the button here also stops Enter from starting a second join while
                // this one runs, because OnDialogKeyDown only invokes an enabled button.
                joinButton.IsEnabled = false;
                joinButton.Opacity = 0.3;
                // Fire-and-forget, so the click handler returns at once. ExecuteJoinAsync catches
                // its own exceptions and restores the button itself.
                _ = ExecuteJoinAsync(joinButton, passCode, originalJoinText);
            };

            // This await ends when the dialog closes, whether by Cancel, a successful join or a
            // close-all request. The code after it then clears the fields.
            await DialogHelper.ShowDialogWithCustomHandlers(
                page,
                "",
                _digitContent.Content,
                new[] { "", "" },
                dialogHandler: null,
                buttonTypes: null,
                action1Handler: null,
                action2Handler: null,
                dialogCreatedCallback: (dialog) =>
                {
                    // The dialog reference is only available through this callback. KeyDown is
                    // hooked on the dialog so that Enter pressed in any digit box reaches
                    // OnDialogKeyDown.
                    _dialog = dialog;
                    _dialog.KeyDown += OnDialogKeyDown;
                    // Set focus to first digit box after dialog is shown
                    if (_digitContent?.DigitBoxes?.Count > 0)
                    {
                        _digitContent.DigitBoxes[0].Focus(FocusState.Programmatic);
                    }
                }
            );

            // Reset dialog reference when dialog is closed
            _dialog = null;
            // With these cleared, a join still running after the dialog closed can no longer write
            // error text or highlight boxes.
            _digitContent = null;
            _joinButton = null;
            _errorTextBlock = null;
        }

        /// <summary>
        /// Enter is marked handled even when Join is disabled. When Join is enabled, it is
        /// triggered through the UI Automation Invoke pattern, which raises the same Click handler
        /// as a pointer press and so shows the spinner.
        /// </summary>
        private void OnDialogKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Handle Enter key press
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                e.Handled = true;
                if (_joinButton != null && _joinButton.IsEnabled)
                {
                    var automationPeer = FrameworkElementAutomationPeer.CreatePeerForElement(_joinButton);
                    if (automationPeer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invokeProvider)
                    {
                        invokeProvider.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Can be called more than once: Hide runs only when a dialog reference exists, and the
        /// other fields are cleared either way. Hiding also ends the await in
        /// ShowJoinClassDialogAsync, whose cleanup then runs again on fields that are already null.
        /// </summary>
        private void CloseDialog()
        {
            if (_dialog != null)
            {
                _dialog.Hide();
                _dialog = null;
            }
            _digitContent = null;
            _joinButton = null;
            _errorTextBlock = null;
        }

        /// <summary>
        /// Every path ends in one of two ways. On a handled failure it restores the button (label,
        /// opacity 1.0, enabled) and shows an error in the dialog. On success it closes the dialog.
        /// </summary>
        private async Task ExecuteJoinAsync(Button joinButton, string passCode, string joinButtonText)
        {
            try
            {
                // Check if participation code already exists locally
                if (IsParticipationCodeDuplicate(passCode))
                {
                    // A code already held by a local room stops here, before any request is made.
                    // The spinner is replaced by the saved label and the button is re-enabled so
                    // the user can edit the code and retry.
                    joinButton.Opacity = 1.0;
                    joinButton.Content = joinButtonText;
                    joinButton.IsEnabled = true;
                    ShowErrorInDialog(_resourceLoader.GetString("DREAM_SCLS_BODY_YOUVE_ALREADY_JOINED_THIS_CLASS"));
                    return;
                }

                // Create join class event
                var joinClassEvent = new JoinClassEvent
                {
                    EventTypeValue = passCode // Participation Code
                };

                // Execute join class use case
                var response = await ServiceProvider.EventUseCaseFactory
                    .GetUseCase(EventUseCaseType.JoinClass)
                    .Execute(joinClassEvent, true, true);

                // The message is chosen from the error code first and then the HTTP status; see
                // GetLocalizedErrorMessage.
                if (!response.IsSuccess)
                {
                    Logger.E($"[JoinClassDialogHandler] API error response: {response.ErrorMessage} ErrorCode: {response.ErrorCode}");
                    joinButton.Opacity = 1.0;
                    joinButton.Content = joinButtonText;
                    joinButton.IsEnabled = true;
                    var errorMessage = GetLocalizedErrorMessage(response.StatusCode, response.ErrorCode);
                    ShowErrorInDialog(errorMessage);

                    // Note: Do not throw here; UI already updated for error state
                    return;
                }

                // After successful JoinClass, get the class ID from repository and send REGISTER event
                var classroomId = ServiceProvider.Repository.GetDeviceControlClassData().classId;

                // The class id comes from the repository's device-control class data, not from the
                // response, and it is logged only through Logger.MaskId.
                Logger.I($"[JoinClassDialogHandler] ExecuteJoinAsync: response.IsSuccess={response.IsSuccess}, classroomId={Logger.MaskId(classroomId)}");

                {
                    // The dialog is closed before the room reload and the event sends. Any error
                    // raised after this point has no dialog left to appear in.
                    CloseDialog();
                    // Refresh room list
                    await _roomViewModel.LoadRooms();

                    // With no class id or no matching room, the join still counts as done and no
                    // events are sent.
                    if (!string.IsNullOrEmpty(classroomId))
                    {
                        // Get the room details for the REGISTER event
                        var room = ServiceProvider.Repository.GetRoomById(classroomId);
                        if (room != null)
                        {
                            var currentUser = ServiceProvider.Repository.GetCurrentUser();
                            // Both events go only to the room's creator, through this single
                            // receiver list that the two events share.
                            var receiverIds = new List<string> { room.CreatedBy.ToString() };

                            // Send REGISTER event to create a Joined block in the room
                            var registerEvent = new StudentActionEvent
                            {
                                Type = RegisterEventType,
                                SenderId = currentUser?.Id ?? string.Empty,
                                ClassId = classroomId,
                                ReceiverIds = receiverIds,
                                ParticipationCode = room.ParticipationCode ?? string.Empty
                            };

                            // Each send has its own try, so a failed REGISTER does not stop the
                            // FULL_NAME event, and neither failure reaches the outer catch. When
                            // the send service is null, both sends are skipped without a log
                            // entry.
                            try
                            {
                                if (ServiceProvider.SendDeviceControlEventService != null)
                                {
                                    await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(registerEvent);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.E($"[JoinClassDialogHandler] Failed to send REGISTER event: {ex}");
                            }

                            // Send student action event with full name
                            var studentActionEvent = new StudentActionEvent
                            {
                                ClassId = classroomId,
                                SenderId = currentUser?.Id ?? string.Empty,
                                EventTypeKey = FullNameEventTypeKey,
                                EventTypeValue = currentUser?.GetName(),
                                ParticipationCode = room.ParticipationCode,
                                ReceiverIds = receiverIds
                            };

                            try
                            {
                                if (ServiceProvider.SendDeviceControlEventService != null)
                                {
                                    await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(studentActionEvent);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.E($"[JoinClassDialogHandler] Failed to send FULL_NAME event: {ex}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch can also run after CloseDialog, for example if LoadRooms throws. The
                // fields are null by then, so ShowErrorInDialog displays nothing.
                Logger.E($"[JoinClassDialogHandler] Join class failed: {ex}");
                joinButton.Opacity = 1.0;
                joinButton.Content = joinButtonText;
                joinButton.IsEnabled = true;
                // Show error message
                var errorMessage = _resourceLoader.GetString("JoinClass_Error_Failed");
                ShowErrorInDialog(errorMessage);
            }
        }

        /// <summary>
        /// Shows the message under the boxes, colours the boxes with the ErrorColor and
        /// ErrorBackgroundColor app resources, and moves focus. Each part is skipped once its field
        /// has been cleared by closing.
        /// </summary>
        private void ShowErrorInDialog(string error)
        {
            // Show text error message below digit input and highlight digit boxes
            if (_errorTextBlock != null)
            {
                _errorTextBlock.Text = error;
                _errorTextBlock.Visibility = Visibility.Visible;
            }

            // Highlight digit boxes
            if (_digitContent != null)
            {
                var errorBrush = (SolidColorBrush)Application.Current.Resources["ErrorColor"];
                var errorBackgroundBrush = (SolidColorBrush)Application.Current.Resources["ErrorBackgroundColor"];
                _digitContent.SetErrorState(true, errorBrush, errorBackgroundBrush);

                // Set focus to the most recently input digit
                if (_digitContent.DigitBoxes?.Count > 0)
                {
                    // Find the last digit box that has input, or the first one if none have input
                    int focusIndex = -1;
                    // Scans from the last box backwards. For example, with boxes 0 to 4 filled in
                    // an eight-box code, the loop stops at i = 4 and focus goes there.
                    for (int i = _digitContent.DigitBoxes.Count - 1; i >= 0; i--)
                    {
                        if (!string.IsNullOrEmpty(_digitContent.DigitBoxes[i].Text))
                        {
                            focusIndex = i;
                            break;
                        }
                    }
                    // If no digits have been entered, focus on the last digit box (index 7)
                    // Otherwise, focus on the last entered digit
                    int finalFocusIndex = focusIndex >= 0 ? focusIndex : _digitContent.DigitBoxes.Count - 1;
                    _digitContent.DigitBoxes[finalFocusIndex].Focus(FocusState.Programmatic);
                }
            }
        }

        /// <summary>
        /// Check if participation code already exists in any room
        /// </summary>
        /// <param name="code">Participation code to check</param>
        /// <returns>True if code is duplicate, false otherwise</returns>
        private bool IsParticipationCodeDuplicate(string code)
        {
            // An empty code is never a duplicate, so the join request goes ahead.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }

            // Get all rooms from all sources to check for duplicate participation code
            var allRooms = ServiceProvider.Repository.GetAllRooms();
            // A null room list is treated as no rooms.
            if (allRooms == null)
            {
                return false;
            }

            // Check if any room has the same participation code
            foreach (var room in allRooms)
            {
                // Rooms without a code are skipped. The comparison ignores case, so "ab12cd34"
                // matches a stored "AB12CD34".
                if (!string.IsNullOrEmpty(room.ParticipationCode) &&
                    room.ParticipationCode.Equals(code, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Convert HttpStatusCode to localized error message
        /// </summary>
        private string GetLocalizedErrorMessage(System.Net.HttpStatusCode statusCode, string? errorCode = null)
        {
            // Check if this is the special CC_1410 error (class full)
            if (!string.IsNullOrEmpty(errorCode) && errorCode == "CC_1410")
            {
                // CC_1410 takes priority over the HTTP status, whatever that status is.
                return _resourceLoader.GetString("DREAM_SCLS_BODY_THIS_CLASS_IS_FULL_CONTACT_YOUR_TEACHER_FOR_HELP");
            }

            // Only four statuses have their own entries. Every other status, such as 401 or 403,
            // falls back to the not-found text, and 500 shares the generic failure text used by
            // ExecuteJoinAsync's catch block.
            return statusCode switch
            {
                System.Net.HttpStatusCode.NotFound => _resourceLoader.GetString("JoinClass_Error_NotFound"),
                System.Net.HttpStatusCode.Conflict => _resourceLoader.GetString("JoinClass_Error_Conflict"),
                System.Net.HttpStatusCode.BadRequest => _resourceLoader.GetString("JoinClass_Error_BadRequest"),
                System.Net.HttpStatusCode.InternalServerError => _resourceLoader.GetString("JoinClass_Error_Failed"),
                _ => _resourceLoader.GetString("JoinClass_Error_NotFound")
            };
        }
    }
}
