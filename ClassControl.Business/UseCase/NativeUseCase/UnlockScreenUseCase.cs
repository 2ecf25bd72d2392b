/*
 * Unlocks the screen by resetting the foreground service's focus lock to a zero handle and then
 * restoring the window whose handle was stored in the repository. The restore goes through the
 * RestoreWindow native task, and its success flag and error message pass straight into the output;
 * a missing stored state or any exception yields a failed output instead.
 */
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;

namespace ClassControl.Business.UseCase.NativeUseCase
{
    public class UnlockScreenUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
    {
        private readonly INativeTask<WindowHandleInput, WindowHandleOutput> _getWindowHandleTask;
        private readonly INativeTask<WindowOperationInput, WindowOperationOutput> _restoreWindowTask;
        private IForegroundAppService _foregroundAppService;

        public UnlockScreenUseCase(
            IRepository repository,
            INativeTaskFactory nativeTaskFactory,
            IForegroundAppService foregroundAppService) : base(repository, nativeTaskFactory)
        {
            _foregroundAppService = foregroundAppService;
            _getWindowHandleTask = _nativeTaskFactory.GetNativeTask<WindowHandleInput, WindowHandleOutput>(Domain.Enums.NativeTask.NativeTaskType.GetWindowHandle);
            _restoreWindowTask = _nativeTaskFactory.GetNativeTask<WindowOperationInput, WindowOperationOutput>(Domain.Enums.NativeTask.NativeTaskType.RestoreWindow);
        }

        protected override async Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
        {
            try
            {
                // Runs before the stored state is checked, so the focus lock is reset even when no
                // window can be restored.
                _foregroundAppService.SetFocusLock(IntPtr.Zero, null);

                // Get stored window state
                var windowState = _repository.GetWindowStateData();
                // A stored state with a zero handle counts the same as no stored state at all.
                if (windowState == null || windowState.WindowHandle == IntPtr.Zero)
                {
                    Logger.E("[UnlockScreenUseCase] No stored window state found");
                    return new NativeUseCaseOutput(false, "No stored window state");
                }

                // Restore window using native task
                var restoreInput = new WindowOperationInput
                {
                    WindowHandle = windowState.WindowHandle
                };
                var restoreOutput = await _restoreWindowTask.Execute(restoreInput, false);

                return new NativeUseCaseOutput(restoreOutput.IsSuccess, restoreOutput.ErrorMessage);
            }
            catch (Exception ex)
            {
                return new NativeUseCaseOutput(false, ex.Message);
            }
        }
    }
}
