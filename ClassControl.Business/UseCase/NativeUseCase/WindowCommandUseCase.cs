using ClassControl.Common;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;

namespace ClassControl.Business.UseCase.NativeUseCase;

/// <summary>
/// Runs one window command on the given window: GET_FOCUS brings it to the foreground (HandleCloseAppEvent does this
/// before closing the app), AppFocusCollapsToTaskBar minimizes it (OpenAppService does this to a relaunched focus app)
/// </summary>
public class WindowCommandUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
{
    private readonly string _name;
    private readonly Func<IntPtr, bool> _command;

    public WindowCommandUseCase(
        IRepository repository,
        INativeTaskFactory nativeTaskFactory,
        string name,
        Func<IntPtr, bool> command) : base(repository, nativeTaskFactory)
    {
        _name = name;
        _command = command;
    }

    protected override Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
    {
        try
        {
            if (!_command(data.WindowHandle))
            {
                Logger.W($"[WindowCommandUseCase] {_name} failed for window {data.WindowHandle}", nameof(ExecuteUseCase));
                return Task.FromResult(new NativeUseCaseOutput(false));
            }
            return Task.FromResult(new NativeUseCaseOutput(true));
        }
        catch (Exception ex)
        {
            Logger.E($"[WindowCommandUseCase] {_name} error: {ex.Message}", nameof(ExecuteUseCase));
            return Task.FromResult(new NativeUseCaseOutput(false, ex.Message));
        }
    }
}
