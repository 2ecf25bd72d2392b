using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.NativeTask.LockScreen;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;


namespace ClassControl.Business.UseCase.NativeUseCase;
public class LockScreenUseCase : BaseNativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput>
{
    private readonly INativeTask<WindowHandleInput, WindowHandleOutput> _getWindowHandleTask;
    private readonly INativeTask<object, WindowOperationOutput> _closeStartMenuTask;
    private readonly INativeTask<WindowOperationInput, WindowOperationOutput> _storeWindowStateTask;
    private readonly INativeTask<WindowOperationInput, WindowOperationOutput> _applyKioskModeTask;
    private readonly INativeTask<WindowOperationInput, WindowOperationOutput> _makeFullScreenTask;
    private readonly INativeTask<WindowOperationInput, WindowOperationOutput> _pinToTopTask;
    private nint _currentWindowHandle = IntPtr.Zero;
    private IForegroundAppService _foregroundAppService;


    public LockScreenUseCase(
        IRepository repository,
        INativeTaskFactory nativeTaskFactory,
         IForegroundAppService foregroundAppService) : base(repository, nativeTaskFactory)
    {
        _foregroundAppService = foregroundAppService;
        _getWindowHandleTask = _nativeTaskFactory.GetNativeTask<WindowHandleInput, WindowHandleOutput>(NativeTaskType.GetWindowHandle);
        _closeStartMenuTask = _nativeTaskFactory.GetNativeTask<object, WindowOperationOutput>(NativeTaskType.CloseStartMenu);
        _storeWindowStateTask = _nativeTaskFactory.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.StoreWindowState);
        _applyKioskModeTask = _nativeTaskFactory.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.ApplyKioskMode);
        _makeFullScreenTask = _nativeTaskFactory.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.MakeFullScreen);
        _pinToTopTask = _nativeTaskFactory.GetNativeTask<WindowOperationInput, WindowOperationOutput>(NativeTaskType.PinToTop);
    }

    protected override async Task<NativeUseCaseOutput> ExecuteUseCase(NativeUseCaseCommonInput data)
    {
        try
        {
            var locked = await Task.Run(() => LockScreen(data.WindowHandle, data.data));
            
            return new NativeUseCaseOutput(locked);
        }
        catch (Exception ex)
        {
            Logger.E($"[LockScreenUseCase] Error in LockScreenUseCase.Execute: {ex.Message}", nameof(ExecuteUseCase));
            return new NativeUseCaseOutput(false,ex.Message);
        }
    }




    public async Task<bool> LockScreen(nint externalWindowHandle, string? appName)
    {
        try
        {
            // Step 1: Get window handle
            if (externalWindowHandle != IntPtr.Zero)
            {
                _currentWindowHandle = externalWindowHandle;
            }
            else
            {
                var handleInput = new WindowHandleInput
                {
                    UseApplicationWindow =  true
                };

                var handleResult = await _getWindowHandleTask.Execute(handleInput, false);
                if (!handleResult.IsSuccess)
                {
                    Logger.E($"[LockScreenUseCase] Failed to get window handle: {handleResult.ErrorMessage}", nameof(LockScreen));
                    return false;
                }

                _currentWindowHandle = handleResult.WindowHandle;
            }

            // Step 2: Store window state for restoration later

            var storeStateInput = new WindowOperationInput
            {
                WindowHandle = _currentWindowHandle
            };

            await _storeWindowStateTask.Execute(storeStateInput, false);

            // Step 3: Apply multiple tasks concurrently instead of sequentially
            var tasks = new List<Task<WindowOperationOutput>>();

            // 3.2 Maximise window will take time
            var maximizeInput = new WindowOperationInput
            {
                WindowHandle = _currentWindowHandle
            };

            tasks.Add(_makeFullScreenTask.Execute(maximizeInput, false));

            // Execute all tasks
            var results = await Task.WhenAll(tasks);
            // Check results
            foreach (var result in results)
            {
                if (!result.IsSuccess)
                {
                    Logger.E($"[LockScreenUseCase] Failed to apply task : {result.ErrorMessage}", nameof(LockScreen));
                    return false;
                }
            }
           
           _foregroundAppService.SetFocusLock(_currentWindowHandle , appName);
            return true;
        }
        catch (Exception ex)
        {
            Logger.E($"[LockScreenUseCase] Error applying lock screen: {ex.Message}", nameof(LockScreen));
            return false;
        }
    }


}
