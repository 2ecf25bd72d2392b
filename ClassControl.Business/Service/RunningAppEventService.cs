using System.Diagnostics;
using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.DeviceControl;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Tells the teacher which apps run on the student's device (RUNNING_APPS): when the class starts and, while it
    /// runs, whenever the list of apps with a window changes.
    /// </summary>
    public class RunningAppEventService : IRunningAppEventService
    {
        private const string RunningAppsEventTypeKey = "RUNNING_APPS";
        private const int PollIntervalMs = 5000;

        private readonly IRepository _repository;
        private readonly ISendDeviceControlEventService _sendDeviceControlEventService;
        private readonly object _lock = new();
        private Timer? _pollTimer;
        private string? _lastSentApps;

        public RunningAppEventService(IRepository repository, ISendDeviceControlEventService sendDeviceControlEventService)
        {
            _repository = repository;
            _sendDeviceControlEventService = sendDeviceControlEventService;
        }

        public async Task SendRunningAppsEventAsync()
        {
            try
            {
                var currentUser = _repository.GetCurrentUser();
                var room = _repository.GetRoomById(_repository.GetDeviceControlClassData().classId ?? string.Empty);
                if (currentUser?.Id == null || room == null)
                {
                    Logger.W("[RunningAppEventService] Required data not available for WebSocket communication");
                    return;
                }

                var apps = RunningAppsValue();
                _lastSentApps = apps;
                await _sendDeviceControlEventService.SendDeviceControlEventAsync(new StudentActionEvent
                {
                    SenderId = currentUser.Id,
                    ClassId = room.Id.ToString(),
                    ParticipationCode = room.ParticipationCode ?? string.Empty,
                    ReceiverIds = [room.CreatedBy.ToString()],
                    EventTypeKey = RunningAppsEventTypeKey,
                    EventTypeValue = apps
                });
            }
            catch (Exception ex)
            {
                Logger.E($"[RunningAppEventService] Error sending running apps: {ex.Message}");
            }
        }

        public void OnClassRoomStarted()
        {
            lock (_lock)
            {
                _pollTimer ??= new Timer(_ => OnPoll(), null, PollIntervalMs, PollIntervalMs);
            }
            _ = SendRunningAppsEventAsync();
        }

        public void OnClassRoomEnded()
        {
            lock (_lock)
            {
                _pollTimer?.Dispose();
                _pollTimer = null;
                _lastSentApps = null;
            }
        }

        public IReadOnlyList<RunningAppInfo> GetAllRunningApps()
        {
            var apps = new List<RunningAppInfo>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        if (process.MainWindowHandle != IntPtr.Zero)
                        {
                            apps.Add(new RunningAppInfo { ProcessName = process.ProcessName });
                        }
                    }
                    catch (Exception)
                    {
                        // the process exited or is not accessible
                    }
                }
            }
            return apps;
        }

        private string RunningAppsValue() =>
            JsonSerializer.Serialize(GetAllRunningApps().Select(app => app.ProcessName).Distinct().OrderBy(name => name).ToList());

        private void OnPoll()
        {
            if (RunningAppsValue() != _lastSentApps)
            {
                _ = SendRunningAppsEventAsync();
            }
        }

        public void Dispose()
        {
            OnClassRoomEnded();
        }
    }
}
