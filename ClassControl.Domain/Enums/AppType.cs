namespace ClassControl.Domain.Enums;

public enum AppType
{
    Unknown,
    UWP,          // Universal Windows Platform apps
    Win32,        // Traditional Win32 applications
    MSIX,         // MSIX packaged applications
    MicrosoftStoreUWP,
    MicrosoftStoreWin32,
    SystemApp,    // Windows system applications
    PWA,          // Progressive Web Apps
    Steam,        // Steam games (launched through their shell app id)
    UserCustom,   // Apps added by path

    // Spellings the callers use
    Desktop = Win32,
    Win32Native = Win32,
    WinUI = UWP,
    UWPWin32 = MSIX
}
