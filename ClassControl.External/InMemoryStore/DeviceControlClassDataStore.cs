/*
 * Holds one mutable DeviceControlClassData object for the class session and exposes getters and
 * setters for its screen-share, leave-request, lock, focus and exit flags. The default constructor
 * creates an empty object, while the other constructor keeps whatever it is given, including null.
 * The request-state getters and the two bool getters fall back to defaults when no object is held.
 * The other setters, except setIsTeacherInitiatedShare, and GetScreenSharer require one. The
 * pending screen-share operation id lives in its own field, outside the shared object.
 */
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;

namespace Database.InMemoryStore
{
    public class DeviceControlClassDataStore : InMemorySimpleDataStore<DeviceControlClassData>
    {
        /// <summary>
        /// Kept outside _data, so replacing the object through setDeviceControlData leaves this id
        /// unchanged; only the setter and ClearPendingScreenShareOperationId change it.
        /// </summary>
        private string _pendingScreenShareOperationId = string.Empty;

        public DeviceControlClassDataStore()
        {
            this._data = new DeviceControlClassData();
        }
        public DeviceControlClassDataStore(DeviceControlClassData initialData) : base(initialData)
        {
        }

        /// <summary>
        /// Replaces the whole object; a null argument makes the null-guarded getters return their
        /// defaults.
        /// </summary>
        public void setDeviceControlData(DeviceControlClassData deviceControlData)
        {
            SetData(deviceControlData);
        }

        public DeviceControlClassData getDeviceControlData()
        {
            return GetData();
        }

        public ScreenShareRequestState getAskForShareState()
        {
            if (_data is null)
                return ScreenShareRequestState.DEFAULT;
            return GetData().AskToShareRequest;
        }

        public void setAskForShareState(ScreenShareRequestState request)
        {
            _data.AskToShareRequest = request;
        }

        public AskToLeaveRequestState getAskToLeaveState()
        {
            if (_data is null)
                return AskToLeaveRequestState.DEFAULT;
            return GetData().AskToLeave;
        }

        public void setAskToLeaveState(AskToLeaveRequestState request)
        {
            _data.AskToLeave = request;
        }
        public void setIsScreenLockEnable(ControlState enable)
        {
            _data.IsScreenLockEnable = enable;
        }

        public void setIsFocusEnable(ControlState enable)
        {
            _data.IsFocusActive = enable;
        }

        public void SetScreenSharer(string id)
        {
            _data.CurrentScreenSharerId = id;
        }

        public string GetScreenSharer()
        {
            return _data.CurrentScreenSharerId;
        }

        public string GetPendingScreenShareOperationId()
        {
            return _pendingScreenShareOperationId;
        }

        public void SetPendingScreenShareOperationId(string operationId)
        {
            _pendingScreenShareOperationId = operationId;
        }

        public void ClearPendingScreenShareOperationId()
        {
            _pendingScreenShareOperationId = string.Empty;
        }

        public void setIsExitBlocked(bool blocked)
        {
            _data.IsExitBlocked = blocked;
        }

        public bool getIsExitBlocked()
        {
            return _data?.IsExitBlocked ?? false;
        }

        public bool getIsTeacherInitiatedShare()
        {
            return _data?.IsTeacherInitiatedShare ?? false;
        }

        public void setIsTeacherInitiatedShare(bool value)
        {
            // With no object held, the value is dropped rather than stored.
            if (_data != null)
            {
                _data.IsTeacherInitiatedShare = value;
            }
        }
    }
}
