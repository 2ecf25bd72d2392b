namespace ClassControl.Domain.Models
{
    /// <summary>
    /// State of a teacher control (screen lock, focus, screen share) on this device.
    /// Callers name the same three states in three styles; the aliases join them.
    /// </summary>
    public enum ControlState
    {
        /* not active: the initial state */
        NULL,
        NotInitiated = NULL,
        NOT_ACTIVE = NULL,
        OFF = NULL,
        Off = NULL,

        /* being applied */
        IN_PROGRESS,
        InProgress = IN_PROGRESS,

        /* active */
        ACTIVE,
        Done = ACTIVE,
        On = ACTIVE
    }
}
