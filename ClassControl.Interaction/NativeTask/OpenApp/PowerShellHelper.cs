namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// Checks for Windows PowerShell, used to start a Win32 app with arguments and read back its process id
/// </summary>
internal static class PowerShellHelper
{
    public static bool IsPowerShellAvailable()
    {
        return File.Exists(Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe"));
    }
}
