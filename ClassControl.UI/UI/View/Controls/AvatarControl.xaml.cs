using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Microsoft.UI.Xaml.Media;

namespace ClassControl.UI.View.Controls;

/// <summary>
/// An avatar control that displays user avatar with customizable size and border radius
/// </summary>
public sealed partial class AvatarControl : UserControl
{
    /// <summary>
    /// Indexed by hash modulo Length, so adding, removing or reordering entries changes which
    /// background an existing name gets. Index 0 is the fallback for an empty name.
    /// </summary>
    private static readonly string[] avatarBackgrounds = new string[]
    {
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_1.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_2.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_3.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_4.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_5.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_6.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_7.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_8.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_9.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_10.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_11.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_12.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_13.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_14.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_15.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_16.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_17.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_18.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_19.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_20.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_21.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_22.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_23.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_24.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_25.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_26.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_27.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_28.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_29.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_30.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_31.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_32.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_33.svg",
        "ms-appx:///assets/Icons/avatar_icons/avatar_background_34.svg",
    };

    /// <summary>
    /// Dependency property for AvatarSize - defines the size of the avatar circle
    /// </summary>
    public static readonly DependencyProperty AvatarSizeProperty =
        DependencyProperty.Register(nameof(AvatarSize), typeof(double), typeof(AvatarControl), new PropertyMetadata(96.0));

    /// <summary>
    /// Dependency property for AvatarCornerRadius - defines the rounded corner radius of the avatar
    /// </summary>
    public static readonly DependencyProperty AvatarCornerRadiusProperty =
        DependencyProperty.Register(nameof(AvatarCornerRadius), typeof(CornerRadius), typeof(AvatarControl), new PropertyMetadata(new CornerRadius(48)));

    /// <summary>
    /// Dependency property for AvatarImageSource - defines the avatar image source
    /// </summary>
    public static readonly DependencyProperty AvatarImageSourceProperty =
        DependencyProperty.Register(nameof(AvatarImageSource), typeof(ImageSource), typeof(AvatarControl), new PropertyMetadata(null));
    // Define the dependency property for FullName
    public static readonly DependencyProperty FullNameProperty =
        DependencyProperty.Register(
            nameof(FullName),               // Property name
            typeof(string),                 // Property type
            typeof(AvatarControl),          // Owner type (your control)
            new PropertyMetadata(string.Empty, OnFullNameChanged) // Default value and callback
        );

    /// <summary>
    /// Dependency property for FontSize - defines the font size of the avatar text
    /// </summary>
    public static readonly DependencyProperty FontSizeProperty =
        DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(AvatarControl), new PropertyMetadata(40.0));

    public double AvatarSize
    {
        get => (double)GetValue(AvatarSizeProperty);
        set => SetValue(AvatarSizeProperty, value);
    }

    /// <summary>
    /// The default radius of 48 is half the default AvatarSize of 96, which gives a circle. Change
    /// both together to keep the avatar round.
    /// </summary>
    public CornerRadius AvatarCornerRadius
    {
        get => (CornerRadius)GetValue(AvatarCornerRadiusProperty);
        set => SetValue(AvatarCornerRadiusProperty, value);
    }

    public ImageSource AvatarImageSource
    {
        get => (ImageSource)GetValue(AvatarImageSourceProperty);
        set => SetValue(AvatarImageSourceProperty, value);
    }

    // Method to set background image by name
    public void SetAvatarBackgroundByName(string name)
    {
        // An empty FullName reaches here as "". A null FullName never arrives from
        // OnFullNameChanged because its type check filters it out.
        if (string.IsNullOrEmpty(name))
        {
            // Use first background if no name provided
            AvatarImageSource = new SvgImageSource(new Uri(avatarBackgrounds[0]));
            return;
        }

        // Simple hash function to get consistent background per name
        int hash = Math.Abs(name.GetHashCode()) % avatarBackgrounds.Length;
        // With the current 34 entries, hash falls in 0..33.
        var uri = new Uri(avatarBackgrounds[hash]);
        AvatarImageSource = new SvgImageSource(uri);
    }

    // Change the background every time FullName is modified.
    private static void OnFullNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AvatarControl avatarControl)
        {
            // A null new value fails this pattern, so the previous background stays in place.
            if (e.NewValue is string name)
            {
                // e.NewValue holds the full stored string, not the initial that the getter
                // returns, so the background depends on the whole name.
                avatarControl.SetAvatarBackgroundByName(name);
            }
        }
    }

    /// <summary>
    /// Reads return only the upper-cased first character: setting "student" and then reading gives
    /// "S". The full string stays in the dependency property. The change callback does not run for
    /// the empty default, so AvatarImageSource stays null until a name is set.
    /// </summary>
    public string FullName
    {
        // Set the full name as normal, then get the first initial of the said name
        get => string.IsNullOrEmpty((string)GetValue(FullNameProperty)) ? "" : char.ToUpper(((string)GetValue(FullNameProperty))[0]).ToString();
        set => SetValue(FullNameProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }


    public AvatarControl()
    {
        this.InitializeComponent();
    }
}
