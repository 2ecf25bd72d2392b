using System.Diagnostics;
using System.Reflection;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using ClassControl.Domain.Models.NativeTask.OpenApp;
using ClassControl.Interaction.NativeTask;
using ClassControl.Interaction.NativeTask.ExitControl;
using ClassControl.Interaction.NativeTask.LockScreen;
using ClassControl.Interaction.NativeTask.OpenApp;
using Xunit;

namespace ClassControl.Tests.Interaction;

public class NativeTaskTests
{
    private readonly NativeTaskFactory _factory = new(DispatchProxy.Create<IRepository, NoRepository>());

    [Fact]
    public void Factory_ReturnsTheTaskEveryCallerRequests_WithTheCallersTypes()
    {
        // As LockScreenUseCase, UnlockScreenUseCase, BlockExitUseCase, AllowExitUseCase, AllowMinimizeOwnApp,
        // HandleFocusEvent, HandleCloseAppEvent, OpenAppUseCase, OpenAppService and ScreenShareDialogHandler ask
        var f = _factory;
        Assert.IsType<GetWindowHandleTask>(f.GetNativeTask<WindowHandleInput, WindowHandleOutput>(NativeTaskType.GetWindowHandle));
        Assert.IsType<CloseStartMenuTask>(f.GetNativeTask<object, WindowOperationOutput>(NativeTaskType.CloseStartMenu));
        Assert.IsType<StoreWindowStateTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.StoreWindowState));
        Assert.IsType<ApplyKioskModeTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.ApplyKioskMode));
        Assert.IsType<MakeFullScreenTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.MakeFullScreen));
        Assert.IsType<PinToTopTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.PinToTop));
        Assert.IsType<RestoreWindowTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.RestoreWindow));
        Assert.IsType<KeyboardBlockTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.BlockKeyboard));
        Assert.IsType<KeyboardBlockTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.UnBlockKeyboard));
        Assert.IsType<TaskbarTask>(f.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.HideTaskbar));
        Assert.IsType<TaskbarTask>(f.GetNativeTask(NativeTaskType.ShowTaskbar));
        Assert.IsType<ExplorerTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.KillExplorer));
        Assert.IsType<ExplorerTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.RestartExplorer));
        Assert.IsType<TouchGesturesControlTask>(f.GetNativeTask<object, WindowOperationOutput>(NativeTaskType.TouchGestureControl));
        Assert.IsType<MaximizeAppsTask>(f.GetNativeTask(NativeTaskType.MaximiseApps));
        Assert.IsType<MinimizeAppsTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.MINIMIZE_APPS));
        Assert.IsType<MinimizeOwnAppTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.MaximiseOwnApps));
        Assert.IsType<MinimizeOwnAppTask>(f.GetNativeTask<WindowOperationOutput>(NativeTaskType.SignOutWindow));
        Assert.IsType<CloseAppTask>(f.GetNativeTask<CloseAppInput, CloseAppOutput>(NativeTaskType.CLOSE_APP));
        Assert.IsType<DiscoverUWPAppsTask>(f.GetNativeTask<object, AppDiscoveryOutput>(NativeTaskType.DiscoverUWPApps));
        Assert.IsType<DiscoverUWPAppsTask>(f.GetNativeTask<AppDiscoveryOutput>(NativeTaskType.UWPAppDiscover));
        Assert.IsType<DiscoverWin32AppsTask>(f.GetNativeTask<AppDiscoveryOutput>(NativeTaskType.Win32AppDiscover));
        Assert.IsType<MatchAppTask>(f.GetNativeTask<AppMatchInput, AppMatchOutput>(NativeTaskType.MatchApp));
        Assert.IsType<LaunchAppTask>(f.GetNativeTask<AppLaunchInput, AppLaunchOutput>(NativeTaskType.LaunchApp));
        Assert.IsType<LaunchAppTask>(f.GetNativeTask<AppLaunchInput, AppLaunchOutput>(NativeTaskType.AppLaunch));
    }

    [Fact]
    public void Factory_RejectsATypeWithoutTaskAndTypesThatDoNotFitTheTask()
    {
        Assert.Throws<ArgumentException>(() => _factory.GetNativeTask(NativeTaskType.SetDisplayPcOnly));
        Assert.Throws<ArgumentException>(() => _factory.GetNativeTask<AppDiscoveryOutput>(NativeTaskType.MatchApp));
        Assert.Throws<ArgumentException>(() => _factory.GetNativeTask(NativeTaskType.BlockKeyboard));
    }

    [Theory]
    [InlineData("chrome", "Google Chrome")]
    [InlineData("word", "Microsoft Word")]
    [InlineData("POWERPOINT", "PowerPoint")]
    [InlineData("samsung-notes", "Samsung Notes")]
    [InlineData("SAMSUNGELECTRONICSCoLtd.SamsungNotes_wyx1vj98g3asy", "Samsung Notes")]
    [InlineData("Photoshop", null)]
    [InlineData(" ", null)]
    public async Task MatchApp_PicksTheInstalledAppTheCommandNames(string appName, string? expected)
    {
        var installed = new List<AppInfo>
        {
            new() { Name = "Chrome Remote Desktop" },
            new() { Name = "Google Chrome" },
            new() { Name = "WordPad" },
            new() { Name = "Microsoft Word" },
            new() { Name = "PowerPoint" },
            new() { Name = "Samsung Notes", PackageFamilyName = "SAMSUNGELECTRONICSCoLtd.SamsungNotes_wyx1vj98g3asy" },
        };
        var task = _factory.GetNativeTask<AppMatchInput, AppMatchOutput>(NativeTaskType.MatchApp);

        var result = await task.Execute(new AppMatchInput { AppName = appName, InstalledApps = installed });

        Assert.Equal(expected, result!.BestMatch?.Name);
        if (expected != null) Assert.InRange(result.BestMatch!.MatchScore!.Value, 0.5, 1);
    }

    [Fact]
    public async Task CloseApp_EndsTheProcessWhenItDoesNotClose_AndFailsWithNothingToClose()
    {
        var task = _factory.GetNativeTask<CloseAppInput, CloseAppOutput>(NativeTaskType.CLOSE_APP);
        using var process = OperatingSystem.IsWindows()
            ? Process.Start(new ProcessStartInfo("ping", "-n 30 127.0.0.1") { CreateNoWindow = true })!
            : Process.Start("sleep", "30");

        var closed = await task.Execute(new CloseAppInput { AppId = "app", ProcessId = process.Id });
        var nothing = await task.Execute(new CloseAppInput { AppId = "app" });

        Assert.True(closed!.Success);
        Assert.True(process.WaitForExit(5000));
        Assert.False(nothing!.Success);
        Assert.NotEmpty(nothing.ErrorMessage);
    }

    [Theory]
    [InlineData(NativeTaskType.StoreWindowState)]
    [InlineData(NativeTaskType.MakeFullScreen)]
    [InlineData(NativeTaskType.PinToTop)]
    [InlineData(NativeTaskType.ApplyKioskMode)]
    [InlineData(NativeTaskType.RestoreWindow)]
    public async Task WindowTasks_ReportFailureForAHandleThatIsNoWindow(NativeTaskType type)
    {
        var result = await _factory.GetNativeTask(type).Execute(new WindowOperationInput { WindowHandle = IntPtr.Zero });

        Assert.False(result!.IsSuccess);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
    }

    /// <summary>
    /// IRepository that no task under test reads (the factory only passes it on)
    /// </summary>
    public class NoRepository : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
            => targetMethod!.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                ? Activator.CreateInstance(targetMethod.ReturnType)
                : null;
    }
}
