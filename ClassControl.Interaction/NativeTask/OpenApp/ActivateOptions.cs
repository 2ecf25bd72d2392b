/*
 * Activation flags with distinct bits, so NoErrorUI|NoSplashScreen gives 0x6.
 */
#pragma warning disable CA1401

namespace ClassControl.Interaction.NativeTask.OpenApp;

internal enum ActivateOptions
{
    None = 0x00000000,
    DesignMode = 0x00000001,
    NoErrorUI = 0x00000002,
    NoSplashScreen = 0x00000004
}
