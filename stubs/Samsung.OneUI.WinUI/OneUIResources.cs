// Stand-in for Samsung.OneUI.WinUI.OneUIResources: an empty ResourceDictionary (the maker's styles and theme resources are not rebuilt).
namespace Samsung.OneUI.WinUI;

public class OneUIResources : Microsoft.UI.Xaml.ResourceDictionary { }
