using System.Diagnostics;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Closes the Start menu (or the search pane opened from it) when it is in the foreground, by pressing Escape
    /// </summary>
    public class CloseStartMenuTask(IRepository repository) : WindowOperationTask<object>(repository)
    {
        private const byte VK_ESCAPE = 0x1B;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private static readonly string[] StartMenuProcesses = ["StartMenuExperienceHost", "SearchHost", "SearchApp"];

        protected override WindowOperationOutput ExecuteTask(object data)
        {
            NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out var pid);
            using var foreground = Process.GetProcessById((int)pid);
            if (!StartMenuProcesses.Contains(foreground.ProcessName, StringComparer.OrdinalIgnoreCase))
            {
                return WindowOperationOutput.Success("Start menu is not open");
            }

            NativeMethods.keybd_event(VK_ESCAPE, 0, 0, UIntPtr.Zero);
            NativeMethods.keybd_event(VK_ESCAPE, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            return WindowOperationOutput.Success("Start menu closed");
        }
    }
}
