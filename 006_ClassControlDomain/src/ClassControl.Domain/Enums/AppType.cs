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
    PWA           // Progressive Web Apps
}
