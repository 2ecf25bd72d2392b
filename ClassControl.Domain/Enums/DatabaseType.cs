namespace ClassControl.Domain.Enums;

public enum DatabaseType
{
    NavigationState,
    UserInfo,
    Rooms,
    LiveKitToken,
    WindowState,
    AppInfo,

    /* the store selectors of DatabaseFactory and DataStoreManager, in the same order */
    InMemory = NavigationState,
    InMemory1 = UserInfo,
    InMemory2 = Rooms,
    InMemory3 = LiveKitToken,
    InMemory4 = WindowState,
    InMemory5 = AppInfo
}
