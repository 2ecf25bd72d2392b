namespace ClassControl.Domain.Enums;

public enum DatabaseType
{
    NavigationState,
    UserInfo,
    Rooms,
    LiveKitToken,
    WindowState,
    AppInfo
}
