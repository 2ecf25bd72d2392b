using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Undoes the lock: gives the window back the styles and bounds StoreWindowState kept and takes it off the top
    /// </summary>
    public class RestoreWindowTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override bool ValidateInput(WindowOperationInput data) => NativeMethods.IsWindow(data.WindowHandle);

        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            var hwnd = data.WindowHandle;
            var state = _repository.GetWindowStateData();
            if (state == null || state.WindowHandle != hwnd || state.Style == 0)
            {
                NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0,
                    NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_SHOWWINDOW);
                return WindowOperationOutput.Success("No stored state for this window");
            }

            NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE, new IntPtr(state.Style));
            NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE, new IntPtr(state.ExStyle));
            NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_NOTOPMOST, state.X, state.Y, state.Width, state.Height,
                NativeMethods.SWP_FRAMECHANGED | NativeMethods.SWP_SHOWWINDOW);
            return WindowOperationOutput.Success();
        }
    }
}
