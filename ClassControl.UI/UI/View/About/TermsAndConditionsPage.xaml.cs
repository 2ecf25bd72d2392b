/*
 * Shows the terms and conditions view. The constructor sets a new view model as the data context
 * and sends the command bar's back button to the navigation view model. Both view models are
 * disposed as the page is being left.
 */
using System;

using Samsung.OneUI.WinUI.Controls;

using ClassControl.UI.CommonUtils;
using ClassControl.UI.ViewModel;

namespace ClassControl.UI.View.About;

/// <summary>
/// Terms and conditions page with OneUI layout.
/// </summary>
public sealed partial class TermsAndConditionsPage : Microsoft.UI.Xaml.Controls.Page
{
    private readonly NavigationViewModel _navigationViewModel;

    public TermsAndConditionsPage()
    {
        InitializeComponent();
        _navigationViewModel = new NavigationViewModel("VM_NAV_TERMS_CONDITIONS");

        // Set up ViewModel
        ViewModel = new TermsAndConditionsViewModel();
        DataContext = ViewModel;

        try
        {
            // FindName returns null when no element has that name, so the back handler is attached
            // only when a CommandBar named CommandBarONEUI exists.
            if (FindName("CommandBarONEUI") is CommandBar commandBar)
            {
                commandBar.BackButtonEvent += CommandBar_BackButtonEvent;
                commandBar.RemoveBackButtonToolTip();
            }
        }
        catch { }
    }

    private void CommandBar_BackButtonEvent(object sender, EventArgs e)
    {
        try
        {
            _navigationViewModel.NavigateBack();
        }
        catch (Exception)
        {
            // If NavigateBack throws, the page goes back through its hosting Frame instead. The
            // guard handles a page with no Frame or no earlier entry.
            if (Frame != null && Frame.CanGoBack)
            {
                Frame.GoBack();
            }
        }
    }

    protected override void OnNavigatingFrom(Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);
        // Disposing here ties each view model's lifetime to a single visit of the page.
        _navigationViewModel?.Dispose();
        ViewModel?.Dispose();
    }

    public TermsAndConditionsViewModel ViewModel { get; }
}
