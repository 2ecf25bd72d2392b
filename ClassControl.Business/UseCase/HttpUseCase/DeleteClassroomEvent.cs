/*
 * Handles a classroom-deletion payload by removing the room from the repository and, if the user
 * is currently inside that same classroom's control view, navigating back out of it. It returns a
 * success output only when the payload is a ClassroomDeleteEvent and no exception is thrown; every
 * other case yields the failure output.
 */
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.Http.Response;
using System.Net;


namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class DeleteClassroomEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private IRepository _repository;

        public DeleteClassroomEvent(IRepository repository)
        {
            _repository = repository;
        }

        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            if (data is ClassroomDeleteEvent classroomDelete)
            {
                try
                {
                    // Removal runs before the navigation check, so the room stays removed even if
                    // a later step throws.
                    _repository.RemoveRoomById(classroomDelete.EventTypeValue);

                    var navigationState = _repository.GetCurrentState();
                    if(navigationState == NavigationState.JoinedClassControl)
                    {
                        var roomData = _repository.GetCurrentStateData() as Classroom;
                        if(roomData != null)
                        {
                            // The room's Id is compared as text, so an Id of 42 matches an
                            // EventTypeValue of "42".
                            if(roomData.Id.ToString() == classroomDelete.EventTypeValue)
                            {
                                _repository.NavigateBack();
                            }
                        }
                    }
                    Logger. I("[DeleteClassroomEvent] delete classroom event complete");
                    return new(true, null, HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so control falls through to the
                    // failure result.
                    Logger.E(ex, $"[DeleteClassroomEvent] Error handling event: {ex.Message}");
                }
            }

            // Reached for non-delete payloads or after an exception; only the first flag differs
            // from the success result, and the status stays OK.
            return new(false, null, HttpStatusCode.OK);
        }
    }
}
