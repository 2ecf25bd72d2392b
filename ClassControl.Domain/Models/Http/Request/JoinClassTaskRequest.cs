/*
 * Carries the join code; with default options it serializes under the name "code".
 */
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models.Http.Request
{
    public class JoinClassTaskRequest
    {
        public string code { get; set; }
    }
}
