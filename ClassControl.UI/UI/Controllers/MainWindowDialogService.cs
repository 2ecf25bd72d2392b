/*
 * Manages the confirmation dialog for ending a screen share, and offers a static close-all event
 * that other dialog handlers subscribe to. Initialize hooks the mini window's end-sharing request
 * and registers a repository callback on device-control class data. A request restores the main
 * window and shows the dialog. Confirming sends two device-control events, resets the
 * share-request state and raises EndSharingConfirmed. _endSharingDialog is the shared state: it is
 * set while the dialog is open and cleared when it finishes or is dismissed, including when the
 * repository callback sees the class id become empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Provider;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.ApplicationModel.Resources;
using Samsung.OneUI.WinUI.Controls;

namespace ClassControl.UI.Controllers
{
    public class MainWindowDialogService
    {
        /// <summary>
        /// Created on first access to Instance. The constructor is public, so separately
        /// constructed objects do not share this one's dialog state.
        /// </summary>
        private static MainWindowDialogService _instance;
        private OneUIDialog _endSharingDialog;
        private readonly ResourceLoader _resourceLoader;
        private string _deviceControlCallbackId;

        public static MainWindowDialogService Instance => _instance ??= new MainWindowDialogService();

        /// <summary>
        /// Static, so callers need no instance; subscribers are invoked with a null sender and each
        /// one closes its own dialog.
        /// </summary>
        public static void RequestCloseAllDialogs()
        {
            Common.Logger.I("[MainWindowDialogService] RequestCloseAllDialogs invoked");
            CloseAllDialogsRequested?.Invoke(null, EventArgs.Empty);
        }

        public event EventHandler EndSharingConfirmed;
        public static event EventHandler CloseAllDialogsRequested;

        public MainWindowDialogService()
        {
            _resourceLoader = new ResourceLoader();
        }

        /// <summary>
        /// Must run before end-sharing requests can open the dialog. Calling it again adds a second
        /// EndSharingRequested subscription, so one request would then show the dialog twice.
        /// </summary>
        public void Initialize()
        {
            UI.View.Home.Components.EndSharingWindow.EndSharingRequested += OnEndSharingRequested;
            _deviceControlCallbackId = ServiceProvider.Repository.AddCallback(
                callbackId: "MainWindowDialogService_DeviceControl",
                type: Domain.Enums.RepositoryCallbackType.DeviceControlClass,
                callback: OnDeviceControlClassDataChanged);
        }

        private void OnDeviceControlClassDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            // DeviceControlClass data changes on a background thread (REST event handling),
            // but the dialog dismissal below must run on the UI thread.
            ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
            {
                // Only an empty class id dismisses the dialog; any other change to the class data
                // leaves it open.
                var isMyClassIdEmpty = string.IsNullOrEmpty(Provider.ServiceProvider.Repository
                    .GetDeviceControlClassData().classId);

                if (isMyClassIdEmpty)
                {
                    DismissEndSharingDialog();
                }
            });
        }

        public async Task ShowEndSharingDialogAsync()
        {
            try
            {
                // Don't show if already showing or dialog is already visible
                if (_endSharingDialog != null && _endSharingDialog.XamlRoot != null)
                {
                    // Both the reference and its XamlRoot must be set to block a new dialog. A
                    // reference without a XamlRoot does not prevent showing again.
                    return;
                }

                var mainWindow = App.MainWindowRef;
                var xamlRoot = mainWindow?.Content?.XamlRoot;

                if (xamlRoot == null)
                {
                    Common.Logger.E("Cannot show end sharing dialog: No XamlRoot available");
                    return;
                }

                // Close the mini window first
                UI.View.Home.Components.EndSharingWindow.CloseEndSharingWindow();

                // Create dialog content
                var message = new TextBlock
                {
                    Text = _resourceLoader.GetString("SCREEN_SHARE_DIALOGUE"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = (Thickness)Application.Current.Resources["DialogContentMargin"]
                };

                // Action1 is Cancel and Action2 is End. Light dismiss is off, so clicking outside
                // the dialog does not close it.
                _endSharingDialog = new OneUIDialog
                {
                    XamlRoot = xamlRoot,
                    Title = "",
                    Content = message,
                    Action1ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_CANCEL_31"),
                    Action2ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_END_14"),
                    IsLightDismissEnabled = false,
                    Action1ButtonType = FlatButtonType.Applied,
                    Action2ButtonType = FlatButtonType.Warning
                };

                var result = await _endSharingDialog.ShowAsync();

                if (result == OneUIContentDialogResult.Secondary)
                {
                    // User confirmed they want to end sharing
                    _ = SendEndSharingEvent();
                    // The events are sent fire-and-forget. The share state is reset and
                    // EndSharingConfirmed raised without waiting for them, and SendEndSharingEvent
                    // logs its own failures.
                    Provider.ServiceProvider.Repository.SetAskForShareState(ScreenShareRequestState.None);

                    // Notify that sharing was confirmed to end
                    EndSharingConfirmed?.Invoke(this, EventArgs.Empty);
                }
                else if (Provider.ServiceProvider.Repository.GetAskForShareState() == ScreenShareRequestState.SendingResponse)
                {
                    // On any other result, the mini window closed earlier is reopened only while
                    // the request state is still SendingResponse.
                    UI.View.Home.Components.EndSharingWindow.ShowEndSharingWindow();
                }
            }
            catch (Exception ex)
            {
                Common.Logger.E($"ShowEndSharingDialogAsync failed: {ex.Message}");
            }
            finally
            {
                // Reset dialog reference
                _endSharingDialog = null;
                // The finally block runs on every path, including the early returns, so the mini
                // window's processing state is reset even when no dialog was shown.
                UI.View.Home.Components.EndSharingWindow.ResetProcessingState();
            }
        }

        public void DismissEndSharingDialog()
        {
            try
            {
                if (_endSharingDialog != null)
                {
                    // Clearing the field right after Hide means a new dialog can be shown without
                    // waiting for the old ShowAsync to finish.
                    _endSharingDialog.Hide();
                    _endSharingDialog = null;
                }
            }
            catch (Exception ex)
            {
                Common.Logger.E($"DismissEndSharingDialog failed: {ex.Message}");
            }
        }

        private async Task SendEndSharingEvent()
        {
            try
            {
                var currentUser = Provider.ServiceProvider.Repository.GetCurrentUser();
                var classId = Provider.ServiceProvider.Repository.GetDeviceControlClassData().classId;
                var currentClass = Provider.ServiceProvider.Repository.GetRoomById(classId);
                if (currentUser == null || currentClass == null)
                {
                    Common.Logger.I("Unable to send screen share stop event: Missing user or class information");
                    return;
                }

                // The policy update goes to every student in the room plus the creator. For
                // example, two students give three receiver ids, and a room with no student list
                // gives the creator alone.
                var receiverIds = currentClass.Students?
                                      .Select(s => s.StudentId.ToString())
                                      .ToList() ?? [];
                receiverIds.Add(currentClass.CreatedBy.ToString());
                // Each policy update gets a fresh OperationId, and its EventTypeValue is empty.
                var policyAction = new Domain.Models.DeviceControl.StudentActionEvent()
                {
                    Type = "CLASS_POLICY_UPDATE",
                    EventTypeKey = DeviceControlEventType.SCREEN_SHARE.ToString(),
                    SenderId = currentUser.Id ?? string.Empty,
                    ClassId = currentClass.Id.ToString(),
                    OperationId = Guid.NewGuid().ToString(),
                    ParticipationCode = currentClass.ParticipationCode ?? string.Empty,
                    ReceiverIds = receiverIds,
                    EventTypeValue = ""
                };
                await Provider.ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(policyAction);

                var studentActionEvent = new Domain.Models.DeviceControl.StudentActionEvent()
                {
                    EventTypeKey = DeviceControlEventType.SCREEN_SHARE.ToString(),
                    EventTypeValue = ScreenShareRequestState.None.ToString(),
                    SenderId = currentUser.Id ?? string.Empty,
                    ClassId = currentClass.Id.ToString(),
                    ParticipationCode = currentClass.ParticipationCode ?? string.Empty,
                    ReceiverIds = [currentClass.CreatedBy.ToString() ?? string.Empty]
                };
                // This send waits for the first one. If the policy update throws, the catch logs
                // it and this state event to the creator is never sent.
                await Provider.ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(studentActionEvent);
            }
            catch (Exception ex)
            {
                Common.Logger.E($"Error sending screen share stop event: {ex.Message}");
            }
        }

        /// <summary>
        /// async void because it is an event handler. ShowEndSharingDialogAsync catches its own
        /// exceptions, so none escape from here.
        /// </summary>
        private async void OnEndSharingRequested(object sender, EventArgs e)
        {
            // Restore the main window first so the dialog anchors to a visible window
            ClassControl.CommonUtils.Helpers.WindowHelper.RestoreMainWindow();
            await ShowEndSharingDialogAsync();
        }
    }
}
