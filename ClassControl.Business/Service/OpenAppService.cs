/*
 * Discovers installed apps, launches them and tracks their windows for class control. Discovery
 * runs the native UWP and Win32 discovery tasks, merges the results, drops duplicates by path or
 * name, and caches the list in the repository when that repository implements IAppRepository.
 * GetApp then matches ids against that cache. LaunchAppAsync runs the native launch task and
 * replaces a handle that is not a usable top-level window. When no window comes back, it searches
 * running processes by package family name or window title, then applies window policies and
 * starts the optional title bar click blocker. Launched apps are kept in an in-memory map from app
 * id to window handle and process id, and an exit handler relaunches the app that is set in focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.NativeTask.OpenApp;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// All tracking state lives in _openedApps and _focusAppId on this instance. Callers that
    /// expect one shared record of opened apps and one focused app must therefore use the same
    /// instance.
    /// </summary>
    public class OpenAppService : IOpenAppService
    {
        private readonly IRepository _repository;
        private readonly INativeTaskFactory _taskFactory;
        private readonly INativeUseCaseFactory _nativeUseCaseFactory;
        private readonly IWindowPolicyService _windowPolicyService;
        /// <summary>
        /// Optional. When it is null, LaunchAppAsync logs a warning and skips the click blocker,
        /// but still applies window policies.
        /// </summary>
        private readonly ITitleBarClickBlockerService? _titleBarClickBlockerService;
        /// <summary>
        /// Holds the app id whose process exit triggers a relaunch in the Exited handler that
        /// StartProcess registers. That handler can run on another thread than the one that calls
        /// SetOpenAppInFocus, which is why the field is volatile.
        /// </summary>
        private volatile string? _focusAppId;

        // for uwp apps
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPackageFamilyName(IntPtr hProcess, ref uint packageFamilyNameLength, StringBuilder packageFamilyName);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Callback for EnumWindows. Returning false stops the enumeration, and returning true
        /// moves on to the next top-level window.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        // keep track of open apps window handle
        private readonly Dictionary<string, (IntPtr, int)> _openedApps = new();

        /// <summary>
        /// Only repository and taskFactory are null-checked. The use case factory and the window
        /// policy service are stored as given, and they are used later in StartProcess and
        /// LaunchAppAsync.
        /// </summary>
        public OpenAppService(
            IRepository repository,
            INativeTaskFactory taskFactory,
            INativeUseCaseFactory nativeUseCaseFactory,
            IWindowPolicyService windowPolicyService,
            ITitleBarClickBlockerService? titleBarClickBlockerService = null)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _taskFactory = taskFactory ?? throw new ArgumentNullException(nameof(taskFactory));
            _nativeUseCaseFactory = nativeUseCaseFactory;
            _windowPolicyService = windowPolicyService;
            _titleBarClickBlockerService = titleBarClickBlockerService;
        }

        /// <summary>
        /// Returns the cache without rediscovering whenever HasCachedApps is true, so newly
        /// installed apps appear only after ClearCachedApps. Otherwise UWP results are added before
        /// Win32 ones. Because the grouping keeps the first app for each key, a UWP entry wins over
        /// a Win32 entry with the same Path, or with the same Name when Path is null.
        /// </summary>
        public async Task<AppInfo[]> DiscoverAllAppsAsync()
        {
            // Return cached apps if available
            if (HasCachedApps())
            {
                return GetCachedApps();
            }

            var allApps = new List<AppInfo>();

            // Discover UWP apps
            var uwpApps = await DiscoverUWPAppsAsync();
            // Both discovery methods catch their own exceptions and return an empty array, so a
            // failing discovery simply adds nothing here.
            if (uwpApps != null)
            {
                allApps.AddRange(uwpApps);
            }

            // Discover Win32 apps
            var win32Apps = await DiscoverWin32AppsAsync();
            if (win32Apps != null)
            {
                allApps.AddRange(win32Apps);
            }

            // Remove duplicates
            var uniqueApps = allApps
                .GroupBy(app => app.Path ?? app.Name)
                .Select(group => group.First())
                .ToArray();

            // Cache the discovered apps
            SetCachedApps(uniqueApps);

            return uniqueApps;
        }

        /// <summary>
        /// Runs the synchronous Execute of the native UWP discovery task on a thread-pool thread,
        /// so the caller is not blocked. Execute gets a fresh object as its input. Any exception,
        /// including one from the factory, yields an empty array without being logged, unlike the
        /// Win32 variant.
        /// </summary>
        public async Task<AppInfo[]> DiscoverUWPAppsAsync()
        {
            try
            {
                var discoveryTask = _taskFactory.GetNativeTask<AppDiscoveryOutput>(NativeTaskType.UWPAppDiscover);
                var result = await Task.Run(() => discoveryTask.Execute(new object(), false));
                return result.Applications?.ToArray() ?? Array.Empty<AppInfo>();
            }
            catch (Exception)
            {
                return Array.Empty<AppInfo>();
            }
        }

        /// <summary>
        /// Same pattern as the UWP discovery, but it logs the number of apps found and logs any
        /// exception before returning an empty array.
        /// </summary>
        public async Task<AppInfo[]> DiscoverWin32AppsAsync()
        {
            try
            {
                var discoveryTask = _taskFactory.GetNativeTask<AppDiscoveryOutput>(NativeTaskType.Win32AppDiscover);
                var result = await Task.Run(() => discoveryTask.Execute(new object(), false));
                var apps = result.Applications?.ToArray() ?? Array.Empty<AppInfo>();
                Logger.I($"[OpenAppService] Discovered {apps.Length} Win32 apps", nameof(DiscoverWin32AppsAsync), "Service\\OpenAppService.cs", 99);
                return apps;
            }
            catch (Exception ex)
            {
                Logger.E($"Error discovering Win32 apps: {ex.Message}", nameof(DiscoverWin32AppsAsync), "Service\\OpenAppService.cs", 106);
                return Array.Empty<AppInfo>();
            }
        }

        /// <summary>
        /// Caching works only when the injected repository also implements IAppRepository.
        /// Otherwise this returns an empty array, HasCachedApps returns false, and Set and Clear do
        /// nothing, so DiscoverAllAppsAsync rediscovers on every call.
        /// </summary>
        public AppInfo[] GetCachedApps()
        {
            return _repository is IAppRepository appRepository
                ? appRepository.GetApps()
                : Array.Empty<AppInfo>();
        }

        public bool HasCachedApps()
        {
            return _repository is IAppRepository appRepository && appRepository.HasApps();
        }

        public void SetCachedApps(AppInfo[] apps)
        {
            if (_repository is IAppRepository appRepository)
            {
                appRepository.SetApps(apps);
            }
        }

        public void ClearCachedApps()
        {
            if (_repository is IAppRepository appRepository)
            {
                appRepository.ClearApps();
            }
        }

        /// <summary>
        /// Looks up a cached app by id. WinUI and UWPWin32 apps match on PackageFamilyName, and
        /// Win32 and Win32Native apps match on "Name|Publisher". For example, Name "Paint2" with
        /// Publisher "Studio" matches id "Paint2|Studio". Apps of any other type never match. An
        /// empty cache throws inside the try, and the catch logs that and returns null, so callers
        /// see null both for a miss and for a missing cache.
        /// </summary>
        public AppInfo GetApp(string id)
        {
            try
            {
                if (!HasCachedApps())
                {
                    throw new Exception("Can't find cached applications");
                }

                AppInfo[] apps = GetCachedApps();

                if (apps == null)
                {
                    return null;
                }

                foreach (AppInfo app in apps)
                {
                    // Type is tested first, so a Win32 app whose PackageFamilyName happens to
                    // equal the id is not matched by PFN. It can only match through its
                    // Name|Publisher form.
                    bool pfnMatch = (app.Type == AppType.WinUI || app.Type == AppType.UWPWin32)
                        && id == app.PackageFamilyName;
                    bool win32Match = (app.Type == AppType.Win32 || app.Type == AppType.Win32Native)
                        && id == $"{app.Name}|{app.Publisher}";

                    if (pfnMatch || win32Match)
                    {
                        return app;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.E($"Error Matching app: {ex.Message}", nameof(GetApp), "Service\\OpenAppService.cs", 174);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Changes the AppInfo passed in, because Path and possibly Type are overwritten before
        /// launch. The launch runs on a thread-pool thread. The returned handle is checked and, if
        /// needed, replaced by a proper top-level window of the same process. When a process id
        /// comes back, the method registers the exit handler, applies window policies and starts
        /// the click blocker. If no window is known at that point, the app is searched for among
        /// running processes.
        /// </summary>
        public async Task<AppLaunchOutput> LaunchAppAsync(AppInfo app)
        {
            try
            {
                // Determine an appropriate path for launching the app
                if (!string.IsNullOrEmpty(app.AppUserModelId))
                {
                    // A set AppUserModelId makes the launch go through the shell AppsFolder path
                    // built from AppId, for example AppId "Pkg!App" gives
                    // shell:AppsFolder\Pkg!App. An Unknown type becomes WinUI. Without it, an
                    // empty Path falls back to Name and an Unknown type becomes Win32. A non-empty
                    // Path is left unchanged.
                    app.Path = $@"shell:AppsFolder\{app.AppId}";
                    if (app.Type == AppType.Unknown) app.Type = AppType.WinUI;
                }
                else if (string.IsNullOrEmpty(app.Path))
                {
                    app.Path = app.Name;
                    if (app.Type == AppType.Unknown) app.Type = AppType.Win32;
                }

                // Get the app launch task
                var launchTask = _taskFactory.GetNativeTask<AppLaunchInput, AppLaunchOutput>(NativeTaskType.AppLaunch);
                var input = new AppLaunchInput { App = app };

                // Launch the app
                var result = await Task.Run(() => launchTask.Execute(input, false));

                // Store the opened app if launch was successful
                if (result.WindowHandle != IntPtr.Zero && !string.IsNullOrEmpty(app.AppId))
                {
                    // Records the raw handle first, so the app is tracked even if the check below
                    // finds no better window. A better window found later overwrites this entry.
                    StoreOpenedApp(app.AppId, result.WindowHandle, result.ProcessId);
                }

                // Validate window handle - if it's not a valid top-level window, try to find one
                IntPtr validWindowHandle = result.WindowHandle;
                // The returned handle may be hidden, destroyed or a child window. In that case the
                // process's windows are enumerated for the first one that passes
                // IsValidTopLevelWindow. If none is found, result keeps the original handle,
                // because only a non-zero, different handle replaces it.
                if (result.WindowHandle != IntPtr.Zero && !IsValidTopLevelWindow(result.WindowHandle))
                {
                    Logger.W($"[OpenAppService]  Window handle {result.WindowHandle} is not a valid top-level window, attempting to find valid handle", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 223);
                    // Try to find a valid top-level window for this process
                    validWindowHandle = FindTopLevelWindowForProcess(result.ProcessId, result.WindowHandle);
                    if (validWindowHandle != IntPtr.Zero && validWindowHandle != result.WindowHandle)
                    {
                        Logger.I($"[OpenAppService]  Found valid top-level window: {validWindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 228);
                        // Update the result and stored app with the valid handle
                        result.WindowHandle = validWindowHandle;
                        if (!string.IsNullOrEmpty(app.AppId))
                        {
                            StoreOpenedApp(app.AppId, result.WindowHandle, result.ProcessId);
                        }
                    }
                }
                // Post-launch work needs a process id. A result with ProcessId 0 is returned as it
                // came from the launch task.
                if (result.ProcessId > 0)
                {
                    Logger.I($"[OpenAppService]  Process launched: PID={result.ProcessId}, WindowHandle={result.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 241);

                    Logger.I($"[OpenAppService] _titleBarClickBlockerService is {(_titleBarClickBlockerService == null ? "NULL" : "registered")}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 242);

                    try
                    {
                        // GetProcessById throws when the launched process has already exited. The
                        // catch below logs that and execution falls through to the discovery
                        // branch, which runs only when no window handle is known.
                        var openProcess = Process.GetProcessById(result.ProcessId);

                        // StartProcess contains no await, so it finishes registering the Exited
                        // handler before returning. The returned task is not awaited here.
                        StartProcess(result.ProcessId, app.AppId);
                        _windowPolicyService.ApplyWindowPolicies(
                            openProcess,
                            true,
                            true,
                            true,
                            result.WindowHandle);

                        Logger.I($"[OpenAppService] Click blocker check: _titleBarClickBlockerService={_titleBarClickBlockerService != null}, WindowHandle={result.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 253);
                        // The blocker needs a non-zero window to attach to. With a zero handle it
                        // is skipped here, and it may still be started for a discovered window in
                        // the branch below.
                        if (_titleBarClickBlockerService != null && result.WindowHandle != IntPtr.Zero)
                        {
                            Logger.I($"[OpenAppService] Starting title bar click blocker for {app.Name}, window {result.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 256);

                            _titleBarClickBlockerService.StartBlocking(result.WindowHandle, openProcess.Id);
                        }
                        else
                        {
                            Logger.W($"[OpenAppService] NOT starting click blocker: service={(_titleBarClickBlockerService == null ? "NULL" : "OK")}, windowHandle={result.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 261);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.W($"[OpenAppService]  Stub launcher process {result.ProcessId} already exited (multi-process app like Chrome). Attempting discovery. Error: {ex.Message}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 266);
                    }

                    // A zero handle here means the launch task returned no window, since the
                    // validation above never replaces a handle with zero. The app is then searched
                    // for by AppId, which can take three scans with one-second pauses between
                    // them.
                    if (result.WindowHandle == IntPtr.Zero)
                    {
                        Logger.I($"[OpenAppService]  Need to discover process: WindowHandle={result.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 272);

                        var discoveredProcess = await DiscoverLaunchedProcessAsync(app);
                        if (discoveredProcess.Process != null)
                        {
                            // Overwrites the launcher's process id and handle, so the caller gets
                            // the process and window that were actually found.
                            result.ProcessId = discoveredProcess.Process.Id;
                            result.WindowHandle = discoveredProcess.WindowHandle;

                            if (!string.IsNullOrEmpty(app.AppId))
                            {
                                // Re-stores the same entry that GetRunningAppHandleAsync may
                                // already have stored on a match. The values are the same, so the
                                // overwrite does no harm.
                                StoreOpenedApp(app.AppId, discoveredProcess.WindowHandle, discoveredProcess.Process.Id);
                            }

                            _windowPolicyService.ApplyWindowPolicies(
                                discoveredProcess.Process,
                                true,
                                true,
                                true,
                                result.WindowHandle
                            );

                            Logger.I($"[OpenAppService] Click blocker check (discovered): _titleBarClickBlockerService={_titleBarClickBlockerService != null}, WindowHandle={discoveredProcess.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 287);
                            if (_titleBarClickBlockerService != null && discoveredProcess.WindowHandle != IntPtr.Zero)
                            {
                                Logger.I($"[OpenAppService] Starting title bar click blocker for {app.Name}, window {discoveredProcess.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 290);

                                _titleBarClickBlockerService.StartBlocking(discoveredProcess.WindowHandle, discoveredProcess.Process.Id);
                            }
                            else
                            {
                                Logger.W($"[OpenAppService] NOT starting click blocker (discovered): service={(_titleBarClickBlockerService == null ? "NULL" : "OK")}, windowHandle={discoveredProcess.WindowHandle}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 295);
                            }

                            Logger.I($"[OpenAppService] Discovered child process {discoveredProcess.Process.Id} with window handle 0x{discoveredProcess.WindowHandle.ToInt64():X8}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 298);
                        }
                        else
                        {
                            Logger.W($"[OpenAppService] Failed to discover child process for app '{app.Name}'", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 302);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.E($"Error launching app '{app?.Name}': {ex.Message}", nameof(LaunchAppAsync), "Service\\OpenAppService.cs", 310);
                // Exceptions are turned into an empty AppLaunchOutput instead of being rethrown.
                // This also covers relaunches started from the Exited handler.
                return new AppLaunchOutput();
            }
        }

        /// <summary>
        /// Overwrites any earlier entry for the same id, so the latest handle and process id win. A
        /// processId of 0 stands for an unknown process, and GetOpenedAppProcessId reports it as
        /// null.
        /// </summary>
        public void StoreOpenedApp(string appId, IntPtr windowHandle, int processId = 0)
        {
            if (string.IsNullOrEmpty(appId))
            {
                Logger.W("OpenAppService: Cannot store app - appId is null or empty", nameof(StoreOpenedApp), "Service\\OpenAppService.cs", 322);
                return;
            }
            _openedApps[appId] = (windowHandle, processId);
        }

        public IntPtr? GetOpenedAppHandle(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                return null;
            }

            // Returns the stored handle even if it is IntPtr.Zero or the window has since closed.
            // Null only means the id is empty, was never stored, or was removed.
            return _openedApps.TryGetValue(appId, out var handle) ? handle.Item1 : null;
        }

        public int? GetOpenedAppProcessId(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                return null;
            }

            // A stored process id of 0 or less is reported as null, the same as a missing entry.
            return _openedApps.TryGetValue(appId, out (IntPtr, int) handle)
                ? (handle.Item2 > 0 ? handle.Item2 : null)
                : null;
        }

        public (IntPtr, int)? GetOpenedAppInfo(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                return null;
            }

            return _openedApps.TryGetValue(appId, out var info) ? info : null;
        }

        /// <summary>
        /// Unlike the other accessors, this one has no empty-id check. A null id makes
        /// Dictionary.Remove throw ArgumentNullException, while an unknown id is ignored.
        /// </summary>
        public void RemoveOpenedApp(string appId)
        {
            _openedApps.Remove(appId);
        }

        public bool IsAppOpened(string appId)
        {
            return !string.IsNullOrEmpty(appId) && _openedApps.ContainsKey(appId);
        }

        /// <summary>
        /// Returns a copy of the current keys, so callers can remove entries while looping over the
        /// result.
        /// </summary>
        public string[] GetOpenedAppIds()
        {
            return _openedApps.Keys.ToArray();
        }

        public void ClearOpenedApps()
        {
            _openedApps.Clear();
        }

        /// <summary>
        /// Sets the single app that the exit handler from StartProcess will relaunch. Passing null
        /// or an empty string turns relaunching off for every app.
        /// </summary>
        public void SetOpenAppInFocus(string appId)
        {
            _focusAppId = appId;
        }

        /// <summary>
        /// Resolves a launched app to a live process through GetRunningAppHandleAsync, then reads
        /// the window's owning process id back with GetWindowThreadProcessId. A successful search
        /// has already stored the app and registered its exit handler. If nothing is found, or the
        /// process exits before GetProcessById runs, the method returns (null, IntPtr.Zero).
        /// </summary>
        private async Task<(Process? Process, IntPtr WindowHandle)> DiscoverLaunchedProcessAsync(AppInfo app)
        {
            Logger.I($"[OpenAppService] DiscoverLaunchedProcessAsync: finding app {app.AppId}", nameof(DiscoverLaunchedProcessAsync), "Service\\OpenAppService.cs", 411);

            // First, try to find the running app by name and PFN
            var processHandle = await GetRunningAppHandleAsync(app.AppId);
            if (processHandle != IntPtr.Zero)
            {
                GetWindowThreadProcessId(processHandle, out var processIdFound);
                try
                {
                    var process = Process.GetProcessById((int)processIdFound);
                    Logger.I($"[OpenAppService] Found app via GetRunningAppHandle: {process.ProcessName} (PID: {processIdFound}) with window 0x{processHandle.ToInt64():X8}", nameof(DiscoverLaunchedProcessAsync), "Service\\OpenAppService.cs", 423);
                    return (process, processHandle);
                }
                catch (Exception ex)
                {
                    Logger.W($"[OpenAppService] Failed to get process from window handle: {ex.Message}", nameof(DiscoverLaunchedProcessAsync), "Service\\OpenAppService.cs", 428);                }
            }

            Logger.W($"[OpenAppService] DiscoverLaunchedProcessAsync could not find process for app '{app.Name}' (AppId: {app.AppId})", nameof(DiscoverLaunchedProcessAsync), "Service\\OpenAppService.cs", 432);
            return (null, IntPtr.Zero);
        }


        /// <summary>
        /// Starts nothing itself. It subscribes to Exited on the process that is already running
        /// with this pid. The cached app list is captured when the handler is registered, so a
        /// relaunch looks up the app among the apps known at that moment. LaunchAppAsync registers
        /// a new handler for each new process, so an app that stays in focus is relaunched every
        /// time it closes.
        /// </summary>
        private async Task StartProcess(int pid, string appid)
        {
            AppInfo[] apps = GetCachedApps();
            try
            {
                Process process = Process.GetProcessById(pid);
                // Exited is raised only when EnableRaisingEvents is true. GetProcessById throws
                // for a pid that has already exited, and the catch below logs that.
                process.EnableRaisingEvents = true;
                process.Exited += async (sender, e) =>
                {
                    Logger.I($" App {appid} process exited.", nameof(StartProcess), "Service\\OpenAppService.cs", 448);
                    // _focusAppId is read when the process exits, not when the handler is
                    // registered. An app that loses focus before closing is therefore not
                    // relaunched.
                    if (!string.IsNullOrEmpty(_focusAppId) && appid == _focusAppId)
                    {
                        // AppId is compared case-insensitively here, while the focus check above
                        // uses ==, which is case-sensitive.
                        var app = apps.FirstOrDefault(app => app.AppId?.Equals(appid, StringComparison.OrdinalIgnoreCase) ?? false);
                        var launchResult = await LaunchAppAsync(app);
                        if (launchResult.WindowHandle != IntPtr.Zero)
                        {
                            // Only a relaunch that produced a window is followed by the
                            // AppFocusCollapsToTaskBar use case, which receives the new window
                            // handle.
                            var task = _nativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.AppFocusCollapsToTaskBar);
                            var param = new NativeUseCaseCommonInput(launchResult.WindowHandle);
                            await task.Execute(param, true);

                        }
                    }
                    else
                    {
                        Logger.I($"App {appid} closed – not relaunching.", nameof(StartProcess), "Service\\OpenAppService.cs", 451);
                    }
                };
            }
            catch (Exception ex)
            {
                Logger.E($"Failed to start {appid}: {ex.Message}", nameof(StartProcess), "Service\\OpenAppService.cs", 497);
            }

        }

        /// <summary>
        /// Keeps only ASCII letters and digits and lower-cases them. For example, "My Notes - Draft
        /// 2" becomes "mynotesdraft2". Null or empty input gives an empty string.
        /// </summary>
        private string CleanString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            return Regex.Replace(input, @"[^a-zA-Z0-9]", "").ToLowerInvariant();
        }

        /// <summary>
        /// Scans running processes up to three times, one second apart, and returns the first
        /// matching window or IntPtr.Zero. Within each scan, a process named powerpnt is returned
        /// at once. Otherwise a process whose package family name equals the whole id matches, and
        /// failing that, one whose cleaned main window title contains the cleaned part of the id
        /// before '|'. A PFN or title match also stores the app under this id and registers its
        /// exit handler.
        /// </summary>
        public async Task<IntPtr> GetRunningAppHandleAsync(string openAppPackageId)
        {
            if (string.IsNullOrWhiteSpace(openAppPackageId))
            {
                Logger.I($"[GetRunningAppHandle] openAppPackageId is null or empty", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 514);
                return IntPtr.Zero;
            }

            int maxRetries = 3;
            int retryDelayMs = 1000;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                Logger.I($"[GetRunningAppHandleAsync] Attempt {attempt}/{maxRetries} for {openAppPackageId}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 523);

                // Extract app name (before | if present)
                string targetName = openAppPackageId.Split('|')[0];
                // For the id "My Notes|Studio", the target is "My Notes" and the cleaned target is
                // "mynotes". An id without '|' is cleaned whole, with characters such as '_' and
                // '.' removed.
                string cleanedTarget = CleanString(targetName);

                Logger.D($"[GetRunningAppHandleAsync] Searching for app: {openAppPackageId} (target name: {targetName}, cleaned: '{cleanedTarget}')", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 530);

                // ApplicationFrameHost is kept even without a main window, because it hosts UWP
                // app windows. The query is lazy, so Count() and the foreach each call
                // Process.GetProcesses again.
                var processes = Process.GetProcesses()
                    .Where(p => p.MainWindowHandle != IntPtr.Zero || p.ProcessName == "ApplicationFrameHost");

                Logger.D($"[GetRunningAppHandleAsync] Found {processes.Count()} running apps to check", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 534);

                foreach (var proc in processes)
                {
                    try
                    {
                        Logger.D($"[GetRunningAppHandleAsync] Checking process: '{proc.ProcessName}' (PID: {proc.Id}), MainWindowTitle: '{proc.MainWindowTitle}'", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 540);

                        // Quick special case: PowerPoint
                        if (proc.ProcessName == "powerpnt")
                        {
                            Logger.I($"[GetRunningAppHandleAsync] PowerPoint match found: {proc.ProcessName} (PID: {proc.Id}), returning handle {proc.MainWindowHandle}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 545);
                            // Returns the PowerPoint main window whatever the target id is,
                            // without storing it or registering an exit handler. The process name
                            // must equal "powerpnt" exactly, with case-sensitive comparison.
                            return proc.MainWindowHandle;
                        }

                        // UWP: check if PFN matches the target AppId (PFN part)
                        string pfn = GetPackageFamilyNameFromProcess(proc);
                        // GetPackageFamilyNameFromProcess returns null for unpackaged processes
                        // and for processes it cannot open, so those go straight to the title
                        // check.
                        if (!string.IsNullOrEmpty(pfn))
                        {
                            Logger.D($"[GetRunningAppHandleAsync] Process {proc.ProcessName} has PFN: {pfn}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 554);
                            // The whole id must equal the PFN, so an id in "Name|Publisher" form
                            // never matches here.
                            if (pfn.Equals(openAppPackageId, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.I($"[GetRunningAppHandleAsync] UWP PFN match: {pfn} == {openAppPackageId} (PID: {proc.Id})", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 558);
                                var windowHandle = proc.MainWindowHandle;
                                if (windowHandle != IntPtr.Zero)
                                {
                                    Logger.I($"[GetRunningAppHandleAsync] Found UWP main window handle: {windowHandle} (0x{windowHandle.ToInt64():X8}) for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 566);
                                    StoreOpenedApp(openAppPackageId, windowHandle, proc.Id);
                                    StartProcess(proc.Id, openAppPackageId);
                                    return windowHandle;
                                }
                                else
                                {
                                    Logger.D($"[GetRunningAppHandleAsync] UWP main window handle is zero, enumerating windows for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 572);
                                    // With no main window, the first visible, non-minimised
                                    // top-level window of the process is used instead.
                                    var enumeratedHandle = FindWindowByProcessId(proc.Id);
                                    if (enumeratedHandle != IntPtr.Zero)
                                    {
                                        Logger.I($"[GetRunningAppHandleAsync] Found UWP window via enumeration: {enumeratedHandle} (0x{enumeratedHandle.ToInt64():X8}) for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 578);
                                        StoreOpenedApp(openAppPackageId, enumeratedHandle, proc.Id);
                                        StartProcess(proc.Id, openAppPackageId);
                                        return enumeratedHandle;
                                    }
                                    else
                                    {
                                        // Execution falls through to the title check for this same
                                        // process before the next process is tried.
                                        Logger.W($"[GetRunningAppHandleAsync] UWP PFN matched but no window found for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 584);
                                        // Continue to next process instead of returning zero
                                    }
                                }
                            }
                            else
                            {
                                Logger.D($"[GetRunningAppHandleAsync] UWP PFN mismatch: {pfn} != {openAppPackageId}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 589);
                            }
                        }
                        else
                        {
                            Logger.D($"[GetRunningAppHandleAsync] Process {proc.ProcessName} (PID: {proc.Id}) has no PFN (likely Win32)", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 594);
                        }

                        // Win32: case-insensitive, space-insensitive substring match on MainWindowTitle
                        string cleanedTitle = CleanString(proc.MainWindowTitle);
                        // An empty cleaned target would be contained in every title, so it is
                        // rejected. Without this check, any process with a main window would
                        // match.
                        if (cleanedTarget.Length > 0 && cleanedTitle.Contains(cleanedTarget, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.I($"[GetRunningAppHandleAsync] Win32 title match: '{cleanedTitle}' contains '{cleanedTarget}' (PID: {proc.Id})", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 602);
                            if (proc.MainWindowHandle != IntPtr.Zero)
                            {
                                Logger.I($"[GetRunningAppHandleAsync] Found Win32 window handle: {proc.MainWindowHandle} (0x{proc.MainWindowHandle.ToInt64():X8}) for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 615);
                                StoreOpenedApp(openAppPackageId, proc.MainWindowHandle, proc.Id);
                                StartProcess(proc.Id, openAppPackageId);
                                return proc.MainWindowHandle;
                            }
                            else
                            {
                                Logger.W($"[GetRunningAppHandleAsync] Win32 title matched but MainWindowHandle is zero for PID {proc.Id}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 622);
                                // Continue to next process instead of returning zero
                            }
                        }
                        else
                        {
                            Logger.D($"[GetRunningAppHandleAsync] Win32 title mismatch: '{cleanedTitle}' does not contain '{cleanedTarget}'", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 627);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one process, such as reading the title of a process
                        // that just exited, is logged, and the scan moves on to the next process.
                        Logger.W($"[GetRunningAppHandleAsync] Error checking process {proc.ProcessName} (PID: {proc.Id}): {ex.Message}", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 632);
                    }
                }

                // No pause follows the last attempt, so a full miss waits two seconds in total
                // plus the scanning time.
                if (attempt < maxRetries)
                {
                    Logger.W($"[GetRunningAppHandleAsync] Attempt {attempt}/{maxRetries} failed for {openAppPackageId}, retrying in {retryDelayMs}ms...", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 639);
                    await Task.Delay(retryDelayMs);
                }
                else
                {
                    // Count() enumerates the process list again here, so the logged number
                    // reflects the processes running at this moment.
                    Logger.W($"[GetRunningAppHandleAsync] All {maxRetries} attempts failed for app: {openAppPackageId} (target: '{cleanedTarget}'). Checked {processes.Count()} processes per attempt.", nameof(GetRunningAppHandleAsync), "Service\\OpenAppService.cs", 644);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Uses the two-call pattern. The first call with a null buffer reports the required length
        /// in characters, including the terminator, and the second call fills the buffer, where a
        /// return of 0 means success. If no length comes back, or Process.Handle throws for a
        /// process that cannot be opened, the result is null.
        /// </summary>
        private string? GetPackageFamilyNameFromProcess(Process proc)
        {
            try
            {
                uint length = 0;
                GetPackageFamilyName(proc.Handle, ref length, null);
                if (length == 0) return null;
                var sb = new StringBuilder((int)length);
                return GetPackageFamilyName(proc.Handle, ref length, sb) == 0 ? sb.ToString() : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the first visible, non-minimised top-level window owned by pid in EnumWindows
        /// order, or IntPtr.Zero. Unlike IsValidTopLevelWindow, it does not check for a parent or
        /// the WS_CHILD style.
        /// </summary>
        private IntPtr FindWindowByProcessId(int pid)
        {
            IntPtr found = IntPtr.Zero;
            EnumWindows((hWnd, lParam) =>
            {
                if (!IsWindowVisible(hWnd) || IsIconic(hWnd)) return true;
                GetWindowThreadProcessId(hWnd, out var wpid);
                if (wpid == (uint)pid)
                {
                    found = hWnd;
                    return false; // stop
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        /// <summary>
        /// Accepts a handle only if it is a live, visible window with no parent and without the
        /// WS_CHILD style bit. GetParent also returns the owner of an owned pop-up window, so owned
        /// pop-ups are rejected too. Minimised windows are accepted, unlike in
        /// FindWindowByProcessId. Each rejection is logged with its reason.
        /// </summary>
        private bool IsValidTopLevelWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                Logger.I($" [ERROR] handler zero", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 735);
                return false;
            }

            if (!NativeMethods.IsWindow(hWnd))
            {
                Logger.I($" [ERROR] handler {hWnd} not a window", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 742);
                return false;
            }

            if (!NativeMethods.IsWindowVisible(hWnd))
            {
                Logger.I($" [ERROR] handler {hWnd} not a visible window", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 750);
                return false;
            }

            var parent = NativeMethods.GetParent(hWnd);
            if (parent != IntPtr.Zero)
            {
                Logger.I($" [ERROR] handler {hWnd} child  window", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 758);
                return false;
            }

            // Check if it's a child window (not a popup or tool window)
            var style = NativeMethods.GetWindowLongPtr(hWnd, NativeMethods.GWL_STYLE);
            // The style is read as a pointer-sized value, and its low 32 bits are tested for
            // WS_CHILD (0x40000000), as the log message names it.
            if (((int)style.ToInt64() & 0x40000000) != 0)
            {
                Logger.I($" [ERROR] handler {hWnd} WS_CHILD  window", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 767);
                return false;
            }

            Logger.I($"  handler {hWnd} normal  window", nameof(IsValidTopLevelWindow), "Service\\OpenAppService.cs", 771);
            return true;
        }

        /// <summary>
        /// Returns the first window owned by processId, in EnumWindows order, that passes
        /// IsValidTopLevelWindow. A non-positive id or no match gives IntPtr.Zero. LaunchAppAsync
        /// adopts the result only when it is non-zero and differs from the handle it already had.
        /// </summary>
        private IntPtr FindTopLevelWindowForProcess(int processId, IntPtr originalHandle)
        {
            if (processId <= 0)
                return IntPtr.Zero;

            IntPtr foundHandle = IntPtr.Zero;

            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                // Stops the enumeration once a window has been found, so later callbacks cannot
                // replace the first match.
                if (foundHandle != IntPtr.Zero)
                    return false;

                NativeMethods.GetWindowThreadProcessId(hWnd, out uint pid);
                if ((int)pid != processId)
                    return true;

                // Validate that this is a proper top-level window
                if (IsValidTopLevelWindow(hWnd))
                {
                    foundHandle = hWnd;
                    return false;
                }

                return true;
            }, IntPtr.Zero);

            return foundHandle;
        }
    }
}
