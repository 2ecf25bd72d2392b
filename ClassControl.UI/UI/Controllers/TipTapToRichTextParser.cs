/*
 * Renders notice content into a StackPanel from a plan built by NoticeContentProcessor. Each
 * paragraph block becomes a RichTextBlock filled with Runs, Hyperlinks and LineBreaks, and each
 * link-preview block becomes a LinkPreviewCardControl. The work is split into slices: RenderSlice
 * counts operations, characters and elapsed time. Once any limit is reached, the loop awaits a
 * low-priority dispatcher callback so the UI thread can handle other work between chunks.
 * Cancellation is checked before every block and inline and after every yield, and stopping keeps
 * the children already added; failures are logged unless the token was cancelled.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Windows.Foundation;
using Windows.UI.Text;
using Microsoft.UI.Text;
using ClassControl.Domain.Models.Notice;
using ClassControl.UI.View.ClassDetail;
using ClassControl.Common;

namespace ClassControl.UI.Controllers {
public static class TipTapToRichTextParser
{
    /// <summary>
    /// One instance lives for a whole render; Restart resets the counters and the clock after each
    /// yield.
    /// </summary>
    private sealed class RenderSlice
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private int _operations;
        private int _characters;
        /// <summary>
        /// Any single limit triggers a yield: eight recorded operations, 1024 characters, or 4 ms.
        /// A 2000-character run counts once, so it is added whole and the yield comes after it.
        /// </summary>
        public bool ShouldYield => _stopwatch.Elapsed.TotalMilliseconds >= UiSliceMilliseconds
            || _operations >= MaxOperationsPerSlice
            || _characters >= MaxCharactersPerSlice;
        public void RecordOperation(int characters = 0) { _operations++; _characters += characters; }
        public void Restart() { _operations = 0; _characters = 0; _stopwatch.Restart(); }
    }
    private const double UiSliceMilliseconds = 4;
    private const int MaxOperationsPerSlice = 8;
    private const int MaxCharactersPerSlice = 1024;
    public static async Task RenderTipTapContentAsync(
        StackPanel contentStackPanel, 
        string content, 
        Brush? linkBrush = null,
        double fontSize = 12.0,
        FontWeight? fontWeight = null,
        Brush? foregroundBrush = null,
        Thickness? padding = null,
        CancellationToken cancellationToken = default)
    {
        // A null panel or blank content returns before Clear, leaving the current children
        // untouched.
        if (contentStackPanel == null || string.IsNullOrWhiteSpace(content))
            return;

        try
        {
            var plan = await NoticeContentProcessor.GetPlanAsync(content, cancellationToken);
            // A null plan or cancellation during planning also leaves the old children visible.
            if (plan is null || cancellationToken.IsCancellationRequested) return;
            await RenderPlanAsync(contentStackPanel, plan, linkBrush, fontSize, fontWeight,
                foregroundBrush, padding, cancellationToken);
        }
        catch (Exception ex)
        {
            // Exceptions raised once cancellation is requested, including those from GetPlanAsync,
            // are not logged.
            if (!cancellationToken.IsCancellationRequested)
                Logger.E(ex, $"[TipTapToRichTextParser] Failed to render content (length={content.Length})");
        }
    }

    private static async Task RenderPlanAsync(
        StackPanel contentStackPanel,
        NoticeContentPlan plan,
        Brush? linkBrush,
        double fontSize,
        FontWeight? fontWeight,
        Brush? foregroundBrush,
        Thickness? padding,
        CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) return;

        // Clearing only once the plan exists keeps the old content on screen while the plan is
        // built.
        contentStackPanel.Children.Clear();
        var dispatcherQueue = contentStackPanel.DispatcherQueue;
        Brush linkBrushResource = linkBrush ?? (Application.Current.Resources["ClassDetailNoticeLink"] as Brush)!;
        var slice = new RenderSlice();

        foreach (var block in plan.Blocks)
        {
            if (cancellationToken.IsCancellationRequested) return;
            if (block is NoticeParagraphPlan paragraphPlan)
            {
                var richTextBlock = CreateRichTextBlock(fontSize, fontWeight, foregroundBrush, padding);
                var paragraph = new Paragraph();
                richTextBlock.Blocks.Add(paragraph);
                // The block is attached before its inlines are filled, so text appears
                // progressively across yields.
                contentStackPanel.Children.Add(richTextBlock);
                slice.RecordOperation();
                // A true result means cancelled; returning stops here and keeps what was already
                // added.
                if (await YieldIfNeededAsync(slice, dispatcherQueue, cancellationToken)) return;

                foreach (var inlineNode in paragraphPlan.Inlines)
                {
                    if (cancellationToken.IsCancellationRequested) return;
                    if (inlineNode is NoticeTextRunPlan textPlan)
                    {
                        AddTextInline(paragraph, textPlan, linkBrushResource);
                        slice.RecordOperation(textPlan.Text.Length);
                    }
                    else if (inlineNode is NoticeLineBreakPlan)
                    {
                        paragraph.Inlines.Add(new LineBreak());
                        slice.RecordOperation();
                    }
                    // Checked after every inline; inline kinds other than text and line break
                    // record nothing but still pass through this check.
                    if (await YieldIfNeededAsync(slice, dispatcherQueue, cancellationToken)) return;
                }
            }
            else if (block is NoticeLinkPreviewPlan previewPlan)
            {
                var linkPreviewCard = new LinkPreviewCardControl();
                linkPreviewCard.SetMetadata(new NoticeLinkPreviewAttrs
                {
                    URL = previewPlan.Url,
                    Title = previewPlan.Title,
                    Description = previewPlan.Description,
                    Image = previewPlan.Image
                });
                linkPreviewCard.Margin = new Thickness(0, 8, 0, 8);
                contentStackPanel.Children.Add(linkPreviewCard);
                slice.RecordOperation();
                if (await YieldIfNeededAsync(slice, dispatcherQueue, cancellationToken)) return;
            }
        }
    }

    private static async Task<bool> YieldIfNeededAsync(
        RenderSlice slice,
        DispatcherQueue? dispatcherQueue,
        CancellationToken cancellationToken)
    {
        // Even without a yield this reports cancellation, so every caller can stop immediately.
        if (!slice.ShouldYield) return cancellationToken.IsCancellationRequested;
        // With no DispatcherQueue, a 1 ms Task.Delay gives the pause instead.
        if (dispatcherQueue is null) await Task.Delay(1);
        else await YieldToDispatcherAsync(dispatcherQueue);
        slice.Restart();
        return cancellationToken.IsCancellationRequested;
    }

    private static Task YieldToDispatcherAsync(DispatcherQueue dispatcherQueue)
    {
        var completion = new TaskCompletionSource<bool>();
        // Low priority lets work queued at Normal or High run first; if TryEnqueue fails, the task
        // completes at once and its result is ignored, so rendering continues without a pause.
        if (!dispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => completion.TrySetResult(true)))
            completion.TrySetResult(false);
        return completion.Task;
    }

    /// <summary>
    /// Null options leave the control's own defaults in place; wrapping is always on.
    /// </summary>
    private static RichTextBlock CreateRichTextBlock(double fontSize, FontWeight? fontWeight, Brush? foregroundBrush, Thickness? padding)
    {
        var richTextBlock = new RichTextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = fontSize
        };

        if (fontWeight.HasValue) richTextBlock.FontWeight = fontWeight.Value;
        if (foregroundBrush != null) richTextBlock.Foreground = foregroundBrush;
        if (padding.HasValue) richTextBlock.Padding = padding.Value;

        return richTextBlock;
    }

    private static void AddTextInline(Paragraph paragraph, NoticeTextRunPlan textPlan, Brush linkBrush)
    {
        var run = new Run { Text = textPlan.Text };
        if (textPlan.IsBold) run.FontWeight = FontWeights.Bold;
        if (textPlan.IsItalic) run.FontStyle = FontStyle.Italic;
        if (textPlan.IsUnderline) run.TextDecorations = TextDecorations.Underline;

        // Runs without LinkHref are added directly; otherwise the styled Run is wrapped in a
        // Hyperlink.
        if (string.IsNullOrEmpty(textPlan.LinkHref))
        {
            paragraph.Inlines.Add(run);
            return;
        }

        var hyperlink = new Hyperlink { Foreground = linkBrush };
        hyperlink.Inlines.Add(run);
        var capturedHref = textPlan.LinkHref;
        hyperlink.Click += async (sender, args) =>
        {
            try
            {
                var uri = new Uri(capturedHref!);
                // Only http and https are launched; a "mailto:" href returns without action, and a
                // relative or malformed href throws from the Uri constructor and is logged.
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return;
                await Windows.System.Launcher.LaunchUriAsync(uri);
            }
            catch (Exception ex) { Logger.E(ex, "[TipTapToRichTextParser] Failed to launch URL"); }
        };
        paragraph.Inlines.Add(hyperlink);
    }
}
}
