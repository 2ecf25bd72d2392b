using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using Microsoft.Win32;

namespace ClassControl.Interaction.NativeTask.ExitControl
{
    /// <summary>
    /// Blocks (or unblocks) the Windows-key shortcuts with the Explorer policy NoWinKeys; Explorer reads it when it (re)starts
    /// </summary>
    public class KeyboardBlockTask(IRepository repository, bool block) : WindowOperationTask<object>(repository)
    {
        private const string ExplorerPolicyKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
        private const string NoWinKeys = "NoWinKeys";

        protected override WindowOperationOutput ExecuteTask(object data)
        {
            using var key = Registry.CurrentUser.CreateSubKey(ExplorerPolicyKey);
            if (block)
            {
                key.SetValue(NoWinKeys, 1, RegistryValueKind.DWord);
            }
            else
            {
                key.DeleteValue(NoWinKeys, false);
            }
            return WindowOperationOutput.Success();
        }
    }
}
