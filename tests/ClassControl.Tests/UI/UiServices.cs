using System.Reflection;
using System.Runtime.CompilerServices;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Tests.Business;
using Microsoft.Extensions.DependencyInjection;

namespace ClassControl.Tests.UI;

/// <summary>
/// The services as App.InitializeServices wires them, handed once to the UI's static Provider.ServiceProvider
/// (it takes the first provider only). The UI services whose real classes need WinUI are recording doubles that
/// run dispatched work at once; SQLite lives in a temp folder (DataFolder) with a signed-in student.
/// </summary>
internal static class UiServices
{
    private static readonly Lazy<IServiceProvider> _services = new(Build);

    public static IServiceProvider Services => _services.Value;

    public static IRepository Repository => Services.GetRequiredService<IRepository>();

    /// <summary>These services' data folder, kept for the whole run: a test that signs another student in sets it (TempDataFolder).</summary>
    public static string DataFolder { get; } = Directory.CreateTempSubdirectory("classcontrol-ui-").FullName;

    private static IServiceProvider Build()
    {
        Environment.SetEnvironmentVariable("CLASSCONTROL_DATA_DIR", DataFolder);
        try
        {
            Provider.ServiceProvider.InitializeServiceProvider(RecordingDouble.AddUiDoubles(AppServices()).BuildServiceProvider());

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
            return Provider.ServiceProvider.Instance;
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
}
