/*
 * Reacts to a request to close the web page shown in the app. It reads the current navigation
 * state and does nothing unless a WebView page is showing. Otherwise it runs the native
 * UNLOCK_SCREEN use case first. Only if that succeeds does it navigate back and stop keyboard
 * blocking on the UI thread. The result, and any exception, is turned into a CommonEventOutput for
 * the caller.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using System;
using System.Threading.Tasks;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    /// <summary>
    /// Handles CLOSE_URL event: unlocks the screen, navigates back from the WebView page and stops keyboard blocking
    /// </summary>
    public class HandleCloseUrlEvent : BaseEvent<object, CommonEventOutput>
    {
        private IRepository _repository;
        private INativeUseCaseFactory _nativeUseCaseFactory;
        private IDispactcherQueue _dispatcherqueue;
        private IKeyboardBlockerService _keyboardBlocker;
        public HandleCloseUrlEvent(IRepository repository, INativeUseCaseFactory nativeUseCaseFactory, IDispactcherQueue dispactcherQueue, IToastService toastService, IKeyboardBlockerService keyboardBlockerService)
        {
            _repository = repository;
            _nativeUseCaseFactory = nativeUseCaseFactory;
            _dispatcherqueue = dispactcherQueue;
            _keyboardBlocker = keyboardBlockerService;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(object data, bool showUIUpdate)
        {
            try
            {
                // The repository must also implement INavigationRepository; if it does not, the
                // cast throws and the catch below turns that into a failed output.
                var currentState = ((INavigationRepository)_repository).GetCurrentState();

                if (currentState != NavigationState.WEBVIEW_PAGE)
                {
                    Logger.W($"[HandleFocusEvent] CLOSE_URL event received but no WebView page is currently open. Current state: {currentState}");
                    // A CLOSE_URL with no WebView open is reported as success, so a stray or
                    // repeated event is not treated as an error.
                    return new CommonEventOutput(true);
                }

                // Unlock runs before any navigation, so if it fails the WebView page stays open
                // and keyboard blocking stays on.
                var output = await _nativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.UNLOCK_SCREEN).Execute(new NativeUseCaseCommonInput(), true);

                if (output.IsSuccess)
                {
                    // Both steps are sent through the dispatcher so they run on the UI thread, in
                    // this order.
                    _dispatcherqueue.DispatchToUIThread(() =>
                    {
                        ((INavigationRepository)_repository).NavigateBack();
                        _keyboardBlocker.stopKeyboarBlocking();
                    
                    });
                }
                else
                {
                    Logger.W($"[CONTROLEVENT] Failed to unlock screen for CLOSE_URL event: " + output.ErrorMessage);
                }
                // The returned output carries the unlock result and its error message, not the
                // outcome of the dispatched steps.
                return new CommonEventOutput(output.IsSuccess, output.ErrorMessage);

            }catch (Exception ex)
            {
                // Any exception is logged and returned as a failed output with its message instead
                // of being rethrown.
                Logger.E(ex, "[CONTROLEVENT] Error handling CLOSE_URL event: " + ex.Message);
                return new CommonEventOutput(false, ex.Message);
            }
            
            

        }
    }
}
