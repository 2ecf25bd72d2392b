using System.Runtime.InteropServices;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Keeps the window above all non-topmost windows
    /// </summary>
    public class PinToTopTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override bool ValidateInput(WindowOperationInput data) => NativeMethods.IsWindow(data.WindowHandle);

        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            var pinned = NativeMethods.SetWindowPos(data.WindowHandle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_SHOWWINDOW);

            return pinned
                ? WindowOperationOutput.Success()
                : WindowOperationOutput.Failure($"PinToTopTask: SetWindowPos failed ({Marshal.GetLastWin32Error()})");
        }
    }
}
