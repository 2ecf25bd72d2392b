using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;

namespace ClassControl.Business.UseCase.NativeUseCase;

/// <summary>
/// Brings the given window to the foreground (GET_FOCUS; HandleCloseAppEvent does this before closing the app)
/// </summary>
public class GetFocusUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
{
    public GetFocusUseCase(
        IRepository repository,
        INativeTaskFactory nativeTaskFactory) : base(repository, nativeTaskFactory)
    {
    }

    protected override Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
    {
        try
        {
            if (!NativeMethods.SetForegroundWindow(data.WindowHandle))
            {
                Logger.W($"[GetFocusUseCase] SetForegroundWindow failed for window {data.WindowHandle}", nameof(ExecuteUseCase));
                return Task.FromResult(new NativeUseCaseOutput(false));
            }
            return Task.FromResult(new NativeUseCaseOutput(true));
        }
        catch (Exception ex)
        {
            Logger.E($"[GetFocusUseCase] Execute error: {ex.Message}", nameof(ExecuteUseCase));
            return Task.FromResult(new NativeUseCaseOutput(false, ex.Message));
        }
    }
}
