/*
 * Records a teacher's permission to share the screen. The payload's operation id, when present, is
 * stored as the pending screen-share operation, and the teacher-initiated share flag is set. The
 * method then returns success. Only repository state changes here; no sharing is started.
 */
using Microsoft.Extensions.DependencyInjection;
using ClassControl.Business.UseCase.EventUseCase;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;
using ClassControl.Domain.Models.DeviceControl;
using ClassControl.Domain.Models.NativeTask.OpenApp;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class HandleAllowScreenShareEvent : BaseEvent<DeviceControlPayload, CommonEventOutput>
    {
        private readonly IRepository _repository;
        private readonly IToastService _toastService;

        public HandleAllowScreenShareEvent(
            IRepository repository,
            IToastService toastService)
        {
            _repository = repository;
            _toastService = toastService;
        }

        /// <summary>
        /// The flag is set even without an operation id: a payload with an empty OperationId skips
        /// the store but still marks the share as teacher-initiated. The method completes
        /// synchronously despite being async.
        /// </summary>
        protected override async Task<CommonEventOutput> ExecuteEvent(DeviceControlPayload data, bool showUIUpdate)
        {
            Logger.I($"[CONTROLEVENT] Handling ALLOW_SCREEN_SHARE event");
            

            try
            {
                // Store the operationId for screen share
                string operationId = data.OperationId;
                if (!string.IsNullOrEmpty(operationId))
                {
                    _repository.SetPendingScreenShareOperationId(operationId);
                    Logger.I($"[CONTROLEVENT] Stored pending screen share operationId: {operationId}");
                }

                // Set the teacher-initiated share flag
                _repository.SetIsTeacherInitiatedShare(true);


                Logger.I($"[CONTROLEVENT] ALLOW_SCREEN_SHARE event processed successfully - OperationId: {operationId}");
            }
            catch (Exception ex)
            {
                // Any repository exception is returned as a failed output carrying the message.
                Logger.E(ex, $"[CONTROLEVENT] Error handling ALLOW_SCREEN_SHARE event: {ex.Message}");
                return new CommonEventOutput(false, ex.Message);
            }

            return new CommonEventOutput(true);
        }
    }
}
