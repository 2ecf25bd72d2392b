using System;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Enums.Http;
using System.Net;
using System.Text.Json;


namespace ClassControl.Business.UseCase.HttpUseCase;

class NoticesUseCase : HttpUseCase
{
    public NoticesUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }

    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {

            var noticesTask = _httpTaskFactory.GetHttpTask(HttpTaskType.Notices);
            noticesTask.SetBodyObject(GetData());

            var response = await noticesTask.Execute();

            return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
        }
        catch (Exception ex)
        {
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
