/*
 * Three size classes; DIMEN_600 is 0 and so the default.
 */
namespace ClassControl.Domain.Enums;

public enum DimensionState
{
    DIMEN_600,
    DIMEN_1080,
    DIMEN_LARGE
}
