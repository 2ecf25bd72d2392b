/*
 * Registry locations for looking up installed programs: the native and 32-bit-on-64-bit Uninstall
 * subkey paths, plus the machine-wide and current-user hives to open them under.
 */
using Microsoft.Win32;

namespace ClassControl.Interaction.Constants;

public static class RegistryConstant
{
    public const string UninstallRegistryPath =
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    public const string Wow6432NodeUninstallRegistryPath =
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    public static readonly RegistryKey[] RegistryKeys =
    [
        Registry.LocalMachine,
        Registry.CurrentUser,
    ];

}
