using System.Runtime.InteropServices;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Removes the window's caption and sizing frame and makes it cover its whole monitor
    /// </summary>
    public class MakeFullScreenTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override bool ValidateInput(WindowOperationInput data) => NativeMethods.IsWindow(data.WindowHandle);

        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            var hwnd = data.WindowHandle;
            var style = NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE).ToInt64();
            NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE, new IntPtr(style & ~(NativeMethods.WS_CAPTION | NativeMethods.WS_THICKFRAME)));

            var monitorInfo = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
            var monitor = NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
            if (!NativeMethods.GetMonitorInfo(monitor, ref monitorInfo))
            {
                return WindowOperationOutput.Failure("MakeFullScreenTask: GetMonitorInfo failed");
            }

            var bounds = monitorInfo.rcMonitor;
            var moved = NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOP, bounds.Left, bounds.Top,
                bounds.Right - bounds.Left, bounds.Bottom - bounds.Top,
                NativeMethods.SWP_FRAMECHANGED | NativeMethods.SWP_SHOWWINDOW);

            return moved
                ? WindowOperationOutput.Success()
                : WindowOperationOutput.Failure($"MakeFullScreenTask: SetWindowPos failed ({Marshal.GetLastWin32Error()})");
        }
    }
}
