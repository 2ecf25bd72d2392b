/*
 * Opens a URL sent to the student device. It adds a scheme when needed, then uses the dispatcher
 * to navigate the app to its web state with that URL and to start keyboard blocking. Blank input
 * fails at once without dispatching anything.
 */
using System;
using System.Threading.Tasks;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models.ClassControl;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleOpenUrlEvent : BaseEvent<string, CommonEventOutput>
{
    private readonly IRepository _repository;
    private readonly IDispactcherQueue _dispactcherQueue;
    private readonly IKeyboardBlockerService _keyboardBlockerService;

    public HandleOpenUrlEvent(
        IRepository repository,
        INativeUseCaseFactory nativeUseCaseFactory,
        IDispactcherQueue dispactcherQueue,
        IToastService toastService,
        IKeyboardBlockerService keyboardBlockerService)
    {
        _repository = repository;
        _dispactcherQueue = dispactcherQueue;
        _keyboardBlockerService = keyboardBlockerService;
    }

    protected override async Task<CommonEventOutput> ExecuteEvent(string url, bool showUIUpdate)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Logger.W("[CONTROLEVENT] OPEN_URL event received with empty URL");
                return new CommonEventOutput(false);
            }

            // Ensure URL has proper protocol
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }

            // Dispatch UI operations on UI thread
            _dispactcherQueue.DispatchToUIThread(() =>
            {
                // Navigate directly to MainBrowser with the URL to open
                _repository.NavigateTo(NavigationState.Web, url);

                // Keyboard blocking starts after navigation, in the same dispatched action.
                _keyboardBlockerService.startKeyboarBlocking();
            });

            // Success only means the work was handed to the dispatcher; the result of the
            // navigation is not checked here.
            return new CommonEventOutput(true);
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[CONTROLEVENT] Error handling OPEN_URL event: {ex.Message}");
            return new CommonEventOutput(false, ex.Message);
        }
    }
}
