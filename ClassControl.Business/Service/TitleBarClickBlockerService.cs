using System.Runtime.InteropServices;
using ClassControl.Business.Helpers;
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Control;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Swallows mouse clicks on the title bar (caption, system menu, minimize, maximize, close) of the app opened for the
    /// class, so that the student cannot move, minimize or close it; a low-level mouse hook.
    /// </summary>
    public class TitleBarClickBlockerService : ITitleBarClickBlockerService
    {
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const uint WM_NCHITTEST = 0x0084;
        private const uint GA_ROOT = 2;
        private const uint SMTO_ABORTIFHUNG = 0x0002;
        private static readonly int[] TitleBarHits = { 2 /* HTCAPTION */, 3 /* HTSYSMENU */, 8 /* HTMINBUTTON */, 9 /* HTMAXBUTTON */, 20 /* HTCLOSE */ };

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public POINT pt;
            public int mouseData;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);
        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

        private readonly LowLevelHook _hook;
        private IntPtr _targetWindow;
        private int _processId;

        public TitleBarClickBlockerService()
        {
            _hook = new LowLevelHook(LowLevelHook.WH_MOUSE_LL, (wParam, lParam) => IsTitleBarClick((int)wParam, Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam)));
        }

        public void StartBlocking(IntPtr targetWindowHandle, int processId)
        {
            _targetWindow = targetWindowHandle;
            _processId = processId;
            if (_hook.IsRunning) return;
            Logger.I($"[TitleBarClickBlockerService] Title bar blocking {(_hook.Start() ? "started" : "could not start")}");
        }

        public void StopBlocking()
        {
            _targetWindow = IntPtr.Zero;
            _processId = 0;
            if (!_hook.IsRunning) return;
            _hook.Stop();
            Logger.I("[TitleBarClickBlockerService] Title bar blocking stopped");
        }

        private bool IsTitleBarClick(int message, MSLLHOOKSTRUCT mouse)
        {
            if (message != WM_LBUTTONDOWN && message != WM_LBUTTONDBLCLK && message != WM_RBUTTONDOWN) return false;

            var window = GetAncestor(WindowFromPoint(mouse.pt), GA_ROOT);
            if (window == IntPtr.Zero) return false;
            NativeMethods.GetWindowThreadProcessId(window, out var pid);
            if (window != _targetWindow && (_processId == 0 || pid != _processId)) return false;

            var point = (IntPtr)((mouse.pt.y << 16) | (mouse.pt.x & 0xFFFF));
            if (SendMessageTimeout(window, WM_NCHITTEST, IntPtr.Zero, point, SMTO_ABORTIFHUNG, 50, out var hit) == IntPtr.Zero) return false;
            return TitleBarHits.Contains((int)hit);
        }
    }
}
