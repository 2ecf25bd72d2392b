using System.Net.Http;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to remove this device's push registration; the body object is the device id.
/// Endpoint: DELETE /notification/api/v1/devices/{deviceId}
/// </summary>
public class DeregisterDeviceTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Delete)
            .Url($"{ServerConstants.NotificationBaseUrl}/api/v1/devices/{Uri.EscapeDataString(bodyDataObject as string ?? "")}")
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (!response.IsSuccess)
        {
            Logger.E($"[DeregisterDeviceTask] Failed to deregister device. Status: {response.StatusCode}, Error: {response.Error}");
        }
        return Task.CompletedTask;
    }
}
