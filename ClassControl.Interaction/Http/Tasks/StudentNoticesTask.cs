/*
 * Fetches the notices for students with a GET to the server base URL. SaveData parses the reply
 * envelope and hands a non-empty notice array to the repository, casting it to
 * IStudentNoticesRepository. A failed parse and a failed cast are both caught and only logged. The
 * mock response has the same envelope shape, and CheckIfDataMockRequired answers false for every
 * response.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Common;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Http.Component;
using ClassControl.Interaction.Constants;
using System.Text.Json;
using System.Threading.Tasks;
using System;
using System.Net.Http;

namespace ClassControl.Interaction.Http.Tasks;

public class StudentNoticesTask : HttpTask
{
    public StudentNoticesTask(IRepository repository) : base(repository)
    {
    }

    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/notices/students")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        // A failed response or an empty body is skipped with no log entry.
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            try
            {
                var data = JsonSerializer.Deserialize<HttpResponseData<ClassroomNotices[]>>(response.Data);
                // An empty array is handled like a failure: the server message is logged and the
                // repository is not called.
                if (data != null && data.Success && data.Data != null && data.Data.Length > 0)
                {
                    ((IStudentNoticesRepository)_repository).SetAllNotices(data.Data);
                }
                else
                {
                    // When deserialization yields null, the null-conditional access logs the
                    // prefix with no message.
                    Logger.I($"Student Notices: {data?.Message}");
                }
            }
            catch (Exception e)
            {
                // Malformed JSON and a repository that lacks the interface both end here; the task
                // still completes normally.
                Logger.I($"Error saving student notices response: {e.Message}");
            }
        }
        // All the work is synchronous, so an already-completed task is returned.
        return Task.CompletedTask;
    }

    protected override string GetMockedResponseDataString()
    {
        // Sample envelope with the same success, message and data fields that SaveData reads,
        // holding three notices across two classrooms.
        return @"{
  ""success"": true,
  ""message"": ""Notices retrieved successfully"",
  ""data"": [
    {
      ""id"": ""a1b2c3d4-e5f6-4a5b-8c9d-0e1f2a3b4c5d"",
      ""classroomId"": ""f1e2d3c4-b5a6-4f5e-9d8c-7a6b5c4d3e2f"",
      ""classroomName"": ""Advanced Mathematics"",
      ""title"": ""Class Schedule Change"",
      ""content"": ""Please note that the class schedule has been changed for next week. The new timings will be from 2:00 PM to 4:00 PM. Make sure to update your calendars accordingly."",
      ""createdAt"": ""2026-02-14T16:20:50.651Z""
    },
    {
      ""id"": ""b2c3d4e5-f6a7-5b6c-9d0e-1f2a3b4c5d6e"",
      ""classroomId"": ""f1e2d3c4-b5a6-4f5e-9d8c-7a6b5c4d3e2f"",
      ""classroomName"": ""Advanced Mathematics"",
      ""title"": ""Mid-term Exam Announcement"",
      ""content"": ""The mid-term examination will be held on February 28th, 2026. Please ensure you have covered chapters 1 through 5. The exam will consist of both multiple choice and short answer questions."",
      ""createdAt"": ""2026-02-13T14:30:25.123Z""
    },
    {
      ""id"": ""c3d4e5f6-a7b8-6c7d-0e1f-2a3b4c5d6e7f"",
      ""classroomId"": ""e2d1c0b9-a8b7-4e3d-9c8b-7a6b5c4d3e2f"",
      ""classroomName"": ""Physics 101"",
      ""title"": ""Lab Session Rescheduled"",
      ""content"": ""Due to maintenance work in the laboratory, this week's lab session has been rescheduled to Friday, February 20th at 10:00 AM. Please bring your lab manuals and safety equipment."",
      ""createdAt"": ""2026-02-12T09:15:40.789Z""
    }
  ],
  ""timestamp"": ""2026-02-14T16:20:50.651Z""
}";
    }
    protected override bool CheckIfDataMockRequired(HttpTaskResponse response) => false;
}
