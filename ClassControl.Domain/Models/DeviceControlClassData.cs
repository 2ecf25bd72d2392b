/*
 * Holds one class's device control state as plain settable properties with no logic: request
 * states, control flags, focus data and the current screen sharer.
 */
using ClassControl.Domain.Enums.DeviceControl;
using ClassControl.Domain.Models.DeviceControl;
using System.Collections.Generic;

namespace ClassControl.Domain.Models
{
    public class DeviceControlClassData
    {
        public string? classId { get; set; }
        /// <summary>
        /// Starts as an empty list, so readers can enumerate it without a null check unless a
        /// caller assigns null.
        /// </summary>
        public List<string> OnlineParticipants { get; set; } = new List<string>();
        public ScreenShareRequestState AskToShareRequest { get; set; }
        public AskToLeaveRequestState AskToLeave { get; set; }

        public string? CurrentScreenSharerId { get; set; }
        public ControlState IsScreenLockEnable { get; set; }
        public bool IsHandRaised { get; set; }
        public bool IsAudioMuted { get; set; }
        public ControlState IsFocusActive { get; set; }
        public FocusData? FocusMode { get; set; }
        public bool IsExitBlocked { get; set; }

        public bool IsTeacherInitiatedShare { get; set; }
        public string? _pendingScreenShareOperationId { get; set; } // operation id for pending screen share operations. [For logic only, not for UI]
    }
}
