/*
 * Shows the progress of an application update and lets the user cancel it or leave. On each
 * arrival the page resolves the update service from the global provider and builds a view model
 * from it and the page's dispatcher queue. It then subscribes to state changes and starts the
 * update. Each change is copied into the status text, progress bar, cancel button and error panel,
 * and navigating away disposes the view model.
 */
using ClassControl.UI.ViewModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.CompilerServices;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Provider;

namespace ClassControl.UI.View.Update;

public sealed partial class UpdateProgressPage : Page
{
    /// <summary>
    /// Set only in OnNavigatedTo once the service resolves; otherwise it stays null, which is why
    /// the cancel and navigating-from handlers use null-conditional calls.
    /// </summary>
    private UpdateProgressViewModel _viewModel = null!;

    public UpdateProgressPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        var updateService = ServiceProvider.Instance?.GetService(typeof(IAppUpdateService)) as IAppUpdateService;
        // Reached both when the global provider is null and when no update service is registered;
        // no view model is created, so the cancel button has nothing to act on.
        if (updateService is null)
        {
            ShowError("Update service not available.");
            return;
        }

        _viewModel = new UpdateProgressViewModel(updateService, DispatcherQueue);
        _viewModel.StateChanged += OnViewModelStateChanged;
        // The handler is attached before StartUpdate so that changes raised as the update begins
        // also reach the page.
        _viewModel.StartUpdate();
    }

    private void OnViewModelStateChanged()
    {
        // Update UI based on ViewModel state
        StatusTextBlock.Text = _viewModel.StatusText;

        UpdateProgressBar.IsIndeterminate = _viewModel.IsIndeterminate;
        // In indeterminate mode the bar keeps whatever value it last had.
        if (!_viewModel.IsIndeterminate)
        {
            UpdateProgressBar.Value = _viewModel.ProgressPercentage;
        }

        CancelButton.Visibility = _viewModel.CanCancel ? Visibility.Visible : Visibility.Collapsed;

        UpdateSubText.Text = _viewModel.CanCancel
            ? "Update Lumen Tutor to Continue."
            : "This may take a moment. Don't close the app until the update is complete.";

        // An error takes precedence when both flags are set; both branches reuse the error panel
        // and hide the status, bar and cancel button.
        if (_viewModel.HasError)
        {
            ShowError(_viewModel.ErrorMessage);
        }
        else if (_viewModel.IsCancelled)
        {
            ShowCancelledState();
        }
    }

    private void ShowError(string message)
    {
        StatusPanel.Visibility = Visibility.Collapsed;
        UpdateProgressBar.Visibility = Visibility.Collapsed;
        CancelButton.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Visible;
        ErrorText.Text = message;
    }

    private void ShowCancelledState()
    {
        StatusPanel.Visibility = Visibility.Collapsed;
        UpdateProgressBar.Visibility = Visibility.Collapsed;
        CancelButton.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Visible;
        ErrorText.Text = "Update was cancelled.";
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel?.CancelUpdate();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Navigate back
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);
        _viewModel?.Dispose();
    }
}
