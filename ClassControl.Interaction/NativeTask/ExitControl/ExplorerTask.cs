using System.Diagnostics;
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Ends the Explorer shell and, to restart it, waits for the taskbar to come back (starting explorer.exe when Windows does not)
    /// </summary>
    public class ExplorerTask(IRepository repository, bool restart) : WindowOperationTask<object>(repository)
    {
        private const int ShellWaitMs = 10000;

        protected override WindowOperationOutput ExecuteTask(object data)
        {
            var sessionId = Process.GetCurrentProcess().SessionId;
            foreach (var explorer in Process.GetProcessesByName("explorer").Where(p => p.SessionId == sessionId))
            {
                using (explorer)
                {
                    explorer.Kill();
                    explorer.WaitForExit(5000);
                    Logger.I($"ExplorerTask: Explorer process {explorer.Id} ended");
                }
            }

            if (!restart)
            {
                return WindowOperationOutput.Success();
            }

            if (!WaitForTaskbar(2000))
            {
                Process.Start(new ProcessStartInfo("explorer.exe") { UseShellExecute = true })?.Dispose();
            }

            return WaitForTaskbar(ShellWaitMs)
                ? WindowOperationOutput.Success()
                : WindowOperationOutput.Failure("ExplorerTask: Explorer did not come back");
        }

        private static bool WaitForTaskbar(int timeoutMs)
        {
            for (var waited = 0; waited < timeoutMs; waited += 250)
            {
                if (NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null) != IntPtr.Zero)
                {
                    return true;
                }
                Thread.Sleep(250);
            }
            return false;
        }
    }
}
