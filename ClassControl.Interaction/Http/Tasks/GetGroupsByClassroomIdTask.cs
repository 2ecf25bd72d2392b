using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to fetch the student groups of a classroom (GetGroupsByClassroomIdTaskRequest).
/// Endpoint: GET /api/v1/classrooms/{classroomId}/groups
/// </summary>
public class GetGroupsByClassroomIdTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        var classroomId = (bodyDataObject as GetGroupsByClassroomIdTaskRequest).ClassroomId;

        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/classrooms/{classroomId}/groups")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var groups = JsonSerializer.Deserialize<Group[]>(response.Data);
                if (groups != null)
                {
                    (_repository as IRoomRepository)!.SetGroupsForClassroom((bodyDataObject as GetGroupsByClassroomIdTaskRequest).ClassroomId, groups);
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[GetGroupsByClassroomIdTask] Error parsing groups response: {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }
}
