/*
 * Window display states; Visible is 0, so default(AppState) is Visible.
 */
namespace ClassControl.Domain.Enums;

public enum AppState
{
    Visible,
    Hidden,
    Minimized,
    Maximized,
    Unknown
}
