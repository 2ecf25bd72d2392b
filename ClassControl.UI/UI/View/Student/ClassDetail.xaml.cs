/*
 * Drives the student's class detail page: it creates the page view model and a LiveKit view model,
 * and wires page, window, view-model, classroom-tools and video-control events in the constructor.
 * Its main job is a fullscreen mode. Entering it switches the page to a fullscreen visual state,
 * puts the app window in a fullscreen presenter, hides the title bar and shows a floating toolbar.
 * That toolbar hides itself after five seconds without pointer activity over the video control.
 * Leaving fullscreen undoes each of these steps and picks a width-based visual state again, and
 * navigating away disposes the view models and controls and detaches the handlers.
 */
using System;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.UI.View.ClassDetail;
using ClassControl.UI.View.Student.Components;
using ClassControl.UI.ViewModel;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Business;
using Microsoft.Windows.ApplicationModel.Resources;
using System.ComponentModel;

namespace ClassControl.UI.View.Student
{
    public sealed partial class ClassDetail : Page
    {
                /// <summary>
                /// Assigned once in the constructor and used as the DataContext; the button
                /// handlers forward to it and two PropertyChanged handlers listen to it.
                /// </summary>
                public ClassDetailViewModel ViewModel { get; }
                /// <summary>
                /// Built in the constructor with a fixed identifier string and disposed in
                /// OnNavigatedFrom, after the base call.
                /// </summary>
                private readonly LiveKitViewModel _liveKitViewModel;
                private string _currentRoomId;
        
                // Fullscreen mode related fields
                private bool isJoin;

        /// <summary>
        /// Guards EnterFullScreen and ExitFullScreen so that repeated calls do nothing; the pointer
        /// handlers, the Escape key and size changes all check it.
        /// </summary>
        private bool _isFullScreen = false;
        /// <summary>
        /// Created in the constructor and set to null in OnNavigatedFrom;
        /// ResetFullscreenAutoHideTimer checks for null, so pointer events that arrive after
        /// navigation do nothing.
        /// </summary>
        private DispatcherTimer _fullscreenAutoHideTimer;
        private bool _isPointerOverFullscreen = false;
        /// <summary>
        /// Holds whether the toolbar is meant to be shown, and is set before any storyboard starts,
        /// so a finishing hide animation can tell that the toolbar was shown again in the meantime.
        /// </summary>
        private bool _fullscreenToolsVisible = false;
        private const int FullscreenAutoHideDelaySeconds = 5;
        /// <summary>
        /// Records whether the Activated handler was attached in Loaded, because MainWindow.Current
        /// may be null then; OnNavigatedFrom detaches it only when this is true.
        /// </summary>
        private bool _isWindowActivatedSubscribed;

        public ClassDetail()
                {
                    // Must run first, because the lines below use XAML-named elements such as
                    // ClassroomTools and VideoControl.
                    this.InitializeComponent();
                    ViewModel = new ClassDetailViewModel();
                    _liveKitViewModel = new LiveKitViewModel("VM_LIVEKIT_CLASS_DETAIL");
                    this.DataContext = ViewModel;

                    isJoin = false;
            // The window subscription waits until Loaded so that MainWindow.Current is read when
            // the page is actually shown.
            this.Loaded += (s, e) =>
                    {
                        // Verify NoticePopup exists
                         if (NoticePopup == null)
                         {
                             Logger.I("NoticePopup not found in XAML!");
                         }
                         else
                         {
                             Logger.I($"NoticePopup loaded, ActualWidth: {this.ActualWidth}");
                         }
                MainWindow window = MainWindow.Current;
                if (window != null)
                {
                    window.Activated += MainWindow_Activated;
                    _isWindowActivatedSubscribed = true;
                }
            };
            
            // Key event for exiting fullscreen with ESC key
                    this.KeyDown += OnPageKeyDown;
                    
                    // Listen for size changes to maintain fullscreen when returning to foreground
                    this.SizeChanged += ClassDetail_SizeChanged;
            
                            // Two separate handlers are attached to the same view model event, and
                            // each one is detached on its own in OnNavigatedFrom.
                            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
                    
                            ClassroomTools.PropertyChanged += OnClassroomToolsPropertyChanged;
                            
                            // Listen for class status changes to exit fullscreen when class ends
                            ViewModel.PropertyChanged += OnClassStatusChanged;

                // Setup fullscreen auto-hide timer
                _fullscreenAutoHideTimer = new DispatcherTimer();
                // With a delay of 5, the toolbar hides 5 seconds after the last pointer enter,
                // move, press or exit on the video control.
                _fullscreenAutoHideTimer.Interval = TimeSpan.FromSeconds(FullscreenAutoHideDelaySeconds);
                _fullscreenAutoHideTimer.Tick += OnFullscreenAutoHideTimerTick;
                
                // Subscribe to fullscreen pointer events for tools visibility
                VideoControl.PointerEntered += VideoControl_PointerEntered;
                VideoControl.PointerMoved += VideoControl_PointerMoved;
                VideoControl.PointerExited += VideoControl_PointerExited;
                VideoControl.PointerPressed += VideoControl_PointerPressed;
                
                // Provide the LiveKit service to the video control
                VideoControl.LiveKitService = Provider.ServiceProvider.LiveKitService;
            }

        #region Fullscreen Tools Auto-Hide

        private void VideoControl_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Entered, moved and pressed all follow the same pattern: show the toolbar if it is
            // hidden, then restart the countdown. Outside fullscreen they do nothing beyond this
            // flag.
            _isPointerOverFullscreen = true;
            if (_isFullScreen)
            {
                if (!_fullscreenToolsVisible)
                    ShowFullscreenTools();
                ResetFullscreenAutoHideTimer();
            }
        }

        private void VideoControl_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (_isFullScreen)
            {
                if (!_fullscreenToolsVisible)
                    ShowFullscreenTools();
                ResetFullscreenAutoHideTimer();
            }
        }

        private void VideoControl_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Leaving the video does not hide the toolbar at once; it restarts the countdown, so
            // the toolbar stays visible for another 5 seconds.
            _isPointerOverFullscreen = false;
            if (_isFullScreen)
                ResetFullscreenAutoHideTimer();
        }

        private void VideoControl_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (_isFullScreen)
            {
                if (!_fullscreenToolsVisible)
                    ShowFullscreenTools();
                ResetFullscreenAutoHideTimer();
            }
        }

        private void OnFullscreenAutoHideTimerTick(object sender, object e)
        {
            // Stopping first makes the timer one-shot; a DispatcherTimer would otherwise keep
            // ticking and call HideFullscreenTools every 5 seconds.
            _fullscreenAutoHideTimer.Stop();
            HideFullscreenTools();
        }

        private void ResetFullscreenAutoHideTimer()
        {
            if (_fullscreenAutoHideTimer == null) return;
            // Stop followed by Start restarts the full interval instead of going on with the
            // countdown already in progress.
            _fullscreenAutoHideTimer.Stop();
            _fullscreenAutoHideTimer.Start();
        }

        private void ShowFullscreenTools()
        {
            _fullscreenToolsVisible = true;
            // Cancel any hide animation first
            var hideSb = this.Resources["HideFullscreenToolsStoryboard"] as Storyboard;
            // Stopping a running hide animation keeps it from fading the toolbar out after this
            // show has begun.
            hideSb?.Stop();
            // The border is made visible before the storyboard begins so the fade-in can be seen;
            // a missing resource key leaves it visible without any animation.
            FullscreenClassroomToolsBorder.Visibility = Visibility.Visible;
            var showSb = this.Resources["ShowFullscreenToolsStoryboard"] as Storyboard;
            showSb?.Begin();
        }

        private void HideFullscreenTools()
        {
            _fullscreenToolsVisible = false;
            // Cancel any show animation first
            var showSb = this.Resources["ShowFullscreenToolsStoryboard"] as Storyboard;
            // Stopping the show storyboard first keeps it from fighting the hide animation over
            // opacity.
            showSb?.Stop();

            var hideSb = this.Resources["HideFullscreenToolsStoryboard"] as Storyboard;
            if (hideSb != null)
            {
                // Collapsing in Completed instead of right away lets the fade-out finish before
                // the border leaves the layout.
                hideSb.Completed += (s, e) =>
                {
                    // Guard against race: tools may have been shown again before animation finished
                    if (!_fullscreenToolsVisible)
                        FullscreenClassroomToolsBorder.Visibility = Visibility.Collapsed;
                };
                hideSb.Begin();
            }
            else
            {
                // Without a storyboard the border is hidden at once, and opacity is set to 0 so a
                // later show starts from transparent.
                FullscreenClassroomToolsBorder.Opacity = 0;
                FullscreenClassroomToolsBorder.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Window Activation

        private void MainWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            // Refresh relative notice times whenever the window becomes active again
            if (args.WindowActivationState != WindowActivationState.Deactivated)
                NoticeCard?.RefreshRelativeTime();
        }

        #endregion

        #region teacher startclass/endclass changed event

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ClassDetailViewModel.IsInitPending))
            {
                if (!ViewModel.IsInitPending && !isJoin == true)
                {
                }
            }
        }

        #endregion

        #region Class Status Changed Event

        private void OnClassStatusChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ClassDetailViewModel.ClassSection))
            {
                // Checked each time ClassSection changes: if the current class is Finished while
                // the page is fullscreen, fullscreen ends.
                if (ViewModel.CurrentClass?.Status == ClassroomStatus.Finished)
                {
                    if (_isFullScreen)
                        ExitFullScreen();
                }
            }
        }

        #endregion

        #region LiveKit Helper Methods
        
        /// <summary>
        /// Get roomId from student navigation context
        /// </summary>
        private string? GetRoomIdFromContext()
        {
            // Returns null when either the view model or its RoomId is null.
            if (ViewModel?.RoomId != null)
            {
                return ViewModel.RoomId;
            }
            return null;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Back button event
        /// </summary>
        private void ClassHeader_BackButtonClick(object sender, EventArgs e)
        {
            // Use NavigationRepository for back navigation
            ((INavigationRepository)ClassControl.Provider.ServiceProvider.Repository).NavigateBack();
        }

        /// <summary>
        /// Fullscreen button event
        /// </summary>
        private void VideoView_FullscreenButtonClick(object sender, EventArgs e)
        {
            EnterFullScreen();
        }

        /// <summary>
        /// Exit fullscreen button event
        /// </summary>
        private void VideoView_ExitFullscreenButtonClick(object sender, EventArgs e)
        {
            ExitFullScreen();
        }

        /// <summary>
        /// Enter fullscreen mode
        /// </summary>
        private void EnterFullScreen()
        {
            // A second request while already fullscreen returns here, so the timer and window
            // presenter are not applied again.
            if (_isFullScreen)
                return;

            _isFullScreen = true;

            // Set fullscreen visual state
            VisualStateManager.GoToState(this, "FullScreenState", false);

            // Show fullscreen tools (pointer-based auto-hide)
            ShowFullscreenTools();
            ResetFullscreenAutoHideTimer();
            // Must come after _isFullScreen is set, because SyncFullscreenRaiseHandButton returns
            // early when the page is not fullscreen.
            SyncFullscreenRaiseHandButton();
            


                        // Update VideoView UI
                VideoControl.IsFullScreen = true;

            // Notify MainWindow to enter full screen mode
            var appWindow = MainWindow.Current?.AppMainWindow;
            if (appWindow != null)
            {
                // When no AppWindow is available, the window presenter is left as it is, but the
                // title bar is still hidden on the next line.
                appWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
            }
            MainWindow.Current?.SetTitleBarVisibility(false);

            Logger.I("Entered fullscreen mode");
        }

        /// <summary>
        /// Exit fullscreen mode
        /// </summary>
        private void ExitFullScreen()
        {
            if (!_isFullScreen)
                return;

            // Cleared first, so the pointer handlers stop restarting the timer while the rest of
            // the teardown runs.
            _isFullScreen = false;

            // Stop auto-hide timer
            if (_fullscreenAutoHideTimer != null)
            {
                _fullscreenAutoHideTimer.Stop();
            }

            // Notify MainWindow to exit full screen mode
            var appWindow = MainWindow.Current?.AppMainWindow;
            if (appWindow != null)
            {
                // Default presenter and a visible title bar reverse the two window changes that
                // EnterFullScreen made.
                appWindow.SetPresenter(AppWindowPresenterKind.Default);
            }
            MainWindow.Current?.SetTitleBarVisibility(true);

            // Restore normal visual state
            VisualStateManager.GoToState(this, "NormalState", false);

            // Reset fullscreen tools visibility
            _fullscreenToolsVisible = false;
            // The toolbar is reset directly instead of through HideFullscreenTools, so it
            // disappears at once without animation and starts transparent the next time it is
            // shown.
            FullscreenClassroomToolsBorder.Opacity = 0;
            FullscreenClassroomToolsBorder.Visibility = Visibility.Collapsed;



                        // Update VideoView UI
                VideoControl.IsFullScreen = false;

            // Re-apply responsive visual state based on current page width
            double currentWidth = this.ActualWidth;
            // NormalState alone does not set the width-based layout. Example: width 900 gives
            // WideState, 600 gives MiddleState, and 400 gives NarrowState.
            if (currentWidth >= 832)
                VisualStateManager.GoToState(this, "WideState", false);
            else if (currentWidth >= 480)
                VisualStateManager.GoToState(this, "MiddleState", false);
            else
                VisualStateManager.GoToState(this, "NarrowState", false);

            Logger.I("Exited fullscreen mode");
        }

        private void OnPageKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Escape && _isFullScreen)
            {
                ExitFullScreen();
                // Marking the key handled stops the Escape press from reaching other handlers
                // after fullscreen has been left.
                e.Handled = true;
            }
        }

        private void ClassDetail_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When size changes (e.g., app returns to foreground), re-apply fullscreen visual state
            if (_isFullScreen)
            {
                // Applying the fullscreen state again after a resize keeps the fullscreen layout
                // when a size change would otherwise leave the page in a different visual state.
                VisualStateManager.GoToState(this, "FullScreenState", false);
            }
        }

        private void FullscreenScreenShare_Click(object sender, RoutedEventArgs e)
        {
            // Passes the fullscreen toolbar's own button to the tools control, which starts the
            // screen share.
            ClassroomTools.TriggerScreenShare(FullscreenScreenShareButton);
        }

        private void FullscreenRaiseHand_Click(object sender, RoutedEventArgs e)
        {
            // Only the tools control changes its state; the fullscreen button follows through
            // OnClassroomToolsPropertyChanged.
            ClassroomTools.TriggerRaiseHand();
            // IsRaiseHandActive update is synced via PropertyChanged handler
        }

        /// <summary>
        /// Exit fullscreen via the button in fullscreen toolbar
        /// </summary>
        private void FullscreenExitFullscreen_Click(object sender, RoutedEventArgs e)
        {
            ExitFullScreen();
        }

        /// <summary>
        /// Sync fullscreen RaiseHand button visual state using data-driven IsRaiseHandActive from ClassroomTools
        /// </summary>
        private void OnClassroomToolsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to IsRaiseHandActive are forwarded; the sync itself does nothing
            // outside fullscreen.
            if (e.PropertyName == nameof(ClassroomToolsControl.IsRaiseHandActive))
            {
                SyncFullscreenRaiseHandButton();
            }
        }

        private void SyncFullscreenRaiseHandButton()
        {
            // Outside fullscreen the button is not updated; EnterFullScreen calls this again so
            // the button is correct when it appears.
            if (!_isFullScreen)
                return;

            bool isRaise = ClassroomTools.IsRaiseHandActive;
            FullscreenRaiseHandButton.Background = isRaise
                ? Application.Current.Resources["ClassDetailRaiseHandBg"] as Microsoft.UI.Xaml.Media.Brush
                : Application.Current.Resources["ClassDetailFullScreenBtnBg"] as Microsoft.UI.Xaml.Media.Brush;

            // The icon is always the same white image; only the background brush and the text
            // depend on the raised state.
            var svgFileName = "raise_hand_white.svg";
            var iconUri = new Uri(this.BaseUri, $"/assets/Icons/ClassDetailsIcons/{svgFileName}");
            var svgSource = new SvgImageSource { UriSource = iconUri };
            FullscreenRaiseHandImage.Source = svgSource;

            var resourceLoader = new ResourceLoader();
            // When the hand is raised, the button offers the lower-hand text; otherwise it offers
            // raise hand.
            FullscreenRaiseHandText.Text = isRaise
                ? resourceLoader.GetString("DREAM_SCLS_OPT_LOWER_HAND_ABB2")
                : resourceLoader.GetString("DREAM_SCLS_OPT_RAISE_HAND_ABB");
        }

        /// <summary>
        /// Classmates all button event
        /// </summary>
        private void Classmates_AllButtonClick(object sender, EventArgs e)
        {
            // The view model switches the classmates list to show every student.
            ViewModel.ShowAllStudentsView();
        }

        /// <summary>
        /// Classmates my team button event
        /// </summary>
        private void Classmates_MyTeamButtonClick(object sender, EventArgs e)
        {
            // The view model switches the classmates list to show only the student's group.
            ViewModel.ShowMyGroupView();
        }

        /// <summary>
        /// Notice card "View More" click
        /// </summary>
        private void NoticeCard_ViewMoreClick(object sender, EventArgs e)
        {
            // XamlRoot is null until the page is in the visual tree, and the popup opens only if
            // its child is a NoticePopOverControl.
            if (this.XamlRoot is not null)
            {
                if (NoticePopup.Child is NoticePopOverControl noticeOverlay)
                {
                    // The popup hides the notice icon and swaps content and time, so it is laid
                    // out differently from the inline card.
                    noticeOverlay.ShowNoticeIcon = false;
                    noticeOverlay.SwapContentAndTime = true;
                    noticeOverlay.OpenPopup(this.XamlRoot, NoticePopup);
                }
            }
        }

        #endregion

        #region Navigation

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Runs before OnNavigatedFrom, so the view model is already disposed when its
            // PropertyChanged handlers are detached later.
            ViewModel?.Dispose();
            TimerControl?.Dispose();
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Stop and dispose auto-hide timer
            if (_fullscreenAutoHideTimer != null)
            {
                // Detaching Tick and setting the field to null makes any later
                // ResetFullscreenAutoHideTimer call a no-op.
                _fullscreenAutoHideTimer.Stop();
                _fullscreenAutoHideTimer.Tick -= OnFullscreenAutoHideTimerTick;
                _fullscreenAutoHideTimer = null;
            }
            
            // These match the four pointer subscriptions made in the constructor.
            VideoControl.PointerEntered -= VideoControl_PointerEntered;
            VideoControl.PointerMoved -= VideoControl_PointerMoved;
            VideoControl.PointerExited -= VideoControl_PointerExited;
            VideoControl.PointerPressed -= VideoControl_PointerPressed;
            
            // Unsubscribe from event handlers to prevent memory leaks
            this.SizeChanged -= ClassDetail_SizeChanged;

            // MainWindow.Current is read again here, so the handler is detached only if a window
            // is still current.
            if (_isWindowActivatedSubscribed)
            {
                MainWindow window = MainWindow.Current;
                if (window != null)
                {
                    window.Activated -= MainWindow_Activated;
                }
                _isWindowActivatedSubscribed = false;
            }
            
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            ViewModel.PropertyChanged -= OnClassStatusChanged;
            ClassroomTools.PropertyChanged -= OnClassroomToolsPropertyChanged;
            // ClassroomTools is disposed right after its handler is detached, so no sync runs
            // against a disposed control.
            ClassroomTools.Dispose();
            
            // Exit fullscreen if active
            if (_isFullScreen)
            {
                // Runs after the timer is nulled, which ExitFullScreen allows through its null
                // check; it restores the presenter and title bar so the window does not stay
                // fullscreen after leaving the page.
                ExitFullScreen();
            }
            
            base.OnNavigatedFrom(e);

            // Disposed after the base call, at the very end of navigation away.
            _liveKitViewModel?.Dispose();
            VideoControl?.Dispose();
        }

        #endregion
    }
}
