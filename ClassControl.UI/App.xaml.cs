using System.Text;
using ClassControl.ClassControl_UI_XamlTypeInfo;
using ClassControl.Business;
using ClassControl.Common;
using ClassControl.CommonUtils;
using ClassControl.CommonUtils.Background;
using ClassControl.CommonUtils.Dialog;
using ClassControl.CommonUtils.Helpers;
using ClassControl.CommonUtils.Locking;
using ClassControl.CommonUtils.Notification;
using ClassControl.CommonUtils.Toast;
using ClassControl.CommonUtils.Tray;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Interaction;
using ClassControl.Provider;
using ClassControl.UI.CommonUtils;
using Database;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Resources;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.Windows.AppLifecycle;
using Samsung.OneUI.WinUI.Controls;
using WinUIEx;
using Windows.ApplicationModel.Core;
using Windows.Globalization;
using System.Runtime.ExceptionServices;
using UIElement = Microsoft.UI.Xaml.UIElement;

namespace ClassControl
{
    public partial class App : Microsoft.UI.Xaml.Application
    {
        private TrayService _trayService;
        public static MainWindow MainWindowRef { get; private set; }
        public static UIElement AppTitlebar { get; set; }

        private readonly ResourceLoader _resourceLoader;

        public App()
        {
            // Ensure a language is set to prevent WinUI's FlowDirectionConverter crashing on "" culture
            try
            {
                var currentLang = ApplicationLanguages.PrimaryLanguageOverride;
                Logger.I($"[App][Language] PrimaryLanguageOverride before constructor logic: '{currentLang}'");

                if (string.IsNullOrEmpty(currentLang))
                {
                    // Ensure Korean is active only if no language was explicitly chosen.
                    ApplicationLanguages.PrimaryLanguageOverride = "ko-KR";
                    Logger.I($"[App][Language] PrimaryLanguageOverride was empty — applied Korean default ('ko-KR')");
                }

                // Log what ApplicationLanguages reports post-init (this is what WinUI's FlowDirectionConverter will read)
                Logger.I($"[App][Language] ApplicationLanguages.Languages[0]: '{ApplicationLanguages.Languages[0]}'");
            }
            catch (Exception ex)
            {
                Logger.E($"[App] Failed to set primary language override: {ex.Message}");
            }

            InitializeComponent();

            // 시스템 정보 로깅
            CommonUtils.SystemInfoLogger.LogSystemInfo();

            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
            UnhandledException += OnUnhandledException;

            _resourceLoader = new ResourceLoader();
        }

        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Logger.E("First Exception " + e.Exception.Message);
            Logger.E("First Exception " + e.Exception.StackTrace);
        }

        private void OnUnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            var exception = e.Exception;
            var logBuilder = new StringBuilder();

            logBuilder.AppendLine("========== UNHANDLED EXCEPTION START ==========");
            logBuilder.AppendLine($"[Exception] {e}");
            logBuilder.AppendLine($"[Time] {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
            logBuilder.AppendLine($"[Type] {exception?.GetType().FullName ?? "Unknown"}");
            logBuilder.AppendLine($"[Message] {exception?.Message ?? "No message"}");
            logBuilder.AppendLine($"[Source] {exception?.Source ?? "Unknown"}");
            logBuilder.AppendLine($"[StackTrace] {exception?.StackTrace ?? "No stack trace"}");

            // Inner Exception 처리
            Exception? innerException = exception?.InnerException;
            var innerLevel = 0;
            while (innerException != null && innerLevel < 5)
            {
                innerLevel++;
                logBuilder.AppendLine($"[Inner Exception {innerLevel}] {innerException.GetType().FullName}: {innerException.Message}");
                logBuilder.AppendLine($"[Inner StackTrace {innerLevel}] {innerException.StackTrace}");
                innerException = innerException.InnerException;
            }

            logBuilder.AppendLine("========== UNHANDLED EXCEPTION END ==========");

            Logger.E(logBuilder.ToString());
            e.Handled = true;
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // 서비스 초기화 (DI 적용)
            InitializeServices();

            // 환경 초기화
            InitializeEnvironment();

            // Restore saved language from settings BEFORE showing any UI.
            // This ensures ResourceLoaded, the UI text, and live language changes all
            // use the correct culture context — eliminating the mixed-language issue.
            RestoreLanguageFromSettings();

            CustomXamlResourceLoader.Current = new XamlResourceLoader();
            MainWindowRef = new MainWindow();

            _trayService = new TrayService(MainWindowRef);

            // Detect whether the app was launched by Windows at login (StartupTask)
            // or manually by the user.
            var activationArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            var isStartupTask = activationArgs.Kind == ExtendedActivationKind.StartupTask;

            if (isStartupTask)
            {
                Logger.I("[App] Launched via StartupTask — starting minimized to tray");

                // Only start minimized if the user is already logged in.
                if (Provider.ServiceProvider.Repository.IsUserLoggedIn())
                {
                    MainWindowRef?.Hide();
                }
                else
                {
                    // No user yet — exit cleanly. Login state is persisted in SQLite,
                    // so the next manual launch (or login) will restore state correctly.
                    Environment.Exit(0);
                }

                return;
            }
            else
            {
                MainWindowRef.Activate();
            }

            // Process any pending push notification that launched the app (killed state)
            if (!string.IsNullOrEmpty(Program.PendingPushPayload))
            {
                Logger.I("[App] Processing pending push payload from killed-state launch");
                try
                {
                    Provider.ServiceProvider.WnsNotificationService?.OnPushNotificationReceived(
                        Program.PendingPushPayload, "raw");
                }
                catch (Exception ex)
                {
                    Logger.E($"[App] Error processing pending push payload: {ex.Message}");
                }

                Program.PendingPushPayload = null;
            }

            // 앱 시작 시 업데이트 체크
            CheckForUpdatesAsync();

            // 네트워크 연결 모니터링 초기화 (앱 시작 시 1회만)
            var networkDialogService = Provider.ServiceProvider.Instance?.GetService(typeof(INetworkDialogService)) as INetworkDialogService;
            networkDialogService?.InitializeNetworkMonitoring();
        }

        /// <summary>
        /// 서비스 초기화 - DatabaseRepository 및 BusinessServices 주입
        /// </summary>
        private void InitializeServices()
        {
            try
            {
                var services = new ServiceCollection();

                // Database 및 Interaction 계층 서비스 의존성 주입
                InitializeDatabaseAndInteractionServices(services);

                // Business 계층 서비스 의존성 주입
                InitializeBusinessServices(services);

                // ServiceProvider 초기화
                InjectServiceProvider(services);

                Logger.I("All services initialized successfully with DI");
            }
            catch (Exception ex)
            {
                Logger.E($"Failed to initialize services: {ex.Message}");
                throw;
            }
        }

        private void InjectServiceProvider(ServiceCollection services)
        {
            global::ClassControl.Provider.ServiceProvider.InitializeServiceProvider(services.BuildServiceProvider());
            Logger.I("ServiceProvider initialized success");
        }

        /// <summary>
        /// 앱 시작 시 업데이트 체크 (설치된 앱에서만 작동)
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            try
            {
                var updateService = Provider.ServiceProvider.Instance?.GetService(typeof(IAppUpdateService)) as IAppUpdateService;
                if (updateService == null)
                {
                    Logger.W("[App] Update service not available");
                    return;
                }

                var hasUpdate = await updateService.CheckForUpdateAsync();
                if (hasUpdate)
                {
                    Logger.I("[App] Update available, showing update dialog");
                    MainWindowRef?.DispatcherQueue.TryEnqueue(async () =>
                    {
                        try
                        {
                            await ShowUpdateDialogAsync(updateService);
                        }
                        catch (Exception ex)
                        {
                            Logger.E($"[App] Error in update dialog dispatch: {ex.Message}");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[App] Error checking for updates: {ex.Message}");
            }
        }

        /// <summary>
        /// 업데이트 다이얼로그 표시
        /// </summary>
        private async Task ShowUpdateDialogAsync(IAppUpdateService updateService)
        {
            var xamlRoot = MainWindowRef?.Content?.XamlRoot;
            if (xamlRoot == null)
                return;

            OneUIDialog dialog = null;
            try
            {
                var latestVersion = updateService.LatestServerVersion;

                dialog = new OneUIDialog
                {
                    XamlRoot = xamlRoot,
                    Content = _resourceLoader.GetString("DREAM_SCLS_BODY_A_NEW_VERSION_IS_AVAILABLE"),
                    Action1ButtonText = _resourceLoader.GetString("DREAM_SCLS_BUTTON_UPDATE_48"),
                };

                var result = await dialog.ShowAsync();

                if (result == OneUIContentDialogResult.Primary)
                {
                    Logger.I("[App] User chose to update, navigating to update progress page...");

                    // 업데이트 진행 페이지로 네비게이션
                    Provider.ServiceProvider.Repository.NavigateTo(NavigationState.UpdateProgress);
                }
                else
                {
                    Logger.I("[App] User chose to skip update");
                    Exit();
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[App] Error showing update dialog: {ex.Message}");
            }
            finally
            {
                dialog?.Hide();
            }
        }

        /// <summary>
        /// Database 및 Interaction 계층 서비스 초기화
        /// </summary>
        private void InitializeDatabaseAndInteractionServices(ServiceCollection services)
        {
            // Database 계층 서비스 초기화 (Repository는 Scoped로 등록)
            services.AddDatabaseRepository();
            services.AddInteractionServices();
            Logger.I("ServiceProvider initialized with Database Repository and HTTP Services");
        }

        /// <summary>
        /// 비즈니스 서비스 초기화
        /// </summary>
        private void InitializeBusinessServices(ServiceCollection services)
        {
            // Business 계층 서비스들을 주입
            services.AddBusinessServices();

            // Common 계층 서비스들도 등록해야 함 (Business에서 사용하기 때문에)
            services.AddSingleton<IToastService, ToastService>();
            services.AddSingleton<INetworkDialogService, NetworkDialogService>();
            services.AddSingleton<IWindowRestoreService, WindowRestoreService>();
            services.AddSingleton<IInAppNotificationService, InAppNotificationService>();
            services.AddSingleton<ILockScreenWindowService, LockScreenWindowService>();
            services.AddSingleton<IDispactcherQueue, UIDispatcherQueue>();
            Logger.I("Business Services initialized successfully with DI");
        }

        /// <summary>
        /// 환경 초기화 (SQLite에서 저장된 환경 복구)
        /// </summary>
        private void InitializeEnvironment()
        {
            try
            {
                var environment = Provider.ServiceProvider.Repository.GetEnvironment();
                ClassControl.Interaction.Constants.ServerConstants.SetEnvironment(environment);
                Logger.I($"[App] Environment initialized to: {environment}");
            }
            catch (Exception ex)
            {
                Logger.E($"[App] Failed to initialize environment: {ex.Message}");
            }
        }

        /// <summary>
        /// Restore saved language from SQLite settings into ApplicationLanguages.PrimaryLanguageOverride.
        ///
        /// WHY THIS IS NECESSARY:
        /// ResourceLoader caches strings at GetString() time, binding the culture at app startup.
        /// If we restore the language AFTER all pages are constructed, any string loaded via
        /// ResourceLoader will have the culture from app startup (Korean default), while pages
        /// subscribing to LanguageChanged will have the culture after our change — causing a mix.
        ///
        /// FIX: Apply the language BEFORE CustomXamlResourceLoader is assigned and before any page
        /// is constructed, so every ResourceLoader.GetString() call uses the correct culture.
        /// </summary>
        private void RestoreLanguageFromSettings()
        {
            try
            {
                // GetSettings() non-destructively returns the DB record (no defaults-filling like Repository.Settings).
                var settings = Provider.ServiceProvider.Repository.GetSettings();
                if (settings == null)
                {
                    Logger.I("[App][Language] No settings found (first launch or not logged in). Skipping.");
                    return;
                }

                var langCode = global::ClassControl.Domain.Enums.Classroom.SettingStatus.LanguageStatusHelper.GetCultureCode(settings.Language);
                var currentLang = ApplicationLanguages.PrimaryLanguageOverride;
                
                Logger.I($"[App][Language] RestoreLanguageFromSettings — SQLite saved: {settings.Language} ('{langCode}')");
                Logger.I($"[App][Language] RestoreLanguageFromSettings — Current PrimaryLanguageOverride: '{currentLang}'");

                if (!string.IsNullOrEmpty(langCode) && !string.Equals(currentLang, langCode, StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationLanguages.PrimaryLanguageOverride = langCode;
                    Logger.I($"[App][Language] PrimaryLanguageOverride updated to '{langCode}'.");
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[App][Language] Failed to restore language from settings: {ex.Message}");
            }
        }
    }
}
