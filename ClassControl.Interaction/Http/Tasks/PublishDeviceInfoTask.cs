using System.Net.Http;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

/// <summary>
/// HTTP task to tell the server this device's product name (PublishDeviceInfoRequest).
/// Endpoint: PUT /api/v1/device-info
/// </summary>
public class PublishDeviceInfoTask(IRepository repository) : HttpTask(repository)
{
    protected override HttpRequest CreateRequest()
    {
        return new HttpRequestBuilder()
            .Method(HttpMethod.Put)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/device-info")
            .JsonObject(bodyDataObject as PublishDeviceInfoRequest)
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        if (!response.IsSuccess)
        {
            Logger.E($"[PublishDeviceInfoTask] Failed to publish device info. Status: {response.StatusCode}, Error: {response.Error}");
        }
        return Task.CompletedTask;
    }
}
