/*
 * Relays remote drawing commands to an overlay as screen-space pointer events. It also answers the
 * handler's state queries with whether the overlay is active. Initialize subscribes to the
 * handler's two events, and Cleanup unsubscribes them and resets the active flag; a flag keeps
 * either from running twice in a row. The overlay toggles the active flag through
 * OnOverlayActivated and OnOverlayDeactivated, and it listens to the four public callback events.
 * Exceptions inside the handlers are caught and do not propagate to the event source.
 */
using ClassControl.Domain.Contracts.Control;
using ClassControl.Provider;
using Microsoft.UI.Xaml;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace ClassControl.UI.ViewModel;

public class DrawingOverlayViewModel : INotifyPropertyChanged
{
    private readonly IDrawingEventHandler _drawingEventHandler;
    private bool _isInitialized = false;
    private bool _isActive = false;
    public event PropertyChangedEventHandler? PropertyChanged;

    private bool _isDrawing = false;

    public DrawingOverlayViewModel()
    {
        _drawingEventHandler = ServiceProvider.DrawingEventHandler;
    }

    public void Initialize()
    {
        if (_isInitialized) return;

        try
        {
            _drawingEventHandler.DrawingEventRequested += OnDrawingEventRequested;
            _drawingEventHandler.DrawingStateRequested += OnDrawingStateRequested;
            _isInitialized = true;
        }
        catch (Exception)
        {
        }
    }

    public void Cleanup()
    {
        if (!_isInitialized) return;

        try
        {
            _drawingEventHandler.DrawingEventRequested -= OnDrawingEventRequested;
            _drawingEventHandler.DrawingStateRequested -= OnDrawingStateRequested;
            _isInitialized = false;
            _isActive = false;
        }
        catch (Exception)
        {
        }
    }

    // DrawingOverlay에서 호출될 상태 관리 메서드들
    public void OnOverlayActivated()
    {
        _isActive = true;
    }

    public void OnOverlayDeactivated()
    {
        _isActive = false;
    }

    private void OnDrawingEventRequested(object? sender, DrawingEventArgs e)
    {
        try
        {
            // Pointer events need both coordinates. An event missing either one is checked only as
            // a clear command, and any other type is ignored in both branches.
            if (e.X.HasValue && e.Y.HasValue)
            {
                // 정규좌표계(0.0-1.0)를 화면 좌표계로 변환
                var screenPoint = GetControlScreenPoint(e.X.Value, e.Y.Value);

                switch (e.EventType)
                {
                    case "draw-start":
                        {
                            // The int cast truncates rather than rounds. Event types not listed
                            // fall through the switch with no callback.
                            OnStartDrawing?.Invoke((int)screenPoint.X, (int)screenPoint.Y, e.Color, e.LineWidth);
                            break;
                        }
                    case "draw-move":
                        {
                            OnAddDrawingPoint?.Invoke((int)screenPoint.X, (int)screenPoint.Y);
                            break;
                        }
                    case "draw-end":
                        {
                            OnEndDrawing?.Invoke((int)screenPoint.X, (int)screenPoint.Y);
                            break;
                        }
                }
            }
            else
            {
                if (e.EventType == "clear")
                {
                    OnClearDrawings?.Invoke();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void OnDrawingStateRequested(object? sender, DrawingStateEventArgs e)
    {
        try
        {
            // The answer is written into the shared args object rather than returned.
            e.IsActive = _isActive;
        }
        catch (Exception)
        {
            e.IsActive = false;
        }
    }

    /// <summary>
    /// 정규좌표계(0,0 ~ 1,1)를 화면의 실제 좌표계로 변환
    /// </summary>
    /// <param name="normalizedX">0.0 ~ 1.0 범위의 X 좌표</param>
    /// <param name="normalizedY">0.0 ~ 1.0 범위의 Y 좌표</param>
    /// <returns>화면 좌표 Point</returns>
    private Point GetControlScreenPoint(double normalizedX, double normalizedY)
    {
        // Scales onto a fixed 1920 by 1080 space regardless of the actual window size; for
        // example, (0.5, 0.25) becomes (960, 270). Inputs outside 0 to 1 are not clamped and map
        // outside that area.
        double x = normalizedX * 1920d;
        double y = normalizedY * 1080d;

        return new Point(x, y);
    }

    // DrawingOverlay에서 호출될 콜백들
    public event Action<int, int, string, int>? OnStartDrawing;
    public event Action<int, int>? OnAddDrawingPoint;
    public event Action<int, int>? OnEndDrawing;
    public event Action? OnClearDrawings;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
