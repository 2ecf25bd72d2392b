namespace ClassControl.Domain.Enums.NativeTask;

public enum NativeTaskType
{
    GetWindowHandle,
    ApplyKioskMode,
    MakeFullScreen,
    PinToTop,
    RestoreWindow,
    StoreWindowState,
    DiscoverUWPApps,
    DiscoverWin32Apps,
    MatchApp,
    LaunchApp,
    CloseApp,
    BlockKeyboard,
    UnblockKeyboard,
    SetDisplayPcOnly,
    HideTaskbar,
    ShowTaskbar,
    KillExplorer,
    RestartExplorer,
    MinimizeApps,
    MaximizeApps,
    MinimizeOwnApp,
    CloseStartMenu,
    TouchGesturesControl
}
