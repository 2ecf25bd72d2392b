/*
 * Watches the device's aggregate battery while a class is running and reports its charge stage to
 * the class creator through the device-control event sender. A repository callback drives the
 * lifecycle: a class update with a class id starts monitoring and one without a class id stops it.
 * While it monitors, each battery report is turned into a percentage, the percentage into a stage
 * from 1 to 4, and only a change of stage raises StageChanged and sends a new event. The user and
 * room used for that event are cached at start and cleared at stop.
 */
using System;
using ClassControl.Common;
using Windows.Devices.Power;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Domain.Models.DeviceControl;
using System.Threading.Tasks;
using ClassControl.Domain.Enums;

namespace ClassControl.Business.Service;

/// <summary>
/// Service for monitoring battery status on student devices
/// Provides battery percentage and stage information for control device
/// </summary>
public class BatteryControlService : IBatteryControlService
{
    #region Private Variables
    /// <summary>
    /// Holds the aggregate battery; it stays null if getting it failed, and every later read then
    /// reports -1.
    /// </summary>
    private Battery? _battery;
    /// <summary>
    /// Holds -1 when no capacity data is available, so it is not always within 0-100.
    /// </summary>
    private int _batteryPercentage;
    /// <summary>
    /// Written directly by InitializeBattery and CheckStageChange, bypassing the CurrentStage
    /// setter; it starts at 1.
    /// </summary>
    private int _currentStage;
    private bool _disposed;
    
    private readonly IRepository _repository;
    private readonly ISendDeviceControlEventService _sendDeviceControlEventService;

    /// <summary>
    /// The cached user and room are filled by InitializeCachedData and nulled by ClearCachedData;
    /// sending needs both of them.
    /// </summary>
    private User? _cachedCurrentUser;
    private JoinClassResponse? _cachedLiveKitTokenData;
    private string? _runningClassId;
    private Classroom? _cachedRoom;
    private bool _isDataCached;
    #endregion

    #region Public Parameters
    /// <summary>
    /// Current battery percentage (0-100)
    /// </summary>
    public int BatteryPercentage
    {
        // Returns 0 after disposal, while the stored value is kept.
        get => _disposed ? 0 : _batteryPercentage;
        private set
        {
            // Repeated reports of the same percentage do nothing, so no log entry, stage check or
            // event send is produced.
            if (_batteryPercentage != value)
            {
                _batteryPercentage = value;
                Logger.I($"[BatteryControlService] Battery Percentage: {_batteryPercentage}%");

                // For example, a drop from 67 to 66 gives stage 2 instead of 1, so
                // CheckStageChange raises StageChanged and sends a new event.
                int newStage = CalculateBatteryStage(_batteryPercentage);
                CheckStageChange(newStage);
            }
        }
    }

    /// <summary>
    /// Current battery stage (1-4):
    /// 1 = 67-100% (Good)
    /// 2 = 34-66% (Medium)
    /// 3 = 10-33% (Low)
    /// 4 = 0-9% (Critical)
    /// </summary>
    public int CurrentStage
    {
        // Reports stage 1 after disposal.
        get => _disposed ? 1 : _currentStage;
        private set => _currentStage = value;
    }

    /// <summary>
    /// Event raised when battery stage changes
    /// </summary>
    public event EventHandler<BatteryStageChangedEventArgs>? StageChanged;
    
    public BatteryControlService(
        ILiveKitService liveKitService,
        ISendDeviceControlEventService sendDeviceControlEventService,
        IRepository repository )
    {
        _sendDeviceControlEventService = sendDeviceControlEventService;
        _repository = repository;

        // Registers under this class's name for device-control events, so class start and end
        // updates reach onRunningClassStateChange.
        _repository.AddCallback(
            nameof(BatteryControlService),
            RepositoryCallbackType.DeviceControlEvents,
            onRunningClassStateChange);

        // The call is not awaited, but the method contains no await, so it runs to completion and
        // sets _battery before the constructor returns.
        InitializeBattery();
    }

    private async void onRunningClassStateChange(DataChangedEventArgs<object> args)
    {
        // Values that are not DeviceControlClassData are ignored; a null or empty classId stops
        // monitoring and any other classId starts it.
        var classInfo = args.NewValue as DeviceControlClassData;
        if (classInfo is not null)
        {
            if (string.IsNullOrEmpty(classInfo.classId))
            {
                StopMonitoring();
            }
            else
            {
                StartMonitoring();
            }
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Initialize monitoring for battery status
    /// </summary>
    private async Task InitializeBattery()
    {
        try
        {
            // AggregateBattery combines all batteries on the device into a single report.
            _battery = Battery.AggregateBattery;
            _currentStage = 1;
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Failed to initialize battery: {ex.Message}");
            _currentStage = 1;
        }
    }

    /// <summary>
    /// Start monitoring battery status
    /// </summary>
    public void StartMonitoring()
    {
        if (_disposed) return;

        try
        {
            InitializeCachedData();

            // Without a battery, no handler is attached and RefreshBatteryStatus sets the
            // percentage to -1.
            if (_battery != null)
            {
                _battery.ReportUpdated += OnBatteryReportUpdated;
            }

            // If this reading changes the stage, CheckStageChange sends an event as well as the
            // send below, so a start can send twice.
            RefreshBatteryStatus();
            // Sends the current stage at start even when it has not changed, so the receiver gets
            // an initial value. Errors are caught and logged inside the method.
            SendBatteryStatusViaWebSocketAsync();
            Logger.I("[BatteryControlService] Battery monitoring started");
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Error starting monitoring: {ex.Message}");
        }
    }

    /// <summary>
    /// Stop monitoring battery status
    /// </summary>
    public void StopMonitoring()
    {
        if (_disposed) return;

        try
        {
            if (_battery != null)
            {
                // Detaching the handler stops further refreshes; the cached user and room are then
                // dropped.
                _battery.ReportUpdated -= OnBatteryReportUpdated;
            }
            ClearCachedData();
            Logger.I("[BatteryControlService] Battery monitoring stopped");
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Error stopping monitoring: {ex.Message}");
        }
    }

    /// <summary>
    /// Handle battery report updates
    /// </summary>
    private void OnBatteryReportUpdated(Battery sender, object args)
    {
        // The event arguments are ignored; a fresh report is read instead.
        RefreshBatteryStatus();
    }

    private void RefreshBatteryStatus()
    {
        if (_disposed) return;

        try
        {
            // A value of -1 maps to stage 1 in CalculateBatteryStage, so a device without a
            // battery is reported as Good.
            if (_battery == null)
            {
                // No battery available - this is normal on desktops
                BatteryPercentage = -1;
                Logger.I("[BatteryControlService] Battery not available on this device");
                return;
            }

            var report = _battery.GetReport();

            // Both capacities must be present and the full capacity must be positive, which rules
            // out division by zero.
            if (report.FullChargeCapacityInMilliwattHours.HasValue && 
                report.RemainingCapacityInMilliwattHours.HasValue &&
                report.FullChargeCapacityInMilliwattHours.Value > 0)
            {
                // Calculate battery percentage from remaining/full capacity
                double percentage = (double)report.RemainingCapacityInMilliwattHours.Value / 
                                  (double)report.FullChargeCapacityInMilliwattHours.Value * 100.0;
                // The cast truncates: 33,450 of 50,000 mWh is 66.9%, which is stored as 66 (stage
                // 2). A remaining capacity above full, for example 52,000 of 50,000, gives 104 and
                // is clamped to 100.
                BatteryPercentage = Math.Clamp((int)percentage, 0, 100);
            }
            else
            {
                // No valid capacity data available
                BatteryPercentage = -1;
            }
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Error refreshing battery status: {ex.Message}");
            BatteryPercentage = -1;
        }
    }

    /// <summary>
    /// Calculate battery stage based on percentage
    /// Stage 1 = 67-100% (Green)
    /// Stage 2 = 34-66% (Yellow)
    /// Stage 3 = 10-33% (Red)
    /// Stage 4 = 0-9% (Critical)
    /// </summary>
    private int CalculateBatteryStage(int percentage)
    {
        // Any negative value, meaning unknown, counts as stage 1.
        if (percentage < 0) return 1;
        if (percentage >= 67) return 1;
        if (percentage >= 34) return 2;
        if (percentage >= 10) return 3;
        
        return 4;
    }

    /// <summary>
    /// Initialize cached data for WebSocket communication
    /// This eliminates the need to repeatedly fetch data from repositories
    /// </summary>
    private void InitializeCachedData()
    {
        try
        {
            Logger.I("[BatteryControlService] Initializing cached data for WebSocket communication");
            
            // Cache current user
            _cachedCurrentUser = _repository.GetCurrentUser();
            // Looks up the room for the class id that the repository currently holds for device
            // control.
            _cachedRoom = _repository.GetRoomById(_repository.GetDeviceControlClassData().classId);

            _isDataCached = true;
            Logger.I("[BatteryControlService] Cached data initialized successfully");
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Error initializing cached data: {ex.Message}");
            // On failure _isDataCached becomes false, so the next send tries to fetch the data
            // again.
            ClearCachedData();
        }
    }

    /// <summary>
    /// Clear all cached data
    /// </summary>
    private void ClearCachedData()
    {
        Logger.I("[BatteryControlService] Clearing cached data");
        
        _cachedCurrentUser = null;
        _cachedLiveKitTokenData = null;
        _cachedRoom = null;
        _isDataCached = false;
    }

    private void CheckStageChange(int newStage)
    {
        // The stage changes only when the percentage crosses a boundary (67, 34 or 10), so small
        // changes within a band are not sent.
        if (_currentStage != newStage)
        {
            var oldStage = _currentStage;
            _currentStage = newStage;

            // Subscribers receive the previous stage, the new stage and the percentage that caused
            // the change.
            StageChanged?.Invoke(this, new BatteryStageChangedEventArgs(oldStage, newStage, _batteryPercentage));

            SendBatteryStatusViaWebSocketAsync();
        }
    }

    /// <summary>
    /// Send battery status via WebSocketService for control mode
    /// </summary>
    private async Task SendBatteryStatusViaWebSocketAsync()
    {
        try
        {
            // Check if WebSocketService is available and connected
            if (_sendDeviceControlEventService == null)
            {
                Logger.I("[BatteryControlService] WebSocketService not available or not connected, skipping battery status update");
                return;
            }

            // Check if we have cached data
            if (!_isDataCached || _cachedCurrentUser == null)
            {
                Logger.W("[BatteryControlService] Cached data not available, fetching from repository");
                InitializeCachedData();
            }

            // Use cached data instead of repository calls
            if (_cachedCurrentUser?.Id == null || _cachedRoom == null)
            {
                Logger.W("[BatteryControlService] Required data not available for WebSocket communication");
                return;
            }

            // The receiver is the room's creator, and the value is the stage as text, for example
            // "3" for 10-33%.
            var eventData = new StudentActionEvent()
            {
                SenderId = _cachedCurrentUser.Id,
                ClassId = _cachedRoom.Id.ToString() ?? string.Empty,
                ParticipationCode = _cachedRoom.ParticipationCode,
                ReceiverIds = [_cachedRoom.CreatedBy.ToString()],
                EventTypeKey = "BATTERY",
                EventTypeValue = _currentStage.ToString()
            };

            await _sendDeviceControlEventService.SendDeviceControlEventAsync(eventData);
            Logger.I($"[BatteryControlService] Battery status sent via WebSocket: Stage={_currentStage}");
        }
        catch (Exception ex)
        {
            Logger.E($"[BatteryControlService] Error sending battery status via WebSocket: {ex.Message}");
        }
    }
    #endregion

    #region IDisposable Implementation
    public void Dispose()
    {
        // A second call does nothing.
        if (_disposed) return;

        // Must run before _disposed is set, because StopMonitoring returns immediately once the
        // service is disposed.
        StopMonitoring();
        _battery = null;
        _disposed = true;
    }
    #endregion
}
