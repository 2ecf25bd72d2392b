using System.Diagnostics;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Models;
using static ClassControl.Common.WindowPolicies.NativeMethods;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Keeps the teacher's focus app in front: a watchdog (every 1.5 s while a focus lock or background window is set)
    /// reports foreground changes, pulls the registered background windows forward without activating them and
    /// brings the focus window back to the foreground.
    /// </summary>
    public class ForegroundAppService : IForegroundAppService
    {
        private const int WatchdogIntervalMs = 1500;
        private const int SW_SHOWNOACTIVATE = 4;
        private const uint SWP_NOACTIVATE = 0x0010;

        private readonly object _lock = new();
        private readonly List<IntPtr> _backgroundWindows = new();
        private Timer? _watchdog;
        private IntPtr _focusWindow;
        private string? _focusAppName;
        private IntPtr _lastForegroundWindow;

        public event EventHandler<ForegroundAppChangedEventArgs>? ForegroundAppChanged;

        public void StartMonitoring()
        {
            lock (_lock)
            {
                _watchdog ??= new Timer(OnWatchdogTick, null, 0, WatchdogIntervalMs);
            }
        }

        public void StopMonitoring()
        {
            lock (_lock)
            {
                _watchdog?.Dispose();
                _watchdog = null;
            }
        }

        public ForegroundAppInfo GetCurrentForegroundApp()
        {
            return new ForegroundAppInfo { ProcessName = ProcessNameOf(GetForegroundWindow()) };
        }

        public void SetFocusLock(IntPtr hwnd, string appName)
        {
            lock (_lock)
            {
                _focusWindow = hwnd;
                _focusAppName = appName;
            }
            Logger.I($"[ForegroundAppService] Focus lock {(hwnd == IntPtr.Zero ? "cleared" : "set to " + appName)}");
            UpdateMonitoring();
        }

        public void SetFocusBackgroundWindow(IntPtr hwnd)
        {
            lock (_lock)
            {
                if (!_backgroundWindows.Contains(hwnd)) _backgroundWindows.Add(hwnd);
            }
            UpdateMonitoring();
        }

        public void ClearFocusBackgroundWindow()
        {
            lock (_lock) _backgroundWindows.Clear();
            UpdateMonitoring();
        }

        public bool TrySetForeground()
        {
            var hwnd = _focusWindow;
            if (hwnd == IntPtr.Zero) return false;
            try
            {
                if (!IsWindow(hwnd)) return false;
                if (IsIconic(hwnd)) ShowWindow(hwnd, SW_RESTORE);
                return SetForegroundWindow(hwnd);
            }
            catch (Exception ex)
            {
                Logger.E($"[ForegroundAppService] TrySetForeground failed: {ex.Message}");
                return false;
            }
        }

        private void UpdateMonitoring()
        {
            bool needed;
            lock (_lock) needed = _focusWindow != IntPtr.Zero || _backgroundWindows.Count > 0;
            if (needed) StartMonitoring();
            else StopMonitoring();
        }

        private void OnWatchdogTick(object? state)
        {
            try
            {
                var foreground = GetForegroundWindow();
                if (foreground != _lastForegroundWindow)
                {
                    _lastForegroundWindow = foreground;
                    ForegroundAppChanged?.Invoke(this, new ForegroundAppChangedEventArgs(new ForegroundAppInfo { ProcessName = ProcessNameOf(foreground) }));
                }

                IntPtr[] backgroundWindows;
                lock (_lock) backgroundWindows = _backgroundWindows.ToArray();
                foreach (var hwnd in backgroundWindows.Where(IsWindow))
                {
                    SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
                    ShowWindow(hwnd, SW_SHOWNOACTIVATE);
                }

                var focusWindow = _focusWindow;
                if (focusWindow != IntPtr.Zero && IsWindow(focusWindow))
                {
                    // the focus window stays above the background windows
                    SetWindowPos(focusWindow, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
                    if (foreground != focusWindow && !TrySetForeground())
                    {
                        Logger.W($"[ForegroundAppService] Could not bring {_focusAppName} to the foreground");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[ForegroundAppService] Watchdog error: {ex.Message}");
            }
        }

        private static string? ProcessNameOf(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero) return null;
            GetWindowThreadProcessId(hwnd, out var pid);
            try
            {
                using var process = Process.GetProcessById((int)pid);
                return process.ProcessName;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            StopMonitoring();
        }
    }
}
