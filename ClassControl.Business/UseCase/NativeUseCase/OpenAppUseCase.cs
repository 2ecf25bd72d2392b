/*
 * Opens an application by name through a three-step native pipeline: discover installed UWP apps,
 * pick the best match for the requested name, then launch it. ExecuteUseCase runs OpenApp on a
 * thread-pool task and wraps its boolean in a NativeUseCaseOutput. OpenApp reports any failed
 * step, including a thrown exception, as false, and remembers the matched app only after a launch
 * that returns a nonzero process id.
 */
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using ClassControl.Common;
using ClassControl.Domain.Models;
namespace ClassControl.Business.UseCase.NativeUseCase
{
    public class OpenAppUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
    {
        private readonly INativeTask<object, AppDiscoveryOutput> _discoverUWPAppsTask;
        private readonly INativeTask<AppMatchInput, AppMatchOutput> _matchAppTask;
        private readonly INativeTask<AppLaunchInput, AppLaunchOutput> _launchAppTask;
        /// <summary>
        /// Set only after a successful launch and never cleared, so a later failed attempt leaves
        /// the previous app in place; null until the first success.
        /// </summary>
        private AppMatchInfo _lastLaunchedApp;


        public OpenAppUseCase(IRepository repository, INativeTaskFactory nativeTaskFactory) : base(repository, nativeTaskFactory)
        {
            // The three native tasks are resolved once per instance here and reused by every
            // OpenApp call.
            _discoverUWPAppsTask = _nativeTaskFactory.GetNativeTask<object, AppDiscoveryOutput>(NativeTaskType.DiscoverUWPApps);
            _matchAppTask = _nativeTaskFactory.GetNativeTask<AppMatchInput, AppMatchOutput>(NativeTaskType.MatchApp);
            _launchAppTask = _nativeTaskFactory.GetNativeTask<AppLaunchInput, AppLaunchOutput>(NativeTaskType.LaunchApp);
        }

        protected override async Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
        {
            try
            {
                var result = await Task.Run(() =>
                {
                    return OpenApp(data.data);
                });
                // A false result carries no error message; the catch below covers failures outside
                // OpenApp, such as a null input, since OpenApp catches its own exceptions.
                return new NativeUseCaseOutput(result, null);
            }
            catch (Exception ex)
            {
                return new NativeUseCaseOutput(false, ex.Message);
            }
        }

        public async Task<bool> OpenApp(string appName)
        {
            try
            {
                // Null or empty names fail before any native task runs.
                if (string.IsNullOrEmpty(appName))
                {
                    return false;
                }

                // Step 1: Discover apps
                var discoverResult = await _discoverUWPAppsTask.Execute("", false);

                if (discoverResult.Applications == null || discoverResult.Applications.Count == 0)
                {
                    return false;
                }

                // Step 2: Match app
                var matchInput = new AppMatchInput
                {
                    AppName = appName,
                    InstalledApps = discoverResult.Applications
                };
                var matchResult = await _matchAppTask.Execute(matchInput, false);

                if (matchResult.BestMatch == null)
                {
                    return false;
                }

                var matchedApp = matchResult.BestMatch;

                // Step 3: Launch the app
                var launchInput = new AppLaunchInput
                {
                    App = matchedApp
                };
                var launchResult = await _launchAppTask.Execute(launchInput, false);

                // A process id of zero is treated as a failed launch, so the app is not recorded.
                if (launchResult.ProcessId == 0)
                {
                    return false;
                }

                // Step 4: Track the launched app
                _lastLaunchedApp = matchedApp;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public AppMatchInfo GetLastLaunchedApp()
        {
            return _lastLaunchedApp;
        }
    }
}
