/*
 * Turns a small subset of HTML into a WinUI Paragraph. The text is scanned left to right for the
 * nearest opening, closing or self-closing tag, and the text before each tag becomes inlines
 * styled by the top of a format stack. Bold, italic, underline and anchor tags push a copy of the
 * current format with one more setting, so nested styles accumulate, and closing tags pop it.
 * Anchor text becomes a hyperlink to its href, while other text is searched for bare URLs that
 * open through the system launcher when clicked. DisplayHtml replaces a RichTextBlock's content
 * with the result.
 */
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Text;
using Windows.UI.Text;

namespace ClassControl.UI.Controllers;

/// <summary>
/// HTML 文本格式化解析器
/// </summary>
public static class HtmlToRichTextParser
{
    // 预编译正则表达式以提高性能
    private static readonly Regex OpeningTagRegex = new(@"<(\w+)(?:\s[^>]*)?>", RegexOptions.Compiled);
    private static readonly Regex ClosingTagRegex = new(@"</(\w+)>", RegexOptions.Compiled);
    private static readonly Regex SelfClosingTagRegex = new(@"<(\w+)(?:\s[^>]*)?\s*/>", RegexOptions.Compiled);
    private static readonly Regex UrlRegex = new(@"(?<=\n|\r|\s|^)(http:\/\/|https:\/\/|www[.]){0,1}([-A-Za-z0-9]+[.])+([-A-Za-z]{2,10}){1}([/]{1}[-A-Za-z0-9+&@#%=\~'!_()|?.,:]{0,100}){0,10}(\?[^\s\t\n]*){0,1}(?=\n|\r|\s|$)", RegexOptions.Compiled);
    
    /// <summary>
    /// 解析 HTML 并生成可嵌入到现有 RichTextBlock 的格式化段落
    /// </summary>
    /// <param name="html">HTML 字符串</param>
    /// <param name="linkBrush">链接颜色画刷，如果为 null 则使用资源中的链接颜色</param>
    /// <returns>Paragraph</returns>
    public static Paragraph ParseHtmlToParagraph(string html, Brush? linkBrush = null)
    {
        var paragraph = new Paragraph();
        
        // Null or empty input still yields a paragraph holding one empty run.
        if (string.IsNullOrEmpty(html))
        {
            paragraph.Inlines.Add(new Run { Text = "" });
            return paragraph;
        }
        
        // 解析 HTML 并构建 Paragraph
        ParseHtml(html, paragraph, linkBrush);
        
        return paragraph;
    }
    
    /// <summary>
    /// 解析 HTML 并将内容添加到指定的 Paragraph 中（非递归实现，避免栈溢出）
    /// </summary>
    private static void ParseHtml(string html, Paragraph paragraph, Brush? linkBrush)
    {
        int position = 0;
        var formatStack = new Stack<TextFormat>();
        
        // 确定链接颜色：优先使用传入的颜色，否则使用资源中的链接颜色
        Brush defaultLinkBrush = (linkBrush ?? Application.Current.Resources["ClassDetailNoticeLink"] as Brush)!;
        
        // Each pass consumes the text before the nearest tag plus that tag, so position only moves
        // forward and the loop ends when no tag remains.
        while (position < html.Length)
        {
            // 查找下一个标签
            var openingTagMatch = OpeningTagRegex.Match(html, position);
            var closingTagMatch = ClosingTagRegex.Match(html, position);
            // "<br />" matches both the opening and self-closing patterns at the same index; the
            // opening branch needs a strictly smaller index, so the self-closing branch takes it
            // and it becomes a line break.
            var selfClosingTagMatch = SelfClosingTagRegex.Match(html, position);

            // 处理文本内容
            if (openingTagMatch.Success && (!closingTagMatch.Success || openingTagMatch.Index < closingTagMatch.Index) &&
                (!selfClosingTagMatch.Success || openingTagMatch.Index < selfClosingTagMatch.Index))
            {
                AddTextBeforeTag(html, position, openingTagMatch.Index, paragraph, formatStack, defaultLinkBrush);
                ProcessOpeningTag(openingTagMatch, formatStack);
                position = openingTagMatch.Index + openingTagMatch.Length;
            }
            else if (closingTagMatch.Success && (!selfClosingTagMatch.Success || closingTagMatch.Index < selfClosingTagMatch.Index))
            {
                AddTextBeforeTag(html, position, closingTagMatch.Index, paragraph, formatStack, defaultLinkBrush);
                ProcessClosingTag(closingTagMatch, formatStack);
                position = closingTagMatch.Index + closingTagMatch.Length;
            }
            else if (selfClosingTagMatch.Success)
            {
                // Self-closing tags other than br produce no output.
                AddTextBeforeTag(html, position, selfClosingTagMatch.Index, paragraph, formatStack, defaultLinkBrush);
                // 处理自闭合标签（如 <br/>）
                if (selfClosingTagMatch.Groups[1].Value.Equals("br", StringComparison.OrdinalIgnoreCase))
                    paragraph.Inlines.Add(new LineBreak());
                position = selfClosingTagMatch.Index + selfClosingTagMatch.Length;
            }
            else
            {
                // 没有更多标签，添加剩余文本
                AddFormattedText(html.Substring(position), paragraph, formatStack, defaultLinkBrush);
                // The rest of the text after the last tag has been added, so the scan stops.
                break;
            }
        }
    }

    /// <summary>
    /// Adjacent tags such as "&lt;b&gt;&lt;i&gt;" leave no text between them, so nothing is added.
    /// </summary>
    private static void AddTextBeforeTag(string html, int start, int end, Paragraph paragraph, Stack<TextFormat> stack, Brush linkBrush)
    {
        if (start < end)
        {
            AddFormattedText(html.Substring(start, end - start), paragraph, stack, linkBrush);
        }
    }

    /// <summary>
    /// 根据当前格式栈添加格式化文本
    /// </summary>
    private static void AddFormattedText(string text, Paragraph paragraph, Stack<TextFormat> stack, Brush linkBrush)
    {
        // Whitespace-only text is dropped, so in "<b>a</b> <i>b</i>" the space vanishes and "a"
        // and "b" render side by side.
        if (string.IsNullOrWhiteSpace(text))
            return;

        // <a href> 内的文本是指向其 href 的可点击链接
        string? href = stack.Count > 0 ? stack.Peek().Href : null;
        if (href != null && Uri.TryCreate(href.StartsWith("http") ? href : "https://" + href, UriKind.Absolute, out var hrefUri))
        {
            // NavigateUri lets the Hyperlink navigate itself; the whole text is one link and
            // carries no bold, italic or underline.
            paragraph.Inlines.Add(new Hyperlink { Inlines = { new Run { Text = text } }, Foreground = linkBrush, NavigateUri = hrefUri });
            return;
        }

        // 检测 URL 并转换为可点击链接
        var urlMatches = UrlRegex.Matches(text);
        if (urlMatches.Count > 0)
        {
            // lastIndex marks the end of the previous URL, so the gaps between URLs become
            // ordinary styled runs.
            int lastIndex = 0;
            foreach (Match urlMatch in urlMatches)
            {
                // 添加 URL 之前的普通文本
                if (urlMatch.Index > lastIndex)
                {
                    AddRun(text.Substring(lastIndex, urlMatch.Index - lastIndex), paragraph, stack);
                }

                // 创建可点击的超链接
                var url = urlMatch.Value;
                var hyperlink = new Hyperlink
                {
                    Inlines = { new Run { Text = url } },
                    Foreground = linkBrush
                };

                // Each handler captures its own url. Errors from building the Uri or launching it
                // are swallowed.
                hyperlink.Click += async (s, e) =>
                {
                    try
                    {
                        string fullUrl = url.StartsWith("http") ? url : "https://" + url;
                        await Windows.System.Launcher.LaunchUriAsync(new Uri(fullUrl));
                    }
                    catch (Exception)
                    {
                        // Ignore errors
                    }
                };

                paragraph.Inlines.Add(hyperlink);
                lastIndex = urlMatch.Index + urlMatch.Length;
            }

            // 添加最后剩余的文本
            if (lastIndex < text.Length)
            {
                AddRun(text.Substring(lastIndex), paragraph, stack);
            }
        }
        else
        {
            // 没有 URL，直接添加文本
            AddRun(text, paragraph, stack);
        }
    }

    /// <summary>
    /// Only the top format is read, because each pushed format already copies its parent's
    /// settings; with an empty stack the run is plain.
    /// </summary>
    private static void AddRun(string text, Paragraph paragraph, Stack<TextFormat> stack)
    {
        var run = new Run { Text = text };

        if (stack.Count > 0)
        {
            var format = stack.Peek();

            if (format.IsBold)
                run.FontWeight = FontWeights.Bold;

            if (format.IsItalic)
                run.FontStyle = FontStyle.Italic;

            if (format.IsUnderline)
                run.TextDecorations = TextDecorations.Underline;
        }

        paragraph.Inlines.Add(run);
    }
    
    /// <summary>
    /// 处理开始标签
    /// </summary>
    private static void ProcessOpeningTag(Match match, Stack<TextFormat> stack)
    {
        // Lowercasing lets "<B>" and "<b>" behave alike; unknown tags such as <p> leave the stack
        // unchanged.
        string tagName = match.Groups[1].Value.ToLower();
        
        switch (tagName)
        {
            case "b":
            case "strong":
                // Copying the top keeps outer styles, so in "<b><i>x</i></b>" the text x is both
                // bold and italic.
                if (stack.Count > 0)
                    stack.Push(new TextFormat(stack.Peek()));
                else
                    stack.Push(new TextFormat());
                stack.Peek().IsBold = true;
                break;
                
            case "i":
            case "em":
                if (stack.Count > 0)
                    stack.Push(new TextFormat(stack.Peek()));
                else
                    stack.Push(new TextFormat());
                stack.Peek().IsItalic = true;
                break;
                
            case "u":
                if (stack.Count > 0)
                    stack.Push(new TextFormat(stack.Peek()));
                else
                    stack.Push(new TextFormat());
                stack.Peek().IsUnderline = true;
                break;
                
            case "a":
                // 解析 href 属性
                string? href = GetAttributeValue(match.Value, "href");
                // An anchor without a non-empty href pushes nothing.
                if (!string.IsNullOrEmpty(href))
                {
                    if (stack.Count > 0)
                        stack.Push(new TextFormat(stack.Peek()));
                    else
                        stack.Push(new TextFormat());
                    stack.Peek().Href = href;
                }
                break;
        }
    }
    
    /// <summary>
    /// 处理结束标签
    /// </summary>
    private static void ProcessClosingTag(Match match, Stack<TextFormat> stack)
    {
        string tagName = match.Groups[1].Value.ToLower();
        
        switch (tagName)
        {
            case "b":
            case "strong":
            case "i":
            case "em":
            case "u":
            case "a":
                // Any of these closing tags pops the top format, whichever tag pushed it; a
                // closing tag on an empty stack is ignored.
                if (stack.Count > 0)
                    stack.Pop();
                break;
        }
    }
    
    /// <summary>
    /// 获取属性值
    /// </summary>
    private static string? GetAttributeValue(string tag, string attributeName)
    {
        // The pattern is built per call from the attribute name. Values must be quoted with ' or "
        // and contain neither quote; an unquoted value gives null.
        var regex = new Regex(attributeName + @"\s*=\s*[""']([^""']*)[""']");
        var match = regex.Match(tag);
        return match.Success ? match.Groups[1].Value : null;
    }


    /// <summary>
    ///将生成的 Paragraph 添加到现有的 RichTextBlock
    /// </summary>
public static void DisplayHtml(RichTextBlock richTextBlock, string html, Brush? linkBrush = null)
{
    // A null target is ignored without error.
    if (richTextBlock == null)
        return;
        
    var paragraph = ParseHtmlToParagraph(html, linkBrush);
    // Existing blocks are cleared first, so each call replaces the content rather than appending.
    richTextBlock.Blocks.Clear();
    richTextBlock.Blocks.Add(paragraph);
}

}

/// <summary>
/// 当前文本的格式状态
/// </summary>
public class TextFormat
{
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public bool IsUnderline { get; set; }
    /// <summary>
    /// Href is copied into nested formats, so bold text inside an anchor is still treated as link
    /// text.
    /// </summary>
    public string? Href { get; set; }
    
    public TextFormat()
    {
        IsBold = false;
        IsItalic = false;
        IsUnderline = false;
    }
    
    /// <summary>
    /// The copy carries all four settings, which lets a nested tag add one property to what its
    /// parents set.
    /// </summary>
    public TextFormat(TextFormat other)
    {
        IsBold = other.IsBold;
        IsItalic = other.IsItalic;
        IsUnderline = other.IsUnderline;
        Href = other.Href;
    }
}
