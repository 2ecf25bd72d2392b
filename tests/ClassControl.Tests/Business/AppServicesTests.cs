using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Tests.External;
using ClassControl.Tests.Interaction;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClassControl.Tests.Business;

[Collection(DataFolderCollection.Name)]
public class AppServicesTests(InteractionFixture server) : IClassFixture<InteractionFixture>
{
    [Theory]
    [InlineData(ClassControlUseCaseType.GET_FOCUS)]                // close app: bring its window forward first
    [InlineData(ClassControlUseCaseType.AppFocusCollapsToTaskBar)] // relaunched focus app goes to the taskbar
    public async Task WindowUseCases_TheAppJobsRequest_AreServed(ClassControlUseCaseType type)
    {
        using var app = new BusinessApp(server);

        var focus = app.Services.GetRequiredService<INativeUseCaseFactory>().GetUseCase(type);

        Assert.False((await focus.Execute(new NativeUseCaseCommonInput(IntPtr.Zero))).IsSuccess); // no window to bring forward
    }

    [Fact]
    public async Task CountdownTimer_CountsDownOnTheServersClock_AndReportsCompletion()
    {
        using var app = new BusinessApp(server);
        // the session started a minute ago by the server's clock; the local clock is hours off
        var serverNow = DateTime.UtcNow.AddHours(-3);
        using var timer = app.Services.GetRequiredService<ITimerServiceFactory>()
            .CreateCountdownTimer(serverNow.AddMinutes(-1), TimeSpan.FromMinutes(1) + TimeSpan.FromMilliseconds(600), TimeSpan.FromMilliseconds(50), serverNow);
        var ticks = new List<TimeSpan>();
        var completed = false;
        var done = new TaskCompletionSource(); // the 100% progress, raised right after TimerCompleted
        timer.TimerTick += (_, left) => { lock (ticks) ticks.Add(left); };
        timer.ProgressChanged += (_, p) => { if (p == 1.0) done.TrySetResult(); };
        timer.TimerCompleted += (_, _) => completed = true;

        Assert.Equal(TimeSpan.FromMilliseconds(600), timer.TimeRemaining);
        timer.Start();
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(completed);
        Assert.Equal(TimeSpan.Zero, timer.TimeRemaining);
        Assert.False(timer.IsRunning);
        lock (ticks)
        {
            Assert.True(ticks.Count >= 2);
            Assert.All(ticks, left => Assert.InRange(left, TimeSpan.FromTicks(1), TimeSpan.FromMilliseconds(600)));
            Assert.True(ticks[0] > ticks[^1]);
        }
    }

    [Fact]
    public async Task CountdownTimer_TicksThroughTheContextThatStartedIt()
    {
        using var app = new BusinessApp(server);
        using var timer = app.Services.GetRequiredService<ITimerServiceFactory>()
            .CreateCountdownTimer(DateTime.UtcNow, TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(50));
        var tick = new TaskCompletionSource<bool>();
        timer.TimerTick += (_, _) => tick.TrySetResult(PostingContext.Running);

        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new PostingContext()); // as WinUI's UI thread has
        try { timer.Start(); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }

        Assert.True(await tick.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>Runs what is posted to it on the pool, marking that thread while it runs.</summary>
    private sealed class PostingContext : SynchronizationContext
    {
        [ThreadStatic] public static bool Running;

        public override void Post(SendOrPostCallback d, object? state) => ThreadPool.QueueUserWorkItem(_ =>
        {
            Running = true;
            try { d(state); }
            finally { Running = false; }
        });
    }
}
