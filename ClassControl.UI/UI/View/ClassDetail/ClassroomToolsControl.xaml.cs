/*
 * Runs a classroom tools strip with three student actions: raise hand, ask to share the screen,
 * and ask to leave. It reads request states from ServiceProvider.Repository and exposes enable and
 * opacity properties for them. Repository callbacks for device control data and navigation state
 * are registered in the constructor and again on each ClassroomId change. Device control updates
 * are queued onto the UI thread, where they refresh button state and show or close the end-sharing
 * window. Each confirmed action updates repository state and sends a StudentActionEvent, addressed
 * to the class creator, through SendDeviceControlEventService. Public Trigger methods let other
 * views start the same flows, and Dispose removes the stored callbacks and hides any open dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ClassControl.Common;
using ClassControl.Common.Toast;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Provider;
using ClassControl.UI.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.ApplicationModel.Resources;
using Samsung.OneUI.WinUI.Controls;
using Samsung.OneUI.WinUI.Controls.DialogsAndFlyouts.SnackBar;
using Windows.Foundation;
namespace ClassControl.UI.View.ClassDetail
{
    public sealed partial class ClassroomToolsControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Local copy of the hand-raised flag. A click flips it at once, and UpdateAskButtonState
        /// overwrites it with the repository's IsHandRaised whenever the class ids match.
        /// </summary>
        private bool _isRaiseHandActive = false;
        /// <summary>
        /// Non-null only while the ask-to-leave dialog is being shown. ShowAskToLeaveDialog returns
        /// early while it is set and clears it in its finally block, so a second request during
        /// display opens nothing.
        /// </summary>
        private OneUIDialog? _askToLeaveDialog;
        /// <summary>
        /// Guard for the ask-to-share dialog, kept the same way as _askToLeaveDialog by
        /// ShowAskToShareDialog.
        /// </summary>
        private OneUIDialog? _askToShareDialog;
        /// <summary>
        /// Id returned by Repository.AddCallback for the navigation callback, later passed to
        /// RemoveCallback in Dispose.
        /// </summary>
        private string? _navigationCallbackId;
        /// <summary>
        /// Id returned by Repository.AddCallback for the device control callback, later passed to
        /// RemoveCallback in Dispose.
        /// </summary>
        private string? _deviceControlCallbackId;
        /// <summary>
        /// Set on the first Dispose call so that later calls return immediately.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Built in the constructor from a fixed prefix plus this instance's hash code, and written
        /// to the info log.
        /// </summary>
        private string key;

        /// <summary>
        /// Read-only view of _isRaiseHandActive; every change to that field is announced with
        /// OnPropertyChanged(nameof(IsRaiseHandActive)).
        /// </summary>
        public bool IsRaiseHandActive => _isRaiseHandActive;
        /// <summary>
        /// Created in the constructor and also assigned to DataContext.
        /// </summary>
        public ClassControl.UI.ViewModel.ClassroomToolsViewModel ViewModel { get; private set; }

        /// <summary>
        /// Declared for subscribers to attach to.
        /// </summary>
        public event EventHandler? AskToLeaveClick;

        /// <summary>
        /// Registered so ClassroomId can be set or bound from markup. The default is null, and
        /// every change runs OnClassroomIdChanged.
        /// </summary>
        public static readonly DependencyProperty ClassroomIdProperty =
            DependencyProperty.Register(nameof(ClassroomId), typeof(string), typeof(ClassroomToolsControl),
                new PropertyMetadata(null, OnClassroomIdChanged));

        public string? ClassroomId
        {
            get => (string?)GetValue(ClassroomIdProperty);
            set => SetValue(ClassroomIdProperty, value);
        }

        /// <summary>
        /// Copies the new id into the view model and recomputes button state. The recompute matters
        /// because UpdateAskButtonState restyles the buttons only when ClassroomId equals the
        /// repository's class id. It then calls InitializeRepositoryCallback again.
        /// </summary>
        private static void OnClassroomIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ClassroomToolsControl)d;

            // Skips the copy when no view model exists; the state refresh and callback
            // registration below still run.
            if (control.ViewModel != null)
            {
                control.ViewModel.ClassroomId = e.NewValue as string;
            }
            control.UpdateAskButtonState();
            control.InitializeRepositoryCallback();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName would fill in the calling member's name, but every caller in this class
        /// passes an explicit nameof.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private ScreenShareRequestState _screenShareState;

        /// <summary>
        /// The setter raises change notifications for the two derived share properties, not for
        /// ScreenShareState itself. Assigning an equal value raises nothing.
        /// </summary>
        public ScreenShareRequestState ScreenShareState
        {
            get => _screenShareState;
            set
            {
                if (_screenShareState != value)
                {
                    _screenShareState = value;
                    OnPropertyChanged(nameof(ScreenShareOpacity));
                    OnPropertyChanged(nameof(ScreenShareEnable));
                }
            }
        }

        private AskToLeaveRequestState _askToLeaveState;

        /// <summary>
        /// Same pattern as ScreenShareState: a real change notifies AskToLeaveOpacity and
        /// AskToLeaveEnable.
        /// </summary>
        public AskToLeaveRequestState AskToLeaveState
        {
            get => _askToLeaveState;
            set
            {
                if (_askToLeaveState != value)
                {
                    _askToLeaveState = value;
                    OnPropertyChanged(nameof(AskToLeaveOpacity));
                    OnPropertyChanged(nameof(AskToLeaveEnable));
                }
            }
        }

        /// <summary>
        /// Queried live on each read. It is true only when the repository reports a non-empty
        /// sharer id equal to the current user's id. A null current user gives a null id, so the
        /// result is false.
        /// </summary>
        private bool IsCurrentUserScreenSharer
        {
            get
            {
                var screenSharer = ServiceProvider.Repository.GetScreenSharer();
                var currentUserId = ServiceProvider.Repository.GetCurrentUser()?.Id;
                return !string.IsNullOrEmpty(screenSharer) && screenSharer == currentUserId;
            }
        }
        /// <summary>
        /// Returns 0.4 when the view model is on standby, when a share request is Made or Approve,
        /// or when this user is already the sharer; otherwise it returns 1. For example, state Made
        /// without standby gives 0.4. A null ViewModel counts as not on standby.
        /// </summary>
        public double ScreenShareOpacity
        {
            get
            {
                if (ViewModel?.IsStandby ?? false) return 0.4;
                if (ScreenShareState == ScreenShareRequestState.Made ||
                    ScreenShareState == ScreenShareRequestState.Approve ||
                    IsCurrentUserScreenSharer) return 0.4;
                return 1;
            }
        }

        /// <summary>
        /// Checks the same three conditions as ScreenShareOpacity, returning false wherever that
        /// property returns 0.4.
        /// </summary>
        public Boolean ScreenShareEnable
        {
            get
            {
                if (ViewModel?.IsStandby ?? false) return false;
                if (ScreenShareState == ScreenShareRequestState.Made ||
                    ScreenShareState == ScreenShareRequestState.Approve ||
                    IsCurrentUserScreenSharer) return false;
                return true;
            }
        }

        /// <summary>
        /// Dims to 0.4 on standby or while a leave request is Made; every other request state gives
        /// full opacity.
        /// </summary>
        public double AskToLeaveOpacity
        {
            get
            {
                if (ViewModel?.IsStandby ?? false) return 0.4;
                if (AskToLeaveState == AskToLeaveRequestState.Made) return 0.4;
                return 1;
            }
        }

        /// <summary>
        /// Returns false in exactly the cases where AskToLeaveOpacity returns 0.4.
        /// </summary>
        public Boolean AskToLeaveEnable
        {
            get
            {
                if (ViewModel?.IsStandby ?? false) return false;
                if (AskToLeaveState == AskToLeaveRequestState.Made) return false;
                return true;
            }
        }

        /// <summary>
        /// Supplies localized strings by key for dialog text, toast text and the raise-hand label.
        /// </summary>
        private ResourceLoader _resourceLoader = new ResourceLoader();
        public ClassroomToolsControl()
        {
            // Must run first, because UpdateAskButtonState below touches ScreenShareButton and the
            // raise-hand elements that InitializeComponent creates.
            InitializeComponent();

            ViewModel = new ClassControl.UI.ViewModel.ClassroomToolsViewModel();
            DataContext = ViewModel;

            // Callbacks are registered before the first state pull, so repository changes after
            // this point reach the control.
            InitializeRepositoryCallback();
            UpdateAskButtonState();
            ActualThemeChanged += OnActualThemeChanged;
            // Only IsStandby changes are acted on; see ViewModel_PropertyChanged.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Combining the fixed prefix with GetHashCode makes the logged text differ per
            // instance in most cases.
            key = "ClassroomToolsControl_DeviceControl" + this.GetHashCode().ToString();
            Logger.I(key);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other view-model property names are ignored.
            if (e.PropertyName == nameof(ClassroomToolsViewModel.IsStandby))
            {
                OnIsStandbyChanged(ViewModel.IsStandby);
            }
        }

        /// <summary>
        /// Re-reads the brush resources by key and assigns them again when the element's theme
        /// changes. The share button is highlighted only for an Approve state here.
        /// </summary>
        private void OnActualThemeChanged(FrameworkElement sender, object args)
        {
            try
            {
                var askState = ServiceProvider.Repository.GetAskForShareState();
                ScreenShareButton.Background = (askState == ScreenShareRequestState.Approve)
                ? Application.Current.Resources["ClassDetailRaiseHandBg"] as Brush
                : Application.Current.Resources["ClassDetailToolsBtnBg"] as Brush;

                RaiseHandButton.Background = _isRaiseHandActive
                    ? Application.Current.Resources["ClassDetailRaiseHandBg"] as Brush
                    : Application.Current.Resources["ClassDetailToolsBtnBg"] as Brush;

                // Also reapplies RaiseHandButton.Background and swaps the hand icon, which depends
                // on Application.RequestedTheme.
                UpdateRaiseHandUI(_isRaiseHandActive);
            }
            catch (Exception ex)
            {
                Logger.E($"Failed to update button backgrounds on theme change: {ex.Message}");
            }
        }

        /// <summary>
        /// Registers two callbacks under fixed names and stores the ids they return for Dispose.
        /// Any exception is logged, and ids from the failed call are not stored.
        /// </summary>
        private void InitializeRepositoryCallback()
        {
            try
            {
                _deviceControlCallbackId = ServiceProvider.Repository.AddCallback(
                    "ClassroomToolsControl_DeviceControl",
                    Domain.Enums.RepositoryCallbackType.DeviceControlClassData,
                    e => OnDeviceControlClassDataChanged(e));

                _navigationCallbackId = ServiceProvider.Repository.AddCallback(
                    "ClassroomToolsControl_Navigation",
                    Domain.Enums.RepositoryCallbackType.NavigationState,
                    OnNavigationStateChanged);
            }
            catch (Exception ex)
            {
                Logger.E($"Failed to initialize repository callback: {ex.Message}");
            }
        }

        /// <summary>
        /// Reacts only to a NavigationState payload other than ClassDetail; other payload types are
        /// ignored. The dismissal is queued on the control's DispatcherQueue so the dialogs are
        /// touched on the UI thread.
        /// </summary>
        private void OnNavigationStateChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            if (e.NewValue is Domain.Enums.NavigationState b)
            {
                if (b != Domain.Enums.NavigationState.ClassDetail)
                {
                    DispatcherQueue.TryEnqueue(() => DismissAllDialogs());
                }
            }
        }

        /// <summary>
        /// Hides and clears each open dialog. The finally blocks in the Show methods also set these
        /// fields to null once ShowAsync returns.
        /// </summary>
        private void DismissAllDialogs()
        {
            try
            {
                if (_askToShareDialog != null)
                {
                    _askToShareDialog.Hide();
                    _askToShareDialog = null;
                }
                if (_askToLeaveDialog != null)
                {
                    _askToLeaveDialog.Hide();
                    _askToLeaveDialog = null;
                }

                Logger.I($"[DismissAllDialogs] All dialogs dismissed due to navigation away from ClassDetail");
            }
            catch (Exception ex)
            {
                Logger.E($"[DismissAllDialogs] Failed to dismiss dialogs: {ex.Message}");
            }
        }

        /// <summary>
        /// The payload is ignored. Both refreshes read the repository fresh inside the queued
        /// action, on the UI thread.
        /// </summary>
        private void OnDeviceControlClassDataChanged(Domain.Models.DataChangedEventArgs<object> e)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                UpdateAskButtonState();
                HandleScreenLockOverlayToggle();
            });
        }

        /// <summary>
        /// Works as a decision table. If screen lock is On, or the ask state is anything but
        /// Approve, the window is closed. If the screen is unlocked and the state is Approve, a
        /// teacher-initiated share returns without touching the window. Otherwise the window is
        /// shown; for example, lock Off plus Approve plus not teacher-initiated calls
        /// ShowEndSharingWindow.
        /// </summary>
        private void HandleScreenLockOverlayToggle()
        {
            try
            {
                Logger.I($"[HandleScreenLockOverlayToggle] Starting overlay toggle logic");
                var deviceControlData = ServiceProvider.Repository.GetDeviceControlClassData();
                var askState = ServiceProvider.Repository.GetAskForShareState();
                Logger.I($"[HandleScreenLockOverlayToggle] IsScreenLockEnable: {deviceControlData.IsScreenLockEnable}, AskForShareState: {askState}");


                if (deviceControlData.IsScreenLockEnable == ControlState.On || askState != ScreenShareRequestState.Approve)
                {
                    Logger.I($"[HandleScreenLockOverlayToggle] Screen is locked - closing EndSharingWindow");
                    ClassControl.UI.View.Home.Components.EndSharingWindow.CloseEndSharingWindow();
                }
                else
                {
                    Logger.I($"[HandleScreenLockOverlayToggle] Screen is unlocked - checking if overlay should be shown");


                    if (askState == ScreenShareRequestState.Approve)
                    {
                        // Returning here leaves the end-sharing window in whatever state it
                        // already has.
                        bool isTeacherInitiated = ServiceProvider.Repository.GetIsTeacherInitiatedShare();
                        if (isTeacherInitiated)
                        {
                            Logger.I($"[HandleScreenLockOverlayToggle] Teacher-initiated share - skipping EndSharingWindow");
                            return;
                        }

                        Logger.I($"[HandleScreenLockOverlayToggle] Conditions met - showing EndSharingWindow");
                        ClassControl.UI.View.Home.Components.EndSharingWindow.ShowEndSharingWindow();
                    }
                    else
                    {
                        Logger.I($"[HandleScreenLockOverlayToggle] Conditions not met - closing EndSharingWindow if needed");
                        ClassControl.UI.View.Home.Components.EndSharingWindow.CloseEndSharingWindow();
                    }
                }

                Logger.I($"[HandleScreenLockOverlayToggle] Finished overlay toggle logic");
            }
            catch (Exception ex)
            {
                Logger.E($"[HandleScreenLockOverlayToggle] Failed to handle screen lock overlay toggle: {ex.Message}");
            }
        }


        /// <summary>
        /// Copies both request states into their properties, whose setters notify only on change.
        /// It then raises the share notifications unconditionally, because
        /// IsCurrentUserScreenSharer can change while ScreenShareState stays the same.
        /// </summary>
        private void UpdateAskButtonState()
        {
            try
            {
                var askState = ServiceProvider.Repository.GetAskForShareState();

                ScreenShareState = askState;

                AskToLeaveState = ServiceProvider.Repository.GetAskToLeaveState();
                // Notify enable/opacity changes
                OnPropertyChanged(nameof(ScreenShareEnable));
                OnPropertyChanged(nameof(ScreenShareOpacity));

                var deviceClassControlData = ServiceProvider.Repository.GetDeviceControlClassData();
                // Background and hand state apply only when this control's ClassroomId is
                // non-empty and equals the repository's classId, so another class's data does not
                // restyle this control.
                if (!string.IsNullOrEmpty(ClassroomId) && ClassroomId == deviceClassControlData.classId)
                {

                    // The highlight brush is used when the request is approved or when this user
                    // is the current sharer.
                    ScreenShareButton.Background = (askState == ScreenShareRequestState.Approve || IsCurrentUserScreenSharer)
                    ? Application.Current.Resources["ClassDetailRaiseHandBg"] as Brush
                    : Application.Current.Resources["ClassDetailToolsBtnBg"] as Brush;

                    var isRaised = deviceClassControlData.IsHandRaised;
                    // The UI is refreshed and notified only when the repository value differs from
                    // the local flag.
                    if (_isRaiseHandActive != isRaised)
                    {
                        _isRaiseHandActive = isRaised;
                        UpdateRaiseHandUI(_isRaiseHandActive);
                        OnPropertyChanged(nameof(IsRaiseHandActive));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.E($"Failed to update Ask button state: {ex.Message}");
            }
        }

        /// <summary>
        /// Raises all four derived properties because each one checks IsStandby first. The
        /// raise-hand controls have no bound state here, so their enabled state and opacity are set
        /// directly. Leaving standby re-syncs from the repository; entering standby does not.
        /// </summary>
        private void OnIsStandbyChanged(Boolean isStandby)
        {
            OnPropertyChanged(nameof(ScreenShareOpacity));
            OnPropertyChanged(nameof(ScreenShareEnable));
            OnPropertyChanged(nameof(AskToLeaveOpacity));
            OnPropertyChanged(nameof(AskToLeaveEnable));
            RaiseHandButton.IsEnabled = !isStandby;
            RaiseHandButton.Opacity = isStandby ? 0.4 : 1.0;
            RaiseHandText.Opacity = isStandby ? 0.4 : 1.0;
            if (!isStandby)
            {
                UpdateAskButtonState();
            }
        }

        private void RaiseHandButton_Click(object sender, RoutedEventArgs e)
        {
            TriggerRaiseHand();
        }

        /// <summary>
        /// Any state other than Approve opens the request dialog anchored to ScreenShareButton.
        /// Approve shows a short toast instead.
        /// </summary>
        private void ScreenShare_Click(object sender, RoutedEventArgs e)
        {
            Logger.I($"[ScreenShare_Click] Screen Share Button Clicked. Screen Share State:  {ScreenShareState}. Is Button Enabled: {ScreenShareButton.IsEnabled}");
            if (ScreenShareState != ScreenShareRequestState.Approve)
            {
                ShowAskToShareDialog();
                return;
            }

            ToastHelper.ShowToast(_resourceLoader.GetString("SCREEN_SHARE_ALREADY_REQUESTED"), SnackBarDuration.Short);
        }



        /// <summary>
        /// Flips the local flag and the UI before any checks or network calls. Sender and args are
        /// not read, which lets TriggerRaiseHand pass nulls.
        /// </summary>
        private async Task RaiseHand_ClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                _isRaiseHandActive = !_isRaiseHandActive;
                UpdateRaiseHandUI(_isRaiseHandActive);
                OnPropertyChanged(nameof(IsRaiseHandActive));

                var currentUser = ServiceProvider.Repository.GetCurrentUser();
                var classInfo = ViewModel.CurrentClass;

                if (currentUser == null || classInfo == null)
                {
                    Logger.I("Unable to send hand raise event: Missing user or class information");
                    return;
                }

                var isRaised = _isRaiseHandActive;

                // HAND_RAISE is sent with the value as the text "true" or "false", addressed only
                // to the class creator's id.
                var deviceStudentEvent = new StudentActionEvent()
                {
                    EventTypeKey = DeviceControlEventType.HAND_RAISE.ToString(),
                    EventTypeValue = isRaised ? "true" : "false",
                    SenderId = currentUser.Id ?? string.Empty,
                    ClassId = classInfo.Id.ToString(),
                    ParticipationCode = classInfo.ParticipationCode ?? string.Empty,
                    ReceiverIds = new List<string>
                {
        classInfo.CreatedBy.ToString() ?? string.Empty}
                };

                // The repository is updated before the send is awaited, so a later
                // UpdateAskButtonState sees the same flag and leaves _isRaiseHandActive as it is.
                // Failures in the send are logged by the catch below.
                var deviceControlData = ServiceProvider.Repository.GetDeviceControlClassData();
                deviceControlData.IsHandRaised = isRaised;
                ServiceProvider.Repository.SetDeviceControlClassData(deviceControlData);
                await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(deviceStudentEvent);
            }
            catch (Exception ex)
            {
                Logger.E($"Error sending hand raise/lower event: {ex.Message}");
            }
        }

        /// <summary>
        /// Picks the icon by state: raised always uses the white icon, and lowered uses white in
        /// the dark application theme or the dark icon otherwise. The size comes from the
        /// RaiseHandImageInactiveSize resource in both states, and the label switches between the
        /// lower-hand and raise-hand strings.
        /// </summary>
        private void UpdateRaiseHandUI(bool isRaised)
        {
            RaiseHandButton.Background = isRaised
                    ? Application.Current.Resources["ClassDetailRaiseHandBg"] as Brush
                    : Application.Current.Resources["ClassDetailToolsBtnBg"] as Brush;

            var iconSizePass = (double)Application.Current.Resources["RaiseHandImageInactiveSize"];


            var isDarkTheme = Application.Current.RequestedTheme == ApplicationTheme.Dark;
            var svgPass = isRaised ? "raise_hand_white.svg" : isDarkTheme ? "raise_hand_white.svg" : "raise_hand.svg";
            var iconPass = new SvgImageSource
            {
                UriSource = new Uri(BaseUri, @"/assets/Icons/ClassDetailsIcons/" + svgPass)
            };

            RaiseHandImage.Source = iconPass;
            RaiseHandImage.Width = iconSizePass;
            RaiseHandImage.Height = iconSizePass;
            RaiseHandText.Text = isRaised ? _resourceLoader.GetString("DREAM_SCLS_OPT_LOWER_HAND_ABB2") : _resourceLoader.GetString("DREAM_SCLS_OPT_RAISE_HAND_ABB");
        }

        private void AskToLeave_Click(object sender, RoutedEventArgs e)
        {
            ShowAskToLeaveDialog();
        }

        /// <summary>
        /// Runs as async void, so it catches every exception itself. handlerOverride lets another
        /// element anchor the dialog; AskToLeaveButton is the default.
        /// </summary>
        private async void ShowAskToLeaveDialog(FrameworkElement? handlerOverride = null)
        {
            try
            {
                // Another request while this dialog is shown returns here without opening a second
                // dialog.
                if (_askToLeaveDialog != null)
                {
                    return;
                }

                var targetButton = handlerOverride ?? AskToLeaveButton;
                if (targetButton == null)
                {
                    Logger.I("AskToLeaveButton not found");
                    return;
                }

                var dialogContent = new TextBlock
                {
                    Text = _resourceLoader.GetString("DREAM_SCLS_HEADER_ASK_TO_LEAVE_THIS_CLASS_SESSION_Q"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = (Thickness)Application.Current.Resources["DialogContentMargin"]
                };

                _askToLeaveDialog = new OneUIDialog()
                {
                    XamlRoot = this.XamlRoot,
                    Title = _resourceLoader.GetString("DREAM_SCLS_OPT_ASK_TO_LEAVE_ABB"),
                    Content = dialogContent,
                    Action1ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_CANCEL_31"),
                    Action2ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_ASK_14"),
                    IsLightDismissEnabled = false,
                    DialogHandler = targetButton,
                    Action1ButtonType = Samsung.OneUI.WinUI.Controls.FlatButtonType.Normal,
                    Action2ButtonType = Samsung.OneUI.WinUI.Controls.FlatButtonType.Normal,
                };

                // Passing handlerOverride makes the dialog open Above; otherwise it opens Below.
                var finalPosition = CalculateDialogPosition(targetButton, dialogContent, handlerOverride);
                _askToLeaveDialog.Position = finalPosition;

                // Only Action2, the Ask button, counts as confirmation. Cancel or any other result
                // skips sending.
                bool result = await _askToLeaveDialog.ShowAsync() == OneUIContentDialogResult.Action2;

                if (result == true)
                {
                    try
                    {
                        var currentUser = ServiceProvider.Repository.GetCurrentUser();
                        var classInfo = ViewModel.CurrentClass;

                        if (currentUser == null || classInfo == null)
                        {
                            Logger.I("Unable to send ask to leave event: Missing user or class information");
                            return;
                        }

                        // Prepare event
                        var receivers = new List<string>();
                        receivers.Add(classInfo.CreatedBy.ToString() ?? "");
                        var deviceStudentEvent = new StudentActionEvent()
                        {
                            EventTypeKey = DeviceControlEventType.DISCONNECT.ToString(),
                            EventTypeValue = AskToLeaveRequestState.Made.ToString(),
                            SenderId = currentUser.Id ?? string.Empty,
                            ClassId = classInfo.Id.ToString(),
                            ParticipationCode = classInfo.ParticipationCode ?? string.Empty,
                            ReceiverIds = receivers
                        };
                        // The state is recorded as Made before the send is awaited. If the send
                        // throws, the error is logged and the state stays Made.
                        ServiceProvider.Repository.SetAskToLeaveState(AskToLeaveRequestState.Made);
                        await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(deviceStudentEvent);
                    }
                    catch (Exception e)
                    {
                        Logger.E($"Error sending ask to leave event: {e.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.I($"ShowAskToLeaveDialog failed: {ex.Message}");
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so the guard at
                // the top allows the next request.
                _askToLeaveDialog = null;
            }
        }

        /// <summary>
        /// Follows the same flow as ShowAskToLeaveDialog, but for a screen share request anchored
        /// to ScreenShareButton by default.
        /// </summary>
        private async void ShowAskToShareDialog(FrameworkElement? handlerOverride = null)
        {
            try
            {
                if (_askToShareDialog != null)
                {
                    return;
                }

                var targetButton = handlerOverride ?? ScreenShareButton;
                if (targetButton == null)
                {
                    Logger.I("ScreenShareButton not found");
                    return;
                }

                var dialogContent = new TextBlock
                {
                    Text = _resourceLoader.GetString("DREAM_SCLS_BODY_YOUR_TEACHER_WILL_NEED_TO_APPROVE_YOUR_REQUEST"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = (Thickness)Application.Current.Resources["DialogContentMargin"]
                };

                _askToShareDialog = new OneUIDialog()
                {
                    XamlRoot = this.XamlRoot,
                    Title = _resourceLoader.GetString("DREAM_SCLS_HEADER_ASK_TO_SHARE_YOUR_SCREEN_Q"),
                    Content = dialogContent,
                    Action1ButtonText = _resourceLoader.GetString("DIALOG_CANCEL_BUTTON"),
                    Action2ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_ASK_14"),
                    IsLightDismissEnabled = false,
                    DialogHandler = targetButton,
                    Action1ButtonType = Samsung.OneUI.WinUI.Controls.FlatButtonType.Normal,
                    Action2ButtonType = Samsung.OneUI.WinUI.Controls.FlatButtonType.Normal
                };

                var finalPosition = CalculateDialogPosition(targetButton, dialogContent, handlerOverride);
                _askToShareDialog.Position = finalPosition;

                if (await _askToShareDialog.ShowAsync() == OneUIContentDialogResult.Action2)
                {
                    // Made is stored as soon as Ask is chosen, before the user and class check, so
                    // it is set even when no event is sent.
                    ServiceProvider.Repository.SetAskForShareState(ScreenShareRequestState.Made);
                    try
                    {
                        var currentUser = ServiceProvider.Repository.GetCurrentUser();
                        var classInfo = ViewModel.CurrentClass;

                        if (currentUser == null || classInfo == null)
                        {
                            Logger.I("Unable to send ask to leave event: Missing user or class information");
                            return;
                        }

                        // SCREEN_SHARE is sent with the value Made, addressed only to the class
                        // creator's id.
                        var deviceStudentEvent = new StudentActionEvent()
                        {
                            EventTypeKey = DeviceControlEventType.SCREEN_SHARE.ToString(),
                            EventTypeValue = ScreenShareRequestState.Made.ToString(),
                            SenderId = currentUser.Id ?? string.Empty,
                            ClassId = classInfo.Id.ToString(),
                            ParticipationCode = classInfo.ParticipationCode ?? string.Empty,
                            ReceiverIds = new List<string>()
                        {
                            classInfo.CreatedBy.ToString() ?? string.Empty
                        }
                        };

                        await ServiceProvider.SendDeviceControlEventService.SendDeviceControlEventAsync(deviceStudentEvent);
                    }
                    catch (Exception e)
                    {
                        Logger.E($"screen share start event: {e.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.I($"ShowAskToShareDialog failed: {ex.Message}");
            }
            finally
            {
                // Clearing in finally lets the next ScreenShare_Click or TriggerScreenShare open a
                // dialog again.
                _askToShareDialog = null;
            }
        }

        /// <summary>
        /// Chooses the dialog placement relative to its anchor. Any exception falls back to Below.
        /// </summary>
        private DialogPosition CalculateDialogPosition(UIElement targetElement, UIElement dialogContent, FrameworkElement? parentOverride = null)
        {
            try
            {
                UIElement boundaryElement;
                double boundaryHeight;

                if (parentOverride != null)
                {
                    FrameworkElement fe = parentOverride;
                    // Climbs from parentOverride until the next parent is a Page or not a
                    // FrameworkElement; the step after the loop then moves onto that parent when
                    // it is a FrameworkElement.
                    while (fe.Parent is FrameworkElement parentFe && !(parentFe is Page))
                    {
                        fe = parentFe;
                    }

                    if (fe.Parent is FrameworkElement finalBoundaryParent)
                    {
                        fe = finalBoundaryParent;
                    }

                    boundaryElement = fe;
                    boundaryHeight = fe.ActualHeight;
                }
                else
                {
                    boundaryElement = this;
                    boundaryHeight = this.ActualHeight;
                }

                var targetTransform = targetElement.TransformToVisual(boundaryElement);
                var targetPosition = targetTransform.TransformPoint(new Point(0, 0));

                dialogContent.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var estimatedDialogHeight = dialogContent.DesiredSize.Height;
                var targetHeight = (targetElement as FrameworkElement)?.ActualHeight ?? 0;

                var boundaryLimit = boundaryHeight;
                var topLimit = targetPosition.Y;

                // With an override anchor the dialog opens Above; without one it opens Below.
                if (parentOverride != null) return Samsung.OneUI.WinUI.Controls.DialogPosition.Above;

                return Samsung.OneUI.WinUI.Controls.DialogPosition.Below;
            }
            catch
            {
                return Samsung.OneUI.WinUI.Controls.DialogPosition.Below;
            }
        }

        /// <summary>
        /// Public counterpart of ScreenShare_Click that forwards handlerOverride, so the dialog
        /// anchors to the caller's element and opens Above.
        /// </summary>
        public void TriggerScreenShare(FrameworkElement? handlerOverride = null)
        {
            Logger.I($"[ScreenShare_Click] Screen Share Button Clicked. Screen Share State:  {ScreenShareState}. Is Button Enabled: {ScreenShareButton.IsEnabled}");
            if (ScreenShareState != ScreenShareRequestState.Approve)
            {
                ShowAskToShareDialog(handlerOverride);
                return;
            }

            ToastHelper.ShowToast(_resourceLoader.GetString("SCREEN_SHARE_ALREADY_REQUESTED"), SnackBarDuration.Short);
        }

        /// <summary>
        /// Starts the raise-hand toggle. Nulls are passed for sender and args, which the method
        /// does not read, and errors are caught and logged inside it.
        /// </summary>
        public void TriggerRaiseHand()
        {
            RaiseHand_ClickAsync(null!, null!);
        }

        /// <summary>
        /// Public entry to the ask-to-leave flow. A non-null handlerOverride anchors the dialog to
        /// that element and places it Above.
        /// </summary>
        public void TriggerAskToLeave(FrameworkElement? handlerOverride = null)
        {
            ShowAskToLeaveDialog(handlerOverride);
        }

        /// <summary>
        /// Disposes the view model, unhooks the theme handler, and removes each stored callback id
        /// before clearing it. It then hides any open dialog, and repeat calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            ViewModel?.Dispose();

            ActualThemeChanged -= OnActualThemeChanged;
            if (!string.IsNullOrEmpty(_deviceControlCallbackId))
            {
                ServiceProvider.Repository.RemoveCallback(_deviceControlCallbackId!);
                _deviceControlCallbackId = null;
            }
            if (!string.IsNullOrEmpty(_navigationCallbackId))
            {
                ServiceProvider.Repository.RemoveCallback(_navigationCallbackId!);
                _navigationCallbackId = null;
            }

            DismissAllDialogs();
        }
    }
}
