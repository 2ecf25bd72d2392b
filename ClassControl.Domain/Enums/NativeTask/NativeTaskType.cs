/*
 * Selects a native task for INativeTaskFactory: the first block holds distinct values 0 to 23, and
 * every later name is an alias of one of them.
 */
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
    TouchGesturesControl,
    SignOutWindow,

    // Spellings the callers use
    UWPAppDiscover = DiscoverUWPApps,
    /// <summary>
    /// Each alias shares its target's value; for example, Win32AppDiscover is 7, the same as
    /// DiscoverWin32Apps, so both select one task and ToString can print either name.
    /// </summary>
    Win32AppDiscover = DiscoverWin32Apps,
    AppLaunch = LaunchApp,
    CLOSE_APP = CloseApp,
    UnBlockKeyboard = UnblockKeyboard,
    MINIMIZE_APPS = MinimizeApps,
    MaximiseApps = MaximizeApps,
    MaximiseOwnApps = MinimizeOwnApp,
    TouchGestureControl = TouchGesturesControl
}
