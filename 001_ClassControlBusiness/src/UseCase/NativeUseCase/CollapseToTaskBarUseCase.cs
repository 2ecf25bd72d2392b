using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.ClassControl;

namespace ClassControl.Business.UseCase.NativeUseCase;

/// <summary>
/// Minimizes the given window to the taskbar (AppFocusCollapsToTaskBar; OpenAppService does this to a relaunched focus app)
/// </summary>
public class CollapseToTaskBarUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
{
    public CollapseToTaskBarUseCase(
        IRepository repository,
        INativeTaskFactory nativeTaskFactory) : base(repository, nativeTaskFactory)
    {
    }

    protected override Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
    {
        try
        {
            // ShowWindow returns whether the window was visible before, not success
            NativeMethods.ShowWindow(data.WindowHandle, NativeMethods.SW_MINIMIZE);
            return Task.FromResult(new NativeUseCaseOutput(NativeMethods.IsWindow(data.WindowHandle)));
        }
        catch (Exception ex)
        {
            Logger.E($"[CollapseToTaskBarUseCase] Execute error: {ex.Message}", nameof(ExecuteUseCase));
            return Task.FromResult(new NativeUseCaseOutput(false, ex.Message));
        }
    }
}
