using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Hides (or shows) the taskbar on every monitor
    /// </summary>
    public class TaskbarTask(IRepository repository, bool show) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            var command = show ? NativeMethods.SW_SHOW : NativeMethods.SW_HIDE;
            var primary = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
            if (primary == IntPtr.Zero)
            {
                return WindowOperationOutput.Success("Taskbar window not found");
            }

            NativeMethods.ShowWindow(primary, command);
            var secondary = IntPtr.Zero;
            while ((secondary = NativeMethods.FindWindowEx(IntPtr.Zero, secondary, "Shell_SecondaryTrayWnd", null)) != IntPtr.Zero)
            {
                NativeMethods.ShowWindow(secondary, command);
            }
            return WindowOperationOutput.Success();
        }
    }
}
