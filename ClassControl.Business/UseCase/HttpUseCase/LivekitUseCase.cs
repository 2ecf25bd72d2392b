using System;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Business.UseCase.HttpUseCase;

/// <summary>
/// Sends the Livekit request without a body and ignores dataObject. Status, data and error are
/// copied as received.
/// </summary>
public class LivekitUseCase : HttpUseCase
{
    public LivekitUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }

    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {
            var joinClassTask = _httpTaskFactory.GetHttpTask(HttpTaskType.Livekit);

            var response = await joinClassTask.Execute();

            return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
        }
        catch (Exception ex)
        {
            // Only exceptions map to InternalServerError; non-success HTTP statuses pass through
            // unchanged.
            return new HttpUseCaseResponse(System.Net.HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
