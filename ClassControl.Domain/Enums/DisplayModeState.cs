/*
 * Display mode: PC screen only, multiple displays, or external only.
 */
namespace ClassControl.Domain.Enums;

public enum DisplayModeState
{
    PcOnly,
    MultiDisplay,
    ExternalOnly
}
