/*
 * Exposes the shared DeviceControlClassDataStore through IControlClassDataRepository. It covers
 * class-level control state: the screen-share and ask-to-leave request states, the current and
 * pending screen sharer, screen lock, focus, exit blocking and teacher-initiated sharing. Each
 * getter and setter passes through to the matching store method. The one method with logic of its
 * own resets the whole record at once.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models;
using Database.InMemoryStore;
using System;

namespace Database.Repositories
{
    public class DeviceControlClassDataRepository : IControlClassDataRepository
    {
        private readonly DeviceControlClassDataStore _dataStore;
        public DeviceControlClassDataRepository(DeviceControlClassDataStore dataStore)
        {
            // A null store fails here at construction, not later on the first get or set.
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        public DeviceControlClassData GetDeviceControlClassData()
        {
            return _dataStore.getDeviceControlData();
        }

        public void SetDeviceControlClassData(DeviceControlClassData data)
        {
            _dataStore.setDeviceControlData(data);
        }

        public ScreenShareRequestState GetAskForShareState()
        {
            return _dataStore.getAskForShareState();
        }

        public void SetAskForShareState(ScreenShareRequestState state)
        {
            _dataStore.setAskForShareState(state);
        }

        public AskToLeaveRequestState GetAskToLeaveState()
        {
            return _dataStore.getAskToLeaveState();
        }

        public void SetAskToLeaveState(AskToLeaveRequestState state)
        {
            _dataStore.setAskToLeaveState(state);
        }

        /// <summary>
        /// Resets by building a fresh record and storing it through SetDeviceControlClassData, not
        /// by clearing fields one by one. So one store call replaces classId, both request states,
        /// the sharer ids and the lock and focus states together. The ids become empty strings
        /// while classId becomes null, so a later check for an empty sharer must test for an empty
        /// string, not for null.
        /// </summary>
        public void clearDeviceControlClassDate()
        {
            var deviceControlClassData = new DeviceControlClassData
            {
                classId = null,
                AskToShareRequest = ScreenShareRequestState.DEFAULT,
                AskToLeave = AskToLeaveRequestState.DEFAULT,
                CurrentScreenSharerId = string.Empty,
                IsScreenLockEnable = ControlState.NULL,
                IsFocusActive = ControlState.NULL,
                IsTeacherInitiatedShare = false,
                _pendingScreenShareOperationId = string.Empty
            };
            SetDeviceControlClassData(deviceControlClassData);
        }

        public void SetIsScreenLockEnable(ControlState enable)
        {
            _dataStore.setIsScreenLockEnable(enable);
        }

        public void SetIsFocusEnable(ControlState enable)
        {
            _dataStore.setIsFocusEnable(enable);
        }

        public string GetScreenSharer()
        {
            return _dataStore.GetScreenSharer();
        }

        public void SetScreenSharer(string id)
        {
            _dataStore.SetScreenSharer(id);
        }

        public string GetPendingScreenShareOperationId()
        {
            return _dataStore.GetPendingScreenShareOperationId();
        }

        public void SetPendingScreenShareOperationId(string operationId)
        {
            _dataStore.SetPendingScreenShareOperationId(operationId);
        }

        public void ClearPendingScreenShareOperationId()
        {
            _dataStore.ClearPendingScreenShareOperationId();
        }

        public void SetIsExitBlocked(bool blocked)
        {
            _dataStore.setIsExitBlocked(blocked);
        }

        public bool GetIsExitBlocked()
        {
            return _dataStore.getIsExitBlocked();
        }

        public bool GetIsTeacherInitiatedShare()
        {
            return _dataStore.getIsTeacherInitiatedShare();
        }

        public void SetIsTeacherInitiatedShare(bool value)
        {
            _dataStore.setIsTeacherInitiatedShare(value);
        }
    }
}
