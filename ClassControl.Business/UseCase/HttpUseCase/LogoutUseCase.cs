using System;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Enums.Http;
using System.Net;
using System.Text.Json;
using ClassControl.Business.Helpers;
using ClassControl.Common;


namespace ClassControl.Business.UseCase.HttpUseCase;

/// <summary>
/// Deregisters the device first, then logs out. The returned status is always the logout's.
/// </summary>
class LogoutUseCase : HttpUseCase
{
    public LogoutUseCase(IHttpTaskFactory httpTaskFactory)
        : base(httpTaskFactory)
    {
    }
    
    public override async Task<HttpUseCaseResponse> Execute()
    {
        try
        {
            
            // First unregister the device
            string deviceId = DeviceIdHelper.GetDeviceId();
            
            Logger.I($"[LogoutUseCase] Deregistering device with DeviceId: {deviceId}");
            
            // Get and execute DeregisterDevice task
            var deregisterTask = _httpTaskFactory.GetHttpTask(HttpTaskType.DeregisterDevice);
            // The body is the raw device id string, not a request object.
            deregisterTask.SetBodyObject(deviceId);
            // Its response is discarded. An exception here jumps to the catch, so the Logout
            // request is then never sent.
            await deregisterTask.Execute();
            
            // Continue with logout task regardless of deregister result
            var logoutTask = _httpTaskFactory.GetHttpTask(HttpTaskType.Logout);
            var response = await logoutTask.Execute();
            
            return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
        }
        catch (Exception ex)
        {
            return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, ex.Message);
        }
    }
}
