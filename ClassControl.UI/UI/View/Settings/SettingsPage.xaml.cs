/*
 * Handles the settings page. The page binds to a settings view model and acts on item clicks in
 * two lists by their position: language selection, the system notification settings, the privacy
 * notice or the about page. The command bar's back button goes to the navigation view model. The
 * view model's IsLanguageChangeEnabled value is copied onto the first item container of the first
 * list, both at load and whenever the property changes. Leaving the page closes any open dialog,
 * then unsubscribes from the settings view model and disposes it.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

using CommunityToolkit.WinUI;

using Samsung.OneUI.WinUI.Controls;

using ClassControl.Common;
using ClassControl.Domain.Enums;
using ClassControl.UI.CommonUtils;
using ClassControl.UI.ViewModel;
using ClassControl.CommonUtils.Helpers;

namespace ClassControl.UI.View.Settings;

/// <summary>
/// Settings page following One UI design principles.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0005:Using directive is unnecessary", Justification = "For C# 13.0")]
public sealed partial class SettingsPage : Page, INotifyPropertyChanged
{
    private readonly NavigationViewModel _navigationViewModel;
    private readonly SettingsPageViewModel _settingsViewModel;

    public event PropertyChangedEventHandler? PropertyChanged;

    public SettingsPage()
    {
        try
        {
            InitializeComponent();
            DataContext = this;

            _navigationViewModel = new NavigationViewModel("VM_NAV_LANDING");
            _settingsViewModel = new SettingsPageViewModel("VM_SETTINGS_PAGE");

            // This replaces the earlier assignment, so bindings resolve against the settings view
            // model and not the page.
            DataContext = _settingsViewModel;
            _settingsViewModel.PropertyChanged += OnViewModelPropertyChanged;

            if (FindName("CommandBarONEUI") is Samsung.OneUI.WinUI.Controls.CommandBar commandBar)
            {
                commandBar.BackButtonEvent += CommandBar_BackButtonEvent;
                commandBar.RemoveBackButtonToolTip();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the page is still shown with whatever was set up before
            // the throw. Fields assigned after that point stay null.
            Logger.E(ex, "[SettingsPage] Constructor failed in SettingsPage");
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(SettingsPageViewModel.IsLanguageChangeEnabled))
            {
                // Queuing on the page's DispatcherQueue keeps the container update on the UI
                // thread, whichever thread raised the event.
                DispatcherQueue.TryEnqueue(UpdateLanguageItemContainerState);
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[OnViewModelPropertyChanged] failed");
        }
    }

    private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
    {
        // The state is applied here as well as on each property change, because the item
        // containers only exist once the list has been realized.
        UpdateLanguageItemContainerState();
        _settingsViewModel.RefreshSignOutButtonState();
    }

    private void LogoutButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only a ContainedButton as the original source opens the sign-out dialog. That button
            // is passed to the view model together with the page.
            if (e.OriginalSource is ContainedButton contained)
            {
                _settingsViewModel.ShowSignOutDialog(this, contained);
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"Logout click failed: {ex.Message}");
        }
    }

    private void CommandBar_BackButtonEvent(object? sender, EventArgs e)
    {
        try
        {
            _navigationViewModel.NavigateBack();
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"Navigation failed: {ex.Message}");
        }
    }

    private void ListView1_ItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            if (e.ClickedItem is ListViewItemCustomControl clickedItem)
            {
                // Items are matched by position, not content: 0 is language and 1 is notification
                // settings, and any other index does nothing. IndexOf returns -1 for an item not
                // in the list, which also falls through.
                if (sender is ListViewCustom listView && listView.Items.IndexOf(clickedItem) is int index)
                {
                    // The named panel may not be found, and the resulting null is passed on to the
                    // dialog call unchanged.
                    var stackPanel = clickedItem.FindDescendant("ListViewItemStackPanel") as StackPanel;

                    switch (index)
                    {
                        case 0:
                            // The click is ignored while language change is off, which matches the
                            // disabled container set by UpdateLanguageItemContainerState.
                            if (_settingsViewModel.IsLanguageChangeEnabled)
                            {
                                _settingsViewModel.ShowLanguageSelectionDialog(this, stackPanel);
                            }
                            break;

                        case 1:
                            OpenSystemNotificationSettings();
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"ListView1_ItemClick failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Because this is async void, no caller can observe its exceptions, so every failure is caught
    /// and logged here.
    /// </summary>
    private async void OpenSystemNotificationSettings()
    {
        try
        {
            // LaunchUriAsync reports false when the URI could not be launched. That case is logged
            // as a warning rather than an error.
            var success = await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:notifications"));
            if (!success)
            {
                Logger.W("Failed to launch Windows notification settings");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"Failed to open system notification settings: {ex.Message}");
        }
    }

    private async void ListView2_ItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            if (e.ClickedItem is ListViewItemCustomControl clickedItem)
            {
                if (sender is ListViewCustom listView)
                {
                    // Positions in the second list: 0 opens the privacy notice in the default
                    // handler and 1 navigates to the about page.
                    var index = listView.Items.IndexOf(clickedItem);
                    if (index == 0)
                    {
                        // ConfigureAwait(true) resumes on the captured UI context after the
                        // launch.
                        await OpenPrivacyPolicy().ConfigureAwait(true);
                    }
                    else if (index == 1)
                    {
                        _navigationViewModel.NavigateTo(NavigationState.STATE_NAV_ABOUT_US);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"ListView2_ItemClick failed: {ex.Message}");
        }
    }

    /// <summary>
    /// This method needs no page instance and catches its own errors, so a caller awaiting it never
    /// receives an exception from the launch.
    /// </summary>
    internal static async Task OpenPrivacyPolicy()
    {
        try
        {
            var success = await Windows.System.Launcher.LaunchUriAsync(new Uri("http://privacy.example/links?key=business.consent.privacy-notice"));
            if (!success)
            {
                Logger.W("Failed to launch Privacy Policy URL");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"Failed to open Privacy Policy: {ex.Message}");
        }
    }

    /// <summary>
    /// Language ListViewItem IsEnabled is set at container level because Language area IsEnabled.
    /// </summary>
    private void UpdateLanguageItemContainerState()
    {
        try
        {
            // ContainerFromIndex returns null when the first item's container has not been
            // realized. In that case nothing is set, and a later load or property change applies
            // the state.
            var container = ListView1.ContainerFromIndex(0) as ListViewItem;
            if (container != null)
            {
                container.IsEnabled = _settingsViewModel.IsLanguageChangeEnabled;
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[UpdateLanguageItemContainerState] Failed to update language item container state");
        }
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        try
        {
            // Any open dialog is closed first so it does not stay on screen after the page is
            // gone.
            ClassControl.CommonUtils.Helpers.DialogHelper.CloseCurrentDialog();
            // Unsubscribing before Dispose removes the view model's reference to this page's
            // handler.
            _settingsViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            _settingsViewModel.Dispose();
            Logger.I("[SettingsPage] OnNavigatedFrom - Resources cleaned up");
        }
        catch (Exception ex)
        {
            Logger.E(ex, "[SettingsPage] OnNavigatedFrom failed");
        }
        // The base call runs even when cleanup throws, because the catch only logs.
        base.OnNavigatedFrom(e);
    }
}
