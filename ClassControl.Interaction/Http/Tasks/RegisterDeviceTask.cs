using System.Net.Http;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to register this device and its WNS push channel (RegisterDeviceRequest).
/// Endpoint: POST /notification/api/v1/devices
/// </summary>
public class RegisterDeviceTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Post)
            .Url($"{ServerConstants.NotificationBaseUrl}/api/v1/devices")
            .JsonObject(bodyDataObject as RegisterDeviceRequest)
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (response.IsSuccess)
        {
            Logger.I("[RegisterDeviceTask] Device registered");
        }
        else
        {
            Logger.E($"[RegisterDeviceTask] Failed to register device. Status: {response.StatusCode}, Error: {response.Error}");
        }
        return Task.CompletedTask;
    }
}
