/*
 * Shows a small draggable overlay window with a cross icon that the user presses to ask for the
 * current screen share to end. The static _currentInstance tracks the open window. The constructor
 * sets it. The Closed handler clears it, removes the repository callback through Dispose and
 * clears the click guard. While the window is open, it listens for device-control repository
 * changes and, on the UI thread, closes itself once the share state is no longer ShareStarted. A
 * cross press raises the static EndSharingRequested event once, until ResetClickProcessingFlag,
 * ResetProcessingState or closing clears the guard.
 */
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using ClassControl.Provider;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using System;

namespace ClassControl.UI.View.Home.Components;

public sealed partial class EndSharingWindow : OverlayWindow, IDisposable
{
    /// <summary>
    /// Static, so subscribers receive requests from whichever instance is open without holding a
    /// reference to it.
    /// </summary>
    public static event EventHandler? EndSharingRequested;

    public static EndSharingWindow? _currentInstance;
    /// <summary>
    /// Static guard shared across instances; the first cross press sets it, so repeated presses
    /// raise EndSharingRequested only once until it is reset.
    /// </summary>
    private static bool _isProcessingClick = false;
    /// <summary>
    /// Id returned by AddCallback; Dispose unregisters with it and then nulls it, so a second
    /// Dispose does nothing.
    /// </summary>
    private string? _deviceControlCallbackId;


    public EndSharingWindow()
    {
        InitializeComponent();
        _currentInstance = this;
        // Sizing waits for Loaded because RootBorder must be in the visual tree before its desired
        // size can be measured.
        RootBorder.Loaded += EndSharingWindow_Loaded;

        // Dispose runs first so no repository callback reaches a closed window, then the static
        // state is cleared so the next ShowEndSharingWindow builds a new window.
        Closed += (_, _) =>
        {
            Dispose();
            _currentInstance = null;
            _isProcessingClick = false;
        };

        _deviceControlCallbackId = ServiceProvider.Repository.AddCallback(
            nameof(EndSharingWindow) + "_DeviceControl",
            RepositoryCallbackType.DeviceControlClass,
            OnDeviceControlClassDataChanged);
    }

    private void OnDeviceControlClassDataChanged(DataChangedEventArgs<object> e)
    {
        // Repository callbacks are handled on the UI thread because they create, activate or close
        // windows.
        ServiceProvider.DispactcherQueue.DispatchToUIThread(() =>
        {
            if (ServiceProvider.Repository.GetAskForShareState() == Domain.Enums.DeviceControl.ScreenShareRequestState.ShareStarted)
            {
                if (ServiceProvider.Repository.GetIsTeacherInitiatedShare())
                {
                    return;
                }
                
                if (_currentInstance == null)
                {
                    ShowEndSharingWindow();
                }
            }
            else
            {
                if (_currentInstance != null)
                {
                    CloseEndSharingWindow();
                }
            }
        });
    }
    private void EndSharingWindow_Loaded(object sender, RoutedEventArgs e)
    {
        RefreshWindowLayout();
    }

    private void RefreshWindowLayout()
    {
        // Measuring against infinite space gives the border its natural content size.
        RootBorder.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));

        int borderW = (int)Math.Ceiling(RootBorder.DesiredSize.Width);
        int borderH = (int)Math.Ceiling(RootBorder.DesiredSize.Height);

        // Example: a desired size of 200.4 x 40.2 gives a 201 x 41 border and a 225 x 53 window,
        // adding 12 on each side horizontally and 12 once vertically.
        int windowWidth = borderW + 2 * 12;
        int windowHeight = borderH + (int)Math.Ceiling(12f);

        // Unboxing as double requires the resource to hold a double; the value is then truncated
        // to whole pixels.
        int yOffset = (int)(double)Application.Current.Resources["EndSharingYOffset"];

        ConfigureOverlayWindow(windowWidth, windowHeight,
            windowHeight,
            yOffset, DisplayAreaFallback.Nearest);

        ShowOverlay();
    }

    private void CrossIcon_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Marked handled so parent elements do not also react to the press.
        e.Handled = true;
        if (_isProcessingClick)
            return;

        _isProcessingClick = true;
        EndSharingRequested?.Invoke(this, EventArgs.Empty);

    }

    private void EndSharingContainer_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        // Each delta is the movement since the previous manipulation event, truncated to whole
        // pixels before moving the window.
        MoveWindow((int)e.Delta.Translation.X, (int)e.Delta.Translation.Y);
    }

    public static void ShowEndSharingWindow()
    {
        if (_currentInstance == null)
        {
            // The constructor itself assigns _currentInstance, so this assignment stores the same
            // object.
            _currentInstance = new EndSharingWindow();
        }
        else
        {
            _currentInstance.Activate();
        }
    }

    public static void CloseEndSharingWindow()
    {
        _currentInstance?.Close();
    }

    public static void ResetClickProcessingFlag()
    {
        _isProcessingClick = false;
    }

    public static void ResetProcessingState()
    {
        _isProcessingClick = false;
        // Clears the guard and brings the open window forward, so the cross can raise another
        // request.
        _currentInstance?.Activate();
    }

    public void Dispose()
    {
        if (!string.IsNullOrEmpty(_deviceControlCallbackId))
        {
            ServiceProvider.Repository.RemoveCallback(_deviceControlCallbackId);
            _deviceControlCallbackId = null;
        }
    }
}
