/*
 * Data areas with the same first five names, in the same order, as DatabaseType.
 */
namespace ClassControl.Domain.Enums;

public enum DataAccessServiceType
{
    NavigationState,
    UserInfo,
    Rooms,
    LiveKitToken,
    WindowState
}
