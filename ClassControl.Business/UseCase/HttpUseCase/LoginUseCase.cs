using System;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Enums.Http;
using System.Net;
using System.Text.Json;


namespace ClassControl.Business.UseCase.HttpUseCase;

public class LoginUseCase(IHttpTaskFactory httpTaskFactory) : HttpUseCase(httpTaskFactory)
{
    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {
            var loginTask = _httpTaskFactory.GetHttpTask(HttpTaskType.Login);

            // With no payload, the Login task runs without a body. A payload is forwarded as is,
            // with no type check.
            if (dataObject != null)
            {
                loginTask.SetBodyObject(dataObject);
            }

            var response = await loginTask.Execute();
            return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
        }
        catch (Exception ex)
        {
            // The exception message is returned in Error instead of being rethrown.
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
