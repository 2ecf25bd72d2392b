using ClassControl.Common;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Enums;
using Microsoft.UI.Dispatching;
using System;
using System.Linq;
using System.Threading;
using Windows.Management.Deployment;

namespace ClassControl.UI.ViewModel
{
    /// <summary>
    /// ViewModel for the update progress page. Manages download/install progress
    /// binding and cancel support. Follows SRP by isolating UI state from the View.
    /// </summary>
    public class UpdateProgressViewModel : IDisposable
    {
        private readonly IAppUpdateService _updateService;
        private readonly DispatcherQueue _dispatcherQueue;

        private CancellationTokenSource _downloadCts;
        private CancellationTokenSource _installCts;

        /// <summary>
        /// Left title: "Downloading Update..." or "Installing update..."
        /// </summary>
        public string StatusText { get; private set; }

        /// <summary>
        /// Progress percentage: 0-100.
        /// </summary>
        public uint ProgressPercentage { get; private set; }

        /// <summary>
        /// True when the progress bar should be indeterminate (install phase).
        /// </summary>
        public bool IsIndeterminate { get; private set; }

        /// <summary>
        /// True while download is in progress (cancel is available).
        /// </summary>
        public bool CanCancel { get; private set; }

        /// <summary>
        /// True when an error occurred during update.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Error message to display if an error occurred.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// True when the user has cancelled the update.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Raised when any bindable property changes, so the View can update.
        /// </summary>
        public event Action StateChanged;

        public UpdateProgressViewModel(IAppUpdateService updateService, DispatcherQueue dispatcherQueue)
        {
            _updateService = updateService;
            _dispatcherQueue = dispatcherQueue;

            // Created once per instance; a second StartUpdate after a cancel reuses the
            // already-cancelled download token.
            _downloadCts = new CancellationTokenSource();
            _installCts = new CancellationTokenSource();

            // These subscriptions keep this instance referenced by the service until Dispose
            // removes them.
            _updateService.ProgressChanged += OnProgressChanged;
            _updateService.PhaseChanged += OnPhaseChanged;
        }

        /// <summary>
        /// Starts the update process: download + install.
        /// Called from the View after navigation lands on this page.
        /// </summary>
        public async void StartUpdate()
        {
            // StartUpdate is async void, so any exception escaping it would reach the UI
            // synchronization context; both catch blocks keep every failure inside this view
            // model.
            try
            {
                StatusText = "Preparing update...";
                IsIndeterminate = true;
                CanCancel = false;
                StateChanged?.Invoke();

                var success = await _updateService.ApplyUpdateAsync(_downloadCts.Token, _installCts.Token);

                // CancelUpdate sets IsCancelled before cancelling, so if the service returns
                // instead of throwing after a cancel, this check reports it as cancelled rather
                // than as a failure.
                if (IsCancelled)
                {
                    StatusText = "Update cancelled.";
                    CanCancel = false;
                    StateChanged?.Invoke();
                    return;
                }

                if (!success)
                {
                    HasError = true;
                    ErrorMessage = "Update failed. Please try again later.";
                    StatusText = ErrorMessage;
                    CanCancel = false;
                    StateChanged?.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
                IsCancelled = true;
                StatusText = "Update cancelled.";
                CanCancel = false;
                StateChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.E($"[UpdateProgressViewModel] Error during update: {ex.Message}");
                HasError = true;
                ErrorMessage = "Update failed. Please try again later.";
                StatusText = ErrorMessage;
                CanCancel = false;
                StateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Called when user taps the Cancel button.
        /// Only effective during the download phase.
        /// </summary>
        public void CancelUpdate()
        {
            // CanCancel is true only in the Download phase, so only the download token is ever
            // cancelled here.
            if (!CanCancel) return;

            Logger.I($"[UpdateProgressViewModel] User requested cancel.");
            // Set before Cancel() so StartUpdate already sees the flag when its await resumes.
            IsCancelled = true;
            CanCancel = false;
            _downloadCts.Cancel();
        }

        private void OnPhaseChanged(object sender, UpdatePhase phase)
        {
            // Service events may arrive off the UI thread; state changes are marshalled onto the
            // dispatcher. TryEnqueue's result is ignored, so an update is dropped if the queue
            // rejects it.
            _dispatcherQueue.TryEnqueue(() =>
            {
                if (phase == UpdatePhase.Download)
                {
                    StatusText = "Downloading Update...";
                    IsIndeterminate = false;
                    CanCancel = true;
                }
                else // Install
                {
                    StatusText = "Installing update...";
                    IsIndeterminate = true;
                    CanCancel = false;
                }
                StateChanged?.Invoke();
            });
        }

        private void OnProgressChanged(object sender, DeploymentProgress progress)
        {
            _dispatcherQueue.TryEnqueue(() =>
            {
                ProgressPercentage = progress.percentage;
                // Outside the download phase the bar is indeterminate only while the deployment is
                // Queued, and determinate with the reported percentage otherwise.
                if (!CanCancel)
                {
                    // Only show determinate progress for download
                    IsIndeterminate = progress.state == DeploymentProgressState.Queued;
                }
                StateChanged?.Invoke();
            });
        }

        public void Dispose()
        {
            // Callbacks already queued on the dispatcher can still run after Dispose.
            _updateService.ProgressChanged -= OnProgressChanged;
            _updateService.PhaseChanged -= OnPhaseChanged;
            _downloadCts?.Dispose();
            _installCts?.Dispose();
        }
    }
}
