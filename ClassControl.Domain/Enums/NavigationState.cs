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

    // Names MainWindow and the callers use for the states above
    STATE_NAV_LOGIN = Login,
    STATE_NAV_LOCK = LockScreen,
    Lock = LockScreen,
    STATE_NAV_STUDENT_HOME = StudentHome,
    MAIN = StudentHome,
    ClassRoom = StudentHome,              // where sign-in lands (UserViewModel), as auto-login lands on STATE_NAV_STUDENT_HOME
    StudentClassroomChoose = StudentHome, // the class list a class card is chosen from (ClassCard)
    STATE_NAV_CLASS_INFO = ClassDetail,
    Classroom = ClassDetail,
    StudentClassRoom = ClassDetail,
    JoinedClassControl = ClassDetail,
    STATE_NAV_ABOUT_US = AboutUs,
    STATE_NAV_TERMS_AND_CONDITIONS = TermsAndConditions,
    STATE_NAV_SETTINGS = Settings,
    StudentSettings = Settings,
    STATE_NAV_ONBOARDING = Onboarding,
    STATE_NAV_WEBVIEWER = WebView,
    WEBVIEW_PAGE = WebView,
    Web = WebView,
    STATE_NAV_LICENSE = LicensePage,
    NoLicense = LicensePage,
    STATE_NAV_UPDATE_PROGRESS = UpdateProgress,
    STATE_NAV_OPEN_SOURCE = OpenSourceLicense,

    // States with no counterpart above
    /* where ClearAll (logout) leaves the app; no page of its own */
    ConnectivityDoctor
}
