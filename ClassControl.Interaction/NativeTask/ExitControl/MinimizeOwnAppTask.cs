using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Minimizes this application's own windows (MinimizeOwnApp; SignOutWindow takes the student's window out of the way too)
    /// </summary>
    public class MinimizeOwnAppTask(IRepository repository) : WindowOperationTask<object>(repository)
    {
        protected override WindowOperationOutput ExecuteTask(object data)
        {
            var ownId = (uint)Environment.ProcessId;
            foreach (var (handle, pid) in TopLevelWindows.GetVisible())
            {
                if (pid == ownId)
                {
                    NativeMethods.ShowWindow(handle, NativeMethods.SW_MINIMIZE);
                }
            }
            return WindowOperationOutput.Success();
        }
    }
}
