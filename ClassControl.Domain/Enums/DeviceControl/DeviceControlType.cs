/*
 * Kinds of device control message; Unknown is 0, so an unset value reads as Unknown.
 */
namespace ClassControl.Domain.Enums.DeviceControl;

public enum DeviceControlType
{
    Unknown,
    CONNECTED,
    REGISTER,
    ONLINE_PARTICIPANT_SYNC,
    STATE_UPDATE,
    CLASS_ACTION,
    CLASS_POLICY_UPDATE,
    AUTO_JOIN_CLASSROOM,
    NOTIFY,
    GET_USER_STATE_RESPONSE,
    ACK_RESULT
}
