namespace ClassControl.Domain.Enums;

/// <summary>
/// Navigation state enum representing different application views
/// </summary>
public enum NavigationState
{
    Home,
    Login,
    LoginWithSA,
    StudentLanding,
    LockScreen,
    DrawingView,
    StudentHome,
    Classes,
    Settings,
    ClassDetail,
    TermsAndConditions,
    AboutUs,
    Onboarding,
    WebView,
    LicensePage,
    UpdateProgress,
    OpenSourceLicense,
    /* where ClearAll (logout) leaves the app; no page of its own */
    ConnectivityDoctor
}
