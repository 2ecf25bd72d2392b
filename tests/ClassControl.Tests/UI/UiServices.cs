using ClassControl.Business;
using ClassControl.CommonUtils.Background;
using ClassControl.CommonUtils.Dialog;
using ClassControl.CommonUtils.Locking;
using ClassControl.CommonUtils.Notification;
using ClassControl.CommonUtils.Toast;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Interaction;
using Database;
using Microsoft.Extensions.DependencyInjection;

namespace ClassControl.Tests.UI;

/// <summary>
/// The services as App.InitializeServices wires them, handed once to the UI's static Provider.ServiceProvider
/// (it takes the first provider only). The UI thread is a double that runs the work at once; SQLite lives in
/// a temp folder with a signed-in student.
/// </summary>
internal static class UiServices
{
    private static readonly Lazy<IRepository> _repository = new(Build);

    public static IRepository Repository => _repository.Value;

    private static IRepository Build()
    {
        var dataDir = Directory.CreateTempSubdirectory("classcontrol-ui-").FullName;
        Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", dataDir);
        try
        {
            var services = new ServiceCollection();
            services.AddDatabaseRepository();
            services.AddInteractionServices();
            services.AddBusinessServices();
            services.AddSingleton<IToastService, ToastService>();
            services.AddSingleton<INetworkDialogService, NetworkDialogService>();
            services.AddSingleton<IWindowRestoreService, WindowRestoreService>();
            services.AddSingleton<IInAppNotificationService, InAppNotificationService>();
            services.AddSingleton<ILockScreenWindowService, LockScreenWindowService>();
            services.AddSingleton<IDispactcherQueue, ImmediateDispatcher>();
            Provider.ServiceProvider.InitializeServiceProvider(services.BuildServiceProvider());

            var repository = Provider.ServiceProvider.Repository;
            var user = new UserInfo
            {
                User = new User { Id = "student-1", Email = "kim@example.org", FirstName = "Min", lastName = "Kim", role = "STUDENT" },
                AccessToken = "access-1",
                RefreshToken = "refresh-1",
                ExpiresIn = 3600,
            };
            repository.ReinitializeDatabaseForUser(user);
            repository.SetUserInfo(user);
            return repository;
        }
        finally
        {
            Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", null);
        }
    }

    private sealed class ImmediateDispatcher : IDispactcherQueue
    {
        public bool IsUIThread => true;
        public void DispatchToUIThread(Action action) => action();
        public bool TryDispatchToUIThread(Action action) { action(); return true; }
    }
}
