/*
 * Runs an account sign-in inside an embedded WebView2, using an authorization URL obtained from
 * UserViewModel. Once the web view is ready, FetchAuthToken requests the URL, keeps it in AuthData
 * together with its state and redirect_uri query values, and navigates to it. When the browser
 * starts navigating to the redirect address, that navigation is cancelled. StartLogin then reads
 * the code and state from its query, compares the state with the saved one and passes both to
 * LoginAsyncWithSA. The private _state value decides what UpdateUI retries when the network
 * returns or the error dialog's primary button is pressed.
 */
#region

using System;
using System.IO;
using ClassControl.UI.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using Samsung.OneUI.WinUI.Controls;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Common;
using ClassControl.Provider;
using System.Collections.Specialized;
using System.Web;

#endregion

namespace ClassControl.UI.View.Login;

public sealed partial class LoginWithSA : Page
{
    /// <summary>
    /// Progress of the flow: UpdateUI fetches again from STARTED or AUTH_URL_FAILED, navigates
    /// again from AUTH_URL_FETCHED, and does nothing once COMPLETED.
    /// </summary>
    private enum LoginState
    {
        STARTED,
        AUTH_URL_FETCHED,
        AUTH_URL_FAILED,
        COMPLETED
    }

    private LoginState _state;
    private readonly NavigationViewModel _navigationViewModel;
    private readonly UserViewModel _userViewModel;
    /// <summary>
    /// Null until the first successful URL fetch; OnNavigationStarting and StartLogin dereference
    /// it without a check.
    /// </summary>
    private AuthData? _authData;

    public LoginWithSA()
    {
        InitializeComponent();
        _navigationViewModel = new NavigationViewModel("VM_NAV_LOGIN_SA");
        _userViewModel = new UserViewModel("VM_USER_LOGIN_SA");
        _state = LoginState.STARTED;

        // Removed again in OnNavigatingFrom, so the service stops calling back into a page that
        // has been left.
        ServiceProvider.NetworkControlService.ConnectionStatusChanged += onNetworkConnectionChange;
    }

    private void onNetworkConnectionChange(object? sender, EventArgs e)
    {
        if (ServiceProvider.NetworkControlService.IsConnected)
        {
            Logger.I($"[LoginWithSA] internet connected!! {_state}");
            // Reconnection resumes from whichever step _state records.
            UpdateUI();
        }
        else
        {
            Logger.I($"[LoginWithSA] internet disconnected!");
            ShowNetworkErrorDialog();
        }
    }

    private async void UpdateUI()
    {
        switch (_state)
        {
            case LoginState.STARTED:
            case LoginState.AUTH_URL_FAILED:
                FetchAuthToken();
                break;
            case LoginState.AUTH_URL_FETCHED:
                // Connectivity is checked again because UpdateUI is also reached from the dialog's
                // primary button, which can be pressed while still offline.
                if (ServiceProvider.NetworkControlService.IsConnected)
                {
                    OpenUrlInWebView();
                }
                else
                {
                    ShowNetworkErrorDialog();
                }
                break;
            case LoginState.COMPLETED:
                break;
        }
    }

    private async void ShowNetworkErrorDialog()
    {
        // Primary retries through UpdateUI, which can show this dialog again while offline, so the
        // user can keep retrying; any other result is only logged.
        var result = await DialogHelper.ShowNetworDialog();
        
        if (result == OneUIContentDialogResult.Primary)
        {
            UpdateUI();
        }
        else
        {
            Logger.W($"[LoginWithSA] ShowNetworkErrorDialog invalid action {result}");
        }
    }

    private async void FetchAuthToken()
    {
        string? authUrl = await _userViewModel.GetAuthUrlAsync();
        if (!string.IsNullOrEmpty(authUrl))
        {
            // Example: a query of ?state=abc&redirect_uri=a%3Ab gives pendingState "abc" and
            // redirectURI "a:b", since ParseQueryString decodes the values; a missing key gives
            // null.
            _authData = new AuthData(
                authUrl,
                ExtractStateFromUrl(authUrl, "state"),
                ExtractStateFromUrl(authUrl, "redirect_uri")
            );
            
            _state = LoginState.AUTH_URL_FETCHED;
            OpenUrlInWebView();
        }
        else
        {
            _state = LoginState.AUTH_URL_FAILED;
            Logger.E("[LoginWithSA] Failed to get authorization URL");
            ShowNetworkErrorDialog();
        }
    }

    private void OpenUrlInWebView()
    {
        if (_authData != null)
        {
            // CoreWebView2 is used from the UI thread because this method is reached from network
            // events and async continuations.
            ServiceProvider.DispactcherQueue.DispatchToUIThread(() => {
                LoginWebView.CoreWebView2.Navigate(_authData.authURL);
            });
        }
        else
        {
            Logger.E("[LoginWithSA] invalid authData");
            // Without saved auth data the flow starts over; FetchAuthToken navigates by itself on
            // success.
            FetchAuthToken();
        }
    }

    private async void LoginWebView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Cache folder under the user's local application data; CreateDirectory does nothing
            // if the folder already exists.
            var cachePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ClassControl",
                "WebView2_Cache");
            Directory.CreateDirectory(cachePath);

            var options = new CoreWebView2EnvironmentOptions
            {
                AdditionalBrowserArguments = "--single-process"
            };

            // WebView2 reads these environment variables when it creates its environment, so they
            // are set before EnsureCoreWebView2Async; the options object only carries the argument
            // string.
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", cachePath);
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS",
                options.AdditionalBrowserArguments);

            try
            {
                await LoginWebView.EnsureCoreWebView2Async();
                
                // CoreWebView2 exists only after EnsureCoreWebView2Async completes, so settings
                // and handlers are attached here.
                LoginWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                LoginWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                LoginWebView.CoreWebView2.Settings.AreHostObjectsAllowed = true;

                LoginWebView.CoreWebView2.ProcessFailed += onProcessFailed;
                LoginWebView.CoreWebView2.NavigationStarting += OnNavigationStarting;
                LoginWebView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;

                // The first fetch waits for the web view, so the navigation in OpenUrlInWebView
                // has a CoreWebView2 to use.
                FetchAuthToken();
            }
            catch (Exception ex)
            {
                Logger.E($"[LoginWithSA] Failed to initialize WebView: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            Logger.E($"[LoginWithSA] WebView initialization error: {ex.Message}");
        }
    }

    private void onProcessFailed(CoreWebView2 sender, CoreWebView2ProcessFailedEventArgs args)
    {
        Logger.E($"Failed process {args.Reason}");
        Logger.E($"Failed process {args.ProcessFailedKind}");
        Logger.E($"Failed process {args.FailureSourceModulePath}");
        Logger.E($"Failed process {args.ProcessDescription}");
    }

    private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // A prefix match catches the redirect address with any query attached; cancelling it keeps
        // the web view from loading that address.
        if (args.Uri.StartsWith(_authData!.redirectURI))
        {
            StartLogin(args.Uri);
            args.Cancel = true;
        }
    }

    private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        // The loading panel is hidden after every navigation, whether it failed or succeeded.
        LoadingPanel.Visibility = Visibility.Collapsed;
        LoginWebView.Visibility = Visibility.Visible;
        if (!args.IsSuccess)
        {
            Logger.E($"[LoginWithSA] Navigation failed {args.WebErrorStatus}");
            return;
        }
        // After the first successful load the handler is removed and the flow counts as COMPLETED,
        // so later reconnections neither refetch nor navigate.
        LoginWebView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
        _state = LoginState.COMPLETED;
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);

        _navigationViewModel.Dispose();
        _userViewModel.Dispose();
        ServiceProvider.NetworkControlService.ConnectionStatusChanged -= onNetworkConnectionChange;

        // CoreWebView2 is null if the page is left before initialization finished.
        if (LoginWebView != null && LoginWebView.CoreWebView2 != null)
        {
            LoginWebView.CoreWebView2.NavigationStarting -= OnNavigationStarting;
            LoginWebView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
            LoginWebView.Source = null;
        }
    }

    private string? ExtractStateFromUrl(string url, string key)
    {
        try
        {
            var uri = new Uri(url);
            return HttpUtility.ParseQueryString(uri.Query)[key];
        }
        catch
        {
            return null;
        }
    }

    private async void StartLogin(string redirectUri)
    {
        // A redirect without a query carries no code, so it is ignored.
        int queryIndex = redirectUri.IndexOf("?");
        if (queryIndex == -1)
        {
            return;
        }

        try
        {
            // The substring keeps the leading "?", which ParseQueryString skips.
            NameValueCollection queryParameters =
                HttpUtility.ParseQueryString(redirectUri.Substring(queryIndex));
            
            string? authCode = queryParameters["code"];
            string? state = queryParameters["state"];

            if (string.IsNullOrWhiteSpace(authCode))
            {
                Logger.E("[LoginWithSA] Missing authorization code");
                return;
            }

            if (string.IsNullOrWhiteSpace(state))
            {
                Logger.E("[LoginWithSA] Missing state parameter");
                return;
            }

            // The comparison is skipped when the authorization URL had no state, so any returned
            // state is then accepted.
            if (!string.IsNullOrEmpty(_authData!.pendingState) && state != _authData.pendingState)
            {
                Logger.E("[LoginWithSA] State mismatch: possible CSRF attack");
                return;
            }

            // The result is only logged here; nothing on this page reacts to success or failure.
            bool isSuccess = await _userViewModel.LoginAsyncWithSA(authCode, state);

            if (isSuccess == true)
            {
                Logger.I("[LoginWithSA] Login successful with Samsung Account");
            }
            else
            {
                Logger.E("[LoginWithSA] Login failed");
            }
        }
        catch (Exception ex)
        {
            Logger.E($"[LoginWithSA] Login error: {ex.Message}");
        }
    }

    /// <summary>
    /// Values taken from one fetched authorization URL; pendingState and redirectURI are null when
    /// that URL lacks the key or cannot be parsed.
    /// </summary>
    private class AuthData
    {
        public string authURL;
        public string? pendingState;
        public string? redirectURI;

        public AuthData(string url, string? pendingState, string? redirectURI)
        {
            authURL = url;
            this.pendingState = pendingState;
            this.redirectURI = redirectURI;
        }
    }
}
