namespace ClassControl.Domain.Enums.NativeTask;

public enum ClassControlUseCaseType
{
    LockScreen,
    UnlockScreen,
    BlockExit,
    AllowExit,
    AllowMinimizeOwnApp,
    OpenApp
}
