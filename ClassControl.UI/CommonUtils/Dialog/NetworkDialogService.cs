using System;
using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Repository;
using Samsung.OneUI.WinUI.Controls;

namespace ClassControl.CommonUtils.Dialog;

/// <summary>
/// 네트워크 연결이 끊기면 수업 중인 학생에게 "수업 연결 끊김" 다이얼로그를 띄웁니다.
/// NetworkControlService.ConnectionStatusChanged 이벤트를 구독합니다.
/// </summary>
public class NetworkDialogService : INetworkDialogService
{
    private readonly INetworkControlService _networkControlService;
    private readonly IRepository _repository;
    private bool _isInitialized;
    private bool _isDialogShowing;

    public NetworkDialogService(INetworkControlService networkControlService, IRepository repository)
    {
        _networkControlService = networkControlService;
        _repository = repository;
    }

    public void InitializeNetworkMonitoring()
    {
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
        _networkControlService.ConnectionStatusChanged += OnConnectionStatusChanged;
        Logger.I("[NetworkDialogService] Network monitoring initialized");
    }

    private void OnConnectionStatusChanged(object? sender, EventArgs e)
    {
        if (_networkControlService.IsConnected || _isDialogShowing)
        {
            return;
        }

        // 수업에 참여 중일 때만 알립니다.
        if (string.IsNullOrEmpty(_repository.GetDeviceControlClassData()?.classId))
        {
            return;
        }

        _isDialogShowing = true;
        var dispatcherQueue = App.MainWindowRef?.DispatcherQueue;
        if (dispatcherQueue == null || !dispatcherQueue.TryEnqueue(ShowDialogAsync))
        {
            _isDialogShowing = false;
            Logger.W("[NetworkDialogService] Could not show network dialog: no UI thread");
        }
    }

    private async void ShowDialogAsync()
    {
        try
        {
            var result = await DialogHelper.ShowNetworDialog();
            if (result == OneUIContentDialogResult.Primary)
            {
                Logger.I("[NetworkDialogService] Reconnect requested");
                _networkControlService.RefreshConnectionStatus();
            }
        }
        finally
        {
            _isDialogShowing = false;
        }
    }
}
