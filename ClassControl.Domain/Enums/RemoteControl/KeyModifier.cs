/*
 * Combinable key modifiers with one bit each, so Control|Shift is 3.
 */
using System;

namespace ClassControl.Domain.Enums.RemoteControl;

[Flags]
public enum KeyModifier
{
    None = 0,
    Control = 1 << 0,
    Shift = 1 << 1,
    Alt = 1 << 2,
    Windows = 1 << 3
}
