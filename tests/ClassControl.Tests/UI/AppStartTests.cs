using System.Reflection;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Demo;
using ClassControl.Tests.Interaction;
using ClassControl.Tests.External;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.UI;

/// <summary>The program's start: the container App.InitializeServices builds, as MainWindow, the pages and the use cases use it.</summary>
[Collection(DataFolderCollection.Name)]
public class AppStartTests
{
    /// <summary>
    /// ServiceProvider properties that App does not register: no page or view model a user reaches from MainWindow calls them
    /// (DrawingOverlayViewModel, the only caller of DrawingEventHandler, is never created).
    /// </summary>
    private static readonly Type[] NoCaller =
        [typeof(IWindowEnumerationService), typeof(IDrawingEventService), typeof(IDrawingEventHandler), typeof(IDisplayControlService)];

    /// <summary>Every service ServiceProvider's properties resolve, and what App.OnLaunched / CheckForUpdatesAsync ask Instance for.</summary>
    public static TheoryData<Type> Resolved()
    {
        var types = typeof(Provider.ServiceProvider).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.Name != nameof(Provider.ServiceProvider.Instance))
            .Select(p => p.PropertyType)
            .Except(NoCaller)
            .Append(typeof(INetworkDialogService))
            .Append(typeof(IAppUpdateService));
        return new TheoryData<Type>(types);
    }

    [Theory]
    [MemberData(nameof(Resolved))]
    public void EveryServiceTheProgramResolves_IsRegisteredAndBuilt(Type service)
    {
        using var data = new TempDataFolder();
        // ValidateOnBuild: every registration's constructor finds its dependencies.
        using var app = UiServices.AppServices().BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });

        if (service == typeof(IAppUpdateService)) // its constructor reads Package.Current: built in the packaged app only
            Assert.True(app.GetRequiredService<IServiceProviderIsService>().IsService(service));
        else
            Assert.IsAssignableFrom(service, app.GetRequiredService(service));
    }
}
