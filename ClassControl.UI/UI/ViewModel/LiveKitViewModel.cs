/*
 * Joins, leaves and queries a LiveKit room for the student, using a join token held in the
 * repository. JoinLiveKitRoom reads the stored token and, if one is present, joins with its Url
 * and Token and then publishes the student screen. A second call made while a join is running
 * awaits the same in-flight task instead of joining again. The constructor registers a
 * token-change callback under the given key, and Dispose removes it by that key.
 */
using ClassControl.Common;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Provider;
using System;
using System.Threading.Tasks;

namespace ClassControl.UI.ViewModel;

public class LiveKitViewModel : IDisposable
{
    private readonly IRepository _repository;
    private readonly ILiveKitService _liveKitService;
    private string _key;

    /// JoinLiveKitRoom 중복 호출 방지 플래그
    /// DeviceControl로 실행될 경우 Navigation 및 Repository Callback이 2번씩 호출하는 현상
    private bool _isJoinInProgress;
    private Task<bool>? _joinTask;

    public LiveKitViewModel(string key)
    {
        try
        {
            _repository = ServiceProvider.Repository;
            _liveKitService = ServiceProvider.LiveKitService;
            _key = key;

            _repository.AddCallback(_key, Domain.Enums.RepositoryCallbackType.LivekitAccessToken, OnLiveKitTokenDataChanged);
        }
        catch (Exception ex)
        {
            Logger.E($"LiveKitViewModel initialization failed: {ex.Message}");
        }
    }

    public void ClearCurrentTokenData()
    {
        _repository.ClearLivekitTokenData(); ;
    }

    public void GetScreenShareTrackOfParticipant(string id)
    {
        _liveKitService.GetScreenShareTrackOfParticipant(id);
    }

    #region [LiveKit Room Join Methods]
    public async Task<bool> JoinLiveKitRoom()
    {
        // DeviceControl로 실행될 경우 Navigation 및 Repository Callback이 2번씩 호출하는 현상
        // 중복 호출 방지
        if (_isJoinInProgress)
        {
            Logger.I("[LiveKitViewModel] Join already in progress, waiting for completion");
            // A call arriving while a join runs shares that join's outcome. If the flag is set but
            // no task has been stored yet, it returns false.
            return await (_joinTask ?? Task.FromResult(false));
        }

        try
        {
            _isJoinInProgress = true;

            var token = _repository.GetLivekitTokenData();
            if (token != null)
            {
                _joinTask = DoJoinLiveKitRoomAsync(token);
                return await _joinTask;
            }

            // With no stored token, no join is attempted.
            return false;
        }
        catch (Exception ex)
        {
            Logger.E($"[LiveKitViewModel] JoinLiveKitRoom error: {ex.Message}");
            return false;
        }
        finally
        {
            // Cleared on every exit path, including failure, so a later call starts a fresh join.
            // _joinTask is left as it is and is read only while the flag is set.
            _isJoinInProgress = false;
        }
    }

    private async Task<bool> DoJoinLiveKitRoomAsync(JoinClassResponse token)
    {
        var joined = await _liveKitService.JoinRoomAsync(token.Url, token.Token);
        var published = await _liveKitService.PublishStudentScreen();
        // A non-short-circuit OR of two results that have both already been awaited: true if
        // either the join or the publish reported success.
        return joined | published;
    }

    public async Task<bool> ExitLiveKitRoom()
    {
        try
        {
            //Navigation 처리용으로 실제 예외가 발생될 경우 별도의 처리를 하지 않고 강제로 종료한다
            await _liveKitService.ExitLiveKitRoom();
            // Any exception from leaving is swallowed and reported only as false, so navigation
            // can proceed.
            return true;
        }
        catch (Exception)
        {
            return false;
            //공통 예외처리로 인해 별도의 로깅을 하지 않음.
        }
    }
    #endregion [LiveKit Room Join Methods]

    public object GetImageSource()
    {
        return _liveKitService.GetImageSource();
    }


    private void OnLiveKitTokenDataChanged(DataChangedEventArgs<object> e)
    {
        switch (e.ChangeType)
        {
            case Domain.Enums.DataChangeType.Added:
            case Domain.Enums.DataChangeType.Updated:
                var token = e.NewValue as JoinClassResponse;
                break;
        }
    }

    public void Dispose()
    {
        if (!string.IsNullOrEmpty(_key))
            _repository.RemoveCallback(_key);
    }
}
