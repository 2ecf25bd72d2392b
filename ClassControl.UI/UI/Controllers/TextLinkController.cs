using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Windows.System;
using System.Text.RegularExpressions;
using FontWeights = Microsoft.UI.Text.FontWeights;

namespace ClassControl.UI.Controllers;

/// <summary>
/// Controller for displaying text with clickable URL links in a RichTextBlock
/// </summary>
public static class TextLinkController
{
    // Compile regex once for better performance
    private static readonly Regex UrlRegex = new Regex(
        @"(?<=\n|\r|\s|^)(http:\/\/|https:\/\/|www[.]){0,1}([-A-Za-z0-9]+[.])+([-A-Za-z]{2,10}){1}([/]{1}[-A-Za-z0-9+&@#%=\~'!_()|?.,:]{0,100}){0,10}(\?[^\s\t\n]*){0,1}(?=\n|\r|\s|$)",
        RegexOptions.Compiled);

    /// <summary>
    /// Creates a paragraph with text containing clickable URL links
    /// </summary>
    /// <param name="text">The text content with URLs</param>
    /// <param name="linkBrush">The brush to use for hyperlink color</param>
    public static Paragraph CreateLinkParagraph(string text, Brush? linkBrush = null)
    {
        var paragraph = new Paragraph();
        
        if (string.IsNullOrEmpty(text))
        {
            // Empty input still gives one empty Run, so the returned paragraph is never empty.
            paragraph.Inlines.Add(new Run { Text = "" });
            return paragraph;
        }

        var lastIndex = 0;
        var matches = UrlRegex.Matches(text);

        foreach (Match match in matches)
        {
            // Add text before the URL
            if (match.Index > lastIndex)
            {
                // Text between links is kept as plain Runs. For example, "see a.com now" becomes
                // Run "see ", link "a.com", Run " now".
                paragraph.Inlines.Add(new Run { Text = text.Substring(lastIndex, match.Index - lastIndex) });
            }

            // Add the URL as a hyperlink
            var url = match.Value;
            var hyperlink = new Hyperlink();
            hyperlink.Inlines.Add(new Run { Text = url });
            hyperlink.Foreground = linkBrush ?? Application.Current.Resources["ClassDetailNoticeLink"] as Brush;

            // Handle click to open URL using a closure to capture the url
            var capturedUrl = url;
            hyperlink.Click += async (s, e) =>
            {
                try
                {
                    await Launcher.LaunchUriAsync(new Uri(capturedUrl.StartsWith("http") ? capturedUrl : "https://" + capturedUrl));
                }
                catch (Exception) { }
            };

            paragraph.Inlines.Add(hyperlink);

            // Matches come in order and do not overlap, so the next gap starts right after this
            // link.
            lastIndex = match.Index + match.Length;
        }

        // Add remaining text after the last URL
        if (lastIndex < text.Length)
        {
            paragraph.Inlines.Add(new Run { Text = text.Substring(lastIndex) });
        }

        return paragraph;
    }

    /// <summary>
    /// Displays text in a RichTextBlock with recognized URLs as clickable links
    /// </summary>
    public static void DisplayTextWithLinks(RichTextBlock richTextBlock, string text, Brush? linkBrush = null)
    {
        if (richTextBlock == null)
        {
            return;
        }

        var paragraph = CreateLinkParagraph(text, linkBrush);
        // Clearing first means the block always shows only the new text.
        richTextBlock.Blocks.Clear();
        richTextBlock.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Checks if the text contains any recognized URLs
    /// </summary>
    public static bool ContainsUrls(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        return UrlRegex.IsMatch(text);
    }

    /// <summary>
    /// Extracts all URLs from the text
    /// </summary>
    public static List<string> ExtractUrls(string text)
    {
        var urls = new List<string>();
        
        if (string.IsNullOrEmpty(text))
        {
            return urls;
        }

        var matches = UrlRegex.Matches(text);
        foreach (Match match in matches)
        {
            var url = match.Value;
            // Add https:// prefix if missing
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Uses the same prefixing as the click handler, so every returned string starts
                // with a scheme.
                url = "https://" + url;
            }
            urls.Add(url);
        }

        return urls;
    }
}
