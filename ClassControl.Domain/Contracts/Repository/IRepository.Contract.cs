using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

/// <summary>
/// Main repository interface that orchestrates specialized repository operations
/// This is the single repository interface that encapsulates all data operations
/// </summary>
public interface IRepository : IControlClassDataRepository, IRoomRepository, IUserRepository, ISettingsRepository, IWindowStateRepository, INavigationRepository, ILivekitRepository, IAppRepository, IRecentSearchesRepository, IStudentNoticesRepository
{
    /// <summary>
    /// Returns a string id, which is what RemoveCallback takes. Callbacks receive object? payloads,
    /// so subscribers must cast.
    /// </summary>
    string AddCallback(string callbackId, RepositoryCallbackType type,
        Action<Models.DataChangedEventArgs<object?>> callback);

    bool RemoveCallback(string callbackId);
    void ClearAll();
    /// <summary>
    /// Takes the user whose data the database is reinitialized for.
    /// </summary>
    void ReinitializeDatabaseForUser(UserInfo user);
    void TriggerTimerExtendCallback(string classId, int extensionMinutes);
    void SetEnvironment(string v);
    string GetEnvironment();
}
