/*
 * Provides a templated control that shows a title and an optional subtitle. Two dependency
 * properties hold the text. Whenever either one changes, or the template is applied, UpdateText
 * copies both values into the TextBlocks named in the template. The subtitle block is collapsed
 * when its text is null or empty.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ClassControl.UI.View.Settings;

public sealed class ListViewItemCustomControl : Microsoft.UI.Xaml.Controls.Control
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(ListViewItemCustomControl),
            new PropertyMetadata(string.Empty, OnTitleChanged));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(
            nameof(Subtitle),
            typeof(string),
            typeof(ListViewItemCustomControl),
            new PropertyMetadata(string.Empty, OnSubtitleChanged));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public ListViewItemCustomControl()
    {
        // This makes the control load the default style keyed by its own type, and that style's
        // template supplies TitleTextBlock and SubtitleTextBlock.
        this.DefaultStyleKey = typeof(ListViewItemCustomControl);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Property changes made before the template is applied find no template parts, so the text
        // is pushed again once the parts exist.
        UpdateText();
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ListViewItemCustomControl control)
        {
            control.UpdateText();
        }
    }

    private static void OnSubtitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ListViewItemCustomControl control)
        {
            control.UpdateText();
        }
    }

    /// <summary>
    /// Each missing template part is skipped on its own, so a template without a subtitle block
    /// still shows the title.
    /// </summary>
    private void UpdateText()
    {
        if (GetTemplateChild("TitleTextBlock") is TextBlock titleTextBlock)
        {
            titleTextBlock.Text = Title;
        }

        if (GetTemplateChild("SubtitleTextBlock") is TextBlock subtitleTextBlock)
        {
            subtitleTextBlock.Text = Subtitle;
            // For example, a Subtitle of "" collapses the block so no empty line is left, and any
            // non-empty value shows it again.
            subtitleTextBlock.Visibility = string.IsNullOrEmpty(Subtitle) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
