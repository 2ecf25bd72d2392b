using System.Reflection;
using System.Runtime.CompilerServices;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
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
            var services = AppServices();
            services.AddSingleton<IDispactcherQueue, ImmediateDispatcher>(); // the last registration wins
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

    /// <summary>
    /// The registrations App.InitializeServices makes, by App's own (private) methods: InitializeDatabaseAndInteractionServices,
    /// then InitializeBusinessServices. App itself is not constructed (its constructor starts WinUI).
    /// </summary>
    public static ServiceCollection AppServices()
    {
        var services = new ServiceCollection();
        var app = RuntimeHelpers.GetUninitializedObject(typeof(App));
        foreach (var step in new[] { "InitializeDatabaseAndInteractionServices", "InitializeBusinessServices" })
            typeof(App).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(app, [services]);
        return services;
    }

    private sealed class ImmediateDispatcher : IDispactcherQueue
    {
        public bool IsUIThread => true;
        public void DispatchToUIThread(Action action) => action();
        public bool TryDispatchToUIThread(Action action) { action(); return true; }
    }
}
