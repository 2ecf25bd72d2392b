using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Brings back the given window, or every minimized window of the other applications (MaximizeApps)
    /// </summary>
    public class MaximizeAppsTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            if (data.IsValid())
            {
                NativeMethods.ShowWindow(data.WindowHandle, NativeMethods.SW_RESTORE);
                return WindowOperationOutput.Success();
            }

            var ownId = (uint)Environment.ProcessId;
            foreach (var (handle, pid) in TopLevelWindows.GetVisible())
            {
                if (pid != ownId && NativeMethods.IsIconic(handle))
                {
                    NativeMethods.ShowWindow(handle, NativeMethods.SW_RESTORE);
                }
            }
            return WindowOperationOutput.Success();
        }
    }
}
