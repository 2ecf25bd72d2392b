/*
 * Remote input events: None is 0, and key events are 5 and 6.
 */
namespace ClassControl.Domain.Enums.RemoteControl;

public enum PointerEventType
{
    None = 0,
    PointerDown = 1,
    PointerUp = 2,
    PointerMove = 3,
    Wheel = 4,
    KeyDown = 5,
    KeyUp = 6
}
