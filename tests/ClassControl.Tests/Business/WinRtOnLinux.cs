using System.Runtime.CompilerServices;

namespace ClassControl.Tests.Business;

/// <summary>
/// On Linux a WinRT activation (Windows.Networking.Connectivity, Windows.Devices.Power, PackageManager, ...) fails when
/// CsWinRT creates its module, and that half-made module's finalizer later ends the test host. Failing every activation
/// up front turns it into the plain exception the product code already catches.
/// </summary>
internal static class WinRtOnLinux
{
    [ModuleInitializer]
    internal static void FailActivation()
    {
        if (!OperatingSystem.IsWindows())
        {
            WinRT.ActivationFactory.ActivationHandler = (typeName, _) => throw new PlatformNotSupportedException($"WinRT type {typeName} cannot be activated here");
        }
    }
}
