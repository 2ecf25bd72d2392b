/*
 * Refreshes the notices for the class named in a device control payload. It gets the GetNotices
 * use case from the HTTP use case factory, gives it the class id and awaits it. A missing or empty
 * class id skips the refresh but still reports success, and exceptions are logged and reported as
 * failure.
 */
using System.Net;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.UseCase.HttpUseCase;

public class HandleNoticeRefreshEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
{
    private readonly IHttpUseCaseFactory _httpUseCaseFactory;

    public HandleNoticeRefreshEvent(IHttpUseCaseFactory httpUseCaseFactory)
    {
        _httpUseCaseFactory = httpUseCaseFactory;
    }

    protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
    {
        try
        {
            string? noticeClassId = data.ClassId;
            
            if (!string.IsNullOrEmpty(noticeClassId))
            {
                // Get and execute the notices use case to refresh notices
                var noticesUseCase = _httpUseCaseFactory.GetHttpUseCase(HttpUseCaseType.GetNotices);
                // The class id reaches the use case through SetDataObject, so it has to be set
                // before Execute runs.
                noticesUseCase.SetDataObject(noticeClassId);
                await noticesUseCase.Execute();
                
                Logger.I($"[HandleNoticeRefreshEvent] NOTICE_REFRESH: Notices refreshed for class {Logger.MaskId(noticeClassId)}");
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[HandleNoticeRefreshEvent] Error handling NOTICE_REFRESH event");
            // Success and failure both carry HttpStatusCode.OK; the flag and the message, not the
            // status, show the error.
            return new CommonEventOutput(false, ex.Message, HttpStatusCode.OK, null);
        }

        return new CommonEventOutput(true, null, HttpStatusCode.OK, null);
    }
}
