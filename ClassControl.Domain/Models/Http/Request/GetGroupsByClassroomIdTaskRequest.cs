/*
 * Carries the classroom id used to fetch that classroom's groups.
 */
namespace ClassControl.Domain.Models.Http.Request
{
    public class GetGroupsByClassroomIdTaskRequest
    {
        public string ClassroomId;
    }
}
