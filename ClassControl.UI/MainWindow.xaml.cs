/*
 * Hosts the app's main window: the constructor wires services, window events and a navigation view
 * model, then either starts auto-login or sends the user to login, depending on whether the stored
 * token has expired. Navigation state changes from the view model are mapped to page types and
 * loaded into MainContentFrame on the UI thread, and the title bar background is then recomputed
 * from the repository's current state. Closing is cancelled while the lock screen is shown or
 * while the repository holds class data with a classId. After close, the window syncs room order,
 * detaches handlers and disposes services. A repository callback shows a screen-share dialog on
 * the current page, with a volatile flag allowing one pending dialog at a time.
 */
using ClassControl.Provider;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Http;
using ClassControl.UI.Controllers;
using ClassControl.UI.ViewModel;
using ClassControl.CommonUtils.Helpers;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Windows.ApplicationModel.Resources;
using WinRT.Interop;
using ClassControl.UI.View.About;
using ClassControl.UI.View.Login;
using ClassControl.UI.View.Lock;
using ClassControl.UI.View.Onboarding;
using ClassControl.UI.View.Student;
using ClassControl.UI.View.Settings;
using ClassControl.UI.View.WebViewer;
using ClassControl.UI.View.Update;
using Colors = Microsoft.UI.Colors;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Threading.Tasks;
using Page = Microsoft.UI.Xaml.Controls.Page;
using Color = Windows.UI.Color;
using Application = Microsoft.UI.Xaml.Application;
using UISettings = Windows.UI.ViewManagement.UISettings;
using ClassControl.UI.View.Home.Components;
using WinUIEx;

namespace ClassControl;

public sealed partial class MainWindow : WindowEx
{
    /// <summary>
    /// Raises NavigationStateChanged, which drives every page change; subscribed in the
    /// constructor, then unsubscribed and disposed in OnWindowClosed.
    /// </summary>
    private readonly NavigationViewModel _navigationViewModel;
    private readonly IRepository _repository;
    private readonly ResourceLoader _resourceLoader;
    private UISettings? _uiSettings;
    /// <summary>
    /// Recomputed by NavigateToPage on every navigation and read by OnWindowClosing, so leaving the
    /// lock state re-allows closing.
    /// </summary>
    private bool _isLocked;
    private bool _isTitleBarGradient;

    /// <summary>
    /// Holds null! until the constructor's first statement runs; each new MainWindow replaces it.
    /// </summary>
    public static MainWindow Current  { get; private set; } = null!; 

    public AppWindow? AppMainWindow
    {
        get { return _appWindow; }
    }

    /// <summary>
    /// Taken from this window's native handle; when it is null, no Closing handler is attached and
    /// closing is not blocked.
    /// </summary>
    private AppWindow? _appWindow;

    private ScreenShareDialogHandler? _screenShareDialogHandler;
    /// <summary>
    /// Id returned by AddCallback; it is the only handle OnWindowClosed can use to unregister the
    /// screen-share callback.
    /// </summary>
    private string? _screenShareDialogCallbackId;
    /// <summary>
    /// Volatile because it is read and set in the repository callback and cleared inside the work
    /// queued on the UI thread.
    /// </summary>
    private volatile bool _isScreenShareDialogPending;

    public MainWindow()
    {
        // Assigned before anything else so any later step of construction that reads
        // MainWindow.Current gets this instance.
        Current = this;
        InitializeComponent();
        _resourceLoader = new ResourceLoader();

        // Initialize dimension manager for responsive UI
        ClassControl.Common.Managers.DimensionManager.Instance.Initialize(this);

        // Initialize WNS notification service
        InitializeWnsNotificationService();

        // Set window size and position before window is shown
        WindowHelper.SetWindowSizeBasedOnResolution(this);

        // Extend content into the title bar
        ExtendsContentIntoTitleBar = true;

        // Set window title and icon
        string titleText = _resourceLoader.GetString("DREAM_SCLS_HEADER_SAMSUNG_KNOX_CLASSROOM");
        Title = titleText;
        // With ExtendsContentIntoTitleBar set, the same localized text is shown both as the window
        // title and in the custom title bar text below.
        SetIcon("Assets/Icons/AppTitleBarIcon/WindowIcon1.png");
        AppTitleBarText.Text = titleText;

        // Shared through App so OnColorValuesChanged can pass the same element to TitleBarHelper.
        App.AppTitlebar = AppTitleBar;
        
        // Initialize MainWindowDialogService
        MainWindowDialogService.Instance.Initialize();
        
        // Initialize UISettings and subscribe to color changes
        _uiSettings = new UISettings();
        // The handler queues its work on this window's DispatcherQueue before touching caption
        // buttons and brushes.
        _uiSettings.ColorValuesChanged += OnColorValuesChanged;

        // Subscribed before the token check below, so the initial NavigateTo or
        // ClearHistoryAndNavigateTo reaches NavigateToPage.
        _navigationViewModel = new NavigationViewModel("VM_NAV_MAIN");
        _navigationViewModel.NavigationStateChanged += OnNavigationStateChanged;
        this.Closed += OnWindowClosed;

        // Prevent closing while locked or during an active class
        _appWindow = GetAppWindowForCurrentWindow();
        if (_appWindow != null)
        {
            // Gives OnWindowClosing the chance to cancel the close before it happens.
            _appWindow.Closing += OnWindowClosing;
        }

        this.Activated += MainWindow_Activated;

        // Must be set before the token check and the callback registration below, which both use
        // it.
        _repository = ServiceProvider.Repository;
        
        // Start network monitoring for VPN detection
        try
        {
            // Both calls share one try, so if StartMonitoring throws, the network listener is not
            // registered either; the error is only logged.
            ServiceProvider.NetworkControlService.StartMonitoring();
            // Register network listener for automatic connection state management
            ServiceProvider.NetworkConnectivityUseCase.RegisterNetworkListener();
        }
        catch (Exception ex)
        {
            Common.Logger.E($"Failed to start network monitoring or register network listener: {ex.Message}");
            // App continues normally - network monitoring is not critical for app functionality
        }

        // A valid token starts auto-login without waiting; otherwise the login page is requested
        // directly.
        if (!_repository.IsTokenExpired())
        {
            _ = HandleAutoLoginAsync();
        }
        else
        {
            _repository.NavigateTo(NavigationState.STATE_NAV_LOGIN);
        }

        // The handler is created before the callback is registered, so the callback never sees it
        // null until OnWindowClosed clears it.
        _screenShareDialogHandler = new ScreenShareDialogHandler();
        _screenShareDialogCallbackId = _repository.AddCallback(
            "MainWindowScreenShareDialog",
            RepositoryCallbackType.CALLBACK_TYPE_SHOW_SCREEN_SHARE_DIALOG,
            OnScreenShareDialogRequested);
    }

    /// <summary>
    /// Connects the WebSocket only when an auth token exists; a failed connection is logged and the
    /// flow still goes on to clear history and navigate to student home, then starts device control
    /// events and fires device registration and admin activity updates without awaiting them.
    /// </summary>
    private async Task HandleAutoLoginAsync()
    {
        try
        {
            if (!string.IsNullOrEmpty(_repository.GetAuthToken()))
            {
                await ServiceProvider.WebSocketService.ConnectAsync(false);
            }
        }
        catch (Exception ex)
        {
            Common.Logger.E($"WebSocket connection error during auto-login: {ex.Message}");
        }

        ServiceProvider.Repository.ClearHistoryAndNavigateTo(NavigationState.STATE_NAV_STUDENT_HOME);

        ServiceProvider.DeviceControlEventService.InitializeAsync();
        _ = ServiceProvider.HttpUseCaseFactory.GetHttpUseCase(HttpUseCaseType.RegisterDevice).Execute(); // push: as after a sign-in

        ServiceProvider.HttpUseCaseFactory.GetHttpUseCase(HttpUseCaseType.UpdateAdminActivityAsync).Execute();
    }

    /// <summary>
    /// Any exception is logged and swallowed so construction of the window continues.
    /// </summary>
    private void InitializeWnsNotificationService()
    {
        try
        {
            ServiceProvider.WnsNotificationHandlerService.Initialize();
        }
        catch (Exception ex)
        {
            Common.Logger.E(ex, "Failed to initialize WNS notification service in MainWindow");
            // App continues normally - WNS is not critical for app functionality
        }
    }

    private void MainWindow_Activated(object sender, WindowActivatedEventArgs args)
    {
    }

    /// <summary>
    /// Forwards the new state and back-navigation flag unchanged to NavigateToPage.
    /// </summary>
    private void OnNavigationStateChanged(object? sender, NavigationStateChangedEventArgs e)
    {
        NavigateToPage(e.NewState, e.IsBackNavigation);
    }

    private void NavigateToPage(NavigationState state, bool isBackNavigation = false)
    {
        Type pageType;
        
        try
        {
            // Computed before page resolution, so even if the mapping or navigation fails, the
            // close guard reflects the requested state.
            _isLocked = state == NavigationState.STATE_NAV_LOCK;
            Common.Logger.I("[MainWindow] Navigate to  " + state);
            // Any state not listed, including new enum values, falls through to OnboardingPage.
            pageType = state switch
            {
                NavigationState.STATE_NAV_LOGIN => typeof(LoginWithSA),
                NavigationState.STATE_NAV_LOCK => typeof(LockScreenPage),
                NavigationState.STATE_NAV_STUDENT_HOME => typeof(StudentHome),
                NavigationState.STATE_NAV_CLASS_INFO => typeof(ClassDetail),

                NavigationState.STATE_NAV_ABOUT_US => typeof(AboutPage),
                NavigationState.STATE_NAV_TERMS_AND_CONDITIONS => typeof(TermsAndConditionsPage),
                NavigationState.STATE_NAV_SETTINGS => typeof(SettingsPage),
                NavigationState.STATE_NAV_ONBOARDING => typeof(OnboardingPage),
                NavigationState.STATE_NAV_WEBVIEWER => typeof(WebViewPage),
                NavigationState.STATE_NAV_LICENSE => typeof(LicensePage),
                NavigationState.STATE_NAV_UPDATE_PROGRESS => typeof(UpdateProgressPage),
                NavigationState.STATE_NAV_OPEN_SOURCE => typeof(OpenSourceLicense),
                _ => typeof(OnboardingPage),
            };

            // Get navigation data if any
            object navigationData = _repository.GetCurrentStateData();

            // Navigate with transition
            ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
            {
                // Back navigation slides in from the left and forward navigation from the right;
                // for example, a back navigation to StudentHome uses FromLeft.
                NavigationTransitionInfo transitionInfo = new SlideNavigationTransitionInfo
                {
                    Effect = isBackNavigation ? SlideNavigationTransitionEffect.FromLeft : SlideNavigationTransitionEffect.FromRight
                };

                // navigationData is whatever the repository holds for the current state and
                // reaches the page as its navigation parameter.
                MainContentFrame.Navigate(
                    pageType,
                    navigationData,
                    transitionInfo);
                // ResetTitleBarBackground queues another UI task, so the background is applied
                // after this block finishes, from the repository's current state.
                ResetTitleBarBackground();
            });
        }
        catch (Exception ex)
        {
            // Fallback to onboarding page
            try
            {
                // Fallback used when anything above throws; a failure here is swallowed so
                // navigation errors never escape the event handler.
                MainContentFrame.Navigate(typeof(OnboardingPage), null, new SlideNavigationTransitionInfo
                {
                    Effect = SlideNavigationTransitionEffect.FromLeft
                });
            }
            catch
            {
                // Ignore if even the fallback fails
            }
        }
    }

    /// <summary>
    /// Reapplies caption button colours and the title bar brush on the UI thread whenever the
    /// system colour scheme changes.
    /// </summary>
    private void OnColorValuesChanged(UISettings sender, object args)
    {
        // Update app theme when Windows color scheme changes
        DispatcherQueue.TryEnqueue(() =>
        {
            TitleBarHelper.ApplySystemThemeToCaptionButtons(this, App.AppTitlebar);
            ApplyTitleBarBackground();
        });
    }

    /// <summary>
    /// Awaits the room-order sync first; every cleanup step below runs only after that sync
    /// completes or its exception is logged.
    /// </summary>
    private async void OnWindowClosed(object sender, WindowEventArgs args)
    {
        try
        {
            await RoomViewModel.SyncRoomOrderToServerAsync();
        }
        catch (Exception ex)
        {
            Common.Logger.E("[MainWindow] Failed to sync room order on close: " + ex.Message);
        }

        // Unsubscribe from events to prevent memory leaks
        if (_navigationViewModel != null)
        {
            _navigationViewModel.NavigationStateChanged -= OnNavigationStateChanged;
        }

        // Unsubscribe from UISettings events
        if (_uiSettings != null)
        {
            _uiSettings.ColorValuesChanged -= OnColorValuesChanged;
        }

        // Dispose WNS notification service
        try
        {
            ServiceProvider.WnsNotificationHandlerService?.Dispose();
        }
        catch (Exception ex)
        {
            Common.Logger.E(ex, "[MainWindow] Error disposing WNS notification handler service");
            // Continue with cleanup even if disposal fails
        }

        _navigationViewModel?.Dispose();

        // The id is cleared after removal, so the callback is unregistered only once.
        if (!string.IsNullOrEmpty(_screenShareDialogCallbackId))
        {
            _repository.RemoveCallback(_screenShareDialogCallbackId);
            _screenShareDialogCallbackId = null;
        }
        _screenShareDialogHandler?.Dispose();
        _screenShareDialogHandler = null;
    }

    /// <summary>
    /// Sets Cancel and returns early in two cases: the lock page is showing, or the repository's
    /// class data has a non-null classId. Otherwise the close proceeds.
    /// </summary>
    private void OnWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_isLocked)
        {
            args.Cancel = true;
            return;
        }

        var classData = _repository.GetDeviceControlClassData();
        if (classData?.classId != null)
        {
            args.Cancel = true;
            return;
        }
    }

    /// <summary>
    /// Converts this window to its native handle, then to a WindowId, and looks up the matching
    /// AppWindow.
    /// </summary>
    private AppWindow? GetAppWindowForCurrentWindow()
    {
        var hWnd = WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
        return AppWindow.GetFromWindowId(windowId);
    }

    /// <summary>
    /// Shows and activates the window, puts it back in the taskbar and task switchers, restores it
    /// if minimized, then starts a data refresh without waiting for it.
    /// </summary>
    public async void RestoreFromTray()
    {
        this.Show();
        this.Activate();
        // Restore taskbar visibility
        if (_appWindow != null)
        {
            _appWindow.IsShownInSwitchers = true;
        }
        // Restore window state (in case it was minimized)
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        // Restore from tray launch: treat as fresh launch — refresh data
        _ = RefreshDataOnTrayLaunchAsync();

    }

    /// <summary>
    /// Skips the refresh when no use case is registered; failures are logged and not rethrown,
    /// since the caller discards the task.
    /// </summary>
    private async Task RefreshDataOnTrayLaunchAsync()
    {
        try
        {
            var refreshUseCase = ServiceProvider.RefreshDataUseCase;
            if (refreshUseCase != null)
            {
                await refreshUseCase.RefreshDataAsync(RefreshSource.RefreshSourceClassLaunch);
            }
        }
        catch (Exception ex)
        {
            Common.Logger.E($"[MainWindow] Error refreshing data on tray launch: {ex.Message}");
            // App continues normally - refresh failure is not critical
        }
    }


    /// <summary>
    /// The 32-pixel row height matches a visible title bar; 0 removes the empty band when the bar
    /// is collapsed.
    /// </summary>
    public void SetTitleBarVisibility(bool isVisible)
    {
        // Ensure we're on the UI thread
        DispatcherQueue.TryEnqueue(() =>
        {
            AppTitleBar.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            // Set TitleBarRow height to 0 when collapsed to reduce empty space at top
            TitleBarRow.Height = isVisible ? new GridLength(32) : new GridLength(0);
        });
    }

    /// <summary>
    /// Applies the appropriate AppTitleBar background based on current navigation state.
    /// Must be called on the UI thread.
    /// </summary>
    private void ApplyTitleBarBackground()
    {
        if (AppTitleBar == null) return;

        // Student home uses the shared gradient brush, onboarding a copy of
        // StudentHomeBackgroundColor, and every other state a copy of ClassDetailBackground. A
        // missing or mistyped resource leaves the current background unchanged.
        var viewState = _repository.GetCurrentState();
        if (viewState == NavigationState.STATE_NAV_STUDENT_HOME)
        {
            var gradient = Application.Current.Resources["StudentHomeHeaderGradient"] as LinearGradientBrush;
            if (gradient != null)
            {
                AppTitleBar.Background = gradient;
                return;
            }
        }
        else if (viewState == NavigationState.STATE_NAV_ONBOARDING)
        {
            if (Application.Current.Resources["StudentHomeBackgroundColor"] is SolidColorBrush backgroundBrush)
            {
                // A new brush with the resource's colour is assigned instead of the shared
                // resource brush itself.
                AppTitleBar.Background = new SolidColorBrush(backgroundBrush.Color);
            }
        }
        else
        {
            var resource = Application.Current.Resources["ClassDetailBackground"];
            if (resource is SolidColorBrush defaultBgBrush)
            {
                AppTitleBar.Background = new SolidColorBrush(defaultBgBrush.Color);
            }
        }
    }

    /// <summary>
    /// Records whether the gradient should show (true when the header is still in view), then
    /// reapplies the background on the UI thread.
    /// </summary>
    public void UpdateTitleBarBackground(bool isHeaderScrolledAway)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            _isTitleBarGradient = !isHeaderScrolledAway;
            ApplyTitleBarBackground();
        });
    }
    /// <summary>
    /// Clears the gradient flag and reapplies the background; NavigateToPage calls this after each
    /// page load.
    /// </summary>
    public void ResetTitleBarBackground() 
    {
        DispatcherQueue.TryEnqueue(() =>
        { 
            _isTitleBarGradient = false;
            ApplyTitleBarBackground();
        });
    }

    /// <summary>
    /// Drops the request if a dialog is already pending or no class is active (null or empty
    /// classId); otherwise marks it pending and shows the dialog on the current page from the UI
    /// thread.
    /// </summary>
    private void OnScreenShareDialogRequested(Domain.Models.DataChangedEventArgs<object> e)
    {
        Common.Logger.I("[MainWindow] Screen share dialog callback triggered");
        if (_isScreenShareDialogPending)
        {
            Common.Logger.W("[MainWindow] Screen share dialog already pending, ignoring duplicate callback");
            return;
        }
        var classData = _repository.GetDeviceControlClassData();
        if (string.IsNullOrEmpty(classData?.classId))
        {
            Common.Logger.W("[MainWindow] Class no longer active, skipping screen share dialog callback");
            return;
        }
        // Set before queuing, so a duplicate callback arriving before the UI work starts is
        // dropped. For example, two quick callbacks produce one dialog.
        _isScreenShareDialogPending = true;

        if (!DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // The dialog needs the page currently hosted in MainContentFrame; without one it
                // is only logged.
                var currentPage = MainContentFrame?.Content as Page;
                if (currentPage != null && _screenShareDialogHandler != null)
                {
                    await _screenShareDialogHandler.ShowDialogAsync(currentPage);
                }
                else
                {
                    Common.Logger.W("[MainWindow] Cannot show screen share dialog - no current page or handler");
                }
            }
            catch (Exception ex)
            {
                Common.Logger.E(ex, $"[MainWindow] Error showing screen share dialog: {ex.Message}");
            }
            finally
            {
                // Cleared only after ShowDialogAsync completes or throws, so a new request is
                // accepted once the dialog has closed.
                _isScreenShareDialogPending = false;
            }
        }))
        {
            Common.Logger.W("[MainWindow] Failed to enqueue screen share dialog to UI thread");
            // The queued work never runs when TryEnqueue fails, so the flag is cleared here to let
            // the next callback try again.
            _isScreenShareDialogPending = false;
        }
    }
}
