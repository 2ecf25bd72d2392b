/*
 * Carries the id of the user to look up.
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class GetUserByIdTaskRequest
    {
        public string UserId { get; set; }
    }
}
