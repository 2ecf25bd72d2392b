namespace ClassControl.Domain.Enums;

public enum LockNavigationState
{
    LockScreen,
    FocusBackground
}
