/*
 * Bundles a classroom id and a join code; fetchRoomData defaults to true.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class JoinClassUseCaseRequest
    {
        public string ClassroomId;
        public string code;
        public bool fetchRoomData = true;
    }
}
