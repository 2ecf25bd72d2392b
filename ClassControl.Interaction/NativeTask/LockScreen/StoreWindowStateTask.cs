using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Interaction.NativeTask.LockScreen
{
    /// <summary>
    /// Stores the window's handle, styles and bounds in the repository so that RestoreWindow can undo the lock
    /// </summary>
    public class StoreWindowStateTask(IRepository repository) : WindowOperationTask<WindowOperationInput>(repository)
    {
        protected override bool ValidateInput(WindowOperationInput data) => NativeMethods.IsWindow(data.WindowHandle);

        protected override WindowOperationOutput ExecuteTask(WindowOperationInput data)
        {
            NativeMethods.GetWindowRect(data.WindowHandle, out var rect);
            _repository.SetWindowStateData(new WindowState
            {
                WindowHandle = data.WindowHandle,
                Style = NativeMethods.GetWindowLongPtr(data.WindowHandle, NativeMethods.GWL_STYLE).ToInt64(),
                ExStyle = NativeMethods.GetWindowLongPtr(data.WindowHandle, NativeMethods.GWL_EXSTYLE).ToInt64(),
                X = rect.Left,
                Y = rect.Top,
                Width = rect.Right - rect.Left,
                Height = rect.Bottom - rect.Top
            });
            return WindowOperationOutput.Success();
        }
    }
}
