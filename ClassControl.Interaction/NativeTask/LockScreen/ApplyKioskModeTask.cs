using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Takes the minimize and maximize boxes and the system menu from the window and brings it to the foreground
    /// </summary>
    public class ApplyKioskModeTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override bool ValidateInput(WindowOperationInput data) => NativeMethods.IsWindow(data.WindowHandle);

        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            var hwnd = data.WindowHandle;
            var style = NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE).ToInt64();
            var kioskStyle = style & ~(NativeMethods.WS_MINIMIZEBOX | NativeMethods.WS_MAXIMIZEBOX | NativeMethods.WS_SYSMENU);
            NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE, new IntPtr(kioskStyle));
            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_FRAMECHANGED);
            NativeMethods.SetForegroundWindow(hwnd);
            return WindowOperationOutput.Success();
        }
    }
}
