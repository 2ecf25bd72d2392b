namespace ClassControl.Domain.Enums;

public enum LockNavigationState
{
    LockScreen,
    FocusBackground,

    // Names the callers use for the states above
    Lock = LockScreen,
    FOCUS_HOST = FocusBackground,

    // States with no counterpart above
    classRoom
}
