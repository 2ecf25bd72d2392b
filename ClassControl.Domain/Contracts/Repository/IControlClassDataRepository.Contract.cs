/*
 * Holds device control state for the current class: the class data, the screen-share request and
 * ask-to-leave states, the current sharer id, lock and focus state, a pending screen-share
 * operation id, whether exit is blocked, and whether the teacher started the share. The pending
 * operation id has its own clear, and lock and focus have setters only.
 */
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface IControlClassDataRepository
{
    DeviceControlClassData GetDeviceControlClassData();
    void SetDeviceControlClassData(DeviceControlClassData data);
    ScreenShareRequestState GetAskForShareState();
    void SetAskForShareState(ScreenShareRequestState state);
    AskToLeaveRequestState GetAskToLeaveState();
    void SetAskToLeaveState(AskToLeaveRequestState state);

    string GetScreenSharer();
    void SetScreenSharer(string id);
    void clearDeviceControlClassDate();
    void SetIsScreenLockEnable(Models.ControlState enable);
    void SetIsFocusEnable(Models.ControlState enable);
    string GetPendingScreenShareOperationId();
    void SetPendingScreenShareOperationId(string operationId);
    void ClearPendingScreenShareOperationId();
    bool GetIsExitBlocked();
    void SetIsExitBlocked(bool blocked);
    bool GetIsTeacherInitiatedShare();
    void SetIsTeacherInitiatedShare(bool value);
}
