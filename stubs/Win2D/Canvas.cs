// Stand-in for Win2D's CanvasSwapChainPanel: a plain SwapChainPanel; nothing is drawn.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public class CanvasSwapChainPanel : Microsoft.UI.Xaml.Controls.SwapChainPanel { }
}
