/*
 * Displays one notice: it picks a classroom icon and colors for the notice's classroom, switches
 * among three visual layout states driven by boolean dependency properties, and renders the
 * notice's rich content into a stack panel. Changes to NoticeData or ContentForeground go through
 * RequestRender, which cancels any running render through the shared CancellationTokenSource and
 * merges repeated requests into one low-priority dispatcher callback. Rendering happens only while
 * loaded: Loaded sets the flag, applies the layout state and requests a render, and Unloaded
 * clears the flag and cancels and discards the token source. The icon is refreshed on every
 * NoticeData change, loaded or not.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using ClassControl.Domain.Models.Classroom;
using System;
using System.ComponentModel;
using System.Threading;

namespace ClassControl.UI.View.Student.Components;

public sealed partial class NoticeItemControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Gates rendering: RequestRender and the queued callback both check it, so nothing is rendered
    /// between Unloaded and the next Loaded.
    /// </summary>
    private bool _isLoaded;
    /// <summary>
    /// True while a dispatcher callback is pending, so further requests before it runs add no
    /// second render.
    /// </summary>
    private bool _renderQueued;
    /// <summary>
    /// Belongs to the render in progress; replaced when each render starts, cancelled by every
    /// RequestRender, and disposed and set to null on unload.
    /// </summary>
    private CancellationTokenSource? _renderCts;
    /// <summary>
    /// Holds the icon string that UpdateClassroomIcon converts into path geometry; null until a
    /// notice has been processed.
    /// </summary>
    private string _classroomIcon;

    #region Properties

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Read-only; bound views learn of changes only through the PropertyChanged raised in
    /// UpdateClassroomIcon.
    /// </summary>
    public string ClassroomIcon
    {
        get => _classroomIcon;
    }

    #endregion Properties
    public NoticeItemControl()
    {
        this.InitializeComponent();
        this.Loaded += OnControlLoaded;
        this.Unloaded += OnControlUnloaded;
    }

    #region DependencyProperty - ShowIcon

    /// <summary>
    /// Defaults to true; it takes effect only in the plain default layout, because
    /// UpdateLayoutState sets the icon's visibility in that branch alone.
    /// </summary>
    public static readonly DependencyProperty ShowIconProperty =
        DependencyProperty.Register(
            nameof(ShowIcon),
            typeof(bool),
            typeof(NoticeItemControl),
            new PropertyMetadata(true, OnShowIconChanged));

    public bool ShowIcon
    {
        get => (bool)GetValue(ShowIconProperty);
        set => SetValue(ShowIconProperty, value);
    }

    private static void OnShowIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NoticeItemControl control)
        {
            control.UpdateLayoutState();
        }
    }

    #endregion DependencyProperty - ShowIcon

    #region DependencyProperty - SwapContentAndTime

    /// <summary>
    /// Takes priority over the other layout flags: when true, the swapped state is chosen whatever
    /// UseEqualMargins or ShowIcon say.
    /// </summary>
    public static readonly DependencyProperty SwapContentAndTimeProperty =
        DependencyProperty.Register(
            nameof(SwapContentAndTime),
            typeof(bool),
            typeof(NoticeItemControl),
            new PropertyMetadata(false, OnSwapContentAndTimeChanged));

    public bool SwapContentAndTime
    {
        get => (bool)GetValue(SwapContentAndTimeProperty);
        set => SetValue(SwapContentAndTimeProperty, value);
    }

    private static void OnSwapContentAndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NoticeItemControl control)
        {
            control.UpdateLayoutState();
        }
    }

    #endregion DependencyProperty - SwapContentAndTime

    #region DependencyProperty - UseEqualMargins

    /// <summary>
    /// Matters only while SwapContentAndTime is false.
    /// </summary>
    public static readonly DependencyProperty UseEqualMarginsProperty =
        DependencyProperty.Register(
            nameof(UseEqualMargins),
            typeof(bool),
            typeof(NoticeItemControl),
            new PropertyMetadata(false, OnUseEqualMarginsChanged));

    public bool UseEqualMargins
    {
        get => (bool)GetValue(UseEqualMarginsProperty);
        set => SetValue(UseEqualMarginsProperty, value);
    }

    private static void OnUseEqualMarginsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NoticeItemControl control)
        {
            control.UpdateLayoutState();
        }
    }

    #endregion DependencyProperty - UseEqualMargins

    #region DependencyProperty - ContentForeground

    /// <summary>
    /// A null value makes the text fall back to the ClassDetailTextHeading resource.
    /// </summary>
    public static readonly DependencyProperty ContentForegroundProperty =
        DependencyProperty.Register(
            nameof(ContentForeground),
            typeof(Microsoft.UI.Xaml.Media.Brush),
            typeof(NoticeItemControl),
            new PropertyMetadata(null, OnContentForegroundChanged));

    public Microsoft.UI.Xaml.Media.Brush ContentForeground
    {
        get => (Microsoft.UI.Xaml.Media.Brush)GetValue(ContentForegroundProperty);
        set => SetValue(ContentForegroundProperty, value);
    }

    private static void OnContentForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A change made before loading is not rendered here; the render requested in Loaded reads
        // the current value.
        if (d is NoticeItemControl control && control._isLoaded)
        {
            control.RequestRender();
        }
    }

    #endregion DependencyProperty - ContentForeground

    /// <summary>
    /// Picks one of three states, with swap first, then equal margins, then default, all without
    /// transitions. Example: Swap=false, UseEqualMargins=true, ShowIcon=false gives
    /// DefaultLayoutEqualMarginsState, and this method leaves the icon container's visibility as it
    /// was.
    /// </summary>
    private void UpdateLayoutState()
    {
        if (SwapContentAndTime)
        {
            VisualStateManager.GoToState(this, "SwappedLayoutState", false);
        }
        else if (UseEqualMargins)
        {
            VisualStateManager.GoToState(this, "DefaultLayoutEqualMarginsState", false);
        }
        else
        {
            VisualStateManager.GoToState(this, "DefaultLayoutState", false);

            // Управляем видимостью иконки в режиме по умолчанию
            if (NoticeIconContainer != null && !SwapContentAndTime)
            {
                // The null check covers the case where the named element is not yet available.
                NoticeIconContainer.Visibility = ShowIcon ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }
    }

    private void OnControlLoaded(object sender, RoutedEventArgs e)
    {
        // The flag must be set before RequestRender, which returns early while it is false.
        _isLoaded = true;
        UpdateLayoutState();
        RequestRender();
    }

    private void OnControlUnloaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = false;

        // Cancels an in-flight render; a callback already queued sees the cleared flag and skips
        // rendering, and the next render creates a fresh source.
        _renderCts?.Cancel();
        _renderCts?.Dispose();
        _renderCts = null;
    }

    #region DependencyProperty - NoticeData

    /// <summary>
    /// The default Notice is created once at registration and shared by every control that never
    /// sets this property.
    /// </summary>
    public static readonly DependencyProperty NoticeDataProperty =
        DependencyProperty.Register(
            nameof(NoticeData),
            typeof(Notice),
            typeof(NoticeItemControl),
            new PropertyMetadata(new Notice(), OnNoticeDataChanged));

    public Notice NoticeData
    {
        get => (Notice)GetValue(NoticeDataProperty);
        set => SetValue(NoticeDataProperty, value);
    }

    private static void OnNoticeDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NoticeItemControl control)
        {
            // The icon is updated even before loading, since it does not depend on the render
            // path; content waits for Loaded.
            control.UpdateClassroomIcon();
            if (control._isLoaded)
            {
                control.RequestRender();
            }
        }
    }

    private void UpdateClassroomIcon()
    {
        // Repository errors are swallowed so the lookup yields null and the id-based icon is used.
        // With a stored icon, the fill is the first gradient color of IconColorId; otherwise the
        // icon comes from the classroom id string, the fill is the second fixed color, and the
        // background index is the helper's index plus one, e.g. 2 becomes 3.
        if (NoticeData != null)
        {
            var classroomId = NoticeData.ClassroomId;
            // Попробуем взять иконку класса, если удаётся получить класс
            try
            {
                Domain.Models.Classroom.Classroom classroom = null;
                try { classroom = Provider.ServiceProvider.Repository.GetRoomById(NoticeData.ClassroomId.ToString()); } catch (Exception) { // ignore
                 }

                Microsoft.UI.Xaml.Media.Brush fillBrush = null;
                int colorIndex = 1;

                if (classroom != null)
                {
                    if (classroom.ClassroomIcon != null)
                    {
                        _classroomIcon = global::ClassControl.CommonUtils.Helpers.IconHelper.GetIconById(classroom.ClassroomIcon.IconId);
                        colorIndex = classroom.ClassroomIcon.IconColorId;
                        var (gradientFrom, _) = global::ClassControl.CommonUtils.Helpers.IconHelper.GetColorsByColorId(colorIndex);
                        fillBrush = gradientFrom;
                    }
                    else
                    {
                        _classroomIcon = global::ClassControl.CommonUtils.Helpers.IconHelper.GetClassIcon(NoticeData.ClassroomId.ToString());
                        var (_, gradientTo, _) = global::ClassControl.CommonUtils.Helpers.IconHelper.GetFixedColorsForIcon(_classroomIcon);
                        fillBrush = gradientTo;
                        colorIndex = global::ClassControl.CommonUtils.Helpers.IconHelper.GetColorIndexForIcon(_classroomIcon) + 1;
                    }

                    OnPropertyChanged(nameof(ClassroomIcon));
                }
                else
                {
                    _classroomIcon = global::ClassControl.CommonUtils.Helpers.IconHelper.GetClassIcon(NoticeData.ClassroomId.ToString());
                    var (_, gradientTo, _) = global::ClassControl.CommonUtils.Helpers.IconHelper.GetFixedColorsForIcon(_classroomIcon);
                    fillBrush = gradientTo;
                    colorIndex = global::ClassControl.CommonUtils.Helpers.IconHelper.GetColorIndexForIcon(_classroomIcon) + 1;
                    OnPropertyChanged(nameof(ClassroomIcon));
                }

                // The icon string is parsed as path markup; if this or anything earlier in the try
                // throws, the catch below re-derives the id-based icon and sets only Data, leaving
                // Fill and background unchanged.
                NoticeIcon.Data = (Microsoft.UI.Xaml.Media.Geometry)Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(Microsoft.UI.Xaml.Media.Geometry), _classroomIcon);
                NoticeIcon.Fill = fillBrush;

                var bgBrush = global::ClassControl.CommonUtils.Helpers.IconHelper.GetNoticeIconBgGradient(colorIndex);
                // A null gradient keeps the circle's existing background.
                if (bgBrush != null)
                {
                    NoticeIconBgCircle.Background = bgBrush;
                }
            }
            catch (Exception)
            {
                _classroomIcon = global::ClassControl.CommonUtils.Helpers.IconHelper.GetClassIcon(NoticeData.ClassroomId.ToString());
                NoticeIcon.Data = (Microsoft.UI.Xaml.Media.Geometry)Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(Microsoft.UI.Xaml.Media.Geometry), _classroomIcon);
            }
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion DependencyProperty - NoticeData

    #region Content Rendering

    /// <summary>
    /// Рендерит содержимое уведомления (TipTap JSON).
    /// </summary>
    private async void RenderNoticeContent()
    {
        // Clearing the panel keeps an earlier notice's content from staying visible when the new
        // one is empty.
        if (NoticeData == null || string.IsNullOrEmpty(NoticeData?.Content))
        {
            ContentStackPanel?.Children.Clear();
            return;
        }

        if (ContentStackPanel == null)
            return;

        // Отменяем предыдущий рендер если он есть
        _renderCts?.Cancel();
        // The token passed below belongs to this render only, so a later RequestRender cancels
        // just this one.
        _renderCts?.Dispose();
        _renderCts = new CancellationTokenSource();

        try
        {
            var linkBrush = Application.Current.Resources["ClassDetailNoticeLink"] as Microsoft.UI.Xaml.Media.Brush;
            var textBrush = ContentForeground
                            ?? Application.Current.Resources["ClassDetailTextHeading"] as Microsoft.UI.Xaml.Media.Brush;

            // Nothing awaits this async void method, so its failures are caught here instead of
            // reaching the dispatcher.
            await Controllers.TipTapToRichTextParser.RenderTipTapContentAsync(
                ContentStackPanel,
                NoticeData.Content,
                linkBrush: linkBrush,
                fontSize: Convert.ToDouble(12),
                fontWeight: null,
                foregroundBrush: textBrush,
                padding: new Thickness(0, 0, 0, 0),
                _renderCts.Token);
        }
        catch (OperationCanceledException)
        {
            // Рендер отменён
        }
        catch (Exception)
        {
            // Ошибку не пробрасываем
        }
    }

    private void RequestRender()
    {
        // Cancels the running render at once, even when no new callback can be queued. Example:
        // three NoticeData changes in one tick enqueue one callback, the other two only cancel,
        // and the callback renders the latest NoticeData once.
        _renderCts?.Cancel();

        if (!_isLoaded || _renderQueued)
            return;

        _renderQueued = true;
        var enqueued = DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            // The flag is cleared before rendering so requests made during the render can queue
            // again.
            _renderQueued = false;

            if (_isLoaded)
            {
                RenderNoticeContent();
            }
        });

        // If queueing fails, the flag is reset so a later request can try again; this request
        // renders nothing.
        if (!enqueued)
        {
            _renderQueued = false;
        }
    }
    #endregion Content Rendering
}
