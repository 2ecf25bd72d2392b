/*
 * A WinUI user control creates its own TimerViewModel, makes it the DataContext, and listens to
 * its PropertyChanged events. An IsStandby change switches between the StandbyState and
 * ActiveState visual states and recolors the time text from theme resources. A TimeRemaining
 * change swaps the progress path's stroke at the five-minute mark. Dispose detaches the handler
 * and disposes the view model.
 */
using ClassControl.UI.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.ComponentModel;
using System;
using CommunityToolkit.WinUI;

namespace ClassControl.UI.View.ClassDetail
{
    public sealed partial class TimerControl : UserControl, IDisposable
    {
        public TimerViewModel TimerViewModel { get; }

        // Expose Visibility binding for XAML
        public Visibility TimerOrStandbyVisibility => TimerViewModel.TimerOrStandbyVisibility;

        /// <summary>
        /// UpdateVisualState runs once here because the handler only reacts to later changes; the
        /// progress stroke is left as set in markup until TimeRemaining first changes.
        /// </summary>
        public TimerControl()
        {
            this.InitializeComponent();
            TimerViewModel = new TimerViewModel();
            this.DataContext = TimerViewModel;

            // Subscribe to timer view model events
            TimerViewModel.PropertyChanged += OnTimerViewModelPropertyChanged;

            // Show correct visual state
            UpdateVisualState();
        }

        private void OnTimerViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored by this control.
            if (e.PropertyName == nameof(TimerViewModel.IsStandby))
            {
                UpdateVisualState();
            }
            else if (e.PropertyName == nameof(TimerViewModel.TimeRemaining))
            {
                UpdateProgressColor();
            }
        }

        private void UpdateVisualState()
        {
            if (TimerViewModel.IsStandby)
            {
                // Passing false jumps straight to the state without playing transitions.
                VisualStateManager.GoToState(this, "StandbyState", false);
                var standbyBrush = this.TryFindResource("ClassDetailTimer") as Brush;
                // A missing resource, or one that is not a Brush, leaves the current foreground
                // unchanged.
                if (standbyBrush != null)
                {
                    TimeDisplayText.Foreground = standbyBrush;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "ActiveState", false);
                var activeBrush = this.TryFindResource("ClassDetailTextHeading") as Brush;
                if (activeBrush != null)
                {
                    TimeDisplayText.Foreground = activeBrush;
                }
            }
        }

        /// <summary>
        /// TotalMinutes is fractional, so 5:00 exactly or less, including negative values, picks
        /// the five-minute brush, while 5:30 (5.5) keeps the normal one.
        /// </summary>
        private void UpdateProgressColor()
        {
            // Check if less them 5 min
            if (TimerViewModel.TimeRemaining.TotalMinutes <= 5)
            {
                var brush = this.TryFindResource("ClassDetailProgressTimer5minBg") as RadialGradientBrush;
                if (brush != null)
                {
                    ProgressPath.Stroke = brush;
                }
            }
            else
            {
                var brush = this.TryFindResource("ClassDetailProgressTimerBg") as RadialGradientBrush;
                if (brush != null)
                {
                    ProgressPath.Stroke = brush;
                }
            }
        }

        public void Dispose()
        {
            if (TimerViewModel != null)
            {
                TimerViewModel.PropertyChanged -= OnTimerViewModelPropertyChanged;
                TimerViewModel.Dispose();
            }
        }
    }
}
