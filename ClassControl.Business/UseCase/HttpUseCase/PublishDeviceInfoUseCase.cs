using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using System;
using System.Net;
using System.Threading.Tasks;
using Windows.Security.ExchangeActiveSyncProvisioning;


namespace ClassControl.Business.UseCase.HttpUseCase;

public class PublishDeviceInfoUseCase : HttpUseCase
{
    public PublishDeviceInfoUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }

    /// <summary>
    /// dataObject is ignored; the body is built only from local device information.
    /// </summary>
    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {
            
            // Read fresh on every run from the Windows EAS device information API. A failure while
            // reading it is reported as InternalServerError by the catch.
            var productName = new EasClientDeviceInformation().SystemProductName;
            var publishDeviceInfoRequest = new PublishDeviceInfoRequest { ProductName = productName };

            var publishDeviceInfo = _httpTaskFactory.GetHttpTask(HttpTaskType.PublishDeviceInfo);

            
            publishDeviceInfo.SetBodyObject(publishDeviceInfoRequest);

            var response = await publishDeviceInfo.Execute();

            return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
        }
        catch (Exception ex)
        {
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
