using ClassControl.Common;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Enums;

namespace ClassControl.Business.UseCase;

/// <summary>
/// Follows the network connection state: when the connection comes back, the class data is refreshed
/// (the WebSocket and LiveKit reconnect on their own; the network dialog belongs to the UI).
/// </summary>
public class NetworkConnectivityUseCase : INetworkConnectivityUseCase
{
    private readonly INetworkControlService _networkControlService;
    private readonly IRefreshDataUseCase _refreshDataUseCase;
    private bool _registered;
    private bool _wasConnected;

    public NetworkConnectivityUseCase(INetworkControlService networkControlService, IRefreshDataUseCase refreshDataUseCase)
    {
        _networkControlService = networkControlService;
        _refreshDataUseCase = refreshDataUseCase;
    }

    public Task OnNetworkDisconnected()
    {
        Logger.W("[NetworkConnectivityUseCase] Network disconnected");
        return Task.CompletedTask;
    }

    public async Task OnNetworkReconnected()
    {
        Logger.I("[NetworkConnectivityUseCase] Network reconnected, refreshing data");
        try
        {
            await _refreshDataUseCase.RefreshDataAsync(RefreshSource.NetworkReconnect);
        }
        catch (Exception ex)
        {
            Logger.E($"[NetworkConnectivityUseCase] Refresh after reconnect failed: {ex.Message}");
        }
    }

    public void RegisterNetworkListener()
    {
        if (_registered) return;
        _wasConnected = _networkControlService.IsConnected;
        _networkControlService.ConnectionStatusChanged += OnConnectionStatusChanged;
        _registered = true;
    }

    public void UnregisterNetworkListener()
    {
        if (!_registered) return;
        _networkControlService.ConnectionStatusChanged -= OnConnectionStatusChanged;
        _registered = false;
    }

    private void OnConnectionStatusChanged(object? sender, EventArgs e)
    {
        var connected = _networkControlService.IsConnected;
        if (connected == _wasConnected) return;
        _wasConnected = connected;
        _ = connected ? OnNetworkReconnected() : OnNetworkDisconnected();
    }
}
