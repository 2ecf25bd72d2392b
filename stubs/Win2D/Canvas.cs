// Stand-in for Win2D's CanvasSwapChain and CanvasSwapChainPanel: a plain SwapChainPanel that holds a swap chain object; nothing is drawn.
namespace Microsoft.Graphics.Canvas
{
    public class CanvasSwapChain { }
}

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public class CanvasSwapChainPanel : Microsoft.UI.Xaml.Controls.SwapChainPanel
    {
        public CanvasSwapChain? SwapChain { get; set; }
    }
}
