/*
 * Page whose constructor only loads its XAML-defined content through InitializeComponent.
 */
using Microsoft.UI.Xaml.Controls;

namespace ClassControl.UI.View.Focus;

public sealed partial class FocusBackgroundPage : Page
{
    public FocusBackgroundPage()
    {
        this.InitializeComponent();
    }
}
