/*
 * Displays a lock image, loaded as SVG or as a bitmap depending on the file extension. A non-empty
 * string navigation parameter replaces the default image, and each Loaded event reapplies the last
 * path that was set.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;

namespace ClassControl.UI.View.Lock;

public sealed partial class LockScreenPage : Page
{
    private string _imagePath = "ms-appx:///assets/Icons/ic_lock.svg";

    public LockScreenPage()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            SetImagePath(_imagePath);
        };
    }

    public void SetImagePath(string path)
    {
        try
        {
            // Stored before loading, so Loaded reuses the path even if creating the image source
            // below throws.
            _imagePath = path;

            // Case-insensitive check, so ".SVG" also takes the vector path; every other extension
            // goes to BitmapImage.
            if (path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                LockScreenImage.Source = new SvgImageSource(new Uri(path));
            }
            else
            {
                LockScreenImage.Source = new BitmapImage(new Uri(path));
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        if (e.Parameter is string path && !string.IsNullOrEmpty(path))
        {
            SetImagePath(path);
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
    }
}
