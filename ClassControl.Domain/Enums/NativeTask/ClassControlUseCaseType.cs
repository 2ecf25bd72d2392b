namespace ClassControl.Domain.Enums.NativeTask;

public enum ClassControlUseCaseType
{
    LockScreen,
    UnlockScreen,
    BlockExit,
    AllowExit,
    AllowMinimizeOwnApp,
    OpenApp,

    // Names the use-case factory and the callers use for the members above
    ScreenLock = LockScreen,
    UNLOCK_SCREEN = UnlockScreen,
    LOCK_ALL_SCREENS = BlockExit,
    HOOK_ON_EXIT_APP = BlockExit,
    HOOK_ALLOW_EXIT_APP = AllowExit,
    HIDE_MAIN_WINDOW = AllowExit,
    CLOSE_LOCK_SCREEN = AllowExit,
    AllowMinimizeOwnApplication = AllowMinimizeOwnApp,
    CLEAR_WINDOW_MAXIMIZE_RESTRICTION = AllowMinimizeOwnApp,
    OpenAppUseCase = OpenApp,

    // Use cases with no counterpart above
    GET_FOCUS,
    AppFocusCollapsToTaskBar
}
