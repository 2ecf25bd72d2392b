/*
 * Carries the classroom id whose room data is requested.
 */
namespace ClassControl.Domain.Models.Http.Request
{
    public class GetRoomByIdTaskRequest
    {
        public string ClassroomId;
    }
}
