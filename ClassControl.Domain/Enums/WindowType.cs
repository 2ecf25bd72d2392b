/*
 * Window kinds: Application is 0 and Unknown is last at 5.
 */
namespace ClassControl.Domain.Enums;

public enum WindowType
{
    Application,
    System,
    Dialog,
    Tool,
    Popup,
    Unknown
}
