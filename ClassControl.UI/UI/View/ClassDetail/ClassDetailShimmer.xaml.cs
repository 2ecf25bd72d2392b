/*
 * Code-behind for a placeholder control; it only loads its XAML-defined content.
 */
using Microsoft.UI.Xaml.Controls;

namespace ClassControl.UI.View.ClassDetail
{
    public sealed partial class ClassDetailShimmer : UserControl
    {
        public ClassDetailShimmer()
        {
            this.InitializeComponent();
        }
    }
}
