/*
 * Apps a device control command can name; UNKNOWN is 0.
 */
namespace ClassControl.Domain.Enums.DeviceControl;

public enum DeviceControlOpenAppType
{
    UNKNOWN,
    CHROME,
    POWERPOINT,
    MS_EDGE,
    SAMSUNG_NOTES,
    EXCEL,
    WORD,
    TEAMS,
    ONENOTE
}
