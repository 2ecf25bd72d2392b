/*
 * Onboarding page whose button asks its own navigation view model to move the app to the Lock
 * state, and which disposes that view model when the page is disposed.
 */
using ClassControl.Common;
using ClassControl.Domain.Enums;
using ClassControl.UI.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace ClassControl.UI.View.Onboarding;

public sealed partial class LicensePage : Page, IDisposable
{
    readonly NavigationViewModel _navigationViewModel;

    public LicensePage()
    {
        _navigationViewModel = new NavigationViewModel("VM_NAV_LICENSE");
        InitializeComponent();
    }

    private void ContainedButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A failure is logged by message only and goes no further, so the page stays on
            // screen.
            _navigationViewModel.NavigateTo(NavigationState.Lock);
        }
        catch (Exception ex)
        {
            Logger.E($"[LicensePage] Navigation failed: {ex.Message}");
        }
    }

    public void Dispose()
    {
        _navigationViewModel?.Dispose();
    }
}
