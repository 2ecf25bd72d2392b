/*
 * Fetches the classroom list from the server and replaces the room store with it. CreateRequest
 * builds one GET against the classrooms endpoint. SaveData takes the resulting HttpTaskResponse,
 * parses its JSON text into a ClassroomsResponse using camelCase property names, and passes the
 * rooms to the repository given to the constructor, treating that repository as an
 * IRoomRepository. Failed responses, empty bodies, empty lists and exceptions are either ignored
 * or written to the console rather than thrown, and in each of those cases the repository is left
 * untouched. A built-in sample payload of three classrooms is exposed through
 * GetMockedResponseDataString, while CheckIfDataMockRequired answers false.
 */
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
/// Holds no state of its own. The repository is handed to the HttpTask base constructor, and
/// SaveData later reaches it through the inherited _repository, casting it to IRoomRepository only
/// at the moment of storing.
/// </summary>
public class RoomsTask(IRepository repository) : HttpTask(repository)
{
    /// <summary>
    /// Built once and shared by every instance. The camelCase policy makes a C# property such as
    /// ParticipationCode bind to the JSON key participationCode. Matching stays case-sensitive by
    /// default, so a key spelled ParticipationCode in the payload would not bind and the property
    /// would keep its default. Keys with no matching property, such as any extra field the server
    /// adds, are skipped by default rather than causing an error.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Reads no body object and no per-call input, so every call produces an identical GET request.
    /// </summary>
    protected override HttpRequest CreateRequest()
    {
        // The URL is the shared server base address plus the v1 classrooms path and a size query
        // value of 999. No other query values are added and only this one request is built, so
        // whatever the server returns for it is all this task can store.
        return new HttpRequestBuilder()
            .Method(HttpMethod.Get)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/classrooms?size=999")
            .Build();
    }

    /// <summary>
    /// Does its work synchronously and returns an already completed task, so an awaiting caller
    /// resumes at once. Exceptions raised while parsing or storing are caught inside the method and
    /// never surface through the returned task.
    /// </summary>
    protected override Task SaveData(HttpTaskResponse response)
    {
        // Both conditions must hold: a successful response with a null or empty Data string, or
        // any unsuccessful response, skips the whole block with no log line and no repository
        // call.
        if (response.IsSuccess && !string.IsNullOrEmpty(response.Data))
        {
            // The try covers deserialization, the cast and the store call together. A
            // JsonException from malformed text, an InvalidCastException when the repository does
            // not implement IRoomRepository, or anything thrown by SetAllRooms therefore all end
            // in the catch below instead of escaping SaveData.
            try
            {
                // Deserialize returns null when the body is the JSON literal null. A body of
                // {"content":[]} parses to an object whose list is empty. A body with no content
                // key leaves Content at whatever default the ClassroomsResponse model gives it.
                var roomsResponse = JsonSerializer.Deserialize<ClassroomsResponse>(response.Data, _jsonOptions);
                // The null checks and the Count > 0 test must all pass before the store is
                // replaced. With the three-classroom sample below, Count is 3 and SetAllRooms
                // receives three rooms. An empty list takes the else branch, so an empty answer
                // from the server never clears the stored rooms. The spread expression [..
                // Content] builds a new collection of the type SetAllRooms expects, holding the
                // same room objects in the same order.
                if (roomsResponse?.Content != null && roomsResponse.Content.Count > 0)
                {
                    ((IRoomRepository)_repository).SetAllRooms([.. roomsResponse.Content]);
                }
                else
                {
                    // Reached for a null result, a null Content and an empty list alike. The
                    // message therefore does not tell an empty classroom list apart from
                    // unreadable JSON, and in every one of these cases the repository is not
                    // called.
                    Console.WriteLine("Failed to parse rooms response JSON");
                }
            }
            catch (Exception e)
            {
                // Only the exception message is printed, not its type or stack trace. Execution
                // then continues to the return below, so the task handed back completes normally
                // rather than faulted.
                Console.WriteLine($"Error saving rooms response: {e.Message}");
            }
        }
        // The stored path, the skipped path and the caught-exception path all finish here with the
        // same completed task.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a sample body shaped like the classrooms endpoint's answer: a top-level content
    /// array of three classroom objects. Each classroom carries groups, students, allowedApps,
    /// allowedSites and notices. Nothing in this class reads the string; it is only returned.
    /// </summary>
    protected override string GetMockedResponseDataString()
    {
        // In this verbatim string each doubled quote stands for one JSON quote, and each \n stays
        // as two characters that the JSON parser then reads as a line break inside outlineText.
        // The entries differ in which optional keys they carry. The first classroom has no
        // classroomIcon, and several group student entries omit studentName, so with default
        // settings those properties keep their default values when this sample is parsed. Status
        // values cover created, inProgress and finished, and every app and site uses the
        // deviceType WINDOW.
        return @"{
  ""content"": [
    {
      ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
      ""name"": ""Mathematics 101"",
      ""organization"": ""Quavilor Education"",
      ""description"": ""Introduction to Calculus and Algebra"",
      ""outlineText"": ""Week 1-2: Limits and Derivatives\nWeek 3-4: Integration\nWeek 5-6: Applications"",
      ""iconPath"": ""/assets/icons/math.png"",
      ""participationCode"": ""MATH101"",
      ""invitationLink"": ""https://classroom.example.com/join/MATH101"",
      ""classDurationMinutes"": 60,
      ""autoEndEnabled"": true,
      ""isGoogleClassroom"": false,
      ""isAdhocClass"": false,
      ""status"": ""created"",
      ""createdAt"": ""2026-02-01T11:12:36.629Z"",
      ""updatedAt"": ""2026-02-07T11:12:36.629Z"",
      ""groups"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f02"",
          ""name"": ""Section A"",
          ""description"": ""Morning batch"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""createdAt"": ""2026-02-01T11:12:36.629Z"",
          ""updatedAt"": ""2026-02-01T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f03"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f10"",
              ""status"": ""created"",
              ""addedAt"": ""2026-02-01T11:12:36.629Z""
            },
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f04"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f11"",
              ""status"": ""created"",
              ""addedAt"": ""2026-02-01T11:12:36.629Z""
            }
          ]
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f05"",
          ""name"": ""Section B"",
          ""description"": ""Afternoon batch"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""createdAt"": ""2026-02-01T11:12:36.629Z"",
          ""updatedAt"": ""2026-02-01T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f06"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f12"",
              ""status"": ""created"",
              ""addedAt"": ""2026-02-01T11:12:36.629Z"",
              ""studentName"":""Alex""
            }
          ]
        }
      ],
      ""students"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f07"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f10"",
          ""status"": ""created"",
          ""addedAt"": ""2026-02-01T11:12:36.629Z"",
          ""studentName"":""Blake""
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f08"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f11"",
          ""status"": ""created"",
          ""addedAt"": ""2026-02-01T11:12:36.629Z"",
          ""studentName"":""Casey""
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f09"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f12"",
          ""status"": ""created"",
          ""addedAt"": ""2026-02-03T11:12:36.629Z"",
          ""studentName"":""Dana""
        }
      ],
      ""allowedApps"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0a"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f20"",
            ""packageName"": ""com.microsoft.calculator"",
            ""iconUrl"": ""/assets/icons/calculator.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0b"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f21"",
            ""packageName"": ""com.graphplotter"",
            ""iconUrl"": ""/assets/icons/graph.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0c"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f22"",
            ""packageName"": ""com.geogebra"",
            ""iconUrl"": ""/assets/icons/geogebra.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        }
      ],
      ""allowedSites"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0d"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f30"",
            ""siteUrl"": ""https://khanacademy.org"",
            ""iconUrl"": ""/assets/icons/khan.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0e"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f31"",
            ""siteUrl"": ""https://desmos.com"",
            ""iconUrl"": ""/assets/icons/desmos.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f0f"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f32"",
            ""siteUrl"": ""https://wolframalpha.com"",
            ""iconUrl"": ""/assets/icons/wolfram.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f50"",
            ""createdAt"": ""2026-02-01T11:12:36.629Z""
          }
        }
      ],
      ""notices"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f40"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f01"",
          ""classroomName"": ""Mathematics 101"",
          ""title"": ""Mid-term Exam Announcement"",
          ""content"": ""Mid-term exam will be held on Friday at 10 AM. Please review chapters 1-5."",
          ""createdAt"": ""2026-02-05T11:12:36.629Z""
        }
      ]
    },
    {
      ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
      ""name"": ""Physics 201"",
      ""organization"": ""Quavilor Education"",
      ""description"": ""Advanced Mechanics and Thermodynamics"",
      ""outlineText"": ""Week 1-2: Newton's Laws\nWeek 3-4: Energy and Momentum\nWeek 5-6: Thermodynamics"",
      ""classroomIcon"": {
        ""iconId"": 0,
        ""iconColor"": ""string""
      },
      ""iconPath"": ""/assets/icons/physics.png"",
      ""participationCode"": ""PHYS201"",
      ""invitationLink"": ""https://classroom.example.com/join/PHYS201"",
      ""classDurationMinutes"": 90,
      ""autoEndEnabled"": true,
      ""isGoogleClassroom"": true,
      ""isAdhocClass"": false,
      ""status"": ""inProgress"",
      ""createdAt"": ""2026-02-02T11:12:36.629Z"",
      ""updatedAt"": ""2026-02-07T11:12:36.629Z"",
      ""groups"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f18"",
          ""name"": ""Lab Group 1"",
          ""description"": ""Physics Laboratory"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""createdAt"": ""2026-02-02T11:12:36.629Z"",
          ""updatedAt"": ""2026-02-02T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f19"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f13"",
              ""status"": ""created"",
              ""addedAt"": ""2026-02-02T11:12:36.629Z""
            }
          ]
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1a"",
          ""name"": ""Lab Group 2"",
          ""description"": ""Advanced Physics"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""createdAt"": ""2026-02-02T11:12:36.629Z"",
          ""updatedAt"": ""2026-02-02T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1b"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f14"",
              ""status"": ""created"",
              ""addedAt"": ""2026-02-02T11:12:36.629Z"",
              ""studentName"":""Emery""
            }
          ]
        }
      ],
      ""students"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1c"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f13"",
          ""status"": ""created"",
          ""addedAt"": ""2026-02-02T11:12:36.629Z"",
          ""studentName"":""Harry""
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1d"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f14"",
          ""status"": ""created"",
          ""addedAt"": ""2026-02-02T11:12:36.629Z"",
          ""studentName"":""Potter""
        }
      ],
      ""allowedApps"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1e"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f23"",
            ""packageName"": ""com.phet.sims"",
            ""iconUrl"": ""/assets/icons/phet.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f51"",
            ""createdAt"": ""2026-02-02T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f1f"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f24"",
            ""packageName"": ""com.lab.simulation"",
            ""iconUrl"": ""/assets/icons/labsim.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f51"",
            ""createdAt"": ""2026-02-02T11:12:36.629Z""
          }
        }
      ],
      ""allowedSites"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f25"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f33"",
            ""siteUrl"": ""https://physicsclassroom.com"",
            ""iconUrl"": ""/assets/icons/physicsclass.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f51"",
            ""createdAt"": ""2026-02-02T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f26"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f34"",
            ""siteUrl"": ""https://phet.colorado.edu"",
            ""iconUrl"": ""/assets/icons/phetweb.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f51"",
            ""createdAt"": ""2026-02-02T11:12:36.629Z""
          }
        }
      ],
      ""notices"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f41"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""classroomName"": ""Physics 201"",
          ""title"": ""Lab Safety Briefing"",
          ""content"": ""All students must attend the lab safety briefing on Thursday."",
          ""createdAt"": ""2026-02-06T11:12:36.629Z""
        }
      ]
    },
    {
      ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
      ""name"": ""Computer Science 101"",
      ""organization"": ""Quavilor Education"",
      ""description"": ""Introduction to Programming and Data Structures"",
      ""outlineText"": ""Week 1-2: Programming Basics\nWeek 3-4: Data Structures\nWeek 5-6: Algorithms"",
      ""classroomIcon"": {
        ""iconId"": 0,
        ""iconColor"": ""string""
      },
      ""iconPath"": ""/assets/icons/cs.png"",
      ""participationCode"": ""CS101"",
      ""invitationLink"": ""https://classroom.example.com/join/CS101"",
      ""classDurationMinutes"": 75,
      ""autoEndEnabled"": false,
      ""isGoogleClassroom"": false,
      ""isAdhocClass"": true,
      ""status"": ""finished"",
      ""createdAt"": ""2026-01-28T11:12:36.629Z"",
      ""updatedAt"": ""2026-02-07T11:12:36.629Z"",
      ""groups"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f28"",
          ""name"": ""Beginners Group"",
          ""description"": ""Students new to programming"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""createdAt"": ""2026-01-28T11:12:36.629Z"",
          ""updatedAt"": ""2026-01-28T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f29"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f15"",
              ""status"": ""created"",
              ""addedAt"": ""2026-01-28T11:12:36.629Z""
            },
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2a"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f16"",
              ""status"": ""created"",
              ""addedAt"": ""2026-01-28T11:12:36.629Z""
            }
          ]
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2b"",
          ""name"": ""Advanced Group"",
          ""description"": ""Students with prior programming experience"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""createdAt"": ""2026-01-28T11:12:36.629Z"",
          ""updatedAt"": ""2026-01-28T11:12:36.629Z"",
          ""students"": [
            {
              ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2c"",
              ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
              ""status"": ""created"",
              ""addedAt"": ""2026-01-30T11:12:36.629Z"",
              ""studentName"":""Finley""
            }
          ]
        }
      ],
      ""students"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2d"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f15"",
          ""status"": ""created"",
          ""addedAt"": ""2026-01-28T11:12:36.629Z"",
          ""studentName"":""Gray""
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2e"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f16"",
          ""status"": ""created"",
          ""addedAt"": ""2026-01-28T11:12:36.629Z"",
          ""studentName"":""Jordan""
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f2f"",
          ""studentId"": ""1b88b472-ae60-46be-bc5d-97204ac04f17"",
          ""status"": ""created"",
          ""addedAt"": ""2026-01-30T11:12:36.629Z"",
          ""studentName"":""Kendall""
        }
      ],
      ""allowedApps"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f30"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f26"",
            ""packageName"": ""com.microsoft.vscode"",
            ""iconUrl"": ""/assets/icons/vscode.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f31"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
            ""packageName"": ""com.jetbrains.pycharm"",
            ""iconUrl"": ""/assets/icons/pycharm.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f32"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedApp"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f28"",
            ""packageName"": ""com.terminal"",
            ""iconUrl"": ""/assets/icons/terminal.png"",
            ""deviceType"": ""WINDOW"",
            ""active"": true,
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        }
      ],
      ""allowedSites"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f33"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f36"",
            ""siteUrl"": ""https://github.com"",
            ""iconUrl"": ""/assets/icons/github.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f34"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f37"",
            ""siteUrl"": ""https://stackoverflow.com"",
            ""iconUrl"": ""/assets/icons/stackoverflow.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        },
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f35"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""allowedSite"": {
            ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f38"",
            ""siteUrl"": ""https://leetcode.com"",
            ""iconUrl"": ""/assets/icons/leetcode.png"",
            ""deviceType"": ""WINDOW"",
            ""createdBy"": ""1b88b472-ae60-46be-bc5d-97204ac04f52"",
            ""createdAt"": ""2026-01-28T11:12:36.629Z""
          }
        }
      ],
      ""notices"": [
        {
          ""id"": ""1b88b472-ae60-46be-bc5d-97204ac04f42"",
          ""classroomId"": ""1b88b472-ae60-46be-bc5d-97204ac04f27"",
          ""classroomName"": ""Computer Science 101"",
          ""title"": ""Assignment Due"",
          ""content"": ""First programming assignment is due this Friday. Please submit via GitHub."",
          ""createdAt"": ""2026-02-04T11:12:36.629Z""
        }
      ]
    }
  ]
}";
    }

    /// <summary>
    /// Returns false for every response, successful or not, whatever its Data holds. Nothing in
    /// this override ever calls for the sample above to stand in for real data.
    /// </summary>
    protected override bool CheckIfDataMockRequired(HttpTaskResponse response)
    {
        return false;
    }
}
