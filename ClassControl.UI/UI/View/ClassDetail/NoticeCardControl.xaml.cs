/*
 * Shows a notice card whose notice string is rendered as rich text into ContentStackPanel. Setting
 * Notice updates the IsNoticeEmpty and HasNotice flags and, once the control is loaded, queues a
 * low-priority render on the dispatcher. The queued render passes the string to
 * TipTapToRichTextParser, and a shared CancellationTokenSource lets each newer render or an unload
 * signal the older one to stop. Loading triggers a render and a binding refresh, and the view-more
 * button raises ViewMoreClick.
 */
using ClassControl.Common;
using ClassControl.UI.Controllers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading;

namespace ClassControl.UI.View.ClassDetail;

public sealed partial class NoticeCardControl : UserControl
{
    public NoticeCardControl()
    {
        this.InitializeComponent();
        this.Loaded += OnControlLoaded;
        this.Unloaded += OnControlUnloaded;
    }


    /// <summary>
    /// True only between Loaded and Unloaded; renders and binding refreshes are skipped while it is
    /// false.
    /// </summary>
    private bool _isLoaded;
    /// <summary>
    /// Collapses repeated render requests into one queued dispatcher callback until that callback
    /// runs.
    /// </summary>
    private bool _renderQueued;
    private CancellationTokenSource? _renderCts;

    /// <summary>
    /// Defaults of true here and false for HasNotice match the empty default Notice, so the flags
    /// agree before any notice is set.
    /// </summary>
    public static readonly DependencyProperty IsNoticeEmptyProperty = DependencyProperty.Register(
        nameof(IsNoticeEmpty), typeof(bool), typeof(NoticeCardControl), new PropertyMetadata(true));

    public static readonly DependencyProperty HasNoticeProperty = DependencyProperty.Register(
        nameof(HasNotice), typeof(bool), typeof(NoticeCardControl), new PropertyMetadata(false));

    public static readonly DependencyProperty NoticeProperty = DependencyProperty.Register(
        nameof(Notice), typeof(string), typeof(NoticeCardControl),
        new PropertyMetadata(string.Empty, OnNoticeChanged));

    public static readonly DependencyProperty NoticeCreatedAtProperty = DependencyProperty.Register(
        nameof(NoticeCreatedAt), typeof(DateTime), typeof(NoticeCardControl), new PropertyMetadata(default(DateTime)));

    public static readonly DependencyProperty NoticeTitleProperty = DependencyProperty.Register(
        nameof(NoticeTitle), typeof(string), typeof(NoticeCardControl), new PropertyMetadata(string.Empty));

    public event EventHandler? ViewMoreClick;

    public string Notice
    {
        get => (string)GetValue(NoticeProperty);
        set => SetValue(NoticeProperty, value);
    }

    public bool IsNoticeEmpty
    {
        get => (bool)GetValue(IsNoticeEmptyProperty);
        private set => SetValue(IsNoticeEmptyProperty, value);
    }

    public bool HasNotice
    {
        get => (bool)GetValue(HasNoticeProperty);
        private set => SetValue(HasNoticeProperty, value);
    }

    public DateTime NoticeCreatedAt
    {
        get => (DateTime)GetValue(NoticeCreatedAtProperty);
        set => SetValue(NoticeCreatedAtProperty, value);
    }

    public string NoticeTitle
    {
        get => (string)GetValue(NoticeTitleProperty);
        set => SetValue(NoticeTitleProperty, value);
    }

    private void OnControlLoaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = true;
        RequestRender();
        RefreshRelativeTime();
    }

    private void OnControlUnloaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = false;
        _renderCts?.Cancel();
        _renderCts?.Dispose();
        _renderCts = null;
    }

    public void RefreshRelativeTime()
    {
        if (!_isLoaded)
            return;


        // Re-evaluates the compiled bindings so bound values are recomputed on demand.
        Bindings.Update();
    }

    private static void OnNoticeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NoticeCardControl control)
        {
            var notice = e.NewValue as string;
            // Null or "" gives IsNoticeEmpty true and HasNotice false; any other string flips
            // both.
            control.IsNoticeEmpty = string.IsNullOrEmpty(notice);
            control.HasNotice = !control.IsNoticeEmpty;

            // When not yet loaded, OnControlLoaded requests the render instead.
            if (control._isLoaded)
                control.RequestRender();
        }
    }

    private void RequestRender()
    {
        // Cancels before the early return so an in-flight render is signalled even when a callback
        // is already queued.
        _renderCts?.Cancel();

        if (!_isLoaded || _renderQueued)
            return;

        _renderQueued = true;

        bool enqueued = DispatcherQueue.TryEnqueue(
            DispatcherQueuePriority.Low,
            () =>
            {
                // Cleared before rendering so a notice change during the render can queue another
                // pass.
                _renderQueued = false;
                if (_isLoaded)
                    RenderNoticeContent();
            });

        if (!enqueued)
        {
            // Without this reset a refused enqueue would leave the flag set and block every later
            // request.
            _renderQueued = false;
        }
    }

    public async void RenderNoticeContent()
    {
        if (ContentStackPanel == null)
            return;

        if (string.IsNullOrEmpty(Notice))
        {
            // An empty notice clears old content instead of parsing.
            ContentStackPanel.Children.Clear();
            return;
        }

        // Signals the earlier render to stop before this one starts writing into the same panel.
        _renderCts?.Cancel();
        _renderCts?.Dispose();
        _renderCts = new CancellationTokenSource();

        // The as-casts yield null when a key is missing or not a Brush, and null is passed on
        // unchanged.
        var linkBrush = Application.Current.Resources["ClassDetailNoticeLink"] as Microsoft.UI.Xaml.Media.Brush;
        var textBrush = Application.Current.Resources["ClassDetailNoticeText"] as Microsoft.UI.Xaml.Media.Brush;

        try
        {
            await TipTapToRichTextParser.RenderTipTapContentAsync(
                ContentStackPanel,
                Notice,
                linkBrush,
                14,
                Microsoft.UI.Text.FontWeights.Medium,
                textBrush,
                cancellationToken: _renderCts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is expected when superseded; other errors are logged because an
            // exception leaving an async void method reaches no caller.
            Logger.E(ex, "[NoticeCardControl] Failed to render notice",
                caller: nameof(RenderNoticeContent));
        }
    }

    private void ViewMoreButton_Click(object sender, RoutedEventArgs e)
    {
        ViewMoreClick?.Invoke(this, EventArgs.Empty);
    }
}
