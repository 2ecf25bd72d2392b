using System.Diagnostics;
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Gets the handle of the window to lock: the one given, else this application's main window
    /// </summary>
    public class GetWindowHandleTask(IRepository repository) : BaseNativeTask<WindowHandleInput, WindowHandleOutput>(repository)
    {
        protected override WindowHandleOutput ExecuteTask(WindowHandleInput data)
        {
            if (data.ExistingHandle != IntPtr.Zero)
            {
                return NativeMethods.IsWindow(data.ExistingHandle)
                    ? WindowHandleOutput.Success(data.ExistingHandle)
                    : WindowHandleOutput.Failure("The given window handle is not a window");
            }

            if (!data.UseApplicationWindow)
            {
                return WindowHandleOutput.Failure("No window handle given");
            }

            using var process = Process.GetCurrentProcess();
            var handle = process.MainWindowHandle;
            if (handle == IntPtr.Zero)
            {
                handle = TopLevelWindows.GetVisible().FirstOrDefault(w => w.ProcessId == process.Id).Handle;
            }

            return handle != IntPtr.Zero
                ? WindowHandleOutput.Success(handle)
                : WindowHandleOutput.Failure("The application has no visible window");
        }

        protected override WindowHandleOutput HandleException(Exception ex, WindowHandleInput data)
        {
            Logger.E($"GetWindowHandleTask: {ex.Message}");
            return WindowHandleOutput.Failure(ex.Message);
        }
    }
}
