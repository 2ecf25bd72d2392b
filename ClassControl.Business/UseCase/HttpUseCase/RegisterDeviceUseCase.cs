/*
 * Registers this device for push notifications with the backend. It first initializes the WNS
 * service and reads its channel URI. It then posts a RegisterDevice request carrying a device ID,
 * the fixed type "WINDOWS", empty device info and that URI. A missing service or an empty channel
 * URI yields a BadRequest response without any HTTP call. Any exception becomes
 * InternalServerError with the exception's message, so Execute returns a response instead of
 * throwing.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using ClassControl.Business.Helpers;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;
using ClassControl.Domain.Models.Http.Request;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class RegisterDeviceUseCase : HttpUseCase
    {
        private readonly IWnsNotificationService _wnsNotificationService;

        public RegisterDeviceUseCase(IHttpTaskFactory httpTaskFactory, IWnsNotificationService wnsNotificationService)
            : base(httpTaskFactory)
        {
            _wnsNotificationService = wnsNotificationService;
        }

        public override async Task<HttpUseCaseResponse> Execute()
        {
            try
            {
                // WNS 채널 URI 가져오기
                if (_wnsNotificationService != null)
                {
                    await _wnsNotificationService.InitializeWnsServiceAsync();
                }
                
                // With a null service this evaluates to null, so the BadRequest path is taken.
                var channelUri = _wnsNotificationService?.ChannelUri;
                if (string.IsNullOrEmpty(channelUri))
                {
                    Logger.W("[RegisterDeviceUseCase] Channel URI is null or empty, skipping device registration");
                    return new HttpUseCaseResponse(HttpStatusCode.BadRequest, null, "Channel URI is null or empty");
                }

                // 디바이스 ID 생성
                var deviceId = DeviceIdHelper.GetDeviceId();
                
                // 디바이스 등록 요청 생성
                var registerDeviceRequest = new RegisterDeviceRequest
                {
                    DeviceId = deviceId,
                    DeviceType = "WINDOWS",
                    DeviceInfo = "",
                    ChannelUri = channelUri
                };

                // The logged body includes the channel URI and the device ID.
                Logger.I($"[RegisterDeviceUseCase] Request body: {JsonSerializer.Serialize(registerDeviceRequest)}");

                var task = _httpTaskFactory.GetHttpTask(HttpTaskType.RegisterDevice);
                task.SetBodyObject(registerDeviceRequest);

                var response = await task.Execute();

                // The task's status code, data and error pass through unchanged.
                return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
            }
            catch (Exception e)
            {
                Logger.E($"[RegisterDeviceUseCase] Exception: {e.Message}");
                return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, e.Message);
            }
        }
    }
}
