using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Classroom.SettingStatus;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using Database;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.External;

/// <summary>Tests that set CLASSCONTROL_DATA_DIR (process-wide) run in this collection, one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class DataFolderCollection
{
    public const string Name = "ClassControl data folder";
}

/// <summary>
/// The Repository as App registers it (AddDatabaseRepository), SQLite in a fresh temp folder per test;
/// a "restart" is a second Repository from a new ServiceCollection over the same folder.
/// </summary>
[Collection(DataFolderCollection.Name)]
public class RepositoryTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("classcontrol-db-").FullName;
    private readonly List<(RepositoryCallbackType Type, DataChangedEventArgs<object?> Args)> _events = new();

    public RepositoryTests() => Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", _dataDir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", null);
        try { Directory.Delete(_dataDir, true); } catch (IOException) { /* the stores keep their files open on Windows */ }
    }

    private static IRepository NewRepository() =>
        new ServiceCollection().AddDatabaseRepository().BuildServiceProvider().GetRequiredService<IRepository>();

    private void Record(IRepository repo, params RepositoryCallbackType[] types)
    {
        foreach (var type in types)
            repo.AddCallback($"test-{type}", type, e => _events.Add((type, e)));
    }

    private static UserInfo NewUser(string id, string accessToken = "access-1") => new()
    {
        User = new User { Id = id, Email = "kim@example.org", FirstName = "Min", lastName = "Kim", role = "STUDENT", AccountType = "school" },
        AccessToken = accessToken,
        RefreshToken = "refresh-1",
        TokenType = "Bearer",
        ExpiresIn = 3600,
        RefreshTokenExpiresIn = 86400
    };

    /* sign-in as the login answer is stored: per-user databases first, then the user */
    private static IRepository SignedIn(string userId = "user-1")
    {
        var repo = NewRepository();
        var user = NewUser(userId);
        repo.ReinitializeDatabaseForUser(user);
        repo.SetUserInfo(user);
        return repo;
    }

    [Fact]
    public void SignIn_IsRestoredAfterRestart_TokenRefreshKept_LogoutRemovesIt()
    {
        var fresh = NewRepository();
        Assert.False(fresh.IsUserLoggedIn());
        Assert.Null(fresh.GetUserInfo());
        Assert.Equal("", fresh.GetAuthToken());

        Record(fresh, RepositoryCallbackType.UserData);
        var user = NewUser("user-1");
        fresh.ReinitializeDatabaseForUser(user);
        fresh.SetUserInfo(user);
        Assert.Same(user, Assert.Single(_events).Args.NewValue);

        var restarted = NewRepository();
        Assert.True(restarted.IsUserLoggedIn());
        Assert.False(restarted.IsTokenExpired());
        Assert.Equal("access-1", restarted.GetAuthToken());
        var restored = restarted.GetUserInfo()!;
        Assert.Equal(("refresh-1", "Bearer", 3600, 86400), (restored.RefreshToken, restored.TokenType, restored.ExpiresIn, restored.RefreshTokenExpiresIn));
        Assert.Equal(("user-1", "kim@example.org", "Min", "Kim", "STUDENT"),
            (restored.User!.Id, restored.User.Email, restored.User.FirstName, restored.User.lastName, restored.User.role));

        restarted.UpdateUserToken("user-1", new RefreshTokenResponse { AccessToken = "access-2", RefreshToken = "refresh-2", TokenType = "Bearer", ExpiresIn = 60 });
        Assert.Equal("access-2", restarted.GetAuthToken());
        var afterRefresh = NewRepository();
        Assert.Equal(("access-2", "refresh-2"), (afterRefresh.GetUserInfo()!.AccessToken, afterRefresh.GetUserInfo()!.RefreshToken));
        Assert.Equal("Kim", afterRefresh.GetCurrentUser()!.lastName);

        afterRefresh.ClearAll();
        Assert.False(afterRefresh.IsUserLoggedIn());
        Assert.Equal(NavigationState.ConnectivityDoctor, afterRefresh.GetCurrentState());
        var afterLogout = NewRepository();
        Assert.False(afterLogout.IsUserLoggedIn());
        Assert.Null(afterLogout.GetUserInfo());
    }

    [Fact]
    public void Settings_DefaultUntilSaved_ThenKeptAcrossRestart()
    {
        var repo = SignedIn();
        var defaults = repo.GetSettings()!;
        Assert.Equal((LanguageStatus.Korean, AutoUpdateStatus.UsingWifiOnly, false), (defaults.Language, defaults.AutoUpdate, defaults.IsNetworkLost));

        repo.SaveSettings(new Settings { Language = LanguageStatus.EnglishUnitedStates, AutoUpdate = AutoUpdateStatus.Never, IsNetworkLost = true });

        var read = NewRepository().GetSettings()!;
        Assert.Equal((LanguageStatus.EnglishUnitedStates, AutoUpdateStatus.Never, true), (read.Language, read.AutoUpdate, read.IsNetworkLost));
    }

    [Fact]
    public void RecentSearches_NewestFirstWithoutDuplicates_RemovedAndCleared()
    {
        var repo = SignedIn();
        foreach (var item in new[] { "math", "science", "  ", "math", "music" })
            repo.AddSearch(item);
        Assert.Equal(new[] { "music", "math", "science" }, NewRepository().GetRecentSearches()!.SearchItems);

        repo.RemoveSearch("math");
        Assert.Equal(new[] { "music", "science" }, repo.GetRecentSearches()!.SearchItems);
        repo.ClearRecentSearches();
        Assert.Empty(repo.GetRecentSearches()!.SearchItems);
    }

    [Fact]
    public void RoomOrder_SavedByDisplayOrder_KeptAcrossRestart_AndRefreshKeepsOrder()
    {
        var repo = SignedIn();
        Record(repo, RepositoryCallbackType.ClassroomData);
        var a = new Classroom { Id = Guid.NewGuid(), Name = "A", DisplayOrder = 2 };
        var b = new Classroom { Id = Guid.NewGuid(), Name = "B", DisplayOrder = 0 };
        var c = new Classroom { Id = Guid.NewGuid(), Name = "C", DisplayOrder = 1 };

        repo.SaveRoomOrder(new List<Classroom> { a, b, c });

        Assert.Equal(new[] { b.Id, c.Id, a.Id }, Assert.IsType<Classroom[]>(Assert.Single(_events).Args.NewValue).Select(r => r.Id));
        var order = NewRepository().GetRoomOrderPersisted();
        Assert.Equal(new Dictionary<string, int> { [b.Id.ToString()] = 0, [c.Id.ToString()] = 1, [a.Id.ToString()] = 2 }, order);

        // a server refresh replaces the room data but keeps the display order
        repo.SetAllRooms(new[] { new Classroom { Id = a.Id, Name = "A2", Description = "new" } });
        var refreshed = repo.GetRoomById(a.Id.ToString())!;
        Assert.Equal(("A2", "new", 2), (refreshed.Name, refreshed.Description, refreshed.DisplayOrder));

        repo.ClearRoomOrderPersisted();
        Assert.Empty(repo.GetRoomOrderPersisted());
    }

    [Fact]
    public void Notices_StoredPerRoomNewestFirst_FollowRoomRenameAndRemoval()
    {
        var repo = SignedIn();
        var room = new Classroom { Id = Guid.NewGuid(), Name = "Math" };
        var other = Guid.NewGuid();
        Notice NewNotice(Guid roomId, string title, int day) =>
            new() { Id = Guid.NewGuid(), ClassroomId = roomId, ClassroomName = "Math", Title = title, Content = "c", CreatedAt = new DateTime(2026, 3, day) };
        repo.SetRoomById(room.Id.ToString(), room);
        Assert.False(repo.HasNotices());

        repo.SetNoticesForRoom(room.Id.ToString(), new[] { NewNotice(room.Id, "old", 1), NewNotice(room.Id, "new", 5) });
        repo.SetNoticesForRoom(other.ToString(), new[] { NewNotice(other, "elsewhere", 2) });

        Assert.True(repo.HasNotices());
        Assert.Equal(new[] { "new", "old" }, NewRepository().GetNoticesForRoom(room.Id.ToString())!.Select(n => n.Title));
        Assert.Equal(2, repo.GetAllNotices().Length);

        repo.SetRoomById(room.Id.ToString(), new Classroom { Id = room.Id, Name = "Algebra" });
        Assert.All(repo.GetNoticesForRoom(room.Id.ToString())!, n => Assert.Equal("Algebra", n.ClassroomName));

        repo.RemoveRoomById(room.Id.ToString());
        Assert.Empty(repo.GetNoticesForRoom(room.Id.ToString())!);
        Assert.Equal("elsewhere", Assert.Single(Assert.Single(repo.GetAllNotices()).Notices).Title);
    }

    [Fact]
    public void Environment_ProdUntilSet_ThenKeptAcrossRestart()
    {
        var repo = NewRepository();
        Assert.Equal("Prod", repo.GetEnvironment());
        repo.SetEnvironment("Stg");
        Assert.Equal("Stg", NewRepository().GetEnvironment());

        // the store opens its database through the connection manager, which turns on WAL (kept in the file)
        using var file = new SqliteConnection($"Data Source={Path.Combine(_dataDir, "Quavilor", "ClassControl", "UserDatabases", "app_env.db")}");
        file.Open();
        using var journalMode = file.CreateCommand();
        journalMode.CommandText = "PRAGMA journal_mode;";
        Assert.Equal("wal", journalMode.ExecuteScalar());
    }

    [Fact]
    public void Navigation_ChangesStateAndFiresRegisteredCallbacks()
    {
        var repo = NewRepository();
        Record(repo, RepositoryCallbackType.NavigationState);
        Assert.Equal(NavigationState.Login, repo.GetCurrentState());
        List<object?> States() => _events.Select(e => e.Args.NewValue).Where(v => v is NavigationState).ToList();
        repo.ReinitializeDatabaseForUser(NewUser("user-1")); // a sign-in

        repo.NavigateTo(NavigationState.StudentHome);
        Assert.Single(_events, e => e.Args.NewValue is NavigationData); // the store's change, reported once
        repo.NavigateTo(NavigationState.WebView, "https://example.org");
        Assert.Equal("https://example.org", repo.GetCurrentStateData());
        repo.NavigateBack();
        Assert.True(repo.IsLastNavigationBack);
        Assert.Equal(NavigationState.StudentHome, repo.GetCurrentState());

        repo.ClearHistoryAndNavigateTo(NavigationState.Settings);
        Assert.False(repo.CanNavigateBack());
        repo.ClearHistoryAndNavigateTo(NavigationState.Settings);
        Assert.Equal(new object?[] { NavigationState.StudentHome, NavigationState.WebView, NavigationState.StudentHome, NavigationState.Settings }, States());

        Assert.True(repo.RemoveCallback($"test-{RepositoryCallbackType.NavigationState}"));
        repo.NavigateTo(NavigationState.AboutUs);
        Assert.Equal(4, States().Count);
        Assert.Throws<InvalidOperationException>(() => NewRepository().NavigateBack());
    }

    [Fact]
    public void InMemoryStores_LiveKitTokenAppsWindowState_SetGetClearWithCallbacks()
    {
        var repo = SignedIn();
        Record(repo, RepositoryCallbackType.LivekitTokenData, RepositoryCallbackType.AppData, RepositoryCallbackType.WindowState);

        repo.SetLivekitTokenData(new JoinClassResponse { ClassroomId = "c1", Token = "jwt", Url = "wss://lk.example.org", roomName = "room-1" });
        Assert.Equal(("jwt", "wss://lk.example.org", "room-1"), (repo.GetLivekitToken(), repo.GetLivekitURL(), repo.GetRoomName()));
        repo.ClearLivekitTokenData();
        Assert.Null(repo.GetLivekitTokenData());
        Assert.Equal("", repo.GetLivekitToken());

        Assert.False(repo.HasApps());
        repo.SetApps(new[] { new AppInfo { Name = "Notepad", Type = AppType.Win32 } });
        Assert.Equal("Notepad", Assert.Single(repo.GetApps()!).Name);
        repo.ClearApps();
        Assert.False(repo.HasApps());
        Assert.Empty(repo.GetApps()!);

        Assert.Null(repo.GetWindowStateData());
        repo.SetWindowStateData(new WindowState { WindowHandle = 42 });
        Assert.Equal(42, repo.GetWindowStateData().WindowHandle);

        var types = _events.Select(e => e.Type).Distinct().ToList();
        Assert.Equal(new[] { RepositoryCallbackType.LivekitTokenData, RepositoryCallbackType.AppData, RepositoryCallbackType.WindowState }, types);
    }

    [Fact]
    public void DeviceControlClassData_StatesSetThenClearedToInitial()
    {
        var repo = SignedIn();
        Record(repo, RepositoryCallbackType.DeviceControlClassData, RepositoryCallbackType.ScreenShareStarted);
        Assert.Equal(ScreenShareRequestState.DEFAULT, repo.GetAskForShareState());

        repo.SetDeviceControlClassData(new DeviceControlClassData { classId = "c1" });
        repo.SetAskForShareState(ScreenShareRequestState.REQUESTED);
        repo.SetAskToLeaveState(AskToLeaveRequestState.ACCEPTED);
        repo.SetIsScreenLockEnable(ControlState.ACTIVE);
        repo.SetScreenSharer("student-7");
        repo.SetIsExitBlocked(true);
        repo.SetPendingScreenShareOperationId("op-1");

        var data = repo.GetDeviceControlClassData()!;
        Assert.Equal(("c1", ScreenShareRequestState.REQUESTED, AskToLeaveRequestState.ACCEPTED, ControlState.ACTIVE, "student-7"),
            (data.classId, data.AskToShareRequest, data.AskToLeave, data.IsScreenLockEnable, repo.GetScreenSharer()));
        Assert.True(repo.GetIsExitBlocked());
        Assert.Equal("op-1", repo.GetPendingScreenShareOperationId());
        Assert.Equal(RepositoryCallbackType.ScreenShareStarted, _events[^1].Type);

        repo.clearDeviceControlClassDate();
        data = repo.GetDeviceControlClassData()!;
        Assert.Equal(((string?)null, ScreenShareRequestState.DEFAULT, AskToLeaveRequestState.DEFAULT, ControlState.NULL, ""),
            (data.classId, data.AskToShareRequest, data.AskToLeave, data.IsScreenLockEnable, repo.GetScreenSharer()));
        Assert.False(repo.GetIsExitBlocked());
        Assert.Equal(7, _events.Count(e => e.Type == RepositoryCallbackType.DeviceControlClassData));
    }
}
