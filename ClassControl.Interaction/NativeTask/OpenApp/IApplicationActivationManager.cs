/*
 * Managed declaration of a COM interface, bound by its Guid attribute and reached through
 * IUnknown. Its members must stay in this order because COM calls them by vtable slot. Each
 * activation call reports the started process id through processId.
 */
#pragma warning disable CA1401

using System.Runtime.InteropServices;

namespace ClassControl.Interaction.NativeTask.OpenApp;

[ComImport]
[Guid("2e941141-7f97-4756-ba1d-9decde894a3d")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IApplicationActivationManager
{
    nint ActivateApplication([In] string appUserModelId, [In] string? arguments, [In] ActivateOptions options, out uint processId);

    nint ActivateForFile([In] string appUserModelId,
        [In] /*IShellItemArray* */ nint shellItemArray,
        [In] string verb,
        out uint processId);

    nint ActivateForProtocol([In] string appUserModelId,
        [In] /*IShellItemArray* */ nint shellItemArray,
        out uint processId);
}
