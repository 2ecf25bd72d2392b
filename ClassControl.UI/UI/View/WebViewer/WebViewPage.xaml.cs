/*
 * Hosts an embedded WebView2 browser for a URL passed as the navigation parameter and keeps all
 * browsing, including new-window requests, inside that one control. On arrival the page waits for
 * the browser core, wires the completion and new-window handlers, loads the URL, and then starts
 * the screen-lock use case without awaiting it. Completion events keep the back button and address
 * text in step with the browser. Leaving the page minimizes and restores the main window, detaches
 * the handlers and clears the source.
 */
using ClassControl.Common;
using ClassControl.Common.WindowPolicies;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Provider;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using System;
using WinRT.Interop;
using ClassControl.Domain.Contracts.Application;
using Microsoft.Extensions.DependencyInjection;

namespace ClassControl.UI.View.WebViewer;

/// <summary>
/// Page for displaying web content within the main window.
/// </summary>
public sealed partial class WebViewPage : Page
{
    /// <summary>
    /// Win32 ShowWindow commands: 6 minimizes the window and 9 restores it.
    /// </summary>
    private const int SwMinimize = 6;
    private const int SwRestore = 9;

    private string _url = string.Empty;

    public WebViewPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Because this is async void, OnNavigatedTo carries on at once, and any exception from the use
    /// case stops here.
    /// </summary>
    private async void ApplyLockScreen()
    {
        try
        {
            var screenLockUseCase = Provider.ServiceProvider.NativeUseCaseFactory.GetUseCase(ClassControlUseCaseType.ScreenLock);
            // The lock is aimed at the main window's native handle, because the page itself has no
            // window handle.
            nint hWnd = WindowNative.GetWindowHandle(MainWindow.Current);
            await screenLockUseCase.Execute(new NativeUseCaseCommonInput(hWnd), true);
        }
        catch (Exception)
        {
        }
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        try
        {
            // A null or non-string parameter skips all setup, so no handlers are attached and the
            // browser stays empty.
            if (e.Parameter is string url)
            {
                _url = url;
                UrlDisplayText.Text = _url;

                // 1. Chờ CoreWebView2 khởi tạo xong đợi trước khi gán sự kiện và điều hướng
                await WebView2Control.EnsureCoreWebView2Async();

                // 2. Đăng ký sự kiện NavigationCompleted để cập nhật nút Back và URL
                WebView2Control.NavigationCompleted += WebView2Control_NavigationCompleted;

                // 3. Chặn popup cửa sổ mới (target="_blank") điều hướng ngay trong WebView
                WebView2Control.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

                // The Uri constructor throws on a relative or malformed string; the catch below
                // then logs it, and the lock is never applied.
                WebView2Control.Source = new Uri(_url);
                
                // This call is not awaited, so the log line below can run before the lock has
                // taken effect.
                ApplyLockScreen();

                Logger.I($"[WebViewPage] Navigated to URL: {_url}");
            }
            else
            {
                Logger.W($"[WebViewPage] No URL provided in navigation parameter");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[WebViewPage] Error navigating to URL: {ex.Message}");
        }
    }

    private void WebView2Control_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        try
        {
            // Cập nhật trạng thái nút Back và URL text trực tiếp trên UI (đã là luồng UI khi sự kiện trả về)
            BackButton.IsEnabled = WebView2Control.CanGoBack;
            
            // If Source is null, the previous address text is left as it is.
            if (WebView2Control.Source is not null)
            {
                UrlDisplayText.Text = WebView2Control.Source.ToString();
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[WebViewPage] Error updating UI states: {ex.Message}");
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // With no browser history, the button is only disabled; nothing navigates.
            if (WebView2Control.CanGoBack)
            {
                WebView2Control.GoBack();
                Logger.I($"[WebViewPage] Navigated inside WebView back history.");
            }
            else
            {
                BackButton.IsEnabled = false;
                Logger.I($"[WebViewPage] No browser history. Navigated app UI screen backward.");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[WebViewPage] Error navigating back: {ex.Message}");
            // After a failed GoBack, this brings the button back in line with the browser's real
            // history.
            BackButton.IsEnabled = WebView2Control.CanGoBack;
        }
    }

    /// <summary>
    /// Clean up resources when navigating away
    /// </summary>
    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        try
        {
            var mainHwnd = WindowNative.GetWindowHandle(MainWindow.Current);
            NativeMethods.ShowWindow(mainHwnd, SwMinimize);
            NativeMethods.ShowWindow(mainHwnd, SwRestore);
            WebView2Control.NavigationCompleted -= WebView2Control_NavigationCompleted;
            // CoreWebView2 is still null if the page had no URL parameter or was left before
            // EnsureCoreWebView2Async finished.
            if (WebView2Control.CoreWebView2 is not null)
            {
                WebView2Control.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
            }
            WebView2Control.Source = null;
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[WebViewPage] Error cleaning up WebView: {ex.Message}");
        }

        // The base call runs even when cleanup throws, because the catch only logs.
        base.OnNavigatedFrom(e);
    }

    private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        try
        {
            // Marking the request handled first means no separate window opens, even when the URI
            // is null or the navigation below throws.
            e.Handled = true;
            if (e.Uri is not null)
            {
                WebView2Control.Source = new Uri(e.Uri);
                Logger.I($"[WebViewPage] NewWindow intercepted, navigating in same WebView: {e.Uri}");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[WebViewPage] Error handling NewWindowRequested: {ex.Message}");
        }
    }
}
