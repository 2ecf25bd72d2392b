using ClassControl.Common;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Contracts.Livekit;

namespace ClassControl.Business.UseCase;

/// <summary>
/// Use case for refreshing class data from various sources
/// </summary>
public class RefreshDataUseCase : IRefreshDataUseCase
{
    private readonly IRepository _repository;
    private readonly IHttpTaskFactory _httpTaskFactory;
    private readonly IWebSocketService _webSocketService;

    public RefreshDataUseCase(
        IRepository repository,
        IHttpTaskFactory httpTaskFactory,
        ILiveKitService liveKitService,
        IWebSocketService webSocketService)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _httpTaskFactory = httpTaskFactory ?? throw new ArgumentNullException(nameof(httpTaskFactory));
        _webSocketService = webSocketService ?? throw new ArgumentNullException(nameof(webSocketService));
    }

    /// <summary>
    /// Triggers data refresh based on the specified source
    /// </summary>
    public async Task RefreshDataAsync(RefreshSource source)
    {
        Logger.I($"[RefreshDataUseCase] Refresh triggered from: {source}");

        try
        {
            switch (source)
            {
                case RefreshSource.NetworkReconnect:
                    await HandleNetworkReconnectRefresh();
                    break;

                case RefreshSource.TrayLaunch:
                    await HandleTrayLaunchRefresh();
                    break;

                default:
                    Logger.W($"[RefreshDataUseCase] Unknown refresh source: {source}");
                    await HandleTrayLaunchRefresh(); // Default to tray launch behavior
                    break;
            }

            Logger.I($"[RefreshDataUseCase] Refresh completed for source: {source}");
        }
        catch (Exception ex)
        {
            Logger.E($"[RefreshDataUseCase] Error during refresh from {source}: {ex}");
            throw;
        }
    }

    /// <summary>
    /// Handles refresh when network connection is restored
    /// Only fetches classroom list and checks class status (WebSocket and LiveKit are already handled by network events)
    /// </summary>
    private async Task HandleNetworkReconnectRefresh()
    {
        Logger.I("[RefreshDataUseCase] Handling NetworkReconnect refresh");

        // Fetch classroom list (room information)
        await FetchClassroomListAsync();

        // Check class status but don't auto-join
        await CheckClassStatusAsync();
    }



    /// <summary>
    /// Ensures WebSocket connection is established
    /// </summary>
    private async Task EnsureWebSocketConnectedAsync()
    {
        try
        {
            if (!_webSocketService.IsConnected)
            {
                Logger.I("[RefreshDataUseCase] WebSocket not connected, attempting to connect...");

                var authToken = _repository.GetAuthToken();
                if (!string.IsNullOrEmpty(authToken))
                {
                    await _webSocketService.ConnectAsync(false);
                    Logger.I("[RefreshDataUseCase] WebSocket connection established");
                }
                else
                {
                    Logger.W("[RefreshDataUseCase] Cannot connect WebSocket - no auth token available");
                }
            }
            else
            {
                Logger.I("[RefreshDataUseCase] WebSocket already connected");
            }
        }
        catch (Exception ex)
        {
            Logger.E("[RefreshDataUseCase] Error ensuring WebSocket connection: " + ex.Message);
            // Don't re-throw - WebSocket connection failure shouldn't stop refresh
        }
    }

    /// <summary>
    /// Handles refresh when app launches from tray
    /// </summary>
    private async Task HandleTrayLaunchRefresh()
    {
        Logger.I("[RefreshDataUseCase] Handling TrayLaunch refresh");

        // Ensure WebSocket connection is established
        await EnsureWebSocketConnectedAsync();

        // Fetch classroom list
        await FetchClassroomListAsync();

        // Check class status but don't auto-join
        await CheckClassStatusAsync();
    }

    /// <summary>
    /// Fetches the latest classroom list from server
    /// </summary>
    private async Task FetchClassroomListAsync()
    {
        try
        {
            Logger.I("[RefreshDataUseCase] Fetching classroom list");

            // Get the classroom list task and execute it
            var task = _httpTaskFactory.GetHttpTask(HttpTaskType.GetClassRoomListTask);
            await task.Execute();

            Logger.I("[RefreshDataUseCase] Classroom list fetched successfully");
        }
        catch (Exception ex)
        {
            Logger.E("[RefreshDataUseCase] Error fetching classroom list: " + ex.Message);
            // Don't re-throw - this is not critical for app operation
        }
    }

    /// <summary>
    /// Checks current class status and logs whether there's an active class
    /// </summary>
    private async Task CheckClassStatusAsync()
    {
        try
        {
            var deviceClassData = _repository.GetDeviceControlClassData();
            if (deviceClassData != null && !string.IsNullOrEmpty(deviceClassData.classId))
            {
                Logger.I($"[RefreshDataUseCase] Checking status for class: {Logger.MaskId(deviceClassData.classId)}");

                // Get classroom data to check if still active
                var classroom = _repository.GetRoomById(deviceClassData.classId);

                if (classroom is null || classroom.Status != ClassroomStatus.InProgress)
                {
                    Logger.I($"[RefreshDataUseCase] Class {Logger.MaskId(deviceClassData.classId)} is not active");
                }
                else
                {
                    Logger.I($"[RefreshDataUseCase] Class {Logger.MaskId(deviceClassData.classId)} is still active");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.E("[RefreshDataUseCase] Error checking class status: " + ex.Message);
        }
    }
}
