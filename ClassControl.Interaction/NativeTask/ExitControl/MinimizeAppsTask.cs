using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Minimizes the windows of every other application that can be minimized (MinimizeApps)
    /// </summary>
    public class MinimizeAppsTask(IRepository repository) : WindowOperationTask<object>(repository)
    {
        protected override WindowOperationOutput ExecuteTask(object data)
        {
            var ownId = (uint)Environment.ProcessId;
            foreach (var (handle, pid) in TopLevelWindows.GetVisible())
            {
                var style = NativeMethods.GetWindowLongPtr(handle, NativeMethods.GWL_STYLE).ToInt64();
                if (pid != ownId && (style & NativeMethods.WS_MINIMIZEBOX) != 0 && !NativeMethods.IsIconic(handle))
                {
                    NativeMethods.ShowWindow(handle, NativeMethods.SW_MINIMIZE);
                }
            }
            return WindowOperationOutput.Success();
        }
    }
}
