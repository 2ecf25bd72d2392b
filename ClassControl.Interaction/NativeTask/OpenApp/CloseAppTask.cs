using System.Diagnostics;
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.OpenApp;

namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// Closes an app that was opened for the class: asks its window to close, then ends its process if it is still running
/// </summary>
public class CloseAppTask(IRepository repository) : BaseNativeTask<CloseAppInput, CloseAppOutput>(repository)
{
    private const int CloseWaitMs = 3000;

    protected override CloseAppOutput ExecuteTask(CloseAppInput data)
    {
        if (data.WindowHandle != IntPtr.Zero && NativeMethods.IsWindow(data.WindowHandle))
        {
            NativeMethods.PostMessage(data.WindowHandle, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        if (data.ProcessId > 0)
        {
            try
            {
                using var process = Process.GetProcessById(data.ProcessId);
                if (!process.WaitForExit(CloseWaitMs))
                {
                    Logger.W($"CloseAppTask: '{data.AppId}' did not close, ending process {data.ProcessId}");
                    process.Kill();
                }
            }
            catch (ArgumentException)
            {
                // The process has already exited
            }
        }

        return new CloseAppOutput { Success = true };
    }

    protected override bool ValidateInput(CloseAppInput data)
    {
        return data != null && (data.WindowHandle != IntPtr.Zero || data.ProcessId > 0);
    }

    protected override CloseAppOutput HandleValidationError(CloseAppInput data)
    {
        return new CloseAppOutput { Success = false, ErrorMessage = "No window or process to close" };
    }

    protected override CloseAppOutput HandleException(Exception ex, CloseAppInput data)
    {
        Logger.E($"CloseAppTask: Error closing '{data?.AppId}': {ex.Message}");
        return new CloseAppOutput { Success = false, ErrorMessage = ex.Message };
    }
}
