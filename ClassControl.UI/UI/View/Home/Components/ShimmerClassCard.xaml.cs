/*
 * Animates a shimmer sweep across a placeholder card by sliding ShimmerRect horizontally on a
 * dispatcher timer. Loaded starts the timer and Unloaded stops and releases it. Each tick advances
 * a shared position field and applies it as a translation.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;

namespace ClassControl.UI.View.Home.Components;

public sealed partial class ShimmerClassCard : UserControl
{
    /// <summary>
    /// Offset in pixels kept across ticks; stopping does not reset it, so a reloaded card resumes
    /// from its last offset.
    /// </summary>
    private double _shimmerPosition = -200;
    private DispatcherTimer? _shimmerTimer;
    /// <summary>
    /// Pixels moved per tick, nominally about 500 per second at 16 ms ticks.
    /// </summary>
    private const double ShimmerSpeed = 8;
    private const double ShimmerResetPosition = 400;

    public ShimmerClassCard()
    {
        this.InitializeComponent();
        this.Loaded += ShimmerClassCard_Loaded;
        this.Unloaded += ShimmerClassCard_Unloaded;
    }
    private void ShimmerClassCard_Loaded(object sender, RoutedEventArgs e)
    {

        StartShimmerAnimation();
    }

    private void ShimmerClassCard_Unloaded(object sender, RoutedEventArgs e)
    {
        StopShimmerAnimation();
    }
    private void StartShimmerAnimation()
    {
        _shimmerTimer = new DispatcherTimer();
        _shimmerTimer.Interval = TimeSpan.FromMilliseconds(16); // ~60 FPS
        _shimmerTimer.Tick += ShimmerTimer_Tick;
        _shimmerTimer.Start();
    }
    private void StopShimmerAnimation()
    {
        if (_shimmerTimer != null)
        {
            _shimmerTimer.Stop();
            // Detaching the handler drops the timer's reference back to this control.
            _shimmerTimer.Tick -= ShimmerTimer_Tick;
            _shimmerTimer = null;
        }
    }
    private void ShimmerTimer_Tick(object sender, object e)
    {
        _shimmerPosition += ShimmerSpeed;

        // Reset to start position when off-screen
        if (_shimmerPosition > ShimmerResetPosition)
        {
            // Starting from -200 in steps of 8, the offset first exceeds 400 at 408, after 76
            // ticks.
            _shimmerPosition = -200; // Start off-screen
        }

        // Update TranslateTransform position
        if (ShimmerRect != null)
        {
            var transform = new TranslateTransform { X = _shimmerPosition };
            ShimmerRect.RenderTransform = transform;
        }
    }
}
