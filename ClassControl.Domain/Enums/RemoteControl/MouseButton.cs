/*
 * Mouse buttons numbered 0 to 4, with Left first.
 */
namespace ClassControl.Domain.Enums.RemoteControl;

public enum MouseButton
{
    Left = 0,
    Middle = 1,
    Right = 2,
    XButton1 = 3,
    XButton2 = 4
}
