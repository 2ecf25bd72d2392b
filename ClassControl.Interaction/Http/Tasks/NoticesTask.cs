using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to fetch the notices of one classroom; the body object is the classroom id.
/// Endpoint: GET /api/v1/notices/classrooms/{classroomId}
/// </summary>
public class NoticesTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/notices/classrooms/{bodyDataObject as string}")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var data = JsonSerializer.Deserialize<HttpResponseData<Notice[]>>(response.Data);
                if (data != null && data.Success && data.Data != null)
                {
                    ((IStudentNoticesRepository)_repository).SetNoticesForRoom(bodyDataObject as string, data.Data);
                }
                else
                {
                    Logger.I($"Notices: {data?.Message}");
                }
            }
            catch (Exception e)
            {
                Logger.E($"[NoticesTask] Error saving notices response: {e.Message}");
            }
        }
        return Task.CompletedTask;
    }
}
