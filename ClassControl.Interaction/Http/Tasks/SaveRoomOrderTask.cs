/*
 * PUTs a room-order request object to the user-preferences order endpoint and only logs the
 * outcome. CreateRequest serialises whatever body object the base task holds at that moment, and
 * SaveData writes no data anywhere.
 */
using System.Net.Http;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;
using ClassControl.Interaction.Constants;
using ClassControl.Interaction.Http.Component;

namespace ClassControl.Interaction.Http.Tasks;

public class SaveRoomOrderTask(IRepository repository) : HttpTask(repository)
{
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    protected override HttpRequest CreateRequest()
    {
        // The as cast yields null instead of throwing when the stored body is absent or of another
        // type, and that null is then passed to JsonObject.
        var request = bodyDataObject as SaveRoomOrderRequest;
        
        return new HttpRequestBuilder()
            .Method(HttpMethod.Put)
            .Url($"{ServerConstants.ServerBaseUrl}/api/v1/user-preferences/order")
            .JsonObject(request)
            .Build();
    }

    protected override Task SaveData(HttpTaskResponse response)
    {
        // Success and failure are only logged; nothing is stored, and a completed task is returned
        // either way.
        if (response.IsSuccess)
        {
            Logger.I($"[SaveRoomOrderTask] Room order saved successfully. Response: {response.Data}");
        }
        else
        {
            Logger.E($"[SaveRoomOrderTask] Failed to save room order. Status: {response.StatusCode}, Error: {response.Error}");
        }
        return Task.CompletedTask;
    }

    protected override string GetMockedResponseDataString()
    {
        return @"{""success"":true}";
    }

    /// <summary>
    /// Returns false for every response.
    /// </summary>
    protected override bool CheckIfDataMockRequired(HttpTaskResponse response)
    {
        return false;
    }
}
