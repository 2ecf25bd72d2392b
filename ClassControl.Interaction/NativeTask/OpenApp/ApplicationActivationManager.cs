using System.Runtime.InteropServices;

namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// The Windows shell's ApplicationActivationManager COM class; cast to <see cref="IApplicationActivationManager"/>
/// </summary>
[ComImport]
[Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
internal class ApplicationActivationManager
{
}
