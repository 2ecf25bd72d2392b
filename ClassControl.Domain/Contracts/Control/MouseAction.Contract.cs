/*
 * Mouse press and release, numbered from 1, so 0 matches neither.
 */
namespace ClassControl.Domain.Contracts.Control;

public enum MouseAction
{
    Down = 1,
    Up = 2,
}
