/*
 * Lets a OneUI CommandBar lose a button tooltip: on each Loaded event, once its template has been
 * built, the first descendant Button is found and its tooltip is cleared.
 */
using CommunityToolkit.WinUI; // 引入 WinUI 扩展
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using WinUIEx;
using Windows.Foundation;
using Samsung.OneUI.WinUI.Controls;
using CommandBar = Samsung.OneUI.WinUI.Controls.CommandBar;
using Button = Microsoft.UI.Xaml.Controls.Button;

namespace ClassControl.UI.CommonUtils;
public static class CommandBarExtensions
{
    public static void RemoveBackButtonToolTip(this CommandBar commandBar)
    {
        commandBar.Loaded += (sender, _) =>
        {
            
            if (sender is CommandBar cb)
            {
                // FindDescendant yields only the first Button met in the tree walk; if none is
                // found, nothing changes.
                var button = cb.FindDescendant<Button>();
                if (button != null)
                {
                    ToolTipService.SetToolTip(button, null);
                }
            }
        };
    }
}
