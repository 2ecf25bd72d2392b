using System;
using System.Collections.Generic;
using System.Linq;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using Database.InMemoryStore;
using Database.SQLiteStore;
using Microsoft.UI.Xaml.Media;

namespace Database.Repositories;

/// <summary>
/// Central repository coordinator. Delegates calls to per-store repository classes and
/// manages callback/event distribution.
/// </summary>
public class Repository : IRepository
{
    // Callback management
    private readonly Dictionary<string, CallbackInfo> _callbacks;

    private const string LOGIN_USER_DB = "login_user_data";

    #region Member variables

    // Inject 'interface' instead of concrete types
    private ILivekitRepository? _livekitRepository;
    private INavigationRepository _navigationRepository;
    private IRoomRepository? _roomRepository;
    private IUserRepository? _userRepository;
    private ISettingsRepository? _settingsRepository;
    private IWindowStateRepository _windowStateRepository;
    private IAppRepository _appRepository;
    private IRecentSearchesRepository? _recentSearchesRepository;
    private IStudentNoticesRepository _studentNoticesRepository;
    private IControlClassDataRepository _controlClassDataRepository;

    // Keep low level store references
    private readonly NavigationStateStore _navigationStore;
    private readonly WindowStateDataStore _windowStateStore;
    private LiveKitTokenDataStore? _liveKitStore;
    private RoomDataStore? _roomStore;
    private RoomOrderDataStore? _roomOrderStore;
    private Database.SQLiteStore.UserDataStore? _userStore;
    private Database.SQLiteStore.UserDataStore? _sqliteLoginStore; // Persistent login user data store
    private AppInfoDataStore? _appStore;
    private SettingsDataStore? _settingsStore;
    private RecentSearchesDataStore? _recentSearchesStore;
    private StudentNoticesDataStore? _studentNoticesStore;
    private DeviceControlClassDataStore? _deviceControlClassDataStore;
    private EnvironmentDataStore _environmentStore;

    #endregion

    /// <summary>
    /// Attempts to load persisted user data from SQLite on startup.
    /// </summary>
    private void TryLoadPersistedUserData()
    {
        try
        {
            _sqliteLoginStore = new Database.SQLiteStore.UserDataStore(LOGIN_USER_DB);

            var persistedUser = _sqliteLoginStore.GetCurrentUserData();
            if (persistedUser != null)
            {
                // Set last login time for persistent storage
                if (string.IsNullOrEmpty(persistedUser.LastLogin))
                {
                    persistedUser.LastLogin = DateTime.Now.ToString("o");
                }

                ReinitializeDatabaseForUser(persistedUser);

                // Load persisted user data into the SAME memory store instance
                _userStore!.SetCurrentUserData(persistedUser);
                Logger.I($"[Repository] Loaded persisted user data for user: {Logger.MaskId(persistedUser.User?.Id ?? "null")}");
            }
        }
        catch (Exception ex)
        {
            Logger.I($"[Repository] Failed to load persisted user data: {ex.Message}");
        }
    }

    public Repository(
        NavigationStateStore navigationStore,
        WindowStateDataStore windowStateStore)
    {
        _callbacks = new Dictionary<string, CallbackInfo>();

        // Store references
        _navigationStore = navigationStore;
        _windowStateStore = windowStateStore;

        // Create Repository instances
        _windowStateRepository = new WindowStateRepository(windowStateStore);
        _navigationRepository = new NavigationRepository(_navigationStore);

        // Load persisted user data BEFORE DB reinit logic runs
        TryLoadPersistedUserData();

        // EnvironmentDataStore uses a static shared SQLite connection, safe to create early
        _environmentStore = new EnvironmentDataStore();

        // Set up event handler conversion
        SetupDataStoreEventHandlers();
    }

    // ==================== LIVEKIT TOKEN MANAGEMENT ====================

    /// <summary>
    /// Gets the current LiveKit toke
    /// </summary>
    public JoinClassResponse? GetLivekitTokenData()
    {
        return _livekitRepository?.GetLivekitTokenData() ?? null;
    }

    /// <summary>
    /// Sets the LiveKit token with automatic expiration tracking
    /// </summary>
    public void SetLivekitTokenData(JoinClassResponse liveKitResponse)
    {
        _livekitRepository!.SetLivekitTokenData(liveKitResponse);

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.LivekitTokenData,
            DataChangedEventArgs<object>.Updated("livekit_token", null, liveKitResponse));
    }

    /// <summary>
    /// Gets the stored LiveKit room name
    /// </summary>
    public string GetRoomName()
    {
        return _livekitRepository!.GetRoomName();
    }

    /// <summary>
    /// Gets the stored LiveKit LiveKit URL
    /// </summary>
    public string GetLivekitURL()
    {
        return _livekitRepository!.GetLivekitURL();
    }

    /// <summary>
    /// Gets the stored LiveKit LiveKit Token
    /// </summary>
    public string GetLivekitToken()
    {
        return _livekitRepository!.GetLivekitToken();
    }

    /// <summary>
    /// Clears LiveKit room data
    /// </summary>
    public void ClearLivekitTokenData()
    {
        var current = GetLivekitTokenData();
        _livekitRepository!.ClearLivekitTokenData();

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.LivekitTokenData,
            DataChangedEventArgs<object>.Removed("livekit_token", current));
    }

    // ==================== USER MANAGEMENT ====================
    /// <summary>
    /// Gets the current user's authentication data
    /// </summary>
    /// <returns>UserInfo object containing current user data, or null if not set</returns>
    public UserInfo? GetUserInfo()
    {
        if (_userRepository == null) return null;
        return _userRepository.GetUserInfo();
    }

    // ==================== NAVIGATION STATE ====================
    /// <summary>
    /// Sets the new navigation state without data
    /// </summary>
    /// <param name="newState">Navigation state to set</param>
    public void NavigateTo(NavigationState newState)
    {
        var oldState = GetCurrentState();
        _navigationRepository.NavigateTo(newState);

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.NavigationState,
            DataChangedEventArgs<object>.Updated("navigation_state", oldState, newState));
    }

    /// <summary>
    /// Navigates to the specified navigation state with optional data
    /// </summary>
    /// <param name="newState">The target navigation state</param>
    /// <param name="data">Optional data to pass to the new state</param>
    public void NavigateTo(NavigationState newState, object? data = null)
    {
        var oldState = GetCurrentState();
        _navigationRepository.NavigateTo(newState, data);

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.NavigationState,
            DataChangedEventArgs<object>.Updated("navigation_state", oldState, newState));
    }

    /// <summary>
    /// Gets the data associated with the current navigation state
    /// </summary>
    /// <returns>Data object or null if no data</returns>
    public object? GetCurrentStateData()
    {
        return _navigationRepository.GetCurrentStateData();
    }

    /// <summary>
    /// Gets the current navigation state
    /// </summary>
    /// <returns>Current navigation state</returns>
    public NavigationState GetCurrentState()
    {
        return _navigationRepository.GetCurrentState();
    }

    /// <summary>
    /// Checks if back navigation is possible
    /// </summary>
    /// <returns>True if there is a previous state to navigate back to</returns>
    public bool CanNavigateBack()
    {
        return _navigationRepository.CanNavigateBack();
    }

    /// <summary>
    /// Checks if the last navigation occurred via Back (Pop)
    /// </summary>
    /// <returns>True if last navigation was a Back operation</returns>
    public bool IsLastNavigationBack => _navigationRepository.IsLastNavigationBack;

    /// <summary>
    /// Navigates to the previous state if possible
    /// </summary>
    public void NavigateBack()
    {
        var oldState = GetCurrentState();
        _navigationRepository.NavigateBack();
        var newState = GetCurrentState();

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.NavigationState,
            DataChangedEventArgs<object>.Updated("navigation_state", oldState, newState));
    }

    /// <summary>
    /// Clears all navigation history and navigates to a specific destination
    /// </summary>
    /// <param name="destinationState">Destination navigation state to navigate to after clearing history</param>
    public void ClearHistoryAndNavigateTo(NavigationState? destinationState = null)
    {
        var previousState = GetCurrentState();
        _navigationRepository.ClearHistoryAndNavigateTo(destinationState);
        var currentState = GetCurrentState();

        if (previousState != currentState)
        {
            TriggerCallbacks(RepositoryCallbackType.NavigationState,
                DataChangedEventArgs<object>.Updated("navigation_state", previousState, currentState));
        }

        Logger.I($"[ClearHistoryAndNavigateTo] Navigation History cleared and Navigated to {destinationState}");
    }

    // ==================== ROOM MANAGEMENT ====================
    /// <summary>
    /// Gets all available rooms
    /// </summary>
    /// <returns>Array of all rooms</returns>
    public Classroom[]? GetAllRooms()
    {
        return _roomRepository?.GetAllRooms() ?? null;
    }

    /// <summary>
    /// Sets the complete list of available rooms (replaces all existing rooms)
    /// </summary>
    /// <param name="rooms">Array of rooms to set</param>
    public void SetAllRooms(Classroom[] rooms)
    {
        // Copy room information for each room, preserving existing order if available
        var oldRooms = GetAllRooms();
        foreach (var r in rooms)
            CopyRoomById(r.Id.ToString(), r);

        TriggerCallbacks(RepositoryCallbackType.ClassroomData,
            DataChangedEventArgs<object>.Updated("all_rooms", oldRooms, rooms));
    }

    /// <summary>
    /// Gets room information by room ID
    /// </summary>
    /// <param name="roomId">Room ID to search for</param>
    /// <returns>Room object or null if not found</returns>
    public Classroom? GetRoomById(string roomId)
    {
        return _roomRepository.GetRoomById(roomId);
    }

    /// <summary>
    /// Sets room information for a specific room ID
    /// </summary>
    /// <param name="roomId">Room ID to set</param>
    /// <param name="classroom">Room data to assign</param>
    public void SetRoomById(string roomId, Classroom classroom)
    {
        var prevClassroom = GetRoomById(roomId);
        _roomRepository.SetRoomById(roomId, classroom);

        if (classroom != null)
        {
            // Cachce ClassroomName in notices storage
            if (prevClassroom == null || prevClassroom.Name != classroom.Name)
            {
                _studentNoticesRepository.UpdateClassroomName(roomId, classroom.Name);
            }
        }

        // Trigger multiple callbacks using enum types with consolidated naming
        TriggerCallbacks(RepositoryCallbackType.ClassroomData,
            DataChangedEventArgs<object>.Updated(roomId, prevClassroom, classroom));

        TriggerCallbacks(RepositoryCallbackType.SingleClassroomUpdate,
            DataChangedEventArgs<object>.Updated(roomId, prevClassroom, classroom));

        TriggerCallbacks(RepositoryCallbackType.NoticeData,
            DataChangedEventArgs<object>.Updated(roomId, null, classroom));
    }

    public void CopyRoomById(string roomId, Classroom classroom)
    {
        // If doesn't exist, Add
        var prevClassroom = GetRoomById(roomId);
        if (prevClassroom == null)
        {
            _roomRepository.SetRoomById(roomId, classroom);
            return;
        }
        // Copy all items to current Classroom, preserving DisplayOrder
        var n = prevClassroom.CopyWith(
            name: classroom.Name,
            description: classroom.Description,
            icon: classroom.Icon,
            iconBgColor: classroom.IconBgColor,
            status: classroom.status);

        _roomRepository.SetRoomById(roomId, n);
    }

    /// <summary>
    /// Removes the specified room by ID from the collection
    /// </summary>
    /// <param name="roomId">Room ID to find and remove from the collection</param>
    public void RemoveRoomById(string roomId)
    {
        var prevClassroom = GetRoomById(roomId);
        _roomRepository.RemoveRoomById(roomId);

        // Remove cached ClassroomNotices
        ClearNotices(roomId);

        TriggerCallbacks(RepositoryCallbackType.ClassroomData,
            DataChangedEventArgs<object>.Removed(roomId, prevClassroom));
    }

    /// <summary>
    /// Gets all rooms that are currently active (not started, in progress, or locked)
    /// </summary>
    /// <returns>Array of active rooms</returns>
    public Classroom[] GetActiveRooms()
    {
        return _roomRepository.GetActiveRooms();
    }

    /// <summary>
    /// Gets rooms by status filter
    /// </summary>
    /// <param name="status">Status to filter by</param>
    /// <returns>Array of rooms with the specified status</returns>
    public Classroom[] GetRoomsByStatus(string status)
    {
        return _roomRepository.GetRoomsByStatus(status);
    }

    /// <summary>
    /// Searches rooms by name or description
    /// </summary>
    /// <param name="searchText">Case insensitive search text</param>
    /// <returns>Array of rooms matching the search criteria</returns>
    public Classroom[] SearchRooms(string searchText)
    {
        return _roomRepository.SearchRooms(searchText);
    }

    /// <summary>
    /// Clears all room data from the cache
    /// </summary>
    /// <returns>True if cache was cleared</returns>
    public bool ClearAllRooms()
    {
        var oldRooms = GetAllRooms();
        var cleared = _roomRepository.ClearAllRooms();

        if (cleared)
        {
            TriggerCallbacks(RepositoryCallbackType.ClassroomData,
                DataChangedEventArgs<object>.Removed("all_rooms", oldRooms));
        }

        return cleared;
    }

    public void SaveRoomOrder(List<Classroom> rooms)
    {
        var array = rooms.OrderBy(r => r.DisplayOrder).ToArray();
        _roomRepository.SetAllRooms(array);

        // Build orderMap only from explicitly passed rooms (actual drag reorder).
        // Do NOT iterate GetAllRooms() — newly joined rooms may not have DisplayOrder set yet
        // and would incorrectly receive order=0, stealing first position from the actual expected first room.
        var orderMap = new Dictionary<string, int>();
        for (int i = 0; i < array.Length; i++) orderMap[array[i].Id.ToString()] = i;
        _roomRepository.SaveRoomOrderPersisted(orderMap);
        Logger.I($"[Repository] SaveRoomOrder persisted: [{string.Join(", ", orderMap.Select(kv => $"{Logger.MaskId(kv.Key)}={kv.Value}"))}] | Full array: [{string.Join(", ", array.Select(r => $"{Logger.MaskName(r.Name)}(order={r.DisplayOrder})"))}]");

        // Trigger repository callback
        TriggerCallbacks(RepositoryCallbackType.ClassroomData,
            DataChangedEventArgs<object>.Updated("all_rooms", null, array));
    }

    public void SaveRoomOrderPersisted(Dictionary<string, int> orderMap)
    {
        _roomRepository.SaveRoomOrderPersisted(orderMap);
    }

    public Dictionary<string, int> GetRoomOrderPersisted()
    {
        return _roomRepository?.GetRoomOrderPersisted() ?? new Dictionary<string, int>();
    }

    public void ClearRoomOrderPersisted()
    {
        _roomRepository?.ClearRoomOrderPersisted();
    }

    // ==================== NOTICE MANAGEMENT ====================

    /// <summary>
    /// Sets the notices for a specific room
    /// </summary>
    public void SetNoticesForRoom(string roomId, Notice[]? notices)
    {
        // Trigger callback for notices
        var oldNotices = _studentNoticesRepository.GetNoticesForRoom(roomId);
        _studentNoticesRepository.SetNoticesForRoom(roomId, notices);
        var newNotices = _studentNoticesRepository.GetNoticesForRoom(roomId);
        
        TriggerCallbacks(RepositoryCallbackType.NoticeData,
            DataChangedEventArgs<object>.Updated(roomId, oldNotices, newNotices));
    }

    /// <summary>
    /// Gets the notices for a specific room
    /// </summary>
    public Notice[]? GetNoticesForRoom(string roomId)
    {
        return _studentNoticesRepository.GetNoticesForRoom(roomId);
    }

    public void SetGroupsForClassroom(string classroomId, Group[] groups)
    {
        var oldGroups = GetGroupsForClassroom(classroomId);
        _roomRepository!.SetGroupsForClassroom(classroomId, groups);
        TriggerCallbacks(RepositoryCallbackType.GroupData,
            DataChangedEventArgs<object>.Updated(classroomId, oldGroups, groups));
    }

    public Group[]? GetGroupsForClassroom(string classroomId)
    {
        return _roomRepository!.GetGroupsForClassroom(classroomId);
    }

    public Group? GetMyGroupForClassroom(string classroomId, string userId)
    {
        return _roomRepository!.GetMyGroupForClassroom(classroomId, userId);
    }

    // ==================== USER MANAGEMENT ====================
    /// <summary>
    /// Sets the current user's authentication data. This method now also persists data
    /// to the throw-away SQLite store used for post-crash recovery.
    /// </summary>
    public void SetUserInfo(UserInfo? userInfo)
    {
        var oldUserInfo = GetUserInfo();

        // Set last login time for persistent storage
        if (userInfo != null)
        {
            userInfo.LastLogin = DateTime.Now.ToString("o");
        }

        // Keep InMemory store in sync (keeps UI behavior unchanged)
        _userRepository!.SetUserInfo(userInfo);

        // Persist to SQLite only when logging in (i.e., a non-null user is provided).
        if (userInfo != null && userInfo.User?.Id != null)
        {
            Logger.I($"[Repository] Persisting login user to SQLite store for user: {Logger.MaskId(userInfo.User.Id)}");
            _sqliteLoginStore!.SetCurrentUserData(userInfo);
            Logger.I($"[Repository] SQLite save (login) - token: {!string.IsNullOrEmpty(userInfo.Tokens?.AccessToken)}, refresh: {!string.IsNullOrEmpty(userInfo.Tokens?.RefreshToken)}, expiration: {(userInfo.Tokens != null ? (TimeSpan?)TimeSpan.FromSeconds(userInfo.Tokens.ExpiresIn) : null)}");
        }

        TriggerCallbacks(RepositoryCallbackType.UserData,
            DataChangedEventArgs<object>.Updated("user_info", oldUserInfo, userInfo));
    }

    /// <summary>
    /// Updates the user's tokens in memory and in the persistent store
    /// </summary>
    public void UpdateUserToken(string id, RefreshTokenResponse refreshTokenResponse)
    {
        var oldUserInfo = GetUserInfo();
        _userRepository!.UpdateUserToken(id, refreshTokenResponse);

        // Update SQLite persistent store
        _sqliteLoginStore!.UpdateUserToken(id, refreshTokenResponse);

        TriggerCallbacks(RepositoryCallbackType.UserData,
            DataChangedEventArgs<object>.Updated("user_info", oldUserInfo, refreshTokenResponse));
    }

    /// <summary>
    /// Gets the current authentication token
    /// </summary>
    /// <returns>Authentication token or empty string if user info not set</returns>
    public string GetAuthToken()
    {
        if (_appRepository == null) return "";
        return _userRepository!.GetAuthToken();
    }

    /// <summary>
    /// Checks if a user is currently logged in with valid data
    /// </summary>
    /// <returns>True if user is logged in with valid data, false otherwise</returns>
    public bool IsUserLoggedIn()
    {
        return _userRepository?.IsUserLoggedIn() ?? false;
    }

    /// <summary>
    /// Gets only the User information (without tokens)
    /// </summary>
    /// <returns>User object containing only user information</returns>
    public User? GetCurrentUser()
    {
        return _userRepository?.GetCurrentUser() ?? null;
    }

    public UserDetailResponse? GetUserDetailById(string userId)
    {
        return _userRepository?.GetUserDetailById(userId);
    }

    public void SetUserDetailById(string userId, UserDetailResponse? userDetail)
    {
        _userRepository?.SetUserDetailById(userId, userDetail);
    }

    // ==================== WINDOW STATE MANAGEMENT ====================

    /// <summary>
    /// Gets the current window state
    /// </summary>
    /// <returns>Window state object</returns>
    public WindowState GetWindowStateData()
    {
        return _windowStateRepository.GetWindowStateData();
    }

    /// <summary>
    /// Sets complete window state data
    /// </summary>
    /// <param name="windowState">Window state to set</param>
    public void SetWindowStateData(WindowState windowState)
    {
        var oldState = GetWindowStateData();
        _windowStateRepository.SetWindowStateData(windowState);

        // Trigger callback using enum type
        TriggerCallbacks(RepositoryCallbackType.WindowState,
            DataChangedEventArgs<object>.Updated("window_state", oldState, windowState));
    }

    // ==================== APPS MANAGEMENT ====================
    /// <summary>
    /// Gets the list of installed applications (non-blocking)
    /// </summary>
    /// <returns>Array of AppInfo objects or null if not set</returns>
    public AppInfo[]? GetApps()
    {
        if (_appRepository == null) return null;
        return _appRepository.GetApps();
    }

    /// <summary>
    /// Sets the list of installed applications (non-blocking)
    /// </summary>
    /// <param name="apps">Array of AppInfo objects to cache</param>
    public void SetApps(AppInfo[] apps)
    {
        var oldApps = GetApps();
        _appRepository.SetApps(apps);
        TriggerCallbacks(RepositoryCallbackType.AppData,
            DataChangedEventArgs<object>.Updated("apps", oldApps, apps));
    }

    /// <summary>
    /// Checks if apps are cached (non-blocking)
    /// </summary>
    /// <returns>True if apps are cached, false otherwise</returns>
    public bool HasApps()
    {
        return _appRepository.HasApps();
    }

    /// <summary>
    /// Clears all cached applications
    /// </summary>
    public void ClearApps()
    {
        if (_appRepository != null)
        {
            var oldApps = GetApps();
            _appRepository.ClearApps();
            TriggerCallbacks(RepositoryCallbackType.AppData,
                DataChangedEventArgs<object>.Removed("apps", oldApps));
        }
    }

    // ==================== CALLBACK MANAGEMENT ====================

    /// <summary>
    /// Registers a callback action with the specified callback ID and callback type
    /// </summary>
    /// <param name="callbackId">Unique callback identifier to prevent duplicates</param>
    /// <param name="type">Callback type to filter which callbacks are triggered</param>
    /// <param name="callback">Action to execute when specified data changes occur, receives the changed data as parameter</param>
    /// <returns>The callback ID that was registered</returns>
    public string AddCallback(string callbackId, RepositoryCallbackType type, Action<DataChangedEventArgs<object>> callback)
    {
        if (string.IsNullOrEmpty(callbackId))
        {
            throw new ArgumentException("Callback ID cannot be null or empty", nameof(callbackId));
        }

        if (callback == null)
        {
            throw new ArgumentNullException(nameof(callback));
        }

        RemoveCallback(callbackId);

        _callbacks[callbackId] = new CallbackInfo
        {
            Type = type,
            Callback = callback
        };
        Logger.I($"[Repository] AddCallback: registered ID={callbackId}, type={type}, total callbacks={_callbacks.Count}");

        return callbackId;
    }

    /// <summary>
    /// Removes a callback by ID
    /// </summary>
    /// <param name="callbackId">Callback ID to remove</param>
    /// <returns>True if callback was removed</returns>
    public bool RemoveCallback(string callbackId)
    {
        if (string.IsNullOrEmpty(callbackId))
        {
            return false;
        }

        var removed = _callbacks.Remove(callbackId);
        Logger.I($"[Repository] RemoveCallback: ID={callbackId}, removed={removed}, remaining callbacks={_callbacks.Count}");
        return removed;
    }

    /// <summary>
    /// Triggers all registered callbacks of the specified type
    /// </summary>
    /// <param name="type">Callback type to trigger</param>
    /// <param name="eventArgs">Event arguments to pass to callbacks</param>
    private void TriggerCallbacks(RepositoryCallbackType type, DataChangedEventArgs<object> eventArgs)
    {
        var matching = _callbacks.Values.Where(cb => cb.Type == type).Select(cb => cb.Callback).ToList();
        Logger.I($"[Repository] TriggerCallbacks: type={type}, matching callbacks={matching.Count}, total registered={_callbacks.Count}");

        foreach (var callback in matching)
        {
            try
            {
                callback(eventArgs);
            }
            catch (Exception ex)
            {
                Logger.E($"[Repository] Callback execution failed: {ex.Message}");
            }
        }
    }

    // ==================== DATA STORE EVENT HANDLERS ====================
    /// <summary>
    /// Sets up event handlers to convert IDataStore events to Repository callbacks
    /// </summary>
    private void SetupDataStoreEventHandlers()
    {
        // Navigation Store
        _navigationStore.DataChanged += (sender, e) => TriggerCallbacks(RepositoryCallbackType.NavigationState, ConvertEventArgs(e));

        // Window State Store
        _windowStateStore.DataChanged += (sender, e) => TriggerCallbacks(RepositoryCallbackType.WindowState, ConvertEventArgs(e));
    }

    /// <summary>
    /// Converts typed DataChangedEventArgs to object-based DataChangedEventArgs
    /// </summary>
    private DataChangedEventArgs<object> ConvertEventArgs<T>(DataChangedEventArgs<T> originalArgs)
    {
        return new DataChangedEventArgs<object>(
            originalArgs.ChangeType,
            originalArgs.Key,
            originalArgs.OldValue,
            originalArgs.NewValue
        );
    }

    // ==================== USER MANAGEMENT ====================
    /// <summary>
    /// Clears the current user's authentication data
    /// </summary>
    public void ClearUserInfo()
    {
        _userRepository!.ClearUserInfo();

        // Clear SQLite persistent store
        if (_sqliteLoginStore != null)
        {
            _sqliteLoginStore.ClearCurrentUserData();
        }
    }

    // ==================== SETTINGS MANAGEMENT (Simplified) ====================
    /// <summary>
    /// Saves all settings
    /// </summary>
    /// <param name="settings">Complete settings object to save</param>
    public void SaveSettings(Settings settings)
    {
        _settingsRepository!.SaveSettings(settings);
    }

    /// <summary>
    /// Gets the current settings
    /// </summary>
    /// <returns>Current settings or null if not set</returns>
    public Settings? GetSettings()
    {
        return _settingsRepository?.GetSettings() ?? null;
    }

    /// <summary>
    /// Clears all cached data from repositories
    /// </summary>
    public void ClearAll()
    {
        ClearLivekitTokenData();
        ClearAllRooms();
        ClearRoomOrderPersisted();
        ClearApps();
        ClearUserInfo();
        ClearNotices(null);
        
        ClearHistoryAndNavigateTo(NavigationState.ConnectivityDoctor);
    }

    /// <summary>
    /// Reinitializes the database for a specific user
    /// </summary>
    /// <param name="userData">Logged-in user info</param>
    public void ReinitializeDatabaseForUser(UserInfo? userData)
    {
        var dbName = userData?.User.Id;
        if (string.IsNullOrEmpty(dbName))
        {
            Logger.I($"[Repository] Cannot reinitialize database: dbName is null or empty");
            return;
        }

        try
        {
            Logger.I($"[Repository] Reinitializing database for: {Logger.MaskId(dbName)}");

            // 1. Dispose old stores
            DisposeStores();

            // 2. Reinitialize stores and repositories
            InitStoresRepos(dbName);

            Logger.I($"[Repository] Database reinitialized successfully for: {Logger.MaskId(dbName)}");
        }
        catch (Exception ex)
        {
            Logger.I($"[Repository] Failed to reinitialize database for {Logger.MaskId(dbName)}: {ex.Message}");
            throw;
        }
    }

    private void DisposeStores()
    {
        _roomOrderStore?.Dispose();
        _recentSearchesStore?.Dispose();
        _settingsStore?.Dispose();
        _userStore?.Dispose();
        _studentNoticesStore?.Dispose();
    }

    private void InitStoresRepos(string dbName)
    {
        // Create in-memory data stores (without navigation - navigation stays global)
        _liveKitStore = new LiveKitTokenDataStore();
        _roomStore = new RoomDataStore();
        _roomOrderStore = new RoomOrderDataStore(dbName);
        _appStore = new AppInfoDataStore();
        _userStore = new Database.SQLiteStore.UserDataStore(dbName);
        _settingsStore = new SettingsDataStore(dbName);
        _recentSearchesStore = new RecentSearchesDataStore(dbName);
        _deviceControlClassDataStore = new DeviceControlClassDataStore();
        _studentNoticesStore = new StudentNoticesDataStore(dbName);

        // Create new repository instances(navigation stays global)
        _livekitRepository = new LivekitRepository(_liveKitStore);
        _appRepository = new AppRepository(_appStore);
        _roomRepository = new RoomRepository(_roomStore, _roomOrderStore);
        _userRepository = new UserRepository(_userStore);
        
        _settingsRepository = new SettingsRepository(_settingsStore);
        _recentSearchesRepository = new RecentSearchesRepository(_recentSearchesStore);
        _controlClassDataRepository = new DeviceControlClassDataRepository(_deviceControlClassDataStore);
        _studentNoticesRepository = new StudentNoticesRepository(_studentNoticesStore);
    }

    // ==================== RECENT SEARCHES MANAGEMENT ====================
    public RecentSearches? GetRecentSearches()
    {
        return _recentSearchesRepository.GetRecentSearches();
    }

    public void ClearRecentSearches()
    {
        _recentSearchesRepository.ClearRecentSearches();
    }

    public void AddSearch(string searchItem)
    {
        _recentSearchesRepository.AddSearch(searchItem);
    }

    public void RemoveSearch(string searchItem)
    {
        _recentSearchesRepository.RemoveSearch(searchItem);
    }

    public ClassroomNotices[] GetAllNotices()
    {
        return _studentNoticesRepository.GetAllNotices();
    }

    public void SetAllNotices(ClassroomNotices[] notices)
    {
        var oldNotices = GetAllNotices();
        _studentNoticesRepository.SetAllNotices(notices);
        TriggerCallbacks(RepositoryCallbackType.NoticeData,
            DataChangedEventArgs<object>.Updated("student_notices", oldNotices, notices));
    }

    public bool HasNotices()
    {
        return _studentNoticesRepository.HasNotices();
    }

    public void ClearNotices(string? roomId)
    {
        var oldNotices = GetAllNotices();
        _studentNoticesRepository.ClearNotices(roomId);
        
        TriggerCallbacks(RepositoryCallbackType.NoticeData,
            DataChangedEventArgs<object>.Removed("student_notices", oldNotices));
    }

    public void UpdateClassroomName(string roomId, string newClassroomName)
    {
        _studentNoticesRepository.UpdateClassroomName(roomId, newClassroomName);
    }

    /// <summary>
    /// Checks if the current user's token is expired
    /// </summary>
    public bool IsTokenExpired()
    {
        return _sqliteLoginStore!.IsTokenExpired();
    }

    public DeviceControlClassData? GetDeviceControlClassData()
    {
        return _controlClassDataRepository?.GetDeviceControlClassData();
    }

    public void SetDeviceControlClassData(DeviceControlClassData data)
    {
        var oldData = GetDeviceControlClassData();
        _controlClassDataRepository.SetDeviceControlClassData(data);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("device_control_class_data", oldData, data));
    }

    public ScreenShareRequestState GetAskForShareState()
    {
        return _controlClassDataRepository.GetAskForShareState();
    }

    public void SetAskForShareState(ScreenShareRequestState state)
    {
        var oldState = GetAskForShareState();
        _controlClassDataRepository.SetAskForShareState(state);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("ask_for_share_state", oldState, state));
    }

    public AskToLeaveRequestState GetAskToLeaveState()
    {
        return _controlClassDataRepository.GetAskToLeaveState();
    }

    public void SetAskToLeaveState(AskToLeaveRequestState state)
    {
        var oldState = GetAskToLeaveState();
        _controlClassDataRepository.SetAskToLeaveState(state);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("ask_to_leave_state", oldState, state));
    }

    public void clearDeviceControlClassDate()
    {
        var lastdeviceControlClassData = GetDeviceControlClassData();
        _controlClassDataRepository.clearDeviceControlClassDate();
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Removed("device_control_class_data", lastdeviceControlClassData));
    }

    public void SetIsScreenLockEnable(ControlState enable)
    {
        _controlClassDataRepository.SetIsScreenLockEnable(enable);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("is_screen_lock_enable", null, enable));
    }

    public void SetIsFocusEnable(ControlState enable)
    {
        _controlClassDataRepository.SetIsFocusEnable(enable);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("is_focus_enable", null, enable));
    }

    public string GetScreenSharer()
    {
        return _controlClassDataRepository.GetScreenSharer();
    }

    public void SetScreenSharer(string id)
    {
        var oldId = GetScreenSharer();
        _controlClassDataRepository.SetScreenSharer(id);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("screen_Sharer_id", oldId, id));
    }

    public string GetPendingScreenShareOperationId()
    {
        return _controlClassDataRepository.GetPendingScreenShareOperationId();
    }

    public void SetPendingScreenShareOperationId(string operationId)
    {
        _controlClassDataRepository.SetPendingScreenShareOperationId(operationId);
        TriggerCallbacks(RepositoryCallbackType.ScreenShareStarted,
            DataChangedEventArgs<object>.Updated("pending_screen_share_operation_id", null, operationId));
    }

    public void ClearPendingScreenShareOperationId()
    {
        _controlClassDataRepository.ClearPendingScreenShareOperationId();
    }

    public void SetIsExitBlocked(bool blocked)
    {
        _controlClassDataRepository.SetIsExitBlocked(blocked);
        TriggerCallbacks(RepositoryCallbackType.DeviceControlClassData,
            DataChangedEventArgs<object>.Updated("is_exit_blocked", null, blocked));
    }

    public bool GetIsExitBlocked()
    {
        return _controlClassDataRepository.GetIsExitBlocked();
    }

    public bool GetIsTeacherInitiatedShare()
    {
        return _controlClassDataRepository.GetIsTeacherInitiatedShare();
    }

    public void SetIsTeacherInitiatedShare(bool value)
    {
        _controlClassDataRepository.SetIsTeacherInitiatedShare(value);
    }

    public void TriggerTimerExtendCallback(string classId, int extensionMinutes)
    {
        // Get the classroom and update its duration
        var classroom = GetRoomById(classId);
        if (classroom == null)
        {
            Logger.W($"[Repository] TriggerTimerExtendCallback: Room not found for classId={classId}");
            return;
        }

        // Update the classroom with new duration
        classroom.ClassDurationMinutes += extensionMinutes;
        _roomRepository!.SetRoomById(classId, classroom);

        // Trigger callback to notify all registered callbacks
        TriggerCallbacks(RepositoryCallbackType.ClassroomData,
            DataChangedEventArgs<object>.Updated(classId, null, classroom));
            Logger.I($"[Repository] TriggerTimerExtendCallback: Updated to {classroom.ClassDurationMinutes}m (+{extensionMinutes}m) for class {classId}");
        }   

        // ==================== ENVIRONMENT MANAGEMENT ====================
        public string GetEnvironment()
        {
            return _environmentStore?.GetEnvironment() ?? "Prod";
        }

        public void SetEnvironment(string environment)
        {
            _environmentStore?.SaveEnvironment(environment);
            Logger.I($"[Repository] Environment set to: {environment}");
        }

        /// <summary>
        /// Information about a registered callback
        /// </summary>
        private class CallbackInfo
        {
            public RepositoryCallbackType Type { get; set; }
            public Action<DataChangedEventArgs<object>> Callback { get; set; } = null!;
    }
}
