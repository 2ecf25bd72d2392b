using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Provider;
using ClassControl.UI.View.Onboarding;
using ClassControl.UI.View.Settings;
using Microsoft.UI.Xaml.Controls;
using Samsung.OneUI.WinUI.Controls;
using Windows.ApplicationModel;

namespace ClassControl.UI.ViewModel;

/// <summary>
/// 정보(About) 페이지 ViewModel: 버전, 약관/오픈소스 라이선스/개인정보 처리방침 이동, 서버 환경 선택
/// </summary>
public class AboutViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly IRepository _repository;
    private readonly NavigationViewModel _navigationViewModel;
    private bool _disposed;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string TermsAndConditionsButtonText { get; } = "Terms and conditions";
    public string PrivacyPolicyButtonText { get; } = "Privacy policy";
    public string OneUIVersion { get; } = $"OneUI {typeof(OneUIDialog).Assembly.GetName().Version}";
    public string Version { get; } = $"Version {GetAppVersion()}";

    public AboutViewModel(string key)
    {
        _repository = ServiceProvider.Repository;
        _navigationViewModel = new NavigationViewModel(key);
    }

    public void OpenTermsAndConditions() => _navigationViewModel.NavigateTo(NavigationState.TermsAndConditions);

    public void OpenOpenSourceLicense() => _navigationViewModel.NavigateTo(NavigationState.OpenSourceLicense);

    public void OpenPrivacyPolicy() => _ = SettingsPage.OpenPrivacyPolicy();

    /// <summary>
    /// 서버 환경(Prod/Dev)을 고르는 다이얼로그 (테스트/디버그용): the Onboarding page's environment selector
    /// </summary>
    public void ShowEnvironmentPasswordDialog(Page page) => OnboardingPage.ShowEnvironmentSelectorDialog(page.XamlRoot, _repository);

    private static string GetAppVersion()
    {
        try
        {
            var v = Package.Current.Id.Version;
            return $"{v.Major}.{v.Minor}.{v.Build}";
        }
        catch (Exception)
        {
            // 패키지 없이 실행될 때
            return typeof(AboutViewModel).Assembly.GetName().Version?.ToString(3) ?? string.Empty;
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _navigationViewModel.Dispose();
        PropertyChanged = null;
    }
}
