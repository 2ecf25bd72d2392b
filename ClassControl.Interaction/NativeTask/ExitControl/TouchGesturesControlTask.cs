using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using Microsoft.Win32;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Turns the touchpad's three-finger swipe off (input 0) or back on (input 1); Explorer applies it when it restarts
    /// </summary>
    public class TouchGesturesControlTask(IRepository repository) : WindowOperationTask<object>(repository)
    {
        private const string PrecisionTouchPadKey = @"Software\Microsoft\Windows\CurrentVersion\PrecisionTouchPad";

        protected override WindowOperationOutput ExecuteTask(object data)
        {
            var enabled = Convert.ToInt32(data);
            using var key = Registry.CurrentUser.CreateSubKey(PrecisionTouchPadKey);
            key.SetValue("ThreeFingerSlideEnabled", enabled, RegistryValueKind.DWord);
            return WindowOperationOutput.Success();
        }
    }
}
