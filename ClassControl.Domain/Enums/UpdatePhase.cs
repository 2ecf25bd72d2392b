namespace ClassControl.Domain.Enums;

public enum UpdatePhase
{
    Staging,
    Installing,

    // Names the callers use for the phases above
    Download = Staging,
    Install = Installing,
    WindowsUpdate = Staging // raised as the download starts
}
