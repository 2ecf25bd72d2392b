using ClassControl.Business.VideoCapture;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.LiveKit;
using ClassControl.Domain.Models.Classroom;
using ClassControl.UI.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Dispatching;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using WinRT;
using DispatcherTimer = Microsoft.UI.Xaml.DispatcherTimer;
using WriteableBitmap = Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap;

namespace ClassControl.UI.View.ClassDetail;

/// <summary>
/// Video view control that encapsulates Direct2D video rendering and provides overlay management.
/// Reusable component for displaying teacher's screen sharing video.
/// </summary>
public sealed partial class VideoViewControl : UserControl
{
    /// <summary>
    /// Active instance for subscribing to video frames. Only the active instance receives frames.
    /// </summary>
    private static VideoViewControl? _activeInstance = null;
    private static readonly object _activeLock = new();
    private static VideoViewControl? _pendingInstance = null;

    private Win2DVideoRenderer? _win2DRenderer;
    private string? _currentScreenSharerId;
    private bool _isSubscribedToFrames;
    private DispatcherTimer? _autoHideTimer;
    private bool _isPointerOver;
    private bool _controlsVisible;
    private const int AutoHideDelaySeconds = 5;
    private const int ResizeDebounceDelayMs = 300;
    private Microsoft.UI.Windowing.AppWindow? _appWindow;
    private bool _isWindowMinimized;
    private int _lastQualityLevel = -1;

    public static readonly DependencyProperty IsVideoConnectedProperty =
        DependencyProperty.Register(
            nameof(IsVideoConnected),
            typeof(bool),
            typeof(VideoViewControl),
            new PropertyMetadata(false, OnIsVideoConnectedChanged));

    /// <summary>
    /// Gets or sets a value indicating whether video is connected.
    /// </summary>
    public bool IsVideoConnected
    {
        get => (bool)GetValue(IsVideoConnectedProperty);
        set => SetValue(IsVideoConnectedProperty, value);
    }

    /// <summary>
    /// Handles changes to the IsVideoConnected property.
    /// Controls visibility of video area elements (canvas, placeholder, overlay).
    /// Only processes events for the classroom that displays the video.
    /// </summary>
    private static void OnIsVideoConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // Check if this is the classroom that displays the video
            var currentClassroom = ClassControl.Provider.ServiceProvider.Repository.GetDeviceControlClassData().classId;
            var currentState = ClassControl.Provider.ServiceProvider.Repository.GetCurrentStateData();
            string? displayClassId = null;

            if (currentState is Classroom classroom)
            {
                displayClassId = classroom.Id.ToString();
            }

            if (string.IsNullOrEmpty(currentClassroom) ||
                string.IsNullOrEmpty(displayClassId) ||
                currentClassroom != displayClassId)
            {
                return;
            }

            var control = (VideoViewControl)d;
            var isConnected = (bool)e.NewValue;

            // Toggle visibility of video display elements
            control.VideoCanvas.Visibility = isConnected ? Visibility.Visible : Visibility.Collapsed;
            control.VideoContainerLegacy.Visibility = Visibility.Collapsed; // Legacy hidden
            control.VideoPlaceholder.Visibility = isConnected ? Visibility.Collapsed : Visibility.Visible;

            if (isConnected)
            {
                // Show overlay controls and start auto-hide timer
                control.ShowControlsOverlay();
                control.ResetAutoHideTimer();

                // Update teacher name when video connects
                var screenSharerId = ClassControl.Provider.ServiceProvider.Repository.GetScreenSharer();
                control._currentScreenSharerId = screenSharerId;
                _ = control.UpdateTeacherNameAsync(screenSharerId);

                // Reset and apply video quality based on actual size (async)
                control._lastQualityLevel = -1;
                control.UpdateVideoQualityBasedOnSize();
            }
            else
            {
                control._autoHideTimer?.Stop();
                control.HideControlsOverlay();
            }
        }
        catch (Exception exc)
        {
            Logger.E(exc, "[OnIsVideoConnectedChanged] Failed to changed visiblity.");
        }
    }

    public static readonly DependencyProperty TeacherNameProperty =
        DependencyProperty.Register(
            nameof(TeacherName),
            typeof(string),
            typeof(VideoViewControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Gets or sets the name of the current screen sharer (teacher).
    /// </summary>
    public string TeacherName
    {
        get => (string)GetValue(TeacherNameProperty);
        set => SetValue(TeacherNameProperty, value);
    }

    public static readonly DependencyProperty ScreenSharerNameVisibilityProperty =
        DependencyProperty.Register(
            nameof(ScreenSharerNameVisibility),
            typeof(Visibility),
            typeof(VideoViewControl),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Gets or sets the visibility of the screen sharer name display.
    /// </summary>
    public Visibility ScreenSharerNameVisibility
    {
        get => (Visibility)GetValue(ScreenSharerNameVisibilityProperty);
        set => SetValue(ScreenSharerNameVisibilityProperty, value);
    }

    public static readonly DependencyProperty LiveKitServiceProperty =
        DependencyProperty.Register(
            nameof(LiveKitService),
            typeof(ILiveKitService),
            typeof(VideoViewControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the LiveKit service instance for video quality control.
    /// </summary>
    public ILiveKitService? LiveKitService
    {
        get => (ILiveKitService)GetValue(LiveKitServiceProperty);
        set => SetValue(LiveKitServiceProperty, value);
    }

    public static readonly DependencyProperty IsStandbyProperty =
        DependencyProperty.Register(
            nameof(IsStandby),
            typeof(bool),
            typeof(VideoViewControl),
            new PropertyMetadata(false, OnIsStandbyChanged));

    /// <summary>
    /// Gets or sets a value indicating whether the control is in standby mode.
    /// </summary>
    public bool IsStandby
    {
        get => (bool)GetValue(IsStandbyProperty);
        set => SetValue(IsStandbyProperty, value);
    }

    /// <summary>
    /// Handles changes to the IsStandby property.
    /// </summary>
    private static void OnIsStandbyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (VideoViewControl)d;
        var standby = (bool)e.NewValue;
        if (standby)
        {
            control.StandbyOverlay.Visibility = Visibility.Visible;
            control.VideoPlaceholder.Visibility = Visibility.Collapsed;
        }
        else
        {
            control.StandbyOverlay.Visibility = Visibility.Collapsed;
            control.VideoPlaceholder.Visibility = control.IsVideoConnected ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public static readonly DependencyProperty IsFullScreenProperty =
        DependencyProperty.Register(
            nameof(IsFullScreen),
            typeof(bool),
            typeof(VideoViewControl),
            new PropertyMetadata(false, OnIsFullScreenChanged));

    /// <summary>
    /// Gets or sets a value indicating whether the control is in fullscreen mode.
    /// </summary>
    public bool IsFullScreen
    {
        get => (bool)GetValue(IsFullScreenProperty);
        set => SetValue(IsFullScreenProperty, value);
    }

    /// <summary>
    /// Handles changes to the IsFullScreen property.
    /// </summary>
    private static void OnIsFullScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (VideoViewControl)d;
        var isFullScreen = (bool)e.NewValue;

        if (isFullScreen)
        {
            control.ExpandButtonPanel.Visibility = Visibility.Collapsed;
            control.VideoRootBorder.CornerRadius = new CornerRadius(0);
            control.VideoRootBorder.Margin = new Thickness(0);
            control.VideoRootBorder.BorderThickness = new Thickness(0);
            control.VideoRootBorder.MinHeight = 0;
            // Stop auto-hide timer
            control._autoHideTimer?.Stop();

            // Hide controls immediately when entering fullscreen
            control.HideControlsOverlay();
        }
        else
        {
            control.ExpandButtonPanel.Visibility = Visibility.Visible;
            control.VideoRootBorder.CornerRadius = new CornerRadius(22);
            control.VideoRootBorder.Margin = new Thickness(0, 0, 0, 16);
            control.VideoRootBorder.BorderThickness = new Thickness(1);
            control.VideoRootBorder.MinHeight = 584;

            // Restore controls and restart auto-hide timer when exiting fullscreen
            if (control.IsVideoConnected)
            {
                control.ShowControlsOverlay();
                control.ResetAutoHideTimer();
            }
        }

        // Update video quality based on size change (async)
        control.UpdateVideoQualityBasedOnSize();
    }

    public event EventHandler? FullscreenButtonClick;
    public event EventHandler? ExitFullscreenButtonClick;

    public VideoViewControl()
    {
        this.InitializeComponent();

        // Subscribe to VideoCanvas size changes for responsive rendering
        this.VideoCanvas.SizeChanged += OnVideoCanvasSizeChanged;

        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;

        ClassControl.Provider.ServiceProvider.LiveKitService.ScreenShareAvailabilityChanged += OnScreenShareAvailabilityChanged;

        _autoHideTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(AutoHideDelaySeconds),
        };
        _autoHideTimer.Tick += OnAutoHideTimerTick;
    }

    #region Control Visibility Management

    private void VideoRootBorder_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        _isPointerOver = true;
        if (!_controlsVisible)
        {
            ShowControlsOverlay();
        }
        ResetAutoHideTimer();
    }

    private void VideoRootBorder_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Show controls when mouse moves over video area
        if (!_controlsVisible)
        {
            ShowControlsOverlay();
        }
        ResetAutoHideTimer();
    }

    private void VideoRootBorder_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        _isPointerOver = false;
        ResetAutoHideTimer();
    }

    private void VideoRootBorder_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Show controls when clicking on video area
        if (!_controlsVisible)
        {
            ShowControlsOverlay();
        }
        ResetAutoHideTimer();
    }

    private void OnAutoHideTimerTick(object? sender, object e)
    {
        _autoHideTimer?.Stop();
        HideControlsOverlay();
    }

    private void ResetAutoHideTimer()
    {
        if (_autoHideTimer == null)
        {
            return;
        }

        _autoHideTimer.Stop();
        _autoHideTimer.Start();
    }

    private void ShowControlsOverlay()
    {
        if (!IsVideoConnected || IsStandby)
        {
            return;
        }

        _controlsVisible = true;
        ControlsGrid.Opacity = 1;
        ControlsGrid.Visibility = Visibility.Visible;

        // Stop hide animation if it's running
        var hideStoryboard = this.Resources["HideControlsStoryboard"] as Storyboard;
        hideStoryboard?.Stop();

        // Start show animation
        var showStoryboard = this.Resources["ShowControlsStoryboard"] as Storyboard;
        showStoryboard?.Begin();
    }

    private void HideControlsOverlay()
    {
        _controlsVisible = false;

        // Stop show animation if it's running
        var showStoryboard = this.Resources["ShowControlsStoryboard"] as Storyboard;
        showStoryboard?.Stop();

        // Directly hide without animation
        ControlsGrid.Opacity = 0;
        ControlsGrid.Visibility = Visibility.Collapsed;
    }

    #endregion

    private void OnScreenShareAvailabilityChanged(object? sender, bool isAvailable)
    {

        if (isAvailable)
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                var screenSharerId = ClassControl.Provider.ServiceProvider.Repository.GetScreenSharer();
                _currentScreenSharerId = screenSharerId;
                _ = UpdateTeacherNameAsync(screenSharerId);
            });
        }
        else
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                this.ExitFullscreenButtonClick?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    /// <summary>
    /// Handles VideoCanvas size changes to notify renderer for dynamic scaling.
    /// </summary>
    private void OnVideoCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Notify renderer of size change for immediate display mode update and re-render
        _win2DRenderer?.OnPanelSizeChanged(e.NewSize.Width, e.NewSize.Height, GetDisplayDpi());
    }

    private float GetDisplayDpi()
    {
        var scale = this.XamlRoot?.RasterizationScale ?? 1.0;
        return (float)(96.0 * scale);
    }

    public void Dispose()
    {
        // Stop and dispose auto-hide timer
        if (_autoHideTimer != null)
        {
            _autoHideTimer.Stop();
            _autoHideTimer.Tick -= OnAutoHideTimerTick;
            _autoHideTimer = null;
        }

        // Unsubscribe from frame events
        UnsubscribeFromFrames();

        // Unsubscribe from screen share availability changes
        var liveKitService = ClassControl.Provider.ServiceProvider.LiveKitService;
        if (liveKitService != null)
        {
            liveKitService.ScreenShareAvailabilityChanged -= OnScreenShareAvailabilityChanged;
        }

        _win2DRenderer?.Dispose();
        _win2DRenderer = null;
    }

    #region Lifecycle Event Handlers

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Subscribe to window state for rendering pause optimization
        SubscribeToWindowState();

        // Only the first Loaded instance subscribes to video frames
        // This prevents video freezing during view transitions (Home → ClassDetail → Home)
        TryBecomeActiveInstance();

        // Apply initial video quality based on current size
        UpdateVideoQualityBasedOnSize();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribe from window state changes
        UnsubscribeFromWindowState();

        // Unsubscribe from frame events
        UnsubscribeFromFrames();
    }

    #endregion

    #region Window State Subscription (Rendering Pause)

    private void SubscribeToWindowState()
    {
        _appWindow = App.MainWindowRef?.AppMainWindow;
        if (_appWindow == null) return;

        _appWindow.Changed -= OnAppWindowChanged;
        _appWindow.Changed += OnAppWindowChanged;

        // Check initial state
        UpdateRenderingPauseState(_appWindow);
    }

    private void UnsubscribeFromWindowState()
    {
        if (_appWindow != null)
        {
            _appWindow.Changed -= OnAppWindowChanged;
            _appWindow = null;
        }

        // Resume rendering when unsubscribing
        UpdateRenderingPauseState(null);
    }

    private void OnAppWindowChanged(
        Microsoft.UI.Windowing.AppWindow sender,
        Microsoft.UI.Windowing.AppWindowChangedEventArgs args)
    {
        UpdateRenderingPauseState(sender);
    }

    private void UpdateRenderingPauseState(Microsoft.UI.Windowing.AppWindow? appWindow)
    {
        var isMinimized = appWindow?.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter
            && presenter.State == Microsoft.UI.Windowing.OverlappedPresenterState.Minimized;

        var isHidden = appWindow?.IsVisible == false;
        var shouldPause = isMinimized || isHidden;

        _isWindowMinimized = shouldPause;

        // Always update the static pause flag (renderer may be created later)
        ClassControl.Provider.ServiceProvider.LiveKitService.SetVideoRenderingPaused(shouldPause);

        // Also update the renderer instance directly if it exists
        _win2DRenderer?.SetRenderingPaused(shouldPause);
    }

    #endregion

    #region Frame Subscription (Active Instance Pattern)

    /// <summary>
    /// Ensures only one VideoViewControl instance subscribes to video frames.
    /// This prevents video freezing during view transitions (Home → ClassDetail → Home).
    /// </summary>
    private void TryBecomeActiveInstance()
    {
        lock (_activeLock)
        {
            if (_activeInstance != null && _activeInstance != this)
            {
                Logger.I("[VideoViewControl] Another instance is active, not subscribing");
                _pendingInstance = this;
                return;
            }

            if (_isSubscribedToFrames)
            {
                return; // Already subscribed
            }

            _activeInstance = this;
            _isSubscribedToFrames = true;

            var liveKitService = ClassControl.Provider.ServiceProvider.LiveKitService;

            // Lazy initialization: Create Win2DVideoRenderer when first instance subscribes
            if (_win2DRenderer == null)
            {
                _win2DRenderer = new Win2DVideoRenderer(this.VideoCanvas);

                // Sync initial render pause state (OnLoaded runs before worker creation)
                _win2DRenderer.SetRenderingPaused(_isWindowMinimized);

                // Set initial size for immediate display mode calculation
                _win2DRenderer.OnPanelSizeChanged(this.VideoCanvas.ActualWidth, this.VideoCanvas.ActualHeight, GetDisplayDpi());
                Logger.I("[VideoViewControl] Created Win2DVideoRenderer");
            }

            // Subscribe to I420 frames
            liveKitService.VideoFrameReceived += OnVideoFrameReceived;
            Logger.I("[VideoViewControl] This instance is now active for video frames");
        }
    }

    private void UnsubscribeFromFrames()
    {
        lock (_activeLock)
        {
            if (_pendingInstance == this)
            {
                _pendingInstance = null;
            }

            if (!_isSubscribedToFrames)
            {
                return;
            }

            var liveKitService = ClassControl.Provider.ServiceProvider.LiveKitService;
            liveKitService.VideoFrameReceived -= OnVideoFrameReceived;
            _isSubscribedToFrames = false;

            if (_activeInstance == this)
            {
                _activeInstance = null;
            }

            // Dispose the shared renderer
            _win2DRenderer?.Dispose();
            _win2DRenderer = null;

            Logger.I("[VideoViewControl] Unsubscribed from video frames");

            var pending = _pendingInstance;
            if (_activeInstance == null && pending != null)
            {
                _pendingInstance = null;
                pending.TryBecomeActiveInstance();
            }
        }
    }

    #endregion

    #region Video Frame Handling

    private void OnVideoFrameReceived(object? sender, VideoFrameEventArgs e)
    {
        var renderer = _win2DRenderer;
        if (renderer != null)
        {
            renderer.UpdateFrame(e.YPlane, e.UPlane, e.VPlane, e.Width, e.Height);
        }
        else
        {
            // No renderer — return buffers to pool
            VideoFrameBufferPool.Return(e.YPlane);
            VideoFrameBufferPool.Return(e.UPlane);
            VideoFrameBufferPool.Return(e.VPlane);
        }
    }

    #endregion

    public void SetVideoSource(ImageSource imageSource)
    {
        // Set image source
        if (TeacherScreenImage != null)
        {
            TeacherScreenImage.Source = imageSource;
        }
    }

    private async Task UpdateTeacherNameAsync(string? userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        try
        {
            var user = await ClassControl.Provider.ServiceProvider.UserDataService.GetUserInfoAsync(userId);

            // Check if screen sharer is still the same (avoid showing stale name from previous sharing)
            if (_currentScreenSharerId != userId)
            {
                Logger.I($"[VideoViewControl] Screen sharer changed from {Logger.MaskId(userId)} to {Logger.MaskId(_currentScreenSharerId)}, skipping name update");
                return;
            }

            if (user != null)
            {
                if (user.UserRole == "STUDENT")
                {
                    this.TeacherName = user.GetName();
                    this.ScreenSharerNameVisibility = Visibility.Visible;
                }
                else
                {
                    this.TeacherName = string.Empty;
                    this.ScreenSharerNameVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                // If UserDataService fails, try to get name from classroom data
                // Note: _currentScreenSharerId is already verified above (userId == _currentScreenSharerId)
                if (ClassControl.Provider.ServiceProvider.Repository.GetCurrentStateData() is Classroom classroom)
                {
                    var classData = ClassControl.Provider.ServiceProvider.Repository.GetRoomById(classroom.Id.ToString());
                    var student = classData?.Students?.FirstOrDefault(s => s.StudentId.ToString() == userId);
                    if (student != null)
                    {
                        this.TeacherName = student.StudentName;
                        this.ScreenSharerNameVisibility = Visibility.Visible;
                        return;
                    }
                }

                this.TeacherName = string.Empty;
                this.ScreenSharerNameVisibility = Visibility.Collapsed;
            }
        }
        catch (Exception ex)
        {
            Logger.E($"[VideoViewControl] Failed to fetch user name for {Logger.MaskId(userId)}: {ex.Message}");
        }
    }

    /// <summary>
    /// Callback for fullscreen button click - fires FullscreenButtonClick event.
    /// </summary>
    private void FullscreenButton_Click(object sender, RoutedEventArgs e)
    {
        this.FullscreenButtonClick?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Updates video quality based on current container size.
    /// Called before and after size transitions.
    /// </summary>
    private void UpdateVideoQualityBasedOnSize()
    {
        var qualityLevel = 2;

        if (qualityLevel != _lastQualityLevel)
        {
            ApplyVideoQuality(qualityLevel);
        }
    }

    /// <summary>
    /// Applies video quality to LiveKitService.
    /// </summary>
    private void ApplyVideoQuality(int qualityLevel)
    {
        if (LiveKitService == null)
        {
            Logger.W($"[VideoViewControl] LiveKitService is not set, cannot apply video quality");
            return;
        }

        try
        {
            LiveKitService.SetReceivedVideoQuality(qualityLevel);
            _lastQualityLevel = qualityLevel; // Update last quality level
            Logger.I($"[VideoViewControl] Applied video quality: {qualityLevel} (ActualWidth: {this.ActualWidth}, IsFullScreen: {this.IsFullScreen})");
        }
        catch (Exception ex)
        {
            Logger.E($"[VideoViewControl] Failed to set video quality to {qualityLevel}: {ex.Message}");
        }
    }
}
